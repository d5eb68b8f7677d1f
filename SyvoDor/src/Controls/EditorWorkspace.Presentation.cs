/*
 * Fills the editor workspace controls from an immutable project snapshot and keeps the clip
 * inspector, review list, timeline selection and seek range consistent with it. Present and
 * SelectClip set the _updating flag while they assign controls, so selection-change handlers
 * ignore the changes the code makes itself and only react to the user. Source picks clear the clip
 * selection and preview the whole source. RunAsync serializes editor commands through a gate and
 * drops a command if the active engine changed while it waited.
 */
using System;
using System.Linq;

using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using SyvoDor.Services;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    private void Present(ProjectSnapshot snapshot)
    {
        // Held true while lists and controls are rebuilt, so ReviewSelectionChanged and the source
        // handlers return early instead of treating these assignments as user choices.
        _updating = true;
        try
        {
            _project = snapshot;
            Landing.Visibility = Visibility.Collapsed;
            ProjectView.Visibility = Visibility.Visible;
            ProjectName.Text = snapshot.Name;
            SaveState.Text = $"Saved on this computer · Revision {snapshot.Revision} · {snapshot.Settings.Width} × {snapshot.Settings.Height} · {snapshot.Settings.FrameRate.Value:0.###} fps";
            SourceList.ItemsSource = snapshot.Sources;
            ReviewList.ItemsSource = snapshot.Clips
                .OrderBy(clip => clip.TimelineStartFrame)
                .ThenBy(clip => clip.TrackId)
                .Select(clip => new EditorReviewRow(snapshot, clip))
                .ToArray();
            Timeline.SetProject(snapshot);
            // A clip that no longer exists in the new snapshot is deselected before the inspector
            // is refreshed.
            if (_selectedClip is { } selected && snapshot.Clips.All(clip => clip.Id != selected)) _selectedClip = null;
            SelectClip(_selectedClip);
            if (!_sourcePlayback)
            {
                // Minimum is reset to 0 first so a larger old Minimum does not constrain the new
                // Maximum. The final Minimum is applied afterwards. With no player and 300 frames,
                // the range is 0–299. A one-frame project still gets Maximum 1.
                SeekBar.Minimum = 0;
                SeekBar.Maximum = Math.Max(1, (_player is null ? snapshot.DurationFrames : _previewEndFrame) - 1);
                SeekBar.Minimum = _player is null ? 0 : _previewStartFrame;
            }
            UndoButton.IsEnabled = snapshot.Revision > 0;
            RedoButton.IsEnabled = snapshot.Revision > 0;
            ExportButton.IsEnabled = snapshot.Clips.Length > 0 && !_exporting;
            BuildPreviewButton.IsEnabled = snapshot.Clips.Length > 0;
            if (_player is null && SourceImage.Source is null) PreviewEmpty.Visibility = Visibility.Visible;
            if (_renderedRevision != snapshot.Revision && _player is not null && !_sourcePlayback)
                PreviewLabel.Text = $"Updating preview · Revision {snapshot.Revision}";
            StatusChanged?.Invoke("Video Editor · Changes saved locally");
        }
        finally { _updating = false; }
        // Runs after _updating is cleared, so the queued preview is not scheduled while the
        // controls are still being refilled.
        QueueAutomaticPreview();

        // Not awaited; media preparation continues after Present returns.
        _ = PrepareSourceMediaAsync(snapshot);
    }

    /// <summary>
    /// Also used for deselection (null). The caller's _updating value is saved and restored. A call
    /// from inside Present therefore leaves the flag true until Present itself clears it.
    /// </summary>
    private void SelectClip(Guid? id)
    {
        _selectedClip = id;
        Timeline.SelectClip(id);
        QueueSessionContext();
        var clip = _project?.Clips.FirstOrDefault(item => item.Id == id);
        UpdateCueBindingSummary();
        ClipProperties.Visibility = clip is null ? Visibility.Collapsed : Visibility.Visible;
        // Uses a non-empty clip label first, otherwise the display name of the clip's source, or a
        // prompt when nothing is selected.
        SelectionLabel.Text = clip?.Label is { Length: > 0 } label ? label : clip is null ? "Select a moment in Review or Timeline." : _project!.Sources.First(source => source.Id == clip.SourceId).DisplayName;
        if (clip is null || _project is null) return;
        var updating = _updating;
        _updating = true;
        try
        {
            var source = _project.Sources.First(item => item.Id == clip.SourceId);
            SourceRangeLabel.Text = source.Kind is SourceKind.Image or SourceKind.Title
                ? $"Still image · Display length {Time(clip.TimelineDurationFrames)}. The source is unchanged."
                : $"{Time(clip.SourceInFrame)} – {Time(clip.SourceOutFrameExclusive)} of {Time(source.DurationFrames)}\nOut is the first frame not included. Speed {clip.Speed.Value:0.###}×.";
            InFrame.Value = clip.SourceInFrame;
            OutFrame.Value = clip.SourceOutFrameExclusive;
            // Image and title clips have no source range to trim, so In and Out stay disabled for
            // them.
            InFrame.IsEnabled = OutFrame.IsEnabled = source.Kind is not (SourceKind.Image or SourceKind.Title);
            PositionFrame.Value = clip.TimelineStartFrame; DurationFrame.Value = clip.TimelineDurationFrames;
            TrackPicker.ItemsSource = _project.Tracks;
            TrackPicker.SelectedItem = _project.Tracks.First(track => track.Id == clip.TrackId);
            // Clips without appearance or audio are shown with neutral defaults: fit inside,
            // scale 1, opacity 1, audio off at gain 1.
            var appearance = clip.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0);
            var audio = clip.Audio ?? new ClipAudio(false, 1, 0, 0);
            var curveHasKeyframes = appearance.OpacityKeyframes.Length > 0;
            // A clip with an opacity keyframe curve disables the simple fade and dissolve
            // controls, and the summary text explains why.
            DissolveButton.IsEnabled = FadeInValue.IsEnabled = FadeOutValue.IsEnabled = !curveHasKeyframes;
            OpacityCurveSummary.Text = curveHasKeyframes
                ? $"{appearance.OpacityKeyframes.Length} source-frame opacity keys are retained from the edit plan. Trims and speed changes preserve that curve; simple fade/dissolve controls are unavailable for this occurrence."
                : "";
            // Every fit other than Fit maps to the second picker entry.
            FitPicker.SelectedIndex = appearance.Fit != FitMode.Fit ? 1 : 0;
            // Scale, opacity, offsets and gain are stored as fractions but shown as percentages.
            // For example, a scale of 0.5 displays as 50.
            ScaleValue.Value = appearance.Scale * 100; RotationValue.Value = appearance.RotationDegrees;
            OpacityValue.Value = appearance.Opacity * 100; OffsetXValue.Value = appearance.PositionX * 100; OffsetYValue.Value = appearance.PositionY * 100;
            SourceAudioCheck.IsChecked = audio.Enabled; GainValue.Value = audio.Gain * 100; FadeInValue.Value = appearance.FadeInFrames; FadeOutValue.Value = appearance.FadeOutFrames;
            AudioFadeInValue.Value = audio.FadeInFrames;
            AudioFadeOutValue.Value = audio.FadeOutFrames;
            // Matches the review list to the selection only when it differs. Because _updating is
            // true here, the resulting SelectionChanged does not re-enter SelectClip.
            if (ReviewList.ItemsSource is EditorReviewRow[] rows && rows.FirstOrDefault(row => row.Id == id) is { } found && ReviewList.SelectedItem != found)
                ReviewList.SelectedItem = found;
        }
        finally { _updating = updating; }
    }

    private string Time(long frame) => _project is null ? "00:00:00.000" : FrameTime(_project.Settings.FrameRate, frame).ToString(@"hh\:mm\:ss\.fff");
    /// <summary>
    /// Converts the rate's seconds to ticks at 10,000,000 per second, rounding half away from zero.
    /// For example, 0.03336666 s becomes 333,666.6 ticks and rounds to 333,667.
    /// </summary>
    private static TimeSpan FrameTime(Rational rate, long frame) => TimeSpan.FromTicks((long)decimal.Round(rate.FramesToSeconds(frame) * TimeSpan.TicksPerSecond, 0, MidpointRounding.AwayFromZero));

    private void ReviewSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // After selecting the clip chosen in the review list, playback jumps to that clip's first
        // timeline frame.
        if (_updating || ReviewList.SelectedItem is not EditorReviewRow row) return;
        SelectClip(row.Id);
        var clip = _project!.Clips.First(clip => clip.Id == row.Id);
        SeekFrame(clip.TimelineStartFrame);
    }
    private async void SourceSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Title sources have no media to preview and are ignored. Selection-driven previews are
        // also skipped while verification isolation is active.
        if (_updating || _suppressAutomaticPreviewForVerification || SourceList.SelectedItem is not SourceReference source || source.Kind is SourceKind.Title) return;
        await ShowSourceSelectionAsync(source);
    }

    private async void SourceItemClicked(object sender, ItemClickEventArgs args)
    {
        if (_updating || args.ClickedItem is not SourceReference source || source.Kind is SourceKind.Title) return;
        await ShowSourceSelectionAsync(source);
    }

    /// <summary>
    /// SelectClip(null) writes its empty-selection prompt first. The label is then replaced with
    /// the source summary.
    /// </summary>
    private async Task ShowSourceSelectionAsync(SourceReference source)
    {
        SelectClip(null);
        SelectionLabel.Text = $"{source.DisplayName}\nFull source · {Time(source.DurationFrames)}\nAdd to timeline to edit this moment.";
        await PreviewSourceAsync(source);
    }

    private void WorkingViewChanged(object sender, SelectionChangedEventArgs args) => QueueSessionContext();
    /// <summary>
    /// Does nothing while InspectorSplit is null.
    /// </summary>
    private void InspectorToggled(object sender, RoutedEventArgs args) { if (InspectorSplit != null) InspectorSplit.IsPaneOpen = InspectorToggle.IsChecked == true; }

    private void EditorResized(object sender, SizeChangedEventArgs args) => ApplyPaneLayout(args.NewSize.Width, args.NewSize.Height);

    /// <summary>
    /// The engine is captured before waiting on the gate. If another project became active while
    /// this command was queued, the work is refused rather than applied to the wrong project. If
    /// the editor lifetime is cancelled during the wait, the command is dropped silently.
    /// </summary>
    private async Task RunAsync(Func<Task> work)
    {
        var expectedEngine = _engine;
        try { await _commandGate.WaitAsync(_editorLifetime.Token); }
        catch (OperationCanceledException) { return; }
        _working = true;
        try
        {
            if (expectedEngine is not null && !ReferenceEquals(expectedEngine, _engine))
            {
                Notice("The active project changed. Please repeat this action in the intended project.");
                return;
            }
            // Any exception from the work is recorded and shown by ShowFailure. The gate is always
            // released so later commands can proceed.
            await work();
        }
        catch (Exception error) { ShowFailure(error); }
        finally
        {
            _working = false;
            _commandGate.Release();
        }
    }

    private void Notice(string text, InfoBarSeverity severity = InfoBarSeverity.Informational)
    {
        EditorNotice.Title = "";
        EditorNotice.Message = text;
        EditorNotice.Severity = severity;
        EditorNotice.IsOpen = true;
    }
    private void ShowFailure(Exception error)
    {
        InternalDiagnostics.Record("editor.operation", error);
        // Every failure is recorded. Only editor and media-engine exceptions show their own
        // message; any other error shows the generic text.
        Notice(error is EditorException or MediaEngineException ? error.Message : "This operation couldn’t be completed. Your project and originals are safe. Please try again.", InfoBarSeverity.Error);
    }

    internal void IsolateForVerification(string path)
    {
        // Points the workspace at the given path, drops the media reference and turns off
        // automatic source previews.
        _rootForVerification = path;
        _media = null;
        _suppressAutomaticPreviewForVerification = true;
    }
}

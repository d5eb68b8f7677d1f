/*
 * Handles the clip-editing commands of the editor workspace. Button and key handlers read the
 * selected clip and the input fields, build edit operations such as AddClip, TrimClip, MoveClip,
 * SetClipStyle and RemoveClip, and pass them to CommitAsync. Undo and redo read the current
 * revision, run on the engine off the UI thread and then reload the project. Review edits become
 * SetReview commits. Session context writes are debounced by a timer and chained in order, and cue
 * bindings and cue trim plans are turned into display text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Core;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    /// <summary>
    /// Builds a clip that appends the source to the first track of the matching kind: audio goes on
    /// a Music track, everything else on a Video track, and First throws if no such track exists.
    /// The start is the largest TimelineEndFrame on that track, or 0 when the track is empty; clips
    /// ending at 120 and 300 put the new clip at 300. Images and titles get five seconds converted
    /// by the project frame rate, and other sources their full length. The source range covers the
    /// whole source, and audio starts enabled only for audio sources.
    /// </summary>
    private EditorClip NewClip(SourceReference source)
    {
        var kind = source.Kind == SourceKind.Audio ? TrackKind.Music : TrackKind.Video;
        var track = _project!.Tracks.First(item => item.Kind == kind);
        long position = _project.Clips.Where(clip => clip.TrackId == track.Id).Select(clip => clip.TimelineEndFrame).DefaultIfEmpty(0).Max();
        long duration = source.Kind is SourceKind.Image or SourceKind.Title ? _project.Settings.FrameRate.SecondsToFrames(5) : source.DurationFrames;
        return new EditorClip(Guid.NewGuid(), source.Id, track.Id, 0, source.DurationFrames, position, duration, source.DisplayName, null, new ClipAudio(source.Kind == SourceKind.Audio));
    }

    private async void AddSourceClipClicked(object sender, RoutedEventArgs args)
    {
        // Both a selected source and a loaded project are required; otherwise the user only gets a
        // notice.
        if (SourceList.SelectedItem is not SourceReference source || _project is null) { Notice("Select a source in Project media first."); return; }
        var clip = NewClip(source);
        await CommitAsync([new AddClip(clip)]);
        // The clip is selected, the playhead moved and the clip revealed only when the project
        // after the commit contains the new id, so an add that did not land leaves the view
        // unchanged.
        if (_project.Clips.Any(c => c.Id == clip.Id))
        {
            SelectClip(clip.Id);
            Timeline.SetPlayhead(clip.TimelineStartFrame);
            Timeline.RevealClip(clip.Id);
            QueueAutomaticPreview();
        }
    }

    private async void TrimClicked(object sender, RoutedEventArgs args)
    {
        if (SelectedClip is null) return;
        // Errors from reading the fields or from the commit are shown to the user instead of
        // escaping the async void handler.
        try { await CommitAsync([new TrimClip(SelectedClip.Id, Whole(InFrame), Whole(OutFrame))]); }
        catch (Exception ex) { ShowFailure(ex); }
    }

    private async void DurationClicked(object sender, RoutedEventArgs args)
    {
        var clip = SelectedClip; if (clip is null || _project is null) return;
        try
        {
            var source = _project.Sources.First(item => item.Id == clip.SourceId);
            // Only images and titles take an explicit duration: the source range stays the same
            // and only the timeline length changes. A video's length follows from its range and
            // speed, so other kinds get a notice instead.
            if (source.Kind is SourceKind.Image or SourceKind.Title) { await CommitAsync([new TrimClip(clip.Id, clip.SourceInFrame, clip.SourceOutFrameExclusive, Whole(DurationFrame))]); }
            else Notice("For video, changing length changes speed. Use trim or the explicit Playback speed control.");
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    private async void MoveClicked(object sender, RoutedEventArgs args)
    {
        // Needs both a selected clip and a picked track; the clip moves to that track at the frame
        // entered in the position field.
        if (SelectedClip is not { } clip || TrackPicker.SelectedItem is not EditorTrack track) return;
        try { await CommitAsync([new MoveClip(clip.Id, track.Id, Whole(PositionFrame))]); }
        catch (Exception ex) { ShowFailure(ex); }
    }

    private async void SpeedClicked(object sender, RoutedEventArgs args)
    {
        var clip = SelectedClip; if (clip is null || _project is null) return;
        var source = _project.Sources.First(source => source.Id == clip.SourceId);
        if (source.Kind is SourceKind.Image or SourceKind.Title) { Notice("Still images have no playback speed. Adjust their timeline duration instead."); return; }
        // Maps the picker index to a speed factor; index -1 (nothing picked) is clamped to 0,
        // which gives 0.25x.
        decimal speed = new[] { .25m, .5m, 1m, 2m, 4m }[Math.Max(0, SpeedPicker.SelectedIndex)];
        // Timeline length is source length divided by speed, rounded half away from zero: a
        // 101-frame range at 2x gives 50.5, which becomes 51, and at 0.25x it becomes 404.
        long newDuration = (long)decimal.Round((clip.SourceOutFrameExclusive - clip.SourceInFrame) / speed, 0, MidpointRounding.AwayFromZero);
        // Speed is expressed only through the new timeline duration; the source range is passed
        // back unchanged.
        await CommitAsync([new TrimClip(clip.Id, clip.SourceInFrame, clip.SourceOutFrameExclusive, newDuration)]);
    }

    private async void StyleClicked(object sender, RoutedEventArgs args)
    {
        if (SelectedClip is not { } clip) return;
        try
        {
            // A NaN or infinite gain is rejected before anything is committed, and the catch below
            // shows it as a failure.
            if (double.IsNaN(GainValue.Value) || double.IsInfinity(GainValue.Value)) throw new EditorException("INVALID_GAIN", "Enter a valid audio gain.");
            // A clip without appearance settings starts from a default Fit appearance, so the
            // with-expression always has a base.
            var currentAppearance = clip.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0);
            // Percent fields are divided by 100, so a scale of 150 becomes 1.5 and an opacity of
            // 40 becomes 0.4. Fill is used only for picker index 1, and any other index means Fit.
            var appearance = currentAppearance with
            {
                Fit = FitPicker.SelectedIndex == 1 ? FitMode.Fill : FitMode.Fit,
                FadeInFrames = Whole(FadeInValue), FadeOutFrames = Whole(FadeOutValue),
                Scale = ScaleValue.Value / 100, RotationDegrees = RotationValue.Value, Opacity = OpacityValue.Value / 100,
                PositionX = OffsetXValue.Value / 100, PositionY = OffsetYValue.Value / 100
            };
            // Missing audio settings start as disabled; Enabled is then true only when the
            // checkbox is checked, so an indeterminate state counts as off.
            var currentAudio = clip.Audio ?? new ClipAudio(false);
            var audio = currentAudio with { Enabled = SourceAudioCheck.IsChecked == true, Gain = GainValue.Value / 100, FadeInFrames = Whole(AudioFadeInValue), FadeOutFrames = Whole(AudioFadeOutValue) };
            // Appearance and audio go together in a single SetClipStyle commit.
            await CommitAsync([new SetClipStyle(clip.Id, appearance, audio)]);
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    private async void RemoveClicked(object sender, RoutedEventArgs args)
    {
        if (SelectedClip is { } clip) await CommitAsync([new RemoveClip(clip.Id, "Removed by user")]);
    }

    private async void UndoClicked(object sender, RoutedEventArgs args) => await UndoAsync(false);
    private async void RedoClicked(object sender, RoutedEventArgs args) => await UndoAsync(true);
    /// <summary>
    /// The revision and the engine are read on the UI thread before the work moves to a background
    /// thread, so the lambda never reads the fields later. Each call passes a fresh 32-digit hex id
    /// (Guid format N), and the project is reloaded afterwards so the workspace shows the engine's
    /// result.
    /// </summary>
    private Task UndoAsync(bool redo) => RunAsync(async () =>
    {
        if (_engine is null || _project is null) return;
        long revision = _project.Revision;
        var engine = _engine;
        await Task.Run(() => redo ? engine.Redo(revision, Guid.NewGuid().ToString("N")) : engine.Undo(revision, Guid.NewGuid().ToString("N")));
        await ReloadProjectAsync();
    });

    private async void DecisionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Skips changes made while _updating is set and selections equal to the row's current
        // decision, so rebinding the list does not create commits. The combo index is cast
        // directly to ReviewDecision.
        if (_updating || sender is not ComboBox combo || combo.DataContext is not EditorReviewRow row || combo.SelectedIndex < 0 || combo.SelectedIndex == row.DecisionIndex) return;
        await SaveReviewAsync(row.Id, (ReviewDecision)combo.SelectedIndex, null);
    }

    private async void NotesLostFocus(object sender, RoutedEventArgs args)
    {
        // Notes are saved on focus loss, and only when the text differs from the row's stored
        // notes.
        if (_updating || sender is not TextBox text || text.DataContext is not EditorReviewRow row || text.Text == row.Notes) return;
        await SaveReviewAsync(row.Id, null, text.Text);
    }

    private Task SaveReviewAsync(Guid clipId, ReviewDecision? decision, string? notes)
    {
        // An unloaded project or an id that matches no clip completes at once without a commit.
        if (_project is null || !_project.Clips.Any(clip => clip.Id == clipId)) return Task.CompletedTask;
        // A clip with no annotation starts from a default unreviewed record, so setting only notes
        // or only the decision still gives a complete annotation.
        var original = _project.Annotations.FirstOrDefault(item => item.ClipId == clipId) ?? new ReviewAnnotation(Guid.NewGuid(), clipId, ReviewDecision.Unreviewed, "", true, false, false, 0, "User");
        return RunAsync(async () =>
        {
            long revision = _project!.Revision;
            // A null argument keeps the existing value, so one call changes either the decision or
            // the notes. The review is one SetReview commit against the revision read here; a
            // rejected commit throws, and RunAsync reports it.
            var updated = original with { Decision = decision ?? original.Decision, Notes = notes ?? original.Notes, RevisionContext = revision };
            await CommitCoreAsync([new SetReview(updated)], revision);
            UpdateSelectedClipPlacement();
        });
    }

    private async void EditorKeyDown(object sender, KeyRoutedEventArgs args)
    {
        // Keys are ignored while the workspace is inactive or focus is in a text input. The loop
        // walks up from the event source to this control and leaves the key to any combo box,
        // number box, slider, divider, button or tab it passes.
        if (!_active || ImageClipboardMenu.IsTextInput(args.OriginalSource as DependencyObject)) return;
        for (var current = args.OriginalSource as DependencyObject; current is not null && current != this; current = VisualTreeHelper.GetParent(current))
            if (current is ComboBox or NumberBox or Slider or EditorDivider or ButtonBase or TabView or TabViewItem) return;
        // The key event does not carry modifier state, so Control is read from the current
        // thread's keyboard state.
        bool control = (Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Control) & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;
        // Ctrl+Z undoes, Ctrl+Y redoes, Space toggles playback and Delete removes the selected
        // clip. Delete marks the key handled only when a clip is selected.
        if (control && args.Key == Windows.System.VirtualKey.Z) { args.Handled = true; await UndoAsync(false); }
        else if (control && args.Key == Windows.System.VirtualKey.Y) { args.Handled = true; await UndoAsync(true); }
        else if (args.Key == Windows.System.VirtualKey.Space && args.OriginalSource is not Button) { args.Handled = true; TogglePlay(); }
        else if (args.Key == Windows.System.VirtualKey.Delete) { if (SelectedClip is { } clip) { args.Handled = true; await CommitAsync([new RemoveClip(clip.Id, "Removed by user")]); } }
    }

    private void QueueSessionContext()
    {
        if (_project is null) return;
        // The timer is created on first use, and each call restarts it, so a burst of calls
        // produces one write 200 ms after the last call.
        if (_contextDelay is null)
        {
            _contextDelay = new() { Interval = TimeSpan.FromMilliseconds(200) };
            _contextDelay.Tick += (_, _) => { _contextDelay.Stop(); WriteSessionContext(); };
        }
        _contextDelay.Stop();
        _contextDelay.Start();
    }

    private void WriteSessionContext()
    {
        // Stopping the timer here lets a direct call replace a pending debounced write.
        _contextDelay?.Stop();
        if (_project is not { } project) return;
        // Each context takes the next version number. The view is Source during source playback;
        // otherwise it comes from the working-view index, and unknown indexes map to Timeline.
        var context = new EditorSessionContext(project.Id, _editorSessionId, ++_contextVersion, project.Revision, _selectedClip, Timeline.PlayheadFrame,
            _sourcePlayback ? "Source" : WorkingViews.SelectedIndex switch { 1 => "Review", 2 => "Proposals", _ => "Timeline" }, _active, DateTimeOffset.UtcNow);
        // Each write task awaits the previous one, so writes run in call order on a background
        // thread. Failures are recorded in diagnostics, so the chain never holds a faulted task.
        string directory = ProjectDirectory; var previous = _contextWrite;
        _contextWrite = Task.Run(async () => { try { await previous; new EditorSessionContextStore(directory).Write(context); } catch (Exception ex) { Services.InternalDiagnostics.Record("editor.context", ex); } });
    }

    private void UpdateCueBindingSummary()
    {
        if (CueBindingSummary is null) return;
        // The summary is cleared when no project is loaded or no clip is selected.
        if (_project is null || SelectedClip is not { } clip) { CueBindingSummary.Text = ""; return; }
        // Evaluates every cue binding in the project and keeps those on the selected clip, one
        // line per status with its strength and message.
        var statuses=CueConstraints.Evaluate(_project).Where(status=>status.Binding.ClipId==clip.Id).ToArray();
        CueBindingSummary.Text = string.Join("\n", statuses.Select(status=>$"{status.Binding.Strength} · {status.Message}"));
    }

    private static string DescribeCuePlan(CueTrimPlan plan)
    {
        // Starts with the requested, funded and still-needed frame counts, then adds one paragraph
        // per donor trim, one line per downstream move and one per warning.
        var text = new System.Text.StringBuilder($"Requested extension: {plan.TimingDeficitFrames} frames\nFunded: {plan.FundedFrames} · Still needed: {plan.UnfundedFrames} frames\n\n");
        // Source ranges are shown half-open. A donor without LostSourceIn is described as a
        // shorter still-image display instead of a lost range.
        foreach (var donor in plan.DonorTrims)
            text.AppendLine($"Shorten {donor.Label}: {donor.TimelineFramesLost} timeline frames. Source [{donor.BeforeSourceIn}, {donor.BeforeSourceOut}) → [{donor.AfterSourceIn}, {donor.AfterSourceOut}). Lost source: {(donor.LostSourceIn is null ? "none · shorter still-image display" : $"[{donor.LostSourceIn}, {donor.LostSourceOutExclusive})")}\n");
        foreach (var move in plan.DownstreamMoves) text.AppendLine($"Move {move.Label}: frame {move.BeforeFrame} → {move.AfterFrame}.");
        foreach (string warning in plan.Warnings) text.AppendLine(warning);
        text.AppendLine("Music, other tracks, rules and the fixed entrance are unchanged. This is a proposal, not an applied edit.");
        return text.ToString();
    }

    internal static bool ImportReportHasMappingsForVerification(EditorImportReport report)
    {
        // Builds the import report UI and checks its shape: a StackPanel with exactly two
        // expanders and an open InfoBar. Single throws when the panel has no InfoBar or more than
        // one.
        var panel = BuildImportReport(report).Content as StackPanel;
        return panel is not null && panel.Children.OfType<Expander>().Count() == 2 && panel.Children.OfType<InfoBar>().Single().IsOpen;
    }

}

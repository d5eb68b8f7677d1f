/*
 * Handles the workspace's opening paths: a dialog that turns the user's choices into sequence
 * settings for a new project, a picker for existing project files, and loading one source or clip
 * into the preview. Preview loading increments the shared playback version and rechecks it after
 * each await, so a newer open or a project switch makes older work return quietly. Still images go
 * straight into the image control; other media go through source preview and then the player.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using Windows.Storage;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    private async void NewProject_Click(object sender, RoutedEventArgs e)
    {
        // Ignored while other work or an export is running.
        if (_working || _exporting) return;
        var name = new TextBox { Header = "Project name", Text = "Untitled story", MaxLength = 120 };
        var canvas = new ComboBox { Header = "Canvas", SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch, ItemsSource = new[] { "Landscape · 16:9", "Portrait · 9:16", "Square · 1:1" } };
        var rate = new ComboBox { Header = "Frame rate", SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch, ItemsSource = new[] { "29.97 fps · 30000/1001", "24 fps", "25 fps", "30 fps", "60 fps" } };
        // Cancelling the dialog or leaving the name blank returns without creating anything.
        if (await new ContentDialog { XamlRoot = XamlRoot, Title = "Create a video project", Content = new StackPanel { Spacing = 14, MinWidth = 260, Children = { name, canvas, rate, new TextBlock { Text = "Fit preserves the complete image by default. Nothing is cropped, uploaded or analyzed automatically.", TextWrapping = TextWrapping.Wrap, FontSize = 12 } } }, PrimaryButtonText = "Create", CloseButtonText = "Cancel", DefaultButton = ContentDialogButton.Primary }.ShowAsync() != ContentDialogResult.Primary || string.IsNullOrWhiteSpace(name.Text)) return;
        // Index 0 and any unmatched index fall through to 30000/1001; for example, index 2 gives
        // 25/1.
        var fps = rate.SelectedIndex switch { 1 => new Rational(24, 1), 2 => new Rational(25, 1), 3 => new Rational(30, 1), 4 => new Rational(60, 1), _ => new Rational(30000, 1001) };
        // Index 1 gives portrait 1080x1920 and index 2 gives square 1080x1080; anything else gives
        // landscape 1920x1080. The audio rate is always 48000.
        var settings = canvas.SelectedIndex switch { 1 => new SequenceSettings(1080, 1920, fps, 48000), 2 => new SequenceSettings(1080, 1080, fps, 48000), _ => new SequenceSettings(1920, 1080, fps, 48000) };
        await CreateProjectAsync(ProjectSnapshot.Create(name.Text, settings));
    }
    /// <summary>
    /// Returns true both on success and when a newer request supersedes this one, and false only
    /// when PlayFileAsync reports failure. It throws on cancellation or when the file's hash no
    /// longer matches the source.
    /// </summary>
    private async Task<bool> OpenSourcePreviewAsync(SourceReference source, CancellationToken token, EditorClip? clip)
    {
        Pause();
        CancelPausedFrame();
        // Bumping the version makes any earlier open in flight see itself as stale; Stale also
        // trips if the open project changes.
        int version = ++_playbackVersion;
        var projectId = _project?.Id;
        bool Stale() => version != _playbackVersion || _project?.Id != projectId;
        PreviewEmpty.Visibility = Visibility.Collapsed;
        PreviewLabel.Text = "Opening · " + source.DisplayName;
        MediaProbe probe = await Media.ProbeAsync(source.LocalPath, token);
        token.ThrowIfCancellationRequested();
        if (Stale()) return true;
        // The hash comparison ignores case, so uppercase and lowercase hex digests still match.
        if (!probe.Sha256.Equals(source.Sha256, StringComparison.OrdinalIgnoreCase))
            throw new EditorException("SOURCE_CHANGED", "This source has changed. Relink it before viewing this version.");
        Pause();
        DisposePlayer();
        // Re-read after Pause and DisposePlayer, so later Stale checks compare against the version
        // current from here on.
        version = _playbackVersion;
        _directClip = clip;
        _directStill = source.Kind == SourceKind.Image && clip is not null;
        _sourcePlayback = clip is null;
        _renderedRevision = -1;
        _previewStartFrame = 0;
        _previewEndFrame = clip?.TimelineEndFrame ?? source.DurationFrames;
        _seeking = true;
        SeekBar.Minimum = 0;
        // The maximum is at least 1, so a one-frame source gets a 0..1 range instead of 0..0.
        SeekBar.Maximum = Math.Max(1L, _previewEndFrame - 1);
        _seeking = false;
        ResizeMediaPresentation();
        if (source.Kind == SourceKind.Image)
        {
            var file = await StorageFile.GetFileFromPathAsync(source.LocalPath);
            using var stream = await file.OpenReadAsync();
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(stream);
            token.ThrowIfCancellationRequested();
            if (Stale()) return true;
            SourceImage.Source = bitmap;
            SourceImage.Visibility = Visibility.Visible;
            ProjectPlayer.Visibility = Visibility.Collapsed;
            // A still clip counts as already rendered for the project's current revision.
            if (clip is not null) _renderedRevision = _project!.Revision;
            PreviewLabel.Text = clip is null ? "FULL SOURCE · " + source.DisplayName : "TIMELINE · Ready";
            // Play is enabled only for a timeline clip, not for a full-source still.
            PlayButton.IsEnabled = clip is not null;
            SeekFrame(clip is null ? 0 : Timeline.PlayheadFrame);
            return true;
        }
        await PreviewSourceAsync(source, token);
        token.ThrowIfCancellationRequested();
        if (Stale()) return true;
        bool playing = await PlayFileAsync(source.LocalPath, clip is null ? 0 : Timeline.PlayheadFrame, clip, token, source);
        if (playing)
        {
            // Waits for the paused frame before labelling the preview ready.
            await _pausedFrameTask;
            token.ThrowIfCancellationRequested();
            if (clip is not null) _renderedRevision = _project!.Revision;
            PreviewLabel.Text = clip is null ? "FULL SOURCE · " + source.DisplayName : "TIMELINE · Ready";
        }
        return playing;
    }
    private async void OpenProject_Click(object sender, RoutedEventArgs e)
    {
        if (_working || _exporting) return;
        var picker = new Windows.Storage.Pickers.FileOpenPicker(); InitializePicker(picker); picker.FileTypeFilter.Add(".nmproject");
        var file = await picker.PickSingleFileAsync(); if (file != null) await OpenProjectAsync(file.Path);
    }
}

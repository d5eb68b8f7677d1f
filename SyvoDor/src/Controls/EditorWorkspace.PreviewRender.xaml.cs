/*
 * Shows source stills and rendered timeline previews in the editor workspace, and restores saved
 * checkpoints. ShowSelectedPreview picks a source and hands it to PreviewSourceAsync, which
 * decodes a thumbnail into SourceImage. RenderPreviewAsync renders the whole project or one
 * passage, resets the seek range and plays the result. Renders share _renderCancellation: a newer
 * render replaces it, so an older one stops updating the UI. Project Id and _playbackVersion are
 * captured before each await, and a result is dropped if they changed while it waited.
 * RestoreCheckpoint lists the engine's checkpoints in a dialog and restores the chosen one through
 * RunAsync.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Storage.Streams;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    /// <summary>
    /// Only video and image sources are handled; any other kind returns without changing the
    /// preview.
    /// </summary>
    private async Task PreviewSourceAsync(SourceReference source, CancellationToken token = default)
    {
        switch (source.Kind)
        {
            case SourceKind.Video or SourceKind.Image:
                // Project and playback version are captured before the awaits so that a still
                // finishing after a project switch or playback change is discarded by the check
                // after decoding.
                var currentProject = _project;
                int version = _playbackVersion;
                var item = new MediaItem
                {
                    Key = source.Id.ToString(),
                    Hash = source.Sha256,
                    Name = source.DisplayName,
                    Path = source.LocalPath,
                    Paths = new[] { source.LocalPath },
                    MediaType = source.Kind == SourceKind.Video ? "Video" : "Photo"
                };
                byte[]? thumb = await ThumbnailService.Shared.LoadAsync(item, 1024, token, false);
                // The fallback runs only for a video in an open project whose thumbnail came back
                // null or empty: the media layer writes one frame to a file and its bytes are used
                // instead.
                if (thumb is not { Length: > 0 } && currentProject is not null && source.Kind == SourceKind.Video)
                {
                    var inspected = await Media.InspectSourceAsync(source, currentProject.Settings,
                        new InspectionRequest(InspectionKind.Frame, 0, 1, 1280), token);
                    thumb = await File.ReadAllBytesAsync(inspected.Path, token);
                }
                // With no bytes at all the previous image stays on screen.
                if (thumb is not { Length: > 0 }) return;

                var stream = new InMemoryRandomAccessStream();
                try
                {
                    using (var writer = new DataWriter(stream))
                    {
                        writer.WriteBytes(thumb);
                        await writer.StoreAsync();
                        // Detaching hands the stream back before the writer is disposed, so
                        // disposing the writer leaves the stream open for the bitmap.
                        writer.DetachStream();
                    }
                    // Writing leaves the position at the end; without rewinding, the bitmap would
                    // read from the end of the data.
                    stream.Seek(0);
                    var bitmap = new BitmapImage();
                    await bitmap.SetSourceAsync(stream);
                    if (token.IsCancellationRequested || currentProject?.Id != _project?.Id || version != _playbackVersion) return;
                    SourceImage.Source = bitmap;
                    SourceImage.Visibility = Visibility.Visible;
                    PreviewEmpty.Visibility = Visibility.Collapsed;
                }
                finally { stream.Dispose(); }
                break;
        }
    }

    private async void ShowSelectedPreview()
    {
        // If the clip's source is no longer in the project, the lookup yields null and nothing
        // is shown.
        var selected = SelectedClip is { } clip ? _project?.Sources.FirstOrDefault(item => item.Id == clip.SourceId) : SourceList.SelectedItem as SourceReference;
        // Title items have no media file, so they get no still.
        if (selected is null || selected.Kind == SourceKind.Title) return;
        await PreviewSourceAsync(selected);
    }

    private async Task<bool> RenderPreviewAsync(bool automatic, string label, ProjectSnapshot snapshot,
        ProjectFrameRange? passage = null)
    {
        // A manual render replaces any automatic preview that is still waiting to run.
        if (!automatic) CancelAutomaticPreview();
        // An empty timeline can still render a passage; only a full preview needs a positive
        // duration.
        if (snapshot.DurationFrames <= 0 && passage is null)
        {
            Notice("Add a moment to the timeline first."); return false;
        }
        if (_exporting) { Notice("Your export is rendering a pinned revision. You can keep editing; update the preview after it finishes."); return false; }
        // Cancelling and replacing the shared source makes every stale check in an older render
        // fail, so it stops touching the UI and its finally block leaves the overlay to this
        // render.
        _renderCancellation?.Cancel();
        var cancellation = new CancellationTokenSource();
        _renderCancellation = cancellation;
        _previewRendering = true;
        RenderOverlay.Visibility = Visibility.Visible;
        PreviewEmpty.Visibility = Visibility.Collapsed;
        _previewRenderCount++;
        Pause();
        RenderStatus.Text = "Preparing your timeline…";
        RenderProgressBar.IsIndeterminate = false;
        RenderProgressBar.Value = 0;
        var progress = new Progress<RenderProgress>(value => DispatcherQueue.TryEnqueue(() =>
        {
            // Progress callbacks can arrive after this render was superseded; those are ignored.
            if (cancellation.IsCancellationRequested || _renderCancellation != cancellation) return;
            // The engine names each stage in words (verifying originals, rendering, checking frames).
            RenderStatus.Text = string.IsNullOrWhiteSpace(value.Stage) ? "Rendering the reel from your edit graph" : value.Stage;
            // A fraction of 0.4 shows 40; a value below 0 or above 1 switches the bar to
            // indeterminate.
            RenderProgressBar.Value = value.Fraction * 100; RenderProgressBar.IsIndeterminate = value.Fraction is < 0 or > 1;
        }));
        try
        {
            var rendered = passage is null
                ? await Media.RenderPreviewAsync(snapshot, progress, cancellation.Token)
                : await Media.RenderPassageAsync(snapshot, passage, progress, cancellation.Token);
            if (cancellation.IsCancellationRequested || cancellation != _renderCancellation ||
                _project?.Id != snapshot.Id) return false;
            _sourcePlayback = false;
            _directClip = null;
            _directStill = false;
            _renderedRevision = rendered.Revision;
            ResizeMediaPresentation();
            _previewStartFrame = rendered.ProjectStartFrame;
            // A passage ends at its exclusive end frame; a full preview ends at the project
            // duration.
            _previewEndFrame = passage?.EndFrameExclusive ?? snapshot.DurationFrames;
            // Raising _seeking marks these range changes as programmatic rather than a user seek.
            _seeking = true;
            // Minimum drops to 0 first so the new Maximum is never below the old Minimum. Example:
            // old range 500–900, passage 100–200 gives 0, then Maximum 199, then Minimum 100. A
            // one-frame project still gets Maximum 1.
            SeekBar.Minimum = 0; SeekBar.Maximum = Math.Max(1, _previewEndFrame - 1); SeekBar.Minimum = _previewStartFrame;
            _seeking = false;
            var source = await Media.RegisterSourceAsync(rendered.Path, snapshot.Settings, cancellationToken: cancellation.Token);
            // A full preview resumes at the timeline playhead, and a passage starts at its own
            // first frame.
            if (!await PlayFileAsync(rendered.Path, passage is null ? Timeline.PlayheadFrame : _previewStartFrame,
                cancellationToken: cancellation.Token, frameSource: source))
            {
                Notice("The preview could not open for playback. Your edit is saved; use Refresh preview to try again.", InfoBarSeverity.Warning);
                return false;
            }
            if (cancellation.IsCancellationRequested || _project?.Id != snapshot.Id) return false;
            // Waits for the paused frame to be shown, then checks again because the project may
            // have changed meanwhile.
            await _pausedFrameTask;
            if (cancellation.IsCancellationRequested || _project?.Id != snapshot.Id) return false;
            PreviewLabel.Text = $"{label} · Revision {rendered.Revision}";
            // When the project has moved past the rendered revision, the label says so, so the
            // preview is not taken as current.
            if (label == "PROJECT PREVIEW" && _project?.Revision != rendered.Revision)
                PreviewLabel.Text += $" · Project now {_project?.Revision}; update when ready";
            Notice("Preview ready · Rendered locally from the same edit graph as export."); return true;
        }
        catch (OperationCanceledException)
        {
            // The cancellation notice appears only for a manual render, while the workspace is
            // active, on the same project and when no newer render has replaced this one.
            if (!automatic && _active && _project?.Id == snapshot.Id && _renderCancellation == cancellation)
                Notice("Preview cancelled. Your edits are saved.");
            return false;
        }
        catch (Exception exception)
        {
            if (!cancellation.IsCancellationRequested && _project?.Id == snapshot.Id) ShowFailure(exception);
            return false;
        }
        finally
        {
            // Only the current render clears the shared state and hides the overlay; a superseded
            // one just disposes its own token source.
            if (_renderCancellation == cancellation)
            {
                _renderCancellation = null;
                _previewRendering = false;
                RenderOverlay.Visibility = Visibility.Collapsed;
            }
            cancellation.Dispose();
        }
    }

    private void RestoreCheckpoint_Click(object sender, RoutedEventArgs e) => RestoreCheckpoint();
    private async void RestoreCheckpoint()
    {
        if (_engine is null || _project is null) return;
        var engine = _engine;
        // The revision is captured before the dialog opens, so the restore is based on the
        // revision the user saw when choosing.
        var baseRevision = _project.Revision;
        try
        {
            // Reading checkpoints runs off the UI thread.
            var checkpoints = await Task.Run(engine.Checkpoints);
            if (checkpoints.Length == 0)
            {
                Notice("Save a named checkpoint before making a larger edit, then restore it here when needed.");
                return;
            }
            var list = new ListView
            {
                ItemsSource = checkpoints.Reverse().Select(checkpoint => new EditorCheckpointChoice(checkpoint)).ToArray(),
                MaxHeight = 260
            };
            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(list);
            panel.Children.Add(new TextBlock
            {
                Text = "Restoring replaces newer placements, source links, decisions, protections, cues and project settings. Originals stay untouched. One Undo can reverse this restore.",
                TextWrapping = TextWrapping.Wrap
            });
            var result = await new ContentDialog
            {
                XamlRoot = XamlRoot, Title = "Restore a checkpoint", Content = panel,
                PrimaryButtonText = "Restore selected", CloseButtonText = "Cancel"
            }.ShowAsync();
            // Cancel, or Restore with nothing selected, leaves the project unchanged.
            if (result != ContentDialogResult.Primary || list.SelectedItem is not EditorCheckpointChoice choice) return;

            await RunAsync(async () =>
            {
                await RestoreCheckpointRevisionAsync(baseRevision, choice);
                Notice("Checkpoint restored with one Undo step.", InfoBarSeverity.Success);
            });
        }
        catch (Exception exception) { ShowFailure(exception); }
    }
}

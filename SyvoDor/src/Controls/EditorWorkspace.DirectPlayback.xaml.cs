/*
 * Plans cue-preserving tail extensions and plays sources directly in the editor preview. The trim
 * dialog collects a cue-bound later entrance, an extension length and donor clips, and asks the
 * engine for a plan off the UI thread. It shows the plan for review, then files it as a proposal
 * and reloads the project. Direct playback starts a MediaPlayer on the source file without
 * rendering, and every start bumps _playbackVersion so that handlers and still refreshes from an
 * older player discard their results. Paused stills are decoded one frame at a time and shown only
 * if that playback, project and paused player are all still current.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using SyvoDor.Services;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    private void TrimWithCue_Click(object sender, RoutedEventArgs e) => ShowTrimWithCueDialog();

    private async void ShowTrimWithCueDialog()
    {
        // The fields are copied to locals so the whole dialog, including the code after each
        // await, works on one project, engine and clip.
        var project = _project; var engine = _engine; var clip = SelectedClip;
        if (project is null || engine is null || clip is null) return;
        // A choice is a hard cue anchored to a clip start whose clip lies later on the selected
        // clip's track. That track must also have a clip ending where the selected clip ends, at
        // or before the cue frame, with source left after its out point to extend into.
        var choices = project.CueBindings.Where(binding => binding.Strength == CueStrength.Hard &&
                binding.Anchor == CueAnchor.ClipStart)
            .Where(binding => project.Clips.Any(candidate => candidate.Id == binding.ClipId &&
                candidate.TrackId == clip.TrackId && candidate.TimelineStartFrame > clip.TimelineStartFrame) &&
                project.Clips.Any(candidate =>
                candidate.TrackId == clip.TrackId && candidate.TimelineEndFrame == clip.TimelineEndFrame &&
                candidate.TimelineEndFrame <= CueFrame(project, binding) &&
                candidate.SourceOutFrameExclusive < project.Sources.First(source => source.Id == candidate.SourceId).DurationFrames))
            .Select(binding => new EditorBindingChoice(binding, project)).ToArray();
        // With no qualifying cue there is nothing to preserve, so the dialog is replaced by a
        // hint.
        if (choices.Length == 0)
        {
            Notice("First anchor a later occurrence's start to a hard music cue on this picture track. Then select the earlier moment to extend.",
                InfoBarSeverity.Informational);
            return;
        }
        var boundary = new ComboBox { Header = "Entrance that must stay fixed", ItemsSource = choices,
            SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
        // Defaults to one second of frames at the project rate and accepts 1 to 1000000.
        var amount = new NumberBox { Header = "Extend the tail by (timeline frames)", Minimum = 1,
            Value = project.Settings.FrameRate.SecondsToFrames(1m), Maximum = 1000000,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
        var donors = new ListView { SelectionMode = ListViewSelectionMode.Multiple, MaxHeight = 190,
            DisplayMemberPath = nameof(EditorDonorChoice.Label) };
        // Donors are the other clips on the same track that start after the selected clip and
        // before the chosen entrance. If the entrance clip is not found, only the lower bound
        // applies. With no boundary selected the list is empty.
        void RefreshDonors()
        {
            if (boundary.SelectedItem is not EditorBindingChoice selected) { donors.ItemsSource = Array.Empty<EditorDonorChoice>(); return; }
            var entrance = project.Clips.FirstOrDefault(candidate => candidate.Id == selected.Binding.ClipId);
            donors.ItemsSource = project.Clips.Where(candidate => candidate.TrackId == clip.TrackId && candidate.Id != clip.Id &&
                    candidate.TimelineStartFrame > clip.TimelineStartFrame &&
                    (entrance is null || candidate.TimelineStartFrame < entrance.TimelineStartFrame))
                .Select(candidate => new EditorDonorChoice(candidate, project)).ToArray();
        }
        boundary.SelectionChanged += (_, _) => RefreshDonors();
        // Called once up front so the list is filled for the default selection before the dialog
        // opens.
        RefreshDonors();
        var panel = new StackPanel { Spacing = 12, MinWidth = 280, MaxWidth = 500 };
        panel.Children.Add(new TextBlock { Text = "Select the tails you are willing to shorten. The planner preserves current speed, source protections, locks and the later entrance. Contiguous cuts are supported; gaps and dissolves require a different explicit edit.",
            TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(boundary); panel.Children.Add(amount);
        panel.Children.Add(new TextBlock { Text = "Permitted donor occurrences · select one or more" });
        panel.Children.Add(donors);
        var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = "Plan an extension without moving the cue",
            Content = new ScrollViewer { Content = panel, MaxHeight = 430 },
            PrimaryButtonText = "Calculate plan", CloseButtonText = "Cancel" };
        // Cancel, or a boundary left unselected, ends here with nothing changed.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary ||
            boundary.SelectedItem is not EditorBindingChoice selectedBoundary) return;
        try
        {
            // The donor list comes from the user's selection and may be empty; the planner decides
            // whether the exchange works.
            var request = new CueTrimPlanRequest(clip.Id, Whole(amount), selectedBoundary.Binding.Id,
                donors.SelectedItems.Cast<EditorDonorChoice>().Select(c => c.Clip.Id).ToArray(), 1);
            // The plan is computed against the current revision on a worker thread, keeping the UI
            // responsive.
            var plan = await Task.Run(() => engine.PlanCueTrim(project.Revision, request));
            var preview = DescribeCuePlan(plan);
            // When the plan cannot apply, the primary button is disabled, so only Cancel leaves
            // this dialog.
            var review = await (new ContentDialog { XamlRoot = XamlRoot,
                Title = plan.CanApply ? "Review the exact timing exchange" : "No safe timing exchange found",
                Content = new ScrollViewer { Content = new TextBlock { Text = preview,
                    TextWrapping = TextWrapping.Wrap, MaxWidth = 560 }, MaxHeight = 400 },
                PrimaryButtonText = "Create proposal", IsPrimaryButtonEnabled = plan.CanApply,
                CloseButtonText = "Cancel" }).ShowAsync();
            if (review != ContentDialogResult.Primary) return;
            // The plan becomes a proposal, so it goes through the same before/after comparison
            // and approval as any other suggestion before it changes the cut.
            await RunAsync(async () =>
            {
                // The proposal is based on the plan's base revision and gets a fresh id as 32 hex
                // digits without hyphens.
                await Task.Run(() => engine.CreateProposal(plan.BaseRevision, plan.Operations,
                    "Adjust picture tail for music cue", "Human editor", Guid.NewGuid().ToString("N")));
                await ReloadProjectAsync();
            });
            WorkingViews.SelectedIndex = 2;
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    /// <summary>
    /// Opens a source in the preview with no render, from the playhead: a photo as a still
    /// (OpenSourcePreviewAsync), anything else in the player (TryPlayDirectDayCutAsync).
    /// </summary>
    private Task<bool> OpenImmediateSourceAsync(SourceReference source, EditorClip? clip, CancellationToken token) =>
        source.Kind == SourceKind.Image
            ? OpenSourcePreviewAsync(source, token, clip)
            : TryPlayDirectDayCutAsync(clip, source.LocalPath, token, source, clip is null ? 0 : Timeline.PlayheadFrame);

    /// <summary>
    /// Loads a file into a new MediaPlayer and returns true once it opens. It returns false if a
    /// newer playback replaced it, the media failed or ten seconds passed. A non-null clip limits
    /// playback to that clip's source range.
    /// </summary>
    private async Task<bool> TryPlayDirectDayCutAsync(EditorClip? directClip, string path, CancellationToken cancellationToken,
        SourceReference frameSource, long seek)
    {
        // Disposing the old player and bumping the version before the first await makes every
        // pending callback of earlier calls stale.
        DisposePlayer();
        var version = ++_playbackVersion;
        var file = await StorageFile.GetFileFromPathAsync(path);
        cancellationToken.ThrowIfCancellationRequested();
        // Another call began while the file was being resolved, so this one gives up without
        // touching shared state.
        if (version != _playbackVersion) return false;
        _directClip = directClip;
        _directStill = false;
        _nativeMediaOpened = false;
        _frameSource = frameSource;
        _seekAfterOpen = seek;
        // The seek bar, timecode and playhead run over the clip's place on the timeline, or over
        // the whole file as source playback.
        _sourcePlayback = directClip is null;
        // -1 marks that no project revision stands behind source playback.
        _renderedRevision = directClip is null ? -1 : _project!.Revision;
        _previewStartFrame = directClip?.TimelineStartFrame ?? 0;
        _previewEndFrame = directClip?.TimelineEndFrame ?? frameSource.DurationFrames;
        _seeking = true;
        // The bar spans start to end minus one, at least 1. A clip at frames 100–148 gives
        // 100..147. Minimum is dropped to 0 first so the new Maximum is not coerced by an old,
        // higher Minimum.
        SeekBar.Minimum = 0; SeekBar.Maximum = Math.Max(1, _previewEndFrame - 1); SeekBar.Minimum = _previewStartFrame;
        _seeking = false;
        ResizeMediaPresentation();
        ResetLoopRange();
        PreviewLabel.Text = directClip is null ? "FULL SOURCE · " + frameSource.DisplayName : CutDisplayName(directClip);
        _playerSource = MediaSource.CreateFromStorageFile(file);
        _player = new MediaPlayer { AutoPlay = false };
        // Continuations run asynchronously so the awaiting caller never resumes inline inside the
        // UI-thread handler that completes the task.
        var opened = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        PlayButton.IsEnabled = false; PlayButton.Icon = new SymbolIcon(Symbol.Play);
        EnsurePlaybackClock();
        // Every callback is marshalled to the UI thread and checks the version it captured, so a
        // late event from a replaced player cannot drive the current one.
        _player.MediaOpened += (player, _) => MarshalToUiThread(() =>
        {
            if (version != _playbackVersion) { opened.TrySetResult(false); return; }
            _nativeMediaOpened = true;
            // A clip plays at its own speed, as PositionToProjectFrame counts its frames.
            if (directClip is not null) player.PlaybackSession.PlaybackRate = directClip.Speed.Value;
            PlayButton.IsEnabled = true;
            // Shows the frame at the playhead: the player seeks there, and while paused its exact
            // frame is decoded as a still.
            SeekFrame(_seekAfterOpen);
            UpdatePlaybackState();
            opened.TrySetResult(true);
        });
        // The waiter is released even for a stale version, but only the current playback records
        // and reports the error.
        _player.MediaFailed += (_, a) => MarshalToUiThread(() =>
        {
            opened.TrySetResult(false);
            if (version != _playbackVersion) return;
            var message = a.ErrorMessage;
            // When the platform gives no message, one is built from the error code and the
            // extended error.
            if (string.IsNullOrEmpty(message)) message = $"{a.Error}: {a.ExtendedErrorCode?.Message}";
            InternalDiagnostics.Record("editor.permit-media-opened", new InvalidOperationException(message), 0);
            ReportPlaybackProblem(message);
        });
        _player.PlaybackSession.PlaybackStateChanged += (_, _) => MarshalToUiThread(UpdatePlaybackState);
        _player.MediaEnded += (_, _) => MarshalToUiThread(UpdatePlaybackState);
        ProjectPlayer.SetMediaPlayer(_player);
        ProjectPlayer.Visibility = Visibility.Visible; PreviewEmpty.Visibility = Visibility.Collapsed; SourceImage.Visibility = Visibility.Collapsed;
        // The playback item starts at the clip's source in point and lasts out minus in. With in
        // 48 and out 96, 48 frames play from frame 48's time.
        if (directClip is not null)
        {
            var fps = _project!.Settings.FrameRate;
            _player.Source = new MediaPlaybackItem(_playerSource, FrameTime(fps, directClip.SourceInFrame),
                FrameTime(fps, directClip.SourceOutFrameExclusive - directClip.SourceInFrame));
        }
        else
            _player.Source = _playerSource;
        try
        {
            // A timeout returns false, while cancellation surfaces as OperationCanceledException.
            // In either case the player stays attached.
            return await opened.Task.WaitAsync(TimeSpan.FromSeconds(10), cancellationToken);
        }
        catch (TimeoutException) { return false; }
    }

    /// <summary>
    /// Decodes one frame through media inspection and shows it as a bitmap in place of the player.
    /// It owns the cancellation source it is given and disposes it when done.
    /// </summary>
    private async Task RefreshStillPreviewAsync(bool immediate, CancellationTokenSource cancellation, SourceReference source,
        ProjectSnapshot project, long frame, int version)
    {
        try
        {
            // Unless immediate, a 60 ms delay lets rapid requests cancel this one before any
            // decoding work starts.
            if (!immediate) await Task.Delay(60, cancellation.Token);
            var inspection = await Media.InspectSourceAsync(source, project.Settings,
                new InspectionRequest(InspectionKind.Frame, frame, frame + 1, 1280), cancellation.Token);
            cancellation.Token.ThrowIfCancellationRequested();
            var file = await StorageFile.GetFileFromPathAsync(inspection.Path);
            using var stream = await file.OpenReadAsync();
            var image = new BitmapImage();
            await image.SetSourceAsync(stream);
            // The checks run after all the awaits. A newer playback, another project, a missing
            // player or active playback means the decoded frame is stale and is dropped.
            if (cancellation.IsCancellationRequested || version != _playbackVersion ||
                project.Id != _project?.Id || _player is null ||
                _player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing) return;
            SourceImage.Source = image;
            SourceImage.Visibility = Visibility.Visible;
            ProjectPlayer.Visibility = Visibility.Collapsed;
            PreviewEmpty.Visibility = Visibility.Collapsed;
            SourceImage.InvalidateMeasure();
            MediaPresentation.InvalidateArrange();
            MediaPresentation.UpdateLayout();
            // Records which frame the still actually shows.
            _displayedStillFrame = frame;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { InternalDiagnostics.Record("editor.paused-frame", ex, 0); if (version == _playbackVersion && _pausedFrameCancellation == cancellation) _requestedStillFrame = -1; }
        finally { if (_pausedFrameCancellation == cancellation) _pausedFrameCancellation = null; cancellation.Dispose(); }
    }
}

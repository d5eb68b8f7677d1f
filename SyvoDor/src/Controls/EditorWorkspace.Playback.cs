/*
 * Drives the editor's preview area and the panes around it, and builds a summary panel for an
 * import report. Pane sizes are kept in `_panes`. The divider handlers, arrow keys and the window
 * size all change `_panes` and call `ApplyPaneLayout`. The result is read from and saved to the
 * `editorPanels` preference. `PlayFileAsync` replaces the `MediaPlayer` and sets the previewed
 * frame range. `PlaybackTick`, `TogglePlay` and `SeekFrame` keep the seek bar, timecode and
 * timeline playhead in step with it. A clip playing as a still is timed by `_stillClock`. When a
 * video is paused, `QueuePausedFrame` requests a still frame for the current position.
 */
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Media;
using SyvoDor.Services;
using System.Linq;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using Primitives = Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Microsoft.Windows.ApplicationModel.Resources;
using WinRT.Interop;
using MediaSource = Windows.Media.Core.MediaSource;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace
{
    /// <summary>
    /// The info bar shows Success only when the report can be committed. The sources and
    /// occurrences are each collapsed into one read-only text box inside an expander, so a long
    /// report stays inside the 440-pixel scroll area.
    /// </summary>
    private static ScrollViewer BuildImportReport(EditorImportReport report)
    {
        var panel = new StackPanel { Spacing = 12, MinWidth = 280, MaxWidth = 620 };
        panel.Children.Add(new InfoBar
        {
            IsOpen = true,
            IsClosable = false,
            Severity = report.CanCommit ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            Title = report.CanCommit
                ? "Ready to create a new project"
                : "Resolve these compatibility issues first",
            Message = $"{report.PlanIdentity} · {report.PlanRevision}\n{report.Sources.Length:N0} sources · {report.Occurrences.Length:N0} editing occurrences"
        });
        panel.Children.Add(new TextBlock
        {
            Text = "Source/timeline frames, retiming, tracks, effects and legacy references are preserved explicitly. This does not reconstruct a cut from a finished movie or replace an existing project.",
            TextWrapping = TextWrapping.Wrap
        });
        if (report.Snapshot is { } snapshot)
            panel.Children.Add(new TextBlock
            {
                Text = $"{snapshot.Settings.Width} × {snapshot.Settings.Height} · {snapshot.Settings.FrameRate.Numerator}/{snapshot.Settings.FrameRate.Denominator} fps · {snapshot.Tracks.Length} tracks",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12
            });
        foreach (var issue in report.Issues)
            panel.Children.Add(new TextBlock
            {
                Text = $"{issue.Subject} · {issue.Code}\n{issue.Message}",
                TextWrapping = TextWrapping.Wrap
            });
        // Each source becomes one block, and blocks are separated by a blank line.
        var sources = string.Join("\n\n", report.Sources.Select(source =>
            $"{source.Key} · {(source.Verified ? "Verified" : "Not verified")}\nOriginal reference: {source.LegacyReference}\n{source.DurationFrames} source frames · SHA-256 {source.Sha256}"));
        panel.Children.Add(new Expander
        {
            Header = "Source identity and verification",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = ReportText(sources)
        });
        // Project ranges are half-open like the source ranges. For example, start 100 with
        // duration 50 is shown as [100, 150).
        var occurrences = new System.Text.StringBuilder();
        foreach (var occurrence in report.Occurrences)
            occurrences.AppendLine(
                $"{occurrence.Key} · {occurrence.SourceKey}\n" +
                $"Source [{occurrence.SourceInFrame}, {occurrence.SourceOutFrameExclusive}) → project [{occurrence.TimelineStartFrame}, {occurrence.TimelineStartFrame + occurrence.TimelineDurationFrames})\n" +
                $"Speed {occurrence.Speed.Numerator}/{occurrence.Speed.Denominator} · Original reference: {occurrence.LegacyReference}\n");
        panel.Children.Add(new Expander
        {
            Header = "Exact occurrence mappings",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = ReportText(occurrences.ToString())
        });
        panel.Children.Add(new TextBlock
        {
            Text = "Confirmation rechecks this exact report and every source. Changed or unsupported material blocks import; no partial project is created.",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        });
        return new ScrollViewer { Content = panel, MaxHeight = 440, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    /// <summary>
    /// Builds a read-only, wrapping text box for long report text, capped at 220 pixels high so it
    /// scrolls inside its expander.
    /// </summary>
    private static TextBox ReportText(string text) => new()
    {
        Text = text,
        IsReadOnly = true,
        AcceptsReturn = true,
        TextWrapping = TextWrapping.Wrap,
        MaxHeight = 220,
        FontSize = 12
    };

    private static PaneLayout ReadPaneLayout()
    {
        try
        {
            // A missing preference becomes the JSON literal null, which deserializes to null, so
            // it falls through to the default layout.
            var layout = JsonSerializer.Deserialize<PaneLayout>(UserPreferences.Text("editorPanels") ?? "null")
                ?? new PaneLayout(.45, 200, 278);
            // A NaN or infinite value in any of the three fields makes the sum non-finite, which
            // resets all three fields. Finite values are clamped instead; for example, a stored
            // share of .95 becomes .85.
            return double.IsFinite(layout.PreviewShare + layout.MediaWidth + layout.InspectorWidth)
                ? new(Math.Clamp(layout.PreviewShare, .15, .85),
                    Math.Clamp(layout.MediaWidth, 160, 380),
                    Math.Clamp(layout.InspectorWidth, 240, 480))
                : new(.45, 200, 278);
        }
        catch
        {
            // Malformed JSON or a failed preference read gives the defaults instead of an
            // exception.
            return new(.45, 200, 278);
        }
    }

    private void ApplyPaneLayout(double width, double height)
    {
        // Does nothing while `MediaColumn` is null.
        if (MediaColumn is null) return;
        // At 1080 pixels wide or more, the media rail is shown and the inspector sits inline.
        // Below that, the rail collapses and the inspector becomes an overlay.
        var persistent = width >= 1080;
        // In the narrow layout, header actions get 60% of the width, but never less than 160
        // pixels. For example, 800 wide gives 480.
        EditorHeaderActions.MaxWidth = persistent
            ? double.PositiveInfinity
            : Math.Max(160, width * .6);
        MediaColumn.Width = new GridLength(persistent ? _panes.MediaWidth : 0);
        MediaRail.Visibility = MediaDivider.Visibility = persistent
            ? Visibility.Visible
            : Visibility.Collapsed;
        // The stored inspector width is kept, but never wider than the window less 40 pixels, with
        // 240 as the floor. For example, at 260 wide a stored 278 becomes 240.
        InspectorSplit.OpenPaneLength = Math.Min(
            _panes.InspectorWidth,
            Math.Max(240, width - 40));
        InspectorSplit.DisplayMode = persistent
            ? SplitViewDisplayMode.Inline
            : SplitViewDisplayMode.Overlay;
        // Switching to the overlay closes an open inspector and unchecks its toggle, so the toggle
        // matches the pane.
        if (!persistent && InspectorSplit.IsPaneOpen)
        {
            InspectorSplit.IsPaneOpen = false;
            InspectorToggle.IsChecked = false;
        }
        // Below 650 pixels high, the separate seek bar and transport are hidden and the player's
        // own transport controls are turned on instead.
        var compact = height < 650;
        ProjectView.RowSpacing = compact ? 4 : 6;
        PreviewRow.MinHeight = compact ? 120 : 180;
        TimelineRow.MinHeight = compact ? 250 : 260;
        // The preview share and the rest of the height divide the rows as star sizes, so the split
        // keeps its ratio when the window resizes.
        PreviewRow.Height = new(_panes.PreviewShare, GridUnitType.Star);
        TimelineRow.Height = new(1 - _panes.PreviewShare, GridUnitType.Star);
        PreviewFrame.MinHeight = compact ? 64 : 100;
        SeekBar.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        PreviewTransport.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        ProjectPlayer.AreTransportControlsEnabled = compact;
        ResizeMediaPresentation();
    }

    internal void ResizePreviewBy(double delta)
    {
        // The limits are checked against the combined height of both rows. When the rows can't fit
        // both minimum heights, nothing changes.
        var available = PreviewRow.ActualHeight + TimelineRow.ActualHeight;
        if (!double.IsFinite(delta) || available < PreviewRow.MinHeight + TimelineRow.MinHeight) return;
        // For example, preview 300 and timeline 500 with delta +100: 400 is inside [180, 540], so
        // the share becomes 400 / 800 = .5.
        var height = Math.Clamp(
            PreviewRow.ActualHeight + delta,
            PreviewRow.MinHeight,
            available - TimelineRow.MinHeight);
        _panes = _panes with { PreviewShare = height / available };
        ApplyPaneLayout(ActualWidth, ActualHeight);
    }

    internal void ResizeMediaRailBy(double delta)
    {
        if (!double.IsFinite(delta)) return;
        // The rail's maximum leaves 400 pixels beside the rail and the open inspector, within 160
        // to 380. For example, width 1080 with a 480-pixel inspector caps the rail at 200.
        _panes = _panes with
        {
            MediaWidth = Math.Clamp(
                _panes.MediaWidth + delta,
                160,
                Math.Min(380, Math.Max(160, ActualWidth - InspectorSplit.OpenPaneLength - 400)))
        };
        ApplyPaneLayout(ActualWidth, ActualHeight);
    }

    internal void ResizeInspectorBy(double delta)
    {
        if (!double.IsFinite(delta)) return;
        // Widths are kept between 240 and 480 pixels. Saving happens in the caller.
        _panes = _panes with
        {
            InspectorWidth = Math.Clamp(_panes.InspectorWidth + delta, 240, 480)
        };
        ApplyPaneLayout(ActualWidth, ActualHeight);
    }

    private void PaneResizeStarted(object sender, Primitives.DragStartedEventArgs args)
    {
        // Saves the layout from the start of the drag so a cancelled drag can restore it. The
        // preview drag works from the start height and available height recorded here.
        _dragPaneOrigin = _panes;
        _previewDragStart = PreviewRow.ActualHeight;
        _previewDragAvailable = PreviewRow.ActualHeight + TimelineRow.ActualHeight;
        _previewDragDelta = 0;
    }

    private void PreviewDividerDragged(object sender, Primitives.DragDeltaEventArgs args)
    {
        // Adds up the drag deltas and applies them to the height recorded at drag start, rather
        // than to the current `ActualHeight`. The result then depends only on the start height and
        // the total drag.
        if (_previewDragAvailable < PreviewRow.MinHeight + TimelineRow.MinHeight) return;
        _previewDragDelta += args.VerticalChange;
        var height = Math.Clamp(
            _previewDragStart + _previewDragDelta,
            PreviewRow.MinHeight,
            _previewDragAvailable - TimelineRow.MinHeight);
        _panes = _panes with { PreviewShare = height / _previewDragAvailable };
        ApplyPaneLayout(ActualWidth, ActualHeight);
    }

    private void MediaDividerDragged(object sender, Primitives.DragDeltaEventArgs args)
        => ResizeMediaRailBy(args.HorizontalChange);

    /// <summary>
    /// The change is negated, so moving this divider left makes the inspector wider.
    /// </summary>
    private void InspectorDividerDragged(object sender, Primitives.DragDeltaEventArgs args)
        => ResizeInspectorBy(-args.HorizontalChange);

    private async void PaneResizeCompleted(
        object sender,
        Primitives.DragCompletedEventArgs args)
    {
        // A cancelled drag restores the saved layout without saving. Any other completion saves
        // the current layout.
        if (args.Canceled && _dragPaneOrigin is { } origin)
        {
            _panes = origin;
            ApplyPaneLayout(ActualWidth, ActualHeight);
        }
        else await SavePaneLayoutAsync();
        _dragPaneOrigin = null;
    }

    private async Task SavePaneLayoutAsync()
    {
        // Nothing is saved while `_rootForVerification` is set.
        if (_rootForVerification is not null) return;
        try
        {
            await UserPreferences.SetAsync(
                "editorPanels",
                JsonSerializer.Serialize(_panes));
        }
        catch (Exception exception)
        {
            // A save failure is recorded rather than thrown. This matters because the callers are
            // async void handlers.
            InternalDiagnostics.Record("editor.panel-preference", exception);
        }
    }

    private async void PaneDividerKeyDown(object sender, KeyRoutedEventArgs args)
    {
        // Arrow keys move a divider by 16 pixels, in the same directions as dragging. Up makes the
        // preview smaller, and Left makes the inspector wider.
        var horizontal = args.Key is VirtualKey.Left or VirtualKey.Right;
        if (sender == PreviewTimelineDivider && args.Key is VirtualKey.Up or VirtualKey.Down)
            ResizePreviewBy(args.Key == VirtualKey.Up ? -16 : 16);
        else if (horizontal && sender == MediaDivider)
            ResizeMediaRailBy(args.Key == VirtualKey.Left ? -16 : 16);
        else if (horizontal && sender == InspectorDivider)
            ResizeInspectorBy(args.Key == VirtualKey.Left ? 16 : -16);
        else return;
        // Only keys that resized a pane are marked handled and saved. Any other key returns early,
        // so the event keeps routing.
        args.Handled = true;
        await SavePaneLayoutAsync();
    }

    private void PreviewFrameResized(object sender, SizeChangedEventArgs args)
        => ResizeMediaPresentation();

    private void ResizeMediaPresentation()
    {
        if (PreviewFrame is null || MediaPresentation is null
            || PreviewFrame.ActualWidth <= 0 || PreviewFrame.ActualHeight <= 0) return;
        // Source playback uses the frame's own ratio, so the media fills the frame. Otherwise the
        // project's ratio is used, or 16:9 without a project.
        var ratio = _sourcePlayback
            ? PreviewFrame.ActualWidth / PreviewFrame.ActualHeight
            : (_project?.Settings.Width ?? 16) / (double)(_project?.Settings.Height ?? 9);
        // Fits the largest box of that ratio inside the frame. For example, an 800×300 frame at
        // 16:9 gives about 533×300.
        var width = Math.Min(
            PreviewFrame.ActualWidth,
            PreviewFrame.ActualHeight * ratio);
        MediaPresentation.Width = width;
        MediaPresentation.Height = width / ratio;
    }

    private async void AddFromLibraryClicked(object sender, RoutedEventArgs args)
    {
        if (LibraryRequested is not null) await LibraryRequested();
    }

    private void CancelPausedFrame()
    {
        // Setting the requested frame to -1 stops the next request for the same frame from being
        // skipped as a duplicate.
        _pausedFrameCancellation?.Cancel();
        _requestedStillFrame = -1;
    }

    private void QueuePausedFrame(long projectFrame, bool immediate = false)
    {
        // Still frames are requested only for video sources, and only while the player exists and
        // is not playing.
        if (_frameSource?.Kind != SourceKind.Video || _project is null ||
            _player is null || _player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
            return;
        // For a clip shown directly, the frame is mapped into its source through the clip's speed
        // and kept inside its source range. For example, in 1000, start 50, speed 2 and project
        // frame 80 give 1000 + round(30 × 2) = 1060.
        long frame = _directClip is { } clip
            ? Math.Clamp(
                clip.SourceInFrame + (long)Math.Round((projectFrame - clip.TimelineStartFrame) * clip.Speed.Value),
                clip.SourceInFrame, clip.SourceOutFrameExclusive - 1)
            : projectFrame - (_sourcePlayback ? 0 : _previewStartFrame);
        frame = Math.Clamp(frame, 0, _frameSource.DurationFrames - 1);
        // The same frame is not requested again unless the last request faulted.
        if (_requestedStillFrame == frame && !_pausedFrameTask.IsFaulted) return;
        CancelPausedFrame();
        _requestedStillFrame = frame;
        // The token is linked to the editor's lifetime, so the still request is cancelled both by
        // a newer request and when the editor's lifetime ends.
        var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_editorLifetime.Token);
        _pausedFrameCancellation = cancellation;
        _pausedFrameTask = RefreshStillPreviewAsync(
            immediate, cancellation, _frameSource, _project, frame, _playbackVersion);
    }

    private async void PreviewClicked(object sender, RoutedEventArgs args)
    {
        QueueAutomaticPreview();
        await _automaticPreviewTask;
    }

    private async Task<bool> PlayFileAsync(
        string path,
        long seek,
        EditorClip? directClip = null,
        CancellationToken cancellationToken = default,
        SourceReference? frameSource = null)
    {
        // Raising the version first lets work started for an earlier player see that it has been
        // superseded.
        Interlocked.Increment(ref _playbackVersion);
        CancelPausedFrame();
        _displayedStillFrame = -1;
        var file = await StorageFile.GetFileFromPathAsync(path);
        // The file is opened before the current player is disposed. A request cancelled during
        // that await stops here, and the existing player stays as it was.
        cancellationToken.ThrowIfCancellationRequested();
        DisposePlayer();
        _frameSource = frameSource;
        // Announced once the old player is gone, so the playhead doesn't follow it any more.
        _renderedState = PreviewState.Ready;
        SetPreviewState(PreviewState.Ready);
        _playerSource = MediaSource.CreateFromStorageFile(file);
        // Session events are attached only once the source has opened and the player exists.
        // Playback starting cancels any pending still frame.
        _playerSource.OpenOperationCompleted += (_, _) =>
        {
            if (_player?.PlaybackSession is not { } session) return;
            session.BufferingStarted += (_, _) => SetPreviewState(PreviewState.Buffering);
            session.BufferingEnded += (_, _) => SetPreviewState(session.PlaybackState == MediaPlaybackState.Playing ? PreviewState.Playing : PreviewState.Ready);
            session.PlaybackStateChanged += (_, _) =>
            {
                SetPreviewState(session.PlaybackState == MediaPlaybackState.Playing ? PreviewState.Playing : PreviewState.Ready);
                if (session.PlaybackState == MediaPlaybackState.Playing) CancelPausedFrame();
            };
        };
        cancellationToken.ThrowIfCancellationRequested();
        _player = new MediaPlayer { Source = _playerSource };
        ProjectPlayer.SetMediaPlayer(_player);
        // Source playback (a whole file with no clip, set by the caller) leaves the timeline
        // playhead where it is and prefixes the timecode with "Source · ".
        _directClip = directClip;
        // A direct clip sets the preview range to its timeline span. It also shows the clip's
        // source image in place of the player until playback starts.
        if (directClip is not null)
        {
            PreviewLabel.Text = CutDisplayName(directClip);
            _previewStartFrame = directClip.TimelineStartFrame;
            _previewEndFrame = directClip.TimelineEndFrame;
            ProjectPlayer.Visibility = Visibility.Collapsed;
            SourceImage.Visibility = Visibility.Visible;
            SourceImage.Source = new BitmapImage(ToUri(SourceOf(directClip).LocalPath));
        }
        PlayButton.IsEnabled = true;
        // A zero-length or unknown natural duration turns the preview state to Empty.
        _player.PlaybackSession.NaturalDurationChanged += (_, _) => SetPreviewState(_player?.PlaybackSession.NaturalDuration > TimeSpan.Zero ? PreviewState.Ready : PreviewState.Empty);
        // seek is a project frame: a rendered passage starts at _previewStartFrame, so the player
        // seeks within the passage.
        _player.PlaybackSession.Position = ProjectFrameToPosition(seek);
        // `_seeking` is set while the seek bar range changes, so `SeekChanged` doesn't treat the
        // change as a user seek.
        _seeking = true;
        SeekBar.Minimum = _previewStartFrame;
        // The maximum is the last frame of the range, and never below its start. For example,
        // range 100 to 250 gives 100 to 249.
        SeekBar.Maximum = Math.Max(_previewStartFrame, _previewEndFrame - 1);
        Timecode.Text = Time(_previewStartFrame);
        _seeking = false;
        ResetLoopRange();
        _nativeMediaOpened = true;
        // Returns true on every path that gets here. A cancellation throws instead.
        return true;
    }

    private void PlaybackTick(object sender, object args)
    {
        // A direct still has no media position to read. Its frame comes from the time elapsed on
        // `_stillClock` since `_stillStartFrame`, converted at the project frame rate.
        if (_directStill && _stillPlaying && _project is not null && _directClip is not null)
        {
            long frame = _stillStartFrame + _project.Settings.FrameRate.SecondsToFrames(
                (decimal)_stillClock.Elapsed.TotalSeconds);
            // With a non-empty loop range, reaching the loop end restarts the clock from the loop
            // start.
            if (_loopEnd > _loopStart && frame >= _loopEnd)
            {
                frame = _loopStart;
                _stillStartFrame = frame;
                _stillClock.Restart();
            }
            // Past the clip's end, the playhead holds the clip's last frame and playback pauses.
            if (frame >= _directClip.TimelineEndFrame)
            {
                frame = _directClip.TimelineEndFrame - 1;
                Pause();
            }
            _seeking = true;
            SeekBar.Value = frame;
            Timecode.Text = Time(frame);
            _seeking = false;
            Timeline.SetPlayhead(frame);
            return;
        }
        UpdatePlaybackPosition();
    }

    private void UpdatePlaybackPosition()
    {
        if (_player is null || _project is null) return;
        var frame = PositionToProjectFrame(_player.PlaybackSession.Position);
        // Looping applies only to project playback while it is playing. The loop must also be
        // non-empty and lie inside the rendered passage, because the player can only seek within
        // it.
        if (!_sourcePlayback && _player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing
            && _loopStart >= _previewStartFrame && _loopEnd <= _previewEndFrame
            && _loopEnd > _loopStart && frame >= _loopEnd)
        {
            _player.PlaybackSession.Position = ProjectFrameToPosition(_loopStart);
            frame = _loopStart;
            _player.Play();
        }
        _seeking = true;
        try
        {
            // The seek bar value is capped at its maximum. The `finally` block clears `_seeking`
            // even if an update throws.
            SeekBar.Value = Math.Min(SeekBar.Maximum, frame);
            Timecode.Text = (_sourcePlayback ? "Source · " : "") + Time(frame);
        }
        finally
        {
            _seeking = false;
        }
        // Source playback leaves the timeline playhead where it is.
        if (!_sourcePlayback) Timeline.SetPlayhead(frame);
        PlayButton.Icon = new SymbolIcon(_player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing
            ? Symbol.Pause : Symbol.Play);
    }

    private void DisposePlayer()
    {
        // Clears the still-frame request and the player's source. The version is raised so work
        // for the old player can tell it is out of date.
        CancelPausedFrame();
        _frameSource = null;
        _displayedStillFrame = -1;
        _playbackVersion++;
        _playbackClock?.Stop();
        _stillPlaying = false; _stillClock.Reset();
        _nativeMediaOpened = false;
        if (_player is not null)
        {
            _player.Pause();
            // The player is detached from the element before it is disposed.
            ProjectPlayer.SetMediaPlayer(null);
            _player.Source = null;
            _player.Dispose();
            _player = null;
        }
        _playerSource?.Dispose();
        _playerSource = null;
        // Without a player there is nothing to play, so the play button is disabled until
        // `PlayFileAsync` enables it.
        PlayButton.IsEnabled = false;
        PlayButton.Icon = new SymbolIcon(Symbol.Play);
    }

    private void ResetPreview()
    {
        CancelAutomaticPreview();
        DisposePlayer();
        _sourcePlayback = false;
        _directClip = null;
        _directStill = false;
        // -1 marks that no project revision has been rendered.
        _renderedRevision = -1;
        _previewStartFrame = _previewEndFrame = 0;
        SourceImage.Source = null;
        SourceImage.Visibility = Visibility.Collapsed;
        ProjectPlayer.Visibility = Visibility.Visible;
        PreviewEmpty.Visibility = Visibility.Visible;
        PreviewEmptyTitle.Text = "Start with a moment.";
        PreviewEmptyHint.Text = "Choose a video or photo from your library. Its preview opens automatically.";
        PreviewLabel.Text = "PROJECT PREVIEW";
        _seeking = true;
        SeekBar.Minimum = 0; SeekBar.Value = 0;
        Timecode.Text = "00:00:00.000";
        _seeking = false;
    }

    private void Pause()
    {
        // Stops the native player and the still clock together, so either kind of playback pauses.
        _player?.Pause();
        _stillPlaying = false;
        _stillClock.Stop();
        _playbackClock?.Stop();
        PlayButton.Icon = new SymbolIcon(Symbol.Play);
    }

    internal void TogglePlay()
    {
        // A direct still toggles its own clock-driven playback instead of a media player.
        if (_directStill && _directClip is not null)
        {
            if (_stillPlaying) { Pause(); return; }
            // Playing from the last clip frame restarts the still at the clip's first frame.
            _stillStartFrame = Timeline.PlayheadFrame >= _directClip.TimelineEndFrame - 1
                ? _directClip.TimelineStartFrame : Timeline.PlayheadFrame;
            _stillPlaying = true;
            _stillClock.Restart();
            EnsurePlaybackClock(); _playbackClock!.Start();
            PlayButton.Icon = new SymbolIcon(Symbol.Pause);
            return;
        }
        // With no player or no opened media, pressing play asks for a preview instead.
        if (_player is null || !_nativeMediaOpened)
        {
            QueueAutomaticPreview();
            return;
        }
        // At the end of a rendered passage, play seeks back to the passage start first.
        if (!_sourcePlayback && Timeline.PlayheadFrame >= _previewEndFrame - 1)
            SeekFrame(_previewStartFrame);
        if (_player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing) _player.Pause();
        else ShowPlayerAndPlay();
    }

    /// <summary>The poster or a still may cover the player, so it is shown before it plays.</summary>
    private void ShowPlayerAndPlay()
    {
        CancelPausedFrame();
        ProjectPlayer.Visibility = Visibility.Visible;
        SourceImage.Visibility = Visibility.Collapsed;
        _player?.Play();
    }

    private void PlayClicked(object sender, RoutedEventArgs args) => TogglePlay();

    private void PreviousFrameClicked(object sender, RoutedEventArgs args)
        => SeekFrame(Math.Max(0, (long)SeekBar.Value - 1));

    private void NextFrameClicked(object sender, RoutedEventArgs args)
        => SeekFrame((long)SeekBar.Value + 1);

    private void SeekChanged(object sender, RangeBaseValueChangedEventArgs args)
    {
        // Only user changes seek. Changes made while `_updating` or `_seeking` is set are ignored.
        if (!_updating && !_seeking) SeekFrame((long)args.NewValue);
    }

    private void SeekFrame(long frame)
    {
        if (_project is null) return;
        // The upper bound is never below the minimum, so `Math.Clamp` doesn't throw when the
        // maximum is below the minimum.
        frame = Math.Clamp(frame, (long)SeekBar.Minimum, Math.Max((long)SeekBar.Minimum, (long)SeekBar.Maximum));
        _seeking = true;
        try
        {
            SeekBar.Value = frame;
            Timecode.Text = (_sourcePlayback ? "Source · " : "") + Time(frame);
            if (_player is not null && _nativeMediaOpened)
                _player.PlaybackSession.Position = ProjectFrameToPosition(frame);
            // Seeking during still playback restarts its clock from the new frame, so the next
            // tick continues from there.
            if (_directStill && _stillPlaying)
            {
                _stillStartFrame = frame;
                _stillClock.Restart();
            }
            if (!_sourcePlayback) Timeline.SetPlayhead(frame);
        }
        finally
        {
            _seeking = false;
        }
        // After the seek, a still frame for the new position is requested, but not immediately.
        // The session context is updated as well.
        if (_player is not null && _nativeMediaOpened) QueuePausedFrame(frame, immediate: false);
        QueueSessionContext();
    }

}

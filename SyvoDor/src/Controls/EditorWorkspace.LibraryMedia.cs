/*
 * Adds library media to the open project and opens a preview of what is selected or on the
 * timeline. Imports register each file with Media.RegisterSourceAsync, reuse any existing source
 * with the same SHA-256, and commit AddSource/AddClip operations through CommitCoreAsync against
 * an expected revision, which reloads the project. The automatic preview waits briefly, picks a
 * clip or source, then tries a direct open, a full-source render or a project render. The
 * frame/position converters read the shared fields _directClip, _sourcePlayback and
 * _previewStartFrame that the preview paths set.
 */
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using SyvoDor.Services;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace
{
    /// <summary>
    /// Waits 180 ms, then opens a preview for the given snapshot; it owns the cancellation source
    /// and disposes it when done. Cancellation at any await ends the run silently, and other errors
    /// are reported only if the run was not cancelled and the workspace is still active.
    /// </summary>
    async Task PrepareAutomaticPreviewAsync(ProjectSnapshot project, CancellationTokenSource cancellation)
    {
        try
        {
            await Task.Delay(180, cancellation.Token);
            // A different project id or revision means the snapshot is stale, so the run stops
            // without touching the overlay.
            if (!_active || _project?.Id != project.Id || _project.Revision != project.Revision) return;

            RenderOverlay.Visibility = Visibility.Visible;
            RenderStatus.Text = "Opening your media…";
            RenderProgressBar.IsIndeterminate = true;
            // Preview target order: the selected clip, then the clip under the playhead, then the
            // earliest clip; with no clips, the selected source, then the first, skipping titles,
            // which have no file.
            EditorClip? chosen = project.Clips.FirstOrDefault(c => c.Id == _selectedClip)
                                                      ?? project.Clips.FirstOrDefault(c => c.TimelineStartFrame <= Timeline.PlayheadFrame && c.TimelineEndFrame > Timeline.PlayheadFrame)
                                                      ?? project.Clips.OrderBy(c => c.TimelineStartFrame).FirstOrDefault();
            SourceReference? source = chosen is null
                ? SourceList.SelectedItem as SourceReference is { Kind: not SourceKind.Title } selected ? selected : project.Sources.FirstOrDefault(s => s.Kind != SourceKind.Title)
                : project.Sources.First(s => s.Id == chosen.SourceId);
            // No clip and no non-title source leaves nothing to show.
            if (source is null) { ResetPreview(); return; }
            // When a clip can be opened directly, a successful immediate open ends the run; a
            // failed one falls through to a full project render.
            EditorClip? nativeClip = NativePreviewClip(project);
            if (nativeClip is not null)
            {
                if (await OpenImmediateSourceAsync(source, nativeClip, cancellation.Token)) return;
            }
            else if (project.Clips.Length == 0)
            {
                // With an empty timeline there is no project to render, so a failed direct open
                // falls back to rendering the whole source.
                if (await OpenImmediateSourceAsync(source, null, cancellation.Token)) return;
                await OpenCompatibleSourceAsync(source, cancellation.Token); return;
            }
            else { Pause(); await PreviewSourceAsync(source, cancellation.Token); PreviewLabel.Text = "Preparing timeline preview…"; }

            // The awaits above may have outlived a project change, so cancellation and the
            // revision are checked again before rendering.
            cancellation.Token.ThrowIfCancellationRequested();
            if (!_active || _project?.Id != project.Id || _project.Revision != project.Revision) return;
            _automaticRender = true;
            bool rendered = await RenderPreviewAsync(true, "PROJECT PREVIEW", project);
            if (!rendered && !cancellation.IsCancellationRequested) SetPreviewUnavailable();
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { if (!cancellation.IsCancellationRequested && _active) { SetPreviewUnavailable(); ShowFailure(error); } }
        finally
        {
            // Shared state is cleared only if _automaticPreview still refers to this run's source,
            // so a newer run's state survives. The overlay stays visible while an export or
            // another preview render is in progress.
            if (ReferenceEquals(_automaticPreview, cancellation)) { _automaticPreview = null; _automaticRender = false; if (!_exporting && !_previewRendering) { RenderOverlay.Visibility = Visibility.Collapsed; RenderProgressBar.IsIndeterminate = false; } }
            cancellation.Dispose();
        }
    }

    /// <summary>
    /// Releases the player and clears the direct-clip, still-image and source-playback modes so
    /// neither frame converter uses stale mapping, then shows the empty-state message.
    /// </summary>
    void SetPreviewUnavailable()
    {
        DisposePlayer();
        // -1 clears the record of which revision the current preview came from.
        _renderedRevision = -1;
        _directClip = null;
        _directStill = false;
        _sourcePlayback = false;
        SourceImage.Visibility = Visibility.Collapsed;
        ProjectPlayer.Visibility = Visibility.Collapsed;
        PreviewEmptyTitle.Text = "This preview couldn’t open.";
        PreviewEmptyHint.Text = "Check the source file or choose another photo or video.";
        PreviewEmpty.Visibility = Visibility.Visible;
        PreviewLabel.Text = "Preview unavailable";
    }

    async Task OpenCompatibleSourceAsync(SourceReference source, CancellationToken token)
    {
        ProjectSnapshot project = _project!;
        // The track is picked by kind: music for audio sources and video for everything else.
        EditorTrack track = project.Tracks.First(t => t.Kind == (source.Kind == SourceKind.Audio ? TrackKind.Music : TrackKind.Video));
        // The clip id is the first 16 bytes of a SHA-256 over the source id and a fixed suffix, so
        // the same source always gets the same preview clip id.
        Guid previewClipId = new(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(source.Id.ToString("D") + ":source-preview")).AsSpan(0, 16));
        EditorClip clip = new(previewClipId, source.Id, track.Id, 0, source.DurationFrames, 0, source.DurationFrames, source.DisplayName,
                              null, new ClipAudio(source.HasAudio || source.Kind == SourceKind.Audio, 1, 0, 0));
        // A one-clip copy of the project keeps its settings but drops review, cue and protection
        // data. It also forces every track visible, unmuted and unsoloed so nothing hides or
        // silences the clip.
        ProjectSnapshot sourceProject = project with
        {
            Sources = [source],
            Clips = [clip],
            Tracks = [.. project.Tracks.Select(t => t with { Visible = true, Muted = false, Solo = false })],
            Protections = Array.Empty<SourceProtection>(),
            Annotations = Array.Empty<ReviewAnnotation>(),
            AnnotationHistory = Array.Empty<AnnotationChange>(),
            Cues = Array.Empty<MusicCue>(),
            CueBindings = Array.Empty<CueBinding>(),
            RemovedMoments = Array.Empty<RemovedMoment>(),
            ImportProvenance = null
        };
        RenderOverlay.Visibility = Visibility.Visible;
        RenderStatus.Text = "Preparing video for playback…";
        try
        {
            RenderedMedia result = await Media.RenderPreviewAsync(sourceProject, null, token);
            // If the render finished after cancellation or a project switch, nothing plays; the
            // finally still hides the overlay.
            if (token.IsCancellationRequested || _project?.Id != project.Id) return;
            _directClip = null;
            _sourcePlayback = true;
            // Source playback maps player time straight to source frames, and
            // PositionToProjectFrame adds no offset in this mode.
            _previewStartFrame = 0; _previewEndFrame = source.DurationFrames;
            _seeking = true;
            SeekBar.Minimum = 0;
            // Math.Max keeps a non-empty range for 0- or 1-frame sources; a 300-frame source gives
            // 0 to 299.
            SeekBar.Maximum = Math.Max(1, source.DurationFrames - 1);
            _seeking = false;
            // The rendered file is registered as its own source and handed to the player with it.
            SourceReference renderedSource = await Media.RegisterSourceAsync(result.Path, project.Settings, null, token);
            await PlayFileAsync(result.Path, 0, null, token, renderedSource);
            await _pausedFrameTask;
            PreviewLabel.Text = "FULL SOURCE · " + source.DisplayName;
        }
        finally { RenderOverlay.Visibility = Visibility.Collapsed; }
    }

    void EnsurePlaybackClock()
    {
        // The timer is created once, so PlaybackTick is subscribed only once; 33 ms gives roughly
        // 30 ticks per second.
        if (_playbackClock is null)
        {
            _playbackClock = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
            _playbackClock.Tick += PlaybackTick;
        }
    }

    /// <summary>
    /// With a direct clip, source frames are divided by speed and offset from the clip start. For
    /// example, start 100, speed 2 and source frame 50 give 125, clamped to the clip's last frame.
    /// Otherwise a rendered preview adds _previewStartFrame: 40 plus 200 gives 240.
    /// </summary>
    long PositionToProjectFrame(TimeSpan position)
    {
        if (_project is null) return 0;
        long sourceFrame = _project.Settings.FrameRate.SecondsToFrames((decimal)position.TotalSeconds);
        EditorClip? direct = _directClip;
        if (direct is null) return Math.Max(0, sourceFrame) + (_sourcePlayback ? 0 : _previewStartFrame);
        long timelineFrame = direct.TimelineStartFrame + (long)Math.Round(sourceFrame / direct.Speed.Value);
        return Math.Clamp(timelineFrame, direct.TimelineStartFrame, direct.TimelineEndFrame - 1);
    }

    TimeSpan ProjectFrameToPosition(long frame)
    {
        if (_project is null) return TimeSpan.Zero;
        // The inverse of PositionToProjectFrame: frame 125 on a clip starting at 100 with speed 2
        // maps to source frame 50. The direct-clip branch is not clamped.
        long sourceFrame = _directClip is { } clip ? (long)Math.Round((frame - clip.TimelineStartFrame) * clip.Speed.Value)
            : Math.Max(0, frame - (_sourcePlayback ? 0 : _previewStartFrame));
        return FrameTime(_project.Settings.FrameRate, sourceFrame);
    }

    async void FindClipsClicked(object sender, RoutedEventArgs args)
    {
        // Clicks are ignored while another operation runs or when no handler is attached.
        if (_working || ClipSearchRequested is null) return;
        await ClipSearchRequested();
    }

    internal void ReportClipSearch(string message) => Notice(message, InfoBarSeverity.Informational);

    /// <summary>
    /// Appends up to 50 whole videos end to end after the current timeline and commits them as one
    /// batch. If no engine exists, a project is created first.
    /// </summary>
    internal async Task AppendMatchedVideosAsync(IReadOnlyList<SyvoDor.Models.MediaItem> items, bool keepAudio)
    {
        if (items.Count == 0 || _working) return;
        if (_engine is null)
        {
            ProjectSnapshot created = ProjectSnapshot.Create("Library video collection");
            await CreateProjectAsync(created);
            if (_project?.Id != created.Id) return;
        }
        await RunAsync(async () =>
        {
            ProjectSnapshot? snapshot = _project;
            if (snapshot is null || _engine is null) return;
            EditorTrack target = snapshot.Tracks.FirstOrDefault(i => i.Kind == TrackKind.Video && !i.Locked && i.Visible)
                                 ?? throw new EditorException("TRACK_LOCKED", "Show and unlock a video track before adding clips.");
            // Clips start at the project's end, and the checked addition below throws on overflow
            // instead of wrapping.
            long start = snapshot.DurationFrames;
            List<SourceReference> sources = [.. snapshot.Sources];
            HashSet<Guid> used = snapshot.Clips.Select(clip => clip.SourceId).ToHashSet();
            // Only hashes of sources that already have clips count as duplicates; a source present
            // without clips can still be reused below.
            HashSet<string> hashes = snapshot.Sources.Where(source => used.Contains(source.Id)).Select(source => source.Sha256).ToHashSet(StringComparer.OrdinalIgnoreCase);
            List<EditorOperation> operations = [];
            List<EditorClip> clips = [];
            int skipped = 0;

            foreach (SyvoDor.Models.MediaItem item in items.Take(50))
            {
                // Non-videos and items whose known hash is already used are skipped before any
                // file is read. An empty hash is checked after registration instead.
                if (item.MediaType != "Video" || item.Hash.Length > 0 && hashes.Contains(item.Hash)) { skipped++; continue; }
                try
                {
                    Notice($"Preparing clip {clips.Count + 1} of {items.Count} · {item.Name}", InfoBarSeverity.Informational);
                    // The primary path is tried before the alternates, and the first one that
                    // exists wins.
                    string path = item.Paths.Prepend(item.Path).FirstOrDefault(System.IO.File.Exists)
                                  ?? throw new IOException("The source video is unavailable.");
                    SourceReference registered = await Media.RegisterSourceAsync(path, snapshot.Settings,
                        string.IsNullOrWhiteSpace(item.AssetId) ? null : item.AssetId);
                    // Only a full 64-character hash is compared, so items without one are accepted
                    // as registered.
                    if (registered.Kind != SourceKind.Video || item.Hash.Length == 64 && !registered.Sha256.Equals(item.Hash, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("The source changed since it was indexed.");
                    // HashSet.Add returns false when an earlier item in this batch already
                    // registered the same content.
                    if (!hashes.Add(registered.Sha256)) { skipped++; continue; }
                    SourceReference source = sources.FirstOrDefault(source => source.Kind == SourceKind.Video && source.Sha256.Equals(registered.Sha256, StringComparison.OrdinalIgnoreCase)) ?? registered;
                    // Only a newly registered source needs AddSource; a matching existing video
                    // source is referenced as is.
                    if (source.Id == registered.Id) { sources.Add(source); operations.Add(new AddSource(source)); }
                    EditorClip clip = new(Guid.NewGuid(), source.Id, target.Id, 0, source.DurationFrames, start, source.DurationFrames, source.DisplayName, null, new ClipAudio(keepAudio, 1, 0, 0));
                    operations.Add(new AddClip(clip)); clips.Add(clip);
                    start = checked(start + clip.TimelineDurationFrames);
                }
                catch (Exception error) { InternalDiagnostics.Record("editor.clip-search.import", error); skipped++; }
            }
            if (clips.Count == 0) { Notice("No new videos could be added. The matches may already be on the timeline or their files may be unavailable.", InfoBarSeverity.Informational); return; }
            // All operations go in one commit based on the revision read at the start, so the
            // batch lands or fails together.
            await CommitCoreAsync(operations.ToArray(), snapshot.Revision);
            SelectClip(clips[0].Id); Timeline.SetPlayhead(clips[0].TimelineStartFrame); Timeline.RevealClip(clips[0].Id);
            QueueAutomaticPreview();
            Notice($"Added {clips.Count} whole videos to the end of the timeline. Undo removes this addition." + (skipped > 0 ? $" Skipped {skipped} duplicate, changed or unavailable videos." : ""), InfoBarSeverity.Informational);
        });
    }

    Task CommitAsync(EditorOperation[] operations, long? baseRevision = null)
    {
        // The expected revision is captured now, before RunAsync runs the commit.
        long? expectedRevision = baseRevision ?? _project?.Revision;
        return RunAsync(() => CommitCoreAsync(operations, expectedRevision));
    }

    async Task CommitCoreAsync(EditorOperation[] operations, long? expectedRevision = null)
    {
        if (_engine is null || _project is null) return;
        EditorEngine engine = _engine;
        long revision = expectedRevision ?? _project.Revision;
        // The commit runs off the UI thread with a fresh id. The reload is skipped if the engine
        // was replaced meanwhile.
        await Task.Run(() => engine.CommitManual(revision, Guid.NewGuid().ToString("N"), operations, "User"));
        if (ReferenceEquals(engine, _engine)) { await ReloadProjectAsync(false); EditorNotice.IsOpen = false; }
    }

    EditorClip? SelectedClip => _project?.Clips.FirstOrDefault(clip => clip.Id == _selectedClip);

    static long Whole(NumberBox input)
    {
        // Accepts only finite whole values from 0 to 1,000,000,000: 12.0 gives 12, while 12.5, -1
        // and NaN throw.
        if (!double.IsFinite(input.Value) || input.Value != Math.Truncate(input.Value) || input.Value is < 0 or > 1_000_000_000)
            throw new EditorException("INVALID_FRAME", "Enter a whole frame number from 0 to 1,000,000,000.");
        return (long)input.Value;
    }

    public async Task AddLibraryMediaAsync(IReadOnlyList<SyvoDor.Models.MediaItem> items, bool newProject)
    {
        if (items.Count == 0) { Notice("Select a photo or video in your library first.", InfoBarSeverity.Informational); return; }
        // && binds tighter than ||, so any running operation blocks this, and an export blocks it
        // only when a new project is requested.
        if (_working || _exporting && newProject) { Notice("Please finish the current operation before opening another project.", InfoBarSeverity.Informational); return; }
        if (newProject || _engine is null)
        {
            // The new project is named after the first item's file name without extension.
            ProjectSnapshot created = ProjectSnapshot.Create("Story · " + Path.GetFileNameWithoutExtension(items[0].Name));
            await CreateProjectAsync(created);
            // A failed or superseded creation leaves a different project open, so the import is
            // abandoned.
            if (_project?.Id != created.Id) return;
        }
        if (_engine is not null) await ImportSourcesAsync(items, true);
    }

    /// <summary>
    /// Imports up to 512 items, committing each separately so every item is its own change, and
    /// queues a preview after each. A failure is shown and counted but does not stop the loop.
    /// </summary>
    async Task ImportSourcesAsync(IReadOnlyList<SyvoDor.Models.MediaItem> items, bool addToTimeline)
    {
        await RunAsync(async () =>
        {
            if (_engine is null || _project is null) return;
            int failed = 0;
            foreach (SyvoDor.Models.MediaItem item in items.Take(512))
            {
                try
                {
                    Notice($"Reading {item.Name} · Originals stay untouched. No AI calls.", InfoBarSeverity.Informational);
                    string? path = item.Paths.Prepend(item.Path).FirstOrDefault(File.Exists)
                                   ?? throw new EditorException("SOURCE_MISSING", "This original is unavailable. Reconnect its drive or relink the source.");
                    SourceReference registered = await Media.RegisterSourceAsync(path, _project.Settings,
                        string.IsNullOrWhiteSpace(item.AssetId) ? item.Hash.Length == 64 ? "sha256:" + item.Hash : null : item.AssetId);
                    if (item.Hash.Length == 64 && !string.Equals(item.Hash, registered.Sha256, StringComparison.OrdinalIgnoreCase))
                        throw new EditorException("SOURCE_CHANGED", "The original has changed since it was indexed. Refresh its metadata before adding this version.");
                    // An existing source matches only when both kind and hash agree.
                    SourceReference source = _project.Sources.FirstOrDefault(existing => existing.Kind == registered.Kind &&
                        existing.Sha256.Equals(registered.Sha256, StringComparison.OrdinalIgnoreCase)) ?? registered;
                    List<EditorOperation> operations = [];
                    if (source.Id == registered.Id) operations.Add(new AddSource(source));
                    EditorClip? addedClip = addToTimeline ? NewClip(source) : null;
                    if (addedClip is not null) operations.Add(new AddClip(addedClip));
                    // No expected revision is passed, so each commit uses the revision reloaded
                    // after the previous item.
                    if (operations.Count > 0) await CommitCoreAsync([.. operations]);

                    // _updating is raised around the programmatic selection and always reset, even
                    // if setting SelectedItem throws.
                    _updating = true;
                    try { SourceList.SelectedItem = _project.Sources.FirstOrDefault(existing => existing.Id == source.Id); }
                    finally { _updating = false; }
                    if (addedClip is not null) { SelectClip(addedClip.Id); Timeline.SetPlayhead(addedClip.TimelineStartFrame); Timeline.RevealClip(addedClip.Id); }
                    QueueAutomaticPreview();
                }
                catch (Exception error) { failed++; ShowFailure(error); }
            }
            // The success message appears only when no item failed; failures were already reported
            // one by one.
            if (failed == 0) Notice(addToTimeline ? "Added to the timeline. The preview opens automatically." : "Media added. Select a source to preview it, then choose Add to timeline.", InfoBarSeverity.Informational);
            if (items.Count > 512) Notice("The first 512 selected sources were handled. Add the remaining sources in another batch.", InfoBarSeverity.Informational);
        });
    }
}

/*
 * Runs the editor workspace's lifecycle: activation and suspension, opening, creating and
 * reloading projects, cancelling preview work, and a set of internal read-only probes over
 * preview, player and layout state. ActivateAsync starts a two-second poll that rereads the
 * project through the current EditorEngine, and Suspend stops it. Shutdown calls Suspend, then
 * cancels the editor lifetime token that every automatic preview is linked to. Opening and
 * creating a project both clear the per-project caches (comparison sets, prepared thumbnails and
 * waveforms, loop range) before presenting the new snapshot.
 */
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Media.Playback;
using Windows.System;
using SyvoDor.Editor.Media;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Connector;
using Windows.Storage.Pickers;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    /// <summary>
    /// Cancels any earlier automatic preview, then shows the overlay while the source opens. The
    /// immediate open is tried first, and the compatible path runs only when it returns false.
    /// Cancellation is swallowed, and other failures are reported only if this preview was not
    /// cancelled meanwhile.
    /// </summary>
    private async Task PreviewSourceAsync(SourceReference source)
    {
        CancelAutomaticPreview();
        // Linking to the editor lifetime means Shutdown cancels this preview as well as
        // CancelAutomaticPreview.
        var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_editorLifetime.Token);
        _automaticPreview = cancellation;
        RenderOverlay.Visibility = Visibility.Visible;
        RenderStatus.Text = "Opening your media…";
        RenderProgressBar.IsIndeterminate = true;
        try
        {
            if (!await OpenImmediateSourceAsync(source, null, cancellation.Token)) await OpenCompatibleSourceAsync(source, cancellation.Token);
        }
        catch (OperationCanceledException) { }
        catch (Exception x) { if (!cancellation.IsCancellationRequested) { SetPreviewUnavailable(); ShowFailure(x); } }
        finally
        {
            // A newer preview may have replaced _automaticPreview while this one awaited, and then
            // the newer one owns the overlay, so only the preview still registered hides it.
            if (ReferenceEquals(_automaticPreview, cancellation))
            {
                _automaticPreview = null;
                RenderOverlay.Visibility = Visibility.Collapsed;
                RenderProgressBar.IsIndeterminate = false;
            }
            // Disposed in every case, including when superseded, because the field no longer
            // refers to it.
            cancellation.Dispose();
        }
    }
    /// <summary>
    /// While exporting, the button cancels only the render. Otherwise it stops every kind of
    /// preview preparation and leaves the editor showing a paused preview label.
    /// </summary>
    private void CancelRenderClicked(object sender, RoutedEventArgs args)
    {
        if (_exporting) _renderCancellation?.Cancel();
        else
        {
            CancelAutomaticPreview();
            _renderCancellation?.Cancel();
            // The player is disposed only if native media never opened, so an already playing
            // native source keeps its player.
            if (!_nativeMediaOpened) DisposePlayer();
            RenderOverlay.Visibility = Visibility.Collapsed;
            PreviewLabel.Text = "Preview paused · Refresh to resume";
            Notice("Preview preparation paused. Your edits are saved.", InfoBarSeverity.Informational);
        }
    }
    /// <summary>
    /// True only when a project is loaded and its file resolves to the path EditorConnectionAccess
    /// derives from the project Id under ProjectDirectory, ignoring case. Only the stored path is
    /// normalised through GetFullPath.
    /// </summary>
    private bool ManagedProgressProject => _project is not null && _projectPath is not null && string.Equals(Path.GetFullPath(_projectPath), EditorConnectionAccess.ProjectPath(ProjectDirectory, _project.Id), StringComparison.OrdinalIgnoreCase);
    internal string ProgressSummaryForVerification => AgentProgressText.Text;

    /// <summary>
    /// Comparison hashes that have been prepared, split by before and after.
    /// CompareForVerificationAsync and ComparisonReadyForVerification read them, and opening or
    /// creating a project clears them.
    /// </summary>
    private readonly HashSet<string> _beforeComparisons = []; private readonly HashSet<string> _afterComparisons = [];
    private readonly Dictionary<string, ProjectFrameRange> _comparisonWindows = [];
    private Task _automaticPreviewTask = Task.CompletedTask;
    private readonly Stopwatch _stillClock = new();
    private readonly Guid _editorSessionId = Guid.NewGuid();
    private Task _contextWrite = Task.CompletedTask;
    private readonly HashSet<Guid> _preparedSourceThumbnails = [];
    private readonly HashSet<Guid> _preparedSourceWaveforms = [];
    internal Task AutomaticPreviewForVerification => _automaticPreviewTask;
    internal Task PausedFrameForVerification => _pausedFrameTask;

    /// <summary>
    /// -1 means no still frame has been requested yet. The displayed counterpart uses the same
    /// sentinel.
    /// </summary>
    private long _requestedStillFrame = -1;
    private long _displayedStillFrame = -1;
    internal long DisplayedStillFrameForVerification => _displayedStillFrame;
    internal void SetAutomaticPreviewForVerification(bool enabled)
    {
        _suppressAutomaticPreviewForVerification = !enabled;
        if (!enabled) CancelAutomaticPreview();
    }
    /// <summary>
    /// Requires an opened native player reporting a non-zero video width, either the player or the
    /// still image visible with a real size, and the empty placeholder hidden.
    /// </summary>
    internal bool NativeVideoReadyForVerification => _nativeMediaOpened && _player is not null && _player.PlaybackSession.NaturalVideoWidth > 0 &&
        ((ProjectPlayer.Visibility == Visibility.Visible && ProjectPlayer.ActualWidth > 0 && ProjectPlayer.ActualHeight > 0) ||
         (SourceImage.Visibility == Visibility.Visible && SourceImage.ActualWidth > 0 && SourceImage.ActualHeight > 0)) && PreviewEmpty.Visibility is not Visibility.Visible;
    /// <summary>
    /// Builds a fresh anonymous snapshot on each read, so values reflect the moment of access.
    /// </summary>
    internal object FramePresentationForVerification => new
    {
        Requested = _requestedStillFrame,
        Displayed = _displayedStillFrame,
        Task = _pausedFrameTask.Status.ToString(),
        SourceVisibility = SourceImage.Visibility.ToString(),
        SourceWidth = SourceImage.ActualWidth,
        SourceHeight = SourceImage.ActualHeight,
        HasImage = SourceImage.Source is not null,
        PlayerVisibility = ProjectPlayer.Visibility.ToString(),
        PlaybackState = _player?.PlaybackSession.PlaybackState.ToString()
    };
    internal int PreviewRenderCountForVerification => _previewRenderCount;
    internal int NativePlaybackFailuresForVerification => _nativePlaybackFailures;
    internal double NativePositionForVerification => _player?.PlaybackSession.Position.TotalSeconds ?? -1;
    internal double NativeDurationForVerification => _player?.PlaybackSession.NaturalDuration.TotalSeconds ?? -1;
    internal double PreviewHeightForVerification => PreviewRow.ActualHeight;
    internal double TimelineHeightForVerification => TimelineRow.ActualHeight;
    internal double MediaWidthForVerification => MediaColumn.ActualWidth;
    internal double PropertiesWidthForVerification => InspectorSplit.OpenPaneLength;
    internal bool PreviewEmptyForVerification => PreviewEmpty.Visibility == Visibility.Visible;
    internal async Task ChooseLibraryForVerificationAsync() { if (LibraryRequested is not null) await LibraryRequested(); }
    internal EditorTimeline TimelineForVerification => Timeline;
    internal ListView ReviewForVerification => ReviewList;
    internal Pivot ViewsForVerification => WorkingViews;
    internal Guid? SelectedClipForVerification => _selectedClip;
    /// <summary>
    /// Busy while a command runs, the poll is reloading, or a preview render is in progress.
    /// </summary>
    internal bool IsBusyForVerification => _working || _polling || _previewRendering;
    internal long RenderedRevisionForVerification => _renderedRevision;
    internal long PreviewStartForVerification => _previewStartFrame;
    internal long PreviewEndForVerification => _previewEndFrame;
    internal double SeekMinimumForVerification => SeekBar.Minimum;
    internal string CueSummaryForVerification => CueBindingSummary.Text;
    /// <summary>
    /// Compares the exact button captions, so any change to that wording makes this false.
    /// </summary>
    internal bool AdvancedCommandsForVerification => BindCueButton.Content as string == "Anchor to a music cue…" && PlanCueExtensionButton.Content as string == "Plan an extension before a cue…" && ImportPlanLandingButton.Content as string == "Import edit plan…";
    internal Task OpenProjectForVerificationAsync(string path) => OpenProjectAsync(path);
    internal void SeekForVerification(long frame) => SeekFrame(frame);
    /// <summary>
    /// Queues the paused frame at the seek bar value truncated to a whole frame, for example 41.9
    /// becomes frame 41.
    /// </summary>
    internal void PauseForVerification() { Pause(); QueuePausedFrame((long)SeekBar.Value, false); }
    internal Task RenderPassageForVerificationAsync(ProjectFrameRange range) => RenderPreviewAsync(false, "PASSAGE FIXTURE", _project!, range);
    internal bool PlayerAttachedForVerification => _player is not null;
    internal bool SourceImageVisibleForVerification => SourceImage.Visibility == Visibility.Visible && SourceImage.Source is not null;
    internal string NoticeForVerification => EditorNotice.Message;
    internal string SaveStateForVerification => SaveState.Text;
    internal Task UndoForVerificationAsync(bool redo = false) => UndoAsync(redo);
    internal Task CommitForVerificationAsync(params EditorOperation[] operations) => CommitAsync(operations);
    internal void SelectClipForVerification(Guid? id) => SelectClip(id);
    internal void OpenSourceForVerification() => ImportMedia_Click(this, new RoutedEventArgs());
    internal Task RenderPreviewForVerificationAsync() => RenderPreviewAsync(false, "PROJECT PREVIEW", _project!);
    internal Task CompareForVerificationAsync(bool after) => CompareProposalAsync(after);
    internal bool ComparisonReadyForVerification(string hash, bool after) => (after ? _afterComparisons : _beforeComparisons).Contains(hash);

    /// <summary>
    /// The image's own rectangle mapped into InspectorSplit coordinates, so its top and bottom can
    /// be checked against the split's height.
    /// </summary>
    private Rect SourceImagePreviewBounds => SourceImage.TransformToVisual(InspectorSplit).TransformBounds(new Rect(0, 0, SourceImage.ActualWidth, SourceImage.ActualHeight));
    /// <summary>
    /// A hidden image always counts as fitting. Otherwise one pixel of slack is allowed at each
    /// edge for rounding.
    /// </summary>
    internal bool SourceImageFitsPreviewForVerification => SourceImage.Visibility != Visibility.Visible || (SourceImagePreviewBounds.Top >= -1 && SourceImagePreviewBounds.Bottom <= InspectorSplit.ActualHeight + 1);
    /// <summary>
    /// Subtracts the root grid's top and bottom padding from the control's height and clamps at
    /// zero. If the content is not a Grid, nothing is subtracted.
    /// </summary>
    private double AvailableProjectHeightForVerification =>
        Math.Max(0, ActualHeight - (Content as Grid is { } g ? g.Padding.Top + g.Padding.Bottom : 0));
    internal bool ProjectContentFitsForVerification => ProjectView.ActualHeight <= AvailableProjectHeightForVerification + 1;
    /// <summary>
    /// Awaits whatever task _contextWrite holds once WriteSessionContext returns, so the write it
    /// started has finished.
    /// </summary>
    internal async Task WriteContextForVerificationAsync() { WriteSessionContext(); await _contextWrite; }
    internal object LayoutMetricsForVerification => new
    {
        Workspace = ActualWidth, Extension = ActualHeight, Project = ProjectView.ActualHeight, Available = AvailableProjectHeightForVerification,
        Preview = PreviewRow.ActualHeight, Timeline = TimelineRow.ActualHeight,
        Inspector = InspectorSplit.ActualHeight, Viewport = (Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(SourceImage) as FrameworkElement)?.ActualHeight,
        SourceBox = SourceImage.ActualHeight, SourceBoxWidth = SourceImage.ActualWidth,
        SourceBottom = SourceImagePreviewBounds.Bottom, SourceTop = SourceImagePreviewBounds.Top,
        TimelinePanel = Timeline.ActualHeight, TimelineViewport = Timeline.ScrollForVerification.ViewportHeight, TimelineWidth = Timeline.ScrollForVerification.ViewportWidth,
        Stretch = SourceImage.Stretch.ToString()
    };
    public Func<Task>? LibraryRequested { get; set; }
    public Func<Task>? ClipSearchRequested { get; set; }
    public Action<string>? StatusChanged { get; set; }
    internal ProjectSnapshot? Snapshot => _project;
    internal EditorEngine? Engine => _engine;
    /// <summary>
    /// A verification root, when set, replaces the default project folder for listing, creating and
    /// the media cache.
    /// </summary>
    internal string ProjectDirectory => _rootForVerification ?? EditorConnectionAccess.DefaultProjectDirectory;
    /// <summary>
    /// Created on first use only, with its cache under ProjectDirectory's "cache" folder. A later
    /// change to ProjectDirectory does not move it.
    /// </summary>
    private FfmpegMediaEngine Media => _media ??= new FfmpegMediaEngine(MediaEngineConfiguration.ReadOptions(ProjectDirectory, Path.Combine(ProjectDirectory, "cache")));
    private EditorWorkspace.PaneLayout _panes = ReadPaneLayout();
    private Task _pausedFrameTask = Task.CompletedTask;
    /// <summary>
    /// A rendered revision of -1 never equals a loaded revision, so ActivateAsync queues a preview
    /// for a project not yet rendered. A loop bound of -1 means no loop.
    /// </summary>
    private long _renderedRevision = -1, _loopStart = -1, _loopEnd = -1;
    /// <summary>
    /// A single-slot gate, so at most one command holds it at a time.
    /// </summary>
    private readonly SemaphoreSlim _commandGate = new(1, 1);
    /// <summary>
    /// Cancelled only by Shutdown, which ends every linked preview and makes pending reloads drop
    /// their results.
    /// </summary>
    private readonly CancellationTokenSource _editorLifetime = new();
    private readonly DispatcherTimer _poll = new() { Interval = TimeSpan.FromSeconds(2) };
    // Null after a project opens, so the next refresh rebuilds the list even when it is empty.
    private string? _proposalSignature;
    /// <summary>
    /// Wires the timeline's seek, selection, edit and loop events, and the poll handler. The loop
    /// range is only stored here.
    /// </summary>
    public EditorWorkspace()
    {
        InitializeComponent();
        Timeline.SeekRequested += SeekFrame;
        Timeline.ClipSelected += id => SelectClip(id);
        Timeline.EditRequested += async operation => await CommitAsync([operation]);
        Timeline.LoopRangeChanged += (start, end) =>
        {
            _loopStart = start;
            _loopEnd = end;
        };
        _poll.Tick += async (_, _) =>
        {
            // Ticks keep firing while a reload awaits. The _polling flag stops overlapping
            // reloads, and ticks are skipped during commands or with no project engine.
            if (!_active || _working || _polling || _engine is null) return;
            _polling = true;
            try { await ReloadProjectAsync(); QueueSessionContext(); } catch (Exception x) { ShowFailure(x); } finally { _polling = false; }
        };
    }
    /// <summary>
    /// With no project open this refreshes the recent list. Otherwise it reloads and queues a
    /// preview if the shown revision was never rendered, unless source playback is active.
    /// </summary>
    public async Task ActivateAsync()
    {
        _active = true;
        _poll.Start();
        if (_engine is null) await RefreshRecentsAsync();
        else
        {
            await ReloadProjectAsync();
            if (_renderedRevision != _project?.Revision && !_sourcePlayback) QueueAutomaticPreview();
        }
    }
    /// <summary>
    /// Stops polling and preview and saves the session context. A running export keeps going, and
    /// only a non-export render is cancelled.
    /// </summary>
    public void Suspend()
    {
        _active = false;
        _poll.Stop();
        CancelAutomaticPreview();
        Pause();
        WriteSessionContext();
        if (!_exporting) _renderCancellation?.Cancel();
    }
    /// <summary>
    /// Suspend runs first, so the context is written before the lifetime token is cancelled and the
    /// player is released.
    /// </summary>
    public void Shutdown()
    {
        Suspend();
        _editorLifetime.Cancel();
        _renderCancellation?.Cancel();
        _mediaPreparation?.Cancel();
        DisposePlayer();
    }
    public async Task RefreshAsync()
    {
        if (_engine is null) await RefreshRecentsAsync();
        else await ReloadProjectAsync();
    }

    /// <summary>
    /// Runs on a worker thread and returns an empty list when the folder is missing. It takes the
    /// 20 most recently written project files and reads each one fully to get its name.
    /// </summary>
    private async Task RefreshRecentsAsync()
    {
        var folder = ProjectDirectory;
        var projects = await Task.Run(() =>
        {
            if (!Directory.Exists(folder)) return Array.Empty<EditorRecentProject>();
            return Directory.EnumerateFiles(folder, "*.nmproject", SearchOption.TopDirectoryOnly)
                .OrderByDescending(File.GetLastWriteTimeUtc).Take(20).Select(path =>
                {
                    // Any read failure still lists the file, titled by its file name plus a
                    // recovery marker.
                    try { var title = new EditorEngine(new EditorProjectStore(path)).Read().Name; return new EditorRecentProject(path, title); }
                    catch (Exception) { return new EditorRecentProject(path, Path.GetFileNameWithoutExtension(path) + " · Needs recovery"); }
                }).ToArray();
        });
        // Assigned after the await, back on the calling context that owns RecentProjects.
        RecentProjects.ItemsSource = projects;
    }
    /// <summary>
    /// Refused during an export. Otherwise the new file is named from the project Id in "D" format,
    /// hyphenated with no braces, plus ".nmproject".
    /// </summary>
    internal async Task CreateProjectAsync(ProjectSnapshot project)
    {
        if (_exporting)
        {
            Notice("An export is still running. Finish or cancel it before opening another project.", InfoBarSeverity.Informational);
            return;
        }
        await RunAsync(async () =>
        {
            _renderCancellation?.Cancel();
            ResetPreview();
            var path = Path.Combine(ProjectDirectory, project.Id.ToString("D") + ".nmproject");
            var engine = new EditorEngine(new EditorProjectStore(path));
            // Workspace state switches to the new engine only after Create finishes, so a failing
            // Create leaves the previous engine assigned.
            await Task.Run(() => engine.Create(project));
            _engine = engine;
            _projectPath = path;
            _selectedClip = null;
            _proposalSignature = null;
            _beforeComparisons.Clear();
            _afterComparisons.Clear();
            _comparisonWindows.Clear();
            _preparedSourceThumbnails.Clear();
            _preparedSourceWaveforms.Clear();
            _loopStart = _loopEnd = -1;
            // Forced, so Present runs even when the loaded revision matches whatever was shown
            // before.
            await ReloadProjectAsync(true);
        });
    }
    private async void RecentProjectClicked(object sender, ItemClickEventArgs args)
    {
        if (args.ClickedItem is EditorRecentProject recent) await OpenProjectAsync(recent.Path);
    }
    /// <summary>
    /// Refused during an export. Otherwise the open runs through RunAsync, which calls the core
    /// method.
    /// </summary>
    private async Task OpenProjectAsync(string path)
    {
        if (_exporting)
        {
            Notice("Finish or cancel your export before switching projects.", InfoBarSeverity.Informational);
            return;
        }
        await RunAsync(() => OpenProjectCoreAsync(path));
    }

    /// <summary>
    /// Opens a project inside a command that already holds the command gate (OpenProjectAsync,
    /// recovery), so it never waits for the gate itself.
    /// </summary>
    private async Task OpenProjectCoreAsync(string path)
    {
        _renderCancellation?.Cancel();
        ResetPreview();
        var engine = new EditorEngine(new EditorProjectStore(path));
        // Read runs before _engine is replaced, so a failing read leaves the previous engine in
        // place, although the render has already been cancelled and the preview reset.
        var snapshot = await Task.Run(engine.Read);
        _engine = engine;
        _projectPath = path;
        // Cleared so Present receives the snapshot with no previous project to compare against.
        _project = null;
        _selectedClip = null;
        _proposalSignature = null;
        _beforeComparisons.Clear();
        _afterComparisons.Clear();
        _comparisonWindows.Clear();
        _preparedSourceThumbnails.Clear();
        _preparedSourceWaveforms.Clear();
        _loopStart = _loopEnd = -1;
        Present(snapshot);
        await RefreshProposalsAsync();
    }
    private static void InitializePicker(object picker)
    {
        // Ties the picker to the main window's handle, which requires App.MainWindowInstance to be
        // set.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindowInstance!));
    }
    /// <summary>
    /// The engine is captured before the read so a project switch during the read can be detected
    /// afterwards.
    /// </summary>
    private async Task ReloadProjectAsync(bool force = false)
    {
        if (_engine is null) return;
        var engine = _engine;
        var snapshot = await Task.Run(engine.Read);
        // Drops the result if shutdown started or a different engine was assigned while reading.
        if (_editorLifetime.IsCancellationRequested || !ReferenceEquals(engine, _engine)) return;
        // An older revision of the same project is ignored, and proposals are not refreshed. For
        // example, if revision 7 is shown and the read returns 6, the method returns here.
        if (_project?.Id == snapshot.Id && _project!.Revision > snapshot.Revision) return;
        // Presents when forced, or when the revision or project Id differs. An equal revision of
        // the same project only refreshes proposals.
        if (force || _project?.Revision != snapshot.Revision || _project?.Id != snapshot.Id) Present(snapshot);
        await RefreshProposalsAsync();
    }
}

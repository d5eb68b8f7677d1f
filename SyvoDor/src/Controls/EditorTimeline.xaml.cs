/*
 * Draws a project snapshot as a scrollable timeline: a ruler with time labels, up to 16 track
 * lanes holding clip buttons, linked source-audio ghosts, cue markers, a loop shade and a
 * playhead. It does not change the project itself. Seeks, loop ranges, clip selection and edits
 * leave the control through its events, and it redraws only when SetProject hands it a new
 * snapshot. SetProject builds a start-sorted TrackIndex per track, and UpdateExtent derives
 * _pixelsPerFrame from the viewport or the zoom slider. RebuildVisible then creates or positions
 * clip visuals only for a window around the viewport. Move and trim gestures change only a visual
 * while the pointer is down, and CommitGesture turns them into MoveClip or TrimClip requests.
 * Every pixel position depends on the current _pixelsPerFrame, so anything that changes it must be
 * followed by a forced rebuild.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using SyvoDor.Editor.Core;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.ViewManagement;
using Windows.UI.Core;

namespace SyvoDor.Controls;

public sealed partial class EditorTimeline : UserControl
{
    /// <summary>
    /// State for one move or trim. Clip keeps the values the clip had when the gesture began, for
    /// comparison at commit. Start, In, Out, Duration and TrackId begin as copies of those values
    /// and are overwritten by each preview. Revision is compared with the snapshot at commit, so an
    /// edit made against an older project is dropped.
    /// </summary>
    private sealed class Gesture
    {
        public Gesture(ClipVisual visual, GestureKind kind, Point origin, long revision, long[] snaps)
        {
            Visual = visual; Clip = visual.Clip; Kind = kind; Origin = origin; Revision = revision; Snaps = snaps;
            Start = visual.Clip.TimelineStartFrame; In = visual.Clip.SourceInFrame; Out = visual.Clip.SourceOutFrameExclusive; Duration = visual.Clip.TimelineDurationFrames; TrackId = visual.Clip.TrackId;
        }
        public ClipVisual Visual; public EditorClip Clip; public GestureKind Kind; public Point Origin; public long Revision; public long[] Snaps;
        public double DeltaPixels; public bool Moving; public long Start, In, Out, Duration; public Guid TrackId;
    }
    /// <summary>
    /// Element tree for one realized clip. Surface is the element added to ClipLayer and positioned
    /// on the canvas. Button carries the pointer handlers for selecting and moving. Head and Tail
    /// are the trim thumbs inside Body.
    /// </summary>
    private sealed class ClipVisual(EditorClip clip, Border surface, Button button, Thumb head, Thumb tail, Grid body)
    {
        public EditorClip Clip = clip; public Border Surface = surface; public Button Button = button; public Thumb Head = head, Tail = tail; public Grid Body = body;
    }
    /// <summary>
    /// Per-track lookup of clips that overlap a frame range. The array must be sorted by
    /// TimelineStartFrame, which SetProject does before building the index.
    /// </summary>
    private sealed class TrackIndex(EditorClip[] clips)
    {
        /// <summary>
        /// Running maximum of end frames. Unlike raw end frames it never decreases, even when a
        /// long clip overlaps later ones, so Intersect can binary-search it.
        /// </summary>
        private readonly long[] _ends = PrefixEnds(clips);
        public EditorClip[] Clips { get; } = clips;
        private static long[] PrefixEnds(EditorClip[] values)
        {
            // Example: clips ending at 10, 5 and 20 give prefix ends 10, 10 and 20.
            var result = new long[values.Length]; long max = 0;
            for (var index = 0; index < values.Length; index++) result[index] = max = Math.Max(max, values[index].TimelineEndFrame);
            return result;
        }
        /// <summary>
        /// Works on half-open ranges [start, end). The binary search finds the first clip whose
        /// prefix end exceeds start, because every clip before it ends at or before start. The scan
        /// stops at the first clip starting at or after end and skips any clip inside that span
        /// that ends too early. Example: clips [0,10), [2,5), [12,20) with start 6 and end 15 have
        /// prefix ends 10, 10, 20, so first is 0. The scan yields [0,10), skips [2,5) because 5 is
        /// not past 6, and yields [12,20).
        /// </summary>
        public IEnumerable<EditorClip> Intersect(long start, long end)
        {
            var first = 0; var last = Clips.Length;
            while (first < last) { var middle = first + (last - first) / 2; if (_ends[middle] <= start) first = middle + 1; else last = middle; }
            for (var index = first; index < Clips.Length && Clips[index].TimelineStartFrame < end; index++) if (Clips[index].TimelineEndFrame > start) yield return Clips[index];
        }
    }
    private enum GestureKind { Move, Head, Tail }
    /// <summary>
    /// Outgoing notifications. The control never applies an edit itself: moves, trims, splits,
    /// removals and track toggles all leave through EditRequested as operation objects.
    /// </summary>
    public event Action<long>? SeekRequested;
    public event Action<Guid>? ClipSelected;
    public event Action<EditorOperation>? EditRequested;
    public event Action<long, long>? LoopRangeChanged;

    /// <summary>
    /// Vertical layout. Lane n starts at RulerHeight + n * LaneHeight. A clip sits 6 px into its 68
    /// px lane and is 54 px tall, which leaves 8 px below it.
    /// </summary>
    private const double RulerHeight = 36;
    private const double LaneHeight = 68;
    private const double ClipHeight = 54;
    /// <summary>
    /// Upper limit, in pixels, on the width of the scrollable content. UpdateExtent caps the scale
    /// so the extent times pixels per frame stays under this.
    /// </summary>
    private const double MaxExtent = 4_000_000;
    /// <summary>
    /// Cap on clip visuals created in one RebuildVisible pass, summed over all tracks. Once it is
    /// reached the section is reported as dense and no more clips are added.
    /// </summary>
    private const int MaximumRealizedClips = 384;
    private readonly Dictionary<Guid, ClipVisual> _visuals = [];
    /// <summary>
    /// Lookups rebuilt or filled from SetProject, SetWaveform and SetThumbnail, all keyed by source
    /// id except _indices, which is keyed by track id. Waveforms and thumbnails hold at most 128
    /// entries each.
    /// </summary>
    private readonly Dictionary<Guid, SourceReference> _sources = [];
    private readonly Dictionary<Guid, float[]> _waveforms = [];
    private readonly Dictionary<Guid, ImageSource> _thumbnails = [];
    private readonly Dictionary<Guid, TrackIndex> _indices = [];
    private readonly AccessibilitySettings _accessibility = new();
    private EditorTrack[] _tracks = [];
    /// <summary>
    /// _fitting derives the scale from the viewport width. _preserveScale keeps the current scale
    /// when not fitting. _settingZoom stops ZoomChanged from reacting when UpdateExtent writes the
    /// slider. _settingPosition stops SetPlayhead from overwriting the position box during
    /// CommitPosition. _queued merges repeated low-priority rebuild requests.
    /// </summary>
    private bool _ready, _fitting = true, _queued, _preserveScale, _settingZoom, _settingPosition, _highContrastSubscribed;
    private double _pixelsPerFrame = 1, _extentFrames = 300;
    private long _playhead;
    private Guid? _selected;
    private Gesture? _gesture;
    private bool _seeking, _loopDragging;
    private long _seekOrigin;
    /// <summary>
    /// Pixel window last rendered, overscan included. A value of -1 marks it invalid, so the next
    /// RebuildVisible cannot take its early return.
    /// </summary>
    private double _renderLeft = -1, _renderRight = -1;
    /// <summary>
    /// A value of -1 means no loop range is set.
    /// </summary>
    private long _loopIn = -1, _loopOut = -1;
    public ProjectSnapshot? Snapshot { get; private set; }
    public long PlayheadFrame => _playhead;
    public Guid? SelectedClipId => _selected;
    public int RealizedClipCount => _visuals.Count;
    public double PixelsPerFrame => _pixelsPerFrame;
    public bool IsGestureActive => _gesture is not null;

    /// <summary>
    /// _ready is set only after InitializeComponent, so handlers raised while the XAML loads (zoom,
    /// resize, rebuild) hit their _ready guard and do nothing.
    /// </summary>
    public EditorTimeline()
    {
        InitializeComponent();
        _ready = true;
        // Clip and header brushes are looked up when the elements are created, so a theme change
        // has to recreate them.
        ActualThemeChanged += (_, _) => { BuildHeaders(); RebuildVisible(true); };
        UpdateCommands();
    }

    /// <summary>
    /// Replaces the displayed project. When a snapshot of the same project still has clips, the
    /// current zoom is kept instead of refitting. A different project id resets selection,
    /// playhead, loop, caches and scroll, and turns fitting back on.
    /// </summary>
    public void SetProject(ProjectSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        var newProject = Snapshot?.Id != snapshot.Id;
        // Same project id with clips present: stop fitting and keep _pixelsPerFrame, so an edit
        // does not change the zoom.
        if (!newProject && Snapshot?.Clips is { Length: > 0 }) { _fitting = false; _preserveScale = true; }
        // Any gesture still running was measured against the old snapshot, so it is cancelled
        // before the snapshot is swapped.
        CancelGesture(); TimelineStatus.Text = "Drag a clip to move it; drag an edge to trim. Shift-drag the ruler to set a loop.";
        Snapshot = snapshot; _sources.Clear(); foreach (var source in snapshot.Sources) _sources[source.Id] = source;
        // Only the first 16 tracks are drawn. Clips on later tracks get no index, so
        // RebuildVisible never realizes them.
        _tracks = snapshot.Tracks.Take(16).ToArray();
        _indices.Clear();
        // Sorting by start is required by TrackIndex.Intersect.
        foreach (var track in _tracks) _indices[track.Id] = new([.. snapshot.Clips.Where(c => c.TrackId == track.Id).OrderBy(c => c.TimelineStartFrame)]);
        if (newProject)
        {
            _selected = null; _playhead = 0; _loopIn = _loopOut = -1; _fitting = true; _preserveScale = false;
            // _extentFrames only ever grows in UpdateExtent, so it is set to zero here to let the
            // new project's duration define the extent.
            _extentFrames = 0; _waveforms.Clear(); _thumbnails.Clear();
            TimelineScroll.ChangeView(0, null, null, true);
        }
        // Drop a selection whose clip is no longer in the snapshot.
        if (_selected is { } selected && !snapshot.Clips.Any(c => c.Id == selected)) _selected = null;
        // Order matters: UpdateExtent sets the scale, the forced rebuild then positions clips with
        // that scale, and SetPlayhead places the line with it.
        _playhead = Math.Clamp(_playhead, 0, snapshot.DurationFrames); BuildHeaders(); UpdateExtent(); RebuildVisible(true); SetPlayhead(_playhead);
        EmptyHint.Visibility = snapshot.Clips.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        TrackCountText.Text = $"{snapshot.Tracks.Length} tracks · {snapshot.Clips.Length} moments";
        // When tracks were cut off, this replaces the counts text set just above and explains the
        // limit in the status line.
        if (snapshot.Tracks.Length > _tracks.Length) { TrackCountText.Text = $"First {_tracks.Length} of {snapshot.Tracks.Length} tracks"; TimelineStatus.Text = "This timeline currently displays the first 16 tracks. Review and structured project operations retain all tracks; none were removed."; }
        FrameRateText.Text = $"{Rate.Numerator}/{Rate.Denominator} fps"; UpdateCommands();
    }

    /// <summary>
    /// Clamps the frame to [0, DurationFrames], or to 0 when there is no snapshot, and moves the
    /// line and cap to match. The cap is drawn 4 px to the left of the line.
    /// </summary>
    public void SetPlayhead(long frame)
    {
        _playhead = Math.Clamp(frame, 0, Snapshot?.DurationFrames ?? 0);
        Canvas.SetLeft(PlayheadLine, _playhead * _pixelsPerFrame);
        Canvas.SetLeft(PlayheadCap, _playhead * _pixelsPerFrame - 4);
        // The position box is left alone while the user has focus in it or while CommitPosition is
        // writing it, so typing is not overwritten.
        if (!_settingPosition && PositionBox.FocusState == FocusState.Unfocused) PositionBox.Text = Format(_playhead);
        AutomationProperties.SetName(PlayheadLine, $"Project playhead at frame {_playhead}"); UpdateCommands();
    }

    /// <summary>
    /// Restyles only clips that are realized now. Clips realized later pick up the selection
    /// through UpdateSelection in CreateClipVisual.
    /// </summary>
    public void SelectClip(Guid? id)
    {
        _selected = id; foreach (var visual in _visuals.Values) UpdateSelection(visual); UpdateCommands();
    }

    /// <summary>
    /// Scrolls only when the clip start is left of the view or beyond 75% of the viewport width,
    /// and then puts it 20% into the view. Example: viewport 1000 px at offset 0 with the clip at
    /// 900 px; since 900 is past 750, the view moves to 700.
    /// </summary>
    public void RevealClip(Guid id)
    {
        var clip = Snapshot?.Clips.FirstOrDefault(c => c.Id == id); if (clip is null) return;
        var left = clip.TimelineStartFrame * _pixelsPerFrame;
        if (left < TimelineScroll.HorizontalOffset || left > TimelineScroll.HorizontalOffset + TimelineScroll.ViewportWidth * 0.75)
            TimelineScroll.ChangeView(Math.Max(0, left - TimelineScroll.ViewportWidth * 0.2), null, null, true);
    }

    public void SetWaveform(Guid sourceId, IReadOnlyList<float> peaks)
    {
        // When a new source would exceed 128 cached waveforms, the key the dictionary enumerates
        // first is evicted. Replacing an existing source never evicts.
        if (!_waveforms.ContainsKey(sourceId) && _waveforms.Count >= 128) _waveforms.Remove(_waveforms.Keys.First());
        // Keeps at most 8192 peaks, each as an absolute value clamped to [0, 1], with non-finite
        // values stored as 0. Example: -1.5 becomes 1 and NaN becomes 0.
        _waveforms[sourceId] = [.. peaks.Take(8192).Select(p => float.IsFinite(p) ? Math.Clamp(Math.Abs(p), 0, 1) : 0)];
        RebuildVisible(true);
    }

    public void SetThumbnail(Guid sourceId, ImageSource? image)
    {
        // Eviction applies only when a new image is added. A null image removes that source's
        // thumbnail instead.
        if (image is not null && !_thumbnails.ContainsKey(sourceId) && _thumbnails.Count >= 128) _thumbnails.Remove(_thumbnails.Keys.First());
        if (image is null) _thumbnails.Remove(sourceId);
        else _thumbnails[sourceId] = image;
        RebuildVisible(true);
    }

    /// <summary>
    /// Orders the two endpoints and clamps both to the project duration. It does not raise
    /// LoopRangeChanged; only releasing a loop drag or clearing the loop does.
    /// </summary>
    public void SetLoopRange(long start, long end)
    {
        var max = Snapshot?.DurationFrames ?? 0; _loopIn = Math.Clamp(Math.Min(start, end), 0, max); _loopOut = Math.Clamp(Math.Max(start, end), 0, max); UpdateLoopVisual();
    }

    /// <summary>
    /// Clearing _extentFrames lets UpdateExtent recompute the extent from the current duration
    /// before the scale is fitted to the viewport.
    /// </summary>
    public void FitProject() { _fitting = true; _preserveScale = false; _extentFrames = 0; UpdateExtent(); TimelineScroll.ChangeView(0, null, null, true); RebuildVisible(true); }

    /// <summary>
    /// Hooks below drive the gesture code without real pointer input. The move hook marks the
    /// gesture as already moving, which skips the 4 px drag threshold and pointer capture.
    /// </summary>
    internal bool BeginTrimForVerification(Guid clipId, bool head)
    {
        if (!_visuals.TryGetValue(clipId, out var visual)) return false;
        BeginTrim(visual, head ? GestureKind.Head : GestureKind.Tail); return _gesture is not null;
    }
    internal void PreviewTrimForVerification(double pixels) => TrimDelta(pixels);
    internal bool BeginMoveForVerification(Guid clipId)
    {
        if (!_visuals.TryGetValue(clipId, out var visual) || TrackLocked(visual.Clip.TrackId)) return false;
        CancelGesture(); _gesture = NewGesture(visual, GestureKind.Move, new()); _gesture.Moving = true; return true;
    }
    internal void PreviewMoveForVerification(long frame) { if (_gesture is { Kind: GestureKind.Move } gesture) PreviewMove(gesture, frame); }
    internal (long Start, long Duration, long In, long Out)? GesturePreviewForVerification => _gesture is null ? null : (_gesture.Start, _gesture.Duration, _gesture.In, _gesture.Out);
    internal void CommitGestureForVerification() => CommitGesture();
    internal void CancelGestureForVerification() => CancelGesture();
    internal void SeekForVerification(long frame) => RequestSeek(frame);
    internal ScrollViewer ScrollForVerification => TimelineScroll;
    internal string PositionForVerification => PositionBox.Text;
    internal void SetZoomForVerification(double value) => ZoomSlider.Value = Math.Clamp(value, 0, 100);

    /// <summary>
    /// Uses 30/1 when there is no snapshot or the frame rate has a non-positive numerator or
    /// denominator, so frame and time conversions always have a usable rate.
    /// </summary>
    private Rational Rate { get => Snapshot?.Settings.FrameRate is { Numerator: > 0, Denominator: > 0 } r ? r : new(30, 1); }
    private double FramesPerSecond => Rate.Value;
    private bool TrackLocked(Guid id) => _tracks.Any(t => t.Id == id && t.Locked);
    /// <summary>
    /// Formats as hh:mm:ss.mmm, truncating rather than rounding. Example: 3725.25 s gives whole
    /// 3725 and 250 ms, which prints as 01:02:05.250. Hours are not wrapped at 24.
    /// </summary>
    private string Format(long frame) { var t = Rate.FramesToSeconds(frame); var whole = (long)decimal.Truncate(t); var milliseconds = (int)decimal.Truncate((t - whole) * 1000m); return $"{whole / 3600:00}:{whole / 60 % 60:00}:{whole % 60:00}.{milliseconds:000}"; }
    private string FormatDuration(long frames) { var seconds = Rate.FramesToSeconds(frames); return $"{(double)seconds:0.##} s"; }
    /// <summary>
    /// Snap targets are the start and end of every other clip, every cue frame, frame 0 and the
    /// playhead. They are made distinct and sorted because Snap binary-searches them. The snapshot
    /// revision is recorded for the stale check at commit.
    /// </summary>
    private Gesture NewGesture(ClipVisual visual, GestureKind kind, Point origin)
    {
        var clips = Snapshot?.Clips.Where(c => c.Id != visual.Clip.Id).SelectMany(c => new[] { c.TimelineStartFrame, c.TimelineEndFrame }) ?? [];
        var cues = Snapshot?.Cues.Select(c => c.Frame) ?? [];
        var snaps = clips.Concat(cues).Append(0).Append(_playhead).Distinct().Order().ToArray();
        return new(visual, kind, origin, Snapshot?.Revision ?? 0, snaps);
    }
    /// <summary>
    /// Runs even though Button marks pointer events as handled, because CreateClipVisual registers
    /// it with handledEventsToo. It only records a pending move. The pointer is not captured yet,
    /// so a plain click still reaches the button's Click.
    /// </summary>
    private void ClipPressed(ClipVisual visual, PointerRoutedEventArgs e)
    {
        if (!e.GetCurrentPoint(visual.Button).Properties.IsLeftButtonPressed || _gesture is not null) return;
        SelectClip(visual.Clip.Id); ClipSelected?.Invoke(visual.Clip.Id);
        if (TrackLocked(visual.Clip.TrackId)) return;
        _gesture = NewGesture(visual, GestureKind.Move, e.GetCurrentPoint(TimelineContent).Position);
    }
    /// <summary>
    /// Ignores moves for any clip other than the gesture's. If the left button is no longer down,
    /// the release was missed and the gesture is cancelled.
    /// </summary>
    private void ClipMoved(ClipVisual visual, PointerRoutedEventArgs e)
    {
        if (_gesture is not { Kind: GestureKind.Move } gesture || gesture.Clip.Id != visual.Clip.Id) return;
        var point = e.GetCurrentPoint(TimelineContent);
        if (!point.Properties.IsLeftButtonPressed) { CancelGesture(); return; }
        var dx = point.Position.X - gesture.Origin.X;
        if (!gesture.Moving)
        {
            // A 4 px dead zone in both axes separates a click from a drag. Capture is taken only
            // once the drag passes it.
            if (Math.Abs(dx) < 4 && Math.Abs(point.Position.Y - gesture.Origin.Y) < 4) return;
            if (!visual.Button.CapturePointer(e.Pointer)) { CancelGesture(); return; }
            gesture.Moving = true;
        }
        // The new start is the original start plus the pointer offset in frames, never below 0. It
        // is then snapped, and the resulting end is snapped on its own.
        var start = Math.Max(0, gesture.Clip.TimelineStartFrame + FramesFromPixels(dx));
        start = Snap(start, gesture.Snaps, e.KeyModifiers.HasFlag(VirtualKeyModifiers.Menu));
        var end = Snap(start + gesture.Duration, gesture.Snaps, e.KeyModifiers.HasFlag(VirtualKeyModifiers.Menu));
        // When the end snapped by at most 8 px, the start is moved so the end sits on its target,
        // which means an end snap overrides a start snap. Example at 1 px/frame with duration 30:
        // start snaps to 100, and end 130 snaps to 133, so start becomes 103.
        if (Math.Abs(end - (start + gesture.Duration)) * _pixelsPerFrame <= 8) start = Math.Max(0, end - gesture.Duration);
        // Lane under the pointer, clamped to the drawn tracks. The target track changes only to an
        // unlocked lane of the same kind; otherwise the last accepted track is kept.
        var row = Math.Clamp((int)Math.Floor((point.Position.Y - RulerHeight) / LaneHeight), 0, Math.Max(0, _tracks.Length - 1));
        var current = _tracks.FirstOrDefault(t => t.Id == gesture.Clip.TrackId);
        if (_tracks.Length > 0 && _tracks[row].Kind == current?.Kind && !_tracks[row].Locked) gesture.TrackId = _tracks[row].Id;
        PreviewMove(gesture, start); AutoScroll(point.Position.X); e.Handled = true;
    }
    /// <summary>
    /// Moves only the visual. The snapshot is unchanged until CommitGesture raises an edit. A
    /// missing track index falls back to row 0.
    /// </summary>
    private void PreviewMove(Gesture gesture, long start)
    {
        gesture.Start = Math.Max(0, start); var row = Array.FindIndex(_tracks, t => t.Id == gesture.TrackId);
        PositionVisual(gesture.Visual, gesture.Start, gesture.Duration, Math.Max(0, row));
        TimelineStatus.Text = $"Move preview · project frame {gesture.Start} · release to apply; Esc cancels";
    }
    /// <summary>
    /// A press that never passed the drag threshold is dropped without committing, so the click
    /// counts only as a selection.
    /// </summary>
    private void ClipReleased(ClipVisual visual, PointerRoutedEventArgs e)
    {
        if (_gesture?.Clip.Id != visual.Clip.Id || _gesture.Kind != GestureKind.Move) return;
        var wasMoving = _gesture.Moving;
        if (wasMoving) CommitGesture(); else _gesture = null;
        visual.Button.ReleasePointerCapture(e.Pointer);
        if (wasMoving) e.Handled = true;
    }
    /// <summary>
    /// Any running gesture is cancelled first. The origin is unused for trims because the thumbs
    /// report pixel changes directly.
    /// </summary>
    private void BeginTrim(ClipVisual visual, GestureKind kind)
    {
        CancelGesture(); SelectClip(visual.Clip.Id); ClipSelected?.Invoke(visual.Clip.Id);
        if (TrackLocked(visual.Clip.TrackId)) return;
        _gesture = NewGesture(visual, kind, default); _gesture.Moving = true;
    }
    /// <summary>
    /// Each change is added to DeltaPixels, and the preview is always computed from the clip's
    /// original values, so rounding errors do not build up across events.
    /// </summary>
    private void TrimDelta(double delta)
    {
        if (_gesture is not { Kind: GestureKind.Head or GestureKind.Tail } g) return;
        g.DeltaPixels += delta;
        var original = g.Clip;
        var frameDelta = FramesFromPixels(g.DeltaPixels);
        // Thumb drag events carry no key modifiers, so the Alt (Menu) key state is read directly
        // to bypass snapping.
        var bypass = Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Menu).HasFlag(CoreVirtualKeyStates.Down);
        var speed = original.Speed.Value;
        // A non-finite or non-positive speed would break the source-frame conversion, so the
        // preview is simply left unchanged.
        if (!double.IsFinite(speed) || speed <= 0) return;
        // Image and title sources have no source range. Only the timeline start and duration
        // change, and In and Out keep their original values.
        if (_sources.GetValueOrDefault(original.SourceId)?.Kind is SourceKind.Image or SourceKind.Title)
        {
            if (g.Kind == GestureKind.Head)
            {
                var edge = Snap(Math.Max(0, original.TimelineStartFrame + frameDelta), g.Snaps, bypass);
                // The offset is clamped so the start stays at or above 0 and at least one frame of
                // duration remains.
                var offset = Math.Clamp(edge - original.TimelineStartFrame, -original.TimelineStartFrame, original.TimelineDurationFrames - 1);
                g.Start = original.TimelineStartFrame + offset; g.Duration = original.TimelineDurationFrames - offset;
            }
            else { var edge = Snap(Math.Max(original.TimelineStartFrame + 1, original.TimelineEndFrame + frameDelta), g.Snaps, bypass); g.Duration = Math.Clamp(edge - original.TimelineStartFrame, 1, 1_000_000_000); }
        }
        else if (g.Kind == GestureKind.Head)
        {
            var edge = Snap(Math.Max(0, original.TimelineStartFrame + frameDelta), g.Snaps, bypass);
            // The head can extend left only as far as source frames exist before SourceInFrame at
            // this speed. Example: In 20, speed 2, start 100 gives minimum max(-100, -10) = -10,
            // which moves In to 0.
            var minimum = Math.Max(-original.TimelineStartFrame, -(long)Math.Floor(original.SourceInFrame / speed));
            var offset = Math.Clamp(edge - original.TimelineStartFrame, minimum, original.TimelineDurationFrames - 1);
            // The timeline offset is converted to source frames by speed, and In is kept in [0,
            // Out - 1].
            g.In = Math.Clamp(original.SourceInFrame + (long)Math.Round(offset * speed), 0, original.SourceOutFrameExclusive - 1);
            g.Start = original.TimelineStartFrame + offset; g.Duration = original.TimelineDurationFrames - offset;
        }
        else
        {
            var edge = Snap(Math.Max(original.TimelineStartFrame + 1, original.TimelineEndFrame + frameDelta), g.Snaps, bypass);
            var sourceDuration = _sources.GetValueOrDefault(original.SourceId)?.DurationFrames ?? original.SourceOutFrameExclusive;
            // Extension is limited to the source frames left after Out, divided by speed. Example:
            // source 300, Out 240, speed 1.5 gives floor(60 / 1.5) = 40 frames. An unknown source
            // uses Out as its duration, so the limit is 0.
            var maximumExtension = Math.Max(0, (long)Math.Floor((sourceDuration - original.SourceOutFrameExclusive) / speed));
            // The lower bound keeps at least one frame of duration.
            var offset = Math.Clamp(edge - original.TimelineEndFrame, 1 - original.TimelineDurationFrames, maximumExtension);
            g.Out = Math.Clamp(original.SourceOutFrameExclusive + (long)Math.Round(offset * speed), original.SourceInFrame + 1, Math.Max(original.SourceOutFrameExclusive, sourceDuration));
            g.Duration = original.TimelineDurationFrames + offset;
        }
        // A trim never changes track, so the visual stays in the original clip's lane.
        var row = Math.Max(0, Array.FindIndex(_tracks, t => t.Id == original.TrackId));
        PositionVisual(g.Visual, g.Start, g.Duration, row);
        TimelineStatus.Text = $"Trim preview · source {g.In}–{g.Out}f · length {g.Duration} frames · release to apply";
    }
    /// <summary>
    /// Rounds to whole frames. The clamp to half the long range leaves room for later additions to
    /// start frames without overflowing. Example: 7 px at 0.5 px/frame gives 14 frames.
    /// </summary>
    private long FramesFromPixels(double pixels) => (long)Math.Clamp(Math.Round(pixels / _pixelsPerFrame), long.MinValue / 2, long.MaxValue / 2);
    /// <summary>
    /// Returns the frame unchanged when bypassed, when the snap toggle is off or when there are no
    /// targets. Otherwise it checks the two targets around the insertion point and keeps the closer
    /// one within 8 px, converted to frames. On a tie the later target wins.
    /// </summary>
    private long Snap(long frame, long[] snaps, bool bypass)
    {
        if (bypass || SnapButton.IsChecked != true || snaps.Length == 0) return frame;
        var index = Array.BinarySearch(snaps, frame);
        if (index >= 0) return frame;
        index = ~index;
        // Example at 2 px/frame: the reach is 4 frames. With targets [100, 200], frame 103 snaps
        // to 100 (distance 3), while frame 105 stays 105.
        var nearest = frame; var distance = 8.0 / _pixelsPerFrame;
        for (var candidate = Math.Max(0, index - 1); candidate < Math.Min(snaps.Length, index + 1); candidate++)
        {
            var candidateDistance = Math.Abs((double)snaps[candidate] - frame);
            if (candidateDistance <= distance) { nearest = snaps[candidate]; distance = candidateDistance; }
        }
        return nearest;
    }
    /// <summary>
    /// A pointer within 28 px of either viewport edge scrolls the view 16 px toward that edge on
    /// each move event, limited by the scrollable range.
    /// </summary>
    private void AutoScroll(double x)
    {
        var left = TimelineScroll.HorizontalOffset;
        if (x - left < 28) TimelineScroll.ChangeView(Math.Max(0, left - 16), null, null, true);
        else if (x - left > TimelineScroll.ViewportWidth - 28) TimelineScroll.ChangeView(Math.Min(TimelineScroll.ScrollableWidth, left + 16), null, null, true);
    }
    /// <summary>
    /// _gesture is cleared before rebuilding, so the forced rebuild puts the clip back at its
    /// snapshot position. The preview stays gone unless the host sends a new snapshot with the edit
    /// applied.
    /// </summary>
    private void CommitGesture()
    {
        var gesture = _gesture; _gesture = null;
        if (gesture is null) return;
        RebuildVisible(true);
        // A revision change means the snapshot was replaced during the drag, so the gesture's
        // values are dropped instead of being applied to other data.
        if (Snapshot?.Revision != gesture.Revision) { TimelineStatus.Text = "The project changed during this gesture. Please try the edit again."; return; }
        EditorOperation? operation = null;
        if (gesture.Kind == GestureKind.Move)
        {
            if (gesture.Start != gesture.Clip.TimelineStartFrame || gesture.TrackId != gesture.Clip.TrackId) operation = new MoveClip(gesture.Clip.Id, gesture.TrackId, gesture.Start);
        }
        else if (gesture.In != gesture.Clip.SourceInFrame || gesture.Out != gesture.Clip.SourceOutFrameExclusive || gesture.Duration != gesture.Clip.TimelineDurationFrames)
        {
            // A tail trim passes the unchanged start, and image or title trims pass the unchanged
            // In and Out, so one operation type covers every trim.
            operation = new TrimClip(gesture.Clip.Id, gesture.In, gesture.Out, gesture.Duration, gesture.Start);
        }
        TimelineStatus.Text = operation is null ? "No change." : "Applying edit…";
        if (operation is not null) EditRequested?.Invoke(operation);
    }
    /// <summary>
    /// Releases the button's captures and rebuilds, which restores the clip to its snapshot
    /// position. It does nothing when no gesture exists.
    /// </summary>
    private void CancelGesture()
    {
        var gesture = _gesture; _gesture = null;
        if (gesture is null) return;
        gesture.Visual.Button.ReleasePointerCaptures(); RebuildVisible(true); TimelineStatus.Text = "Edit cancelled. The project is unchanged.";
    }
    private void TimelinePointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Reacts only to presses on the background (a Canvas layer or TimelineContent itself), so
        // presses on clip or cue buttons do not seek.
        if (_gesture is not null || (e.OriginalSource is not Canvas && e.OriginalSource != TimelineContent)) return;
        var point = e.GetCurrentPoint(TimelineContent);
        if (!point.Properties.IsLeftButtonPressed) return;
        TimelineContent.Focus(FocusState.Pointer);
        if (!TimelineContent.CapturePointer(e.Pointer)) return;
        _seeking = true; _seekOrigin = FrameAt(point.Position.X);
        // Shift-pressing within the ruler band starts a loop selection instead of a seek. Both are
        // anchored at the pressed frame.
        _loopDragging = point.Position.Y <= RulerHeight && e.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift);
        if (!_loopDragging) RequestSeek(_seekOrigin); else SetLoopRange(_seekOrigin, _seekOrigin);
        e.Handled = true;
    }
    private void TimelinePointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!_seeking) return;
        var frame = FrameAt(e.GetCurrentPoint(TimelineContent).Position.X);
        // While dragging, the playhead follows the pointer as seek requests; in loop mode the loop
        // end follows it instead.
        if (_loopDragging) SetLoopRange(_seekOrigin, frame); else RequestSeek(frame);
        e.Handled = true;
    }
    private void TimelinePointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (!_seeking) return;
        var loop = _loopDragging; _seeking = _loopDragging = false; TimelineContent.ReleasePointerCapture(e.Pointer);
        // LoopRangeChanged fires only once, on release, with the clamped and ordered range.
        if (loop) { LoopRangeChanged?.Invoke(_loopIn, _loopOut); TimelineStatus.Text = $"Loop: project frames {_loopIn}–{_loopOut} (end exclusive)."; }
        e.Handled = true;
    }
    private void TimelinePointerCanceled(object sender, PointerRoutedEventArgs e) { _seeking = _loopDragging = false; CancelGesture(); }
    /// <summary>
    /// Only loss of TimelineContent's own capture ends seeking. Capture events bubbling up from
    /// clip buttons are ignored.
    /// </summary>
    private void TimelinePointerCaptureLost(object sender, PointerRoutedEventArgs e) { if (e.OriginalSource == TimelineContent) _seeking = _loopDragging = false; }
    /// <summary>
    /// Pixel x to the nearest frame, clamped to [0, duration]. Example at 2 px/frame: x 101 gives
    /// 50.5, which Math.Round turns into frame 50 (banker's rounding).
    /// </summary>
    private long FrameAt(double x) => Math.Clamp((long)Math.Round(Math.Max(0, x) / _pixelsPerFrame), 0, Snapshot?.DurationFrames ?? 0);
    private void TimelineWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        // Only Ctrl plus wheel zooms; a plain wheel is left to the scroll viewer.
        if (!e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control)) return;
        // One 120-unit wheel notch changes the slider by 5 points. Example: a delta of 240 adds
        // 10.
        var delta = e.GetCurrentPoint(TimelineContent).Properties.MouseWheelDelta; ZoomSlider.Value = Math.Clamp(ZoomSlider.Value + delta / 120.0 * 5, 0, 100); e.Handled = true;
    }
    private void TimelineKeyDown(object sender, KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            case VirtualKey.Left: RequestSeek(_playhead - 1); e.Handled = true; break;
            case VirtualKey.Right: RequestSeek(_playhead + 1); e.Handled = true; break;
            case VirtualKey.Home: RequestSeek(0); e.Handled = true; break;
            case VirtualKey.End: RequestSeek(Snapshot?.DurationFrames ?? 0); e.Handled = true; break;
            // Delete goes through RemoveClicked, which checks that the remove button is enabled,
            // so locked or missing selections are ignored.
            case VirtualKey.Delete: RemoveClicked(this, new()); e.Handled = true; break;
            case VirtualKey.Escape: CancelGesture(); e.Handled = true; break;
        }
    }
    /// <summary>
    /// Sets the content width and the scale. Before layout the viewport width is estimated as the
    /// control width minus the header column. The extent is at least 10 s, or the duration plus 2
    /// s, and it never shrinks here.
    /// </summary>
    private void UpdateExtent()
    {
        if (!_ready) return;
        const double fixedWidth = 120; var viewport = TimelineScroll.ViewportWidth > 0 ? TimelineScroll.ViewportWidth : ActualWidth - TrackHeaderColumn.Width.Value;
        var width = Math.Max(fixedWidth, viewport); var contentFrames = Math.Max(FramesPerSecond * 10, (Snapshot?.DurationFrames ?? 0) + FramesPerSecond * 2);
        _extentFrames = Math.Max(_extentFrames, contentFrames); var fit = width / _extentFrames;
        // The slider maps value s to 0.25 * 2^(s/100 * 12) px per second, a range of 0.25 to 1024
        // px/s. In fit mode the inverse is written back. Example: a fit of 16 px/s gives log2(64)
        // = 6, so the slider shows 50.
        if (_fitting) { _pixelsPerFrame = fit; _settingZoom = true; ZoomSlider.Value = Math.Clamp(Math.Log(Math.Max(0.25, fit * FramesPerSecond) / 0.25, 2) / 12 * 100, 0, 100); _settingZoom = false; }
        else if (!_preserveScale) _pixelsPerFrame = 0.25 * Math.Pow(2, ZoomSlider.Value / 100 * 12) / FramesPerSecond;
        // The upper bound keeps the extent within MaxExtent pixels. The lower bound allows the
        // fitted scale even when it is tiny.
        _pixelsPerFrame = Math.Clamp(_pixelsPerFrame, Math.Min(fit, 1e-5), Math.Max(0.001, MaxExtent / _extentFrames));
        TimelineContent.Width = Math.Max(width, Math.Min(MaxExtent, _extentFrames * _pixelsPerFrame));
        // Room for at least four lanes below the ruler, even with fewer tracks.
        TimelineContent.Height = RulerHeight + Math.Max(4, _tracks.Length) * LaneHeight;
        foreach (var layer in (Canvas[])[GridLayer, RulerLayer, ClipLayer, AudioGhostLayer, CueLayer]) { layer.Width = TimelineContent.Width; layer.Height = TimelineContent.Height; }
        // Invalidates the render window because the scale or width may have changed, so the next
        // rebuild cannot skip its work.
        _renderLeft = _renderRight = -1; PlayheadLine.Height = LoopShade.Height = TimelineContent.Height; SetPlayhead(_playhead); UpdateLoopVisual();
    }
    /// <summary>
    /// Looks first in this control's first merged dictionary, under the theme key for high
    /// contrast, light or default. It then tries application resources, and finally falls back to a
    /// new solid black or white brush.
    /// </summary>
    private Brush ThemeBrush(string key)
    {
        var resources = Resources.MergedDictionaries[0];
        var theme = _accessibility.HighContrast ? "HighContrast" : ActualTheme == ElementTheme.Light ? "Light" : "Default";
        if (resources.ThemeDictionaries.TryGetValue(theme, out var dictionaryObject) && dictionaryObject is ResourceDictionary dictionary
            && dictionary.TryGetValue(key, out var value) && value is Brush brush) return brush;
        if (Application.Current.Resources.TryGetValue(key, out value) && value is Brush currentBrush) return currentBrush;
        return new SolidColorBrush(ActualTheme == ElementTheme.Light ? Colors.Black : Colors.White);
    }
    /// <summary>
    /// One header row per drawn track, placed at index * LaneHeight on its own canvas, which
    /// SyncHeaderScroll scrolls vertically in step with the lanes.
    /// </summary>
    private void BuildHeaders()
    {
        if (!_ready) return;
        TrackHeaders.Children.Clear();
        foreach (var (track, index) in _tracks.Select((track, index) => (track, index)))
        {
            var row = new Grid { Height = LaneHeight, Width = TrackHeaderColumn.Width.Value - 1, Padding = new(10, 7, 6, 5), RowSpacing = 4 };
            row.RowDefinitions.Add(new() { Height = GridLength.Auto }); row.RowDefinitions.Add(new() { Height = GridLength.Auto });
            var label = new TextBlock { Text = track.Name, FontSize = 12, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
            ToolTipService.SetToolTip(label, track.Kind == TrackKind.SourceAudio ? "Camera/source audio is controlled separately from master music." : track.Name); row.Children.Add(label);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3 };
            // Under a 150 px header width the lock label shrinks to "L".
            buttons.Children.Add(TrackToggle(track, TrackHeaderColumn.Width.Value < 150 ? "L" : track.Locked ? "Locked" : "Lock", track.Locked, "Lock", value => track with { Locked = value }));
            // Audio tracks get mute and solo toggles; other tracks get a visibility toggle.
            if (track.Kind is TrackKind.Music or TrackKind.SourceAudio)
            {
                buttons.Children.Add(TrackToggle(track, "M", track.Muted, "Mute", value => track with { Muted = value }));
                buttons.Children.Add(TrackToggle(track, "S", track.Solo, "Solo", value => track with { Solo = value }));
            }
            else buttons.Children.Add(TrackToggle(track, "Show", track.Visible, "Visibility", value => track with { Visible = value }));
            Grid.SetRow(buttons, 1); row.Children.Add(buttons); Canvas.SetTop(row, index * LaneHeight); TrackHeaders.Children.Add(row);
        }
    }
    /// <summary>
    /// The toggle changes nothing locally. Clicking raises SetTrack with a copy of the track
    /// carrying the new flag, and the header reflects the real state only after the next SetProject
    /// rebuilds it.
    /// </summary>
    private ToggleButton TrackToggle(EditorTrack track, string text, bool value, string name, Func<bool, EditorTrack> update)
    {
        var toggle = new ToggleButton { Content = text, IsChecked = value, Style = (Style)Resources["EditorSmallToggleStyle"] };
        AutomationProperties.SetName(toggle, $"{name} {track.Name}"); ToolTipService.SetToolTip(toggle, $"{name}: {track.Name}");
        toggle.Click += (_, _) => EditRequested?.Invoke(new SetTrack(update(toggle.IsChecked == true))); return toggle;
    }
    /// <summary>
    /// Realizes clip visuals only for the viewport plus overscan. A forced call removes every
    /// visual except the one being dragged, because brushes, labels, waveforms and thumbnails are
    /// fixed when a visual is created. An unforced call returns early while the view is still
    /// inside the last rendered window.
    /// </summary>
    private void RebuildVisible(bool force = false)
    {
        if (!_ready || (TimelineContent.ActualWidth == 0 && ActualWidth == 0)) return;
        if (force)
        {
            foreach (var id in _visuals.Keys.Where(id => id != _gesture?.Clip.Id).ToArray()) { ClipLayer.Children.Remove(_visuals[id].Surface); _visuals.Remove(id); }
        }
        // The left edge is clamped to the scrollable range because the offset can briefly exceed
        // it after the content width shrinks.
        var left = Math.Clamp(TimelineScroll.HorizontalOffset, 0, Math.Max(0, TimelineContent.Width - TimelineScroll.ViewportWidth));
        var right = Math.Min(TimelineContent.Width, left + Math.Max(200, TimelineScroll.ViewportWidth));
        if (!force && _renderLeft >= 0 && left >= _renderLeft && right <= _renderRight) return;
        // Overscan on each side is at least 160 px or half the viewport, so small scrolls do not
        // trigger a rebuild.
        var overscan = Math.Max(160, TimelineScroll.ViewportWidth * 0.5);
        var renderLeft = Math.Max(0, left - overscan); var renderRight = Math.Min(TimelineContent.Width, right + overscan);
        _renderLeft = renderLeft; _renderRight = renderRight;
        var first = (long)Math.Max(0, Math.Floor(renderLeft / _pixelsPerFrame)); var last = (long)Math.Min(long.MaxValue, Math.Ceiling(renderRight / _pixelsPerFrame));
        var visible = new HashSet<Guid>();
        var dense = false;
        foreach (var (track, row) in _tracks.Select((track, index) => (track, index)))
        {
            if (!_indices.TryGetValue(track.Id, out var index)) continue;
            foreach (var clip in index.Intersect(first, last))
            {
                // Stops adding clips once the cap is reached. The dense flag then shows a status
                // note, and later tracks stop at their first clip.
                if (visible.Count >= MaximumRealizedClips) { dense = true; break; }
                visible.Add(clip.Id);
                if (!_visuals.TryGetValue(clip.Id, out var visual)) { visual = CreateClipVisual(clip, track, row); _visuals.Add(clip.Id, visual); ClipLayer.Children.Add(visual.Surface); }
                // The dragged clip's visual keeps its preview position instead of its snapshot
                // position.
                if (_gesture?.Clip.Id != clip.Id) PositionVisual(visual, clip.TimelineStartFrame, clip.TimelineDurationFrames, row);
            }
        }
        // Removes visuals outside the window, but keeps the dragged clip even when it has scrolled
        // out.
        foreach (var id in _visuals.Keys.Where(id => !visible.Contains(id) && _gesture?.Clip.Id != id).ToArray()) { ClipLayer.Children.Remove(_visuals[id].Surface); _visuals.Remove(id); }
        BuildLinkedAudio(first, last); BuildRuler(renderLeft, renderRight);
        if (dense) TimelineStatus.Text = "Dense section: zoom in to see every moment. Playback and frame seeking still use the complete project.";
    }
    /// <summary>
    /// Draws read-only ghosts in the first SourceAudio lane for up to 128 clips on video tracks
    /// whose video source has audio and whose audio is enabled. Clicking one selects the picture
    /// clip it belongs to.
    /// </summary>
    private void BuildLinkedAudio(long first, long last)
    {
        AudioGhostLayer.Children.Clear();
        if (Snapshot is null) return;
        var audioRow = Array.FindIndex(_tracks, track => track.Kind == TrackKind.SourceAudio);
        if (audioRow < 0) return;
        var audioTrack = _tracks[audioRow];
        foreach (var clip in Snapshot.Clips.Where(clip => clip.Audio?.Enabled == true
            && clip.TimelineStartFrame < last && clip.TimelineEndFrame > first
            && _sources.GetValueOrDefault(clip.SourceId) is { Kind: SourceKind.Video, HasAudio: true }
            && _tracks.Any(track => track.Id == clip.TrackId && track.Kind == TrackKind.Video)).Take(128))
        {
            var width = Math.Max(1, clip.TimelineDurationFrames * _pixelsPerFrame);
            var surfaceLayout = new Grid { Margin = new(7, 4, 7, 4), RowSpacing = 2 };
            surfaceLayout.RowDefinitions.Add(new() { Height = GridLength.Auto }); surfaceLayout.RowDefinitions.Add(new() { Height = new(1, GridUnitType.Star) });
            // The filter above has already matched this source in _sources, so the indexer lookup
            // has an entry.
            var title = string.IsNullOrWhiteSpace(clip.Label) ? _sources[clip.SourceId].DisplayName : clip.Label;
            surfaceLayout.Children.Add(new TextBlock { Text = $"Linked audio · {title}", FontSize = 10, Foreground = ThemeBrush("EditorClipTextBrush"), TextTrimming = TextTrimming.CharacterEllipsis });
            if (_waveforms.TryGetValue(clip.SourceId, out var peaks) && peaks.Length > 0 && width > 18)
            {
                // About one waveform line per 3 px, between 2 and 128 lines. A ghost 18 px wide or
                // narrower gets no waveform.
                var rendered = Math.Clamp((int)Math.Min(128, width / 3), 2, 128);
                var geometry = new GeometryGroup();
                var sourceLength = Math.Max(1, _sources[clip.SourceId].DurationFrames);
                for (var sample = 0; sample < rendered; sample++)
                {
                    // Samples are spread evenly over the clip's source range. Each one is mapped
                    // to the peak array by its fraction of the source length. Example: frame 250
                    // of a 1000-frame source with 500 peaks reads peak 125.
                    var sourceFrame = clip.SourceInFrame + (double)(clip.SourceOutFrameExclusive - clip.SourceInFrame) * sample / (rendered - 1);
                    var peak = peaks[Math.Clamp((int)(sourceFrame / sourceLength * peaks.Length), 0, peaks.Length - 1)];
                    var x = (width - 16) * sample / (rendered - 1); var height = Math.Max(.5, peak * 7);
                    geometry.Children.Add(new LineGeometry { StartPoint = new(x, 8 - height), EndPoint = new(x, 8 + height) });
                }
                var drawing = new Microsoft.UI.Xaml.Shapes.Path { Data = geometry, Stroke = ThemeBrush("EditorClipTextBrush"), StrokeThickness = 1, Opacity = .75, Height = 16, IsHitTestVisible = false };
                Grid.SetRow(drawing, 1); surfaceLayout.Children.Add(drawing);
            }
            // The ghost is dimmed when the audio lane or the picture's own track is muted or
            // hidden.
            var muted = audioTrack.Muted || !audioTrack.Visible || _tracks.Any(track => track.Id == clip.TrackId && (track.Muted || !track.Visible));
            var button = new Button
            {
                Content = surfaceLayout, Width = width, Height = 44, MinWidth = 0, MinHeight = 0, Padding = new(0),
                Background = ThemeBrush("EditorAudioClipBrush"), BorderBrush = ThemeBrush("EditorClipBorderBrush"), BorderThickness = new(1),
                CornerRadius = new(5), HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch,
                Opacity = muted ? .4 : .8
            };
            AutomationProperties.SetName(button, $"Linked source audio for {title}. Follows the picture clip's edits." + (muted ? " Muted." : ""));
            ToolTipService.SetToolTip(button, "Linked to the picture above. Select to edit its source audio or picture; moving or trimming the picture keeps this audio aligned.");
            button.Click += (_, _) => { SelectClip(clip.Id); ClipSelected?.Invoke(clip.Id); };
            // Centered vertically in the lane: (68 - 44) / 2 = 12 px below the lane top.
            Canvas.SetLeft(button, clip.TimelineStartFrame * _pixelsPerFrame); Canvas.SetTop(button, RulerHeight + audioRow * LaneHeight + ((LaneHeight - 44) / 2));
            AudioGhostLayer.Children.Add(button);
        }
    }
    /// <summary>
    /// Builds the visual for one clip: title, duration or waveform, an optional thumbnail, a
    /// transparent button for select and move, and two trim thumbs. The handlers are wired to this
    /// visual so that gestures carry it.
    /// </summary>
    private ClipVisual CreateClipVisual(EditorClip clip, EditorTrack track, int row)
    {
        var content = new Grid { RowSpacing = 3, Margin = new(8, 5, 8, 3) };
        content.RowDefinitions.Add(new() { Height = GridLength.Auto }); content.RowDefinitions.Add(new() { Height = new(1, GridUnitType.Star) });
        var title = new TextBlock { Text = string.IsNullOrWhiteSpace(clip.Label) ? _sources.GetValueOrDefault(clip.SourceId)?.DisplayName ?? "Moment" : clip.Label, FontSize = 12, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, Foreground = ThemeBrush("EditorClipTextBrush") };
        content.Children.Add(title);
        var duration = new TextBlock { Text = FormatDuration(clip.TimelineDurationFrames), FontSize = 10, Foreground = ThemeBrush("EditorClipTextBrush"), Opacity = .8, TextTrimming = TextTrimming.CharacterEllipsis };
        Grid.SetRow(duration, 1); content.Children.Add(duration);
        // Audio-kind tracks show a waveform when peaks are cached. It then replaces the duration
        // text in the second row.
        if ((track.Kind is TrackKind.Music or TrackKind.SourceAudio) && _waveforms.TryGetValue(clip.SourceId, out var peaks) && peaks.Length > 0)
        {
            var visibleWidth = Math.Max(1, clip.TimelineDurationFrames * _pixelsPerFrame - 18);
            var rendered = Math.Clamp((int)Math.Min(128, visibleWidth / 3), 2, 128);
            var sourceLength = _sources.GetValueOrDefault(clip.SourceId)?.DurationFrames ?? clip.SourceOutFrameExclusive;
            var geometry = new GeometryGroup();
            for (var sample = 0; sample < rendered; sample++)
            {
                var sourceFrame = clip.SourceInFrame + (double)(clip.SourceOutFrameExclusive - clip.SourceInFrame) * sample / (rendered - 1);
                var peak = peaks[Math.Clamp((int)(sourceFrame / Math.Max(1, sourceLength) * peaks.Length), 0, peaks.Length - 1)];
                var x = visibleWidth * sample / (rendered - 1); var height = Math.Max(.5, peak * 8);
                geometry.Children.Add(new LineGeometry { StartPoint = new(x, 9 - height), EndPoint = new(x, 9 + height) });
            }
            var wave = new Microsoft.UI.Xaml.Shapes.Path { Data = geometry, Stroke = ThemeBrush("EditorClipTextBrush"), StrokeThickness = 1, Opacity = .65, Height = 18, IsHitTestVisible = false };
            Grid.SetRow(wave, 1); content.Children.Add(wave); duration.Visibility = Visibility.Collapsed;
        }
        // A thumbnail is added only when the clip is wider than 100 px. It gets a 36 px column,
        // and the text moves to the second column.
        if (_thumbnails.TryGetValue(clip.SourceId, out var thumbnail) && clip.TimelineDurationFrames * _pixelsPerFrame > 100)
        {
            content.ColumnDefinitions.Add(new() { Width = new(RulerHeight) }); content.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            var topImage = new Image { Source = thumbnail, Width = 30, Height = RulerHeight, Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill, Margin = new(0, 0, 6, 0) };
            Grid.SetRowSpan(topImage, 2); Grid.SetColumn(title, 1); Grid.SetColumn(duration, 1);
            content.Children.Add(topImage);
        }
        var body = new Grid();
        var inner = new Button
        {
            Content = content,
            Padding = new(0),
            BorderThickness = new(0),
            Background = new SolidColorBrush(Colors.Transparent),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            CornerRadius = new(5),
            MinWidth = 0,
            MinHeight = 0,
            UseSystemFocusVisuals = true
        };
        body.Children.Add(inner);
        // Trim thumbs on locked tracks are disabled. BeginTrim would refuse a gesture on them
        // anyway.
        var trimming = !track.Locked;
        var head = new Thumb { Style = (Style)Resources["EditorTrimThumbStyle"], HorizontalAlignment = HorizontalAlignment.Left, IsTabStop = false, IsEnabled = trimming };
        var tail = new Thumb { Style = (Style)Resources["EditorTrimThumbStyle"], HorizontalAlignment = HorizontalAlignment.Right, IsTabStop = false, IsEnabled = trimming };
        body.Children.Add(head); body.Children.Add(tail);
        // Non-video tracks use the audio brush. Video on row 0 uses the main video brush, and
        // video on other rows uses the overlay brush.
        var background = track.Kind != TrackKind.Video ? "EditorAudioClipBrush" : row == 0 ? "EditorVideoClipBrush" : "EditorOverlayClipBrush";
        var surface = new Border { Child = body, Height = ClipHeight, CornerRadius = new(6), Background = ThemeBrush(background), Opacity = track.Muted || !track.Visible ? .55 : 1 };
        var visual = new ClipVisual(clip, surface, inner, head, tail, body);
        AutomationProperties.SetName(inner, $"{title.Text}, {track.Name}, project frame {clip.TimelineStartFrame}, length {clip.TimelineDurationFrames} frames{(track.Locked ? ", locked" : "")}");
        AutomationProperties.SetHelpText(inner, "Select this occurrence. Drag the center to move; drag edges to trim. The source file is never changed.");
        ToolTipService.SetToolTip(inner, $"{title.Text}\nProject: {Format(clip.TimelineStartFrame)}–{Format(clip.TimelineEndFrame)}\nSource frames: {clip.SourceInFrame}–{clip.SourceOutFrameExclusive} (end exclusive)");
        inner.Click += (_, _) => { SelectClip(clip.Id); ClipSelected?.Invoke(clip.Id); };
        // Registered with handledEventsToo, because Button handles pointer press and release
        // itself and these handlers would otherwise not run.
        inner.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler((_, args) => ClipPressed(visual, args)), true);
        inner.AddHandler(UIElement.PointerMovedEvent, new PointerEventHandler((_, args) => ClipMoved(visual, args)), true);
        inner.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler((_, args) => ClipReleased(visual, args)), true);
        // Losing capture cancels only an active moving drag. CommitGesture clears _gesture before
        // the release runs, so a normal release is not cancelled.
        inner.PointerCanceled += (_, _) => CancelGesture(); inner.PointerCaptureLost += (_, _) => { if (_gesture is { Kind: GestureKind.Move, Moving: true }) CancelGesture(); };
        head.DragStarted += (_, _) => BeginTrim(visual, GestureKind.Head);
        tail.DragStarted += (_, _) => BeginTrim(visual, GestureKind.Tail);
        head.DragDelta += (_, args) => TrimDelta(args.HorizontalChange);
        tail.DragDelta += (_, args) => TrimDelta(args.HorizontalChange);
        // A canceled thumb drag restores the clip; otherwise the trim preview is committed.
        head.DragCompleted += (_, args) => { if (args.Canceled) CancelGesture(); else CommitGesture(); };
        tail.DragCompleted += (_, args) => { if (args.Canceled) CancelGesture(); else CommitGesture(); };
        UpdateSelection(visual);
        return visual;
    }
    /// <summary>
    /// Width is at least 1 px. Trim thumbs are hidden under 28 px so a narrow clip can still be
    /// grabbed by its center.
    /// </summary>
    private void PositionVisual(ClipVisual visual, long start, long duration, int row)
    {
        visual.Surface.Width = Math.Max(1, duration * _pixelsPerFrame);
        Canvas.SetLeft(visual.Surface, start * _pixelsPerFrame); Canvas.SetTop(visual.Surface, RulerHeight + row * LaneHeight + 6);
        var handleVisibility = visual.Surface.Width < 28 ? Visibility.Collapsed : Visibility.Visible; visual.Head.Visibility = visual.Tail.Visibility = handleVisibility;
    }
    private void UpdateSelection(ClipVisual visual)
    {
        visual.Surface.BorderBrush = ThemeBrush(visual.Clip.Id == _selected ? "EditorPlayheadBrush" : "EditorClipBorderBrush");
        visual.Surface.BorderThickness = new(visual.Clip.Id == _selected ? 2 : 1);
    }
    /// <summary>
    /// Redraws lane rules, time ticks and cue markers only across the given pixel window.
    /// </summary>
    private void BuildRuler(double left, double right)
    {
        RulerLayer.Children.Clear(); GridLayer.Children.Clear(); CueLayer.Children.Clear();
        var height = TimelineContent.Height;
        for (var index = 0; index <= _tracks.Length; index++)
        {
            var rule = new Microsoft.UI.Xaml.Shapes.Rectangle { Width = right - left, Height = 1, Fill = ThemeBrush("EditorGridBrush") };
            Canvas.SetLeft(rule, left); Canvas.SetTop(rule, RulerHeight + index * LaneHeight); GridLayer.Children.Add(rule);
        }
        var pixelsPerSecond = _pixelsPerFrame * FramesPerSecond;
        // Aims for about 90 px between labels and takes the first step, in seconds, at least that
        // long. Example: at 30 px/s the target is 3 s, so the step is 5 s, or 150 frames at 30
        // fps.
        var desiredSeconds = 90 / Math.Max(.0001, pixelsPerSecond);
        var steps = new[] { 1d / FramesPerSecond, .1, .5, 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 1800, 3600, 21600 };
        var step = steps.FirstOrDefault(step => step >= desiredSeconds);
        // When every preset step is too short, FirstOrDefault returns 0 and the step is rounded up
        // to whole hours.
        if (step <= 0) step = Math.Ceiling(desiredSeconds / 3600) * 3600;
        var stepFrames = Math.Max(1, (long)Math.Round(step * FramesPerSecond));
        // Starts at the last tick at or before the window's left edge and draws at most 128 ticks.
        for (long frame = Math.Max(0, (long)Math.Floor(left / _pixelsPerFrame / stepFrames) * stepFrames), count = 0; frame * _pixelsPerFrame <= right && count < 128; frame += stepFrames, count++)
        {
            var x = frame * _pixelsPerFrame;
            var major = new Microsoft.UI.Xaml.Shapes.Rectangle { Width = 1, Height = height - 24, Fill = ThemeBrush("EditorGridBrush") };
            Canvas.SetLeft(major, x); Canvas.SetTop(major, 24); GridLayer.Children.Add(major);
            // Labels show time when zoomed out to 4 px/frame or less, and frame numbers when
            // zoomed in further.
            var label = new TextBlock { Text = _pixelsPerFrame <= 4 ? Format(frame) : $"{frame}f", FontSize = 10, Foreground = ThemeBrush("EditorClipTextBrush"), Opacity = .75 };
            Canvas.SetLeft(label, x + 5); Canvas.SetTop(label, 8); RulerLayer.Children.Add(label);
        }
        if (Snapshot is null) return;
        // At most 128 cues in the window are drawn. Each is shifted 8 px left, half its minimum
        // width, and clicking it seeks to the cue.
        foreach (var cue in Snapshot.Cues.Where(c => c.Frame * _pixelsPerFrame >= left && c.Frame * _pixelsPerFrame <= right).Take(128))
        {
            var button = new Button { Content = cue.Locked ? "◆" : "◇", Padding = new(2, 0, 2, 0), MinWidth = 16, MinHeight = 18, FontSize = 12, Foreground = ThemeBrush("EditorPlayheadBrush"), Background = new SolidColorBrush(Colors.Transparent), BorderThickness = new(0) };
            AutomationProperties.SetName(button, $"{(cue.Locked ? "Locked " : "")}cue {cue.Label}, project frame {cue.Frame}");
            ToolTipService.SetToolTip(button, $"{cue.Label} · {Format(cue.Frame)} · {cue.Origin}"); button.Click += (_, _) => RequestSeek(cue.Frame);
            Canvas.SetLeft(button, cue.Frame * _pixelsPerFrame - 8); Canvas.SetTop(button, 22); CueLayer.Children.Add(button);
        }
    }
    private void UpdateLoopVisual()
    {
        // The shade is shown only for a non-empty range, but an empty range is still positioned.
        LoopShade.Visibility = _loopIn >= 0 && _loopOut > _loopIn ? Visibility.Visible : Visibility.Collapsed;
        if (_loopIn < 0) return;
        Canvas.SetLeft(LoopShade, _loopIn * _pixelsPerFrame); LoopShade.Width = Math.Max(0, (_loopOut - _loopIn) * _pixelsPerFrame);
    }
    /// <summary>
    /// SetPlayhead clamps first, so SeekRequested receives the clamped frame.
    /// </summary>
    private void RequestSeek(long frame) { SetPlayhead(frame); SeekRequested?.Invoke(_playhead); }
    private void UpdateCommands()
    {
        if (!_ready) return;
        var clip = Snapshot?.Clips.FirstOrDefault(c => c.Id == _selected);
        var locked = clip is not null && _tracks.Any(t => t.Id == clip.TrackId && t.Locked);
        // Split is enabled only for an unlocked selected clip with the playhead strictly between
        // its start and end; at either edge it stays disabled.
        SplitButton.IsEnabled = clip is not null && !locked && _playhead > clip.TimelineStartFrame && _playhead < clip.TimelineEndFrame;
        RemoveButton.IsEnabled = clip is not null && !locked;
    }
    /// <summary>
    /// Passes the playhead frame and two newly generated ids with the split request.
    /// </summary>
    private void SplitClicked(object sender, RoutedEventArgs e) { if (SplitButton.IsEnabled && _selected is { } id) EditRequested?.Invoke(new SplitClip(id, _playhead, Guid.NewGuid(), Guid.NewGuid())); }
    private void RemoveClicked(object sender, RoutedEventArgs e) { if (RemoveButton.IsEnabled && _selected is { } id) EditRequested?.Invoke(new RemoveClip(id, "Removed by user")); }
    private void FrameBackClicked(object sender, RoutedEventArgs e) => RequestSeek(_playhead - 1);
    private void FrameForwardClicked(object sender, RoutedEventArgs e) => RequestSeek(_playhead + 1);
    /// <summary>
    /// Animates the view so the playhead sits 40% of the way into the viewport.
    /// </summary>
    private void ShowPlayheadClicked(object sender, RoutedEventArgs e) => TimelineScroll.ChangeView(Math.Max(0, _playhead * _pixelsPerFrame - TimelineScroll.ViewportWidth * .4), null, null, false);
    private void ClearLoopClicked(object sender, RoutedEventArgs e) { _loopIn = _loopOut = -1; UpdateLoopVisual(); LoopRangeChanged?.Invoke(-1, -1); }
    private void FitClicked(object sender, RoutedEventArgs e) => FitProject();
    private void ZoomInClicked(object sender, RoutedEventArgs e) => ZoomSlider.Value = Math.Min(100, ZoomSlider.Value + 10);
    private void ZoomOutClicked(object sender, RoutedEventArgs e) => ZoomSlider.Value = Math.Max(0, ZoomSlider.Value - 10);
    private void ZoomChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Keeps the frame at the viewport center fixed while zooming. Example: offset 1000,
        // viewport 800 and 2 px/frame give anchor frame 700; at 4 px/frame the new offset is 2800
        // - 400 = 2400.
        if (!_ready || _settingZoom) return; var anchor = (TimelineScroll.HorizontalOffset + TimelineScroll.ViewportWidth * .5) / _pixelsPerFrame; _fitting = false; _preserveScale = false; UpdateExtent(); TimelineScroll.ChangeView(Math.Max(0, anchor * _pixelsPerFrame - TimelineScroll.ViewportWidth * .5), null, null, true); RebuildVisible(true);
    }
    private void PositionLostFocus(object sender, RoutedEventArgs e) => CommitPosition();
    private void PositionKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter) { CommitPosition(); TimelineContent.Focus(FocusState.Programmatic); e.Handled = true; }
        else if (e.Key == VirtualKey.Escape) { PositionBox.Text = Format(_playhead); TimelineContent.Focus(FocusState.Programmatic); e.Handled = true; }
    }
    /// <summary>
    /// Accepts "375f" as an exact frame, a plain decimal as seconds, or a TimeSpan such as
    /// 00:00:12.500, tried in that order with invariant culture. Because the finally block always
    /// rewrites the box from the playhead, invalid text is reverted.
    /// </summary>
    private void CommitPosition()
    {
        if (_settingPosition) return; _settingPosition = true;
        try
        {
            var text = PositionBox.Text.Trim();
            if (text.EndsWith('f') && long.TryParse(text[..^1], System.Globalization.CultureInfo.InvariantCulture, out var frame)) RequestSeek(frame);
            else if (decimal.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, out var seconds)) RequestSeek(Rate.SecondsToFrames(seconds));
            else if (TimeSpan.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, out var time)) RequestSeek(Rate.SecondsToFrames((decimal)time.TotalSeconds));
            else TimelineStatus.Text = "Enter a time such as 00:00:12.500, seconds, or 375f for an exact frame.";
        }
        catch (OverflowException) { TimelineStatus.Text = "That position is outside this project's range."; }
        finally { _settingPosition = false; PositionBox.Text = Format(_playhead); }
    }
    /// <summary>
    /// Subscribes to high-contrast changes only once. A COM failure is recorded, and the control
    /// keeps working without that notification.
    /// </summary>
    private void TimelineLoaded(object sender, RoutedEventArgs e)
    {
        if (!_highContrastSubscribed)
        {
            try
            {
                _accessibility.HighContrastChanged += HighContrastChanged;
                _highContrastSubscribed = true;
            }
            catch (COMException ex)
            {
                Services.InternalDiagnostics.Record("editor.theme-notification", ex);
            }
        }
        UpdateExtent(); QueueVisibleUpdate();
    }
    /// <summary>
    /// Unsubscribes, cancels any gesture and clears seek state, so nothing stays captured after the
    /// control leaves the tree.
    /// </summary>
    private void TimelineUnloaded(object sender, RoutedEventArgs e)
    {
        if (_highContrastSubscribed)
        {
            try
            {
                _accessibility.HighContrastChanged -= HighContrastChanged;
                _highContrastSubscribed = false;
            }
            catch (COMException ex)
            {
                Services.InternalDiagnostics.Record("editor.theme-notification-remove", ex);
            }
        }
        CancelGesture(); _seeking = _loopDragging = false;
    }

    /// <summary>
    /// Posts the rebuild to this control's dispatcher queue so that headers and clips are rebuilt
    /// on the UI thread.
    /// </summary>
    private void HighContrastChanged(AccessibilitySettings sender, object args) => _ = DispatcherQueue.TryEnqueue(() => { BuildHeaders(); RebuildVisible(true); });
    private void TimelineResized(object sender, SizeChangedEventArgs e)
    {
        if (!_ready) return;
        // Under 650 px wide the layout narrows the header column and zoom slider and hides the
        // frame rate. Under 250 px tall the footer is hidden.
        var width = e.NewSize.Width < 650 ? 120 : 172;
        if (TrackHeaderColumn.Width.Value != width) { TrackHeaderColumn.Width = new(width); BuildHeaders(); }
        ZoomSlider.Width = e.NewSize.Width < 650 ? 65 : 110; FrameRateText.Visibility = e.NewSize.Width < 650 ? Visibility.Collapsed : Visibility.Visible;
        TimelineFooter.Visibility = e.NewSize.Height < 250 ? Visibility.Collapsed : Visibility.Visible;
    }
    private void ViewportResized(object sender, SizeChangedEventArgs e) { if (_ready) { UpdateExtent(); SyncHeaderScroll(); QueueVisibleUpdate(); } }
    private void TimelineViewChanged(object? sender, ScrollViewerViewChangedEventArgs e) { SyncHeaderScroll(); QueueVisibleUpdate(); }
    /// <summary>
    /// Headers live outside the scroll viewer, so they are shifted by the vertical offset and
    /// clipped to their column.
    /// </summary>
    private void SyncHeaderScroll()
    {
        TrackHeaders.RenderTransform = new TranslateTransform { Y = -TimelineScroll.VerticalOffset };
        HeaderViewport.Clip = new RectangleGeometry { Rect = new(0, 0, Math.Max(0, TrackHeaderColumn.Width.Value - 1), Math.Max(0, HeaderViewport.ActualHeight)) };
    }
    /// <summary>
    /// Merges repeated requests into one low-priority, unforced rebuild, which returns early if the
    /// view is still inside the rendered window.
    /// </summary>
    private void QueueVisibleUpdate()
    {
        if (_queued || !_ready) return; _queued = true;
        _ = DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () => { _queued = false; RebuildVisible(); });
    }
}

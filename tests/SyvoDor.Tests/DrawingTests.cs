/*
 * Checks the drawing model's geometry, paths, limits, previews and edit history on fixed numbers,
 * building each mark through the Mark helper with a fresh Guid and the default style unless one is
 * given. The geometry, path and limit tests call static helpers on DrawingGeometry, DrawingPaths,
 * PhotoDrawing and PhotoDrawingPresets and compare exact points or bounds. The history test drives
 * one DrawingHistory through puts, undo, redo, grouping and removal in sequence, so each of its
 * assertions rests on the steps before it.
 */
using SyvoDor.Models;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>Drawing geometry, arrow paths, undo history, previews and the drawing limits.</summary>
public sealed class DrawingTests
{
    /// <summary>
    /// The default style, whose weight of 5 sets the arrow-head sizes checked below.
    /// </summary>
    private static readonly DrawingStyle Style = new();

    /// <summary>
    /// Each call gets a new Guid; reusing one mark value, as the history test does, repeats its id.
    /// </summary>
    private static DrawingMark Mark(DrawingTool tool, DrawingStyle? style = null, params DrawingPoint[] points) =>
        new(Guid.NewGuid(), tool, points, style ?? Style);

    [Fact]
    public void Geometry_constrains_resizes_and_hits_within_the_image()
    {
        // Lines and arrows snap to 45 degrees and stop at the image edge; shapes become squares.
        foreach (var tool in new[] { DrawingTool.Arrow, DrawingTool.Line })
        {
            // From (50, 50) toward (200, 60) the nearest 45-degree direction is horizontal, and
            // the end is cut at the right edge, x 100, keeping y 50.
            var end = DrawingGeometry.Constrain(new(50, 50), new(200, 60), tool, 100, 100);
            Assert.Equal(100, end.X, 6);
            Assert.Equal(50, end.Y, 6);
        }
        // The drag of (10, 20) becomes a square on its longer side, ending at (70, 70).
        Assert.Equal(new DrawingPoint(70, 70), DrawingGeometry.Constrain(new(50, 50), new(60, 70), DrawingTool.Rectangle, 100, 100));
        // x 500 is held at the width 100 and a NaN y becomes 0.
        Assert.Equal(new DrawingPoint(100, 0), DrawingGeometry.Clamp(new(500, double.NaN), 100, 80));
        // A dragged corner never passes the opposite corner; with constrain the shape keeps its ratio.
        Assert.Equal(new DrawingBounds(29, 10, 1, 20), DrawingGeometry.ResizeShape(new(10, 10, 20, 20), 7, new(90, 15), false, 100, 100));
        // With constrain on, the 2:1 ratio holds: the drag to (50, 22) gives 40 by 20, anchored at
        // (10, 10).
        Assert.Equal(new DrawingBounds(10, 10, 40, 20), DrawingGeometry.ResizeShape(new(10, 10, 20, 10), 4, new(50, 22), true, 100, 100));
        // An unfilled rectangle is hit on its outline, not in its middle.
        var box = Mark(DrawingTool.Rectangle, null, new(10, 10), new(90, 90));
        // (10, 50) lies on the left edge within tolerance 2; the middle stays empty until Fill is
        // set.
        Assert.True(DrawingGeometry.Hit(box, new(10, 50), 2));
        Assert.False(DrawingGeometry.Hit(box, new(50, 50), 2));
        Assert.True(DrawingGeometry.Hit(box with { Style = Style with { Fill = true } }, new(50, 50), 2));
    }

    [Fact]
    public void Arrow_paths_build_heads_trim_the_shaft_and_follow_a_moved_end()
    {
        var arrow = Mark(DrawingTool.Arrow, null, new(0, 0), new(100, 0));
        // Weight 5 gives a 20-long head: wings 9 either side at x 80, the shaft stops 12 short.
        var head = DrawingPaths.ArrowHead(arrow)!.Value;
        Assert.Equal(new DrawingPoint(100, 0), head.Tip);
        Assert.Equal(80, head.Left.X, 6);
        Assert.Equal(9, Math.Abs(head.Left.Y), 6);
        // A single-headed arrow has no head at its start.
        Assert.Null(DrawingPaths.ArrowHead(arrow, start: true));
        Assert.Equal(88, DrawingPaths.ArrowShaft(arrow)[^1].X, 6);
        // A zero-length arrow has no direction, so it gets no head.
        Assert.Null(DrawingPaths.ArrowHead(Mark(DrawingTool.Arrow, null, new(5, 5), new(5, 5))));
        // A curved arrow bows away from its chord and keeps its exact ends.
        var curved = DrawingPaths.Centerline(arrow with { Style = Style with { ArrowMode = DrawingArrowMode.Curved, Curvature = .5 } });
        // The curved centreline has 26 points including both ends, and on this 100-long arrow its
        // middle sits about 25 off the chord.
        Assert.Equal(26, curved.Length);
        Assert.Equal(new DrawingPoint(100, 0), curved[^1]);
        Assert.Equal(25, curved[curved.Length / 2].Y, 0);
        // Moving one end turns the path about the other: here a quarter turn about (50,50).
        var freehand = Mark(DrawingTool.Pen, null, new(50, 50), new(55, 55), new(60, 50));
        // The end moves from (60, 50) to (50, 60), a quarter turn about the fixed start, so the
        // middle point (55, 55) turns to (45, 55).
        var moved = DrawingPaths.MoveEndpoint(freehand, new(50, 60), false, 100, 100);
        Assert.Equal(new DrawingPoint(50, 50), moved.Points[0]);
        Assert.Equal(new DrawingPoint(50, 60), moved.Points[^1]);
        Assert.Equal(45, moved.Points[1].X, 6);
        Assert.Equal(55, moved.Points[1].Y, 6);
    }

    [Fact]
    public void History_undoes_redoes_groups_and_caps_its_steps()
    {
        // The history is tied to a 100 by 100 image; Commit below refuses a drawing of another
        // size.
        var history = new DrawingHistory(100, 100);
        var first = Mark(DrawingTool.Line, null, new(1, 1), new(9, 9));
        history.Put(first);
        // Putting the same mark again changes nothing, so one Undo returns to empty and no step is
        // left to undo.
        history.Put(first);
        history.Undo();
        Assert.Empty(history.Current.Marks);
        Assert.False(history.CanUndo);
        history.Redo();
        Assert.Same(first, Assert.Single(history.Current.Marks));
        // A group of edits undoes as one step, and a new edit clears redo.
        history.BeginGroup();
        // The five moves inside the group collapse into one step, so one Undo brings back the
        // original mark.
        for (var x = 10; x < 15; x++) history.Put(first.Move(x, 0, 100, 100));
        history.EndGroup();
        history.Undo();
        Assert.Same(first, history.Current.Marks[0]);
        // Removing a mark is a new edit and drops the redo the Undo just made.
        history.Remove(first.Id);
        Assert.False(history.CanRedo);
        Assert.Throws<ArgumentException>(() => history.Commit(new PhotoDrawing(50, 100, [])));
        // 120 puts pass the cap, so only the newest 100 steps can be undone.
        for (var step = 0; step < 120; step++) history.Put(Mark(DrawingTool.Line, null, new(1, 1), new(2, 2)));
        var undone = 0;
        for (; history.CanUndo; undone++) history.Undo();
        Assert.Equal(100, undone);
    }

    [Fact]
    public void Drawing_limits_reject_unset_tools_duplicates_and_points_off_the_image()
    {
        var line = Mark(DrawingTool.Line, null, new(1, 1), new(9, 9));
        new PhotoDrawing(10, 10, [line]).Validate();
        Assert.Throws<ArgumentException>(() => new PhotoDrawing(10, 10, [line with { Tool = DrawingTool.None }]).Validate());
        Assert.Throws<ArgumentException>(() => new PhotoDrawing(10, 10, [line, line]).Validate());
        // On a 5 by 5 image the point (9, 9) lies off the image.
        Assert.Throws<ArgumentException>(() => new PhotoDrawing(5, 5, [line]).Validate());
        Assert.Throws<ArgumentException>(() => new PhotoDrawing(10, 10, [line with { Style = Style with { Weight = 0 } }]).Validate());
        // A 10 000 by 10 000 drawing is over the size limit even with no marks.
        Assert.Throws<ArgumentException>(() => new PhotoDrawing(10_000, 10_000, []).Validate());
        // Moving keeps the whole mark on the image.
        Assert.Equal(new DrawingBounds(0, 1, 8, 8), line.Move(-50, 0, 10, 10).Bounds);
    }

    [Fact]
    public void Presets_draw_a_fixed_preview_for_each_tool()
    {
        // An unset tool falls back to an arrow preview, and previews of different tools share one
        // id.
        var arrow = PhotoDrawingPresets.CreatePreview(DrawingTool.None, Style);
        Assert.Equal(DrawingTool.Arrow, arrow.Tool);
        Assert.Equal(arrow.Id, PhotoDrawingPresets.CreatePreview(DrawingTool.Pen, Style).Id);
        Assert.Equal("Aa", PhotoDrawingPresets.CreatePreview(DrawingTool.Text, Style).Text);
        // A freehand arrow preview has 7 points, the pen preview 5.
        Assert.Equal(7, PhotoDrawingPresets.CreatePreview(DrawingTool.Arrow, Style with { ArrowMode = DrawingArrowMode.Freehand }).Points.Length);
        Assert.Equal(5, PhotoDrawingPresets.CreatePreview(DrawingTool.Pen, Style).Points.Length);
        Assert.Throws<ArgumentOutOfRangeException>(() => PhotoDrawingPresets.CreatePreview(DrawingTool.Pen, Style, width: 10));
        // An undefined tool value throws instead of falling back as None does.
        Assert.Throws<ArgumentOutOfRangeException>(() => PhotoDrawingPresets.CreatePreview((DrawingTool)99, Style));
    }
}

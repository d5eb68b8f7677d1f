using SyvoDor.Models;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>
/// The drawing rules DrawingTests leaves out: what the history keeps or refuses, hit testing per
/// tool, arrow-head geometry, smoothing, brush tips and the paint palette.
/// </summary>
public sealed class DrawingRuleTests
{
    private static readonly DrawingStyle Style = new();

    private static DrawingMark Mark(DrawingTool tool, DrawingStyle? style = null, params DrawingPoint[] points) =>
        new(Guid.NewGuid(), tool, points, style ?? Style);

    [Fact]
    public void History_keeps_redo_for_a_no_change_commit_and_a_group_that_returns_to_its_start()
    {
        var history = new DrawingHistory(100, 100);
        var line = Mark(DrawingTool.Line, null, new(10, 10), new(20, 20));
        history.Put(line);
        history.Undo();
        // Committing what is already there changes nothing: redo survives.
        history.Commit(history.Current);
        Assert.True(history.CanRedo);
        history.Redo();
        // A slider drag that ends where it began leaves no undo step of its own.
        history.BeginGroup();
        history.Put(line with { Style = Style with { Weight = 9 } });
        history.Put(line);
        history.EndGroup();
        history.Undo();
        Assert.Empty(history.Current.Marks);
        history.Redo();
        // Undo closes an open group first, so the whole group goes in one step.
        history.BeginGroup();
        history.Put(line.Move(5, 0, 100, 100));
        history.Put(line.Move(10, 0, 100, 100));
        history.Undo();
        Assert.Same(line, Assert.Single(history.Current.Marks));
    }

    [Fact]
    public void History_refuses_a_257th_mark_and_keeps_the_drawing()
    {
        var history = new DrawingHistory(100, 100);
        for (var index = 0; index < 256; index++) history.Put(Mark(DrawingTool.Line, null, new(1, 1), new(2, 2)));
        Assert.Throws<ArgumentException>(() => history.Put(Mark(DrawingTool.Line, null, new(1, 1), new(2, 2))));
        Assert.Equal(256, history.Current.Marks.Length);
    }

    [Fact]
    public void Ellipses_are_hit_on_the_outline_unless_visibly_filled()
    {
        var ellipse = Mark(DrawingTool.Ellipse, null, new(10, 10), new(90, 90));
        Assert.True(DrawingGeometry.Hit(ellipse, new(90, 50), 2));
        Assert.False(DrawingGeometry.Hit(ellipse, new(50, 50), 2));
        Assert.True(DrawingGeometry.Hit(ellipse with { Style = Style with { Fill = true } }, new(50, 50), 2));
        // A fill at zero opacity can't be seen, so it isn't grabbed either.
        Assert.False(DrawingGeometry.Hit(ellipse with { Style = Style with { Fill = true, FillOpacity = 0 } }, new(50, 50), 2));
    }

    [Fact]
    public void Highlighters_take_twice_their_weight_as_slack_and_text_is_hit_anywhere_in_its_box()
    {
        var pen = Mark(DrawingTool.Pen, null, new(10, 50), new(90, 50));
        // 8 off the line: outside the pen's half weight (2.5), inside the highlighter's 2 × 5.
        Assert.False(DrawingGeometry.Hit(pen, new(50, 58), 0));
        Assert.True(DrawingGeometry.Hit(pen with { Tool = DrawingTool.Highlighter }, new(50, 58), 0));
        var label = Mark(DrawingTool.Text, null, new(10, 10), new(60, 30)) with { Text = "Note" };
        Assert.True(DrawingGeometry.Hit(label, new(35, 20), 0));
        // Nonsense input never hits.
        Assert.False(DrawingGeometry.Hit(pen, new(double.NaN, 50), 2));
        Assert.False(DrawingGeometry.Hit(pen, new(50, 50), -1));
    }

    [Fact]
    public void An_arrow_is_hit_inside_its_head_beyond_the_shaft_tolerance()
    {
        var arrow = Mark(DrawingTool.Arrow, null, new(0, 0), new(100, 0));
        // The head spans 9 either side at its base (x 80) and narrows to the tip; the shaft
        // alone answers only within 2.5.
        Assert.True(DrawingGeometry.Hit(arrow, new(85, 5), 0));
        Assert.False(DrawingGeometry.Hit(arrow, new(50, 5), 0));
        // The bounds take the head's wings in.
        Assert.Equal(new DrawingBounds(0, -9, 100, 18), arrow.Bounds);
    }

    [Fact]
    public void Double_heads_share_the_path_and_trim_the_shaft_at_both_ends()
    {
        var arrow = Mark(DrawingTool.Arrow, Style with { DoubleHeaded = true }, new(0, 0), new(100, 0));
        Assert.Equal(20, DrawingPaths.ArrowHead(arrow, start: true)!.Value.Left.X, 6);
        var shaft = DrawingPaths.ArrowShaft(arrow);
        Assert.Equal(12, shaft[0].X, 6);
        Assert.Equal(88, shaft[^1].X, 6);
        // On a short arrow two heads take at most 40 % of it each: 12 of 30.
        var shortArrow = Mark(DrawingTool.Arrow, Style with { DoubleHeaded = true }, new(0, 0), new(30, 0));
        Assert.Equal(18, DrawingPaths.ArrowHead(shortArrow)!.Value.Left.X, 6);
        // Head scale is held to 4: 20 × 4 = 80, then to half the single-headed path, 50.
        var huge = Mark(DrawingTool.Arrow, Style with { HeadScale = 10 }, new(0, 0), new(100, 0));
        Assert.Equal(50, DrawingPaths.ArrowHead(huge)!.Value.Left.X, 6);
    }

    [Fact]
    public void Smoothing_reshapes_freehand_strokes_but_keeps_their_ends()
    {
        DrawingPoint[] zigzag = [new(0, 0), new(10, 20), new(20, 0), new(30, 20), new(40, 0)];
        var raw = Mark(DrawingTool.Pen, null, zigzag);
        Assert.Equal(zigzag, DrawingPaths.Centerline(raw));
        var smooth = DrawingPaths.Centerline(raw with { Style = Style with { Smoothing = 1 } });
        Assert.Equal(16, smooth.Length);
        Assert.Equal(zigzag[0], smooth[0]);
        Assert.Equal(zigzag[^1], smooth[^1]);
        // The peaks are pulled toward the middle line.
        Assert.True(smooth.Max(point => point.Y) < 20);
        // The highlighter follows the same rule; a box keeps its two corners.
        Assert.Equal(16, DrawingPaths.Centerline(raw with { Tool = DrawingTool.Highlighter, Style = Style with { Smoothing = 1 } }).Length);
        var box = Mark(DrawingTool.Rectangle, Style with { Smoothing = 1 }, new(0, 0), new(40, 20));
        Assert.Equal(2, DrawingPaths.Centerline(box).Length);
    }

    [Fact]
    public void Brush_tip_diameter_follows_weight_border_and_both_scales_within_3_to_248()
    {
        var style = Style with { Weight = 4, BorderWidth = 1 };
        Assert.Equal(9, DrawingBrushTip.PixelDiameter(DrawingTool.Pen, style, 1, 1.5));
        Assert.Equal(16, DrawingBrushTip.PixelDiameter(DrawingTool.Highlighter, style with { BorderWidth = 0 }, 1, 1));
        Assert.Equal(3, DrawingBrushTip.PixelDiameter(DrawingTool.Text, style, 4, 4));
        Assert.Equal(248, DrawingBrushTip.PixelDiameter(DrawingTool.Pen, style with { Weight = 128 }, 4, 2));
        Assert.Equal(3, DrawingBrushTip.PixelDiameter(DrawingTool.Pen, style with { Weight = 1, BorderWidth = 0 }, .1, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => DrawingBrushTip.PixelDiameter(DrawingTool.None, style, 1, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => DrawingBrushTip.PixelDiameter(DrawingTool.Pen, style, 0, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => DrawingBrushTip.PixelDiameter(DrawingTool.Pen, style with { Weight = 0 }, 1, 1));
    }

    [Fact]
    public void Brush_tip_is_a_disc_in_the_color_with_a_white_ring_a_dark_rim_and_a_centred_hotspot()
    {
        var tip = DrawingBrushTip.Create(10, 0xFF2979F2);
        Assert.Equal(15, tip.Size);
        Assert.Equal(7, tip.Hotspot);
        Assert.Equal(15 * 15 * 4, tip.Pixels.Length);
        byte[] Pixel(int x, int y) => tip.Pixels.AsSpan((y * tip.Size + x) * 4, 4).ToArray();
        // B, G, R, A: the stroke color at the centre and on the disc's edge (distance 5).
        Assert.Equal(new byte[] { 0xF2, 0x79, 0x29, 0xFF }, Pixel(7, 7));
        Assert.Equal(new byte[] { 0xF2, 0x79, 0x29, 0xFF }, Pixel(12, 7));
        // Distance 5.39: the white ring; distance 6: the dark rim; the corner stays clear.
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, Pixel(12, 9));
        Assert.Equal(new byte[] { 0x3A, 0x2A, 0x17, 0xFF }, Pixel(13, 7));
        Assert.Equal(new byte[4], Pixel(0, 0));
        Assert.Equal(15, DrawingBrushTip.Create(11, 0xFF000000).Size);
        Assert.Throws<ArgumentOutOfRangeException>(() => DrawingBrushTip.Create(2, 0xFF000000));
        Assert.Throws<ArgumentOutOfRangeException>(() => DrawingBrushTip.Create(249, 0xFF000000));
    }

    [Fact]
    public void Palette_checkmarks_are_dark_on_light_colors_and_light_on_dark_ones()
    {
        Assert.True(DrawingPalette.UseDarkCheckmark(0xFFFFFF00));
        Assert.False(DrawingPalette.UseDarkCheckmark(0xFF1E3A8A));
    }
}

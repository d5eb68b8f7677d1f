/*
 * Supplies the named colour presets and builds the small sample mark shown for a tool and style.
 * CreatePreview validates the style. It then scales a copy of it to the thumbnail size and picks
 * tool-specific points laid out as fractions of the thumbnail.
 */
namespace SyvoDor.Models;

public sealed record DrawingColorPreset(string Name, uint Color);

public static class PhotoDrawingPresets
{
    public static IReadOnlyList<DrawingColorPreset> Colors { get; } = Array.AsReadOnly<DrawingColorPreset>([
        new("Blue", 0xFF2979F2), new("Cyan", 0xFF16A6E8), new("Coral", 0xFFF15D6D), new("Amber", 0xFFFFBA35),
        new("Green", 0xFF48A96A), new("Violet", 0xFF9568DD), new("White", 0xFFFFFFFF), new("Ink", 0xFF172A3A),
        new("Red", 0xFFFF0000), new("Lime", 0xFF00FF00), new("Pure blue", 0xFF0000FF), new("Yellow", 0xFFFFFF00)
    ]);

    /// <summary>
    /// Every preview mark carries this same fixed id.
    /// </summary>
    private static readonly Guid PreviewId = Guid.Parse("05549d57-fc95-46d0-8f43-b79935dd2d47");

    public static DrawingMark CreatePreview(
        DrawingTool tool,
        DrawingStyle style,
        double width = 64,
        double height = 40)
    {
        ArgumentNullException.ThrowIfNull(style);
        if (!Enum.IsDefined(tool))
            throw new ArgumentOutOfRangeException(nameof(tool));
        if (!double.IsFinite(width) || width is < 24 or > 512)
            throw new ArgumentOutOfRangeException(nameof(width), "Preview width must be between 24 and 512 pixels.");
        if (!double.IsFinite(height) || height is < 20 or > 512)
            throw new ArgumentOutOfRangeException(nameof(height), "Preview height must be between 20 and 512 pixels.");
        if (!double.IsFinite(style.Weight) || style.Weight is < 1 or > 128
            || !double.IsFinite(style.Opacity) || style.Opacity is <= 0 or > 1
            || !double.IsFinite(style.FontSize) || style.FontSize is < 8 or > 256
            || !double.IsFinite(style.HeadScale) || style.HeadScale is < .25 or > 4
            || !double.IsFinite(style.Curvature) || style.Curvature is < -1 or > 1
            || !double.IsFinite(style.Smoothing) || style.Smoothing is < 0 or > 1
            || !double.IsFinite(style.BorderWidth) || style.BorderWidth is < 0 or > 64
            || !double.IsFinite(style.FillOpacity) || style.FillOpacity is < 0 or > 1
            || !Enum.IsDefined(style.ArrowMode) || !Enum.IsDefined(style.Pattern))
            throw new ArgumentOutOfRangeException(nameof(style), "Use a valid annotation weight, opacity and text size.");
        // The selector thumbnail is always the same arrow.
        if (tool == default)
            tool = DrawingTool.Arrow;
        // scale is relative to a 64 by 40 thumbnail, and weight, font size and border are
        // compressed with log2. Example at scale 1: weight 16 becomes 1 + 4 × 0.8 = 4.2, and font
        // size 16 becomes 12 + 4 × 1.5 = 18. A border of 3 becomes 0.5 + 2 × 0.4 = 1.3, and a
        // border of 0 stays 0.
        double scale = Math.Min(width / 64, height / 40);
        var previewStyle = style with
        {
            Weight = 1 + Math.Log2(style.Weight) * .8 * scale,
            HeadScale = Math.Clamp(style.HeadScale * scale * .65, .25, 4),
            FontSize = Math.Clamp((12 + Math.Log2(style.FontSize) * 1.5) * scale, 8, 256),
            BorderWidth = style.BorderWidth == 0 ? 0 : Math.Min(4 * scale, .5 + Math.Log2(1 + style.BorderWidth) * .4 * scale)
        };
        DrawingPoint At(double x, double y) => new(width * x, height * y);
        DrawingPoint[] HighlightPoints()
        {
            // The inset grows with the stroke weight, so the highlighter stroke stays inside the
            // thumbnail.
            double inset = Math.Max(width * .16, previewStyle.Weight * 2 + scale * 1.5);
            return [new(inset, height / 2), new(width - inset, height / 2)];
        }
        DrawingPoint[] CurvedPoints()
        {
            // At 64 by 40 with curvature 0.5, the inset is min(40.96, 52) = 40.96 and the bow is
            // 40 × 0.64 = 25.6. That puts the points at (52.48, 25.6) and (11.52, 25.6). Curvature
            // 0 keeps the bow at mid-height.
            double inset = Math.Min(width * .64, height * .65 / Math.Max(.35, Math.Abs(style.Curvature)));
            double bow = height * (.5 + Math.Sign(style.Curvature) * .14);
            return [new((width + inset) / 2, bow), new((width - inset) / 2, bow)];
        }
        DrawingPoint[] points = tool switch
        {
            DrawingTool.Rectangle or DrawingTool.Ellipse => [At(.18, .23), At(.82, .77)],
            DrawingTool.Pen =>
            [
                At(.15, .68), At(.31, .37), At(.5, .66), At(.69, .32), At(.85, .5)
            ],
            DrawingTool.Highlighter => HighlightPoints(),
            DrawingTool.Arrow when style.ArrowMode == DrawingArrowMode.Freehand =>
            [
                At(.84, .26), At(.73, .26), At(.62, .3), At(.51, .37), At(.4, .48), At(.29, .62), At(.18, .77)
            ],
            DrawingTool.Arrow when style.ArrowMode == DrawingArrowMode.Curved => CurvedPoints(),
            DrawingTool.Text =>
            [
                new(width * .14, Math.Max(0, (height - previewStyle.FontSize * 1.5) / 2)),
                new(width * .86, Math.Min(height, (height + previewStyle.FontSize * 1.5) / 2))
            ],
            _ => [At(.82, .22), At(.18, .78)]
        };
        return new(PreviewId, tool, points, previewStyle, tool == DrawingTool.Text ? "Aa" : "");
    }
}

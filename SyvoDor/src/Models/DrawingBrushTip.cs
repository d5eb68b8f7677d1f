/*
 * Works out how wide a round brush tip should be and draws it as a square image. PixelDiameter
 * turns tool, style and scaling into a diameter clamped to 3–248, the same range that Create
 * accepts, so its result can go straight into Create. Create draws a disc filled with the given
 * color, a thin white ring around it and a dark outer ring. Each pixel is stored as premultiplied
 * bytes in blue, green, red, alpha order, and the hotspot marks the center pixel.
 */
namespace SyvoDor.Models;

public sealed record DrawingBrushTip(
    int Size,
    int Hotspot,
    int Diameter,
    uint Color,
    byte[] Pixels)
{
    /// <summary>
    /// The Highlighter multiplies the weight by four, and any other tool except Text uses the
    /// weight as it is. Example: a Highlighter with weight 4, border 1, imageScale 1 and dpiScale
    /// 1.5 gives (16 + 2) × 1.5 = 27.
    /// </summary>
    public static int PixelDiameter(DrawingTool tool, DrawingStyle style, double imageScale, double dpiScale)
    {
        if (!Enum.IsDefined(tool) || tool == DrawingTool.None)
        {
            throw new ArgumentOutOfRangeException(nameof(tool));
        }
        if (!double.IsFinite(style.Weight)
            || style.Weight is < 1d or > 128d
            || !double.IsFinite(style.BorderWidth)
            || style.BorderWidth is < 0d or > 64d)
        {
            throw new ArgumentOutOfRangeException(nameof(style));
        }
        if (!double.IsFinite(imageScale)
            || imageScale <= 0d
            || !double.IsFinite(dpiScale)
            || dpiScale <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(imageScale));
        }

        // Text insertion has no stroke width, so its tip keeps the smallest size.
        var geometrySize = tool == DrawingTool.Text
            ? 3d
            : ((style.Weight * (tool == DrawingTool.Highlighter ? 4 : 1)) + 2 * style.BorderWidth) * imageScale * dpiScale;
        // Clamping before the cast keeps the result in the range Create allows. Math.Round rounds
        // halves to even, so 4.5 becomes 4.
        return (int)Math.Round(Math.Clamp(geometrySize, 3d, 248d));
    }

    public static DrawingBrushTip Create(int diameter, uint color)
    {
        if (diameter is < 3 or > 248)
        {
            throw new ArgumentOutOfRangeException(nameof(diameter));
        }
        // Four extra pixels leave room for the two-pixel falloff beyond the radius. An odd size
        // puts one pixel exactly at the center. Example: diameter 10 gives size 14, bumped to 15,
        // with hotspot 7 and radius 5.
        var size = diameter + 4;
        if (size % 2 == 0)
        {
            size++;
        }
        var hotspot = size / 2;
        var radius = diameter / 2d;
        var pixels = new byte[size * size * 4];
        for (var y = 0; y < size; y++)
        {
            for (var x = 0; x < size; x++)
            {
                var distance = Math.Sqrt(Math.Pow(x - hotspot, 2) + Math.Pow(y - hotspot, 2));
                // Alpha is full out to radius + 1 and fades linearly to zero at radius + 2. With
                // radius 5 and hotspot 7, the edge-center pixels at distance 7 come out fully
                // transparent.
                var alpha = Math.Clamp(radius + 2 - distance, 0, 1);
                if (alpha == 0)
                {
                    continue;
                }
                var pixelColor = distance <= radius
                    ? color
                    : distance <= radius + 0.75
                        ? 0xffffffffu
                        : 0xff172a3au;
                var coverage = (byte)Math.Round(alpha * 255);
                var offset = ((y * size) + x) * 4;
                // The channels are premultiplied by coverage using integer division, which
                // truncates. For example, 128 × 128 / 255 = 64. The color's own alpha byte is not
                // read.
                pixels[offset] = (byte)((pixelColor & 0xff) * coverage / 255);
                pixels[offset + 1] = (byte)((pixelColor >> 8 & 0xff) * coverage / 255);
                pixels[offset + 2] = (byte)((pixelColor >> 16 & 0xff) * coverage / 255);
                pixels[offset + 3] = coverage;
            }
        }
        return new(size, hotspot, diameter, color, pixels);
    }
}

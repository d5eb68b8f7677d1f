using SyvoDor.Models;

namespace SyvoDor.Services;

/// <summary>The canvas renderer of a platform layout: plain pixel arithmetic, tested on its own.</summary>
public static partial class PlatformLayoutService
{
    internal static byte[] RenderCanvas(byte[] source, PlatformComposition composition, CancellationToken cancellation = default)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(composition);
        composition.Validate();
        if (source.Length != (long)composition.SourceWidth * composition.SourceHeight * 4)
        {
            throw new ArgumentException("Source pixels do not match the layout's source dimensions.", nameof(source));
        }
        cancellation.ThrowIfCancellationRequested();
        // checked makes an oversized canvas throw OverflowException instead of allocating a
        // wrapped length.
        var result = new byte[checked(composition.CanvasWidth * composition.CanvasHeight * 4)];
        // BackgroundRgb is read as 0xRRGGBB into BGRA order: 0x336699 gives bg0 (blue) 0x99, bg1
        // (green) 0x66 and bg2 (red) 0x33.
        byte bg0 = (byte)(composition.BackgroundRgb & 0xFF);
        byte bg1 = (byte)((composition.BackgroundRgb >> 8) & 0xFF);
        byte bg2 = (byte)((composition.BackgroundRgb >> 16) & 0xFF);
        for (int y = 0; y < composition.CanvasHeight; y++)
        {
            cancellation.ThrowIfCancellationRequested();
            // Canvas pixel centres map back to source coordinates: with Y 10 and Scale 2, row 10
            // samples sy (10.5 - 10) / 2 = 0.25.
            double sy = (y + 0.5 - composition.Y) / composition.Scale;
            for (int x = 0; x < composition.CanvasWidth; x++)
            {
                int output = (y * composition.CanvasWidth + x) * 4;
                double sx = (x + 0.5 - composition.X) / composition.Scale;
                result[output + 3] = 255;
                // Background is always drawn behind the source (opaque fill, then slot 1),
                // so the result is opaque.
                if (sx < 0 || sx >= composition.SourceWidth || sy < 0 || sy >= composition.SourceHeight)
                {
                    result[output] = bg0;
                    result[output + 1] = bg1;
                    result[output + 2] = bg2;
                    continue;
                }
                // Stepping back half a pixel aligns with source pixel centres, and the clamp
                // repeats edge pixels, so sy 0.25 gives fy 0 rather than -0.25.
                double fx = Math.Clamp(sx - 0.5, 0, composition.SourceWidth - 1);
                double fy = Math.Clamp(sy - 0.5, 0, composition.SourceHeight - 1);
                int x0 = (int)fx, y0 = (int)fy;
                // At the last row or column both taps name the same pixel, so no index runs past
                // the source.
                int x1 = Math.Min(x0 + 1, composition.SourceWidth - 1), y1 = Math.Min(y0 + 1, composition.SourceHeight - 1);
                double dx = fx - x0, dy = fy - y0;
                int i00 = (y0 * composition.SourceWidth + x0) * 4;
                int i10 = (y0 * composition.SourceWidth + x1) * 4;
                int i01 = (y1 * composition.SourceWidth + x0) * 4;
                int i11 = (y1 * composition.SourceWidth + x1) * 4;
                // Each of the four neighbouring source pixels contributes by its area weight
                // times its alpha; whatever coverage remains is filled with the background.
                double c00 = (1 - dx) * (1 - dy) * source[i00 + 3] / 255.0;
                double c10 = dx * (1 - dy) * source[i10 + 3] / 255.0;
                double c01 = (1 - dx) * dy * source[i01 + 3] / 255.0;
                double c11 = dx * dy * source[i11 + 3] / 255.0;
                // With four opaque taps the weights sum to 1 and the background gets nothing; the
                // clamp only absorbs rounding error.
                double backgroundWeight = Math.Clamp(1.0 - c00 - c10 - c01 - c11, 0.0, 1.0);
                for (int channel = 0; channel < 3; channel++)
                {
                    byte bg = channel == 0 ? bg0 : (channel == 1 ? bg1 : bg2);
                    double source0 = source[i00 + channel] * c00 + source[i10 + channel] * c10
                        + source[i01 + channel] * c01 + source[i11 + channel] * c11;
                    double value = source0 + bg * backgroundWeight;
                    // Midpoints round away from zero, so 127.5 becomes 128.
                    result[output + channel] = (byte)Math.Clamp((int)Math.Round(value, MidpointRounding.AwayFromZero), 0, 255);
                }
            }
        }
        return result;
    }
}

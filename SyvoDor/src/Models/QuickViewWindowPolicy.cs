/*
 * Sizes an initial window to 90% of a given area and centers it inside that area.
 */
namespace SyvoDor.Models;

public readonly record struct QuickViewWindowBounds(int X, int Y, int Width, int Height);

public static class QuickViewWindowPolicy
{
    public static QuickViewWindowBounds InitialBounds(int x, int y, int width, int height)
    {
        width = Math.Max(1, width);
        height = Math.Max(1, height);
        // Example: a 1001×800 area at (0,0) floors to 900×720 and is offset by integer halves to
        // (50,40); each size is kept at least 1.
        var initialWidth = Math.Max(1, (int)Math.Floor(width * 0.90));
        var initialHeight = Math.Max(1, (int)Math.Floor(height * 0.90));
        return new QuickViewWindowBounds(
            x + (width - initialWidth) / 2,
            y + (height - initialHeight) / 2,
            initialWidth,
            initialHeight);
    }
}

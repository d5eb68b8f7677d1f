namespace SyvoDor.Models;

/// <summary>
/// Identifies a non-empty cropped area using non-destructive pixel coordinates.
/// </summary>
public readonly record struct PhotoCropRegion(int X, int Y, int Width, int Height)
{
    /// <summary>
    /// Creates a crop that covers the complete image.
    /// </summary>
    public static PhotoCropRegion Full(int width, int height)
    {
        if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
        if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
        return new PhotoCropRegion(0, 0, width, height);
    }

    /// <summary>
    /// Gets a value indicating whether the crop region can be applied to an image.
    /// </summary>
    public bool IsValidFor(int width, int height) =>
        width > 0 && height > 0 && X >= 0 && Y >= 0 && Width > 0 && Height > 0 &&
        (long)X + Width <= width && (long)Y + Height <= height;

    /// <summary>
    /// Clamps an interactive selection to valid image bounds while preserving at least one pixel.
    /// An empty region is returned when the image size is unavailable.
    /// </summary>
    public PhotoCropRegion Clamp(int width, int height)
    {
        // The default value is the zero-size region, which IsValidFor rejects.
        if (width <= 0 || height <= 0) return default;
        // The origin is kept at most size minus one so at least one pixel remains. For example, X
        // 120 in a 100-wide image becomes X 99, Width 1.
        var x = Math.Clamp(X, 0, width - 1);
        var y = Math.Clamp(Y, 0, height - 1);
        return new PhotoCropRegion(
            x,
            y,
            Math.Clamp(Width, 1, width - x),
            Math.Clamp(Height, 1, height - y));
    }
}

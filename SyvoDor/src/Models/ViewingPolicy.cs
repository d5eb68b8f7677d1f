namespace SyvoDor.Models;

public static class ViewingPolicy
{
    public static ImageFit Fit(double pixelWidth, double pixelHeight, double canvasWidth,
        double canvasHeight, double rasterScale, bool allowUpscale)
    {
        // The sum catches NaN or infinity in any argument.
        if (!double.IsFinite(pixelWidth + pixelHeight + canvasWidth + canvasHeight + rasterScale) ||
            pixelWidth <= 0 || pixelHeight <= 0 || canvasWidth <= 0 ||
            canvasHeight <= 0 || rasterScale <= 0)
        {
            return new ImageFit(0, 0, 0);
        }
        // Smaller axis wins. E.g. 4000x3000 into 800x600 at 1.5 gives min(0.3, 0.3) = 0.3 and
        // width 4000*0.3/1.5 = 800 DIPs.
        double scale = Math.Min(canvasWidth * rasterScale / pixelWidth,
            canvasHeight * rasterScale / pixelHeight);
        if (!allowUpscale)
        {
            // Caps at one device pixel per source pixel.
            scale = Math.Min(1, scale);
        }
        return new ImageFit(
            pixelWidth * scale / rasterScale,
            pixelHeight * scale / rasterScale, scale);
    }

    public static double ThumbnailWidth(double value)
    {
        // Non-finite widths become 240, then are held to 112..480.
        return Math.Clamp(double.IsFinite(value) ? value : 240,
            112, 480);
    }

    /// <summary>
    /// Selects the next memory tier that clearly exceeds the fitted DIP width after physical DPI scaling.
    /// The 112–480 DIP fit interval is discrete: up to 256 pixels, then 512, then 1024.
    /// </summary>
    public static uint ThumbnailPixels(double dips, double rasterScale)
    {
        // E.g. 300 DIPs at 1.5 needs 450, which gives 512. The maximum, 480*4 = 1920, still gives
        // 1024.
        double required = ThumbnailWidth(dips) * Math.Clamp(rasterScale, 1, 4);
        return required <= 256 ? 256u : required <= 512 ? 512u : 1_024u;
    }
}

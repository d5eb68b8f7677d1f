namespace SyvoDor.Models;

/// <summary>
/// Chooses thumbnail decode dimensions independently of Project state. Zoom invalidates a view only
/// when the ideal dimensions under the current physical-pixel scale cross a 256/512/1024 tier.
/// </summary>
public static class ThumbnailResolutionPolicy
{
    public const int SettleMilliseconds = 320;

    /// <summary>
    /// Hysteresis applies only when ideal falls below a current 256/512/1024 tier and no explicit
    /// size was asked for; otherwise ideal is returned.
    /// </summary>
    public static uint Select(double fittedWidth, double rasterScale, uint current, bool explicitSize)
    {
        var ideal = GalleryLayoutPolicy.ThumbnailPixels(fittedWidth, rasterScale);
        var lowerTier = ideal < current;
        if (!explicitSize && lowerTier && current is 256 or 512 or 1024)
        {
            var width = double.IsFinite(fittedWidth) && fittedWidth > 0 ? fittedWidth : 240;
            var scale = double.IsFinite(rasterScale) ? Math.Clamp(rasterScale, 1, 4) : 1;
            // Keeps the larger tier while the fitted physical width exceeds 90% of ideal. E.g.
            // ideal 256 with current 512: width 240 at scale 1 gives 240 > 230.4, so 512 stays.
            if (width * scale > ideal * 0.9)
            {
                return current;
            }
        }
        return ideal;
    }
}

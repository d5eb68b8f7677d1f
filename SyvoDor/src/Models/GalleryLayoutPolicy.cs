/*
 * Sizes gallery grid cells and thumbnails so they line up with whole physical pixels. Fit turns
 * the available width into a column count and a cell size. ColumnsForSlot recomputes the count at
 * single precision from the final width, and MeasureWidth snaps a container's usable width the
 * same way. ThumbnailPixels picks one of three decode sizes for a cell.
 */
namespace SyvoDor.Models;

public readonly record struct GalleryLayout(int Columns, double ItemWidth, double ItemHeight);

public static class GalleryLayoutPolicy
{
    public static uint ThumbnailPixels(double fittedWidth, double rasterScale)
    {
        var requested = double.IsFinite(fittedWidth) && fittedWidth > 0 ? fittedWidth : 240;
        var scale = double.IsFinite(rasterScale) ? Math.Clamp(rasterScale, 1, 4) : 1;
        // Picks a 256, 512 or 1024 bucket; a 200-wide cell at scale 1.5 needs 300 pixels and gets
        // 512.
        return requested * scale <= 256 ? 256u : requested * scale <= 512 ? 512u : 1024u;
    }

    public static double MeasureWidth(double availableWidth, double horizontalMargin, double rasterScale, bool round)
    {
        if (!double.IsFinite(availableWidth) || availableWidth <= 0 || availableWidth > float.MaxValue) return 0;
        double scale = double.IsFinite(rasterScale) && rasterScale > 0 ? (float)rasterScale : 1;
        var margin = double.IsFinite(horizontalMargin) ? (float)horizontalMargin : 0f;
        // When rounding, the margin snaps to whole device pixels and the width floors to them. For
        // 1000.7 at scale 1.5 with margin 10, the width becomes 1486 / 1.5 ≈ 990.67.
        if (round) margin = (float)(Math.Round(margin * scale, MidpointRounding.AwayFromZero) / scale);
        var width = Math.Max(0f, (float)availableWidth - margin);
        return round ? (float)(Math.Floor(width * scale) / scale) : width;
    }

    public static GalleryLayout Fit(double availableWidth, double preferredWidth, double rasterScale = 1)
    {
        var available = double.IsFinite(availableWidth) && availableWidth > 0 ? availableWidth : 1;
        var requestedWidth = ViewingPolicy.ThumbnailWidth(preferredWidth);
        var scale = double.IsFinite(rasterScale) && rasterScale > 0 ? Math.Clamp(rasterScale, .5, 8) : 1;
        // Rounding picks the nearest column count to the preferred width. The 100-unit cap keeps
        // columns from becoming narrower than that, though a very narrow area still gets one
        // column.
        var wholeColumns = Math.Round(available / requestedWidth, MidpointRounding.AwayFromZero);
        var physicalMaximum = Math.Max(1, Math.Floor(available / 100));
        var columns = (int)Math.Clamp(Math.Min(wholeColumns, physicalMaximum), 1, int.MaxValue);
        var columnWidth = available / columns;
        var columnPixels = columnWidth * scale;
        if (double.IsFinite(columnPixels) && columnPixels >= 1) columnWidth = Math.Floor(columnPixels) / scale;
        if (columnWidth <= float.MaxValue)
        {
            var layoutWidth = (float)columnWidth;
            // Narrowing to float can round up. Stepping down one float keeps the column count
            // times the width from exceeding the row.
            if (layoutWidth > columnWidth) layoutWidth = MathF.BitDecrement(layoutWidth);
            if (layoutWidth > 0) columnWidth = layoutWidth;
        }
        var height = columnWidth * 0.72 + 54;
        if (double.IsFinite(height * scale)) height = Math.Round(height * scale) / scale;
        // Recounting from the final, floored width matches what a single-precision layout will
        // fit.
        return new(ColumnsForSlot(available, columnWidth), columnWidth, height);
    }

    public static int ColumnsForSlot(double availableWidth, double itemWidth)
    {
        if (!double.IsFinite(availableWidth) || !double.IsFinite(itemWidth) ||
            availableWidth <= 0 || itemWidth <= 0) return 1;
        var available = (float)availableWidth;
        var item = (float)itemWidth;
        // Division runs at float precision, falling back to double only when a value overflows
        // float, and is never below one column.
        return (int)Math.Clamp(Math.Floor(float.IsFinite(available) && float.IsFinite(item) && item > 0 ?
            available / item : availableWidth / itemWidth), 1, int.MaxValue);
    }
}

/*
 * Maps pointer positions to crop controls and turns drags into integer crop regions. HitTest
 * classifies a point against the clamped region, and the caller passes that handle, the drag start
 * and the current point to Drag. Drag applies the whole delta to the start region on each call
 * rather than accumulating. Move and ApplyAspect reuse the same clamping, and every rounded value
 * goes through RoundWithin.
 */
namespace SyvoDor.Models;

/// <summary>Names the controls and provisional actions available on a photo crop.</summary>
public enum PhotoCropHandle
{
    /// <summary>
    /// Returned for a point outside the image or for invalid input.
    /// </summary>
    None,
    NewSelection,
    Move,
    Left,
    Top,
    Right,
    Bottom,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
}

/// <summary>Performs deterministic crop control hit testing and drag geometry.</summary>
public static class PhotoCropInteraction
{
    /// <summary>
    /// Hits the nine controls of a non-empty crop selection. Edges and corners require the supplied
    /// tolerance so their actions remain mutually exclusive and a point outside the selection can start
    /// a new one. An invalid zero-size selection is normalized before hit testing.
    /// </summary>
    public static PhotoCropHandle HitTest(
        PhotoCropRegion region,
        int imageWidth,
        int imageHeight,
        double x,
        double y,
        double tolerance)
    {
        if (imageWidth <= 0 || imageHeight <= 0 || !double.IsFinite(x) || !double.IsFinite(y))
        {
            return PhotoCropHandle.None;
        }

        // Clamping first gives an out-of-range or zero-size region real edges to test.
        region = region.Clamp(imageWidth, imageHeight);
        // A NaN or negative tolerance becomes zero, so only exact edge positions hit.
        tolerance = double.IsFinite(tolerance) ? Math.Max(0, tolerance) : 0;
        var right = region.X + region.Width;
        var bottom = region.Y + region.Height;
        var left = Math.Abs(x - region.X);
        var edgeRight = Math.Abs(x - right);
        var top = Math.Abs(y - region.Y);
        var edgeBottom = Math.Abs(y - bottom);
        // The band reaches tolerance past each end, so a point just outside a corner still counts.
        var nearHorizontal = x >= region.X - tolerance && x <= right + tolerance;
        var nearVertical = y >= region.Y - tolerance && y <= bottom + tolerance;
        // On a tie the left edge wins, because left uses <= and right needs strictly less: for
        // X=10, Width=2, x=11 both distances are 1 and Left is chosen.
        var nearLeft = nearVertical && left <= tolerance && left <= edgeRight;
        var nearRight = nearVertical && edgeRight <= tolerance && edgeRight < left;
        var nearTop = nearHorizontal && top <= tolerance && top <= edgeBottom;
        var nearBottom = nearHorizontal && edgeBottom <= tolerance && edgeBottom < top;

        // Corners are tested before single edges, so a point near both picks the corner.
        if (nearLeft && nearTop) return PhotoCropHandle.TopLeft;
        if (nearRight && nearTop) return PhotoCropHandle.TopRight;
        if (nearLeft && nearBottom) return PhotoCropHandle.BottomLeft;
        if (nearRight && nearBottom) return PhotoCropHandle.BottomRight;
        if (nearLeft) return PhotoCropHandle.Left;
        if (nearRight) return PhotoCropHandle.Right;
        if (nearTop) return PhotoCropHandle.Top;
        if (nearBottom) return PhotoCropHandle.Bottom;
        if (x >= region.X && x <= right && y >= region.Y && y <= bottom)
        {
            return PhotoCropHandle.Move;
        }

        // The image bounds are inclusive, so a point on the far image edge can still start a
        // selection.
        return x >= 0 && x <= imageWidth && y >= 0 && y <= imageHeight
            ? PhotoCropHandle.NewSelection
            : PhotoCropHandle.None;
    }

    /// <summary>Moves, resizes, or replaces the initial selection with the pointer drag delta.</summary>
    public static PhotoCropRegion Drag(
        PhotoCropRegion startRegion,
        PhotoCropHandle handle,
        double startX,
        double startY,
        double x,
        double y,
        int imageWidth,
        int imageHeight)
    {
        var start = startRegion.Clamp(imageWidth, imageHeight);
        if (imageWidth <= 0 || imageHeight <= 0 ||
            !double.IsFinite(startX) || !double.IsFinite(startY) ||
            !double.IsFinite(x) || !double.IsFinite(y))
        {
            return start;
        }

        // Each call measures from the drag start against the start region, so repeated calls do
        // not compound.
        var dx = x - startX;
        var dy = y - startY;
        if (handle == PhotoCropHandle.Move)
        {
            // Size is kept and the origin is limited to image size minus selection size: in a
            // 100-wide image a 20-wide selection at X=80 dragged +15 stays at 80.
            return new(RoundWithin(start.X + dx, 0, imageWidth - start.Width),
                RoundWithin(start.Y + dy, 0, imageHeight - start.Height),
                start.Width, start.Height);
        }

        if (handle == PhotoCropHandle.NewSelection)
        {
            // The start region is ignored and the two corners are normalized, so dragging from
            // (50,40) to (20,10) gives X=20, Y=10, 30 by 30.
            var firstX = RoundWithin(startX, 0, imageWidth);
            var firstY = RoundWithin(startY, 0, imageHeight);
            var secondX = RoundWithin(x, 0, imageWidth);
            var secondY = RoundWithin(y, 0, imageHeight);
            // Capping the origin at image size minus one keeps a zero-width drag on the far edge
            // at one pixel inside the image.
            return new(Math.Min(Math.Min(firstX, secondX), imageWidth - 1),
                Math.Min(Math.Min(firstY, secondY), imageHeight - 1),
                Math.Max(1, Math.Abs(secondX - firstX)),
                Math.Max(1, Math.Abs(secondY - firstY)));
        }

        var left = start.X;
        var top = start.Y;
        var right = start.X + start.Width;
        var bottom = start.Y + start.Height;
        // Each moving edge stops one pixel short of its opposite edge, so width and height stay at
        // least 1.
        if (handle is PhotoCropHandle.Left or PhotoCropHandle.TopLeft or PhotoCropHandle.BottomLeft)
        {
            left = RoundWithin(left + dx, 0, right - 1);
        }
        if (handle is PhotoCropHandle.Right or PhotoCropHandle.TopRight or PhotoCropHandle.BottomRight)
        {
            right = RoundWithin(right + dx, left + 1, imageWidth);
        }
        if (handle is PhotoCropHandle.Top or PhotoCropHandle.TopLeft or PhotoCropHandle.TopRight)
        {
            top = RoundWithin(top + dy, 0, bottom - 1);
        }
        if (handle is PhotoCropHandle.Bottom or PhotoCropHandle.BottomLeft or PhotoCropHandle.BottomRight)
        {
            bottom = RoundWithin(bottom + dy, top + 1, imageHeight);
        }

        return new(left, top, right - left, bottom - top);
    }

    /// <summary>Moves the supplied selection by a whole-pixel displacement within the image.</summary>
    public static PhotoCropRegion Move(PhotoCropRegion region, double dx, double dy, int imageWidth, int imageHeight) =>
        Drag(region, PhotoCropHandle.Move, 0, 0, dx, dy, imageWidth, imageHeight);

    /// <summary>Shrinks a selection to fit an aspect ratio while preserving its nearest center.</summary>
    public static PhotoCropRegion ApplyAspect(PhotoCropRegion region, double aspectRatio, int imageWidth, int imageHeight)
    {
        region = region.Clamp(imageWidth, imageHeight);
        if (imageWidth <= 0 || imageHeight <= 0 || !double.IsFinite(aspectRatio) || aspectRatio <= 0)
        {
            return region;
        }

        var width = region.Width;
        var height = region.Height;
        // A region wider than the target trims width, otherwise height, so 200 by 100 at aspect 1
        // becomes 100 by 100.
        if (width / (double)height > aspectRatio)
        {
            width = RoundWithin(height * aspectRatio, 1, width);
        }
        else
        {
            height = RoundWithin(width / aspectRatio, 1, height);
        }

        // Integer division centers the trimmed region, and an odd leftover pixel falls on the
        // right or bottom: a width cut of 5 shifts X by 2.
        return new(region.X + (region.Width - width) / 2, region.Y + (region.Height - height) / 2, width, height);
    }

    /// <summary>
    /// Rounding sends halves away from zero, so 2.5 becomes 3, and the result is clamped before the
    /// integer cast.
    /// </summary>
    private static int RoundWithin(double value, int minimum, int maximum) =>
        (int)Math.Clamp(Math.Round(value, MidpointRounding.AwayFromZero), minimum, maximum);
}

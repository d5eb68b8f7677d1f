/*
 * Fits an image and a box into a viewport at one uniform scale, centring the union of both so a
 * box that reaches outside the image stays visible. Map returns the image and box rectangles in
 * viewport coordinates. It returns null when any size is non-finite or not positive, or when the
 * box is not four finite values with right past left and bottom past top.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyvoDor.Models
{
    public sealed record PeopleContextLayout(
        double ImageLeft,
        double ImageTop,
        double ImageWidth,
        double ImageHeight,
        double BoxLeft,
        double BoxTop,
        double BoxWidth,
        double BoxHeight);

    public static class PeopleContextGeometry
    {
        public static PeopleContextLayout Map(
            double imageWidth, double imageHeight,
            IReadOnlyList<double> box,
            double viewportWidth, double viewportHeight)
        {
            if (!double.IsFinite(imageWidth) || !double.IsFinite(imageHeight)
                || !double.IsFinite(viewportWidth) || !double.IsFinite(viewportHeight)
                || imageWidth <= 0 || imageHeight <= 0 || viewportWidth <= 0 || viewportHeight <= 0
                || box is null || box.Count != 4 || box.Any(value => !double.IsFinite(value))
                || box[2] <= box[0] || box[3] <= box[1])
            {
                return null;
            }

            // Example: image 100x50, box [-10, 0, 40, 50] and viewport 220x100 give an extent of
            // 110x50, scale 2, image left 20 and box left 0.
            var minX = Math.Min(0d, box[0]); var minY = Math.Min(0d, box[1]);
            var maxX = Math.Max(imageWidth, box[2]); var maxY = Math.Max(imageHeight, box[3]);
            var scale = Math.Min(viewportWidth / (maxX - minX), viewportHeight / (maxY - minY));
            if (!double.IsFinite(scale) || scale <= 0) return null;
            var left = (viewportWidth - (maxX - minX) * scale) / 2;
            var top = (viewportHeight - (maxY - minY) * scale) / 2;
            return new PeopleContextLayout(
                left - minX * scale, top - minY * scale, imageWidth * scale, imageHeight * scale,
                left + (box[0] - minX) * scale, top + (box[1] - minY) * scale,
                (box[2] - box[0]) * scale, (box[3] - box[1]) * scale);
        }
    }
}

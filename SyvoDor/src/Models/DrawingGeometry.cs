/*
 * Pure geometry for marks on a canvas of a given pixel width and height. It resizes a box by one
 * of eight handles, snaps a drag end while a constraint is held, and tests whether a point hits a
 * mark. Points that leave ResizeShape and Constrain pass through Clamp, so they stay on the
 * canvas.
 */
namespace SyvoDor.Models;

public static class DrawingGeometry
{
    /// <summary>
    /// Handles run clockwise from 0 at the top-left corner, so 1, 3, 5 and 7 are edge midpoints; a
    /// moved edge stays at least one unit from its opposite. Example: box (10,10,20,10), handle 4
    /// dragged to (50,20) with constrain on a 100 by 100 canvas: the horizontal ratio 2 beats the
    /// vertical ratio 1, giving (10,10,40,20).
    /// </summary>
    public static DrawingBounds ResizeShape(DrawingBounds b, int handle, DrawingPoint point, bool constrain, int width, int height)
    {
        if (handle is < 0 or > 7 || b.Width <= 0 || b.Height <= 0) return b;
        point = Clamp(point, width, height);
        double left = b.X, top = b.Y, right = b.X + b.Width, bottom = b.Y + b.Height;
        if (handle is 0 or 6 or 7) left = Math.Min(point.X, right - 1);
        if (handle is 2 or 3 or 4) right = Math.Max(point.X, left + 1);
        if (handle is 0 or 1 or 2) top = Math.Min(point.Y, bottom - 1);
        if (handle is 4 or 5 or 6) bottom = Math.Max(point.Y, top + 1);
        if (!constrain) return new(left, top, right - left, bottom - top);
        // fx and fy place the fixed anchor as a fraction of the box, opposite the dragged edge, or
        // 0.5 on an axis the handle does not drag, so side handles scale about the opposite edge's
        // midpoint.
        double fx = handle is 0 or 6 or 7 ? 1 : handle is 2 or 3 or 4 ? 0 : 0.5;
        double fy = handle is 0 or 1 or 2 ? 1 : handle is 4 or 5 or 6 ? 0 : 0.5;
        double x = b.X + fx * b.Width, y = b.Y + fy * b.Height;
        double scale = (right - left) / b.Width;
        double vertical = (bottom - top) / b.Height;
        scale = fx == 0.5 ? vertical : fy == 0.5 ? scale : Math.Max(scale, vertical);
        // The largest size that fits the canvas is the room on one side of the anchor, or twice
        // the nearer room when the anchor is centred.
        double maxX = fx == 0 ? width - x : fx == 1 ? x : 2 * Math.Min(x, width - x);
        double maxY = fy == 0 ? height - y : fy == 1 ? y : 2 * Math.Min(y, height - y);
        scale = Math.Max(0, Math.Min(scale, Math.Min(maxX / b.Width, maxY / b.Height)));
        return new(x - fx * b.Width * scale, y - fy * b.Height * scale, b.Width * scale, b.Height * scale);
    }

    public static DrawingPoint Clamp(DrawingPoint p, int width, int height)
        => new(Math.Clamp(double.IsFinite(p.X) ? p.X : 0, 0, Math.Max(0, width)),
            Math.Clamp(double.IsFinite(p.Y) ? p.Y : 0, 0, Math.Max(0, height)));

    public static DrawingPoint Constrain(
        DrawingPoint start,
        DrawingPoint end,
        DrawingTool tool,
        int width,
        int height)
    {
        double dx = end.X - start.X;
        double dy = end.Y - start.Y;
        if (tool is DrawingTool.Arrow or DrawingTool.ArrowHead or DrawingTool.Line)
        {
            // Line and arrow angles snap to multiples of 45 degrees.
            double angle = Math.Round(Math.Atan2(dy, dx) / (Math.PI / 4)) * (Math.PI / 4);
            double ux = Math.Cos(angle), uy = Math.Sin(angle);
            // The snapped end keeps the drag length, shortened to stay on the canvas; the
            // near-zero checks skip dividing by the tiny cosine or sine of a vertical or
            // horizontal angle.
            double maximum = start.Distance(end);
            if (Math.Abs(ux) > .000001)
                maximum = Math.Min(maximum, (ux > 0 ? width - start.X : start.X) / Math.Abs(ux));
            if (Math.Abs(uy) > .000001)
                maximum = Math.Min(maximum, (uy > 0 ? height - start.Y : start.Y) / Math.Abs(uy));
            end = new(start.X + ux * maximum, start.Y + uy * maximum);
        }
        else if (tool is DrawingTool.Rectangle or DrawingTool.Ellipse)
        {
            // The square takes the longer drag component, limited by the room toward the drag on
            // both axes; CopySign restores each direction.
            double side = Math.Min(
                Math.Max(Math.Abs(dx), Math.Abs(dy)),
                Math.Min(dx < 0 ? start.X : width - start.X, dy < 0 ? start.Y : height - start.Y));
            end = new(start.X + Math.CopySign(side, dx), start.Y + Math.CopySign(side, dy));
        }
        return Clamp(end, width, height);
    }

    public static double SegmentDistance(DrawingPoint p, DrawingPoint a, DrawingPoint b)
    {
        double vx = b.X - a.X, vy = b.Y - a.Y, l = vx * vx + vy * vy;
        double t = l == 0 ? 0 : Math.Clamp(((p.X - a.X) * vx + (p.Y - a.Y) * vy) / l, 0, 1);
        return p.Distance(new(a.X + t * vx, a.Y + t * vy));
    }

    public static bool Hit(DrawingMark mark, DrawingPoint p, double tolerance)
    {
        if (!double.IsFinite(p.X) || !double.IsFinite(p.Y) || !double.IsFinite(tolerance)
            || tolerance < 0 || mark.Points.Length < 2)
            return false;
        var box = mark.Bounds;
        // The margin adds the tolerance, twice the weight for the highlighter or half of it
        // otherwise, and the border width.
        double m = tolerance + mark.Style.Weight * (mark.Tool == DrawingTool.Highlighter ? 2 : .5) + mark.Style.BorderWidth;
        if (p.X < box.X - m || p.X > box.X + box.Width + m || p.Y < box.Y - m || p.Y > box.Y + box.Height + m) return false;
        if (mark.Tool == DrawingTool.Text || mark.Style.Fill && mark.Style.FillOpacity > 0 && mark.Tool == DrawingTool.Rectangle)
            return true;
        if (mark.Tool == DrawingTool.Rectangle)
            return Math.Min(Math.Min(Math.Abs(p.X - box.X), Math.Abs(p.X - box.X - box.Width)),
                Math.Min(Math.Abs(p.Y - box.Y), Math.Abs(p.Y - box.Y - box.Height))) <= m;
        if (mark.Tool == DrawingTool.Ellipse)
        {
            double rx = Math.Max(1, box.Width / 2), ry = Math.Max(1, box.Height / 2);
            // value is 1 on the outline; dividing by the smaller radius puts the margin on that
            // scale.
            double value = Math.Sqrt(Math.Pow((p.X - box.X - rx) / rx, 2) + Math.Pow((p.Y - box.Y - ry) / ry, 2));
            return mark.Style.Fill && mark.Style.FillOpacity > 0
                ? value <= 1 + m / Math.Min(rx, ry)
                : Math.Abs(value - 1) <= m / Math.Min(rx, ry);
        }

        if (mark.Tool == DrawingTool.Arrow)
        {
            // A hit is inside a head triangle, where all three cross products share a sign, or
            // near one of its edges.
            foreach (var head in new[]
                     {
                         DrawingPaths.ArrowHead(mark, false),
                         DrawingPaths.ArrowHead(mark, true)
                     })
            {
                if (head is not { } arrow)
                    continue;
                double a = Cross(p, arrow.Tip, arrow.Left);
                double b = Cross(p, arrow.Left, arrow.Right);
                double c = Cross(p, arrow.Right, arrow.Tip);
                if ((a >= 0 && b >= 0 && c >= 0) || (a <= 0 && b <= 0 && c <= 0) ||
                    SegmentDistance(p, arrow.Tip, arrow.Left) <= tolerance + mark.Style.BorderWidth ||
                    SegmentDistance(p, arrow.Left, arrow.Right) <= tolerance + mark.Style.BorderWidth ||
                    SegmentDistance(p, arrow.Right, arrow.Tip) <= tolerance + mark.Style.BorderWidth)
                    return true;
            }
        }

        var points = DrawingPaths.Centerline(mark);
        for (int i = 1; i < points.Length; i++)
            if (SegmentDistance(p, points[i - 1], points[i]) <= m)
                return true;
        return false;
    }

    /// <summary>
    /// Twice the signed area of triangle p, a, b.
    /// </summary>
    private static double Cross(DrawingPoint p, DrawingPoint a, DrawingPoint b)
        => (a.X - p.X) * (b.Y - p.Y) - (a.Y - p.Y) * (b.X - p.X);
}

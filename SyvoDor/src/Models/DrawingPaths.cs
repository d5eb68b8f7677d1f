/*
 * Derives the drawable geometry of a drawing mark: its centerline, any arrowheads, and the arrow
 * shaft shortened so it stops behind each head. Data computes all of these together on first
 * request and caches them per mark instance, so Centerline, ArrowHead and ArrowShaft all read the
 * same cached record. CreateCenterline chooses a curve, a straight segment or a sampled and
 * smoothed freehand path; CreateHead and Trim then measure along that path using Along.
 * MoveEndpoint is the editing entry point and returns a new mark, which therefore gets its own
 * cache entry.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SyvoDor.Models;

/// <summary>Deterministically derives editable geometry and the shortened arrow shaft from one mark.</summary>
public static class DrawingPaths
{
    public const int MaximumPoints = 4096;
    /// <summary>
    /// ConditionalWeakTable keys on object identity, not record equality, and does not keep a mark
    /// alive. Callers receive the cached arrays themselves, so writing into them changes what later
    /// calls return for that mark.
    /// </summary>
    private static readonly ConditionalWeakTable<DrawingMark, PathData> Cache = new();
    private sealed record PathData(DrawingPoint[] Points, DrawingArrowHead? End, DrawingArrowHead? Start, DrawingPoint[] Shaft);

    public static DrawingPoint[] Centerline(DrawingMark mark) => Data(mark).Points;

    public static DrawingArrowHead? ArrowHead(DrawingMark mark, bool start = false) => start ? Data(mark).Start : Data(mark).End;

    public static DrawingPoint[] ArrowShaft(DrawingMark mark) => Data(mark).Shaft;

    /// <summary>Builds an independent copy whose path follows the chosen endpoint while the other endpoint stays fixed.</summary>
    public static DrawingMark MoveEndpoint(DrawingMark mark, DrawingPoint point, bool start, int width, int height)
    {
        // Invalid input returns the same instance rather than throwing. The two-point minimum also
        // makes the division by Length - 1 below safe.
        if (mark.Points.Length < 2 || !double.IsFinite(point.X) || !double.IsFinite(point.Y) || width <= 0 || height <= 0) return mark;
        point = DrawingGeometry.Clamp(point, width, height);
        var fixedPoint = start ? mark.Points[^1] : mark.Points[0];
        var original = start ? mark.Points[0] : mark.Points[^1];
        var vx = original.X - fixedPoint.X;
        var vy = original.Y - fixedPoint.Y;
        var ux = point.X - fixedPoint.X;
        var uy = point.Y - fixedPoint.Y;
        var squared = vx * vx + vy * vy;
        var result = new DrawingPoint[mark.Points.Length];
        // Treating the vectors as complex numbers, scale and cross are the real and imaginary
        // parts of u / v. Every point is rotated and scaled about fixedPoint by that same factor,
        // so the shape bends with the dragged end. For example, with fixed (0,0), original (10,0)
        // and point (0,20), scale is 0 and cross is 2, so the midpoint (5,0) maps to (0,10).
        if (squared > 0.000001)
        {
            var scale = (ux * vx + uy * vy) / squared;
            var cross = (uy * vx - ux * vy) / squared;
            for (var i = 0; i < result.Length; ++i)
            {
                var qx = mark.Points[i].X - fixedPoint.X;
                var qy = mark.Points[i].Y - fixedPoint.Y;
                result[i] = DrawingGeometry.Clamp(new(fixedPoint.X + scale * qx - cross * qy,
                    fixedPoint.Y + cross * qx + scale * qy), width, height);
            }
        }
        else
        {
            // When both ends coincide there is no direction to rotate, so each point is shifted
            // instead. The shift is weighted by its index, so the moved end travels fully and the
            // fixed end not at all.
            for (var i = 0; i < result.Length; ++i)
            {
                var weight = start ? 1.0 - (double)i / (result.Length - 1) : (double)i / (result.Length - 1);
                result[i] = DrawingGeometry.Clamp(new(mark.Points[i].X + (point.X - original.X) * weight,
                    mark.Points[i].Y + (point.Y - original.Y) * weight), width, height);
            }
        }
        // The ends are written exactly last, undoing any rounding or clamping drift from the loops
        // above.
        result[start ? 0 : ^1] = point;
        result[start ? ^1 : 0] = fixedPoint;
        return mark with { Points = result };
    }

    private static PathData Data(DrawingMark mark) => Cache.GetValue(mark, static value =>
    {
        var path = CreateCenterline(value);
        var head = CreateHead(value, path, false);
        // A start head exists only for double-headed styles. Without an end head the shaft is the
        // full path, and a missing start head trims nothing.
        var tail = !value.Style.DoubleHeaded ? (DrawingArrowHead?)null : CreateHead(value, path, true);
        return new(path, head, tail, head is null ? path :
            Trim(path, tail?.Setback ?? 0, head.Value.Setback));
    });
    private static DrawingPoint[] CreateCenterline(DrawingMark mark)
    {
        // A null, empty or non-finite point list yields an empty path, and every consumer then
        // returns null or an empty result.
        if (mark.Points is not { Length: > 0 } points ||
            Array.Exists(points, p => !double.IsFinite(p.X) || !double.IsFinite(p.Y))) return [];
        var raw = mark.Points;
        // The curved arrow is a quadratic Bezier whose control point sits off the chord midpoint,
        // perpendicular to it, by curvature times chord length. For a(0,0), b(100,0) and curvature
        // 0.5 the control is (50,50), and 100/4 gives 25 + 1 = 26 samples.
        if (mark.Tool == DrawingTool.Arrow && mark.Style.ArrowMode == DrawingArrowMode.Curved)
        {
            var a = raw[0];
            var b = raw[^1];
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var length = a.Distance(b);
            if (!double.IsFinite(length) || length < .000001) return [a, b];
            var amount = FiniteClamp(mark.Style.Curvature, -1, 1);
            var control = new DrawingPoint((a.X + b.X) / 2 - dy * amount,
                (a.Y + b.Y) / 2 + dx * amount);
            var count = (int)Math.Clamp(Math.Ceiling(length / 4), 16, 256) + 1;
            var result = new DrawingPoint[count];
            for (var i = 0; i < count; ++i)
            {
                var t = i / (double)(count - 1);
                var u = 1 - t;
                result[i] = new(u * u * a.X + 2 * u * t * control.X + t * t * b.X,
                    u * u * a.Y + 2 * u * t * control.Y + t * t * b.Y);
            }
            // The exact input ends are restored so the arrow tip lands precisely on the stored
            // endpoint.
            result[0] = a;
            result[^1] = b;
            return result;
        }
        if (mark.Tool == DrawingTool.Line || (mark.Tool == DrawingTool.Arrow &&
            mark.Style.ArrowMode != DrawingArrowMode.Freehand)) return [raw[0], raw[^1]];
        // Longer input is sampled down to MaximumPoints before smoothing. Smoothing applies to the
        // freehand strokes the editor offers it for (pen, highlighter and the freehand arrow, the
        // only arrow left here); rectangles and ellipses have just their two corners.
        var path = raw.Length <= MaximumPoints ? raw : SampleBounded(raw);
        return mark.Tool is DrawingTool.Pen or DrawingTool.Highlighter or DrawingTool.Arrow &&
            mark.Style.Smoothing > 0 ?
            Smooth(path, FiniteClamp(mark.Style.Smoothing, 0, 1)) : path;
    }

    /// <summary>
    /// Picks evenly spaced indices that always include the first and last point. The long cast
    /// keeps i * (Length - 1) from overflowing int; with 8191 input points every second point is
    /// taken.
    /// </summary>
    private static DrawingPoint[] SampleBounded(DrawingPoint[] points)
    {
        var result = new DrawingPoint[MaximumPoints];
        for (var i = 0; i < result.Length; ++i)
            result[i] = points[(int)((long)i * (points.Length - 1) / (result.Length - 1))];
        return result;
    }

    /// <summary>
    /// Works in two stages. First it resamples to count points evenly spaced by arc length, so
    /// dense and sparse stretches are treated alike. It then runs three passes of a centred moving
    /// average, each blended toward by factor. A path of zero length collapses to its two ends.
    /// </summary>
    private static DrawingPoint[] Smooth(DrawingPoint[] raw, double factor)
    {
        if (raw.Length < 3 || factor <= 0) return raw;
        var cumulative = new double[raw.Length];
        for (var i = 1; i < raw.Length; ++i) cumulative[i] = cumulative[i - 1] + raw[i - 1].Distance(raw[i]);
        var total = cumulative[^1];
        if (!double.IsFinite(total) || total < .000001) return [raw[0], raw[^1]];
        var count = Math.Clamp(raw.Length * 2, 16, 2048);
        var path = new DrawingPoint[count];
        var segment = 1;
        for (var i = 0; i < count; ++i)
        {
            var target = total * i / (count - 1);
            while (segment < raw.Length - 1 && cumulative[segment] < target) ++segment;
            var span = cumulative[segment] - cumulative[segment - 1];
            var amount = span <= .000001 ? 0 : (target - cumulative[segment - 1]) / span;
            path[i] = Lerp(raw[segment - 1], raw[segment], amount);
        }

        // The radius grows with the square of factor, so low settings barely change the stroke.
        // With 100 raw points count is 200; at factor 0.5 that gives ceil(0.25 * 25) = 7.
        var window = Math.Clamp((int)Math.Ceiling(factor * factor * Math.Min(48, count / 8.0)), 1, 48);
        for (var pass = 0; pass < 3; ++pass)
        {
            // Prefix sums let each window average cost constant time. Near the ends the window is
            // truncated rather than padded.
            var prefixX = new double[count + 1];
            var prefixY = new double[count + 1];
            for (var i = 0; i < count; ++i)
            {
                prefixX[i + 1] = prefixX[i] + path[i].X;
                prefixY[i + 1] = prefixY[i] + path[i].Y;
            }
            var next = new DrawingPoint[count];
            // The ends are pinned to the raw endpoints on every pass, so smoothing never moves
            // where the stroke starts or stops.
            next[0] = raw[0];
            next[^1] = raw[^1];
            for (var i = 1; i < count - 1; ++i)
            {
                var start = Math.Max(0, i - window);
                var end = Math.Min(count, i + window + 1);
                var average = new DrawingPoint((prefixX[end] - prefixX[start]) / (end - start),
                    (prefixY[end] - prefixY[start]) / (end - start));
                next[i] = Lerp(path[i], average, factor);
            }
            path = next;
        }
        return path;
    }

    private static DrawingArrowHead? CreateHead(DrawingMark mark, DrawingPoint[] path, bool start)
    {
        if (mark.Tool != DrawingTool.Arrow || path.Length < 2) return null;
        var tip = start ? path[0] : path[^1];
        // Searches inward for the first point distinct from the tip; a path whose points all
        // coincide has no direction and gets no head.
        var direction = tip;
        for (var i = 1; i < path.Length; ++i)
        {
            direction = start ? path[i] : path[^(i + 1)];
            if (tip.Distance(direction) > .000001) break;
        }
        var chord = tip.Distance(direction);
        if (chord < .000001 || !double.IsFinite(chord)) return null;
        var length = 0.0;
        for (var i = 1; i < path.Length; ++i) length += path[i - 1].Distance(path[i]);
        // The head is capped at half the path, or 0.4 of it when there are two heads, so the heads
        // cannot meet. Otherwise its size is max(14, 4 × weight) × head scale. For weight 2, scale
        // 1 and a long straight path: wanted 14, setback 8.4, and barbs 6.3 to each side at 14
        // behind the tip.
        var wanted = Math.Min(length * (mark.Style.DoubleHeaded ? .4 : .5),
            Math.Max(14, mark.Style.Weight * 4) * FiniteClamp(mark.Style.HeadScale, .25, 4));
        if (!double.IsFinite(wanted) || wanted <= 0) return null;
        var setback = wanted * .6;
        var neck = Along(path, setback, start);
        var neckDistance = tip.Distance(neck);
        // On a path that doubles back on itself the neck can land on the tip; halving the setback
        // looks for a usable neck closer in.
        while (neckDistance < .000001 && setback > .000001)
        {
            setback /= 2;
            neck = Along(path, setback, start);
            neckDistance = tip.Distance(neck);
        }
        if (neckDistance < .000001) return null;
        var ux = (tip.X - neck.X) / neckDistance;
        var uy = (tip.Y - neck.Y) / neckDistance;
        // The head is sized from the straight tip-to-neck distance, not from arc length, so on a
        // curve the head stays proportional to what is drawn.
        var full = neckDistance / .6;
        return new(tip, new(tip.X - ux * full - uy * full * .45, tip.Y - uy * full + ux * full * .45),
            new(tip.X - ux * full + uy * full * .45, tip.Y - uy * full - ux * full * .45), neck, setback);
    }

    /// <summary>
    /// Walks from either end, skipping zero-length segments. A distance beyond the whole path
    /// returns the opposite end.
    /// </summary>
    private static DrawingPoint Along(DrawingPoint[] points, double distance, bool fromStart)
    {
        for (var step = 1; step < points.Length; ++step)
        {
            var a = fromStart ? points[step - 1] : points[^step];
            var b = fromStart ? points[step] : points[^(step + 1)];
            var span = a.Distance(b);
            if (span < .000001) continue;
            if (distance <= span) return Lerp(a, b, distance / span);
            distance -= span;
        }
        return fromStart ? points[^1] : points[0];
    }

    private static DrawingPoint[] Trim(DrawingPoint[] points, double start, double end)
    {
        if (points.Length < 2) return points;
        var cumulative = new double[points.Length];
        for (var i = 1; i < points.Length; ++i) cumulative[i] = cumulative[i - 1] + points[i - 1].Distance(points[i]);
        // Keeps only the interior points strictly between the two cut distances. If the setbacks
        // together exceed the path length, no interior point survives and only the two cut points
        // remain.
        var stop = Math.Max(start, cumulative[^1] - end);
        var result = new List<DrawingPoint> { Along(points, start, true) };
        for (var i = 1; i < points.Length - 1; ++i)
            if (cumulative[i] > start && cumulative[i] < stop) result.Add(points[i]);
        result.Add(Along(points, end, false));
        return result.ToArray();
    }

    private static DrawingPoint Lerp(DrawingPoint a, DrawingPoint b, double t) =>
        new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

    /// <summary>
    /// NaN and infinities fall back to min rather than propagating into the geometry.
    /// </summary>
    private static double FiniteClamp(double value, double min, double max) =>
        !double.IsFinite(value) ? min : Math.Clamp(value, min, max);
}

/*
 * Renders one DrawingMark onto a Win2D drawing session, picking the shapes from the mark's tool.
 * Draw works out the colours, widths and stroke styles, then branches on the tool. For bordered
 * marks and non-simple arrows it first opens an opacity layer. Most bordered shapes get a wider
 * pass in the border colour first, with the normal stroke drawn on top. Small helpers build stroke
 * styles, polyline paths and arrowhead triangles. Non-simple arrows go to DrawArrow, which changes
 * the caps on the stroke styles that Draw created and passed in.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using SyvoDor.Models;
using Windows.Foundation;
using Windows.UI;

namespace SyvoDor.Services;

internal static class PhotoDrawingRenderer
{
    /// <summary>
    /// The value is packed ARGB with alpha in the top byte, and only alpha is scaled by opacity
    /// before truncating to a byte; e.g. 0x80FF0000 at opacity 0.5 gives alpha 64, red 255.
    /// </summary>
    internal static Color Color(uint value, double opacity = 1) => global::Windows.UI.Color.FromArgb((byte)((value >> 24) * opacity), (byte)(value >> 16), (byte)(value >> 8), (byte)value);

    internal static void Draw(CanvasDrawingSession ds, DrawingMark mark)
    {
        // Every tool needs at least two points, so a mark with fewer draws nothing, including text
        // and rectangles.
        if (mark.Points.Length < 2) return;
        DrawingStyle style = mark.Style;
        // The highlighter runs at 30% of the style opacity, so a style opacity of 0.8 becomes
        // 0.24.
        double opacity = style.Opacity * (mark.Tool == DrawingTool.Highlighter ? 0.3 : 1);
        bool complexArrow = mark.Tool == DrawingTool.Arrow &&
            (style.ArrowMode != DrawingArrowMode.SingleHead || style.HeadScale != 1
                || style.DoubleHeaded || style.Pattern != DrawingStrokePattern.Solid);
        // Group strokes so overlapping segments do not visually add alpha.
        CanvasActiveLayer? layer = style.BorderWidth > 0 || complexArrow
            ? ds.CreateLayer((float)opacity)
            : null;
        try
        {
            // With a layer, opacity is applied once by the layer, so colours stay fully opaque;
            // without one it is baked into each colour, so it is never applied twice.
            Color strokeColor = Color(style.Color, layer is not null ? 1 : opacity);
            Color borderColor = Color(style.BorderColor);
            // Fill falls back to the stroke colour, and its alpha is FillOpacity times Opacity
            // unless the layer already supplies Opacity.
            Color FillColor() => Color(style.FillColor ?? style.Color, style.FillOpacity * (layer is not null ? 1 : style.Opacity));
            float width = (float)(style.Weight * (mark.Tool == DrawingTool.Highlighter ? 4 : 1));
            // The border extends the stroke by BorderWidth on each side; weight 4 with border 2
            // gives an outline width of 8.
            float outlineWidth = width + (float)style.BorderWidth * 2;
            DrawingBounds b = mark.Bounds;
            // Width and height are clamped to at least 1, so degenerate bounds still give a
            // drawable rectangle.
            Rect rect = new(b.X, b.Y, Math.Max(1, b.Width), Math.Max(1, b.Height));
            using CanvasStrokeStyle stroke = Stroke(style.Pattern);
            using CanvasStrokeStyle? outline = style.BorderWidth > 0
                ? Stroke(style.Pattern, width / outlineWidth)
                : null;
            // Line and arrow use only the first and last points, while pen and highlighter go
            // through the centerline.
            DrawingPoint start = mark.Points[0];
            DrawingPoint end = mark.Points[^1];
            switch (mark.Tool)
            {
                case DrawingTool.Arrow:
                    // This shortcut can still take a dashed arrow; such an arrow sits in a layer
                    // because complexArrow is true, but it skips DrawArrow.
                    if (style.ArrowMode == DrawingArrowMode.SingleHead && style.HeadScale == 1
                        && !style.DoubleHeaded && style.BorderWidth == 0)
                    {
                        // An ordinary single-head arrow is a plain line with a filled head.
                        Vector2 a = V(end), u = a - V(start);
                        float length = u.Length();
                        // An arrow shorter than 0.01 would have no direction to build a unit
                        // vector from, so nothing is drawn.
                        if (length < .01f) break;
                        Vector2 unit = u / length, normal = new(-unit.Y, unit.X);
                        // The head is at least 14 or four stroke widths, capped at half the arrow
                        // length; width 2 and length 100 give 14, while length 20 gives 10.
                        float head = Math.Min(length * .5f, Math.Max(14, width * 4));
                        // The shaft stops 0.6 head-lengths short of the tip, so its end and cap
                        // sit inside the triangle, whose base lies a full head back and spans 0.45
                        // head on each side.
                        ds.DrawLine(V(start), a - unit * head * .6f, strokeColor, width, stroke);
                        using CanvasPathBuilder path = new(ds);
                        path.BeginFigure(a);
                        path.AddLine(a - unit * head + normal * head * .45f);
                        path.AddLine(a - unit * head - normal * head * .45f);
                        path.EndFigure(CanvasFigureLoop.Closed);
                        using CanvasGeometry geometry = CanvasGeometry.CreatePath(path);
                        ds.FillGeometry(geometry, strokeColor);
                        break;
                    }
                    // Without a border, the inner stroke style is passed in as the outline too;
                    // DrawArrow then sets caps on that one object.
                    DrawArrow(ds, mark, strokeColor, borderColor, width, outlineWidth, stroke, outline ?? stroke);
                    break;
                case DrawingTool.Line:
                    // The wider border-coloured line goes first so the inner line covers its
                    // middle and leaves only the halo visible.
                    if (outline is not null)
                        ds.DrawLine(V(start), V(end), borderColor, outlineWidth, outline);
                    ds.DrawLine(V(start), V(end), strokeColor, width, stroke);
                    break;
                case DrawingTool.Rectangle:
                    {
                        // The corner radius is a sixth of the shorter side, capped at 12; a 30 by
                        // 60 rectangle gets radius 5.
                        float radius = (float)Math.Min(12, Math.Min(rect.Width, rect.Height) / 6);
                        if (style.Fill) ds.FillRoundedRectangle(rect, radius, radius, FillColor());
                        if (outline is not null) ds.DrawRoundedRectangle(rect, radius, radius, borderColor, outlineWidth, outline);
                        ds.DrawRoundedRectangle(rect, radius, radius, strokeColor, width, stroke);
                        break;
                    }
                case DrawingTool.Ellipse:
                    {
                        Vector2 center = new((float)(rect.X + rect.Width / 2), (float)(rect.Y + rect.Height / 2));
                        if (style.Fill) ds.FillEllipse(center, (float)rect.Width / 2, (float)rect.Height / 2, FillColor());
                        if (outline is not null) ds.DrawEllipse(center, (float)rect.Width / 2, (float)rect.Height / 2, borderColor, outlineWidth, outline);
                        ds.DrawEllipse(center, (float)rect.Width / 2, (float)rect.Height / 2, strokeColor, width, stroke);
                        break;
                    }
                case DrawingTool.Pen:
                case DrawingTool.Highlighter:
                    {
                        // Pen and highlighter strokes follow the mark's centerline.
                        using CanvasGeometry geometry = Path(ds, DrawingPaths.Centerline(mark));
                        // Pen and highlighter use the same two passes as the other shapes: the
                        // outline first, then the stroke.
                        if (outline is not null) ds.DrawGeometry(geometry, borderColor, outlineWidth, outline);
                        ds.DrawGeometry(geometry, strokeColor, width, stroke);
                        break;
                    }
                case DrawingTool.Text:
                    {
                        using CanvasTextFormat format = new() { FontFamily = "Segoe UI", FontSize = (float)style.FontSize, WordWrapping = CanvasWordWrapping.Wrap };
                        // Without a border the text is drawn directly, wrapped inside the mark's
                        // bounds.
                        if (style.BorderWidth == 0) { ds.DrawText(mark.Text, rect, strokeColor, format); break; }
                        using CanvasTextLayout layout = new(ds, mark.Text, format, (float)rect.Width, (float)rect.Height);
                        using CanvasGeometry geometry = CanvasGeometry.CreateText(layout);
                        using CanvasGeometry positioned = geometry.Transform(Matrix3x2.CreateTranslation((float)rect.X, (float)rect.Y));
                        // The text is first turned into glyph geometry laid out at the rect's size
                        // and moved to its origin. A stroke of twice BorderWidth puts BorderWidth
                        // outside each glyph edge, and the fill then covers the inner half.
                        ds.DrawGeometry(positioned, borderColor, (float)style.BorderWidth * 2, outline);
                        ds.FillGeometry(positioned, strokeColor);
                        break;
                    }
            }
        }
        finally
        {
            // Disposing the layer ends it and composites the grouped drawing at the layer opacity;
            // doing this in finally ends the layer even if drawing throws.
            layer?.Dispose();
        }
    }

    private static Vector2 V(DrawingPoint p) => new((float)p.X, (float)p.Y);

    // Solid keeps the default dash style; Dashed/Dotted use dash arrays with round
    // caps, so dotted ticks render as dots.
    private static CanvasStrokeStyle Stroke(DrawingStrokePattern pattern, float dashScale = 1)
    {
        // Round caps and joins are used for every pattern, so solid and dashed ends look the same.
        CanvasStrokeStyle style = new()
        {
            StartCap = CanvasCapStyle.Round,
            EndCap = CanvasCapStyle.Round,
            DashCap = CanvasCapStyle.Round,
            LineJoin = CanvasLineJoin.Round,
        };
        // Win2D measures dash lengths in stroke widths, so the outline is given width/outlineWidth
        // to keep its dashes aligned with the inner ones; width 4 and outline 8 give scale 0.5,
        // and both dashes are 12 long.
        if (pattern == DrawingStrokePattern.Dashed)
            style.CustomDashStyle = [3 * dashScale, 2 * dashScale];
        else if (pattern == DrawingStrokePattern.Dotted)
            style.CustomDashStyle = [0, 2 * dashScale];
        return style;
    }

    /// <summary>
    /// Builds one open polyline through the points in order; an empty list yields an empty
    /// geometry.
    /// </summary>
    private static CanvasGeometry Path(ICanvasResourceCreator creator, IReadOnlyList<DrawingPoint> points)
    {
        using CanvasPathBuilder path = new(creator);
        if (points.Count > 0)
        {
            path.BeginFigure(V(points[0]));
            for (int i = 1; i < points.Count; i++) path.AddLine(V(points[i]));
            path.EndFigure(CanvasFigureLoop.Open);
        }
        return CanvasGeometry.CreatePath(path);
    }

    // Arrowhead: a closed triangle from the tip through both back corners.
    private static CanvasGeometry Head(ICanvasResourceCreator creator, DrawingArrowHead head)
    {
        using CanvasPathBuilder path = new(creator);
        path.BeginFigure(V(head.Tip));
        path.AddLine(V(head.Left));
        path.AddLine(V(head.Right));
        path.EndFigure(CanvasFigureLoop.Closed);
        return CanvasGeometry.CreatePath(path);
    }

    private static void DrawArrow(
        CanvasDrawingSession ds,
        DrawingMark mark,
        Color color,
        Color border,
        float width,
        float outlineWidth,
        CanvasStrokeStyle stroke,
        CanvasStrokeStyle outline)
    {
        // DrawingPaths supplies the head triangles and the shortened shaft points; this method
        // only strokes and fills them.
        DrawingArrowHead? endHead = DrawingPaths.ArrowHead(mark, start: false);
        if (endHead is null) return; // also guards a zero-length arrow

        DrawingArrowHead? startHead = DrawingPaths.ArrowHead(mark, start: true);
        DrawingPoint[] shaft = DrawingPaths.ArrowShaft(mark);
        // Shaft ends that meet an arrowhead get flat caps; a start without a head
        // keeps a round cap.
        stroke.EndCap = outline.EndCap = CanvasCapStyle.Flat;
        stroke.StartCap = outline.StartCap = startHead is null ? CanvasCapStyle.Round : CanvasCapStyle.Flat;

        using CanvasGeometry shaftGeometry = Path(ds, shaft);
        using CanvasGeometry headGeometry = Head(ds, endHead.Value);
        using CanvasGeometry? startHeadGeometry = startHead is { } head ? Head(ds, head) : null;
        if (mark.Style.BorderWidth > 0)
        {
            // Halo: the shaft outline and the heads are drawn in the border color
            // first, underneath the inner stroke.
            using CanvasStrokeStyle headStroke = Stroke(DrawingStrokePattern.Solid);
            // Each head is filled and then stroked at twice BorderWidth with a solid style, so the
            // halo reaches BorderWidth past the triangle and is never dashed.
            void DrawHeadBorder(CanvasGeometry geometry)
            {
                ds.FillGeometry(geometry, border);
                ds.DrawGeometry(geometry, border, (float)mark.Style.BorderWidth * 2, headStroke);
            }
            ds.DrawGeometry(shaftGeometry, border, outlineWidth, outline);
            DrawHeadBorder(headGeometry);
            if (startHeadGeometry is not null) DrawHeadBorder(startHeadGeometry);
        }
        // The inner shaft and heads go last, on top of any halo, in the same colour.
        ds.DrawGeometry(shaftGeometry, color, width, stroke);
        ds.FillGeometry(headGeometry, color);
        if (startHeadGeometry is not null) ds.FillGeometry(startHeadGeometry, color);
    }
}

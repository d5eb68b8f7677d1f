// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls. Paths and geometries keep the figures they are given; nothing is rendered.
using System.Numerics;
using Microsoft.Graphics.Canvas.Text;

namespace Microsoft.Graphics.Canvas.Geometry;

public enum CanvasCapStyle
{
    Flat = 0,
    // Win2D's default dash cap.
    Square = 1,
    Round = 2,
}

public enum CanvasLineJoin
{
    // Win2D's default join.
    Miter = 0,
    Round = 2,
}

public enum CanvasFigureLoop
{
    Open = 0,
    Closed = 1,
}

/// <summary>One figure of a path: its points in order and whether it closes.</summary>
internal sealed record CanvasFigure(IReadOnlyList<Vector2> Points, CanvasFigureLoop Loop);

public sealed class CanvasStrokeStyle : IDisposable
{
    // Defaults as in Win2D, so a style that sets only some members keeps the others Win2D's.
    public CanvasCapStyle StartCap { get; set; } = CanvasCapStyle.Flat;
    public CanvasCapStyle EndCap { get; set; } = CanvasCapStyle.Flat;
    public CanvasCapStyle DashCap { get; set; } = CanvasCapStyle.Square;
    public CanvasLineJoin LineJoin { get; set; } = CanvasLineJoin.Miter;
    public float[] CustomDashStyle { get; set; } = [];

    public void Dispose() { }
}

public sealed class CanvasPathBuilder(ICanvasResourceCreator resourceCreator) : IDisposable
{
    private readonly List<CanvasFigure> _figures = [];
    private List<Vector2>? _open;

    internal CanvasDevice Device { get; } = resourceCreator.Device;

    internal IReadOnlyList<CanvasFigure> Figures => _figures;

    // Win2D rejects a figure begun inside another, and lines or ends outside one; so does this.
    public void BeginFigure(Vector2 startPoint)
    {
        if (_open is not null) throw new InvalidOperationException("A figure is already open.");
        _open = [startPoint];
    }

    public void AddLine(Vector2 endPoint) =>
        (_open ?? throw new InvalidOperationException("No figure is open.")).Add(endPoint);

    public void EndFigure(CanvasFigureLoop figureLoop)
    {
        _figures.Add(new(_open ?? throw new InvalidOperationException("No figure is open."), figureLoop));
        _open = null;
    }

    public void Dispose() { }
}

public sealed class CanvasGeometry : IDisposable
{
    private CanvasGeometry(IReadOnlyList<CanvasFigure> figures, CanvasTextLayout? text, Matrix3x2 transform)
    {
        Figures = figures;
        Text = text;
        TextTransform = transform;
    }

    /// <summary>The path's figures, already transformed.</summary>
    internal IReadOnlyList<CanvasFigure> Figures { get; }

    /// <summary>For text geometry: the layout whose glyphs it outlines, and where they are placed.</summary>
    internal CanvasTextLayout? Text { get; }
    internal Matrix3x2 TextTransform { get; }

    public static CanvasGeometry CreatePath(CanvasPathBuilder pathBuilder) =>
        new([.. pathBuilder.Figures], null, Matrix3x2.Identity);

    // No glyph outlines without a text engine: the geometry remembers the layout it stands for.
    public static CanvasGeometry CreateText(CanvasTextLayout textLayout) =>
        new([], textLayout, Matrix3x2.Identity);

    public CanvasGeometry Transform(Matrix3x2 transformMatrix) =>
        new([.. Figures.Select(figure => figure with { Points = [.. figure.Points.Select(point => Vector2.Transform(point, transformMatrix))] })],
            Text, TextTransform * transformMatrix);

    public void Dispose() { }
}

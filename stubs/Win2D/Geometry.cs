// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls. Paths are checked as Win2D checks them, but no figures are kept: nothing is
// rendered.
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

public sealed class CanvasPathBuilder : IDisposable
{
    private bool _figureOpen;

    public CanvasPathBuilder(ICanvasResourceCreator resourceCreator) { }

    // Win2D rejects a figure begun inside another, and lines or ends outside one; so does this.
    public void BeginFigure(Vector2 startPoint)
    {
        if (_figureOpen) throw new InvalidOperationException("A figure is already open.");
        _figureOpen = true;
    }

    public void AddLine(Vector2 endPoint)
    {
        if (!_figureOpen) throw new InvalidOperationException("No figure is open.");
    }

    public void EndFigure(CanvasFigureLoop figureLoop)
    {
        if (!_figureOpen) throw new InvalidOperationException("No figure is open.");
        _figureOpen = false;
    }

    public void Dispose() { }
}

public sealed class CanvasGeometry : IDisposable
{
    private CanvasGeometry() { }

    public static CanvasGeometry CreatePath(CanvasPathBuilder pathBuilder) => new();

    public static CanvasGeometry CreateText(CanvasTextLayout textLayout) => new();

    public CanvasGeometry Transform(Matrix3x2 transformMatrix) => new();

    public void Dispose() { }
}

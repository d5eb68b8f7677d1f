namespace SyvoDor.Models;

/// <summary>
/// Identifies a point in image pixel coordinates.
/// </summary>
public readonly record struct DrawingPoint(double X, double Y)
{
    /// <summary>
    /// Calculates the distance to another image point.
    /// </summary>
    public double Distance(DrawingPoint other) => Math.Sqrt(Math.Pow(X - other.X, 2) + Math.Pow(Y - other.Y, 2));
}

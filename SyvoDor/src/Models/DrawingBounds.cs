namespace SyvoDor.Models;

/// <summary>
/// Identifies an axis-aligned rectangle in image pixel coordinates.
/// </summary>
public readonly record struct DrawingBounds(double X, double Y, double Width, double Height);

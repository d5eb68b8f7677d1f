/*
 * Holds the four points that outline an arrowhead, plus an optional setback that defaults to zero.
 */
namespace SyvoDor.Models;

public readonly record struct DrawingArrowHead(
    DrawingPoint Tip,
    DrawingPoint Left,
    DrawingPoint Right,
    DrawingPoint Neck,
    double Setback = 0d);

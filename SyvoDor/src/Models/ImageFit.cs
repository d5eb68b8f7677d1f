/*
 * Holds the size and scale ViewingPolicy.Fit computes.
 */
namespace SyvoDor.Models;

/// <summary>
/// All zero when Fit rejects its input.
/// </summary>
public readonly record struct ImageFit(double Width, double Height, double Scale);

/*
 * Converts a scrollbar thumb drag into a scroll offset.
 */
namespace SyvoDor.Models;

public static class ThumbDragTarget
{
    /// <summary>Resolves a fixed pointer delta into a clamped scroll offset.</summary>
    public static double Resolve(double offset, double origin, double pointer, double maximum, double travel)
    {
        // The pointer's movement along the track is scaled by the ratio of maximum to travel. For
        // example, with an offset of 100, a 30-pixel move, a maximum of 1000 and a travel of 300,
        // the result is 200.
        if (!double.IsFinite(offset) || !double.IsFinite(origin) || !double.IsFinite(pointer) || !double.IsFinite(maximum) || !double.IsFinite(travel) || maximum <= 0 || travel <= 0)
            return 0;
        return Math.Clamp(offset + (pointer - origin) * maximum / travel, 0, maximum);
    }
}

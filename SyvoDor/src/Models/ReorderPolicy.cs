/*
 * Computes the index where a dragged item lands when it is dropped before or after a target.
 */
namespace SyvoDor.Models;

public static class ReorderPolicy
{
    public static int Destination(int from, int target, bool after, int count)
    {
        // Returns -1 for an empty list or an out-of-range index. Because the moved item is removed
        // first, later slots shift down: from 1, target 3, after gives 3.
        if ((uint)count <= 0 || (uint)from >= count || (uint)target >= count) return -1;
        var insertion = target + (after ? 1 : 0);
        return Math.Clamp(insertion > from ? insertion - 1 : insertion, 0, count - 1);
    }
}

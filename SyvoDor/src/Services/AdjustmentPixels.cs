/*
 * Bundles a pixel byte buffer and its width and height with a separate pair of source dimensions.
 */
using WinRT;

namespace SyvoDor.Services;

internal sealed record AdjustmentPixels(
    uint Width, uint Height, byte[] Pixels, int SourceWidth, int SourceHeight);

/*
 * Pairs packed background and text colours; high contrast replaces both with WindowsDefault,
 * otherwise the given values are kept.
 */
namespace SyvoDor.Models
{
    public readonly record struct NativeCaptionPalette(uint Background, uint Text)
    {
        public const uint WindowsDefault = 0xFFFFFFFF;

        /// <summary>
        /// Red lands in the low byte, so (1, 2, 3) gives 0x030201.
        /// </summary>
        public static uint ColorRef(byte red, byte green, byte blue) =>
            (uint)(red | (green << 8) | (blue << 16));

        public static NativeCaptionPalette Resolve(bool highContrast, uint background, uint text) =>
            highContrast
                ? new NativeCaptionPalette(WindowsDefault, WindowsDefault)
                : new NativeCaptionPalette(background, text);
    }
}

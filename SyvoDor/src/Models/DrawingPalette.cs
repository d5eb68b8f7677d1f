/*
 * Provides a fixed, read-only list of 64 named opaque colors in 0xAARRGGBB form. It also decides
 * whether a checkmark drawn over a swatch should be dark or light, based on the swatch color's
 * luminance.
 */
namespace SyvoDor.Models;

public static class DrawingPalette
{
    // The colors before this offset keep their swatch order and indices.
    // Eight vivid colors follow them, for 64 total.
    public const int VividStartIndex = 56;

    /// <summary>
    /// The entries run in rows of eight: grays, near-whites, light tints, pastels, mid tones, rich,
    /// deep and pure colors. An index is row × 8 + column, so Pure red sits at 7 × 8 = 56, which
    /// equals VividStartIndex.
    /// </summary>
    public static IReadOnlyList<DrawingColorPreset> Colors { get; } = Array.AsReadOnly<DrawingColorPreset>([
        new("White", 0xffffffff),
        new("Cloud", 0xffe5e7eb),
        new("Silver", 0xffcbd5e1),
        new("Gray", 0xff94a3b8),
        new("Slate", 0xff64748b),
        new("Graphite", 0xff334155),
        new("Ink", 0xff172a3a),
        new("Black", 0xff000000),
        new("Rose white", 0xfffff1f2),
        new("Peach white", 0xfffff7ed),
        new("Cream", 0xfffefce8),
        new("Mint white", 0xfff0fdf4),
        new("Ice", 0xffecfeff),
        new("Sky white", 0xffeff6ff),
        new("Lavender white", 0xfff5f3ff),
        new("Blush white", 0xfffdf2f8),
        new("Light rose", 0xfffecdd3),
        new("Light peach", 0xfffed7aa),
        new("Light yellow", 0xfffef08a),
        new("Light mint", 0xffbbf7d0),
        new("Light aqua", 0xffa5f3fc),
        new("Light sky", 0xffbfdbfe),
        new("Light lavender", 0xffddd6fe),
        new("Light pink", 0xfffbcfe8),
        new("Rose", 0xfffda4af),
        new("Peach", 0xfffdba74),
        new("Lemon", 0xfffde047),
        new("Mint", 0xff86efac),
        new("Aqua", 0xff67e8f9),
        new("Sky", 0xff93c5fd),
        new("Lavender", 0xffc4b5fd),
        new("Pink", 0xfff9a8d4),
        new("Coral", 0xfff15d6d),
        new("Amber", 0xffffba35),
        new("Gold", 0xfffacc15),
        new("Green", 0xff48a96a),
        new("Cyan", 0xff16a6e8),
        new("Blue", 0xff2979f2),
        new("Violet", 0xff9568dd),
        new("Fuchsia", 0xffec4899),
        new("Rich red", 0xffdc2626),
        new("Rich orange", 0xffea580c),
        new("Ochre", 0xffca8a04),
        new("Emerald", 0xff16a34a),
        new("Teal", 0xff0891b2),
        new("Royal blue", 0xff2563eb),
        new("Purple", 0xff7c3aed),
        new("Rich pink", 0xffdb2777),
        new("Deep red", 0xff7f1d1d),
        new("Rust", 0xff7c2d12),
        new("Brown", 0xff713f12),
        new("Forest", 0xff14532d),
        new("Deep teal", 0xff164e63),
        new("Navy", 0xff1e3a8a),
        new("Deep purple", 0xff4c1d95),
        new("Plum", 0xff831843),
        new("Pure red", 0xffff0000),
        new("Pure orange", 0xffff8000),
        new("Pure yellow", 0xffffff00),
        new("Pure green", 0xff00ff00),
        new("Pure cyan", 0xff00ffff),
        new("Pure blue", 0xff0000ff),
        new("Pure violet", 0xff8000ff),
        new("Pure magenta", 0xffff00ff),
    ]);

    /// <summary>
    /// This computes the sRGB relative luminance and compares it with 0.179, the level at which
    /// black and white give equal contrast: solving (L + 0.05) / 0.05 = 1.05 / (L + 0.05) gives L ≈
    /// 0.179. Pure yellow scores 0.2126 + 0.7152 = 0.928, so it gets a dark checkmark. Pure blue
    /// scores 0.0722, so it gets a light one.
    /// </summary>
    public static bool UseDarkCheckmark(uint color)
    {
        static double Linear(uint channel)
        {
            var value = channel / 255d;
            // This is the piecewise sRGB decoding curve. Values up to 0.04045 are on the linear
            // segment, and the rest follow the 2.4 power curve.
            return value <= 0.04045 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
        }

        // The shifts pick out red (bits 16–23), green and blue. The alpha byte does not affect the
        // result.
        return (0.2126 * Linear((color >> 16) & 0xff))
            + (0.7152 * Linear((color >> 8) & 0xff))
            + (0.0722 * Linear(color & 0xff)) > 0.179;
    }
}

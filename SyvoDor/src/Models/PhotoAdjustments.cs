/*
 * Turns normalized slider values into a per-pixel BGRA color transform. Apply validates, copies
 * the input, builds a 256-entry exposure lookup table through sRGB linearization, then for each
 * pixel applies tone offsets, contrast, white balance and saturation before clamping each channel
 * back to a byte.
 */
using System.Numerics;

namespace SyvoDor.Models;

/// <summary>
/// Describes photo adjustments as normalized slider values.
/// </summary>
public sealed record PhotoAdjustments(
    double Exposure = 0,
    double Brightness = 0,
    double Contrast = 0,
    double Highlights = 0,
    double Shadows = 0,
    double Saturation = 0,
    double Vibrance = 0,
    double Warmth = 0,
    double Tint = 0)
{
    /// <summary>
    /// All nine values are zero here, and record value equality against this instance lets Apply
    /// skip the pixel loop.
    /// </summary>
    public static PhotoAdjustments Original { get; } = new();

    /// <summary>
    /// Validates that every adjustment is finite and within its documented range.
    /// </summary>
    public void Validate()
    {
        // Exposure allows ±2 while every other slider allows ±1, and NaN or infinity fails either
        // test.
        if (!double.IsFinite(Exposure) || Math.Abs(Exposure) > 2 ||
            new[] { Brightness, Contrast, Highlights, Shadows, Saturation, Vibrance, Warmth, Tint }
                .Any(value => !double.IsFinite(value) || Math.Abs(value) > 1))
        {
            throw new ArgumentException("Choose adjustments within the slider ranges.");
        }
    }

    /// <summary>
    /// Applies these adjustments to BGRA pixel data.
    /// </summary>
    public byte[] Apply(byte[] original, CancellationToken cancellation = default)
    {
        Validate();
        if (original.Length % 4 != 0) throw new ArgumentException("Expected BGRA image pixels.");
        // The clone carries the alpha byte at offset + 3 through untouched, since the loop only
        // rewrites bytes 0 to 2 and reads from the original.
        var corrected = (byte[])original.Clone();
        if (this == Original) return corrected;

        var levels = new double[256];
        // Each exposure unit doubles linear light, so Exposure 1 maps index 128 to linear ≈0.216,
        // then 0.432, then re-encodes to ≈0.689, about 176.
        var exposure = Math.Pow(2, Exposure);
        for (var index = 0; index < levels.Length; index++)
        {
            var value = index / 255.0;
            var linearLight = value <= 0.04045 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
            linearLight *= exposure;
            // With zero exposure the table is the identity, which avoids decode and encode
            // round-off.
            levels[index] = Exposure == 0
                ? value
                : linearLight <= 0.0031308
                    ? linearLight * 12.92
                    : 1.055 * Math.Pow(linearLight, 1 / 2.4) - 0.055;
        }

        // Contrast from -1 to 1 gives a factor from 0.5 to 2 that stretches each channel around
        // mid-grey 0.5.
        var contrast = Math.Pow(2, Contrast);
        for (var offset = 0; offset < corrected.Length; offset += 4)
        {
            // Offsets step by 4, so this checks cancellation once every 16384 pixels.
            if ((offset & 0xffff) == 0) cancellation.ThrowIfCancellationRequested();
            var blue = levels[original[offset]];
            var green = levels[original[offset + 1]];
            var red = levels[original[offset + 2]];
            var luminance = 0.2126 * red + 0.7152 * green + 0.0722 * blue;
            // Shadows weigh most on dark pixels through (1 - luminance)², and highlights on bright
            // ones through luminance².
            var toneOffset = Brightness * 0.25
                + Shadows * 0.4 * Math.Pow(1 - luminance, 2)
                + Highlights * 0.4 * luminance * luminance;
            // Warmth raises red and lowers blue equally, while Tint pulls green against red and
            // blue.
            red = (red + toneOffset - 0.5) * contrast + 0.5 + Warmth * 0.12 + Tint * 0.04;
            green = (green + toneOffset - 0.5) * contrast + 0.5 - Tint * 0.08;
            blue = (blue + toneOffset - 0.5) * contrast + 0.5 - Warmth * 0.12 + Tint * 0.04;
            luminance = 0.2126 * red + 0.7152 * green + 0.0722 * blue;
            var chroma = Math.Clamp(Math.Max(red, Math.Max(green, blue))
                - Math.Min(red, Math.Min(green, blue)), 0, 1);
            // Vibrance fades out as chroma nears 1, so already colorful pixels gain less than
            // muted ones.
            var saturation = (1 + Saturation) * (1 + Vibrance * (1 - chroma));
            red = luminance + (red - luminance) * saturation;
            green = luminance + (green - luminance) * saturation;
            blue = luminance + (blue - luminance) * saturation;
            corrected[offset + 2] = Channel(red);
            corrected[offset + 1] = Channel(green);
            corrected[offset] = Channel(blue);
        }

        return corrected;
    }

    private static byte Channel(double value) =>
        (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);
}

/*
 * Holds the screenshot hotkey, capture mode and save folder, and turns stored JSON into options.
 * Any null, unparseable or invalid input falls back to Default. Shortcut builds the display text
 * for the hotkey from the modifier bits and the key code. CaptureRegion converts a drag rectangle
 * drawn over a scaled view into pixel bounds on the captured image.
 */
namespace SyvoDor.Models;

using System.Text.Json;

public sealed record ScreenshotOptions(bool Enabled, uint Modifiers, uint Key, string Mode, string Folder)
{
    /// <summary>
    /// By the labels in Shortcut, the default modifiers 0x0003 are Alt and Ctrl.
    /// </summary>
    public static ScreenshotOptions Default => new(
        true,
        0x0003,
        0x53,
        "Region",
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
            "SyvoDor",
            "Screenshots"));

    public static bool ValidKey(uint key) => key is >= 0x41 and <= 0x5A or >= 0x70 and <= 0x7A or 0x2C;
    public static bool ValidSingleKey(uint key) => key is >= 0x70 and <= 0x7A or 0x2C;

    /// <summary>
    /// Modifier values 3, 5, 6 and 7 are the combinations with at least two of the three bits set.
    /// No modifier at all is allowed only for function keys and Print Screen. The folder must be an
    /// absolute drive-letter path, because the second character must be ':'.
    /// </summary>
    public bool IsValid =>
        ((Modifiers is 0x0003 or >= 0x0005 and <= 0x0007) || (Modifiers == 0 && ValidSingleKey(Key))) &&
        ValidKey(Key) &&
        Mode is "Region" or "Window" or "Desktop" &&
        !string.IsNullOrWhiteSpace(Folder) &&
        Folder.Length <= 180 &&
        Path.IsPathFullyQualified(Folder) &&
        Folder.Length > 2 &&
        Folder[1] == ':';

    public string Shortcut => (Modifiers.HasFlagBits(0x0002) ? "Ctrl+" : "") +
        (Modifiers.HasFlagBits(0x0001) ? "Alt+" : "") +
        (Modifiers.HasFlagBits(0x0004) ? "Shift+" : "") +
        (Key == 0x2C ? "Print Screen" : Key is >= 0x70 ? $"F{Key - 0x6F}" : ((char)Key).ToString());

    public static ScreenshotOptions Parse(string? json)
    {
        try
        {
            // A null string is deserialized as the literal "null", which yields a null result and
            // therefore Default.
            var options = JsonSerializer.Deserialize<ScreenshotOptions>(json ?? "null");
            return options is not null && options.IsValid ? options : Default;
        }
        catch (Exception exception) when (exception is JsonException or ArgumentException or NotSupportedException)
        {
            return Default;
        }
    }
}

internal static class ScreenshotBits
{
    /// <summary>
    /// Returns true if any bit of flag is set, not only if all of them are.
    /// </summary>
    internal static bool HasFlagBits(this uint value, uint flag) => (value & flag) != 0;
}

public readonly record struct CaptureRegion(int X, int Y, int Width, int Height)
{
    public static CaptureRegion FromDrag(double x1, double y1, double x2, double y2, double viewWidth, double viewHeight, int width, int height)
    {
        static double Snap(double value)
        {
            var rounded = Math.Round(value);
            // Equal drag coordinates can land just either side of an integer
            // because of floating-point rescaling. Do not let that tiny noise
            // alter the captured pixel coordinates.
            return Math.Abs(value - rounded) < 0.0000001 ? rounded : value;
        }

        // Zero or negative sizes and any non-finite input give an empty region at the origin.
        if (viewWidth <= 0 || viewHeight <= 0 || width <= 0 || height <= 0 || !new[] { x1, y1, x2, y2, viewWidth, viewHeight }.All(double.IsFinite))
            return default;
        // Left and top round down and right and bottom round up, so partly covered pixels are
        // included. With a 100-wide view, a 200-pixel image and a drag from 10.2 to 20.3, left is
        // 20, right is 41 and the width is 21.
        int left = (int)Math.Floor(Snap(Math.Clamp(Math.Min(x1, x2) / viewWidth, 0, 1) * width));
        int top = (int)Math.Floor(Snap(Math.Clamp(Math.Min(y1, y2) / viewHeight, 0, 1) * height));
        int right = (int)Math.Ceiling(Snap(Math.Clamp(Math.Max(x1, x2) / viewWidth, 0, 1) * width));
        int bottom = (int)Math.Ceiling(Snap(Math.Clamp(Math.Max(y1, y2) / viewHeight, 0, 1) * height));
        return new(left, top, right - left, bottom - top);
    }
}

using System.Security.Cryptography;

namespace SyvoDor.Services;

/// <summary>One captured screen frame: its position, size and pixel data.</summary>
internal sealed record ScreenshotFrame(int Left, int Top, int Width, int Height, byte[] Pixels);

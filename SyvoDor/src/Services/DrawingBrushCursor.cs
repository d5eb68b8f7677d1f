using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.UI.Input;
using SyvoDor.Models;

namespace SyvoDor.Services;

/// <summary>
/// Turns a <see cref="DrawingBrushTip"/> into the cursor the drawing canvas shows over the image.
/// XAML has no public way to take a cursor made of pixels, so the tip becomes a Win32 cursor and is
/// handed over through the Windows App SDK's IInputCursorStaticsInterop.CreateFromHCursor, which
/// copies it; the Win32 handle is destroyed at once. Failures surface as Win32Exception or
/// COMException (both ExternalException), on which the editor falls back to the arrow.
/// </summary>
internal static class DrawingBrushCursor
{
    // IInputCursorStaticsInterop (microsoft.ui.input.inputcursor.interop.h), implemented by the
    // InputCursor activation factory.
    private static readonly Guid StaticsInterop = new("ac6f5065-90c4-46ce-beb7-05e138e54117");

    internal static InputCursor Create(DrawingBrushTip tip)
    {
        ArgumentNullException.ThrowIfNull(tip);
        if (tip.Size <= 0 || tip.Pixels.Length != tip.Size * tip.Size * 4)
            throw new ArgumentException("The brush tip's pixels don't match its size.", nameof(tip));
        var handle = CreateCursor(tip);
        try
        {
            return FromHandle(handle);
        }
        finally
        {
            // CreateFromHCursor keeps its own copy.
            DestroyIcon(handle);
        }
    }

    /// <summary>
    /// The tip is premultiplied BGRA; a Win32 cursor takes its colour straight, so each channel is
    /// divided back out of its alpha. The monochrome mask is all zero: the alpha channel decides.
    /// </summary>
    private static nint CreateCursor(DrawingBrushTip tip)
    {
        var size = tip.Size;
        var straight = new byte[tip.Pixels.Length];
        for (var offset = 0; offset < straight.Length; offset += 4)
        {
            var alpha = tip.Pixels[offset + 3];
            straight[offset + 3] = alpha;
            if (alpha == 0) continue;
            for (var channel = 0; channel < 3; channel++)
                straight[offset + channel] = (byte)Math.Min(255, tip.Pixels[offset + channel] * 255 / alpha);
        }

        var header = new BitmapInfoHeader
        {
            Size = (uint)Marshal.SizeOf<BitmapInfoHeader>(),
            Width = size,
            // A negative height makes the bitmap top-down, the tip's row order.
            Height = -size,
            Planes = 1,
            BitCount = 32,
        };
        var color = CreateDIBSection(0, ref header, 0, out var bits, 0, 0);
        if (color == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
        // Rows of a monochrome bitmap are padded to 16 bits.
        var mask = CreateBitmap(size, size, 1, 1, new byte[(size + 15) / 16 * 2 * size]);
        try
        {
            if (mask == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
            Marshal.Copy(straight, 0, bits, straight.Length);
            var info = new IconInfo { IsIcon = false, HotspotX = (uint)tip.Hotspot, HotspotY = (uint)tip.Hotspot, Mask = mask, Color = color };
            var cursor = CreateIconIndirect(ref info);
            if (cursor == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
            return cursor;
        }
        finally
        {
            // The cursor holds copies of both bitmaps.
            DeleteObject(color);
            if (mask != 0) DeleteObject(mask);
        }
    }

    private static InputCursor FromHandle(nint cursor)
    {
        const string runtimeClass = "Microsoft.UI.Input.InputCursor";
        Marshal.ThrowExceptionForHR(WindowsCreateString(runtimeClass, runtimeClass.Length, out var name));
        nint factory = 0, result = 0;
        try
        {
            var iid = StaticsInterop;
            Marshal.ThrowExceptionForHR(RoGetActivationFactory(name, ref iid, out factory));
            // CreateFromHCursor follows IInspectable's six methods in the interface's table.
            var method = Marshal.ReadIntPtr(Marshal.ReadIntPtr(factory), 6 * IntPtr.Size);
            var create = Marshal.GetDelegateForFunctionPointer<CreateFromHCursor>(method);
            Marshal.ThrowExceptionForHR(create(factory, cursor, out result));
            return WinRT.MarshalInspectable<InputCursor>.FromAbi(result);
        }
        finally
        {
            if (result != 0) Marshal.Release(result);
            if (factory != 0) Marshal.Release(factory);
            WindowsDeleteString(name);
        }
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int CreateFromHCursor(nint self, nint cursor, out nint result);

    [StructLayout(LayoutKind.Sequential)]
    private struct BitmapInfoHeader
    {
        public uint Size;
        public int Width;
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public uint Compression;
        public uint SizeImage;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public uint ClrUsed;
        public uint ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct IconInfo
    {
        [MarshalAs(UnmanagedType.Bool)] public bool IsIcon;
        public uint HotspotX;
        public uint HotspotY;
        public nint Mask;
        public nint Color;
    }

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern nint CreateDIBSection(nint dc, ref BitmapInfoHeader header, uint usage, out nint bits, nint section, uint offset);

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern nint CreateBitmap(int width, int height, uint planes, uint bitsPerPixel, byte[] bits);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(nint handle);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern nint CreateIconIndirect(ref IconInfo info);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(nint handle);

    [DllImport("combase.dll", CharSet = CharSet.Unicode)]
    private static extern int WindowsCreateString(string source, int length, out nint result);

    [DllImport("combase.dll")]
    private static extern int WindowsDeleteString(nint value);

    [DllImport("combase.dll")]
    private static extern int RoGetActivationFactory(nint activatableClassId, ref Guid iid, out nint factory);
}

/*
 * Captures screen pixels through GDI, optionally clipped to the active window, crops a selected
 * rectangle and writes it out as a PNG. A hotkey class routes a registered global shortcut to a
 * capture action through a window subclass. An import helper registers a folder as a library
 * source and then syncs it. Desktop produces a ScreenshotFrame of BGRA bytes, Crop cuts a region
 * out of that frame, and SaveAsync runs the crop and then the encode. A ScreenshotHotkey is
 * attached when it is constructed, is configured through Apply, and must be disposed to detach it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SyvoDor.Models;

namespace SyvoDor.Services
{
    internal static class ScreenshotCapture
    {
        [DllImport("user32.dll", EntryPoint="GetForegroundWindow")] internal static extern nint GetForegroundWindow();
        [DllImport("user32.dll", EntryPoint="GetSystemMetrics")] private static extern int GetSystemMetrics(int index);
        [DllImport("user32.dll", EntryPoint="GetDC")] private static extern nint GetDC(nint hwnd);
        [DllImport("user32.dll", EntryPoint="ReleaseDC")] private static extern int ReleaseDC(nint hwnd, nint dc);
        [DllImport("user32.dll", EntryPoint="GetWindowRect")] private static extern bool GetWindowRect(nint hwnd, out NativeRect rect);
        [DllImport("dwmapi.dll", EntryPoint="DwmGetWindowAttribute")] private static extern int DwmGetWindowAttribute(nint hwnd, int attribute, out NativeRect rect, int size);
        [DllImport("gdi32.dll", EntryPoint="CreateCompatibleDC")] private static extern nint CreateCompatibleDC(nint dc);
        [DllImport("gdi32.dll", EntryPoint="CreateCompatibleBitmap")] private static extern nint CreateCompatibleBitmap(nint dc, int width, int height);
        [DllImport("gdi32.dll", EntryPoint="SelectObject")] private static extern nint SelectObject(nint dc, nint obj);
        [DllImport("gdi32.dll", EntryPoint="DeleteDC")] private static extern bool DeleteDC(nint dc);
        [DllImport("gdi32.dll", EntryPoint="DeleteObject")] private static extern bool DeleteObject(nint obj);
        [DllImport("gdi32.dll", EntryPoint="BitBlt")] private static extern bool BitBlt(nint dc, int x, int y, int width, int height, nint source, int sourceX, int sourceY, uint operation);
        [DllImport("gdi32.dll", EntryPoint="GetDIBits")] private static extern int GetDIBits(nint dc, nint bitmap, uint start, uint lines, [Out] byte[] pixels, ref BitmapInfo info, uint usage);

        /// <summary>
        /// Returns the capture origin and size in desktop coordinates together with top-down BGRA
        /// pixels, 4 bytes per pixel. With a nonzero handle, the area is the intersection of the
        /// desktop bounds and that window's rectangle.
        /// </summary>
        internal static ScreenshotFrame Desktop(nint activeWindow = 0)
        {
            // These four metrics give the origin and size that are used as they stand when no
            // window is supplied.
            int x = GetSystemMetrics(76), y = GetSystemMetrics(77), width = GetSystemMetrics(78), height = GetSystemMetrics(79);
            if (activeWindow != 0)
            {
                // The DWM attribute query is tried first, and GetWindowRect is used only when that
                // query returns nonzero. The capture fails only if both calls fail.
                if (DwmGetWindowAttribute(activeWindow, 9, out NativeRect window, Marshal.SizeOf<NativeRect>()) != 0 && !GetWindowRect(activeWindow, out window)) throw new IOException("The active window could not be captured.");
                // Intersection example: a desktop at 0,0 sized 1920x1080 and a window with Left
                // -10, Top 100, Right 800, Bottom 1200 give right 800 and bottom 1080. Then x is 0
                // and y is 100, so the width is 800 and the height 980. A window lying fully off
                // the desktop yields a zero or negative size, which the check below rejects.
                int right = Math.Min(x + width, window.Right), bottom = Math.Min(y + height, window.Bottom);
                x = Math.Max(x, window.Left);
                y = Math.Max(y, window.Top);
                width = right - x;
                height = bottom - y;
            }
            // The pixel count is capped at 100,000,000, so the buffer below stays at or under
            // 400,000,000 bytes. The long multiply keeps this check itself from overflowing int.
            if (width <= 0 || height <= 0 || (long)width * height > 100_000_000) throw new IOException("This display area is too large or unavailable for capture.");
            // Handles start at zero so the finally block releases only what was actually obtained.
            nint desktop = 0, target = 0, bitmap = 0, previous = 0;
            try
            {
                desktop = GetDC(0);
                if (desktop == 0) throw new IOException("The desktop is unavailable.");
                target = CreateCompatibleDC(desktop);
                bitmap = CreateCompatibleBitmap(desktop, width, height);
                if (target == 0 || bitmap == 0) throw new IOException("Screenshot memory could not be allocated.");
                previous = SelectObject(target, bitmap);
                // A failed SelectObject can return either zero or -1, and both abort before the
                // copy.
                if (previous == 0 || previous == -1 || !BitBlt(target, 0, 0, width, height, desktop, x, y, unchecked(0x00CC0020 | 0x40000000))) throw new IOException("Windows could not capture this screen. Protected content may not be capturable.");
                // The bitmap is deselected before GetDIBits reads it. Resetting previous stops the
                // finally block from selecting it a second time.
                SelectObject(target, previous);
                previous = 0;
                // A negative height requests top-down rows, so row 0 of the array is the top of
                // the captured area, which matches the row arithmetic in Crop.
                var info = new BitmapInfo { Size=40, Width=width, Height=-height, Planes=1, BitCount=32 };
                var pixels = new byte[checked(width*height*4)];
                if (GetDIBits(target, bitmap, 0, (uint)height, pixels, ref info, 0) != height) throw new IOException("Screenshot pixels could not be read.");
                // Only the fourth byte of each pixel is overwritten, which makes every pixel fully
                // opaque.
                for (int i=3;i<pixels.Length;i+=4) pixels[i]=255;
                return new(x, y, width, height, pixels);
            }
            finally
            {
                if (previous != 0 && target != 0) SelectObject(target, previous);
                if (bitmap != 0) DeleteObject(bitmap);
                if (target != 0) DeleteDC(target);
                if (desktop != 0) ReleaseDC(0, desktop);
            }
        }

        /// <summary>
        /// Copies a rectangle out of a frame row by row and returns its pixels in the same 4-byte
        /// layout. The region is relative to the frame's top-left corner, not to desktop
        /// coordinates.
        /// </summary>
        internal static byte[] Crop(ScreenshotFrame frame, CaptureRegion region)
        {
            // Throws for empty, negative or out-of-bounds regions, and for a pixel array whose
            // length does not match the frame size. Long arithmetic keeps the bounds sums from
            // overflowing.
            if (region.Width<1||region.Height<1||region.X<0||region.Y<0||region.X+(long)region.Width>frame.Width||region.Y+(long)region.Height>frame.Height||frame.Pixels.Length != (long)frame.Width*frame.Height*4) throw new ArgumentException("Invalid screenshot selection.");
            var result=new byte[checked(region.Width*region.Height*4)];
            // Each row is one contiguous copy. For a 1920-wide frame and a region at X 10, Y 5,
            // row 0 starts at source byte (5*1920+10)*4 = 38440 and at byte 0 of the result.
            for (int y=0;y<region.Height;y++) Buffer.BlockCopy(frame.Pixels, ((region.Y+y)*frame.Width+region.X)*4, result, y*region.Width*4, region.Width*4);
            return result;
        }

        // Cropping is CPU-bound for large displays, so it runs off the UI thread.
        internal static async Task<string> SaveAsync(ScreenshotFrame frame, CaptureRegion region, string folder)
        {
            // A relative folder is resolved against the current directory.
            folder = Path.GetFullPath(folder);
            var pixels = await Task.Run(() => Crop(frame, region));
            Directory.CreateDirectory(folder);
            // Local time to the millisecond plus a new GUID keeps names distinct even when two
            // captures land in the same millisecond.
            var destination = Path.Combine(folder, $"Screenshot {DateTime.Now:yyyy-MM-dd HH.mm.ss.fff}-{Guid.NewGuid():N}.png");
            var temporary = destination + ".tmp";
            try
            {
                // CreateNew throws if the temporary name already exists. The empty file is created
                // because the storage call opens an existing path rather than creating one.
                using(new FileStream(temporary, FileMode.CreateNew)){}
                var storage = await Windows.Storage.StorageFile.GetFileFromPathAsync(temporary);
                using (var stream = await storage.OpenAsync(Windows.Storage.FileAccessMode.ReadWrite))
                {
                    var encoder = await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId, stream);
                    encoder.SetPixelData(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8, Windows.Graphics.Imaging.BitmapAlphaMode.Ignore, (uint) region.Width, (uint) region.Height, 96, 96, pixels);
                    await encoder.FlushAsync();
                }
                // The PNG is written under the temporary name and moved into place only after
                // encoding finishes, so the destination name only ever holds a complete file. If
                // any earlier step fails, the finally block removes the temporary file.
                File.Move(temporary,destination);
                return destination;
            }
            finally { if(File.Exists(temporary)) File.Delete(temporary);}
        }

        [StructLayout(LayoutKind.Sequential)] private struct NativeRect { public int Left,Top,Right,Bottom; }
        [StructLayout(LayoutKind.Sequential)] private struct BitmapInfo { public uint Size; public int Width, Height; public ushort Planes, BitCount; public uint Compression, SizeImage; public int XPelsPerMeter, YPelsPerMeter; public uint ClrUsed, ClrImportant; }
    }

    // RegisterHotKey requires a Win32 message loop, so this installs a window
    // subclass and dispatches WM_HOTKEY to the capture callback.
    internal sealed class ScreenshotHotkey:IDisposable
    {
        private readonly nint _window;
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable while the subclass
        /// is installed. Removal must pass this same instance.
        /// </summary>
        private readonly SubclassProc _callback;
        private readonly Action _capture;
        /// <summary>
        /// Holds the currently registered hotkey id, or 0 when none is registered. Dispatch ignores
        /// hotkey messages while it is 0.
        /// </summary>
        private int _id;
        /// <summary>
        /// Holds the last options accepted by Apply, used to skip re-registering when the modifiers
        /// and key are unchanged.
        /// </summary>
        private SyvoDor.Models.ScreenshotOptions? _active;
        private bool _disposed;
        private readonly int _baseId;
        private readonly nuint _subclassId; // unique per windows
        internal int RegistrationId=>_id;

        [DllImport("user32.dll", EntryPoint="RegisterHotKey", SetLastError=true)] private static extern bool RegisterHotKey(nint hwnd,int id,uint modifiers,uint key);
        [DllImport("user32.dll", EntryPoint="UnregisterHotKey")] private static extern bool UnregisterHotKey(nint hwnd,int id);
        [DllImport("comctl32.dll", EntryPoint="SetWindowSubclass")] private static extern bool SetWindowSubclass(nint hwnd, SubclassProc proc, nuint id, nuint data);
        [DllImport("comctl32.dll", EntryPoint="RemoveWindowSubclass")] private static extern bool RemoveWindowSubclass(nint hwnd,SubclassProc proc,nuint id);
        [DllImport("comctl32.dll", EntryPoint="DefSubclassProc")] private static extern nint DefSubclassProc(nint hwnd,uint message,nuint wParam,nint lParam);

        internal ScreenshotHotkey(Microsoft.UI.Xaml.Window window,Action capture, int slot=0)
        {
            // Each slot owns two consecutive hotkey ids and its own subclass id, so several
            // instances can attach to one window without clashing.
            _baseId=21_315+slot*2;
            _subclassId=(nuint)(0x4E4D5343+slot);
            _window=WinRT.Interop.WindowNative.GetWindowHandle(window);
            _capture=capture;
            _callback=Dispatch;
            if(!SetWindowSubclass(_window,_callback,_subclassId,0))throw new InvalidOperationException("Screenshot shortcut could not be attached.");
        }
        /// <summary>
        /// Returns false when the instance is disposed, when the options are invalid, or when
        /// registration fails.
        /// </summary>
        internal bool Apply(SyvoDor.Models.ScreenshotOptions options)
        {
            if (_disposed || !options.IsValid) return false;
            // Disabling unregisters any current hotkey, still records the options, and reports
            // success.
            if (!options.Enabled) { if (_id!=0) UnregisterHotKey(_window,_id); _id=0; _active=options; return true; }
            if (_id!=0 && _active?.Modifiers==options.Modifiers && _active.Key==options.Key) { _active=options; return true; }
            // MOD_NOREPEAT prevents one held key from emitting a burst while the
            // rectangle selector is already open.
            var next=_id==_baseId ? _baseId+1 : _baseId;
            // The new id is registered before the old one is removed, and ids alternate between
            // the slot's two values so both can exist at once. If registration fails, the old
            // shortcut stays active.
            if (!RegisterHotKey(_window,next,options.Modifiers|0x4000,options.Key)) return false;
            if (_id!=0) UnregisterHotKey(_window, _id);
            _id=next;
            _active=options;
            return true;
        }
        private nint Dispatch(nint hwnd,uint message,nuint wParam,nint lParam,nuint id,nuint data)
        {
            // A handled hotkey message returns 0. All other messages, and a hotkey whose callback
            // throws, go on to the default subclass procedure.
            try { if (!_disposed && message==0x0312 /* WM_HOTKEY */ && (int)wParam==_id && _id!=0) { _capture(); return 0; } }
            // An unhandled callback exception can terminate an otherwise idle
            // desktop process; report nothing because this is a background
            // notification surface and avoid owning a logger/UI thread here.
            catch { }
            return DefSubclassProc(hwnd,message,wParam,lParam);
        }
        /// <summary>
        /// Safe to call more than once. After disposal, Apply returns false and Dispatch no longer
        /// invokes the capture action.
        /// </summary>
        public void Dispose() { if (_disposed) return; _disposed=true; if (_id!=0) UnregisterHotKey(_window,_id); RemoveWindowSubclass(_window,_callback,_subclassId); _id=0; }
        private delegate nint SubclassProc(nint hwnd,uint message,nuint wParam,nint lParam,nuint id,nuint data);
    }

    internal static class ScreenshotLibraryImport
    {
        /// <summary>
        /// Registers the folder as a source unless existingSource is given, then syncs that source.
        /// The library identity is checked before the add and again before the sync.
        /// </summary>
        internal static async Task AddAsync(
            string folder, string? expectedLibrary, Func<Task<string>> identity,
            Func<string[], Task<string>> run, string? existingSource = null, string? sourceName = null)
        {
            // A null expected identity is treated as a mismatch.
            if(expectedLibrary == null || await identity() != expectedLibrary) throw new InvalidOperationException("Library identity changed.");
            var id=existingSource;
            if(id == null)
            {
                // The CLI output must be JSON with a string sourceId. The --name argument is added
                // only when sourceName is given.
                using var document=JsonDocument.Parse(await run(sourceName == null
                    ? ["source","add",folder,"--json"]
                    : ["source","add",folder,"--name",sourceName,"--json"]));
                id=document.RootElement.GetProperty("sourceId").GetString();
            }
            // Whether it was newly returned or supplied as existingSource, the id must parse as a
            // GUID before it is passed to sync.
            if(!Guid.TryParse(id,out _)) throw new InvalidOperationException("Invalid screenshot source identity.");
            if(await identity() != expectedLibrary) throw new InvalidOperationException("Library identity changed.");
            await run(["sync",id!,"--no-input"]);
        }

        internal static async Task AddLocalFolderAsync(string folder, CancellationToken cancellation)
        {
            using var bridge=new LibraryBridge(true);
            // Each identity lookup opens its own bridge and disposes it after reading libraryId.
            async Task<string> Id(){using var identity=new LibraryBridge(true);return (await identity.CallAsync<JsonElement>(new("identity"),cancellation)).GetProperty("libraryId").GetString()!;}
            // The first call supplies the expected identity, and Id itself is passed in for the
            // later rechecks. The folder is converted to a WSL path, and CLI progress output is
            // discarded.
            await AddAsync(LibraryBridge.ToWslPath(folder),await Id(),Id,arguments=>bridge.RunCliAsync(arguments,_=>{},cancellation));
        }
    }
}

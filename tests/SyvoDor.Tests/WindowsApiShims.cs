// Test-only compile shims, not the Windows APIs: Native.cs and PeopleModels.cs name these Windows
// App SDK / WinRT types (screen capture, PNG encoding, window handles, face crop thumbnails), which
// don't exist on net10.0. With them those app files link here, so the tests drive the library code
// beside them (ScreenshotLibraryImport, PeopleScanOptions, PeopleScanProgress); no test reaches a
// shim, and the members that would do Windows work throw.
namespace Microsoft.UI.Xaml
{
    public class Window;
}

namespace Microsoft.UI.Xaml.Media.Imaging
{
    public enum BitmapCreateOptions { None, IgnoreImageCache }

    public sealed class BitmapImage
    {
        public int DecodePixelWidth { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
        public Uri? UriSource { get; set; }
    }
}

namespace WinRT.Interop
{
    public static class WindowNative
    {
        public static nint GetWindowHandle(object window) => throw new PlatformNotSupportedException();
    }
}

namespace Windows.Storage
{
    public enum FileAccessMode { Read, ReadWrite }

    public sealed class StorageFile
    {
        public static Task<StorageFile> GetFileFromPathAsync(string path) => throw new PlatformNotSupportedException();
        public Task<IDisposable> OpenAsync(FileAccessMode mode) => throw new PlatformNotSupportedException();
    }
}

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat { Bgra8 }
    public enum BitmapAlphaMode { Ignore }

    public sealed class BitmapEncoder
    {
        public static Guid PngEncoderId => throw new PlatformNotSupportedException();
        public static Task<BitmapEncoder> CreateAsync(Guid encoder, IDisposable stream) => throw new PlatformNotSupportedException();
        public void SetPixelData(BitmapPixelFormat format, BitmapAlphaMode alpha, uint width, uint height, double dpiX, double dpiY, byte[] pixels) =>
            throw new PlatformNotSupportedException();
        public Task FlushAsync() => throw new PlatformNotSupportedException();
    }
}

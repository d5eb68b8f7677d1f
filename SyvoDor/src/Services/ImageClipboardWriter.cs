using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;

namespace SyvoDor.Services;

/// <summary>Puts an encoded PNG on the Windows clipboard.</summary>
internal static class ImageClipboardWriter
{
    /// <summary>
    /// Offers the image as "PNG", which keeps transparency and is what PhotoClipboardService reads
    /// first, and as the standard bitmap for every other app. isCurrent is asked last, just before
    /// the clipboard changes, so a request the caller has abandoned changes nothing and returns
    /// false. persist (by default Clipboard.Flush) renders the data at once: the image then stays on
    /// the clipboard after the caller disposes the stream or the app closes. Tests pass their own
    /// writer and persist.
    /// </summary>
    internal static async Task<bool> WriteAsync(IRandomAccessStream png, string name, Func<bool> isCurrent,
        Func<DataPackage, Task>? writer = null, Func<Task>? persist = null)
    {
        ArgumentNullException.ThrowIfNull(png);
        ArgumentNullException.ThrowIfNull(isCurrent);
        png.Seek(0);
        var image = RandomAccessStreamReference.CreateFromStream(png);
        var package = new DataPackage { RequestedOperation = DataPackageOperation.Copy };
        package.Properties.Title = name;
        package.SetData("PNG", image);
        package.SetBitmap(image);
        if (!isCurrent()) return false;
        await (writer ?? (content => { Clipboard.SetContent(content); return Task.CompletedTask; }))(package);
        await (persist ?? (() => { Clipboard.Flush(); return Task.CompletedTask; }))();
        return true;
    }
}

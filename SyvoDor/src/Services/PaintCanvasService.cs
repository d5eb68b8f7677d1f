/*
 * Creates PNG files in a paint folder, either as a blank canvas of a chosen size or as a
 * re-encoded copy of an existing image. The folder is the given root or a LocalApplicationData
 * path, passed through CaptureInbox.PrepareFolder on each access. Both methods write to a ".tmp"
 * sibling first. They move it to a GUID-named final path only after writing succeeds and a last
 * cancellation check passes. The finally block deletes any leftover temporary file, so a failure
 * or a cancellation never leaves a partial PNG.
 */
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace SyvoDor.Services;

internal sealed class PaintCanvasService(string? root = null)
{
    internal string Folder =>
        CaptureInbox.PrepareFolder(root ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SyvoDor", "Paint"));

    internal async Task<string> BlankAsync(int width, int height, bool transparent, CancellationToken cancellation)
    {
        // Each side must be 16 to 8192 and the area at most 16,777,216 pixels. For example,
        // 8192×2048 is exactly the limit and passes, while 8192×4096 is rejected.
        if (width is < 16 or > 8192 || height is < 16 or > 8192
            || (long)width * height > 16_777_216)
            throw new ArgumentException("Choose 16-8192 pixels per side, up to 16 megapixels.");
        return await Task.Run(async () =>
        {
            // Four bytes per BGRA pixel, so the largest canvas needs 67,108,864 bytes.
            var pixels = new byte[checked(width * height * 4)];
            // Setting every byte to 255 gives opaque white, while the default all-zero buffer
            // stays fully transparent under premultiplied alpha.
            if (!transparent) Array.Fill(pixels, (byte)255);
            var path = Path.Combine(Folder,
                "Paint canvas-" + Guid.NewGuid().ToString("N") + ".png");
            var temporary = path + ".tmp";
            try
            {
                // CreateNew makes an empty file so StorageFile can open it by path, and it throws
                // if that name already exists.
                using (new FileStream(temporary, FileMode.CreateNew, FileAccess.Write))
                {
                }
                using (var image = await (await StorageFile.GetFileFromPathAsync(temporary))
                           .OpenAsync(FileAccessMode.ReadWrite))
                {
                    var encoder = await BitmapEncoder.CreateAsync(
                        BitmapEncoder.PngEncoderId, image);
                    encoder.IsThumbnailGenerated = false;
                    encoder.SetPixelData(BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Premultiplied, (uint)width,
                        (uint)height, 96, 96, pixels);
                    await encoder.FlushAsync();
                }
                // Checked after encoding so that a cancelled request never publishes the file.
                cancellation.ThrowIfCancellationRequested();
                File.Move(temporary, path);
                return path;
            }
            finally
            {
                // After a successful move the temporary path no longer exists, so this only
                // removes leftovers from failures.
                if (File.Exists(temporary)) File.Delete(temporary);
            }
        }, cancellation);
    }

    internal async Task<string> FromImageAsync(StorageFile original,
        CancellationToken cancellation)
    {
        // The encoded stream is disposed when the method returns, after its bytes have been
        // copied.
        using var image = await PhotoClipboardService.EncodeAsync(original);
        cancellation.ThrowIfCancellationRequested();
        var path = Path.Combine(Folder,
            "Paint image-" + Guid.NewGuid().ToString("N") + ".png");
        var temporary = path + ".tmp";
        try
        {
            await using (var file = new FileStream(temporary, FileMode.CreateNew,
                             FileAccess.Write, FileShare.None))
            using (var input = image.AsStreamForRead())
            {
                await input.CopyToAsync(file, cancellation);
                await file.FlushAsync(cancellation);
            }
            cancellation.ThrowIfCancellationRequested();
            File.Move(temporary, path);
            return path;
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }
}

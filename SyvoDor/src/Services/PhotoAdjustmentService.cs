/*
 * Produces an edited copy of a photo in three layers. ReadAsync decodes a crop region of the
 * source into straight BGRA pixels, with optional downscaling. EncodeAsync applies
 * PhotoAdjustments to those pixels and encodes them as an in-memory PNG. SaveAsync writes that PNG
 * to a chosen path through a temporary file. SaveAsync calls EncodeAsync, which calls ReadAsync at
 * full resolution. Each read first waits on PhotoCropService.ExportSlot. It then checks the file
 * against the caller's size-and-modified stamp, so an edited original is rejected.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.Win32.SafeHandles;
using SyvoDor.Models;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;

namespace SyvoDor.Services;

internal static class PhotoAdjustmentService
{
    internal static async Task<AdjustmentPixels> ReadAsync(
        StorageFile source, PhotoCropSourceStamp stamp, PhotoCropRegion? crop, int maximumEdge,
        CancellationToken token)
    {
        // If this wait is cancelled it throws before the try, so the slot is released only when it
        // was actually acquired.
        await PhotoCropService.ExportSlot.WaitAsync(token);
        try
        {
            return await Task.Run(async () =>
            {
                // FileShare.Read makes other opens that request write access fail while this
                // handle lives, so the file cannot change between the stamp check and the decode.
                using var guard = File.OpenHandle(source.Path, FileMode.Open, FileAccess.Read,
                    FileShare.Read, FileOptions.None);
                var current = await StorageFile.GetFileFromPathAsync(source.Path);
                var properties = await current.GetBasicPropertiesAsync();
                if (properties.Size != stamp.Size || properties.DateModified != stamp.Modified)
                {
                    throw new IOException("The original photo changed. Reopen Adjust.");
                }
                using var input = await current.OpenReadAsync();
                var decoder = await BitmapDecoder.CreateAsync(input);
                PhotoCropService.ValidateSourceDimensions(decoder.OrientedPixelWidth,
                    decoder.OrientedPixelHeight);
                if (decoder.FrameCount != 1)
                {
                    throw new NotSupportedException("Choose a single-frame photo to adjust.");
                }
                var region = crop ?? PhotoCropRegion.Full((int)decoder.OrientedPixelWidth,
                    (int)decoder.OrientedPixelHeight);
                if (!region.IsValidFor((int)decoder.OrientedPixelWidth,
                        (int)decoder.OrientedPixelHeight))
                {
                    throw new ArgumentException("Reopen the crop before adjusting this image.");
                }
                // A maximumEdge of 0 or less keeps full resolution, and Min(1, …) never upscales.
                // For example, maximumEdge 1000 and a 4000×3000 region give a scale of 0.25.
                var scale = maximumEdge > 0 ? Math.Min(1, maximumEdge / (double)Math.Max(
                    region.Width, region.Height)) : 1;
                // These are the scaled sizes of the whole oriented image. They clamp the crop
                // bounds below so rounding cannot push Bounds past the scaled edge.
                var scaledWidth = Math.Max(1u, (uint)Math.Round(decoder.OrientedPixelWidth * scale));
                var scaledHeight = Math.Max(1u, (uint)Math.Round(decoder.OrientedPixelHeight * scale));
                var left = (uint)Math.Floor(region.X * scale);
                var top = (uint)Math.Floor(region.Y * scale);
                var width = Math.Min(scaledWidth - left,
                    Math.Max(1u, (uint)Math.Round(region.Width * scale)));
                var height = Math.Min(scaledHeight - top,
                    Math.Max(1u, (uint)Math.Round(region.Height * scale)));
                // ScaledWidth and ScaledHeight come from the stored pixel dimensions, while Bounds
                // uses the oriented coordinates computed above.
                var transform = new BitmapTransform
                {
                    ScaledWidth = Math.Max(1u, (uint)Math.Round(decoder.PixelWidth * scale)),
                    ScaledHeight = Math.Max(1u, (uint)Math.Round(decoder.PixelHeight * scale)),
                    Bounds = new BitmapBounds { X = left, Y = top, Width = width, Height = height },
                    InterpolationMode = BitmapInterpolationMode.Fant,
                };
                var pixels = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Straight, transform, ExifOrientationMode.RespectExifOrientation,
                    ColorManagementMode.ColorManageToSRgb);
                token.ThrowIfCancellationRequested();
                // Width and height describe the returned cropped buffer. The last two values keep
                // the region's unscaled size.
                return new AdjustmentPixels(width, height, pixels.DetachPixelData(),
                    region.Width, region.Height);
            }, token);
        }
        finally
        {
            PhotoCropService.ExportSlot.Release();
        }
    }

    internal static async Task<InMemoryRandomAccessStream> EncodeAsync(
        StorageFile source, PhotoCropSourceStamp stamp, PhotoCropRegion? crop,
        PhotoAdjustments values, CancellationToken token)
    {
        // Passing 0 as maximumEdge decodes the crop at full resolution.
        var image = await ReadAsync(source, stamp, crop, 0, token);
        var pixels = await Task.Run(() => values.Apply(image.Pixels, token), token);
        var result = new InMemoryRandomAccessStream();
        try
        {
            // The adjusted pixels are written at 96 DPI in the same straight BGRA layout that
            // ReadAsync produced.
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, result);
            encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight,
                image.Width, image.Height, 96, 96, pixels);
            await encoder.FlushAsync();
            token.ThrowIfCancellationRequested();
            // The stream is rewound so callers read the PNG from its start.
            result.Seek(0);
            return result;
        }
        catch
        {
            // The caller never receives the stream on failure, so it is disposed here.
            result.Dispose();
            throw;
        }
    }

    internal static async Task SaveAsync(
        StorageFile source, PhotoCropSourceStamp stamp, PhotoCropRegion? crop,
        PhotoAdjustments values, string path, CancellationToken token)
    {
        // The target must be an absolute path ending in .png, compared case-insensitively.
        if (!Path.IsPathFullyQualified(path) ||
            !Path.GetExtension(path).Equals(".png", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Choose a PNG file for the adjusted copy.");
        }
        path = Path.GetFullPath(path);
        // This catches only the same spelled path. The identity check below also catches other
        // names that reach the same file.
        if (path.Equals(Path.GetFullPath(source.Path), StringComparison.OrdinalIgnoreCase))
        {
            throw new IOException("Choose a different file for the adjusted copy.");
        }
        using var guard = File.OpenHandle(source.Path, FileMode.Open, FileAccess.Read,
            FileShare.Read, FileOptions.None);
        var identity = PhotoCropService.Identity(guard);
        PhotoCropService.EnsureDifferentFile(identity, path,
            "Choose a different file for the adjusted copy.");
        using var encoded = await EncodeAsync(source, stamp, crop, values, token);
        // The temporary file sits in the target's directory with a unique name. CreateNew refuses
        // an existing file.
        var temporary = Path.Combine(Path.GetDirectoryName(path)!,
            $".moments-adjust-{Guid.NewGuid():N}.tmp");
        try
        {
            using (var output = new FileStream(temporary, FileMode.CreateNew,
                       FileAccess.Write, FileShare.None))
            using (var input = encoded.AsStreamForRead())
            {
                await input.CopyToAsync(output, token);
                await output.FlushAsync(token);
            }
            token.ThrowIfCancellationRequested();
            // The target is checked again just before replacing it, since the path may now resolve
            // to the source file.
            PhotoCropService.EnsureDifferentFile(identity, path,
                "Choose a different file for the adjusted copy.");
            File.Move(temporary, path, true);
        }
        finally
        {
            // This removes the temporary file when the move did not happen, whether from
            // cancellation or an error.
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }
}

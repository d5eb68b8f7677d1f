/*
 * Saves clipboard images as PNG files on disk, and re-encodes stored image files into in-memory
 * PNG streams that can be cropped or placed on a canvas. Both paths decode to straight-alpha BGRA
 * in sRGB with EXIF orientation applied. Both check the oriented size through PhotoCropService
 * before reading pixels. PasteAsync writes to a temporary file and then moves it to its final
 * name. EncodeAsync holds PhotoCropService.ExportSlot for its whole decode and encode, and returns
 * a stream the caller owns.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using SyvoDor.Models;
using Windows.Storage;
using Windows.Storage.Streams;
using WinRT;

namespace SyvoDor.Services;

internal static class PhotoClipboardService
{
    /// <summary>
    /// Returns the full path of the new PNG. It throws InvalidOperationException when the clipboard
    /// has no usable image format or when the encoded image is over the size limit.
    /// </summary>
    internal static async Task<string> PasteAsync(
        DataPackageView data,
        string folder,
        CancellationToken cancellation = default)
    {
        IRandomAccessStream? input = null;
        // The "PNG" format is tried first, and its value may be either a stream or a stream
        // reference; a stream is cloned before use.
        if (data.Contains("PNG"))
        {
            object value = await data.GetDataAsync("PNG");
            if (value is IRandomAccessStream stream)
                input = stream.CloneStream();
            else if (value is RandomAccessStreamReference reference)
                input = await reference.OpenReadAsync();
        }
        // Falls back to the standard bitmap format only when the PNG step produced nothing,
        // including when the PNG value was of some other type.
        if (input is null && data.Contains(StandardDataFormats.Bitmap))
        {
            RandomAccessStreamReference bitmap = await data.GetBitmapAsync();
            input = await bitmap.OpenReadAsync();
        }
        if (input is null)
            throw new InvalidOperationException("The clipboard does not contain an image. Copy an image first, then paste again.");
        using IRandomAccessStream source = input;
        // The limit is 64 × 1024 × 1024 = 67,108,864 bytes of encoded data, not of decoded pixels.
        if (input.Size > 64UL * 1024UL * 1024UL)
            throw new InvalidOperationException("The clipboard image is too large (maximum 64 MB encoded).");

        // Decoding and encoding run on the thread pool, and the token is checked before decoding,
        // after pixel extraction and after the flush.
        return await Task.Run(async () =>
        {
            cancellation.ThrowIfCancellationRequested();
            // Rewinds so the decoder starts at the first byte wherever the clipboard stream was
            // left.
            input.Seek(0);
            BitmapDecoder decoder = await BitmapDecoder.CreateAsync(input);
            PhotoCropService.ValidateSourceDimensions(decoder.OrientedPixelWidth, decoder.OrientedPixelHeight);
            PixelDataProvider provider = await decoder.GetPixelDataAsync(
                BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Straight,
                new(),
                ExifOrientationMode.RespectExifOrientation,
                ColorManagementMode.ColorManageToSRgb);
            byte[] pixels = provider.DetachPixelData();
            cancellation.ThrowIfCancellationRequested();
            Directory.CreateDirectory(folder);
            string directory = Path.GetFullPath(folder);
            // A timestamp to the millisecond plus a 32-hex-digit GUID keeps names distinct even
            // for pastes within the same millisecond.
            string destination = Path.Combine(
                directory,
                $"Pasted image {DateTime.Now:yyyy-MM-dd HH.mm.ss.fff}-{Guid.NewGuid():N}.png");
            string temporary = destination + ".tmp";
            try
            {
                // CreateNew throws if the temporary name already exists; the empty file has to
                // exist so StorageFile.GetFileFromPathAsync can open it.
                using (new FileStream(
                    temporary,
                    FileMode.CreateNew))
                {
                }
                StorageFile temporaryFile = await StorageFile.GetFileFromPathAsync(temporary);
                using (IRandomAccessStream output = await temporaryFile.OpenAsync(FileAccessMode.ReadWrite))
                {
                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, output);
                    encoder.IsThumbnailGenerated = false;
                    encoder.SetPixelData(
                        BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Straight,
                        decoder.OrientedPixelWidth,
                        decoder.OrientedPixelHeight,
                        96,
                        96,
                        pixels);
                    await encoder.FlushAsync();
                }
                cancellation.ThrowIfCancellationRequested();
                // The move happens only after a full flush, so the destination never holds a
                // partial PNG; File.Move without overwrite throws if the destination exists.
                File.Move(temporary, destination);
                return destination;
            }
            finally
            {
                // Removes the temporary file after a failure or cancellation; after a successful
                // move it is already gone.
                if (File.Exists(temporary))
                    File.Delete(temporary);
            }
        }, cancellation);
    }

    /// <summary>
    /// A missing crop means the full image. When a layout is given it decides the output and the
    /// crop is only validated. The returned stream is rewound, and the caller must dispose it.
    /// </summary>
    internal static Task<InMemoryRandomAccessStream> EncodeAsync(
        StorageFile source,
        PhotoCropRegion? crop = null,
        PlatformComposition? layout = null) =>
        Task.Run(async () =>
        {
            // The slot is awaited without a token and released in the finally, so each export
            // holds it from opening to encoding.
            await PhotoCropService.ExportSlot.WaitAsync();
            try
            {
                using IRandomAccessStreamWithContentType input = await source.OpenReadAsync();
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(input);
                PhotoCropService.ValidateSourceDimensions(
                    decoder.OrientedPixelWidth,
                    decoder.OrientedPixelHeight);
                int sourceWidth = (int)decoder.OrientedPixelWidth;
                int sourceHeight = (int)decoder.OrientedPixelHeight;
                // For example, a 4000×3000 image with no crop gives the region 0, 0, 4000, 3000.
                PhotoCropRegion region = crop ?? PhotoCropRegion.Full(sourceWidth, sourceHeight);
                if (!region.IsValidFor(sourceWidth, sourceHeight))
                    throw new InvalidOperationException("The crop no longer matches this image.");
                layout?.Validate();
                // A layout built for a 3000×4000 image is rejected for a 4000×3000 file.
                if (layout is not null && (layout.SourceWidth != sourceWidth || layout.SourceHeight != sourceHeight))
                    throw new InvalidOperationException("The layout no longer matches this image.");
                // With a layout, the whole oriented image is decoded and passed to RenderCanvas;
                // otherwise the decoder crops to the region bounds.
                BitmapTransform transform = layout is null
                    ? new() { Bounds = new() { X = (uint)region.X, Y = (uint)region.Y, Width = (uint)region.Width, Height = (uint)region.Height } }
                    : new();
                PixelDataProvider provider = await decoder.GetPixelDataAsync(
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Straight,
                    transform,
                    ExifOrientationMode.RespectExifOrientation,
                    ColorManagementMode.ColorManageToSRgb);
                byte[] pixels = provider.DetachPixelData();
                if (layout is not null)
                {
                    // The encoder size then comes from the layout's canvas instead of from the
                    // source or the crop.
                    pixels = PlatformLayoutService.RenderCanvas(pixels, layout);
                    sourceWidth = layout.CanvasWidth;
                    sourceHeight = layout.CanvasHeight;
                }
                else
                {
                    sourceWidth = region.Width;
                    sourceHeight = region.Height;
                }
                InMemoryRandomAccessStream output = new();
                try
                {
                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(
                        BitmapEncoder.PngEncoderId,
                        output);
                    encoder.IsThumbnailGenerated = false;
                    encoder.SetPixelData(
                        BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Straight,
                        (uint)sourceWidth,
                        (uint)sourceHeight,
                        96,
                        96,
                        pixels);
                    await encoder.FlushAsync();
                    output.Seek(0);
                    return output;
                }
                catch
                {
                    // The stream is disposed here only on failure; on success it passes to the
                    // caller.
                    output.Dispose();
                    throw;
                }
            }
            finally
            {
                PhotoCropService.ExportSlot.Release();
            }
        });
}

/*
 * Turns a cropped photo plus a list of drawing marks into a flattened image, either as a new PNG
 * file or as a replacement for the source file. EncodeAsync is the shared core: it checks the
 * source against the size and modified-time stamp, decodes the crop upright and in sRGB, draws
 * each mark over it with a software Win2D device, and returns PNG bytes in memory. SaveAsync
 * writes those bytes to a different PNG through a temporary file and a move. SaveOriginalAsync
 * re-encodes the same pixels in the source's own PNG or JPEG format, copies selected metadata,
 * checks again that the source is unchanged, then swaps the file in with File.Replace and keeps a
 * backup. PhotoCropService.ExportSlot is acquired separately in EncodeAsync and in the re-encoding
 * step, and it is not held while EncodeAsync runs.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.Win32.SafeHandles;
using SyvoDor.Models;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using Buffer = Windows.Storage.Streams.Buffer;

namespace SyvoDor.Services;

/// <summary>Flattens deterministic drawing marks into a separately encoded photo copy, or explicitly replaces the source.</summary>
internal static class PhotoDrawingService
{
    /// <summary>
    /// Metadata queries copied onto a replaced original: nine named properties plus 32 GPS IFD tag
    /// queries for tags 0 through 31, made by the spread range. No orientation entry is listed, and
    /// the pixels are already turned upright when they are decoded.
    /// </summary>
    private static readonly string[] OriginalMetadata =
    [
        "System.Photo.DateTaken",
        "System.Title",
        "System.Subject",
        "System.Author",
        "System.Copyright",
        "System.Comment",
        "System.Keywords",
        "System.Photo.CameraManufacturer",
        "System.Photo.CameraModel",
        .. Enumerable.Range(0, 32).Select(tag => $"/app1/ifd/gps/{{ushort={tag}}}")
    ];

    /// <summary>
    /// Caller owns and must dispose the returned stream, which is positioned at 0. The drawing must
    /// be exactly the crop's size, because its width and height are used as the bitmap dimensions
    /// for the decoded crop bytes.
    /// </summary>
    internal static async Task<InMemoryRandomAccessStream> EncodeAsync(StorageFile source, PhotoCropRegion crop,
        PhotoDrawing drawing, PhotoCropSourceStamp stamp, CancellationToken cancellation = default)
    {
        drawing.Validate();
        if (drawing.Width != crop.Width || drawing.Height != crop.Height)
            throw new ArgumentException("The drawing does not match the photo crop.");
        // If the wait is cancelled it throws before the try, so Release is only reached after a
        // successful wait.
        await PhotoCropService.ExportSlot.WaitAsync(cancellation);
        try
        {
            // Cancellation is passed to Task.Run, so a token that is already cancelled stops the
            // work before it starts.
            return await Task.Run(async () =>
        {
            using Microsoft.Win32.SafeHandles.SafeFileHandle guard = File.OpenHandle(source.Path, FileMode.Open,
                FileAccess.Read, FileShare.Read, FileOptions.None);
            source = await StorageFile.GetFileFromPathAsync(source.Path);
            BasicProperties beforeProperties = await (await StorageFile.GetFileFromPathAsync(source.Path)).GetBasicPropertiesAsync();
            // A change in size or modified time means the marks were made against a different
            // image, so the encode is refused.
            if (beforeProperties.Size != stamp.Size || beforeProperties.DateModified != stamp.Modified)
                throw new IOException("The original photo changed. Reopen Draw to use the updated image.");
            using (IRandomAccessStreamWithContentType input = await source.OpenReadAsync())
            {
        BitmapDecoder decoder = await BitmapDecoder.CreateAsync(input);
        PhotoCropService.ValidateSourceDimensions(decoder.OrientedPixelWidth, decoder.OrientedPixelHeight);
        // The crop is validated against the oriented size, so its coordinates are in the upright
        // image that the transform below produces.
        if (decoder.FrameCount != 1 || !crop.IsValidFor((int)decoder.OrientedPixelWidth, (int)decoder.OrientedPixelHeight))
            throw new ArgumentException("Choose a supported single-frame photo.");

        // Premultiplied BGRA is the layout that CanvasBitmap.CreateFromBytes is given below. For a
        // 100×50 crop, the detached buffer holds 100×50×4 = 20000 bytes.
        PixelDataProvider pixels = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            new BitmapTransform { Bounds = new BitmapBounds { X = (uint)crop.X, Y = (uint)crop.Y,
                Width = (uint)crop.Width, Height = (uint)crop.Height } },
            ExifOrientationMode.RespectExifOrientation, ColorManagementMode.ColorManageToSRgb);
        byte[] bytes = pixels.DetachPixelData();
        cancellation.ThrowIfCancellationRequested();
        using CanvasDevice device = new(forceSoftwareRenderer: true);
        // Checked against the device limit before any bitmap is created at that size.
        if (drawing.Width > device.MaximumBitmapSizeInPixels || drawing.Height > device.MaximumBitmapSizeInPixels)
            throw new NotSupportedException("This image is too wide or tall to draw on safely. Crop it first.");
        using CanvasBitmap image = CanvasBitmap.CreateFromBytes(device, bytes, drawing.Width, drawing.Height,
            Windows.Graphics.DirectX.DirectXPixelFormat.B8G8R8A8UIntNormalized, 96, CanvasAlphaMode.Premultiplied);
        using CanvasRenderTarget target = new(device, drawing.Width, drawing.Height, 96);
        using (CanvasDrawingSession session = target.CreateDrawingSession())
        {
            // Clearing to transparent keeps any transparent source pixels transparent in the PNG
            // output.
            session.Clear(Windows.UI.Color.FromArgb(0, 0, 0, 0));
            session.DrawImage(image);
            // Marks are drawn in list order, so later marks paint over earlier ones. Cancellation
            // is checked between marks.
            foreach (DrawingMark mark in drawing.Marks)
            {
                cancellation.ThrowIfCancellationRequested();
                PhotoDrawingRenderer.Draw(session, mark);
            }
        }

        InMemoryRandomAccessStream output = new();
        try
        {
            // CanvasRenderTarget is a CanvasBitmap, so the rendered result can be saved directly
            // as PNG.
            await ((CanvasBitmap)target).SaveAsync(output, CanvasBitmapFileFormat.Png);
            output.Seek(0);
            return output;
        }
        catch
        {
            // The stream is disposed here because on failure it never reaches a caller who could
            // dispose it.
            output.Dispose();
            throw;
        }
            }
        }, cancellation);
        }
        finally { PhotoCropService.ExportSlot.Release(); }
    }

    internal static async Task SaveAsync(StorageFile source, string destination, PhotoCropRegion crop,
        PhotoDrawing drawing, PhotoCropSourceStamp stamp, CancellationToken cancellation = default)
    {
        // Only an absolute path ending in .png, in any letter case, is accepted.
        if (!Path.IsPathFullyQualified(destination)
            || !Path.GetExtension(destination).Equals(".png", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Choose a PNG file for the annotated copy.");
        destination = Path.GetFullPath(destination);
        // Compares normalized paths case-insensitively, which catches the same name being given
        // twice.
        if (string.Equals(Path.GetFullPath(source.Path), destination, StringComparison.OrdinalIgnoreCase))
            throw new IOException("Choose a different file. Draw always keeps the original untouched.");
        using SafeFileHandle guard = File.OpenHandle(source.Path, FileMode.Open, FileAccess.Read,
            FileShare.Read, FileOptions.None);
        (uint volume, uint idHigh, uint idLow) identity = PhotoCropService.Identity(guard);
        // Uses the identity read from the held source handle. The same check is repeated just
        // before the move, because the destination can change while encoding and writing.
        PhotoCropService.EnsureDifferentFile(identity, destination,
            "Choose a different file. Draw always keeps the original untouched.");
        using InMemoryRandomAccessStream encoded = await EncodeAsync(source, crop, drawing, stamp, cancellation);
        // The temporary file is created in the destination's directory, so the final move stays on
        // the same volume.
        string temporary = Path.Combine(Path.GetDirectoryName(destination)!, $".moments-draw-{Guid.NewGuid():N}.tmp");
        try
        {
            // CreateNew throws if the name already exists, so an existing file is never written
            // into.
            using (FileStream file = new(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            using (Stream input = encoded.AsStreamForRead())
            {
                await input.CopyToAsync(file, cancellation);
                await file.FlushAsync(cancellation);
            }
            cancellation.ThrowIfCancellationRequested();
            PhotoCropService.EnsureDifferentFile(identity, destination,
                "Choose a different file. Draw always keeps the original untouched.");
            File.Move(temporary, destination, overwrite: true);
        }
        finally
        {
            // Removes the temporary file when the move did not happen, for example after an error
            // or cancellation.
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }

    /// <summary>
    /// The extension is compared in lowercase, so ".JPG" counts as ".jpg".
    /// </summary>
    internal static bool CanSaveOriginal(string path) =>
        Path.GetExtension(path).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg";

    /// <summary>
    /// Returns the replaced path together with the backup path. The backup file is left on disk.
    /// </summary>
    internal static Task<DrawingOriginalSave> SaveOriginalAsync(StorageFile source, PhotoCropRegion crop,
        PhotoDrawing drawing, PhotoCropSourceStamp stamp, CancellationToken cancellation = default) => Task.Run(async () =>
    {
        string path = Path.GetFullPath(source.Path);
        drawing.Validate();
        if (drawing.Width != crop.Width || drawing.Height != crop.Height)
            throw new ArgumentException("The drawing does not match the photo crop.");
        if (!CanSaveOriginal(path))
            throw new NotSupportedException("Use Save a Copy for this format. Only PNG and JPEG can be replaced.");
        // A file that is a reparse point is refused, so the replace acts on a real file and not on
        // a link target.
        if ((File.GetAttributes(path) & System.IO.FileAttributes.ReparsePoint) != 0)
            throw new IOException("Use Save a Copy for linked files.");

        // Only .png, .jpg and .jpeg pass the check above, so any other accepted extension here
        // means JPEG.
        bool requestedJpeg = !Path.GetExtension(path).Equals(".png", StringComparison.OrdinalIgnoreCase);
        string temporary = Path.Combine(Path.GetDirectoryName(path)!, $".moments-draw-{Guid.NewGuid():N}.tmp");
        string backup = Path.Combine(Path.GetDirectoryName(path)!,
            $".{Path.GetFileName(path)}.moments-original-{Guid.NewGuid():N}.bak");
        // The creation time is captured before any work and copied onto the temporary file before
        // the swap.
        DateTime originalCreated = File.GetCreationTimeUtc(path);
        try
        {
            using (SafeFileHandle guard = File.OpenHandle(path, FileMode.Open, FileAccess.Read,
                FileShare.Read, FileOptions.None))
            {
                (uint volume, uint idHigh, uint idLow) identity = PhotoCropService.Identity(guard);
                // When there are no marks and the crop covers the whole image, saving would change
                // nothing. This path verifies the stamp and then returns before any file is
                // written.
                if (drawing.Marks.Length == 0)
                {
                    PhotoCropInfo info = await PhotoCropService.ReadInfoAsync(source, cancellation);
                    BasicProperties unchangedProperties = await (await StorageFile.GetFileFromPathAsync(path)).GetBasicPropertiesAsync();
                    if (unchangedProperties.Size != stamp.Size || unchangedProperties.DateModified != stamp.Modified)
                        throw new IOException("The original photo changed. Reopen Draw before saving.");
                    if (crop == PhotoCropRegion.Full(info.Width, info.Height))
                        return new DrawingOriginalSave(path, "");
                }

                // Pixels are taken back out of the PNG that EncodeAsync produced, so the marks and
                // crop stay identical to the copy export.
                using (InMemoryRandomAccessStream encoded = await EncodeAsync(source, crop, drawing, stamp, cancellation))
                {
                    await PhotoCropService.ExportSlot.WaitAsync(cancellation);
                    try
                    {
                        // Ignoring orientation and color management here is correct because
                        // EncodeAsync already produced upright sRGB pixels.
                        BitmapDecoder decoder = await BitmapDecoder.CreateAsync(encoded);
                        PixelDataProvider pixels = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8,
                            BitmapAlphaMode.Straight, new BitmapTransform(), ExifOrientationMode.IgnoreExifOrientation,
                            ColorManagementMode.DoNotColorManage);
                        byte[] bytes = pixels.DetachPixelData();
                        cancellation.ThrowIfCancellationRequested();
                        // Creates the empty file that StorageFile.GetFileFromPathAsync needs in
                        // order to find it. CreateNew also refuses an existing name.
                        using (var allocation = new FileStream(temporary, FileMode.CreateNew))
                        {
                        }
                        StorageFile replacement = await StorageFile.GetFileFromPathAsync(temporary);
                        using (IRandomAccessStream output = await replacement.OpenAsync(FileAccessMode.ReadWrite))
                        {
                            var properties = new BitmapPropertySet();
                            // The JPEG quality is set to 0.95. PNG gets no encoder options.
                            if (requestedJpeg) properties.Add("ImageQuality", new BitmapTypedValue(0.95f, Windows.Foundation.PropertyType.Single));
                            BitmapEncoder encoder = await BitmapEncoder.CreateAsync(
                                requestedJpeg ? BitmapEncoder.JpegEncoderId : BitmapEncoder.PngEncoderId, output, properties);
                            encoder.IsThumbnailGenerated = false;
                            // JPEG has no alpha channel, so alpha is ignored for it. PNG keeps
                            // straight alpha. The DPI is fixed at 96.
                            encoder.SetPixelData(BitmapPixelFormat.Bgra8,
                                requestedJpeg ? BitmapAlphaMode.Ignore : BitmapAlphaMode.Straight,
                                (uint)crop.Width, (uint)crop.Height, 96, 96, bytes);

                            using (IRandomAccessStreamWithContentType originalInput = await source.OpenReadAsync())
                            {
                                BitmapDecoder sourceDecoder = await BitmapDecoder.CreateAsync(originalInput);
                                // The actual codec must match the extension, so a mislabelled file
                                // is not rewritten in a different format under the same name.
                                if (sourceDecoder.DecoderInformation.CodecId
                                    != (requestedJpeg ? BitmapDecoder.JpegDecoderId : BitmapDecoder.PngDecoderId))
                                    throw new NotSupportedException("Use Save a Copy: the encoded format does not match this file's extension.");
                                // Each property is read on its own, so if one is unavailable only
                                // that entry is skipped.
                                foreach (string metadata in OriginalMetadata)
                                {
                                    BitmapPropertySet values;
                                    try
                                    {
                                        values = await sourceDecoder.BitmapProperties.GetPropertiesAsync([metadata]);
                                    }
                                    catch (Exception error) when (MetadataUnavailable(error)) { continue; }
                                    // Only present, non-null values are copied onto the encoder.
                                    if (values.TryGetValue(metadata, out BitmapTypedValue value) && value.Value is not null)
                                        await encoder.BitmapProperties.SetPropertiesAsync(
                                            new BitmapPropertySet { [metadata] = value });
                                }
                                // The encoder is flushed first to write the image, then the file
                                // stream is flushed to persist it.
                                await encoder.FlushAsync();
                                await output.FlushAsync();
                            }
                        }
                    }
                    finally { PhotoCropService.ExportSlot.Release(); }
                    cancellation.ThrowIfCancellationRequested();
                    // Use a destination handle, not the earlier path name. If the original target is
                    // retargeted/replaced while the replacement was being encoded, do not Replace into it.
                    BasicProperties currentProperties = await (await StorageFile.GetFileFromPathAsync(path)).GetBasicPropertiesAsync();
                    using (SafeFileHandle current = File.OpenHandle(path, FileMode.Open, FileAccess.Read,
                        FileShare.Read, FileOptions.None))
                    {
                        (uint volume, uint idHigh, uint idLow) currentIdentity = PhotoCropService.Identity(current);
                        if (currentIdentity.volume != identity.volume || currentIdentity.idHigh != identity.idHigh
                            || currentIdentity.idLow != identity.idLow || currentProperties.Size != stamp.Size
                            || currentProperties.DateModified != stamp.Modified)
                            throw new IOException("The original photo changed. Reopen Draw before saving.");
                        // Runs only after the identity and stamp checks pass, so the new file
                        // keeps the original creation time.
                        File.SetCreationTimeUtc(temporary, originalCreated);
                    }
                }
            }
            cancellation.ThrowIfCancellationRequested();
            // Moves the temporary file over the original and keeps the original under the backup
            // name. With ignoreMetadataErrors set to false, a failure to carry file metadata
            // across throws.
            File.Replace(temporary, path, backup, ignoreMetadataErrors: false);
            return new DrawingOriginalSave(path, backup);
        }
        finally
        {
            // After a successful Replace the temporary file no longer exists. After a failure it
            // is removed here.
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    });

    /// <summary>
    /// These three HResult values are treated as "metadata not present" and skipped. Any other
    /// error stops the save.
    /// </summary>
    private static bool MetadataUnavailable(Exception error) => error.HResult is -2003292352 or -2003292351
        or -2003292287;
}

/*
 * Makes a PNG or JPEG copy of a photo laid out on a platform canvas, without touching the
 * original. ReadInfoAsync gives the oriented source size for the preview. SaveCopyAsync later
 * checks that the file still has that size, decodes it to BGRA8 pixels that follow EXIF
 * orientation, and draws them with RenderCanvas. It encodes the result to a temporary file in the
 * destination folder, then moves that file over the destination. Saves wait on
 * PhotoCropService.ExportSlot, which this code shares with that service, and the original is
 * checked by path and by identity before and after encoding.
 */
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using SyvoDor.Models;

namespace SyvoDor.Services;

/// <summary>
/// Renders a photo onto a platform-layout canvas using BGRA8 area-weighted resampling. The pixel
/// work (RenderCanvas) is in PlatformLayoutService.Render.cs, which needs no Windows API.
/// </summary>
public static partial class PlatformLayoutService
{
    /// <summary>
    /// Used by the path comparison and by both identity checks, so every overwrite refusal shows
    /// the same text.
    /// </summary>
    const string OriginalOverwriteMessage = "Choose a different file. A platform layout always saves a copy and never overwrites the original.";

    /// <summary>Reads the oriented source size used for platform-layout preview and rendering.</summary>
    public static Task<PhotoCropInfo> ReadInfoAsync(
        StorageFile source,
        CancellationToken cancellation = default) => Task.Run(async () =>
        {
            // Runs inside Task.Run, so a null or unsupported source faults the returned task
            // instead of throwing to the caller directly.
            RequirePhoto(source);
            using IRandomAccessStreamWithContentType stream = await source.OpenReadAsync().AsTask(cancellation);
            // The size comes from OrientedPixelWidth/Height, so a rotated EXIF photo reports
            // swapped dimensions, as the oriented pixels used when saving do.
            return ReadInfo(await BitmapDecoder.CreateAsync(stream).AsTask(cancellation));
        }, cancellation);

    /// <summary>Saves a PNG or JPEG copy with the source drawn over the composition's background canvas.</summary>
    public static Task SaveCopyAsync(
        StorageFile source,
        StorageFile destination,
        PlatformComposition composition,
        CancellationToken cancellation = default,
        PhotoCropSourceStamp? expectedSource = null,
        long? maximumOutputBytes = null) => SaveCopyAsync(
            source,
            (destination ?? throw new ArgumentNullException(nameof(destination))).Path,
            composition,
            cancellation,
            expectedSource,
            maximumOutputBytes);

    /// <summary>Writes a generated platform copy at a caller-approved absolute destination. Temporary files stay in the destination's own directory and the source/original is never overwritten.</summary>
    public static Task SaveCopyAsync(
        StorageFile source,
        string destinationPath,
        PlatformComposition composition,
        CancellationToken cancellation = default,
        PhotoCropSourceStamp? expectedSource = null,
        long? maximumOutputBytes = null) => Task.Run(async () =>
        {
            // The wait comes before the try, so a cancelled wait leaves the finally unreached and
            // never releases a slot it did not take.
            await PhotoCropService.ExportSlot.WaitAsync(cancellation);
            try
            {
                await SaveCoreAsync(source, destinationPath, composition, cancellation, expectedSource, maximumOutputBytes);
            }
            finally
            {
                PhotoCropService.ExportSlot.Release();
            }
        }, cancellation);

    /// <summary>
    /// Checks every input, renders and encodes into a temporary file, and replaces the destination
    /// only after all checks pass. Any exception before the move leaves the destination as it was.
    /// </summary>
    static async Task SaveCoreAsync(
        StorageFile source,
        string requestedDestinationPath,
        PlatformComposition composition,
        CancellationToken cancellation,
        PhotoCropSourceStamp? expectedSource,
        long? maximumOutputBytes)
    {
        RequirePhoto(source);
        ArgumentNullException.ThrowIfNull(composition);
        composition.Validate();
        // A null limit means no size check; zero or a negative limit is rejected.
        if (maximumOutputBytes is <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumOutputBytes), "The upload size limit must be positive.");
        }
        ArgumentException.ThrowIfNullOrWhiteSpace(requestedDestinationPath);
        // A relative path would be resolved against the process's current directory by
        // GetFullPath, so only fully qualified paths are accepted.
        if (!Path.IsPathFullyQualified(requestedDestinationPath))
        {
            throw new ArgumentException("Choose an absolute file path for the layout copy.", nameof(requestedDestinationPath));
        }
        string sourcePath = Path.GetFullPath(source.Path);
        string destinationPath = Path.GetFullPath(requestedDestinationPath);
        string extension = Path.GetExtension(destinationPath);
        // The extension alone picks the encoder: "copy.JPEG" selects JPEG and "copy.Png" selects
        // PNG.
        bool jpeg = extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase);
        if (!jpeg && !extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
        {
            throw new NotSupportedException("Save the layout copy as PNG or JPEG.");
        }
        // A case-insensitive text comparison catches the same path in different letter case before
        // any file is opened.
        if (string.Equals(sourcePath, destinationPath, StringComparison.OrdinalIgnoreCase))
        {
            throw new IOException(OriginalOverwriteMessage);
        }
        // Holding a read handle with FileShare.Read stops other writers from opening the original
        // while the copy is made. Its identity lets EnsureDifferentFile catch a destination that
        // reaches the same file by a different path.
        using var originalGuard = File.OpenHandle(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        var originalIdentity = PhotoCropService.Identity(originalGuard);
        PhotoCropService.EnsureDifferentFile(originalIdentity, destinationPath, OriginalOverwriteMessage);
        cancellation.ThrowIfCancellationRequested();
        // Reacquires the StorageFile from the normalized path, so reads use the same file the
        // guard handle checked.
        source = await StorageFile.GetFileFromPathAsync(sourcePath).AsTask(cancellation);
        // The preview's stamp is compared by size and modified time, so an edit made after the
        // preview opened is refused.
        if (expectedSource is not null)
        {
            BasicProperties current = await source.GetBasicPropertiesAsync().AsTask(cancellation);
            if (current.Size != expectedSource.Size || current.DateModified != expectedSource.Modified)
            {
                throw new IOException("The original photo changed after the layout preview opened. Reopen Platform layout to use the updated image.");
            }
        }
        // GetDirectoryName returns null for a root path such as "C:\", which has no folder to hold
        // the temporary file.
        StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(destinationPath) ?? throw new IOException("Choose a writable folder for the layout copy.")).AsTask(cancellation);
        StorageFile? temporary = null;
        try
        {
            using (IRandomAccessStreamWithContentType input = await source.OpenReadAsync().AsTask(cancellation))
            {
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(input).AsTask(cancellation);
                PhotoCropInfo info = ReadInfo(decoder);
                // The composition's geometry was built from the earlier ReadInfo size, so
                // different dimensions mean the file was replaced.
                if (composition.SourceWidth != info.Width || composition.SourceHeight != info.Height)
                {
                    throw new IOException("The original photo dimensions changed. Reopen Platform layout to use the updated image.");
                }
                PixelDataProvider pixels = await decoder.GetPixelDataAsync(
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Straight,
                    new BitmapTransform(),
                    ExifOrientationMode.RespectExifOrientation,
                    ColorManagementMode.ColorManageToSRgb).AsTask(cancellation);
                byte[] sourcePixels = pixels.DetachPixelData();
                cancellation.ThrowIfCancellationRequested();
                // For a 4000×3000 photo the buffer must be 48,000,000 bytes. The long cast keeps
                // the product from overflowing int.
                if (sourcePixels.Length != (long)info.Width * info.Height * 4)
                {
                    throw new IOException("The photo decoder returned an unexpected image size.");
                }
                byte[] canvasPixels = RenderCanvas(sourcePixels, composition, cancellation);
                // A GUID name with FailIfExists never reuses an existing file. Keeping the file in
                // the destination's folder keeps the later move on one volume.
                temporary = await folder.CreateFileAsync($".moments-layout-{Guid.NewGuid():N}.tmp", CreationCollisionOption.FailIfExists).AsTask(cancellation);
                using (IRandomAccessStream output = await temporary.OpenAsync(FileAccessMode.ReadWrite).AsTask(cancellation))
                {
                    var properties = new BitmapPropertySet();
                    if (jpeg)
                    {
                        // Sets JPEG quality to 0.95; PNG gets an empty property set.
                        properties.Add("ImageQuality", new BitmapTypedValue(0.95f, Windows.Foundation.PropertyType.Single));
                    }
                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(jpeg ? BitmapEncoder.JpegEncoderId : BitmapEncoder.PngEncoderId, output, properties).AsTask(cancellation);
                    encoder.IsThumbnailGenerated = false;
                    // JPEG has no alpha channel, so alpha is ignored there, while PNG keeps
                    // straight alpha as decoded.
                    encoder.SetPixelData(
                        BitmapPixelFormat.Bgra8,
                        jpeg ? BitmapAlphaMode.Ignore : BitmapAlphaMode.Straight,
                        (uint)composition.CanvasWidth,
                        (uint)composition.CanvasHeight,
                        96,
                        96,
                        canvasPixels);
                    await encoder.FlushAsync().AsTask(cancellation);
                    await output.FlushAsync().AsTask(cancellation);
                    // The size is read after both flushes, so it counts the whole encoded file.
                    // Throwing here sends control to the finally, which deletes the temporary
                    // file.
                    if (maximumOutputBytes is { } outputLimit && output.Size > (ulong)outputLimit)
                    {
                        throw new IOException(jpeg
                            ? $"The exported JPEG exceeds this preset's {FormatSizeLimit(outputLimit)} upload limit. Choose a smaller custom canvas or a different image. The destination was not changed."
                            : $"The exported PNG exceeds this preset's {FormatSizeLimit(outputLimit)} upload limit. Save as JPEG or choose a smaller custom canvas. The destination was not changed.");
                    }
                }
                cancellation.ThrowIfCancellationRequested();
                // Checked again just before the move, because the destination path could have come
                // to point at the original while encoding ran.
                PhotoCropService.EnsureDifferentFile(originalIdentity, destinationPath, OriginalOverwriteMessage);
                cancellation.ThrowIfCancellationRequested();
                // Replaces an existing destination. Clearing temporary afterwards stops the
                // finally from deleting the file that now sits at the destination.
                File.Move(temporary.Path, destinationPath, overwrite: true);
                temporary = null;
            }
        }
        finally
        {
            // Non-null only when a step failed after the temporary file was created.
            if (temporary is not null)
            {
                File.Delete(temporary.Path);
            }
        }
    }

    /// <summary>
    /// Rejects a null file, a file with no filesystem path, and any path PhotoOpenRequest.IsPhoto
    /// does not accept.
    /// </summary>
    static void RequirePhoto(StorageFile source)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (string.IsNullOrEmpty(source.Path) || !PhotoOpenRequest.IsPhoto(source.Path))
        {
            throw new NotSupportedException("Choose a supported photo. Camera RAW and video files cannot be used in a platform layout.");
        }
    }

    static PhotoCropInfo ReadInfo(BitmapDecoder decoder)
    {
        // Zero frames is rejected as well as more than one.
        if (decoder.FrameCount != 1)
        {
            throw new NotSupportedException("Animated and multi-page photos cannot be used in a platform layout. Choose a single-frame photo.");
        }
        uint width = decoder.OrientedPixelWidth;
        uint height = decoder.OrientedPixelHeight;
        // The int.MaxValue checks come before the int casts below. The ulong product compares the
        // pixel count with PhotoCropService.MaxSourcePixels without overflowing.
        if (width == 0 || height == 0 || width > int.MaxValue || height > int.MaxValue || (ulong)width * height > PhotoCropService.MaxSourcePixels)
        {
            throw new NotSupportedException("This photo is too large to compose safely. The current limit is 64 megapixels.");
        }
        return new PhotoCropInfo((int)width, (int)height);
    }

    /// <summary>"1 byte", grouped byte counts below a million, and decimal megabytes from a million up.</summary>
    static string FormatSizeLimit(long bytes) => bytes switch
    {
        < 1_000_000 => bytes == 1 ? "1 byte" : $"{bytes:N0} bytes",
        _ => $"{bytes / 1_000_000.0:0.##} MB"
    };
}

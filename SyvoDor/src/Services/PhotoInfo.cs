/*
 * Opens the first usable copy of a media item's file and collects its size, modified time, pixel
 * dimensions and, for images, date taken, camera, title, location and keywords into one record.
 * The item's main path is tried before its other paths. A failure to open any path is an error,
 * but a failure while reading properties is only logged, leaving those fields at their defaults.
 * Cancellation is always passed on to the caller.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SyvoDor.Models;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace SyvoDor.Services;

internal sealed record PhotoFileDetails(string Path, ulong Size, uint Width, uint Height,
    DateTimeOffset? Taken, DateTimeOffset Modified, string Camera, string Title,
    double? Latitude, double? Longitude, string Keywords);

internal static class PhotoFileDetailsReader
{
    internal static async Task<PhotoFileDetails> ReadAsync(MediaItem item, CancellationToken token)
    {
        StorageFile? file = null;
        // The main path comes first, then the other paths, with blank and repeated entries
        // dropped; the first one that opens is used.
        foreach (var path in item.Paths.Prepend(item.Path).Where(path => !string.IsNullOrWhiteSpace(path)).Distinct())
        {
            token.ThrowIfCancellationRequested();
            try
            {
                file = await StorageFile.GetFileFromPathAsync(path).AsTask(token);
                break;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it is not mistaken for an unreadable path and
                // skipped.
                throw;
            }
            catch (Exception)
            {
                // Try the next source.
            }
        }
        if (file is null)
        {
            throw new IOException("The original file is unavailable.");
        }
        // Size and modified time come from basic properties, which are read outside the try below,
        // so a failure here reaches the caller.
        var basic = await file.GetBasicPropertiesAsync().AsTask(token);
        uint width = 0, height = 0;
        DateTimeOffset? taken = null; var camera = ""; var title = "";
        string keywords = "";
        double? latitude = null, longitude = null;
        try
        {
            if (item.MediaType == "Video")
            {
                var video = await file.Properties.GetVideoPropertiesAsync().AsTask(token);
                (width, height, title) = (video.Width, video.Height, video.Title);
            }
            else
            {
                var image = await file.Properties.GetImagePropertiesAsync().AsTask(token);
                (width, height) = (image.Width, image.Height);
                // Orientations 5 through 8 involve a quarter turn, so the stored size is swapped
                // to give the displayed size: a 4000×3000 image with orientation 6 is reported as
                // 3000×4000.
                if ((int)image.Orientation is >= 5 and <= 8)
                {
                    (width, height) = (height, width);
                }
                // A year of 1601 or earlier counts as no date taken, and the field stays null.
                if (image.DateTaken.Year > 1601)
                {
                    taken = image.DateTaken;
                }
                // Blank parts are dropped and a model equal to the maker is shown once, so "X" and
                // "X" gives "X", not "X · X".
                camera = string.Join(" · ", new[] { image.CameraManufacturer, image.CameraModel }
                    .Where(value => !string.IsNullOrWhiteSpace(value)).Distinct());
                title = image.Title;
                latitude = image.Latitude; longitude = image.Longitude;
                keywords = string.Join(", ", image.Keywords);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exception)
        {
            // A property failure is recorded and the record is still returned, with zero
            // dimensions and empty text where values were not read.
            InternalDiagnostics.Record("photo-info.properties", exception);
        }
        token.ThrowIfCancellationRequested();
        return new PhotoFileDetails(file.Path, basic.Size, width, height, taken, basic.DateModified,
            camera, title, latitude, longitude, keywords);
    }

}

using SyvoDor.Models;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace SyvoDor.Services;

/// <summary>
/// Encoded thumbnails from the Windows shell thumbnail cache, which also covers videos.
/// </summary>
public sealed class ThumbnailService
{
    /// <summary>One instance for the app, so every view shares its in-flight work.</summary>
    public static ThumbnailService Shared { get; } = new();

    /// <summary>A shell thumbnail larger than this is not read into memory.</summary>
    private const ulong MaxThumbnailBytes = 64UL * 1024 * 1024;
    private readonly SharedThumbnailPreparation<byte[]> _preparation = new();
    // Background reads (e.g. the editor's clip pictures) keep out of the way of what is on screen.
    private readonly ThumbnailWorkGate _gate = new();

    private ThumbnailService() { }

    /// <summary>
    /// Image bytes for the item at about size pixels on the long side, or an empty array when no
    /// copy of the file gives one. Requests for the same item and size share one read; cancelling
    /// ends only this caller's wait. foreground marks a thumbnail the user is looking at: each one
    /// holds background reads back for a moment, and a background read asked for again in the
    /// foreground goes at once.
    /// </summary>
    public Task<byte[]> LoadAsync(MediaItem item, uint size, CancellationToken token, bool foreground = true)
    {
        ArgumentNullException.ThrowIfNull(item);
        ArgumentOutOfRangeException.ThrowIfZero(size);
        if (foreground) _gate.Pulse();
        return _preparation.GetAsync($"{size}|{item.Key}|{item.Path}", foreground, async promoted =>
        {
            await _gate.WaitAsync(promoted);
            return await ReadAsync(item, size);
        }, token);
    }

    /// <summary>
    /// The primary path first, then the other known copies, each at most once; a copy that is
    /// missing or unreadable just moves on to the next.
    /// </summary>
    private static async Task<byte[]> ReadAsync(MediaItem item, uint size)
    {
        foreach (var path in item.Paths.Prepend(item.Path).Where(path => !string.IsNullOrWhiteSpace(path))
                     .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(path);
                using var thumbnail = await file.GetThumbnailAsync(ThumbnailMode.SingleItem, size,
                    ThumbnailOptions.ResizeThumbnail);
                if (thumbnail is null || thumbnail.Size is 0 or > MaxThumbnailBytes) continue;
                var bytes = new byte[thumbnail.Size];
                using var stream = thumbnail.AsStreamForRead();
                await stream.ReadExactlyAsync(bytes);
                return bytes;
            }
            catch (Exception)
            {
                // Try the next copy.
            }
        }
        return [];
    }
}

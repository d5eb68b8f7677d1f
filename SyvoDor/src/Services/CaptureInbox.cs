using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SyvoDor.Models;

namespace SyvoDor.Services;

/// <summary>
/// One capture as the screenshot workspace lists it. Id is derived from the full path (case
/// folded, as Windows paths compare), so a selection kept by Id survives a reload.
/// </summary>
public sealed record CaptureEntry(string Id, string Name, string Path, MediaItem Media, string SavedLabel, string LibraryLabel);

/// <summary>
/// The record of captures, a small JSON file kept in the screenshot folder (<paramref name="root"/>;
/// by default the folder ScreenshotOptions.Default names). It remembers when each capture or pasted
/// image was saved and which captures were added to the library; the images themselves are the
/// files in the capture folders, so a capture saved by another tool is listed too and a deleted
/// file drops out.
/// </summary>
public sealed class CaptureInbox(string? root = null)
{
    internal const string RecordName = ".syvodor-captures.json";
    private static readonly HashSet<string> Images = new(StringComparer.OrdinalIgnoreCase)
        { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp", ".tif", ".tiff", ".heic" };
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    // The workspace, quick view and the library import each make their own inbox over the same
    // record; one gate per process keeps their read-change-write turns apart. Another process (a
    // quick view opened from a file) can at worst lose one entry, as each write replaces the file
    // whole, and a capture in a listed folder is shown even without its entry.
    private static readonly SemaphoreSlim Gate = new(1, 1);

    private string Folder { get; } = Path.GetFullPath(root ?? ScreenshotOptions.Default.Folder);

    private string RecordPath => Path.Combine(Folder, RecordName);

    /// <summary>
    /// Creates the folder when it is missing and returns its full path. Relative paths are refused:
    /// they would resolve against whatever the working directory happens to be.
    /// </summary>
    public static string PrepareFolder(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Path.IsPathFullyQualified(folder))
            throw new ArgumentException("Choose a full folder path for captures.", nameof(folder));
        return Directory.CreateDirectory(folder).FullName;
    }

    /// <summary>
    /// Lists the images directly inside this inbox's folder and <paramref name="folders"/>, with the
    /// recorded captures that live elsewhere, newest first. Missing folders are skipped; a record
    /// that can't be read only loses the saved times and library marks, never the captures.
    /// </summary>
    public Task<IReadOnlyList<CaptureEntry>> LoadAsync(IEnumerable<string> folders) => Task.Run<IReadOnlyList<CaptureEntry>>(async () =>
    {
        var record = await ReadAsync();
        var known = record.Captures
            .GroupBy(capture => Key(capture.Path))
            .ToDictionary(group => group.Key, group => group.Last());
        var paths = new Dictionary<string, string>();
        foreach (var folder in folders.Prepend(Folder).Where(Path.IsPathFullyQualified).Select(Path.GetFullPath).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!Directory.Exists(folder)) continue;
            foreach (var file in Directory.EnumerateFiles(folder))
                if (Images.Contains(Path.GetExtension(file))) paths.TryAdd(Key(file), file);
        }
        foreach (var capture in known.Values)
            if (File.Exists(capture.Path)) paths.TryAdd(Key(capture.Path), capture.Path);
        return paths
            .Select(pair => Entry(pair.Key, pair.Value, known.GetValueOrDefault(pair.Key)))
            .OfType<CaptureEntry>()
            .OrderByDescending(entry => entry.Media.Captured, StringComparer.Ordinal)
            .ThenBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    });

    /// <summary>
    /// Records a capture or pasted image saved now. Recording a path again keeps its first time and
    /// its library mark.
    /// </summary>
    public Task RecordAsync(string path) => ChangeAsync(record =>
    {
        path = Path.GetFullPath(path);
        if (record.Captures.Any(capture => Key(capture.Path) == Key(path))) return;
        record.Captures.Add(new RecordedCapture { Path = path, Saved = DateTimeOffset.UtcNow });
    });

    /// <summary>Marks captures as added to the library, so the workspace labels them so.</summary>
    private Task MarkAddedAsync(IEnumerable<string> paths, DateTimeOffset added) => ChangeAsync(record =>
    {
        foreach (var path in paths.Select(Path.GetFullPath))
        {
            var capture = record.Captures.FirstOrDefault(capture => Key(capture.Path) == Key(path));
            if (capture is null)
                record.Captures.Add(capture = new RecordedCapture { Path = path, Saved = File.GetLastWriteTimeUtc(path) });
            capture.AddedToLibrary ??= added;
        }
    });

    /// <summary>
    /// Adds captures to the library and returns how many were not in it yet. The library takes
    /// folders, not files, so each new capture is copied into <paramref name="libraryFolder"/> and
    /// that folder is added (or, once it is a source, synced) through <paramref name="import"/>
    /// (ScreenshotLibraryImport.AddLocalFolderAsync in the app); the originals stay in the
    /// screenshot folder. Captures are marked added only once the import succeeded, so a failed
    /// import can simply be tried again.
    /// </summary>
    public async Task<int> AddToLibraryAsync(IReadOnlyList<CaptureEntry> captures, string libraryFolder,
        Func<string, CancellationToken, Task> import, CancellationToken cancellation)
    {
        var record = await ReadAsync();
        var added = record.Captures.Where(capture => capture.AddedToLibrary is not null).Select(capture => Key(capture.Path)).ToHashSet();
        var fresh = captures.Where(capture => !added.Contains(Key(capture.Path))).DistinctBy(capture => Key(capture.Path)).ToArray();
        if (fresh.Length == 0) return 0;
        libraryFolder = PrepareFolder(libraryFolder);
        await Task.Run(() =>
        {
            foreach (var capture in fresh)
            {
                cancellation.ThrowIfCancellationRequested();
                var length = new FileInfo(capture.Path).Length;
                string[] names = [capture.Name, Path.GetFileNameWithoutExtension(capture.Name) + " " + capture.Id + Path.GetExtension(capture.Name)];
                var copies = names.Select(name => Path.Combine(libraryFolder, name)).ToArray();
                // A copy left by an earlier, interrupted add is kept when it is the same size; a
                // different file of the same name is never overwritten, the copy takes the Id.
                if (copies.Any(copy => File.Exists(copy) && new FileInfo(copy).Length == length)) continue;
                var copy = copies.FirstOrDefault(copy => !File.Exists(copy))
                    ?? throw new IOException($"{capture.Name} can't be copied into the library folder: both its names are taken.");
                File.Copy(capture.Path, copy, overwrite: false);
            }
        }, cancellation);
        await import(libraryFolder, cancellation);
        await MarkAddedAsync(fresh.Select(capture => capture.Path), DateTimeOffset.UtcNow);
        return fresh.Length;
    }

    private static CaptureEntry? Entry(string key, string path, RecordedCapture? recorded)
    {
        var file = new FileInfo(path);
        // A file can vanish between the listing and this look.
        if (!file.Exists) return null;
        var saved = recorded?.Saved ?? new DateTimeOffset(file.LastWriteTimeUtc);
        var id = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..16];
        var media = new MediaItem
        {
            Key = "capture:" + id,
            Name = file.Name,
            Path = file.FullName,
            Paths = [file.FullName],
            Source = "Screenshots",
            // Round-trip UTC text sorts in time order as plain text.
            Captured = saved.UtcDateTime.ToString("o", CultureInfo.InvariantCulture),
            DateSource = recorded is null ? "FileMtime" : "Recorded",
            MediaType = "Photo",
            ByteSize = file.Length,
            ModifiedNs = (file.LastWriteTimeUtc - DateTime.UnixEpoch).Ticks * 100
        };
        var local = saved.ToLocalTime();
        return new(id, file.Name, file.FullName, media,
            "Saved " + local.ToString("g", CultureInfo.CurrentCulture),
            recorded?.AddedToLibrary is { } added
                ? "Added to library " + added.ToLocalTime().ToString("d", CultureInfo.CurrentCulture)
                : "Not in library yet");
    }

    private static string Key(string path) => path.ToUpperInvariant();

    private async Task<CaptureRecord> ReadAsync()
    {
        // Read under the gate too, so a read never meets the record while a write replaces it.
        await Gate.WaitAsync();
        try
        {
            await using var stream = File.OpenRead(RecordPath);
            return await JsonSerializer.DeserializeAsync<CaptureRecord>(stream, Json) ?? new();
        }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException or JsonException)
        {
            return new();
        }
        finally { Gate.Release(); }
    }

    private async Task ChangeAsync(Action<CaptureRecord> change)
    {
        await Gate.WaitAsync();
        try
        {
            PrepareFolder(Folder);
            CaptureRecord record;
            try
            {
                await using var stream = File.OpenRead(RecordPath);
                record = await JsonSerializer.DeserializeAsync<CaptureRecord>(stream, Json) ?? new();
            }
            catch (FileNotFoundException) { record = new(); }
            catch (JsonException)
            {
                // An unreadable record is set aside rather than overwritten, so its marks can
                // still be recovered by hand.
                File.Copy(RecordPath, RecordPath + ".bad", overwrite: true);
                record = new();
            }
            change(record);
            // The new record replaces the old one in one move, so a reader never sees half a file.
            var temporary = RecordPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                await File.WriteAllTextAsync(temporary, JsonSerializer.Serialize(record, Json));
                File.Move(temporary, RecordPath, overwrite: true);
            }
            finally { if (File.Exists(temporary)) File.Delete(temporary); }
        }
        finally { Gate.Release(); }
    }

    private sealed class CaptureRecord
    {
        public List<RecordedCapture> Captures { get; set; } = [];
    }

    private sealed class RecordedCapture
    {
        public string Path { get; set; } = "";
        public DateTimeOffset Saved { get; set; }
        public DateTimeOffset? AddedToLibrary { get; set; }
    }
}

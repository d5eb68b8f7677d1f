/*
 * Saves a capped snapshot of one library's media rows as a JSON file and restores it later, with
 * one file for each combination of workspace, library and screenshot flag, named by a SHA-256
 * hash. SaveAsync copies the overview and up to MaxItems rows into a Document and checks it with
 * Validate. It then serializes into a size-bounded memory buffer, writes a temporary file and
 * moves that file over the destination. LoadAsync builds the same file name, deserializes the
 * file, runs Validate again and rejects snapshots whose version, identity, flag or age don't
 * match, returning null instead of throwing. Both methods run on the thread pool and share one
 * static semaphore, so file reads and replacements in the process happen one at a time.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using SyvoDor.Models;

namespace SyvoDor.Services;

/// <summary>Startup-only approximate filename snapshot; it is never exact and TTL is enforced on every read.</summary>
public sealed class StartupLibraryCache
{
    /// <summary>
    /// Load compares this exactly, so raising it makes every existing file read as absent.
    /// </summary>
    public const int CurrentVersion = 1;
    /// <summary>
    /// Save cuts the item list to this many rows, and Validate rejects documents with more. For
    /// example, 600 items save as 512 rows with a total of 600, which is why Total may exceed
    /// Items.Length.
    /// </summary>
    public const int MaxItems = 512;
    /// <summary>
    /// The limit applies to serialized bytes on save through BoundedMemoryStream and to file length
    /// on load.
    /// </summary>
    public const int MaxSnapshotBytes = 8 * 1024 * 1024;
    public static readonly TimeSpan MaxAge = TimeSpan.FromDays(30);
    private const int MaxSources = 512;
    private const int MaxPathLength = 4096;
    private const int MaxAliases = 16;
    /// <summary>
    /// The semaphore is static, so every instance shares it, whatever its directory.
    /// </summary>
    private static readonly SemaphoreSlim Access = new(1, 1);
    /// <summary>
    /// Unknown JSON properties fail deserialization with a JsonException, which LoadAsync turns
    /// into null.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        MaxDepth = 12,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow
    };

    private readonly string _directory;
    /// <summary>
    /// Without a root, the cache uses the local application data folder, and GetFullPath makes the
    /// stored directory absolute.
    /// </summary>
    public StartupLibraryCache(string? rootDirectory = null) => _directory = Path.GetFullPath(rootDirectory
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SyvoDor", "startup-cache"));

    public Task<StartupLibrarySnapshot?> LoadAsync(string workspace, string libraryId, bool hideScreenshots,
        CancellationToken cancellationToken = default) => Task.Run(async () =>
    {
        cancellationToken.ThrowIfCancellationRequested();
        // An invalid workspace or library id yields null, not an exception.
        if (!TryIdentity(workspace, libraryId, out var workspaceId, out var normalizedLibrary)) return null;
        var file = FileFor(workspaceId, normalizedLibrary, hideScreenshots);
        // This check runs before the lock is taken, so a file deleted in between surfaces as an
        // IOException inside the try and still yields null.
        if (!File.Exists(file)) return null;
        await Access.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var info = new FileInfo(file);
            // Empty or oversized files are skipped before any parsing.
            if (info.Length == 0 || info.Length > MaxSnapshotBytes) return null;
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 16384,
                FileOptions.Asynchronous | FileOptions.SequentialScan);
            var document = await JsonSerializer.DeserializeAsync<Document>(stream, JsonOptions, cancellationToken)
                .ConfigureAwait(false);
            if (document is null) return null;
            // Validate throws ArgumentException on malformed content, and the catch below turns
            // that into null.
            Validate(document);
            // A well-formed file is still discarded if it is older than MaxAge or was written for
            // a different version, identity or screenshot flag.
            if (document.Version != CurrentVersion || document.WorkspaceId != workspaceId
                || document.LibraryId != normalizedLibrary || document.HideScreenshots != hideScreenshots
                || DateTimeOffset.UtcNow - document.SavedUtc > MaxAge || document.Total < document.Items.Length)
            {
                return null;
            }
            return new StartupLibrarySnapshot(document.Version, document.LibraryId, document.SavedUtc,
                document.HideScreenshots, document.Sort, document.Total, document.Overview,
                [.. document.Items.Select(ToMediaItem)]);
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException
            or JsonException or OverflowException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
        finally
        {
            Access.Release();
        }
    }, cancellationToken);

    /// <summary>
    /// Unlike LoadAsync, save throws on a bad identity or bad input instead of returning quietly.
    /// </summary>
    public Task SaveAsync(string workspace, string libraryId, bool hideScreenshots, string sort, int total,
        LibraryOverview overview, IReadOnlyList<MediaItem> items, CancellationToken cancellationToken = default)
        => Task.Run(async () =>
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!TryIdentity(workspace, libraryId, out var workspaceId, out var normalizedLibrary))
            throw new ArgumentException("The startup cache requires a full workspace path and verified library identity.");
        ArgumentNullException.ThrowIfNull(overview);
        ArgumentNullException.ThrowIfNull(items);
        if (overview.Sources is null || overview.Sources.Count > MaxSources)
            throw new ArgumentException("The startup cache source list is invalid.");
        // The overview is copied with a lowercased LibraryId so that it matches normalizedLibrary
        // in Validate's equality check. Null sources stay null so that Validate rejects them.
        var safeOverview = new LibraryOverview
        {
            LibraryId = overview.LibraryId?.ToLowerInvariant(),
            Total = overview.Total,
            Photos = overview.Photos,
            Videos = overview.Videos,
            Pending = overview.Pending,
            Sources = [.. overview.Sources.Select(source => source is null ? null! : new LibrarySource
                {
                    Id = source.Id,
                    Name = source.Name,
                    Path = source.Path
                })]
        };
        var rows = new Row[Math.Min(MaxItems, items.Count)];
        for (var index = 0; index < rows.Length; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var item = items[index] ?? throw new ArgumentException("A startup cache row was empty.");
            // Aliases after the first MaxAliases are dropped without error, and a null Paths
            // becomes an empty array.
            var aliases = item.Paths?.Take(MaxAliases).ToArray() ?? [];
            rows[index] = new Row(item.Key, item.Hash, item.Name, item.Path, aliases, item.Source, item.Occurrences,
                item.Captured, item.DateSource, item.MediaType, item.ByteSize, item.ModifiedNs,
                item.IsTextScreenshot);
        }
        var document = new Document(CurrentVersion, workspaceId, normalizedLibrary, DateTimeOffset.UtcNow,
            hideScreenshots, sort, total, safeOverview, rows);
        // Validating before serializing means bad input throws ArgumentException and no file is
        // touched.
        Validate(document);
        // Output beyond MaxSnapshotBytes throws InvalidDataException here, before the destination
        // is opened.
        using var bytes = new BoundedMemoryStream(MaxSnapshotBytes);
        await JsonSerializer.SerializeAsync(bytes, document, JsonOptions, cancellationToken).ConfigureAwait(false);
        var destination = FileFor(workspaceId, normalizedLibrary, hideScreenshots);
        // A unique temporary name beside the destination keeps the later move inside one
        // directory.
        var temporary = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await Access.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            Directory.CreateDirectory(_directory);
            // CreateNew fails instead of reusing an existing file, and WriteThrough asks the OS to
            // write through its cache to disk.
            await using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 16384,
                FileOptions.Asynchronous | FileOptions.WriteThrough))
            {
                // GetBuffer returns the whole backing array, which may be longer than the data, so
                // only Length bytes are written.
                await stream.WriteAsync(bytes.GetBuffer().AsMemory(0, (int)bytes.Length), cancellationToken)
                    .ConfigureAwait(false);
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            cancellationToken.ThrowIfCancellationRequested();
            // Writing to a temporary file first means a load holding the lock sees either the old
            // complete file or the new one.
            File.Move(temporary, destination, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary file is already gone, and after a failure this
            // removes the partial file. The inner finally releases the lock even if the delete
            // throws an exception type that isn't caught.
            try { File.Delete(temporary); }
            catch (Exception cleanup) when (cleanup is IOException or UnauthorizedAccessException) { }
            finally { Access.Release(); }
        }
    }, cancellationToken);

    /// <summary>
    /// The flag adds "hidden" or "all" to the hashed text, so the two modes of one library are kept
    /// in separate files.
    /// </summary>
    private string FileFor(string workspaceId, string libraryId, bool hideScreenshots) =>
        Path.Combine(_directory, Hash(workspaceId + "|" + libraryId + "|" + (hideScreenshots ? "hidden" : "all")) + ".json");

    /// <summary>
    /// The workspace must be a fully qualified path without control characters and at most
    /// MaxPathLength long, and the library id must be 64 hex digits. Trimming trailing separators,
    /// unifying separator characters and uppercasing on Windows make "C:\Photos\" and "c:/Photos"
    /// produce the same workspace id.
    /// </summary>
    private static bool TryIdentity(string? workspace, string? libraryId, out string workspaceId, out string normalizedLibrary)
    {
        workspaceId = normalizedLibrary = "";
        if (!IsHexIdentity(libraryId) || !IsFullPath(workspace)) return false;
        try
        {
            var full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(workspace!))
                .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            if (OperatingSystem.IsWindows()) full = full.ToUpperInvariant();
            workspaceId = Hash(full);
            normalizedLibrary = libraryId!.ToLowerInvariant();
            return true;
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or IOException)
        {
            return false;
        }
    }
    /// <summary>
    /// The result is 64 uppercase hex characters, which passes IsHexIdentity.
    /// </summary>
    private static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    private static bool IsHexIdentity(string? value) => value is { Length: 64 } && value.All(Uri.IsHexDigit);
    /// <summary>
    /// When empty is false, the string must have at least one character, and a null string never
    /// passes.
    /// </summary>
    private static bool IsText(string? value, int maximum, bool empty = true) => value is not null
        && value.Length <= maximum && (empty || value.Length > 0) && !value.Any(char.IsControl);
    private static bool IsFullPath(string? value) => IsText(value, MaxPathLength, false) && Path.IsPathFullyQualified(value!);

    /// <summary>
    /// Save and load share this check, so a file is accepted under exactly the rules it was written
    /// under.
    /// </summary>
    private static void Validate(Document document)
    {
        // Photos and Videos are added as long so that two large counts can't overflow int before
        // the comparison.
        if (!IsHexIdentity(document.WorkspaceId) || !IsHexIdentity(document.LibraryId)
            || document.Sort is not ("newest" or "oldest" or "custom") || document.Total < 0
            || document.Items is null || document.Items.Length > MaxItems || document.Total < document.Items.Length
            || document.Overview is null || document.Overview.LibraryId != document.LibraryId
            || document.Overview.Total < document.Total
            || document.Overview.Photos < 0 || document.Overview.Videos < 0 || document.Overview.Pending < 0
            || (long)document.Overview.Photos + document.Overview.Videos != document.Overview.Total
            || document.Overview.Pending > document.Overview.Total
            || document.Overview.Sources is null || document.Overview.Sources.Count > MaxSources)
        {
            throw new ArgumentException("The startup cache summary is invalid.");
        }
        // Ordinal sets reject duplicate source ids here and duplicate row keys below.
        var sources = new HashSet<string>(StringComparer.Ordinal);
        foreach (var source in document.Overview.Sources)
        {
            if (source is null || !IsText(source.Id, 256, false) || !sources.Add(source.Id)
                || !IsText(source.Name, 512, false) || !IsFullPath(source.Path))
                throw new ArgumentException("The startup cache source is invalid.");
        }
        var keys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var row in document.Items)
        {
            // Hash may be empty or exactly 64 hex digits, while Source, Captured and DateSource
            // may be empty but not null.
            if (row is null || !IsText(row.Key, 4608, false) || !keys.Add(row.Key)
                || (row.Hash != "" && !IsHexIdentity(row.Hash))
                || !IsText(row.Name, 512, false) || !IsFullPath(row.Path)
                || row.Paths is null || row.Paths.Length > MaxAliases || row.Paths.Any(path => !IsFullPath(path))
                || !IsText(row.Source, 512, true) || row.Occurrences < 0 || !IsText(row.Captured, 128, true)
                || !IsText(row.DateSource, 128, true)
                || row.MediaType is not ("Photo" or "Video") || row.ByteSize < 0 || row.ModifiedNs < 0)
                throw new ArgumentException("The startup cache media row is invalid.");
        }
    }

    /// <summary>
    /// The Paths array is assigned directly, so the MediaItem holds the same array as the
    /// deserialized row.
    /// </summary>
    private static MediaItem ToMediaItem(Row item) => new()
    {
        Key = item.Key,
        Hash = item.Hash,
        Name = item.Name,
        Path = item.Path,
        Paths = item.Paths,
        Source = item.Source,
        Occurrences = item.Occurrences,
        Captured = item.Captured,
        DateSource = item.DateSource,
        MediaType = item.MediaType,
        ByteSize = item.ByteSize,
        ModifiedNs = item.ModifiedNs,
        IsTextScreenshot = item.IsTextScreenshot
    };

    /// <summary>
    /// Row is the stored shape of an item, and IsTextScreenshot defaults to null when absent.
    /// </summary>
    private sealed record Row(string Key, string Hash, string Name, string Path, string[] Paths, string Source,
        int Occurrences, string Captured, string DateSource, string MediaType, long? ByteSize, long? ModifiedNs,
        bool? IsTextScreenshot = null);
    private sealed record Document(int Version, string WorkspaceId, string LibraryId, DateTimeOffset SavedUtc,
        bool HideScreenshots, string Sort, int Total, LibraryOverview Overview, Row[] Items);
    /// <summary>
    /// This memory stream refuses any write that would carry Position past the maximum. With the
    /// 8,388,608-byte limit, a 100-byte write at position 8,388,600 throws, because 8,388,600 is
    /// greater than 8,388,508.
    /// </summary>
    private sealed class BoundedMemoryStream(int maximum) : MemoryStream
    {
        private readonly int _maximum = maximum;
        private void Check(int count)
        {
            // Comparing against maximum minus count avoids the overflow that Position plus count
            // could cause.
            if (count < 0 || Position > _maximum - count)
                throw new InvalidDataException("The startup snapshot exceeds its size limit.");
        }
        public override void Write(byte[] buffer, int offset, int count) { Check(count); base.Write(buffer, offset, count); }
        public override void Write(ReadOnlySpan<byte> buffer) { Check(buffer.Length); base.Write(buffer); }
        /// <summary>
        /// The async overloads finish at once but go through Write, so the size check still applies
        /// to async serialization.
        /// </summary>
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Write(buffer, offset, count);
            return Task.CompletedTask;
        }
        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Write(buffer.Span);
            return ValueTask.CompletedTask;
        }
    }
}

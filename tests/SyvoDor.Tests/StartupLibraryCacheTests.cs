/*
 * Checks StartupLibraryCache, which writes one JSON snapshot of library items and overview into
 * its cache folder and loads it back only for the same workspace, library id and screenshot
 * filter. Saves validate every input and trim rows and aliases to fixed caps while keeping the
 * full total. Loads return null instead of throwing for snapshots that are stale, oversized or
 * changed on disk. Tests edit the saved file directly through JsonNode to set up those cases, and
 * Dispose removes the temporary tree.
 */
using System.Text.Json.Nodes;
using SyvoDor.Models;
using SyvoDor.Services;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>The start-up snapshot of the library: what it keeps, whom it answers, its size and age limits.</summary>
public sealed class StartupLibraryCacheTests : IDisposable
{
    /// <summary>
    /// Upper-case hex is used for saving while the overview and several loads use lower case, which
    /// shows id matching ignores case.
    /// </summary>
    private static readonly string Library = new('A', 64);
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-startup-").FullName;
    private readonly string _workspace;
    /// <summary>
    /// Each test gets a fresh cache over a cache folder under its own root.
    /// </summary>
    private readonly StartupLibraryCache _cache;

    public StartupLibraryCacheTests()
    {
        // The workspace is a real absolute folder, and every default item path lies inside it.
        _workspace = Directory.CreateDirectory(Path.Combine(_root, "workspace")).FullName;
        _cache = new(Path.Combine(_root, "cache"));
    }

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Total is always photos plus videos, and the single source points at the workspace.
    /// </summary>
    private LibraryOverview Overview(int photos = 2, int videos = 1) => new()
    {
        LibraryId = Library.ToLowerInvariant(), Total = photos + videos, Photos = photos, Videos = videos, Pending = 1,
        Sources = [new() { Id = "s1", Name = "Pictures", Path = _workspace }]
    };

    /// <summary>
    /// The path defaults to an absolute file in the workspace; aliases sets how many extra copy
    /// paths the item lists, and zero gives none.
    /// </summary>
    private MediaItem Item(int index, string path = "", int aliases = 1) => new()
    {
        Key = "k" + index, Hash = new string('b', 64), Name = $"p{index}.jpg",
        Path = path.Length > 0 ? path : Path.Combine(_workspace, $"p{index}.jpg"),
        Paths = [.. Enumerable.Range(0, aliases).Select(alias => Path.Combine(_workspace, $"copy{alias}-{index}.jpg"))],
        Source = "Pictures", Occurrences = 2, Captured = "2024-05-01T10:00:00", DateSource = "Exif",
        MediaType = "Photo", ByteSize = 1234, ModifiedNs = 5678, IsTextScreenshot = false
    };

    /// <summary>
    /// Saves with the newest sort and screenshots shown, giving total as the item count of the
    /// overview.
    /// </summary>
    private Task SaveAsync(int total, params MediaItem[] items) =>
        _cache.SaveAsync(_workspace, Library, false, "newest", total, Overview(total, 0), items);

    /// <summary>
    /// Assert.Single fails unless the cache folder holds exactly one snapshot file.
    /// </summary>
    private string SnapshotFile => Assert.Single(Directory.GetFiles(Path.Combine(_root, "cache"), "*.json"));

    [Fact]
    public async Task Saved_snapshot_loads_back_only_for_its_workspace_library_and_filter()
    {
        // A total of 3 with two items shows the total may exceed the rows kept.
        await _cache.SaveAsync(_workspace, Library, false, "oldest", 3, Overview(), [Item(1), Item(2)]);
        // The library id is matched whatever its case, and the workspace whatever its trailing separator.
        var snapshot = await _cache.LoadAsync(_workspace + Path.DirectorySeparatorChar, Library.ToLowerInvariant(), false);
        Assert.NotNull(snapshot);
        // The stored library id is the lower-case form, whichever case was saved.
        Assert.Equal((StartupLibraryCache.CurrentVersion, Library.ToLowerInvariant(), false, "oldest", 3),
            (snapshot.Version, snapshot.LibraryId, snapshot.HideScreenshots, snapshot.Sort, snapshot.Total));
        Assert.True(DateTimeOffset.UtcNow - snapshot.SavedUtc < TimeSpan.FromMinutes(1));
        Assert.Equal(("Pictures", _workspace), (snapshot.Overview.Sources[0].Name, snapshot.Overview.Sources[0].Path));
        var item = snapshot.Items[1];
        Assert.Equal(("k2", "p2.jpg", "Photo", 2, "Exif", 1234L, 5678L, false),
            (item.Key, item.Name, item.MediaType, item.Occurrences, item.DateSource, item.ByteSize, item.ModifiedNs, item.IsTextScreenshot));
        Assert.Equal(Item(2).Paths, item.Paths);
        // A different screenshot filter, workspace or library id, or a relative workspace, each
        // makes the load return null.
        Assert.Null(await _cache.LoadAsync(_workspace, Library, true));
        Assert.Null(await _cache.LoadAsync(Path.Combine(_root, "other"), Library, false));
        Assert.Null(await _cache.LoadAsync(_workspace, new string('c', 64), false));
        Assert.Null(await _cache.LoadAsync("relative", Library, false));
    }

    [Fact]
    public async Task Snapshot_keeps_at_most_512_rows_and_16_aliases_but_the_full_total()
    {
        // 600 rows, with only the first item carrying 20 aliases.
        await SaveAsync(600, [.. Enumerable.Range(0, 600).Select(index => Item(index, aliases: index == 0 ? 20 : 1))]);
        var snapshot = await _cache.LoadAsync(_workspace, Library, false);
        // Rows beyond MaxItems are dropped, while Total keeps the full 600.
        Assert.Equal(StartupLibraryCache.MaxItems, snapshot!.Items.Count);
        Assert.Equal(600, snapshot.Total);
        // The 20 aliases are cut to 16.
        Assert.Equal(16, snapshot.Items[0].Paths.Length);
    }

    [Fact]
    public async Task Invalid_snapshots_are_refused_on_save_and_ignored_on_load()
    {
        // Refused on save: an id that is not hex, an unknown sort, the same item twice, a relative
        // item path, and more items than the total.
        await Assert.ThrowsAsync<ArgumentException>(() => _cache.SaveAsync(_workspace, "not-hex", false, "newest", 1, Overview(), [Item(1)]));
        await Assert.ThrowsAsync<ArgumentException>(() => _cache.SaveAsync(_workspace, Library, false, "random", 3, Overview(), [Item(1)]));
        await Assert.ThrowsAsync<ArgumentException>(() => SaveAsync(2, Item(1), Item(1)));
        await Assert.ThrowsAsync<ArgumentException>(() => SaveAsync(1, Item(1, path: "relative.jpg")));
        await Assert.ThrowsAsync<ArgumentException>(() => SaveAsync(1, Item(1), Item(2)));
        await SaveAsync(1, Item(1));
        var node = JsonNode.Parse(File.ReadAllText(SnapshotFile))!;
        // Changing one stored row to a media type the cache does not accept makes the whole load
        // return null.
        node["Items"]![0]!["MediaType"] = "Document";
        File.WriteAllText(SnapshotFile, node.ToJsonString());
        Assert.Null(await _cache.LoadAsync(_workspace, Library, false));
    }

    [Fact]
    public async Task Snapshot_older_than_thirty_days_is_not_used()
    {
        await SaveAsync(1, Item(1));
        // Rewrites the saved time in place, so the age limit is tested without waiting.
        async Task<StartupLibrarySnapshot?> LoadSavedDaysAgo(double days)
        {
            var node = JsonNode.Parse(File.ReadAllText(SnapshotFile))!;
            node["SavedUtc"] = DateTimeOffset.UtcNow.AddDays(-days);
            File.WriteAllText(SnapshotFile, node.ToJsonString());
            return await _cache.LoadAsync(_workspace, Library, false);
        }
        // 29.9 and 30.1 days bracket the thirty-day limit.
        Assert.NotNull(await LoadSavedDaysAgo(29.9));
        Assert.Null(await LoadSavedDaysAgo(30.1));
    }

    [Fact]
    public async Task Oversized_snapshot_is_neither_written_nor_read()
    {
        await SaveAsync(1, Item(1));
        // 512 rows of 16 aliases near the 4096-character path limit come to over 32 MB.
        var longPath = Path.Combine(_workspace, new string('x', 3900));
        // Items start with no aliases; the next line gives each one 16 long paths, the alias cap.
        var huge = Enumerable.Range(0, 512).Select(index => Item(index, aliases: 0)).ToArray();
        foreach (var item in huge) item.Paths = [.. Enumerable.Range(0, 16).Select(alias => $"{longPath}{alias}-{item.Key}")];
        // The oversized save fails with InvalidDataException.
        await Assert.ThrowsAsync<InvalidDataException>(() => SaveAsync(512, huge));
        // The earlier snapshot is still there, until it grows past 8 MB itself.
        Assert.Equal("k1", (await _cache.LoadAsync(_workspace, Library, false))!.Items[0].Key);
        // Trailing spaces are valid JSON whitespace, so size alone makes the padded file
        // unreadable.
        File.AppendAllText(SnapshotFile, new string(' ', StartupLibraryCache.MaxSnapshotBytes));
        Assert.Null(await _cache.LoadAsync(_workspace, Library, false));
    }
}

using System.Collections;

namespace SyvoDor.Models;

/// <summary>
/// The library's items as far as they have been read, in the library's order, one per key. The
/// library answers in pages, so <see cref="Total"/> (the library's own count) can exceed
/// <see cref="Count"/>; what the gallery shows of it is MainPage.BrowseItems.
/// </summary>
public sealed class CatalogCollection : IReadOnlyList<MediaItem>
{
    private readonly List<MediaItem> _items = [];
    private readonly Dictionary<string, MediaItem> _byKey = new(StringComparer.Ordinal);

    public int Count => _items.Count;

    /// <summary>How many items the library holds; never less than Count.</summary>
    public int Total { get; private set; }

    public MediaItem this[int index] => _items[index];

    /// <summary>
    /// Starts over from the library's first page (or the startup snapshot). A key seen twice keeps
    /// its first place: a file changed between two reads must not show twice.
    /// </summary>
    public void ReplaceAll(IEnumerable<MediaItem> items, int total)
    {
        ArgumentNullException.ThrowIfNull(items);
        _items.Clear();
        _byKey.Clear();
        Append(items);
        Total = Math.Max(total, _items.Count);
    }

    /// <summary>
    /// Adds the library's next page and returns what was new. Items whose key is already here are
    /// skipped: when files change between two page reads, the library's order shifts and a page
    /// can repeat items of the previous one.
    /// </summary>
    public IReadOnlyList<MediaItem> AppendPage(IEnumerable<MediaItem> items, int total)
    {
        ArgumentNullException.ThrowIfNull(items);
        var added = Append(items);
        Total = Math.Max(total, _items.Count);
        return added;
    }

    public MediaItem? Find(string key) => _byKey.GetValueOrDefault(key);

    public IEnumerator<MediaItem> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private List<MediaItem> Append(IEnumerable<MediaItem> items)
    {
        var added = new List<MediaItem>();
        foreach (var item in items)
        {
            if (item is null || !_byKey.TryAdd(item.Key, item)) continue;
            _items.Add(item);
            added.Add(item);
        }
        return added;
    }
}

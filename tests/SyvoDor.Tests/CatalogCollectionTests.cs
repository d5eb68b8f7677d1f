using System.Collections.Specialized;
using SyvoDor.Models;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>The gallery's collections (linked in): the catalogue read in pages and the bulk replace.</summary>
public sealed class CatalogCollectionTests
{
    private static MediaItem Item(string key) => new() { Key = key, Name = key + ".png" };

    [Fact]
    public void ABulkReplaceRaisesOneReset()
    {
        var items = new BulkObservableCollection<MediaItem>([Item("a"), Item("b")]);
        var changes = new List<NotifyCollectionChangedAction>();
        items.CollectionChanged += (_, change) => changes.Add(change.Action);

        // The replacement may be built from the collection itself.
        items.ReplaceAll(items.Skip(1).Concat([Item("c"), Item("d")]));

        Assert.Equal([NotifyCollectionChangedAction.Reset], changes);
        Assert.Equal(["b", "c", "d"], items.Select(item => item.Key));
    }

    [Fact]
    public void ThePagesOfTheLibraryAddEachItemOnce()
    {
        var catalog = new CatalogCollection();
        catalog.ReplaceAll([Item("a"), Item("b"), Item("a")], total: 5);
        Assert.Equal((2, 5), (catalog.Count, catalog.Total));

        // Files changed between two reads shift the library's order; a repeated item is skipped.
        var added = catalog.AppendPage([Item("b"), Item("c")], total: 5);
        Assert.Equal(["c"], added.Select(item => item.Key));
        Assert.Equal(["a", "b", "c"], catalog.Select(item => item.Key));
        Assert.Same(added[0], catalog.Find("c"));

        // The library's total never reads as less than what is already here.
        catalog.AppendPage([Item("d"), Item("e"), Item("f")], total: 4);
        Assert.Equal((6, 6), (catalog.Count, catalog.Total));
    }
}

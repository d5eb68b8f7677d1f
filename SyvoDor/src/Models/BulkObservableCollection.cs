using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SyvoDor.Models;

/// <summary>
/// An ObservableCollection that can replace its whole content with one Reset notification. A list
/// view bound to it then rebuilds once, instead of once per removed and added item (thousands for
/// a library page).
/// </summary>
public class BulkObservableCollection<T> : ObservableCollection<T>
{
    public BulkObservableCollection() { }

    public BulkObservableCollection(IEnumerable<T> items) : base(items) { }

    /// <summary>Replaces every item with <paramref name="items"/>, raising a single Reset.</summary>
    public void ReplaceAll(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        CheckReentrancy();
        // Materialized first, so a source that enumerates this collection still sees the old
        // items rather than a half-cleared list.
        var replacement = items.ToList();
        Items.Clear();
        foreach (var item in replacement) Items.Add(item);
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}

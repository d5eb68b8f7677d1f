/*
 * Defines an immutable record that bundles a versioned library id, save time, sort, screenshot
 * visibility, total, overview and media items.
 */
namespace SyvoDor.Services
{
    using System;
    using System.Collections.Generic;
    using SyvoDor.Models;

    public sealed record StartupLibrarySnapshot(
        int Version,
        string LibraryId,
        DateTimeOffset SavedUtc,
        bool HideScreenshots,
        string Sort,
        int Total,
        LibraryOverview Overview,
        IReadOnlyList<MediaItem> Items);
}

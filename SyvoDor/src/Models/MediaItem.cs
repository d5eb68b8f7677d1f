using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyvoDor.Models;

/// <summary>
/// One photo or video as the library lists it. Text members default to "" rather than null
/// because the views and the startup cache test only Length; Metadata stays an undefined
/// JsonElement until the library supplies one.
/// </summary>
public sealed class MediaItem
{
    public string Key { get; set; } = "";
    /// <summary>SHA-256 of the content as 64 hex digits, or "" while it is not known.</summary>
    public string Hash { get; set; } = "";
    public string Name { get; set; } = "";
    public string Path { get; set; } = "";
    /// <summary>Other known copies of the same content; the primary Path may be repeated here.</summary>
    public string[] Paths { get; set; } = [];
    /// <summary>Id of the library source (folder) the item came from, as FailedMediaReviewItem fills it.</summary>
    public string Source { get; set; } = "";
    public int Occurrences { get; set; }
    /// <summary>Capture time as the library stored it; shown verbatim when it does not parse.</summary>
    public string Captured { get; set; } = "";
    /// <summary>Where Captured came from, e.g. "FileMtime" when only the file time was known.</summary>
    public string DateSource { get; set; } = "";
    /// <summary>"Photo" or "Video".</summary>
    public string MediaType { get; set; } = "";
    public bool? IsTextScreenshot { get; set; }
    public long? ByteSize { get; set; }
    public long? ModifiedNs { get; set; }
    public JsonElement Metadata { get; set; }
    public string Description { get; set; } = "";
    public string Address { get; set; } = "";
    public string AssetId { get; set; } = "";
    public bool IsFavorite { get; set; }
    public string SearchMatch { get; set; } = "";
    public string SearchExcerpt { get; set; } = "";

    /// <summary>The capture day as a gallery cell shows it; Captured verbatim when it does not parse.</summary>
    [JsonIgnore]
    public string DateLabel => Captured.Length == 0
        ? ""
        : DateTime.TryParse(Captured, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date.ToString("d MMM yyyy", CultureInfo.CurrentCulture)
            : Captured;

    /// <summary>The kind and the day, e.g. "Video · 3 Dec 2026"; a file time stands in for an unknown capture day.</summary>
    [JsonIgnore]
    public string Subtitle => string.Join(" · ", new[] { MediaType, DateLabel.Length > 0 && DateSource == "FileMtime" ? "file date " + DateLabel : DateLabel }
        .Where(part => part.Length > 0));

    /// <summary>What a screen reader says for a gallery cell: the name, then the subtitle.</summary>
    [JsonIgnore]
    public string AccessibleName => Subtitle.Length == 0 ? Name : $"{Name}, {Subtitle}";
}

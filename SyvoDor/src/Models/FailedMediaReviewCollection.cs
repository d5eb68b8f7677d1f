/*
 * Holds the data for reviewing media whose processing failed. This covers a page of review items
 * with paging fields, a selection key of item and source id, and the counts returned by an
 * exclusion request. Each item formats its own display and accessibility text, and can build a
 * MediaItem so it can be shown as a preview.
 */
namespace SyvoDor.Models;

public sealed class FailedMediaReviewItem
{
    public string Id { get; set; } = "";
    public string SourceId { get; set; } = "";
    public string File { get; set; } = "";
    public string RelativePath { get; set; } = "";
    public string MediaType { get; set; } = "";
    public string State { get; set; } = "";
    public string Reason { get; set; } = "";
    public string AssetId { get; set; } = "";
    public string ContentHash { get; set; } = "";
    public string ThumbnailPath { get; set; } = "";

    /// <summary>
    /// Anything other than a case-insensitive "video" is labelled Photo.
    /// </summary>
    public string Detail =>
        (MediaType.Equals("video", StringComparison.OrdinalIgnoreCase) ? "Video" : "Photo") +
        " · " + StateLabel;
    public string AccessibleName => $"{File}, {Detail}, {Reason}";
    /// <summary>
    /// Known state codes map to readable labels; any other code is shown unchanged.
    /// </summary>
    private string StateLabel => State switch
    {
        "NeedsAttention" => "Analysis failed",
        "HAD_ERRORS" => "Saved with quality issues",
        "Failed" => "Transcription failed",
        "Uncertain" => "No confirmed result",
        _ => State
    };

    /// <summary>
    /// Preview stays a blank MediaItem until PreparePreview is called after the item's fields are
    /// filled.
    /// </summary>
    public MediaItem Preview { get; private set; } = new();
    public void PreparePreview()
    {
        Preview = new()
        {
            Key = "review:" + Id,
            Hash = ContentHash,
            Name = File,
            Path = ThumbnailPath,
            Paths = string.IsNullOrWhiteSpace(ThumbnailPath) ? [] : [ThumbnailPath],
            MediaType = MediaType,
            Source = SourceId,
            AssetId = AssetId
        };
    }
}

public sealed class FailedMediaReviewPage
{
    public int Total { get; set; }
    public int NextOffset { get; set; }
    public bool HasMore { get; set; }
    public List<FailedMediaReviewItem> Items { get; set; } = [];
}

public sealed record FailedMediaSelection(string Id, string SourceId);

public sealed class FailedMediaExclusionResult
{
    public int Excluded { get; set; }
    public int Skipped { get; set; }
    public int Errors { get; set; }
}

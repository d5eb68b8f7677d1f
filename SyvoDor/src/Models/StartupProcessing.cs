namespace SyvoDor.Models;

/// <summary>
/// What the app may start on its own when the library opens: nothing, only reading file metadata,
/// or metadata plus AI enrichment and transcription (see SourcePendingWork.ShouldRun).
/// </summary>
public enum StartupProcessingMode
{
    Off,
    FileMetadata,
    Full
}

public static class StartupProcessing
{
    /// <summary>
    /// Library command line for the metadata pass over one source: the same "sync" the screenshot
    /// import runs. Off starts nothing, so it has no arguments. The id must be a GUID, the shape
    /// the library hands out, so a stray value can never turn into another command-line option.
    /// </summary>
    public static string[] Arguments(StartupProcessingMode mode, string sourceId)
    {
        if (mode is not (StartupProcessingMode.FileMetadata or StartupProcessingMode.Full))
            throw new ArgumentOutOfRangeException(nameof(mode), "Automatic processing is off.");
        if (!Guid.TryParse(sourceId, out _))
            throw new ArgumentException("The library source identity is invalid.", nameof(sourceId));
        return ["sync", sourceId, "--no-input"];
    }
}

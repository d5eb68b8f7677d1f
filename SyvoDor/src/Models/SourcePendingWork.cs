/*
 * Records which kinds of automatic processing are still pending for one source, and chooses the
 * next command-line arguments to run for it. ShouldRun decides eligibility from the pending flags
 * and the startup mode. Arguments picks a single step in priority order: metadata, then
 * enrichment, then video transcription, and otherwise a flush of saved results.
 */
namespace SyvoDor.Models;

using System.Globalization;

public sealed class SourcePendingWork
{
    public string SourceId { get; set; } = "";
    public bool MetadataPending { get; set; }
    public bool EnrichmentPending { get; set; }
    public bool TranscriptionPending { get; set; }
    public bool LocationsPending { get; set; }
    public bool SavedResultsPending { get; set; }
    public bool HasIssues { get; set; }
    public bool ReusedStatus { get; set; }
    public double ElapsedMs { get; set; }

    /// <summary>
    /// Off never runs anything. Metadata and saved results run in any other mode, but enrichment
    /// and transcription only run in Full.
    /// </summary>
    public bool ShouldRun(StartupProcessingMode mode) => mode != StartupProcessingMode.Off &&
        (MetadataPending || SavedResultsPending ||
            (mode == StartupProcessingMode.Full && (EnrichmentPending || TranscriptionPending)));

    public string[] Arguments(StartupProcessingMode mode, AiProcessingOptions options)
    {
        if (!ShouldRun(mode))
            throw new InvalidOperationException("No automatic work is eligible.");
        if (MetadataPending)
            return StartupProcessing.Arguments(StartupProcessingMode.FileMetadata, SourceId);
        if (mode == StartupProcessingMode.Full && EnrichmentPending)
        {
            // The options are validated before their limit and model are put into the arguments.
            options.Validate();
            var values = new[]
            {
                "byok", SourceId, "--limit", options.Limit.ToString(CultureInfo.InvariantCulture),
                "--model", options.Model
            };
            return options.ExcludeVideos
                ? values
                : options.TranscribeAudio
                    ? [.. values, "--include-videos", "--transcribe-audio"]
                    : [.. values, "--include-videos"];
        }
        if (mode == StartupProcessingMode.Full && TranscriptionPending &&
            !options.ExcludeVideos && options.TranscribeAudio)
            return ["transcribe-videos", SourceId, "--limit", options.Limit.ToString(CultureInfo.InvariantCulture)];

        // This step is also reached in Full mode when transcription is pending but the options
        // exclude videos or turn off audio transcription.
        return ["flush-byok", SourceId];
    }

}

namespace SyvoDor.Models;

/// <summary>
/// Choices for an AI enrichment run. ExcludeVideos wins over TranscribeAudio: without videos
/// there is no audio to transcribe (SourcePendingWork.Arguments relies on that order).
/// </summary>
public sealed record AiProcessingOptions(int Limit, string Model, bool ExcludeVideos, bool TranscribeAudio)
{
    /// <summary>
    /// Limit and Model go straight onto the library command line, so a non-positive limit, a blank
    /// model, whitespace or control characters, or a model starting with '-' (which the command
    /// line would read as an option) are refused before any process starts.
    /// </summary>
    public void Validate()
    {
        if (Limit <= 0)
            throw new ArgumentOutOfRangeException(nameof(Limit), "Choose at least one item to process.");
        if (string.IsNullOrWhiteSpace(Model) || Model.StartsWith('-')
            || Model.Any(character => char.IsWhiteSpace(character) || char.IsControl(character)))
            throw new ArgumentException("Choose a valid AI model.", nameof(Model));
    }
}

using System.Text.Json;
using SyvoDor.Models;

namespace SyvoDor.Services;

/// <summary>
/// The library back end's processing requests, as the processing windows and the library page use
/// them: the state, the failed-media review, retry, exclude, and running the pending steps.
/// </summary>
public static class LibraryProcessing
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static Task<ProcessingStatus> ReadStatusAsync(LibraryBridge bridge, CancellationToken cancellation) =>
        CallAsync<ProcessingStatus>(bridge, new { command = "processing", action = "status" }, cancellation);

    /// <summary>One page of saved failed media from <paramref name="offset"/>.</summary>
    public static Task<FailedMediaReviewPage> ReadFailedAsync(LibraryBridge bridge, int offset, CancellationToken cancellation) =>
        CallAsync<FailedMediaReviewPage>(bridge, new { command = "processing", action = "failed", offset }, cancellation);

    /// <summary>
    /// Retries exactly the chosen files. <paramref name="includeUnconfirmed"/> is the user's consent
    /// to retry results that may already have been billed; it is passed on as given, never assumed.
    /// </summary>
    public static Task RetryAsync(LibraryBridge bridge, FailedMediaSelection[] items, bool includeUnconfirmed, bool excludeVideos, CancellationToken cancellation) =>
        items.Length == 0
            ? Task.CompletedTask
            : CallAsync<JsonElement>(bridge, new { command = "processing", action = "retry", items, includeUnconfirmed, excludeVideos }, cancellation);

    public static Task<FailedMediaExclusionResult> ExcludeAsync(LibraryBridge bridge, FailedMediaSelection[] items, CancellationToken cancellation) =>
        // The status window allows 1 to 500 files a request; the same bound holds here for any caller.
        items.Length is 0 or > 500
            ? throw new ArgumentOutOfRangeException(nameof(items), "Exclude between 1 and 500 files at a time.")
            : CallAsync<FailedMediaExclusionResult>(bridge, new { command = "processing", action = "exclude", items }, cancellation);

    /// <summary>
    /// The selection without AI. Its options are never read: without AI no step takes them.
    /// </summary>
    public static ProcessingSelection WithoutAi { get; } = new(false, new AiProcessingOptions(1, "none", true, false));

    /// <summary>
    /// The library commands that do each source's next pending step. AI enrichment and transcription,
    /// which the back end may bill, are planned only when the user's selection includes AI; without
    /// it only file metadata and saved results are. Off plans nothing.
    /// </summary>
    public static IReadOnlyList<string[]> PendingSteps(ProcessingStatus status, StartupProcessingMode allowed, ProcessingSelection selection)
    {
        var mode = allowed == StartupProcessingMode.Full && !selection.IncludeAi ? StartupProcessingMode.FileMetadata : allowed;
        return status.Sources.Where(work => work.ShouldRun(mode)).Select(work => work.Arguments(mode, selection.Options)).ToArray();
    }

    /// <summary>
    /// Runs the pending steps one after another (see <see cref="PendingSteps"/>), each output line to
    /// <paramref name="onLine"/>, and returns how many ran. A failing step (one source's folder gone,
    /// say) doesn't keep the other sources' steps from running; once all ran, the failures are
    /// thrown together, each with the back end's own words.
    /// </summary>
    public static async Task<int> RunPendingAsync(LibraryBridge bridge, StartupProcessingMode allowed, ProcessingSelection selection,
        Action<string> onLine, CancellationToken cancellation)
    {
        var steps = PendingSteps(await ReadStatusAsync(bridge, cancellation), allowed, selection);
        var failures = new List<string>();
        foreach (var step in steps)
        {
            try { await bridge.RunCliAsync(step, onLine, cancellation); }
            catch (InvalidOperationException failure) { failures.Add(failure.Message); }
        }
        if (failures.Count > 0) throw new InvalidOperationException(string.Join(" ", failures.Distinct()));
        return steps.Count;
    }

    /// <summary>
    /// "Read new files": the pending file-metadata steps (nothing billed; the app stores no AI
    /// choice). The processing window runs it on request, the library page when the library opens.
    /// </summary>
    public static Task<int> ReadNewFilesAsync(LibraryBridge bridge, CancellationToken cancellation) =>
        RunPendingAsync(bridge, StartupProcessingMode.FileMetadata, WithoutAi, _ => { }, cancellation);

    /// <summary>
    /// A refused request comes back as {"error": …}; read as a page or a result it would look like an
    /// empty one, so it is turned into an exception first.
    /// </summary>
    private static async Task<T> CallAsync<T>(LibraryBridge bridge, object request, CancellationToken cancellation)
    {
        var reply = await bridge.CallAsync<JsonElement>(request, cancellation);
        if (reply.ValueKind == JsonValueKind.Object && reply.TryGetProperty("error", out var error))
            throw new InvalidOperationException(error.GetString() is { Length: > 0 } message ? message : "The library refused the request.");
        return reply.Deserialize<T>(Json) ?? throw new InvalidOperationException("The library sent an empty reply.");
    }
}

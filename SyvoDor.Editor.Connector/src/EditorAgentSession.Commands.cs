using System.Text.Json.Serialization;
using SyvoDor.Editor.Connector.StatusEndpoint;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Connector;

/// <summary>
/// One reply line: the command's result, or the code and message that refused it. A refusal's
/// result is null; a successful reply leaves out code and message.
/// </summary>
public sealed record EditorAgentReply(
    object? Result = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Code = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Message = null);

/// <param name="root">The managed project directory the app names in its launch command.</param>
/// <param name="token">The connection token; every request is authenticated again, so a revoked or
/// expired grant stops the next request, not only new sessions.</param>
public sealed partial class EditorAgentSession(string root, Guid projectId, string token)
{
    public const int Protocol = 1;

    private readonly string _root = Path.GetFullPath(root);
    private readonly EditorEngine _engine = new(new EditorProjectStore(EditorConnectionAccess.ProjectPath(root, projectId)));

    /// <summary>Lets a test reach the status endpoint stand-in and trust its certificate.</summary>
    internal Func<HttpMessageHandler>? StatusHandler { get; init; }

    /// <summary>Runs a request and turns the library's refusals into a reply with their code.</summary>
    public async Task<EditorAgentReply> ServeAsync(EditorAgentRequest request, CancellationToken cancellation = default)
    {
        try { return new(await RunAsync(request, cancellation)); }
        catch (EditorException e) { return new(null, e.Code, e.Message); }
        catch (MediaEngineException e) { return new(null, e.Code, e.Message); }
        catch (StatusEndpointException e) { return new(null, e.Code, "The progress report was not delivered."); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return new(null, "LOCAL_FILE_UNAVAILABLE", e.Message); }
    }

    /// <summary>
    /// Serves one request: protocol, then command, then the grant for that command's permission,
    /// then its fields. Refusals throw EditorException with a code.
    /// </summary>
    public Task<object?> RunAsync(EditorAgentRequest request, CancellationToken cancellation = default)
    {
        if (request.Protocol != Protocol)
            throw new EditorException("PROTOCOL_UNSUPPORTED", $"This connection speaks protocol {Protocol}.");
        (EditorPermissions permission, Func<Task<object?>> run) command = request.Command switch
        {
            "read-snapshot" => (EditorPermissions.Read, () => Done(_engine.Read())),
            "read-changes" => (EditorPermissions.Read, () => Done(_engine.Changes(request.AfterCursor))),
            "read-context" => (EditorPermissions.Read, () => Done(new EditorSessionContextStore(_root).Read(_engine.Read()))),
            "plan-cue-trim" => (EditorPermissions.Read, () => Done(_engine.PlanCueTrim(request.BaseRevision, Need(request.CueTrim, "cueTrim")))),
            "propose" => (EditorPermissions.Propose, () => Done(_engine.CreateProposal(request.BaseRevision,
                Need(request.Operations, "operations"), Need(request.Rationale, "rationale"), requestId: Need(request.RequestId, "requestId")))),
            "apply-approved" => (EditorPermissions.ApplyApproved, () => Done(_engine.ApplyProposal(Need(request.ProposalId, "proposalId"), Need(request.RequestId, "requestId")))),
            "undo" => (EditorPermissions.Undo, () => Done(_engine.Undo(request.BaseRevision, Need(request.RequestId, "requestId")))),
            "redo" => (EditorPermissions.Undo, () => Done(_engine.Redo(request.BaseRevision, Need(request.RequestId, "requestId")))),
            "export" => (EditorPermissions.Render, () => ExportAsync(request, cancellation)),
            "export-status" => (EditorPermissions.Render, async () => await new EditorExportJobs(_root, projectId).StatusAsync(Need(request.JobId, "jobId"), cancellation)),
            "compare" => (EditorPermissions.Render, () => CompareAsync(request, cancellation)),
            "inspect" => (EditorPermissions.InspectMedia, () => InspectAsync(request, cancellation)),
            "read-artifact" => (EditorPermissions.DeliverMedia, async () => await new EditorInspectionArtifacts(_root, projectId).ReadAsync(_engine.Read(), Need(request.ArtifactId, "artifactId"), cancellation)),
            "report-progress" => (EditorPermissions.ReportProgress, () => ReportAsync(request, cancellation)),
            _ => throw new EditorException("UNKNOWN_COMMAND", $"'{request.Command}' is not a command of this connection."),
        };
        EditorConnectionAccess.Authenticate(_root, projectId, token, command.permission);
        return command.run();
    }

    /// <summary>Queues the export and renders it in this request, so the reply is its outcome.</summary>
    private async Task<object?> ExportAsync(EditorAgentRequest request, CancellationToken cancellation)
    {
        var preset = Need(request.Preset, "preset");
        if (preset is not ("review" or "high-quality"))
            throw new EditorException("INVALID_FIELD", "preset must be \"review\" or \"high-quality\".");
        // ExportAsync looks the request's job up first, then refuses a new job whose revision the
        // project has moved on from (REVISION_CONFLICT).
        var jobs = new EditorExportJobs(_root, projectId);
        var job = await jobs.ExportAsync(_engine.Read(), request.BaseRevision, Need(request.RequestId, "requestId"), preset, cancellation);
        return await jobs.RenderAsync(job.JobId, cancellation);
    }

    /// <summary>Renders the passage a proposal changes, before and after, for review.</summary>
    private async Task<object?> CompareAsync(EditorAgentRequest request, CancellationToken cancellation)
    {
        var preview = _engine.PreviewProposal(Need(request.ProposalId, "proposalId"));
        using var media = Media();
        return await media.RenderComparisonAsync(preview.Before, preview.After,
            new ProjectFrameRange(Need(request.StartFrame, "startFrame"), Need(request.EndFrameExclusive, "endFrameExclusive")),
            request.ContextFrames, cancellationToken: cancellation);
    }

    private async Task<object?> InspectAsync(EditorAgentRequest request, CancellationToken cancellation)
    {
        var project = _engine.Read();
        var sourceId = Need(request.SourceId, "sourceId");
        var source = project.Sources.SingleOrDefault(s => s.Id == sourceId)
            ?? throw new EditorException("SOURCE_MISSING", "That source is not part of this project.");
        // TryParse also takes numbers, so IsDefined keeps out kinds that do not exist.
        if (!Enum.TryParse<InspectionKind>(Need(request.InspectionKind, "inspectionKind"), true, out var kind) || !Enum.IsDefined(kind))
            throw new EditorException("INVALID_FIELD", "inspectionKind must be frame, video or audio.");
        using var media = Media();
        var inspected = await media.InspectSourceAsync(source, project.Settings,
            new InspectionRequest(kind, Need(request.InFrame, "inFrame"), Need(request.OutFrameExclusive, "outFrameExclusive"), request.MaxDimension), cancellation);
        return await new EditorInspectionArtifacts(_root, projectId).PublishAsync(project, inspected, cancellation);
    }

    private async Task<object?> ReportAsync(EditorAgentRequest request, CancellationToken cancellation)
    {
        // The publisher re-checks the grant before every attempt, so revoking access stops retries.
        Action check = () => EditorConnectionAccess.Authenticate(_root, projectId, token, EditorPermissions.ReportProgress);
        var publisher = StatusHandler is null
            ? new StatusEndpointPublisher(_root, projectId) { CheckAuthorization = check }
            : new StatusEndpointPublisher(_root, projectId) { CheckAuthorization = check, HandlerFactory = StatusHandler };
        return await publisher.ReportAsync(Need(request.RequestId, "requestId"), Need(request.Progress, "progress"), cancellation);
    }

    /// <summary>The same FFmpeg choice and cache as the app's editor for this project directory.</summary>
    private FfmpegMediaEngine Media() => new(MediaEngineConfiguration.ReadOptions(_root, Path.Combine(_root, "cache")));

    private static Task<object?> Done(object? result) => Task.FromResult(result);
    private static T Need<T>(T? value, string field) where T : class => value ?? throw Missing(field);
    private static T Need<T>(T? value, string field) where T : struct => value ?? throw Missing(field);
    private static EditorException Missing(string field) => new("FIELD_REQUIRED", $"This command needs {field}.");
}

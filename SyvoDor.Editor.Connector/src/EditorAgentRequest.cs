/*
 * Holds a request as one flat, immutable record: only Protocol and Command must be given, and
 * every other field falls back to a default.
 */
using SyvoDor.Editor.Core;
using System.Text.Json.Serialization;
using SyvoDor.Editor.Connector.StatusEndpoint;

namespace SyvoDor.Editor.Connector;

/// <summary>
/// Record equality compares Operations by array reference, not contents, so two requests holding
/// separate but identical operation arrays are unequal.
/// </summary>
public sealed record EditorAgentRequest(
    int Protocol,
    string Command,
    long BaseRevision = 0,
    string? RequestId = null,
    long AfterCursor = 0,
    Guid? ProposalId = null,
    EditorOperation[]? Operations = null,
    string? Rationale = null,
    string? Preset = null,
    Guid? SourceId = null,
    long? InFrame = null,
    long? OutFrameExclusive = null,
    string? JobId = null,
    string? InspectionKind = null,
    int MaxDimension = 1280,
    string? ArtifactId = null,
    long? StartFrame = null,
    long? EndFrameExclusive = null,
    long ContextFrames = 60,
    CueTrimPlanRequest? CueTrim = null,
    StatusProgress? Progress = null);

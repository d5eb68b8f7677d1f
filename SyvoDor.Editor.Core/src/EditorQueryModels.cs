namespace SyvoDor.Editor.Core;

/// <summary>
/// Preview of how one donor clip is trimmed to make room for a sound-cue
/// timing change, with its source range before and after the trim.
/// </summary>
public sealed record DonorTrimImpact(
    Guid ClipId,
    Guid SourceId,
    string Label,
    long TimelineFramesLost,
    long BeforeSourceIn,
    long BeforeSourceOut,
    long AfterSourceIn,
    long AfterSourceOut,
    long? LostSourceIn,
    long? LostSourceOutExclusive);

/// <summary>
/// Preview of one later clip that the timing fix moves along the timeline. It gives the clip's
/// frame position before and after the fix. This record only describes the move, and it appears in
/// a plan's DownstreamMoves.
/// </summary>
public sealed record PlannedClipMove(
    Guid ClipId,
    string Label,
    long BeforeFrame,
    long AfterFrame);

/// <summary>
/// A complete preview for one sound-cue timing request, taken against a
/// given project revision.
/// </summary>
public sealed record CueTrimPlan(
    Guid ProjectId,
    long BaseRevision,
    CueTrimPlanRequest Request,
    bool CanApply,
    long TimingDeficitFrames,
    long FundedFrames,
    long UnfundedFrames,
    DonorTrimImpact[] DonorTrims,
    PlannedClipMove[] DownstreamMoves,
    EditorOperation[] Operations,
    string[] Warnings,
    string? FailureCode = null);

/*
 * Shared editor value types: enums for cue anchoring, strength and fit, immutable records for edit
 * proposals with their impact, previews, approvals and change pages, and an exception carrying a
 * code.
 */
namespace SyvoDor.Editor.Core;

public enum CueAnchor
{
    ClipStart,
    ClipEnd,
    SourceAction
}

public enum CueStrength
{
    Soft,
    Hard
}

public enum FitMode
{
    Fit,
    Fill
}

/// <summary>
/// Every before/after pair is nullable, so one impact row can leave any of start, in, out or
/// duration unset.
/// </summary>
public sealed record ProposalImpact(
    Guid ClipId,
    string Label,
    string SourceName,
    long? BeforeStart,
    long? AfterStart,
    long? BeforeIn,
    long? AfterIn,
    long? BeforeOut,
    long? AfterOut,
    long? BeforeDuration,
    long? AfterDuration);

public sealed record EditProposal(Guid Id, long BaseRevision, string Author, string Rationale, EditorOperation[] Operations, ProposalImpact[] Impact, string Hash, DateTimeOffset CreatedAt);

public sealed record ProposalPreview(EditProposal Proposal, ProjectSnapshot Before, ProjectSnapshot After);

public sealed record ApprovalReceipt(Guid Id, Guid ProposalId, string ProposalHash, long BaseRevision, string ApprovedBy, DateTimeOffset ApprovedAt);

public sealed record ChangePage(ProjectSnapshot Snapshot, EditorChangeEvent[] Events, long Cursor);

/// <summary>
/// Code is a separate property from the message, so callers can branch on it without parsing text.
/// </summary>
public sealed class EditorException(string code, string message) : Exception(message)
{
    public string Code { get; } = code;
}

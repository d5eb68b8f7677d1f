namespace SyvoDor.Editor.Connector;

using SyvoDor.Editor.Core;

/// <summary>Read-only editor context with explicit freshness and validity information.</summary>
/// <param name="ProjectId">Project whose canonical state the context observed.</param>
/// <param name="SessionId">Unique browser editing session identifier.</param>
/// <param name="ContextVersion">Positive browser-assigned monotonic sequence.</param>
/// <param name="ObservedRevision">Canonical project revision observed by the browser.</param>
/// <param name="SelectedClipId">Selected clip, if any.</param>
/// <param name="PlayheadFrame">Observed browser playhead in frames.</param>
/// <param name="View">Bounded browser view label.</param>
/// <param name="Active">Whether the browser session was active when it wrote the context.</param>
/// <param name="UpdatedUtc">UTC observation/write time.</param>
/// <param name="IsFresh">Whether the capture is recent and not from the future.</param>
/// <param name="RevisionMatches">Whether the observed revision matches the current canonical revision.</param>
/// <param name="SelectionValid">Whether the selection belongs to the current project snapshot.</param>
/// <param name="InvalidReason">Stable reason a context cannot be trusted.</param>
public sealed record EditorSessionContextView(
    Guid ProjectId,
    Guid SessionId,
    long ContextVersion,
    long ObservedRevision,
    Guid? SelectedClipId,
    long PlayheadFrame,
    string View,
    bool Active,
    DateTimeOffset UpdatedUtc,
    bool IsFresh,
    bool RevisionMatches,
    bool SelectionValid,
    string? InvalidReason);

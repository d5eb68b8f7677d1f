namespace SyvoDor.Editor.Connector;

/// <summary>Latest high-level browser editor context for one project.</summary>
/// <param name="ProjectId">Project whose revision and clips the browser was observing.</param>
/// <param name="SessionId">Unique browser editing session identifier.</param>
/// <param name="ContextVersion">Browser-assigned monotonic sequence within the session.</param>
/// <param name="ObservedRevision">Canonical project revision observed by the browser.</param>
/// <param name="SelectedClipId">Selected clip, or null when no clip is selected.</param>
/// <param name="PlayheadFrame">Browser playhead position in frames.</param>
/// <param name="View">Stable bounded browser view label.</param>
/// <param name="Active">Whether this session was active when it wrote the context.</param>
/// <param name="UpdatedUtc">UTC time when the browser observed the context.</param>
public sealed record EditorSessionContext(
    Guid ProjectId,
    Guid SessionId,
    long ContextVersion,
    long ObservedRevision,
    Guid? SelectedClipId,
    long PlayheadFrame,
    string View,
    bool Active,
    DateTimeOffset UpdatedUtc);

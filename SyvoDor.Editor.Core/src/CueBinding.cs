/*
 * Immutable record linking a cue to a clip at an anchor; strength defaults to hard, offset to zero
 * frames.
 */
namespace SyvoDor.Editor.Core;

public sealed record CueBinding(
    Guid Id,
    Guid CueId,
    Guid ClipId,
    CueAnchor Anchor,
    CueStrength Strength = CueStrength.Hard,
    long? SourceFrame = null,
    long OffsetFrames = 0,
    string Reason = "");

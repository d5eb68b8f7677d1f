/*
 * Immutable cue at a frame position; defaults to unlocked, user origin, full confidence.
 */
namespace SyvoDor.Editor.Core;

public sealed record MusicCue(
    Guid Id,
    long Frame,
    string Label,
    bool Locked = false,
    string Origin = "User",
    double Confidence = 1.0);

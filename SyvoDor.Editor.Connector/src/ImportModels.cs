/*
 * Immutable records that hold imported data: clip occurrences with optional appearance, audio and
 * review settings, plus cues and protected source ranges.
 */
namespace SyvoDor.Editor.Connector;

/// <summary>
/// Record equality compares UnsupportedEffects by array reference, so two occurrences whose effect
/// lists sit in separate arrays are unequal.
/// </summary>
public sealed record ImportOccurrence(
    string Key,
    string SourceKey,
    string TrackKey,
    long SourceInFrame,
    long SourceOutFrameExclusive,
    long TimelineStartFrame,
    long TimelineDurationFrames,
    string LegacyReference,
    string Label = "",
    Core.ClipAppearance? Appearance = null,
    Core.ClipAudio? Audio = null,
    ImportReview? Review = null,
    string[]? UnsupportedEffects = null);

public sealed record ImportReview(
    Core.ReviewDecision Decision,
    string Notes = "",
    bool TrimAllowed = true,
    bool ExtendDesired = false,
    bool Protected = false);

public sealed record ImportCue(string Key, long Frame, string Label, bool Locked = false, string Origin = "Imported", double Confidence = 1);
/// <summary>
/// With an exclusive out frame, InFrame 10 and OutFrameExclusive 20 span ten frames.
/// </summary>
public sealed record ImportProtection(string Key, string SourceKey, long InFrame, long OutFrameExclusive, string Reason);

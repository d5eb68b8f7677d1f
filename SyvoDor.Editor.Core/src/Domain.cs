/*
 * Immutable records describe editor timeline clips: how a clip looks, its audio, where a source
 * frame range sits on the timeline, and protected source ranges. ClipAppearance supplies its own
 * equality so that its keyframe array compares by contents.
 */
namespace SyvoDor.Editor.Core;

public sealed record ClipAppearance(
    FitMode Fit = FitMode.Fit,
    double Scale = 1,
    double PositionX = 0,
    double PositionY = 0,
    double RotationDegrees = 0,
    double Opacity = 1,
    long FadeInFrames = 0,
    long FadeOutFrames = 0,
    long DissolveInFrames = 0)
{
    public OpacityKeyframe[] OpacityKeyframes { get; init; } = [];

    /// <summary>
    /// Replaces the record's generated equality, which would compare the keyframe array by
    /// reference; a null array counts as empty.
    /// </summary>
    public bool Equals(ClipAppearance? other) =>
        other is not null
        && Fit == other.Fit
        && Scale == other.Scale
        && PositionX == other.PositionX
        && PositionY == other.PositionY
        && RotationDegrees == other.RotationDegrees
        && Opacity == other.Opacity
        && FadeInFrames == other.FadeInFrames
        && FadeOutFrames == other.FadeOutFrames
        && DissolveInFrames == other.DissolveInFrames
        && MemoryExtensions.SequenceEqual<OpacityKeyframe>(
            OpacityKeyframes ?? Array.Empty<OpacityKeyframe>(),
            other.OpacityKeyframes ?? Array.Empty<OpacityKeyframe>());

    /// <summary>
    /// Hashes the same fields, and each keyframe in order, so values that Equals calls equal also
    /// hash equal.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Fit);
        hash.Add(Scale);
        hash.Add(PositionX);
        hash.Add(PositionY);
        hash.Add(RotationDegrees);
        hash.Add(Opacity);
        hash.Add(FadeInFrames);
        hash.Add(FadeOutFrames);
        hash.Add(DissolveInFrames);
        foreach (var keyframe in OpacityKeyframes ?? Array.Empty<OpacityKeyframe>())
        {
            hash.Add(keyframe);
        }

        return hash.ToHashCode();
    }
}

public sealed record ClipAudio(
    bool Enabled = false,
    double Gain = 1,
    long FadeInFrames = 0,
    long FadeOutFrames = 0);

public sealed record EditorClip(
    Guid Id,
    Guid SourceId,
    Guid TrackId,
    long SourceInFrame,
    long SourceOutFrameExclusive,
    long TimelineStartFrame,
    long TimelineDurationFrames,
    string Label = "",
    ClipAppearance? Appearance = null,
    ClipAudio? Audio = null,
    Guid? ParentClipId = null)
{
    [System.Text.Json.Serialization.JsonIgnore]
    public long TimelineEndFrame => checked(TimelineStartFrame + TimelineDurationFrames);

    /// <summary>
    /// Source frames used per timeline frame; source 0 to 200 over 100 timeline frames gives
    /// 200/100, double speed.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Rational Speed => new(SourceOutFrameExclusive - SourceInFrame, TimelineDurationFrames);
}

public sealed record SourceProtection(
    Guid Id,
    Guid SourceId,
    long InFrame,
    long OutFrameExclusive,
    string Reason,
    string Author);

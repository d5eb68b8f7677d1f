/*
 * Holds immutable project model values: an exact frame-rate ratio that converts between seconds
 * and whole frames, sequence settings with a ready default, and records for source media, tracks
 * and opacity keyframes.
 */
namespace SyvoDor.Editor.Core;

public readonly record struct Rational(long Numerator, long Denominator)
{
    public double Value => (double)Numerator / Denominator;
    /// <summary>
    /// Computed in decimal and rounded to the nearest whole frame, with halves going away from
    /// zero; for example, 1 second at 30000/1001 is about 29.97, which rounds to 30 frames.
    /// </summary>
    public long SecondsToFrames(decimal seconds) => (long)decimal.Round(seconds * Numerator / Denominator, MidpointRounding.AwayFromZero);
    public decimal FramesToSeconds(long frames) => frames * (decimal)Denominator / Numerator;
    public Rational Reduced()
    {
        if (Numerator <= 0 || Denominator <= 0) throw new EditorException("INVALID_RATIONAL", "Frame rate and speed values must be positive.");
        // The check above keeps both parts positive, so the divisor is nonzero; for example, 60/2
        // reduces to 30/1.
        var gcd = (long)System.Numerics.BigInteger.GreatestCommonDivisor(Numerator, Denominator);
        return new(Numerator / gcd, Denominator / gcd);
    }
}

public sealed record SequenceSettings(int Width = 1920, int Height = 1080, Rational FrameRate = default, int AudioSampleRate = 48000)
{
    /// <summary>
    /// 30000/1001 is the 29.97 fps NTSC rate.
    /// </summary>
    public static SequenceSettings Default => new(1920, 1080, new(30000, 1001), 48000);
}

public sealed record SourceReference(Guid Id, string DisplayName, SourceKind Kind, string LocalPath, string Sha256, long DurationFrames, string? AssetId = null, Rational? OriginalFrameRate = null,
    int RotationDegrees = 0, string? TitleText = null, bool HasAudio = false);

public sealed record EditorTrack(Guid Id, string Name, TrackKind Kind, bool Locked = false, bool Muted = false, bool Solo = false, bool Visible = true);
public sealed record OpacityKeyframe(long Frame, double Opacity);

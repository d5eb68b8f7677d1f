/*
 * Immutable records carry media results between editor stages: a rendered export with its project
 * frame span, a before/after pair sharing one frame window, an inspection request and its hashed
 * output, and downsampled audio peaks.
 */
using SyvoDor.Editor.Core;

namespace SyvoDor.Editor.Media;

/// <summary>
/// When the trailing arguments are omitted, the result is marked as not from cache and its project
/// span is zero to zero.
/// </summary>
public sealed record RenderedMedia(
    string Path,
    Guid ProjectId,
    long Revision,
    string GraphHash,
    long FrameCount,
    int Width,
    int Height,
    Rational FrameRate,
    bool HasAudio,
    ExportPreset Preset,
    string ProvenancePath,
    bool FromCache = false,
    long ProjectStartFrame = 0,
    long ProjectEndFrameExclusive = 0);

public sealed record ProjectFrameRange(long StartFrame, long EndFrameExclusive)
{
    /// <summary>
    /// Checked subtraction throws OverflowException instead of wrapping; a range from 100 to 250
    /// gives 150, and an end before the start is not rejected, so it gives a negative count.
    /// </summary>
    public long FrameCount => checked(EndFrameExclusive - StartFrame);
}

public sealed record RenderedComparison(
    ProjectFrameRange Window,
    RenderedMedia Before,
    RenderedMedia After);

public sealed record InspectionRequest(
    InspectionKind Kind,
    long SourceInFrame,
    long SourceOutFrameExclusive,
    int MaxDimension = 1_280);

public sealed record InspectedMedia(
    string Path,
    string ProvenancePath,
    Guid SourceId,
    string SourceSha256,
    InspectionKind Kind,
    long SourceInFrame,
    long SourceOutFrameExclusive,
    Rational FrameRate,
    string OutputSha256);

/// <summary>
/// Absolute sample peaks from 0 to 1; peak i covers samples [i × SamplesPerPeak, (i + 1) ×
/// SamplesPerPeak) of TotalSamples at SampleRate.
/// </summary>
public sealed record SourceWaveform(int SampleRate, long TotalSamples, long SamplesPerPeak, float[] Peaks);

/*
 * Declares immutable value records for media engine settings, probe results for one file, and
 * render progress.
 */
using SyvoDor.Editor.Core;

namespace SyvoDor.Editor.Media;

/// <summary>
/// The cache limit defaults to 2 × 1024³ = 2,147,483,648 bytes; the 2L literal keeps the product a
/// long, because that value is one more than int.MaxValue.
/// </summary>
public sealed record MediaEngineOptions(
    string FfmpegPath,
    string FfprobePath,
    string CacheDirectory,
    int CpuThreads = 2,
    int ConcurrentRenders = 1,
    long CacheLimitBytes = 2L * 1024 * 1024 * 1024);

public sealed record MediaProbe(
    string Path,
    string Format,
    double DurationSeconds,
    int Width,
    int Height,
    Rational? FrameRate,
    long? FrameCount,
    bool HasVideo,
    bool HasAudio,
    int RotationDegrees,
    bool Interlaced,
    string? ColorTransfer,
    string Sha256);

public sealed record RenderProgress(long Revision, double Fraction, string Stage);

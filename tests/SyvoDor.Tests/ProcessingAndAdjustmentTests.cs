/*
 * Checks how SourcePendingWork and StartupProcessing turn a source's pending flags and the
 * start-up mode into library command arguments, and how PhotoAdjustments changes 4-byte pixels.
 * The expected arrays show the exact command words, and the pixel asserts trace the colour maths
 * and its input checks.
 */
using SyvoDor.Models;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>Pending library work and photo adjustments.</summary>
public sealed class ProcessingAndAdjustmentTests
{
    /// <summary>
    /// A random GUID gives each run a valid source id that never begins with a dash.
    /// </summary>
    private static readonly string Source = Guid.NewGuid().ToString();
    /// <summary>
    /// The same options go to every Arguments call; none of their values appear in the arguments
    /// expected below.
    /// </summary>
    private static readonly AiProcessingOptions Options = new(25, "vision-small", false, true);

    [Fact]
    public void Pending_work_runs_in_order_and_only_what_the_mode_allows()
    {
        // With every flag set, Off still runs nothing, and FileMetadata asks only for the sync
        // command.
        var work = new SourcePendingWork { SourceId = Source, MetadataPending = true, EnrichmentPending = true, TranscriptionPending = true };
        Assert.False(work.ShouldRun(StartupProcessingMode.Off));
        Assert.Equal(["sync", Source, "--no-input"], work.Arguments(StartupProcessingMode.FileMetadata, Options));
        // Once metadata is done, only enrichment and transcription remain.
        work.MetadataPending = false;
        // Enrichment and transcription wait for Full, which the app never runs; saved results are
        // flushed in any mode.
        Assert.False(work.ShouldRun(StartupProcessingMode.FileMetadata));
        Assert.Equal(["flush-byok", Source], new SourcePendingWork { SourceId = Source, SavedResultsPending = true }
            .Arguments(StartupProcessingMode.FileMetadata, Options));
    }

    [Fact]
    public void Source_ids_cannot_become_command_line_options()
    {
        // An id that looks like an option is refused; Off has no command, so asking for its
        // arguments is out of range.
        Assert.Throws<ArgumentException>(() => StartupProcessing.Arguments(StartupProcessingMode.FileMetadata, "--help"));
        Assert.Throws<ArgumentOutOfRangeException>(() => StartupProcessing.Arguments(StartupProcessingMode.Off, Source));
    }

    [Fact]
    public void Adjustments_change_colour_channels_only_within_their_ranges()
    {
        // Two pixels of four bytes each: a coloured one with alpha 77, and opaque mid-grey.
        byte[] pixels = [10, 128, 200, 77, 128, 128, 128, 255];
        // The original settings return equal values in a new array, so callers may change the
        // result without touching the input.
        var unchanged = PhotoAdjustments.Original.Apply(pixels);
        Assert.Equal(pixels, unchanged);
        Assert.NotSame(pixels, unchanged);
        // Exposure +1 doubles linear light: grey 128 (0.216 linear) becomes 0.432 linear, sRGB 175.6
        // rounded to 176; alpha is never touched.
        var brighter = new PhotoAdjustments(Exposure: 1).Apply(pixels);
        Assert.Equal([176, 176, 176, 255], brighter[4..]);
        // Alpha 77 of the first pixel survives the exposure change.
        Assert.Equal(77, brighter[3]);
        var grey = new PhotoAdjustments(Saturation: -1).Apply(pixels);
        // Full desaturation leaves the three colour channels equal.
        Assert.True(grey[0] == grey[1] && grey[1] == grey[2]);
        // Full brightness and full contrast push grey to 255, while alpha stays at 255.
        Assert.Equal([255, 255, 255, 255], new PhotoAdjustments(Brightness: 1, Contrast: 1).Apply(pixels)[4..]);
        // Out-of-range exposure, NaN tint, a buffer whose length is not a multiple of 4, and an
        // already-cancelled token are each refused.
        Assert.Throws<ArgumentException>(() => new PhotoAdjustments(Exposure: 2.5).Apply(pixels));
        Assert.Throws<ArgumentException>(() => new PhotoAdjustments(Tint: double.NaN).Validate());
        Assert.Throws<ArgumentException>(() => new PhotoAdjustments(Warmth: .5).Apply([1, 2, 3]));
        using var cancel = new CancellationTokenSource();
        cancel.Cancel();
        Assert.Throws<OperationCanceledException>(() => new PhotoAdjustments(Warmth: .5).Apply(pixels, cancel.Token));
    }
}

/*
 * Drives an external FFmpeg and ffprobe installation to register media sources, render project
 * snapshots to MP4, extract waveform peaks and produce small inspection artifacts. Renders and
 * inspections follow the same path: pin the input, check each original against its SHA-256
 * fingerprint, run FFmpeg into a temporary file, probe the result, re-check the originals, then
 * publish the file and a provenance JSON by non-overwriting moves. Cached artifacts are named by a
 * hash of the renderer version, the first line of `ffmpeg -version` and the serialized inputs, and
 * are reused only when their provenance and current file hash agree. Renders and inspections share
 * the _renders semaphore, while waveform decoding is serialized by _waveforms.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SyvoDor.Editor.Core;

namespace SyvoDor.Editor.Media;

/// <summary>
/// Results are published only after output validation, and preview or inspection artifacts live in
/// a size-bounded cache that PruneCache trims newest-first.
/// </summary>
public sealed class FfmpegMediaEngine : IDisposable
{
    /// <summary>
    /// Holds the caller's options with CacheDirectory made absolute, so every path combined with it
    /// is full and PruneCache can compare FileInfo.FullName against the kept path.
    /// </summary>
    private readonly MediaEngineOptions _options;
    private readonly MediaProbeReader _probe;
    /// <summary>
    /// Sized by ConcurrentRenders (1 or 2) and awaited by both RenderAsync and InspectSourceAsync,
    /// so those two kinds of job compete for the same slots.
    /// </summary>
    private readonly SemaphoreSlim _renders;
    /// <summary>
    /// Not readonly: EngineVersionAsync swaps in a fresh Lazy after a failed or cancelled version
    /// query, so a later call retries instead of reusing the failure.
    /// </summary>
    private Lazy<Task<string>> _engineVersion;
    /// <summary>
    /// Used for cloning, graph hashing, manifests and waveform caches; the serialized text is
    /// hashed, so changing these options changes every cache key.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    /// <summary>
    /// Part of the waveform cache key; changing it makes earlier waveform JSON files unreachable
    /// without deleting them.
    /// </summary>
    private const string WaveformVersion = "source-peak-windows-1";
    /// <summary>
    /// A count of one means only one waveform read, cache hit or decode, runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _waveforms = new(1);

    public FfmpegMediaEngine(MediaEngineOptions options)
    {
        // Accepts 1–16 CPU threads, 1–2 concurrent renders and a cache limit of at least 16 MiB;
        // anything else fails before any state is built.
        if (options.CpuThreads is < 1 or > 16 || options.ConcurrentRenders is < 1 or > 2 ||
            options.CacheLimitBytes < 16L * 1024 * 1024)
            throw new ArgumentOutOfRangeException(nameof(options));
        _options = options with { CacheDirectory = Path.GetFullPath(options.CacheDirectory) };
        // The probe reader receives the options as passed, not the copy with the resolved cache
        // directory.
        _probe = new MediaProbeReader(options);
        _renders = new SemaphoreSlim(options.ConcurrentRenders);
        // The version is read on first use, and the Lazy caches the task until a query fails. The
        // first output line is part of every cache key, so changing the FFmpeg binary invalidates
        // earlier artifacts.
        _engineVersion = NewEngineVersion();
    }

    /// <summary>
    /// Runs `ffmpeg -version` with a ten-second timeout and keeps only the trimmed first line; the
    /// query uses CancellationToken.None so cancelling one caller only abandons that caller's wait,
    /// not the shared task.
    /// </summary>
    private Lazy<Task<string>> NewEngineVersion() => new(async () => (await MediaProcess.RunAsync(
        _options.FfmpegPath,
        ["-version"],
        CancellationToken.None,
        timeout: TimeSpan.FromSeconds(10)).ConfigureAwait(false))
        .Split('\n')[0].Trim());

    /// <summary>
    /// Returns the cached engine version line, letting the caller's token end its own wait through
    /// WaitAsync while the underlying query keeps running for other callers.
    /// </summary>
    private async Task<string> EngineVersionAsync(CancellationToken token)
    {
        // Capturing the instance lets CompareExchange replace only this Lazy; if another caller
        // already swapped in a new one, the exchange does nothing.
        var current = _engineVersion;
        try { return await current.Value.WaitAsync(token).ConfigureAwait(false); }
        finally
        {
            // Runs whether the await succeeded or not; a task still running after the caller's
            // token fired is neither faulted nor cancelled, so it stays cached.
            if (current.Value.IsFaulted || current.Value.IsCanceled)
                Interlocked.CompareExchange(ref _engineVersion, NewEngineVersion(), current);
        }
    }

    /// <summary>
    /// Searches the SYVODOR_FFMPEG_DIR variable first, then each PATH entry, then a fixed folder on
    /// Windows, and returns the first folder holding both executables with 2 threads, 1 concurrent
    /// render and a 2 GiB cache.
    /// </summary>
    public static MediaEngineOptions DiscoverOptions(string cacheDirectory)
    {
        var folders = new[]
            { Environment.GetEnvironmentVariable("SYVODOR_FFMPEG_DIR") }
            .Concat((Environment.GetEnvironmentVariable("PATH") ?? "")
                .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            .Concat(OperatingSystem.IsWindows()
                ? ["C:/Development/ffmpeg-7.1.1/bin"]
                : Array.Empty<string>());
        var suffix = OperatingSystem.IsWindows() ? ".exe" : "";
        // Drops the null entry produced when the environment variable is unset, as well as blank
        // PATH entries.
        foreach (var folder in folders.Where(d => !string.IsNullOrWhiteSpace(d)))
        {
            var ffmpeg = Path.Combine(folder, "ffmpeg" + suffix);
            var ffprobe = Path.Combine(folder, "ffprobe" + suffix);
            if (File.Exists(ffmpeg) && File.Exists(ffprobe))
                return new MediaEngineOptions(ffmpeg, ffprobe, cacheDirectory, 2, 1, 2L * 1024 * 1024 * 1024);
        }
        // Reached only when no searched folder contains both ffmpeg and ffprobe.
        throw new MediaEngineException("ENGINE_UNAVAILABLE",
            "Choose a local FFmpeg installation in editor settings before previewing or exporting. " +
            "Projects can still be opened and edited offline.");
    }

    /// <summary>
    /// Passes false as the second argument, the same value RenderAsync uses for sources; rendered
    /// and inspected outputs are probed with true.
    /// </summary>
    public Task<MediaProbe> ProbeAsync(string path, CancellationToken cancellationToken = default)
        => _probe.ReadAsync(path, false, cancellationToken);

    public async Task<SourceReference> RegisterSourceAsync(
        string path,
        SequenceSettings settings,
        string? assetId = null,
        CancellationToken cancellationToken = default)
    {
        var probe = await ProbeAsync(path, cancellationToken).ConfigureAwait(false);
        // Kind is chosen by extension first, then by streams: an image extension is always Image,
        // an audio extension with sound is Audio even if ffprobe also reports a picture stream,
        // and other files become Video when they have a picture and Audio when they have only
        // sound.
        var extension = Path.GetExtension(path).ToLowerInvariant();
        var isImage = extension is ".png" or ".jpg" or ".jpeg" or ".bmp" or ".webp";
        var isAudio = extension is ".wav" or ".mp3" or ".flac" or ".m4a" or ".aac";
        var kind = isImage ? SourceKind.Image :
            isAudio && probe.HasAudio ? SourceKind.Audio :
            probe.HasVideo ? SourceKind.Video :
            probe.HasAudio ? SourceKind.Audio :
            throw new MediaEngineException("UNSUPPORTED_MEDIA",
                "This file has no supported picture or audio stream.");

        // Converts seconds to sequence frames: audio rounds up and video rounds down, each with a
        // one-millionth margin against float error. At 25 fps, 10.02 s gives 250.5, so audio gets
        // 251 frames and video 250; images and very short files get at least 1, and the checked
        // cast throws OverflowException on an out-of-range count.
        var duration = isImage ? 1 : Math.Max(
            1,
            checked((long)(kind == SourceKind.Audio
                ? Math.Ceiling(probe.DurationSeconds * settings.FrameRate.Value - 0.000001)
                : Math.Floor(probe.DurationSeconds * settings.FrameRate.Value + 0.000001))));
        // A new Guid is made on every call, so registering the same file twice yields two distinct
        // sources sharing one fingerprint.
        return new SourceReference(
            Guid.NewGuid(),
            Path.GetFileName(path),
            kind,
            probe.Path,
            probe.Sha256,
            duration,
            assetId,
            probe.FrameRate,
            probe.RotationDegrees,
            HasAudio: probe.HasAudio);
    }

    /// <summary>
    /// Previews pass no output path, so the result lands in the cache under its graph hash and may
    /// be served from there.
    /// </summary>
    public Task<RenderedMedia> RenderPreviewAsync(
        ProjectSnapshot snapshot,
        IProgress<RenderProgress>? progress = null,
        CancellationToken cancellationToken = default) =>
        RenderAsync(snapshot, null, ExportPreset.Review, progress, cancellationToken);

    /// <summary>
    /// Exports write to a new caller-chosen MP4 and are never served from or pruned by the cache.
    /// </summary>
    public Task<RenderedMedia> ExportAsync(
        ProjectSnapshot snapshot,
        string outputPath,
        ExportPreset preset = ExportPreset.HighQuality,
        IProgress<RenderProgress>? progress = null,
        CancellationToken cancellationToken = default) =>
        RenderAsync(snapshot, outputPath, preset, progress, cancellationToken);

    /// <summary>
    /// Renders a window of at most sixty seconds, which RenderAsync checks because a window is
    /// supplied.
    /// </summary>
    public Task<RenderedMedia> RenderPassageAsync(
        ProjectSnapshot snapshot, ProjectFrameRange window,
        IProgress<RenderProgress>? progress = null, CancellationToken cancellationToken = default) =>
        RenderAsync(snapshot, null, ExportPreset.Review, progress, cancellationToken, window);

    public async Task<RenderedComparison> RenderComparisonAsync(
        ProjectSnapshot before, ProjectSnapshot after, ProjectFrameRange affectedRange,
        long contextFrames = 60, IProgress<RenderProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        // A comparison is a durable pair of immutable revisions. Pin value snapshots before awaiting
        // rendering so a UI thread's undo/redo/mutation cannot change the pair halfway through.
        var pinnedBefore = Clone(before);
        var pinnedAfter = Clone(after);
        // Both revisions must share project id and sequence settings, so the two passages have
        // identical dimensions and rate.
        if (pinnedBefore.Id != pinnedAfter.Id || pinnedBefore.Settings != pinnedAfter.Settings)
            throw new MediaEngineException("COMPARISON_MISMATCH",
                "Compare revisions of the same project and sequence settings.");
        // The window may run past the shorter revision's end; that revision renders black and
        // silent there.
        var end = Math.Max(pinnedBefore.DurationFrames, pinnedAfter.DurationFrames);
        // Context may be at most ten seconds of frames, for example 300 at 30 fps, and the
        // affected range must be nonempty and end within the longer revision.
        if (contextFrames < 0 || contextFrames > pinnedBefore.Settings.FrameRate.Value * 10 || affectedRange.StartFrame < 0 ||
            affectedRange.EndFrameExclusive <= affectedRange.StartFrame || affectedRange.EndFrameExclusive > end)
            throw new MediaEngineException("INVALID_PASSAGE",
                "Choose an affected range inside the comparison and up to ten seconds of surrounding context.");
        // Widens the affected range by the context and clamps it: with 60 context frames and an
        // end of 400, range 100–150 becomes 40–210 and range 20–30 becomes 0–90.
        var window = new ProjectFrameRange(
            Math.Max(0, affectedRange.StartFrame - contextFrames),
            Math.Min(end, checked(affectedRange.EndFrameExclusive + contextFrames)));
        // The two renders run one after the other, each taking its own render slot and reporting
        // to the same progress sink, so progress returns to zero when the second starts.
        var first = await RenderPassageAsync(pinnedBefore, window, progress, cancellationToken).ConfigureAwait(false);
        var second = await RenderPassageAsync(pinnedAfter, window, progress, cancellationToken).ConfigureAwait(false);
        return new RenderedComparison(window, first, second);
    }

    /// <summary>
    /// Deep-copies by round-tripping through JSON with the same options used for hashing, so the
    /// pinned value is exactly what the graph hash describes.
    /// </summary>
    private static ProjectSnapshot Clone(ProjectSnapshot snapshot) => JsonSerializer.Deserialize<ProjectSnapshot>(
        JsonSerializer.Serialize(snapshot, Json), Json)!;

    /// <summary>
    /// Validates the pinned snapshot and output target, takes a render slot, verifies sources, then
    /// either reuses a matching cached preview or renders, validates and publishes a new file with
    /// its provenance.
    /// </summary>
    private async Task<RenderedMedia> RenderAsync(
        ProjectSnapshot snapshot,
        string? outputPath,
        ExportPreset preset,
        IProgress<RenderProgress>? progress,
        CancellationToken token,
        ProjectFrameRange? requestedWindow = null)
    {
        // A concurrent caller may replace project state while the renderer is still
        // waiting or decoding. The immutable start-of-render snapshot is the only graph input.
        var pinned = Clone(snapshot);
        // Passage renders allow an empty project, since the window, not the clips, sets what is
        // rendered.
        Validate(pinned, requestedWindow is not null);
        var window = requestedWindow ?? new ProjectFrameRange(0, pinned.DurationFrames);
        // Full renders only need a nonempty range; passages must also be at most sixty seconds of
        // frames and end within 86,400 seconds of frames.
        if (window.StartFrame < 0 || window.EndFrameExclusive <= window.StartFrame ||
            requestedWindow is not null && (window.FrameCount > pinned.Settings.FrameRate.Value * 60 ||
                                            window.EndFrameExclusive > pinned.Settings.FrameRate.Value * 86400))
            throw new MediaEngineException("INVALID_PASSAGE",
                "Choose a nonempty passage at most sixty seconds long within the first 24 hours. " +
                "Outside a shorter revision, the comparison is black/silent; source frames are never extended.");
        // Intervals are half-open, so a clip ending exactly at the window start or starting at its
        // end is left out.
        var renderClips = pinned.Clips.Where(c =>
            c.TimelineStartFrame < window.EndFrameExclusive && c.TimelineEndFrame > window.StartFrame).ToArray();
        var engine = await EngineVersionAsync(token).ConfigureAwait(false);
        var rendererVersion = RenderGraph.Version + " | " + engine;
        // The hash covers the renderer and engine versions, preset, window and the whole pinned
        // snapshot, not only the clips inside the window, so any snapshot change gives a new cache
        // name.
        var graphHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            rendererVersion + "\n" + preset + "\n" + JsonSerializer.Serialize(window, Json) + "\n" +
            JsonSerializer.Serialize(pinned, Json))));
        Directory.CreateDirectory(_options.CacheDirectory);
        var cached = Path.Combine(_options.CacheDirectory, "nme-" + graphHash + ".mp4");
        string target = outputPath is null ? cached : Path.GetFullPath(outputPath);
        // Rejects non-MP4 names, relative paths and paths beginning with two backslashes before
        // any work is queued.
        if (Path.GetExtension(target).ToLowerInvariant() != ".mp4" ||
            !Path.IsPathFullyQualified(target) || target.StartsWith("\\\\", StringComparison.Ordinal))
            throw new MediaEngineException("INVALID_OUTPUT", "Choose a new local MP4 filename.");
        // Checks every non-title source in the snapshot, not only those in the window, comparing
        // full paths case-insensitively.
        if (pinned.Sources.Any(s => s.Kind != SourceKind.Title &&
                                    string.Equals(Path.GetFullPath(s.LocalPath), target, StringComparison.OrdinalIgnoreCase)))
            throw new MediaEngineException("ORIGINAL_PROTECTED",
                "Exports cannot replace original media. Choose a new MP4 filename.");
        // Exports refuse an existing movie or provenance file; previews skip this because their
        // cache name may already exist and be reused.
        if (outputPath is not null && (File.Exists(target) || File.Exists(target + ".provenance.json")))
            throw new MediaEngineException("OUTPUT_EXISTS",
                "That filename already exists. Choose a new name; existing exports are never replaced.");

        // Taken after the cheap checks and released in the inner finally at the end, so every path
        // out of the try frees the slot.
        await _renders.WaitAsync(token).ConfigureAwait(false);
        // Each source stays open with FileShare.Read until the finally block, so other openers
        // asking for write access fail while the render runs.
        var readLocks = new List<FileStream>();
        string? temporary = null;
        string? work = null;
        try
        {
            progress?.Report(new(pinned.Revision, 0, "Verifying original media"));
            // Filled only for non-title sources that a clip in the window uses, and handed to
            // RenderGraph.Compile.
            var probes = new Dictionary<Guid, MediaProbe>();
            var used = renderClips.Select(c => c.SourceId).ToHashSet();
            foreach (var source in pinned.Sources.Where(s => used.Contains(s.Id) && s.Kind != SourceKind.Title))
            {
                var path = MediaProbeReader.LocalFile(source.LocalPath);
                readLocks.Add(new(path, FileMode.Open, FileAccess.Read, FileShare.Read,
                    1, FileOptions.Asynchronous));
                // The full file is fingerprinted before probing, so an edited or replaced original
                // fails before FFmpeg reads it.
                if (!source.Sha256.Equals(await MediaProbeReader.FingerprintAsync(path,
                    token).ConfigureAwait(false), StringComparison.OrdinalIgnoreCase))
                    throw new MediaEngineException("SOURCE_CHANGED",
                        "A source no longer matches this project. Relink and validate it before rendering.");
                var probe = await _probe.ReadAsync(path, false, token, source.Sha256).ConfigureAwait(false);
                if (!probe.Sha256.Equals(source.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new MediaEngineException("SOURCE_CHANGED",
                        "A source no longer matches this project. Relink and validate it before rendering.");
                // Rejects the two HDR transfer characteristics ffprobe reports by these names
                // rather than converting them.
                if (probe.ColorTransfer is "smpte2084" or "arib-std-b67")
                    throw new MediaEngineException("HDR_PREPARATION_REQUIRED",
                        "HDR footage needs an explicitly prepared SDR copy. Automatic tone mapping is not enabled.");
                // The long cast keeps the width-times-height product from overflowing int.
                if (probe.Width > 16384 || probe.Height > 16384 || (long)probe.Width * probe.Height > 67108864L)
                    throw new MediaEngineException("SOURCE_PREPARATION_REQUIRED",
                        "This source exceeds the editor's bounded decode size. Prepare a smaller local copy before rendering.");
                // A source must still have the stream its registered kind needs; images are not
                // checked here.
                if (source.Kind == SourceKind.Video && !probe.HasVideo ||
                    source.Kind == SourceKind.Audio && !probe.HasAudio)
                    throw new MediaEngineException("SOURCE_TYPE_CHANGED",
                        "A source no longer has the required media stream. Relink a validated source.");
                // The source, plus one frame of tolerance, must reach the furthest out point of
                // any window clip using it; Max cannot see an empty list because the source came
                // from that same clip set. At 30 fps an out point of 300 is 10 s, so a 9.97 s
                // probe passes and a 9.9 s probe fails.
                if (source.Kind != SourceKind.Image &&
                    (decimal)probe.DurationSeconds + pinned.Settings.FrameRate.FramesToSeconds(1) <
                    pinned.Settings.FrameRate.FramesToSeconds(
                        renderClips.Where(c => c.SourceId == source.Id).Max(c => c.SourceOutFrameExclusive)))
                    throw new MediaEngineException("INSUFFICIENT_SOURCE",
                        "A source does not contain the selected out point. Adjust the trim or relink the full source; " +
                        "frames will not be frozen or invented.");
                probes.Add(source.Id, probe);
            }

            // Cache reuse applies to previews only and needs both the movie and its provenance
            // present.
            if (outputPath is null && File.Exists(cached) && File.Exists(cached + ".provenance.json"))
            {
                RenderManifest? reusable = null;
                try
                {
                    // Unreadable JSON counts as a cache miss; IO errors are not caught and end the
                    // render.
                    reusable = JsonSerializer.Deserialize<RenderManifest>(
                        await File.ReadAllTextAsync(cached + ".provenance.json", token).ConfigureAwait(false), Json);
                }
                catch (JsonException) { }
                // Reuse needs the stored graph hash and the movie's current SHA-256 to match what
                // the provenance recorded.
                if (reusable?.Result is not null && reusable.Result.GraphHash == graphHash &&
                    reusable.OutputSha256 == await MediaProbeReader.FingerprintAsync(cached,
                    token).ConfigureAwait(false))
                {
                    progress?.Report(new(pinned.Revision, 1, "Preview ready"));
                    // The stored result is returned with paths and project fields set from the
                    // current request rather than the stored ones.
                    return reusable.Result with
                    {
                        Path = cached,
                        ProvenancePath = cached + ".provenance.json",
                        FromCache = true,
                        ProjectId = pinned.Id,
                        Revision = pinned.Revision,
                        FrameCount = window.FrameCount,
                        ProjectStartFrame = window.StartFrame,
                        ProjectEndFrameExclusive = window.EndFrameExclusive,
                    };
                }
                // A stale or mismatched pair is removed before rendering writes the same cache
                // name again.
                File.Delete(cached);
                File.Delete(cached + ".provenance.json");
            }

            // The temporary file sits beside the target, so publishing is a rename within one
            // directory.
            var directory = Path.GetDirectoryName(target)!;
            Directory.CreateDirectory(directory);
            temporary = Path.Combine(directory, $".nme-{Guid.NewGuid():N}.tmp.mp4");
            work = Path.Combine(_options.CacheDirectory, $"work-{Guid.NewGuid():N}");
            Directory.CreateDirectory(work);
            // Compiles the FFmpeg arguments from the pinned snapshot, the verified probes and the
            // window, writing into the temporary path and the private work directory.
            var graph = RenderGraph.Compile(pinned, preset, temporary, work, probes,
                _options.CpuThreads, window, requestedWindow is not null);
            // The expected window length drives both progress fractions and the duration check
            // after rendering.
            double expectedSeconds = (double)pinned.Settings.FrameRate.FramesToSeconds(window.FrameCount);
            progress?.Report(new(pinned.Revision, 0, "Rendering pinned revision"));
            await MediaProcess.RunAsync(_options.FfmpegPath, graph.Arguments, token, line =>
            {
                // Parses FFmpeg's out_time_us progress lines; 5,000,000 µs into a 10 s window
                // reports 0.5, and values stop at 0.98 so completion is only reported after
                // publication.
                if (line.StartsWith("out_time_us=", StringComparison.Ordinal) &&
                    long.TryParse(line.AsSpan(12), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out var us))
                    progress?.Report(new(pinned.Revision,
                        Math.Clamp(us / 1_000_000.0 / expectedSeconds, 0, 0.98),
                        "Rendering pinned revision"));
            }).ConfigureAwait(false);

            progress?.Report(new(pinned.Revision, 0.98, "Checking frame count and source identity"));
            var output = await _probe.ReadAsync(temporary, true, token).ConfigureAwait(false);
            // The output must have exactly the window's frame count, the graph's size and audio
            // layout, the sequence rate and no rotation; duration may differ by one frame or 50
            // ms, whichever is larger, so 24 fps allows 50 ms and 10 fps allows 100 ms.
            if (output.FrameCount != window.FrameCount || output.Width != graph.Width || output.Height != graph.Height ||
                output.FrameRate?.Reduced() != pinned.Settings.FrameRate.Reduced() ||
                output.RotationDegrees != 0 || output.HasAudio != graph.HasAudio ||
                Math.Abs(output.DurationSeconds - expectedSeconds) >
                Math.Max(0.05, 1d / pinned.Settings.FrameRate.Value))
                throw new MediaEngineException("OUTPUT_VALIDATION_FAILED",
                    "The render did not match the pinned project's frame count, timing, orientation, or audio layout. " +
                    "No output was published.");
            // Every verified source is fingerprinted again, so a change during the FFmpeg run
            // discards the result.
            foreach (var source in pinned.Sources.Where(s => probes.ContainsKey(s.Id)))
                if (!source.Sha256.Equals(await MediaProbeReader.FingerprintAsync(source.LocalPath, token)
                    .ConfigureAwait(false), StringComparison.OrdinalIgnoreCase))
                    throw new MediaEngineException("SOURCE_CHANGED_DURING_RENDER",
                        "A source changed during rendering. The job was invalidated; no mixed-content movie was published.");
            // Checked before publication, so a cancelled job leaves no output behind.
            token.ThrowIfCancellationRequested();
            // Only previews are bounded by the cache limit; exports may be any size.
            if (outputPath is null && new FileInfo(temporary).Length > _options.CacheLimitBytes)
                throw new MediaEngineException("PREVIEW_CACHE_LIMIT",
                    "This preview exceeds the configured disposable cache size. Preview a shorter selection or " +
                    "increase the cache limit; high-quality export remains available.");

            var result = new RenderedMedia(target, pinned.Id, pinned.Revision, graphHash,
                window.FrameCount, graph.Width, graph.Height, pinned.Settings.FrameRate.Reduced(),
                graph.HasAudio, preset, target + ".provenance.json",
                ProjectStartFrame: window.StartFrame, ProjectEndFrameExclusive: window.EndFrameExclusive);
            // The manifest stores the output hash and the pinned snapshot; the hash is what a
            // later preview compares before reuse.
            var manifest = new RenderManifest(rendererVersion, DateTimeOffset.UtcNow, result, output.Sha256, pinned);
            var manifestTemporary = temporary + ".provenance.json";
            // The manifest goes to a temporary name first, beside the temporary movie.
            await File.WriteAllTextAsync(manifestTemporary, JsonSerializer.Serialize(manifest, Json),
                token).ConfigureAwait(false);
            // A pre-existing output is only protected while no-overwrite publication is writing the
            // manifest; if publication or accompanying provenance fails, remove that unfinished pair.
            File.Move(temporary, target, false);
            // Cleared so the finally block does not delete the movie that now sits at the target.
            temporary = null;
            // If the manifest cannot be moved, the just-published movie and the temporary manifest
            // are removed before rethrowing.
            try { File.Move(manifestTemporary, result.ProvenancePath, false); }
            catch { File.Delete(target); File.Delete(manifestTemporary); throw; }
            // Pruning keeps the new preview even when it alone exceeds the limit.
            if (outputPath is null) PruneCache(target);
            progress?.Report(new(pinned.Revision, 1, outputPath is null
                ? "Preview ready"
                : "Export complete"));
            return result;
        }
        finally
        {
            try
            {
                foreach (var stream in readLocks) stream.Dispose();
                // Runs only when publication did not happen, removing the temporary movie and any
                // temporary manifest.
                if (temporary is not null) { File.Delete(temporary); File.Delete(temporary + ".provenance.json"); }
                if (work is not null)
                {
                    // Only top-level files are removed before the non-recursive Directory.Delete.
                    foreach (var file in Directory.EnumerateFiles(work)) File.Delete(file);
                    Directory.Delete(work);
                }
            }
            finally { _renders.Release(); }
        }
    }

    /// <summary>
    /// Provenance written next to each rendered movie and read back for cache reuse.
    /// </summary>
    private sealed record RenderManifest(
        string RendererVersion,
        DateTimeOffset CompletedAt,
        RenderedMedia Result,
        string OutputSha256,
        ProjectSnapshot Snapshot);

    /// <summary>
    /// Rejects snapshots outside the renderer's limits or with inconsistent identities, transforms,
    /// fades, opacity curves, track content or overlaps.
    /// </summary>
    private static void Validate(ProjectSnapshot project, bool allowEmpty = false)
    {
        // The rate is reduced before its 1–120 check, so equivalent fractions are judged alike.
        var rate = project.Settings.FrameRate.Reduced();
        // Requires schema 1, at most 512 clips, even dimensions from 2 to 8192, 1–120 fps and 48
        // kHz audio; unless allowEmpty, at least one clip and a positive duration.
        if (project.SchemaVersion != 1 ||
            project.Clips.Length > 512 ||
            !allowEmpty && (project.Clips.Length == 0 || project.DurationFrames <= 0) ||
            project.Settings.Width is < 2 or > 8192 ||
            project.Settings.Height is < 2 or > 8192 ||
            project.Settings.Width % 2 != 0 || project.Settings.Height % 2 != 0 ||
            rate.Value is < 1 or > 120 ||
            project.Settings.AudioSampleRate != 48000)
            throw new MediaEngineException("UNSUPPORTED_SEQUENCE",
                "Use an even-sized SDR sequence, 1–120 fps, 48 kHz audio, and 1–512 clip instances for this renderer.");
        // Duplicate source, track or clip ids fail here, so the SingleOrDefault lookups below find
        // at most one match.
        if (project.Sources.Select(s => s.Id).Distinct().Count() != project.Sources.Length ||
            project.Tracks.Select(t => t.Id).Distinct().Count() != project.Tracks.Length ||
            project.Clips.Select(c => c.Id).Distinct().Count() != project.Clips.Length)
            throw new MediaEngineException("INVALID_GRAPH", "The project contains duplicate editing identities.");
        foreach (var clip in project.Clips)
        {
            var source = project.Sources.SingleOrDefault(s => s.Id == clip.SourceId);
            var track = project.Tracks.SingleOrDefault(t => t.Id == clip.TrackId);
            // Missing appearance or audio settings are replaced by neutral values so the range
            // checks still apply.
            var appearance = clip.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0);
            var audio = clip.Audio ?? new ClipAudio(false, 1, 0, 0);
            // A clip must point at known source and track, lie within its source, keep its
            // transform and gain finite and in range, and have every fade or dissolve no longer
            // than its timeline duration.
            if (source is null || track is null || clip.TimelineStartFrame < 0 ||
                clip.TimelineDurationFrames <= 0 || clip.SourceInFrame < 0 ||
                clip.SourceOutFrameExclusive <= clip.SourceInFrame ||
                clip.SourceOutFrameExclusive > source.DurationFrames ||
                !double.IsFinite(appearance.Scale) ||
                appearance.Scale is < 0.05 or > 8 || !double.IsFinite(appearance.PositionX) ||
                Math.Abs(appearance.PositionX) > 4 || !double.IsFinite(appearance.PositionY) ||
                Math.Abs(appearance.PositionY) > 4 || !double.IsFinite(appearance.RotationDegrees) ||
                Math.Abs(appearance.RotationDegrees) > 360 || !double.IsFinite(appearance.Opacity) ||
                appearance.Opacity is < 0 or > 1 || !double.IsFinite(audio.Gain) ||
                audio.Gain is < 0 or > 8 ||
                new[] { appearance.FadeInFrames, appearance.FadeOutFrames,
                    appearance.DissolveInFrames, audio.FadeInFrames, audio.FadeOutFrames }
                    .Any(f => f < 0 || f > clip.TimelineDurationFrames))
                throw new MediaEngineException("INVALID_GRAPH",
                    "A clip has an invalid identity, source interval, transform, or fade.");
            // Keys are source frames from 0 to the source duration inclusive, strictly increasing,
            // opacities 0–1, at most 128; a null array fails, and a curve cannot be combined with
            // fade-in or fade-out, though a dissolve is allowed.
            var keyframes = appearance.OpacityKeyframes;
            if (keyframes is null || keyframes.Length > 128 ||
                keyframes.Any(k => k is null || k.Frame < 0 || k.Frame > source.DurationFrames ||
                                   !double.IsFinite(k.Opacity) || k.Opacity is < 0 or > 1) ||
                keyframes.Zip(keyframes.Skip(1)).Any(pair => pair.First.Frame >= pair.Second.Frame) ||
                (keyframes.Length > 0 && (appearance.FadeInFrames != 0 || appearance.FadeOutFrames != 0)))
                throw new MediaEngineException("INVALID_OPACITY_CURVE",
                    "Use at most 128 ordered linear source-frame opacity keys with values from zero to one. " +
                    "Do not combine a source curve with automatic fades.");
            // Video tracks take anything except audio-only sources; every other track takes only
            // audio or video sources.
            if (track.Kind == TrackKind.Video && source.Kind == SourceKind.Audio ||
                track.Kind != TrackKind.Video && source.Kind is not (SourceKind.Audio or SourceKind.Video))
                throw new MediaEngineException("INVALID_TRACK_CONTENT",
                    "Place picture on a video layer and sound on an audio track.");
            // A fingerprint must be exactly 64 hexadecimal characters, the length of a SHA-256
            // digest in hex.
            if (source.Kind != SourceKind.Title &&
                (source.Sha256.Length != 64 || source.Sha256.Any(static c => !Uri.IsHexDigit(c))))
                throw new MediaEngineException("SOURCE_FINGERPRINT_REQUIRED",
                    "Register and fingerprint every original before rendering.");
        }
        // Checks overlaps on video layers only; overlaps on other tracks are not examined here.
        foreach (var track in project.Tracks.Where(t => t.Kind == TrackKind.Video))
        {
            var ordered = project.Clips.Where(c => c.TrackId == track.Id).OrderBy(c => c.TimelineStartFrame)
                .ToArray();
            // Only one left/right neighbour pair can cover any one frame on a single layer.
            for (var i = 0; i < ordered.Length; i++)
            {
                // The overlap with the previous clip must equal this clip's DissolveInFrames: if
                // the previous clip ends at 100 and this one starts at 88, DissolveInFrames must
                // be 12, and after a gap it must be 0. A clip two places back must also end by
                // this clip's start.
                var overlap = i == 0 ? 0 : Math.Max(0, ordered[i - 1].TimelineEndFrame - ordered[i].TimelineStartFrame);
                if (overlap != (ordered[i].Appearance?.DissolveInFrames ?? 0) ||
                    (i > 1 && ordered[i - 2].TimelineEndFrame > ordered[i].TimelineStartFrame))
                    throw new MediaEngineException("TRANSITION_HANDLES_REQUIRED",
                        "Overlapping clips on one layer need a matching dissolve and valid source ranges. " +
                        "Adjust the overlap; no extra frames are invented.");
            }
        }
    }

    /// <summary>
    /// Walks cache movies, stills and sounds newest first, keeping a running total of sizes; once
    /// the total passes the limit, every older file is deleted except keep. With a 100 MB limit and
    /// files of 40, 50 and 30 MB newest first, only the 30 MB file goes. Waveform JSON and
    /// provenance files are not counted.
    /// </summary>
    private void PruneCache(string keep)
    {
        var files = new DirectoryInfo(_options.CacheDirectory).EnumerateFiles()
            .Where(f => (f.Name.StartsWith("nme-", StringComparison.Ordinal) ||
                         f.Name.StartsWith("inspect-", StringComparison.Ordinal)) &&
                        f.Extension is ".mp4" or ".png" or ".wav")
            .OrderByDescending(f => f.LastWriteTimeUtc).ToArray();
        long used = 0;
        foreach (var file in files)
        {
            used += file.Length;
            if (used > _options.CacheLimitBytes && file.FullName != keep)
            {
                // Another short process may already be streaming this immutable disposable artifact.
                // Failed deletions retain the provenance and are reconsidered by a later prune.
                try { File.Delete(file.FullName); File.Delete(file.FullName + ".provenance.json"); }
                catch (IOException) { }
            }
        }
    }

    /// <summary>
    /// Reads a source's sound as at most <paramref name="peaks"/> absolute peaks of its mono mix at the
    /// sequence sample rate. Peaks are cached under the source fingerprint and WaveformVersion, and
    /// one waveform is decoded at a time.
    /// </summary>
    public async Task<SourceWaveform> ReadWaveformAsync(
        SourceReference source, SequenceSettings settings, int peaks, CancellationToken cancellationToken = default)
    {
        // Rejects images, titles, peak counts outside 1–65,536 and sample rates outside 8–192 kHz
        // before any file is touched.
        if (peaks is < 1 or > 65536 || source.Kind is SourceKind.Image or SourceKind.Title ||
            settings.AudioSampleRate is < 8000 or > 192000)
            throw new MediaEngineException("INVALID_WAVEFORM", "Choose an audio or video source and 1–65,536 peaks.");
        var path = MediaProbeReader.LocalFile(source.LocalPath);
        // The key uses the fingerprint, not the path, so a relinked identical file reuses the same
        // cached peaks.
        var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            $"{WaveformVersion}\n{source.Sha256}\n{settings.AudioSampleRate}\n{peaks}")));
        var cached = Path.Combine(_options.CacheDirectory, "waveform-" + key + ".json");
        await _waveforms.WaitAsync(cancellationToken).ConfigureAwait(false);
        string? samples = null;
        try
        {
            // A cached waveform is returned without fingerprinting the file on disk.
            if (File.Exists(cached))
            {
                try
                {
                    if (JsonSerializer.Deserialize<SourceWaveform>(
                            await File.ReadAllTextAsync(cached, cancellationToken).ConfigureAwait(false), Json) is { } saved)
                        return saved;
                }
                catch (JsonException) { }
            }
            // The file must still be the registered original, as for rendering and inspection.
            if (!source.Sha256.Equals(await MediaProbeReader.FingerprintAsync(path, cancellationToken)
                    .ConfigureAwait(false), StringComparison.OrdinalIgnoreCase))
                throw new MediaEngineException("SOURCE_CHANGED",
                    "This source no longer matches the registered fingerprint. Relink and validate it before reading its sound.");
            Directory.CreateDirectory(_options.CacheDirectory);
            // Raw samples go to a uniquely named temporary file that the finally block deletes.
            samples = Path.Combine(_options.CacheDirectory, $".waveform-{Guid.NewGuid():N}.pcm");
            // Decodes only the first audio stream, down-mixed to mono at the sequence rate, as raw
            // signed 16-bit little-endian samples, with ten minutes allowed.
            await MediaProcess.RunAsync(_options.FfmpegPath,
                ["-nostdin", "-hide_banner", "-v", "error", "-threads", "1", "-i", path, "-map", "0:a:0", "-vn",
                 "-ac", "1", "-ar", settings.AudioSampleRate.ToString(CultureInfo.InvariantCulture),
                 "-f", "s16le", "-c:a", "pcm_s16le", samples],
                cancellationToken, timeout: TimeSpan.FromMinutes(10)).ConfigureAwait(false);
            // Two bytes per mono sample.
            var total = new FileInfo(samples).Length / 2;
            // Each peak covers an equal run of samples; 480,000 samples in 2,048 peaks gives 235
            // samples a peak, so the last peak covers what remains.
            var perPeak = Math.Max(1, (total + peaks - 1) / peaks);
            // Ceiling division again: 10 samples in 4 peaks gives 3 samples a peak and 4 peaks
            // covering 3, 3, 3 and 1; no samples give an empty array with one sample a peak.
            var values = new float[total == 0 ? 0 : (int)((total + perPeak - 1) / perPeak)];
            await using (var input = new FileStream(samples, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, FileOptions.SequentialScan))
            {
                var buffer = new byte[65536];
                long index = 0;
                int read;
                // The loop stops once a read returns zero or a single byte.
                while ((read = await input.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 1)
                {
                    for (var i = 0; i + 1 < read; i += 2, index++)
                    {
                        // Dividing by 32768 maps the full signed range to 0–1 in magnitude, with
                        // the most negative sample giving exactly 1.
                        var level = Math.Abs(BitConverter.ToInt16(buffer, i) / 32768f);
                        // Since index stays below total, index / perPeak always falls inside
                        // values.
                        ref var peak = ref values[index / perPeak];
                        if (level > peak) peak = level;
                    }
                    // An odd read leaves half a sample, which goes back for the next read.
                    if (read % 2 == 1) input.Seek(-1, SeekOrigin.Current);
                }
            }
            var waveform = new SourceWaveform(settings.AudioSampleRate, total, perPeak, values);
            // Written straight to the cache name, so the next call with the same key returns it.
            await File.WriteAllTextAsync(cached, JsonSerializer.Serialize(waveform, Json), cancellationToken).ConfigureAwait(false);
            return waveform;
        }
        finally
        {
            // The semaphore is released even if deleting the samples throws.
            try { if (samples is not null) File.Delete(samples); }
            finally { _waveforms.Release(); }
        }
    }

    public void Dispose()
    {
        _renders.Dispose();
        _waveforms.Dispose();
    }

    /// <summary>
    /// Extracts one still, a short video clip or a short audio clip from a registered source into
    /// the cache, checking the fingerprint before and after, probing the result and publishing it
    /// with provenance.
    /// </summary>
    public async Task<InspectedMedia> InspectSourceAsync(
        SourceReference source,
        SequenceSettings settings,
        InspectionRequest request,
        CancellationToken cancellationToken = default)
    {
        var rate = settings.FrameRate.Reduced();
        // Frame requests must cover exactly one frame; video and audio requests at most fifteen
        // seconds of frames and never from an image; audio sources allow only audio requests; the
        // longest edge must be 128–1280.
        if (!Enum.IsDefined(request.Kind) || source.Kind == SourceKind.Title ||
            source.Id == Guid.Empty || source.Sha256.Length != 64 ||
            source.Sha256.Any(static c => !Uri.IsHexDigit(c)) ||
            rate.Value is < 1 or > 120 || request.MaxDimension is < 128 or > 1280 ||
            request.SourceInFrame < 0 || request.SourceOutFrameExclusive <= request.SourceInFrame ||
            request.SourceOutFrameExclusive > source.DurationFrames ||
            request.Kind == InspectionKind.Frame && request.SourceOutFrameExclusive - request.SourceInFrame != 1 ||
            request.Kind != InspectionKind.Frame &&
            (request.SourceOutFrameExclusive - request.SourceInFrame > rate.Value * 15 ||
                source.Kind == SourceKind.Image) ||
            request.Kind != InspectionKind.Audio && source.Kind == SourceKind.Audio)
            throw new MediaEngineException("INVALID_INSPECTION",
                "Inspect one registered picture frame or up to fifteen seconds of registered video/audio, " +
                "with a maximum edge of 1280 pixels.");

        var path = MediaProbeReader.LocalFile(source.LocalPath);
        // Shares the render slots, so an inspection waits while renders hold them and vice versa.
        await _renders.WaitAsync(cancellationToken).ConfigureAwait(false);
        string? temporary = null;
        try
        {
            // Held open for the whole inspection, so other openers asking for write access fail
            // until it ends.
            using var reader = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read,
                bufferSize: 1, FileOptions.Asynchronous);
            if (!source.Sha256.Equals(await MediaProbeReader.FingerprintAsync(path,
                cancellationToken).ConfigureAwait(false), StringComparison.OrdinalIgnoreCase))
                throw new MediaEngineException("SOURCE_CHANGED",
                    "This source no longer matches the registered fingerprint. Relink and validate it before inspection.");

            var probe = await _probe.ReadAsync(path, false, cancellationToken, source.Sha256).ConfigureAwait(false);
            if (request.Kind == InspectionKind.Audio && !probe.HasAudio ||
                request.Kind != InspectionKind.Audio && !probe.HasVideo)
                throw new MediaEngineException("INSPECTION_STREAM_UNAVAILABLE",
                    "The requested picture or audio stream is not present in this source.");
            if (probe.ColorTransfer is "smpte2084" or "arib-std-b67" ||
                probe.Width > 16384 || probe.Height > 16384 ||
                (long)probe.Width * probe.Height > 67108864L)
                throw new MediaEngineException("SOURCE_PREPARATION_REQUIRED",
                    "Prepare a bounded SDR copy before inspecting this source.");

            var count = request.SourceOutFrameExclusive - request.SourceInFrame;
            var seconds = (double)rate.FramesToSeconds(count);
            // As in rendering, the source plus one frame must reach the requested out point;
            // images skip this.
            if (source.Kind != SourceKind.Image &&
                probe.DurationSeconds + (1.0 / rate.Value) < (double)rate.FramesToSeconds(
                    request.SourceOutFrameExclusive))
                throw new MediaEngineException("INSUFFICIENT_SOURCE",
                    "The source does not contain this interval. No frames or sound will be invented.");
            var engine = await EngineVersionAsync(cancellationToken).ConfigureAwait(false);
            var identity = RenderGraph.Version + " | " + engine;
            // The key hashes the renderer and engine versions, source identity, rate and the whole
            // request, so a different MaxDimension gives a different file.
            var unique = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
            {
                identity, source.Id, source.Sha256, rate, request,
            }, Json))));
            Directory.CreateDirectory(_options.CacheDirectory);
            var extension = request.Kind == InspectionKind.Frame ? ".png" :
                request.Kind == InspectionKind.Audio ? ".wav" : ".mp4";
            var target = Path.Combine(_options.CacheDirectory, "inspect-" + unique + extension);
            var provenance = target + ".provenance.json";
            // The provenance must match the request's source, kind and interval and the artifact's
            // current hash; anything else is deleted and regenerated.
            if (File.Exists(target) && File.Exists(provenance))
            {
                InspectedMedia? reusable = null;
                try
                {
                    reusable = JsonSerializer.Deserialize<InspectedMedia>(
                        await File.ReadAllTextAsync(provenance, cancellationToken).ConfigureAwait(false), Json);
                }
                catch (JsonException) { }
                if (reusable is not null && reusable.SourceId == source.Id &&
                    reusable.SourceSha256 == source.Sha256 && reusable.Kind == request.Kind &&
                    reusable.SourceInFrame == request.SourceInFrame &&
                    reusable.SourceOutFrameExclusive == request.SourceOutFrameExclusive &&
                    reusable.OutputSha256 == await MediaProbeReader.FingerprintAsync(target,
                        cancellationToken).ConfigureAwait(false))
                    return reusable with { Path = target, ProvenancePath = provenance, FrameRate = rate };
                File.Delete(target); File.Delete(provenance);
            }

            // The temporary file lives in the cache directory beside its final name.
            temporary = Path.Combine(_options.CacheDirectory, ".inspection-" + Guid.NewGuid().ToString("N") + extension);
            var arguments = new List<string>
            {
                "-nostdin", "-hide_banner", "-v", "error", "-xerror",
                // Keep native allocation bounded independently of host RAM for untrusted media.
                "-max_alloc", "268435456",
                "-threads", "1", "-protocol_whitelist", "file,pipe",
                "-format_whitelist",
                "mov,mp4,m4a,3gp,3g2,mj2,matroska,webm,mpegts,avi,wav,mp3,flac,aac,png_pipe," +
                "jpeg_pipe,image2,bmp_pipe,webp_pipe",
            };
            // A still is looped at the sequence rate so frame-index trimming below has frames to
            // select.
            if (source.Kind == SourceKind.Image)
                arguments.AddRange([
                    "-loop", "1",
                    "-framerate", $"{rate.Numerator}/{rate.Denominator}",
                ]);
            // Global metadata from the source is dropped from the artifact.
            arguments.AddRange(["-i", path, "-map_metadata", "-1"]);
            if (request.Kind == InspectionKind.Audio)
            {
                // Converts a sequence frame to a 48 kHz sample index: at 30 fps, frame 45 is 1.5 s
                // and sample 72,000.
                long SampleIndex(long frame) => (long)decimal.Round(rate.FramesToSeconds(frame) * 48000);
                var startSample = SampleIndex(request.SourceInFrame);
                var endSample = SampleIndex(request.SourceOutFrameExclusive);
                var sampleCount = endSample - startSample;
                // Zeroes timestamps, resamples to 48 kHz stereo, trims by sample index, then pads
                // with silence and trims again so the WAV holds exactly sampleCount samples.
                arguments.AddRange([
                    "-vn", "-af",
                    "asetpts=PTS-STARTPTS,aresample=48000,aformat=channel_layouts=stereo," +
                    $"atrim=start_sample={startSample}:end_sample={endSample}," +
                    $"asetpts=PTS-STARTPTS,apad=whole_len={sampleCount},atrim=end_sample={sampleCount}",
                    "-c:a", "pcm_s16le", "-ar", "48000",
                    "-f", "wav"]);
            }
            else
            {
                // Deinterlacing is added only when ffprobe flags the source as interlaced.
                var deinterlace = probe.Interlaced ? ",bwdif=mode=send_frame:parity=auto:deint=interlaced" : "";
                // Conforms to the sequence rate before trimming by frame index, then scales down
                // to fit MaxDimension without enlarging, keeping even sizes and square pixels; a
                // 1920×1080 frame with a 640 limit becomes 640×360.
                var filter = $"setpts=PTS-STARTPTS{deinterlace},fps=fps={rate.Numerator}/{rate.Denominator}:" +
                    "round=near:start_time=0,trim=start_frame=" + request.SourceInFrame +
                    ":end_frame=" + request.SourceOutFrameExclusive + ",setpts=PTS-STARTPTS," +
                    $"scale=w='min({request.MaxDimension},iw)':h='min({request.MaxDimension},ih)':" +
                    "force_original_aspect_ratio=decrease:force_divisible_by=2,setsar=1";
                arguments.AddRange(["-vf", filter, "-an", "-frames:v",
                    count.ToString(CultureInfo.InvariantCulture)]);
                // A frame becomes a single PNG; a video request becomes an H.264 MP4 at the
                // sequence rate with constant frame timing.
                if (request.Kind == InspectionKind.Frame)
                    arguments.AddRange(["-c:v", "png", "-threads", "1", "-f", "image2", "-update", "1"]);
                else
                    arguments.AddRange(["-c:v", "libx264", "-threads",
                        _options.CpuThreads.ToString(CultureInfo.InvariantCulture),
                        "-preset", "veryfast", "-crf", "22", "-pix_fmt", "yuv420p",
                        "-r", $"{rate.Numerator}/{rate.Denominator}",
                        "-fps_mode", "cfr", "-movflags", "+faststart", "-f", "mp4"]);
            }
            // Caps FFmpeg's output at the cache limit or 128 MiB, whichever is smaller, and the
            // size check after probing uses the same bound.
            arguments.AddRange(["-fs", Math.Min(_options.CacheLimitBytes, 128L * 1024 * 1024)
                .ToString(CultureInfo.InvariantCulture), temporary]);
            await MediaProcess.RunAsync(_options.FfmpegPath, arguments, cancellationToken,
                timeout: TimeSpan.FromMinutes(5)).ConfigureAwait(false);
            // Video and still outputs are probed with true, audio with false.
            var generated = await _probe.ReadAsync(temporary, request.Kind != InspectionKind.Audio,
                cancellationToken).ConfigureAwait(false);
            // Audio must be sound-only and within 50 µs of the expected length; pictures must be
            // picture-only with the exact frame count and the edge bound, and video also needs the
            // sequence rate and the render duration tolerance.
            if (new FileInfo(temporary).Length > Math.Min(_options.CacheLimitBytes, 128L * 1024 * 1024) ||
                request.Kind == InspectionKind.Audio &&
                (!generated.HasAudio || generated.HasVideo ||
                 Math.Abs(generated.DurationSeconds - seconds) > 0.00005) ||
                request.Kind != InspectionKind.Audio &&
                (!generated.HasVideo || generated.HasAudio ||
                 generated.FrameCount != count ||
                 Math.Max(generated.Width, generated.Height) > request.MaxDimension ||
                 request.Kind == InspectionKind.Video &&
                 (generated.FrameRate is not { } generatedRate ||
                  generatedRate.Reduced() != rate ||
                  Math.Abs(generated.DurationSeconds - seconds) >
                  Math.Max(0.05, 1.0 / rate.Value))))
                throw new MediaEngineException("INSPECTION_VALIDATION_FAILED",
                    "The inspection did not match the registered frame/audio interval or bounded dimensions. " +
                    "No artifact was published.");
            // A change to the source during extraction discards the artifact.
            if (!source.Sha256.Equals(await MediaProbeReader.FingerprintAsync(path,
                cancellationToken).ConfigureAwait(false), StringComparison.OrdinalIgnoreCase))
                throw new MediaEngineException("SOURCE_CHANGED_DURING_INSPECTION",
                    "The source changed while extracting this inspection. No artifact was published.");
            cancellationToken.ThrowIfCancellationRequested();
            var result = new InspectedMedia(target, provenance, source.Id, source.Sha256, request.Kind,
                request.SourceInFrame, request.SourceOutFrameExclusive, rate, generated.Sha256);
            // The provenance is written beside the temporary artifact before either is moved.
            await File.WriteAllTextAsync(temporary + ".provenance.json",
                JsonSerializer.Serialize(result, Json), cancellationToken).ConfigureAwait(false);
            File.Move(temporary, target, false);
            // If the provenance cannot be moved, the published artifact is deleted; temporary is
            // still set, so the finally block also removes the temporary provenance.
            try { File.Move(temporary + ".provenance.json", provenance, false); }
            catch { File.Delete(target); throw; }
            temporary = null;
            // Keeps the new inspection while trimming older cache artifacts.
            PruneCache(target);
            return result;
        }
        finally
        {
            // Deleting the already-moved temporary file has no effect, and the slot is released
            // even if cleanup throws.
            try { if (temporary is not null) { File.Delete(temporary); File.Delete(temporary + ".provenance.json"); } }
            finally { _renders.Release(); }
        }
    }
}

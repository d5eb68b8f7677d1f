/*
 * Runs FfmpegMediaEngine against real ffmpeg on the fixture's media: probing, registering, preview
 * and export rendering, comparisons, inspections, waveforms and the saved engine settings.
 * ProjectAsync builds a one-clip project over the whole test clip, and each test writes into its
 * own temporary folder, with the engine cache in a subfolder. Results are checked by probing the
 * output, by sampling frames as gray bytes, or by the Code of a MediaEngineException.
 */
using System.Security.Cryptography;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using Xunit;

namespace SyvoDor.Editor.Tests;

/// <summary>
/// The media engine's jobs with the real ffmpeg on media the fixture makes.
/// </summary>
public sealed class MediaTests(MediaFixture media) : IClassFixture<MediaFixture>, IDisposable
{
    private readonly string _work = Directory.CreateTempSubdirectory("syvodor-render-").FullName;

    public void Dispose() => Directory.Delete(_work, true);

    /// <summary>
    /// The single clip covers source frames 0..50 at timeline frames 0..50 on the first track, with
    /// audio on.
    /// </summary>
    private async Task<(FfmpegMediaEngine Engine, ProjectSnapshot Project, SourceReference Source)> ProjectAsync()
    {
        var engine = media.Engine(Path.Combine(_work, "cache"));
        var source = await engine.RegisterSourceAsync(media.Video, MediaFixture.Settings);
        var project = ProjectSnapshot.Create("Render", MediaFixture.Settings);
        var clip = new EditorClip(Guid.NewGuid(), source.Id, project.Tracks[0].Id, 0, 50, 0, 50, "Whole", Audio: new ClipAudio(true));
        return (engine, project with { Sources = [source], Clips = [clip] }, source);
    }

    [Fact]
    public async Task ProbesAndRegistersASource()
    {
        using var engine = media.Engine(Path.Combine(_work, "cache"));
        var probe = await engine.ProbeAsync(media.Video);
        Assert.True(probe.HasVideo && probe.HasAudio);
        Assert.Equal((320, 240, new Rational(25, 1)), (probe.Width, probe.Height, probe.FrameRate));
        // Convert.ToHexString gives uppercase hex, so the probe's Sha256 is expected in that form
        // over the file's bytes.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(media.Video))), probe.Sha256);

        var source = await engine.RegisterSourceAsync(media.Video, MediaFixture.Settings);
        Assert.Equal((SourceKind.Video, 50L, true), (source.Kind, source.DurationFrames, source.HasAudio));
        var still = await engine.RegisterSourceAsync(media.Still, MediaFixture.Settings);
        Assert.Equal((SourceKind.Image, 1L), (still.Kind, still.DurationFrames));
        // A relative path is refused as SOURCE_PATH_INVALID.
        Assert.Equal("SOURCE_PATH_INVALID", (await Assert.ThrowsAsync<MediaEngineException>(() => engine.ProbeAsync("clip.mp4"))).Code);
    }

    [Fact]
    public async Task RendersAPreviewOnceAndServesItFromTheCache()
    {
        var (engine, project, _) = await ProjectAsync();
        using var _ = engine;
        var progress = new List<RenderProgress>();
        var preview = await engine.RenderPreviewAsync(project, new SyncProgress(progress.Add));
        Assert.True(File.Exists(preview.Path) && File.Exists(preview.ProvenancePath));
        Assert.Equal((50L, 320, 240, true, false), (preview.FrameCount, preview.Width, preview.Height, preview.HasAudio, preview.FromCache));
        // The last progress report carries a fraction of 1.
        Assert.Equal(1, progress[^1].Fraction);
        // The same project rendered again comes back from the cache.
        Assert.True((await engine.RenderPreviewAsync(project)).FromCache);
        // An engine whose first version query failed (no ffmpeg at its path yet) asks again on
        // the next render.
        var later = Path.Combine(_work, "ffmpeg");
        using var waiting = new FfmpegMediaEngine(FfmpegMediaEngine.DiscoverOptions(Path.Combine(_work, "later")) with { FfmpegPath = later });
        await Assert.ThrowsAsync<MediaEngineException>(() => waiting.RenderPreviewAsync(project));
        // Only now does ffmpeg exist at the waiting engine's path, as a link to the ffmpeg found
        // by discovery.
        File.CreateSymbolicLink(later, FfmpegMediaEngine.DiscoverOptions(_work).FfmpegPath);
        Assert.Equal(50L, (await waiting.RenderPreviewAsync(project)).FrameCount);
    }

    [Fact]
    public async Task ExportsToANewFileAndNeverOverAnOriginal()
    {
        var (engine, project, source) = await ProjectAsync();
        using var _ = engine;
        var target = Path.Combine(_work, "out.mp4");
        var export = await engine.ExportAsync(project, target, ExportPreset.Review);
        Assert.Equal(target, export.Path);
        // Duration times 25 fps rounds to the clip's 50 frames.
        Assert.Equal(50, (await engine.ProbeAsync(target)).DurationSeconds * 25, 0);
        Assert.Equal("OUTPUT_EXISTS", (await Assert.ThrowsAsync<MediaEngineException>(() => engine.ExportAsync(project, target))).Code);
        // The target does not exist, yet it is refused as ORIGINAL_PROTECTED rather than
        // OUTPUT_EXISTS, because it equals a source's LocalPath.
        Assert.Equal("ORIGINAL_PROTECTED", (await Assert.ThrowsAsync<MediaEngineException>(() =>
            engine.ExportAsync(project with { Sources = [source with { LocalPath = Path.Combine(_work, "orig.mp4") }] }, Path.Combine(_work, "orig.mp4")))).Code);
    }

    [Fact]
    public async Task ExportsATitleAStillImageAndAMusicTrackIntoOneMovie()
    {
        // The cache's name holds an apostrophe, which the title's file path carries into the filter.
        using var engine = media.Engine(Path.Combine(_work, "O'Brien cache"));
        var music = Path.Combine(_work, "music.wav");
        MediaFixture.Ffmpeg("-f", "lavfi", "-i", "sine=frequency=220:duration=2:sample_rate=48000", "-ac", "2", music);
        var still = await engine.RegisterSourceAsync(media.Still, MediaFixture.Settings);
        var song = await engine.RegisterSourceAsync(music, MediaFixture.Settings);
        // A title source has no file path or hash, only its 25-frame duration and text.
        var title = new SourceReference(Guid.NewGuid(), "Opening", SourceKind.Title, "", "", 25, TitleText: "Summer");
        var project = ProjectSnapshot.Create("Titles", MediaFixture.Settings);
        var (picture, soundtrack) = (project.Tracks[0].Id, project.Tracks.Single(t => t.Kind == TrackKind.Music).Id);
        project = project with
        {
            Sources = [title, still, song],
            // One second of title fading in over its first five frames, then the still held for a
            // second, over two seconds of music.
            Clips = [new(Guid.NewGuid(), title.Id, picture, 0, 25, 0, 25, "Title", new() { OpacityKeyframes = [new(0, 0), new(5, 1)] }), new(Guid.NewGuid(), still.Id, picture, 0, 1, 25, 25, "Still"),
                new(Guid.NewGuid(), song.Id, soundtrack, 0, 50, 0, 50, "Song", Audio: new ClipAudio(true))],
        };
        var export = await engine.ExportAsync(project, Path.Combine(_work, "titles.mp4"), ExportPreset.Review);
        var probe = await engine.ProbeAsync(export.Path);
        // 50 frames: 25 of title followed by 25 of still.
        Assert.Equal((true, true, 320, 240, (long?)50), (probe.HasVideo, probe.HasAudio, probe.Width, probe.Height, probe.FrameCount));
        Assert.Equal(2, probe.DurationSeconds, 1);
        // The pictures: in the first second the title's white text in the middle of black, in the
        // second the still filling the frame as the image itself shows.
        var (opening, held, image) = (Gray(export.Path, 0.5), Gray(export.Path, 1.5), Gray(media.Still, 0));
        // Rows 100 to 139 of a 320-wide frame must hold some bright pixel, while the first 80 rows
        // stay dark.
        Assert.Contains(opening[(100 * 320)..(140 * 320)], pixel => pixel > 200);
        Assert.All(opening[..(80 * 320)], pixel => Assert.True(pixel < 32));
        // The held frame's mean per-pixel difference from the still scaled to 320x240 stays under
        // 16.
        Assert.True(held.Zip(image, (a, b) => Math.Abs(a - b)).Average() < 16);
    }

    /// <summary>One picture at that second, as 320x240 gray bytes.</summary>
    private byte[] Gray(string path, double seconds)
    {
        // A Guid name keeps each call's output apart; the -s option scales every frame to 320x240,
        // so the arrays compare byte for byte.
        var output = Path.Combine(_work, $"{Guid.NewGuid()}.gray");
        MediaFixture.Ffmpeg("-ss", seconds.ToString(System.Globalization.CultureInfo.InvariantCulture), "-i", path,
            "-frames:v", "1", "-s", "320x240", "-pix_fmt", "gray", "-f", "rawvideo", output);
        return File.ReadAllBytes(output);
    }

    [Fact]
    public async Task RefusesToRenderASourceWhoseContentChanged()
    {
        var (engine, project, source) = await ProjectAsync();
        using var _ = engine;
        var copy = Path.Combine(_work, "copy.mp4");
        File.Copy(media.Video, copy);
        // Appending bytes changes the content but not the path, so rendering refuses the source.
        File.AppendAllText(copy, "changed");
        var changed = project with { Sources = [source with { LocalPath = copy }] };
        Assert.Equal("SOURCE_CHANGED", (await Assert.ThrowsAsync<MediaEngineException>(() => engine.RenderPreviewAsync(changed))).Code);
    }

    [Fact]
    public async Task ComparesTwoRevisionsOverTheAffectedPassage()
    {
        var (engine, before, _) = await ProjectAsync();
        using var _ = engine;
        // The later revision starts the clip 10 frames into the source and shortens it to 40
        // frames.
        var after = before with { Revision = 1, Clips = [before.Clips[0] with { SourceInFrame = 10, TimelineDurationFrames = 40 }] };
        var comparison = await engine.RenderComparisonAsync(before, after, new ProjectFrameRange(20, 30), contextFrames: 5);
        // The window widens 20..30 by five frames of context on each side, giving 15..35, so each
        // side renders 20 frames.
        Assert.Equal(new ProjectFrameRange(15, 35), comparison.Window);
        Assert.Equal((20L, 20L), (comparison.Before.FrameCount, comparison.After.FrameCount));
        Assert.Equal("INVALID_PASSAGE", (await Assert.ThrowsAsync<MediaEngineException>(() =>
            engine.RenderComparisonAsync(before, after, new ProjectFrameRange(20, 30), contextFrames: 500))).Code);
    }

    [Fact]
    public async Task InspectsAFrameAVideoExcerptAndAnAudioExcerpt()
    {
        var (engine, _, source) = await ProjectAsync();
        using var __ = engine;
        var frame = await engine.InspectSourceAsync(source, MediaFixture.Settings, new InspectionRequest(InspectionKind.Frame, 10, 11, 160));
        Assert.EndsWith(".png", frame.Path);
        var video = await engine.InspectSourceAsync(source, MediaFixture.Settings, new InspectionRequest(InspectionKind.Video, 0, 25, 160));
        // A 0..25 excerpt lasts one second at 25 fps.
        Assert.Equal(25, (await engine.ProbeAsync(video.Path)).DurationSeconds * 25, 0);
        var audio = await engine.InspectSourceAsync(source, MediaFixture.Settings, new InspectionRequest(InspectionKind.Audio, 0, 25));
        var probe = await engine.ProbeAsync(audio.Path);
        Assert.True(probe.HasAudio && !probe.HasVideo);
        // The reported output hash equals the probe's hash of the written file.
        Assert.Equal(audio.OutputSha256, probe.Sha256);
        Assert.Equal("INVALID_INSPECTION", (await Assert.ThrowsAsync<MediaEngineException>(() =>
            engine.InspectSourceAsync(source, MediaFixture.Settings, new InspectionRequest(InspectionKind.Frame, 0, 2)))).Code);
    }

    [Fact]
    public async Task ReadsAWaveformOnceAndFromTheCacheAfter()
    {
        var (engine, _, source) = await ProjectAsync();
        using var __ = engine;
        var waveform = await engine.ReadWaveformAsync(source, MediaFixture.Settings, 100);
        // Two seconds at 48 kHz; the tone keeps every peak well above silence.
        Assert.InRange(waveform.TotalSamples, 95_000, 97_000);
        // The peak count equals the 100 requested.
        Assert.Equal(100, waveform.Peaks.Length);
        Assert.All(waveform.Peaks, peak => Assert.InRange(peak, 0.05f, 1f));
        // The read leaves one waveform-*.json file in the cache.
        Assert.Single(Directory.GetFiles(Path.Combine(_work, "cache"), "waveform-*.json"));
        // The second read comes from the cache: the file is not read again, so a changed copy at the
        // source's path goes unnoticed (a fresh read would refuse it as SOURCE_CHANGED).
        var changed = Path.Combine(_work, "changed.mp4");
        File.Copy(media.Video, changed);
        File.AppendAllText(changed, "changed");
        Assert.Equal(waveform.Peaks, (await engine.ReadWaveformAsync(source with { LocalPath = changed }, MediaFixture.Settings, 100)).Peaks);
        Assert.Equal("INVALID_WAVEFORM", (await Assert.ThrowsAsync<MediaEngineException>(() =>
            engine.ReadWaveformAsync(source with { Kind = SourceKind.Image }, MediaFixture.Settings, 100))).Code);
    }

    [Fact]
    public void SavesAndReadsTheProjectsFfmpegChoice()
    {
        var project = Path.Combine(_work, "project");
        // The folder of the ffmpeg that discovery finds in this environment.
        var folder = Path.GetDirectoryName(FfmpegMediaEngine.DiscoverOptions(_work).FfmpegPath)!;
        MediaEngineConfiguration.Save(project, folder);
        var options = MediaEngineConfiguration.ReadOptions(project, Path.Combine(_work, "elsewhere"));
        // The saved folder supplies ffprobe from the same folder, while the cache comes from the
        // ReadOptions argument.
        Assert.Equal((Path.Combine(folder, "ffprobe"), Path.Combine(_work, "elsewhere")), (options.FfprobePath, options.CacheDirectory));
        // The work folder holds no ffmpeg, so saving it is refused.
        Assert.Equal("ENGINE_UNAVAILABLE", Assert.Throws<MediaEngineException>(() => MediaEngineConfiguration.Save(project, _work)).Code);
        File.WriteAllText(Path.Combine(project, MediaEngineConfiguration.FileName), "{");
        Assert.Equal("ENGINE_SETTINGS_INVALID", Assert.Throws<MediaEngineException>(() => MediaEngineConfiguration.ReadOptions(project, _work)).Code);
    }

    /// <summary>Reports on the calling thread, so the list is complete when the render returns.</summary>
    private sealed class SyncProgress(Action<RenderProgress> report) : IProgress<RenderProgress>
    {
        public void Report(RenderProgress value) => report(value);
    }
}

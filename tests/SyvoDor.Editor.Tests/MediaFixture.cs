/*
 * Creates one folder per test class holding an ffmpeg-generated test clip and still image, and
 * runs ffmpeg for the tests; it throws with ffmpeg's error output when a run exits non-zero.
 */
using System.Diagnostics;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Tests;

/// <summary>
/// Makes small real media with ffmpeg once per test class: two seconds of 320x240 video at 25 fps
/// with a stereo tone, and a still image.
/// </summary>
public sealed class MediaFixture : IDisposable
{
    /// <summary>
    /// The property is named Directory, which hides System.IO.Directory inside this class, hence
    /// the fully qualified calls.
    /// </summary>
    public string Directory { get; } = System.IO.Directory.CreateTempSubdirectory("syvodor-media-").FullName;
    public string Video => Path.Combine(Directory, "clip.mp4");
    public string Still => Path.Combine(Directory, "still.png");
    /// <summary>
    /// Matches the generated clip: 25 fps over two seconds gives the 50 frames the media tests
    /// expect.
    /// </summary>
    public static SequenceSettings Settings { get; } = new(320, 240, new Rational(25, 1), 48000);

    public MediaFixture()
    {
        // -shortest ends the file at the shorter of the picture and the tone, both two seconds
        // long.
        Ffmpeg("-f", "lavfi", "-i", "testsrc=size=320x240:rate=25:duration=2", "-f", "lavfi", "-i",
            "sine=frequency=440:duration=2:sample_rate=48000", "-ac", "2", "-c:v", "libx264", "-pix_fmt", "yuv420p",
            "-c:a", "aac", "-shortest", Video);
        Ffmpeg("-f", "lavfi", "-i", "testsrc=size=64x48", "-frames:v", "1", Still);
    }

    public FfmpegMediaEngine Engine(string cache) => new(FfmpegMediaEngine.DiscoverOptions(cache));

    public static void Ffmpeg(params string[] arguments)
    {
        var start = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true, RedirectStandardOutput = true };
        // -nostdin keeps ffmpeg from waiting on input, -y lets it overwrite, and "-v error" limits
        // stderr to the error text used in the exception.
        foreach (var argument in (string[])["-nostdin", "-y", "-v", "error", .. arguments]) start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        // Stderr is read to its end before WaitForExit, so a full pipe cannot stall the process.
        var errors = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0) throw new InvalidOperationException(errors);
    }

    public void Dispose() => System.IO.Directory.Delete(Directory, true);
}

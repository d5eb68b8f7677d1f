using System.Text.Json;

namespace SyvoDor.Editor.Media;

/// <summary>
/// The FFmpeg installation chosen for a project is saved beside it as media-engine.json; without
/// one, ffmpeg and ffprobe are found on this machine.
/// </summary>
public static class MediaEngineConfiguration
{
    public const string FileName = "media-engine.json";

    public static MediaEngineOptions ReadOptions(string projectDirectory, string cacheDirectory)
    {
        var saved = Path.Combine(projectDirectory, FileName);
        if (!File.Exists(saved)) return FfmpegMediaEngine.DiscoverOptions(cacheDirectory);
        MediaEngineOptions? options;
        try { options = JsonSerializer.Deserialize<MediaEngineOptions>(File.ReadAllText(saved), JsonSerializerOptions.Web); }
        catch (JsonException ex)
        {
            throw new MediaEngineException("ENGINE_SETTINGS_INVALID", "The saved FFmpeg choice could not be read. Choose it again in editor settings.", ex);
        }
        if (options is null || !File.Exists(options.FfmpegPath) || !File.Exists(options.FfprobePath))
            throw new MediaEngineException("ENGINE_UNAVAILABLE", "The saved FFmpeg installation was not found. Choose a local FFmpeg installation in editor settings.");
        // The cache always follows the caller's directory, whatever was saved.
        return options with { CacheDirectory = cacheDirectory };
    }

    /// <summary>
    /// Saves the FFmpeg installation chosen in editor settings: a folder that holds both ffmpeg
    /// and ffprobe.
    /// </summary>
    public static void Save(string projectDirectory, string ffmpegFolder)
    {
        var suffix = OperatingSystem.IsWindows() ? ".exe" : "";
        var options = new MediaEngineOptions(Path.Combine(ffmpegFolder, "ffmpeg" + suffix),
            Path.Combine(ffmpegFolder, "ffprobe" + suffix), Path.Combine(projectDirectory, "cache"));
        if (!File.Exists(options.FfmpegPath) || !File.Exists(options.FfprobePath))
            throw new MediaEngineException("ENGINE_UNAVAILABLE", "This folder doesn’t hold both ffmpeg and ffprobe. Choose FFmpeg’s bin folder.");
        Directory.CreateDirectory(projectDirectory);
        File.WriteAllText(Path.Combine(projectDirectory, FileName), JsonSerializer.Serialize(options, JsonSerializerOptions.Web));
    }
}

using System.Text.Json;

namespace SyvoDor.Services;

/// <summary>
/// Small named settings kept as text in one JSON object, %LocalAppData%\SyvoDor\preferences.json.
/// A flag is the text "true" or "false"; structured values (a panel layout) are JSON text.
/// </summary>
public static class UserPreferences
{
    /// <summary>A preferences file larger than this is not read; it cannot be one the app wrote.</summary>
    private const long MaxFileBytes = 256 * 1024;
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyvoDor", "preferences.json");
    private static readonly object Gate = new();
    private static readonly SemaphoreSlim Writes = new(1, 1);
    private static Dictionary<string, string>? _values;

    /// <summary>False when the setting is missing or is not the text "true".</summary>
    public static bool Flag(string name) => bool.TryParse(Text(name), out var value) && value;

    /// <summary>The stored text, or null when the setting was never saved.</summary>
    public static string? Text(string name)
    {
        lock (Gate) return Values().TryGetValue(name, out var value) ? value : null;
    }

    /// <summary>
    /// Changes the value in memory at once, then rewrites the file through a temporary one moved
    /// into place, so a crash mid-write leaves the previous file whole. Writes run one at a time,
    /// so an older value can never land after a newer one.
    /// </summary>
    public static async Task SetAsync(string name, string value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(value);
        lock (Gate) Values()[name] = value;
        await Writes.WaitAsync().ConfigureAwait(false);
        var temporary = FilePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            byte[] bytes;
            lock (Gate) bytes = JsonSerializer.SerializeToUtf8Bytes(Values());
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            await File.WriteAllBytesAsync(temporary, bytes).ConfigureAwait(false);
            File.Move(temporary, FilePath, overwrite: true);
        }
        finally
        {
            // Only left behind when writing or moving failed; a cleanup error must not hide that.
            try { File.Delete(temporary); }
            catch (Exception cleanup) when (cleanup is IOException or UnauthorizedAccessException) { }
            Writes.Release();
        }
    }

    /// <summary>
    /// Read once, on first use. A missing, oversized or unreadable file counts as no settings; the
    /// next SetAsync then replaces it.
    /// </summary>
    private static Dictionary<string, string> Values()
    {
        if (_values is not null) return _values;
        try
        {
            var file = new FileInfo(FilePath);
            if (file.Exists && file.Length <= MaxFileBytes)
                _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllBytes(FilePath));
        }
        catch (Exception error) when (error is JsonException or IOException or UnauthorizedAccessException)
        {
            InternalDiagnostics.Record("preferences.read", error, 0);
        }
        return _values ??= new(StringComparer.Ordinal);
    }
}

using System.Globalization;

namespace SyvoDor.Services;

/// <summary>
/// Local, append-only text logs under %LocalAppData%\SyvoDor\diagnostics. Nothing leaves the
/// machine. Write is for exceptions nothing handled, so it records the full exception.
/// </summary>
public static class DiagnosticLog
{
    /// <summary>
    /// Past this size a log starts afresh, keeping one previous file (".1"), so logging can never
    /// fill the disk.
    /// </summary>
    internal const long MaxLogBytes = 1024 * 1024;
    private static readonly object Gate = new();
    internal static string Folder { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyvoDor", "diagnostics");

    /// <summary>Synchronous, because the process may end right after an unhandled exception.</summary>
    public static void Write(Exception error) =>
        Append("crash.log", $"{Stamp()} {error}{Environment.NewLine}");

    internal static string Stamp() => DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", CultureInfo.InvariantCulture);

    /// <summary>
    /// Never throws: it runs inside catch blocks and exception handlers, where a failure to log
    /// must not replace the error being reported.
    /// </summary>
    internal static void Append(string fileName, string text)
    {
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Folder);
                var file = Path.Combine(Folder, fileName);
                if (File.Exists(file) && new FileInfo(file).Length + text.Length > MaxLogBytes)
                    File.Move(file, file + ".1", overwrite: true);
                File.AppendAllText(file, text);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or NotSupportedException or System.Security.SecurityException)
        {
            System.Diagnostics.Debug.WriteLine(text);
        }
    }
}

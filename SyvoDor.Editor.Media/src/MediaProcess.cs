using System.Diagnostics;
using System.Text;

namespace SyvoDor.Editor.Media;

/// <summary>
/// Code gives callers a value to branch on without parsing the message text, as EditorException
/// does for the editor core.
/// </summary>
public sealed class MediaEngineException(string code, string message, Exception? inner = null) : Exception(message, inner)
{
    public string Code { get; } = code;
}

/// <summary>
/// Runs FFmpeg or ffprobe directly, with no shell and no standard input, so paths are passed as
/// arguments and never parsed by a command interpreter.
/// </summary>
internal static class MediaProcess
{
    internal static async Task<string> RunAsync(
        string executable,
        IEnumerable<string> arguments,
        CancellationToken cancellationToken,
        Action<string>? onStdoutLine = null,
        TimeSpan? timeout = null)
    {
        var start = new ProcessStartInfo(executable)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
        };
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        using var process = new Process { StartInfo = start };
        try { process.Start(); }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            throw new MediaEngineException("ENGINE_UNAVAILABLE",
                "The local media engine could not be started. Choose a local FFmpeg installation in editor settings.", ex);
        }
        // Standard input is closed at once, so a tool that would wait for input ends instead.
        process.StandardInput.Close();
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        if (timeout is { } span) limit.CancelAfter(span);
        var output = new StringBuilder();
        var errors = new StringBuilder();
        // Standard error is drained alongside, so a full pipe cannot stall the process.
        var errorTask = Task.Run(async () =>
        {
            string? line;
            while ((line = await process.StandardError.ReadLineAsync().ConfigureAwait(false)) is not null)
                if (errors.Length < 8192) errors.AppendLine(line);
        });
        try
        {
            string? line;
            while ((line = await process.StandardOutput.ReadLineAsync(limit.Token).ConfigureAwait(false)) is not null)
            {
                output.AppendLine(line);
                onStdoutLine?.Invoke(line);
            }
            await process.WaitForExitAsync(limit.Token).ConfigureAwait(false);
            await errorTask.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
            await process.WaitForExitAsync(CancellationToken.None).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            throw new MediaEngineException("ENGINE_TIMEOUT", "The local media engine did not finish in time and was stopped.");
        }
        if (process.ExitCode != 0)
            throw new MediaEngineException("ENGINE_FAILED",
                $"The local media engine failed (exit code {process.ExitCode}): {errors.ToString().Trim()}");
        return output.ToString();
    }
}

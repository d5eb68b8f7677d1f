/*
 * Runs face detection as a child process started through the bridge, passing the scan options as
 * command-line arguments. Each JSON line the process writes to stdout is relayed as progress.
 * Cancellation first asks the process to stop by writing "cancel" to its stdin. It then waits up
 * to five seconds before killing the whole process tree. Stderr is drained alongside stdout, and a
 * nonzero exit code raises the last reported error message or a generic message.
 */
using System.Diagnostics;
using System.Text.Json;
using SyvoDor.Models;

namespace SyvoDor.Services;

public static class PeopleScanner
{
    public static Task RunAsync(
        LibraryBridge bridge, string expectedLibraryId, PeopleScanOptions options,
        IProgress<PeopleScanProgress>? progress, CancellationToken cancellation) =>
        Task.Run(async () =>
        {
            if (string.IsNullOrWhiteSpace(expectedLibraryId))
                throw new InvalidOperationException(
                    "Refresh your library connection before starting face analysis.");
            var args = new List<string>
            {
                "-m", "cli.syvodor_cli.people_job",
                "--expected-library-id", expectedLibraryId,
                "--limit", options.Limit.ToString(),
                "--threads", options.Threads.ToString()
            };
            if (!string.IsNullOrWhiteSpace(options.SourceId))
            {
                args.Add("--source-id");
                args.Add(options.SourceId);
            }
            if (options.IncludeVideos) args.Add("--include-videos");
            using var process = Process.Start(bridge.StartInfo(args.ToArray()))
                ?? throw new InvalidOperationException("Cannot start local face detection.");
            // Starts reading stderr at once so the child cannot stall on a full error pipe while
            // stdout is being read.
            var diagnostics = process.StandardError.ReadToEndAsync();
            using var stop = cancellation.Register(() =>
            {
                try
                {
                    // Errors are swallowed because stdin may already be closed when the child has
                    // exited.
                    process.StandardInput.WriteLine("cancel");
                    process.StandardInput.Flush();
                }
                catch (Exception) { }
            });
            var json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            string? failure = null;
            try
            {
                while (await process.StandardOutput.ReadLineAsync(cancellation) is { } line)
                {
                    // Lines longer than 65,536 characters are skipped without being parsed.
                    if (line.Length > 65_536) continue;
                    try
                    {
                        if (JsonSerializer.Deserialize<PeopleScanProgress>(line, json)
                            is not { } value) continue;
                        progress?.Report(value);
                        // A later error line overwrites an earlier one. If the message of that
                        // line is null, the generic text below is used instead.
                        if (!string.IsNullOrWhiteSpace(value.Error)) failure = value.Message;
                    }
                    catch (JsonException) { }
                }
                await process.WaitForExitAsync(cancellation);
            }
            catch (OperationCanceledException)
            {
                try
                {
                    // No token is passed here because the token has already been cancelled and
                    // would end this grace wait at once.
                    await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(5));
                }
                catch (TimeoutException)
                {
                    if (!process.HasExited) process.Kill(entireProcessTree: true);
                }
                // Rethrows so the caller still sees the cancellation after the child has stopped
                // or been killed.
                throw;
            }
            finally
            {
                // Covers exits through any other exception, so the child never outlives this call.
                if (!process.HasExited)
                {
                    process.Kill(entireProcessTree: true);
                    await process.WaitForExitAsync();
                }
                // Awaited only to finish the stderr read. Its text is not used.
                await diagnostics;
            }
            if (process.ExitCode != 0)
                throw new InvalidOperationException(failure
                    ?? "Face detection stopped. Saved faces are retained; check the engine status and retry.");
        }, cancellation);
}

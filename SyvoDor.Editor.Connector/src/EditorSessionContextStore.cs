/*
 * Keeps one JSON snapshot of the browser editor context per project under a "context" folder, and
 * judges on read how far that snapshot can be trusted. Write checks the input, holds a per-project
 * lock file, and compares the input with the stored snapshot. It then writes a uniquely named
 * temporary file and moves it over the target. Read loads the snapshot and checks its age,
 * revision and selection against a project snapshot. Both methods find the file through
 * ContextPath.
 */
namespace SyvoDor.Editor.Connector;

using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using SyvoDor.Editor.Core;

/// <summary>Durably stores one latest context snapshot per project.</summary>
public sealed partial class EditorSessionContextStore
{
    /// <summary>
    /// Caps the serialized document; the same value serves as the temporary file's buffer size.
    /// </summary>
    private const int MaximumBytes = 4096;
    /// <summary>
    /// Read treats a snapshot older than this, or dated in the future, as not fresh.
    /// </summary>
    private static readonly TimeSpan MaximumAge = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Web defaults give camelCase names; an unknown JSON property raises JsonException instead of
    /// being ignored.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        MaxDepth = 8,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    };

    private readonly string _directory;

    /// <summary>Creates a store under <c>projectDirectory/context</c>.</summary>
    public EditorSessionContextStore(string projectDirectory)
    {
        _directory = Path.Combine(Path.GetFullPath(projectDirectory), "context");
    }

    /// <summary>Atomically replaces the latest context when its identity is newer.</summary>
    public bool Write(EditorSessionContext context)
    {
        // A timestamp more than 5 seconds ahead of this machine's clock is refused, so a browser
        // clock running 10 seconds fast cannot write.
        if (!Valid(context) ||
            context.UpdatedUtc > DateTimeOffset.UtcNow.AddSeconds(5))
        {
            return false;
        }

        var path = ContextPath(context.ProjectId);
        string? writingPath = null;
        try
        {
            Directory.CreateDirectory(_directory);
            // One shared critical section per project prevents an old browser
            // session from overwriting a newer session that observed B before A.
            using var gate = Acquire(path + ".lock");
            if (gate is null)
            {
                return false;
            }
            var existing = Load(context.ProjectId);
            // Within one session only a higher ContextVersion wins: stored 7 against incoming 7 is
            // refused, and 8 is accepted. Across sessions the later UpdatedUtc wins, and a tie
            // keeps the stored snapshot.
            if (existing is not null &&
                (existing.SessionId == context.SessionId
                    ? existing.ContextVersion >= context.ContextVersion
                    : existing.UpdatedUtc >= context.UpdatedUtc))
            {
                return false;
            }
            var document = JsonSerializer.SerializeToUtf8Bytes(context, Json);
            // An oversized document is refused before any file is created.
            if (document.Length > MaximumBytes)
            {
                return false;
            }
            writingPath = path + ".writing-" + Guid.NewGuid().ToString("N");
            using (var stream = new FileStream(
                writingPath,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                MaximumBytes,
                FileOptions.WriteThrough))
            {
                stream.Write(document);
                stream.Flush(flushToDisk: true);
            }
            // Owner-only permissions are applied before the move, so the final file never appears
            // with wider modes.
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(
                    writingPath,
                    UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            File.Move(writingPath, path, overwrite: true);
            // Clearing the path stops the finally block from deleting the file that now sits at
            // the target.
            writingPath = null;
            return true;
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException
            or JsonException or ArgumentException or NotSupportedException)
        {
            // Only these exception types turn into false; any other propagates once the finally
            // block has run.
            return false;
        }
        finally
        {
            // Removes a temporary file left behind when a step after its creation failed; a failed
            // delete is ignored.
            if (writingPath is not null)
            {
                try
                {
                    File.Delete(writingPath);
                }
                catch (Exception exception) when (
                    exception is IOException or UnauthorizedAccessException)
                {
                }
            }
        }
    }

    /// <summary>Reads and revalidates a context against the current project.</summary>
    public EditorSessionContextView? Read(ProjectSnapshot project)
    {
        var context = Load(project.Id);
        if (context is null)
        {
            return null;
        }
        // A future UpdatedUtc gives a negative age and fails the freshness check; a snapshot
        // written 20 seconds ago is also not fresh.
        var age = DateTimeOffset.UtcNow - context.UpdatedUtc;
        var fresh = age >= TimeSpan.Zero && age <= MaximumAge;
        var revisionMatches = context.ObservedRevision == project.Revision;
        var selectionValid = context.SelectedClipId is { } selected &&
            project.Clips.Any(clip => clip.Id == selected);
        // The first failing check names the reason, so a context that is both old and
        // revision-stale reports "expired". A fresh, matching, active context with no selection
        // reports "no-selection" and ends with Active false.
        var reason = !fresh
            ? "expired"
            : !revisionMatches
                ? "revision-stale"
                : context.SelectedClipId is null
                    ? "no-selection"
                    : !selectionValid
                        ? "selection-missing"
                        : !context.Active
                            ? "inactive"
                            : null;
        return new EditorSessionContextView(
            ProjectId: context.ProjectId,
            SessionId: context.SessionId,
            ContextVersion: context.ContextVersion,
            ObservedRevision: context.ObservedRevision,
            SelectedClipId: context.SelectedClipId,
            PlayheadFrame: context.PlayheadFrame,
            View: context.View,
            Active: context.Active && fresh && revisionMatches && selectionValid,
            UpdatedUtc: context.UpdatedUtc,
            IsFresh: fresh,
            RevisionMatches: revisionMatches,
            SelectionValid: selectionValid,
            InvalidReason: reason);
    }

    private string ContextPath(Guid projectId) =>
        Path.Combine(_directory, projectId.ToString("D") + ".context.json");

    /// <summary>
    /// A null SelectedClipId passes, because only an empty Guid is refused; PlayheadFrame must lie
    /// between 0 and 1,000,000,000, and View must have 1 to 64 characters.
    /// </summary>
    private static bool Valid(EditorSessionContext context) =>
        context.ProjectId != Guid.Empty &&
        context.SessionId != Guid.Empty &&
        context.ContextVersion > 0 &&
        context.ObservedRevision >= 0 &&
        context.PlayheadFrame is >= 0 and <= 1_000_000_000 &&
        context.View is { Length: > 0 and <= 64 } &&
        context.UpdatedUtc != default &&
        context.SelectedClipId != Guid.Empty;

    /// <summary>
    /// Retries every 10 ms for about one second and returns null on timeout. FileShare.None makes
    /// the open stream an exclusive lock until it is disposed, and the lock file itself is left on
    /// disk.
    /// </summary>
    private static FileStream? Acquire(string path)
    {
        var wait = Stopwatch.StartNew();
        do
        {
            try
            {
                return new FileStream(
                    path,
                    FileMode.OpenOrCreate,
                    FileAccess.ReadWrite,
                    FileShare.None);
            }
            catch (IOException)
            {
                Thread.Sleep(10);
            }
        } while (wait.Elapsed < TimeSpan.FromSeconds(1));
        return null;
    }
}

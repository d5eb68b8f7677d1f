using System.Text.Json;
using SyvoDor.Models;
using SyvoDor.Services;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>
/// The capture inbox (record, load, adding captures to the library) over a folder written here, and
/// the processing state the processing window shows and the steps the library page may start.
/// </summary>
public sealed class CaptureAndProcessingTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-captures-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private string Write(string folder, string name, int size = 4, DateTime? modified = null)
    {
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(_root, folder)).FullName, name);
        File.WriteAllBytes(path, new byte[size]);
        File.SetLastWriteTimeUtc(path, modified ?? DateTime.UtcNow);
        return path;
    }

    [Fact]
    public async Task Lists_the_images_of_the_capture_folders_and_the_recorded_captures_newest_first()
    {
        var inbox = new CaptureInbox(Path.Combine(_root, "Screenshots"));
        var old = Write("Screenshots", "old.png", modified: new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        Write("Screenshots", "notes.txt");
        var other = Write("Other", "other.jpg", modified: new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        // A pasted image saved outside every capture folder is listed because it was recorded.
        var pasted = Write("Elsewhere", "Pasted image.png", modified: new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        await inbox.RecordAsync(pasted);

        var entries = await inbox.LoadAsync([Path.Combine(_root, "Other"), Path.Combine(_root, "Missing"), "relative"]);
        Assert.Equal([pasted, other, old], entries.Select(entry => entry.Path));
        Assert.Equal(("Recorded", "FileMtime"), (entries[0].Media.DateSource, entries[2].Media.DateSource));
        Assert.All(entries, entry => Assert.Equal("Not in library yet", entry.LibraryLabel));
        Assert.Equal((entries[0].Id, pasted), (entries[0].Media.Key[8..], entries[0].Media.Path));

        // Recording again keeps the first time; a deleted capture drops out; Ids stay the same.
        var saved = entries[0].Media.Captured;
        await new CaptureInbox(Path.Combine(_root, "Screenshots")).RecordAsync(pasted);
        File.Delete(other);
        var again = await inbox.LoadAsync([Path.Combine(_root, "Other")]);
        Assert.Equal([pasted, old], again.Select(entry => entry.Path));
        Assert.Equal((saved, entries[2].Id), (again[0].Media.Captured, again[1].Id));
    }

    [Fact]
    public async Task An_unreadable_record_loses_only_its_marks_and_is_set_aside_before_the_next_write()
    {
        var folder = Path.Combine(_root, "Screenshots");
        var capture = Write("Screenshots", "a.png");
        File.WriteAllText(Path.Combine(folder, CaptureInbox.RecordName), "{ not json");
        var inbox = new CaptureInbox(folder);
        Assert.Equal(capture, Assert.Single(await inbox.LoadAsync([])).Path);

        await inbox.RecordAsync(capture);
        Assert.Equal("{ not json", File.ReadAllText(Path.Combine(folder, CaptureInbox.RecordName + ".bad")));
        Assert.Equal("Recorded", Assert.Single(await inbox.LoadAsync([])).Media.DateSource);
        Assert.Throws<ArgumentException>(() => CaptureInbox.PrepareFolder("relative/folder"));
    }

    [Fact]
    public async Task Adds_only_captures_not_yet_in_the_library_and_marks_them_once_the_import_succeeded()
    {
        var inbox = new CaptureInbox(Path.Combine(_root, "Screenshots"));
        Write("Screenshots", "a.png", 4);
        Write("Screenshots", "b.png", 5);
        // A different file already has b's name in the library folder: it is kept, b gets its Id.
        var library = Path.Combine(_root, "Library");
        Write("Library", "b.png", 9);
        var entries = await inbox.LoadAsync([]);

        var imports = new List<string>();
        await Assert.ThrowsAsync<IOException>(() => inbox.AddToLibraryAsync(entries, library, (_, _) => throw new IOException("offline"), CancellationToken.None));
        Assert.All(await inbox.LoadAsync([]), entry => Assert.Equal("Not in library yet", entry.LibraryLabel));

        Assert.Equal(2, await inbox.AddToLibraryAsync(entries, library, (folder, _) => { imports.Add(folder); return Task.CompletedTask; }, CancellationToken.None));
        var b = entries.Single(entry => entry.Name == "b.png");
        Assert.Equal(["a.png", $"b {b.Id}.png", "b.png"], Directory.GetFiles(library).Select(file => Path.GetFileName(file)).Order(StringComparer.Ordinal));
        Assert.Equal(9, new FileInfo(Path.Combine(library, "b.png")).Length);
        Assert.Equal([library], imports);
        Assert.All(await inbox.LoadAsync([]), entry => Assert.StartsWith("Added to library ", entry.LibraryLabel));

        // Added once, they are not copied or imported again.
        Assert.Equal(0, await inbox.AddToLibraryAsync(entries, library, (folder, _) => { imports.Add(folder); return Task.CompletedTask; }, CancellationToken.None));
        Assert.Single(imports);
    }

    [Fact]
    public void Reads_operations_and_log_from_the_status_reply_and_appends_only_new_log_lines()
    {
        var status = JsonSerializer.Deserialize<ProcessingStatus>("""
            {"running": false, "phase": "Up to date", "message": "1 sources", "errorSummary": "No errors", "lastRunLogPath": "",
             "sources": [{"sourceId": "s", "metadataPending": true}],
             "operations": [{"number": 1, "name": "Pictures", "phase": "File metadata", "state": "Pending", "completed": 1200,
                             "total": 3400, "errorCount": 2, "errorCountIsComplete": false}],
             "log": [{"sequence": 4, "time": "2026-12-13T12:10:00+00:00", "stage": "sync", "message": "Read 2 files."},
                     {"sequence": 3, "time": "2026-12-13T12:09:00+00:00", "stage": "source", "message": "Added."}]}
            """, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        Assert.Equal(new ProcessingSnapshot(false, "Up to date", "No errors", "1 sources"), status.Snapshot);
        Assert.True(Assert.Single(status.Sources).MetadataPending);
        var operation = Assert.Single(status.Operations);
        Assert.Equal(("1.", "Waiting", $"{1200:N0} of {3400:N0} · at least 2 errors"), (operation.NumberText, operation.StateText, operation.CountText));
        Assert.Equal(("File metadata…", "1 done · 1 error"),
            ((operation with { State = "Running" }).StateText, (operation with { Completed = 1, Total = null, ErrorCount = 1, ErrorCountIsComplete = true }).CountText));
        Assert.Equal("", (operation with { Completed = null, Total = null, ErrorCount = 0, ErrorCountIsComplete = true }).CountText);

        // In sequence order; a repeated tail adds nothing; another library's log replaces the lines.
        Assert.Equal((false, "3 4"), Lines(ProcessingLogEntry.Merge(0, status.Log)));
        Assert.Equal((false, "4"), Lines(ProcessingLogEntry.Merge(3, status.Log)));
        Assert.Equal((false, ""), Lines(ProcessingLogEntry.Merge(4, status.Log)));
        Assert.Equal((true, "3 4"), Lines(ProcessingLogEntry.Merge(90, status.Log)));

        static (bool, string) Lines((bool Reset, ProcessingLogEntry[] Lines) merged) =>
            (merged.Reset, string.Join(" ", merged.Lines.Select(line => line.Sequence)));
    }

    [Fact]
    public void Pending_steps_include_the_work_the_back_end_may_bill_only_when_the_user_chose_ai()
    {
        var metadata = Guid.NewGuid().ToString();
        var enrichment = Guid.NewGuid().ToString();
        var status = new ProcessingStatus
        {
            Sources =
            [
                new SourcePendingWork { SourceId = metadata, MetadataPending = true },
                new SourcePendingWork { SourceId = enrichment, EnrichmentPending = true },
                new SourcePendingWork { SourceId = Guid.NewGuid().ToString(), HasIssues = true }
            ]
        };
        var options = new AiProcessingOptions(50, "vision", true, false);
        string[] sync = ["sync", metadata, "--no-input"];

        Assert.Equal([sync], LibraryProcessing.PendingSteps(status, StartupProcessingMode.Full, new ProcessingSelection(false, options)));
        Assert.Equal([sync], LibraryProcessing.PendingSteps(status, StartupProcessingMode.Full, LibraryProcessing.WithoutAi));
        Assert.Equal([sync, ["byok", enrichment, "--limit", "50", "--model", "vision"]],
            LibraryProcessing.PendingSteps(status, StartupProcessingMode.Full, new ProcessingSelection(true, options)));
        // The start-up setting caps it: with only file metadata allowed, AI stays off even if chosen.
        Assert.Equal([sync], LibraryProcessing.PendingSteps(status, StartupProcessingMode.FileMetadata, new ProcessingSelection(true, options)));
        Assert.Empty(LibraryProcessing.PendingSteps(status, StartupProcessingMode.Off, new ProcessingSelection(true, options)));
    }
}

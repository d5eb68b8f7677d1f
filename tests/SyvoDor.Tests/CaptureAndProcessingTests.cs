/*
 * Covers CaptureInbox over files written under a temporary root, and ProcessingLogEntry.Merge. The
 * inbox lists images from its own folder, from extra folders and from captures recorded in a
 * record file, and that record survives across instances. AddToLibraryAsync copies and imports
 * captures only once the import callback succeeds. Merge turns a sequence cursor into the log
 * lines still to show.
 */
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
        // Creates the folder under the root as needed, writes size zero bytes, and sets the
        // modification time, which defaults to now.
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(_root, folder)).FullName, name);
        File.WriteAllBytes(path, new byte[size]);
        File.SetLastWriteTimeUtc(path, modified ?? DateTime.UtcNow);
        return path;
    }

    [Fact]
    public async Task Lists_the_images_of_the_capture_folders_and_the_recorded_captures_newest_first()
    {
        // The inbox's own folder; extra folders are passed to each LoadAsync.
        var inbox = new CaptureInbox(Path.Combine(_root, "Screenshots"));
        var old = Write("Screenshots", "old.png", modified: new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        Write("Screenshots", "notes.txt");
        var other = Write("Other", "other.jpg", modified: new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        // A pasted image saved outside every capture folder is listed because it was recorded.
        var pasted = Write("Elsewhere", "Pasted image.png", modified: new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        await inbox.RecordAsync(pasted);

        // A missing folder and a relative path are passed alongside Other; neither stops the load.
        var entries = await inbox.LoadAsync([Path.Combine(_root, "Other"), Path.Combine(_root, "Missing"), "relative"]);
        // notes.txt is not listed, and the pasted image leads despite the oldest file time,
        // because a recorded capture is dated by its recording.
        Assert.Equal([pasted, other, old], entries.Select(entry => entry.Path));
        Assert.Equal(("Recorded", "FileMtime"), (entries[0].Media.DateSource, entries[2].Media.DateSource));
        Assert.All(entries, entry => Assert.Equal("Not in library yet", entry.LibraryLabel));
        // The media key carries an eight-character prefix before the entry's Id.
        Assert.Equal((entries[0].Id, pasted), (entries[0].Media.Key[8..], entries[0].Media.Path));

        // Recording again keeps the first time; a deleted capture drops out; Ids stay the same.
        var saved = entries[0].Media.Captured;
        // A new inbox on the same folder reads the same record, so the record is kept in the
        // folder.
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
        // Damages the record file before any inbox reads it.
        File.WriteAllText(Path.Combine(folder, CaptureInbox.RecordName), "{ not json");
        var inbox = new CaptureInbox(folder);
        // Loading with a damaged record still lists the capture, which has lost only its recorded
        // marks.
        Assert.Equal(capture, Assert.Single(await inbox.LoadAsync([])).Path);

        await inbox.RecordAsync(capture);
        // The next write moves the damaged record aside under a .bad suffix before writing a new
        // one.
        Assert.Equal("{ not json", File.ReadAllText(Path.Combine(folder, CaptureInbox.RecordName + ".bad")));
        Assert.Equal("Recorded", Assert.Single(await inbox.LoadAsync([])).Media.DateSource);
        // PrepareFolder refuses a relative path.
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
        // When the import callback throws, the exception reaches the caller and no capture is
        // marked as added.
        await Assert.ThrowsAsync<IOException>(() => inbox.AddToLibraryAsync(entries, library, (_, _) => throw new IOException("offline"), CancellationToken.None));
        Assert.All(await inbox.LoadAsync([]), entry => Assert.Equal("Not in library yet", entry.LibraryLabel));

        // Both captures are copied; the callback runs once, with the library folder.
        Assert.Equal(2, await inbox.AddToLibraryAsync(entries, library, (folder, _) => { imports.Add(folder); return Task.CompletedTask; }, CancellationToken.None));
        var b = entries.Single(entry => entry.Name == "b.png");
        // Ordinal order puts "b {Id}.png" before "b.png"; the existing b.png keeps its 9 bytes.
        Assert.Equal(["a.png", $"b {b.Id}.png", "b.png"], Directory.GetFiles(library).Select(file => Path.GetFileName(file)).Order(StringComparer.Ordinal));
        Assert.Equal(9, new FileInfo(Path.Combine(library, "b.png")).Length);
        Assert.Equal([library], imports);
        Assert.All(await inbox.LoadAsync([]), entry => Assert.StartsWith("Added to library ", entry.LibraryLabel));

        // Added once, they are not copied or imported again.
        Assert.Equal(0, await inbox.AddToLibraryAsync(entries, library, (folder, _) => { imports.Add(folder); return Task.CompletedTask; }, CancellationToken.None));
        Assert.Single(imports);
    }

    [Fact]
    public void Log_merge_appends_only_new_lines_and_replaces_another_librarys_log()
    {
        // The entries are given out of sequence order (4 then 3) to show that Merge sorts them.
        ProcessingLogEntry[] log = [new(4, DateTimeOffset.UnixEpoch, "sync", "Read 2 files."), new(3, DateTimeOffset.UnixEpoch, "source", "Added.")];
        // In sequence order; a repeated tail adds nothing; another library's log replaces the lines.
        Assert.Equal((false, "3 4"), Lines(ProcessingLogEntry.Merge(0, log)));
        Assert.Equal((false, "4"), Lines(ProcessingLogEntry.Merge(3, log)));
        Assert.Equal((false, ""), Lines(ProcessingLogEntry.Merge(4, log)));
        // A cursor of 90, past the highest sequence 4, sets Reset and returns every line.
        Assert.Equal((true, "3 4"), Lines(ProcessingLogEntry.Merge(90, log)));

        static (bool, string) Lines((bool Reset, ProcessingLogEntry[] Lines) merged) =>
            (merged.Reset, string.Join(" ", merged.Lines.Select(line => line.Sequence)));
    }
}

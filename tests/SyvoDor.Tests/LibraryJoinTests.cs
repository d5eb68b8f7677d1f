/*
 * Drives LibraryBridge and LibraryProcessing end to end against the library back end found under
 * stubs/library in the repository, with a fresh temporary data folder for each test. The
 * constructor points the bridge at those folders through environment variables, and Dispose
 * removes the temporary tree. Tests register sources through the bridge's CLI call, read them with
 * ReadNewFilesAsync, and check the results with "overview" requests. The last test checks the
 * static mapping between WSL mount paths and Windows drive paths, with no back end involved.
 */
using System.Text.Json;
using SyvoDor.Models;
using SyvoDor.Services;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>
/// The library joins (LibraryBridge, LibraryProcessing, linked in) against the library stand-in in
/// stubs/library. They set the process-wide settings the bridge reads, so they run apart from
/// every other test class.
/// </summary>
[CollectionDefinition(nameof(LibraryJoinTests), DisableParallelization = true)]
[Collection(nameof(LibraryJoinTests))]
public sealed class LibraryJoinTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so each test gets its own root and no library
    /// data carries over.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-join-").FullName;
    /// <summary>
    /// One two-minute token is shared by every call, so a stalled back end ends the test with a
    /// cancellation instead of hanging the run.
    /// </summary>
    private readonly CancellationToken _cancellation = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;

    public LibraryJoinTests()
    {
        // Walks up from the test binaries until it reaches the folder holding SyvoDor.sln, so the
        // stubs folder is found from any build output path.
        var repository = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repository.FullName, "SyvoDor.sln"))) repository = repository.Parent!;
        // These variables are process-wide, which is why this class runs in its own non-parallel
        // collection; they are set here, before any bridge in the test exists.
        Environment.SetEnvironmentVariable("SYVODOR_LIBRARY_ROOT", Path.Combine(repository.FullName, "stubs", "library"));
        // Keeping the library data under the temporary root means each test starts with an empty
        // library, and Dispose deletes it.
        Environment.SetEnvironmentVariable("SYVODOR_LIBRARY_DATA", Path.Combine(_root, "data"));
        // A standard Python variable that stops Python from writing bytecode caches beside the
        // scripts it runs.
        Environment.SetEnvironmentVariable("PYTHONDONTWRITEBYTECODE", "1");
    }

    /// <summary>
    /// Recursive delete, so the data folder the back end filled goes too.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task OpeningTheLibraryReadsTheFilesOfASourceNotYetRead()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_root, "Pictures")).FullName;
        // Two files with a GIF header and different trailing bytes, so their contents differ.
        File.WriteAllBytes(Path.Combine(folder, "a.gif"), [.. "GIF89a"u8, 3, 0, 2, 0]);
        File.WriteAllBytes(Path.Combine(folder, "b.gif"), [.. "GIF89a"u8, 2, 0, 5, 0]);
        using var bridge = new LibraryBridge(true);
        // Registering a source only records it; the overview total stays 0 until its files are
        // read.
        await bridge.RunCliAsync(["source", "add", folder, "--json"], _ => { }, _cancellation);
        Assert.Equal(0, (await bridge.CallAsync<LibraryOverview>(new("overview"), _cancellation)).Total);

        // The call returns 1 here although two files are read, and the overview then counts both
        // files.
        Assert.Equal(1, await LibraryProcessing.ReadNewFilesAsync(bridge, _cancellation));
        Assert.Equal(2, (await bridge.CallAsync<LibraryOverview>(new("overview"), _cancellation)).Total);
        // Nothing is left pending, so the next opening runs nothing.
        Assert.Equal(0, await LibraryProcessing.ReadNewFilesAsync(bridge, _cancellation));
    }

    [Fact]
    public async Task ASourceWhoseFolderIsGoneKeepsNoOtherSourceFromBeingRead()
    {
        string[] folders = [Path.Combine(_root, "Gone"), Path.Combine(_root, "Kept")];
        using var bridge = new LibraryBridge(true);
        foreach (var folder in folders)
        {
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(folder).FullName, "a.gif"), [.. "GIF89a"u8, 3, 0, 2, 0]);
            await bridge.RunCliAsync(["source", "add", folder, "--json"], _ => { }, _cancellation);
        }
        // The folder is deleted only after the source is registered, so the library still lists a
        // source with no folder.
        Directory.Delete(folders[0], true);

        // The failure surfaces as one InvalidOperationException whose message names the missing
        // folder.
        var failure = await Assert.ThrowsAsync<InvalidOperationException>(() => LibraryProcessing.ReadNewFilesAsync(bridge, _cancellation));
        Assert.Contains(folders[0], failure.Message);
        // A total of 1 shows the file of the kept source was still read despite the other source
        // failing.
        Assert.Equal(1, (await bridge.CallAsync<LibraryOverview>(new("overview"), _cancellation)).Total);
    }

    [Fact]
    public async Task ACancelledRequestDropsOnlyItsOwnReply()
    {
        using var bridge = new LibraryBridge(true);
        // Sent (to a back end still starting), then cancelled before its reply comes; the next
        // request reads its own reply.
        using var cancel = new CancellationTokenSource();
        // Neither call is awaited yet, so both requests are in flight together.
        var items = bridge.CallAsync<JsonElement>(new("items"), cancel.Token);
        var next = bridge.CallAsync<JsonElement>(new("identity"), _cancellation);
        cancel.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => items);
        // The reply must carry libraryId as 64 lowercase hex characters; had the cancelled items
        // reply been handed to this call, the property lookup would fail.
        Assert.Matches("^[0-9a-f]{64}$", (await next).GetProperty("libraryId").GetString());
        // A fresh items request still gets an items reply, so the bridge stays usable after a
        // cancellation.
        Assert.True((await bridge.CallAsync<JsonElement>(new("items"), _cancellation)).TryGetProperty("items", out _));
    }

    [Fact]
    public void TurnsTheWslPathsOfAReplyBackIntoWindowsPaths()
    {
        var reply = LibraryBridge.ToWindowsPaths("""
            {"items": [{"path": "/mnt/c/Users/Ann/a b.png", "paths": ["/mnt/c/Users/Ann/a b.png", "/mnt/d"], "size": 3}],
             "cropPath": "/home/ann/crop.png", "message": "Read /mnt/c/Users", "mount": "/mnt/wsl/x"}
            """);
        using var mapped = JsonDocument.Parse(reply);
        var item = mapped.RootElement.GetProperty("items")[0];
        // The mount prefix becomes the upper-case drive letter, slashes become backslashes, and
        // the space in the name is kept.
        Assert.Equal(@"C:\Users\Ann\a b.png", item.GetProperty("path").GetString());
        // Arrays are mapped element by element, and a bare mount such as /mnt/d becomes the drive
        // root D:\.
        Assert.Equal(new[] { @"C:\Users\Ann\a b.png", @"D:\" }, item.GetProperty("paths").EnumerateArray().Select(path => path.GetString()));
        // Values that are not strings pass through unchanged.
        Assert.Equal(3, item.GetProperty("size").GetInt32());
        // Only a Windows drive's path comes back; Linux paths and text stay as they are.
        Assert.Equal(("/home/ann/crop.png", "Read /mnt/c/Users", "/mnt/wsl/x"), (mapped.RootElement.GetProperty("cropPath").GetString(),
            mapped.RootElement.GetProperty("message").GetString(), mapped.RootElement.GetProperty("mount").GetString()));
        // Mapping to Windows and back returns the original WSL path.
        Assert.Equal("/mnt/c/Users/Ann", LibraryBridge.ToWslPath(LibraryBridge.ToWindowsPath("/mnt/c/Users/Ann")));
    }
}

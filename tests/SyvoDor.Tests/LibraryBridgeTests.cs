/*
 * Runs the app's library connection end to end against the back end found under the repository,
 * with its data and a small picture folder kept in a temporary directory per test. The constructor
 * sets process environment variables the connection reads, then writes two real PNG files, one in
 * a subfolder. Each test starts its own LibraryBridge, sends JSON requests with CallAsync or
 * command lines with RunCliAsync, and disposes it. The folder import, the face scan and the
 * overview calls share one data folder, so what one call adds the next one sees.
 */
using System.IO.Compression;
using System.Text.Json;
using SyvoDor.Models;
using SyvoDor.Services;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>
/// The app's library connection (LibraryBridge, ScreenshotLibraryImport, linked in)
/// against the library stand-in in stubs/library, pointed at a folder of images written here.
/// </summary>
public sealed class LibraryBridgeTests : IDisposable
{
    /// <summary>
    /// One instance per test gives each test its own root, library data and pictures.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-library-").FullName;
    /// <summary>
    /// Filled by the constructor; the import adds it and the overview reports it back as the source
    /// path.
    /// </summary>
    private readonly string _pictures;
    // Bounds every back-end process a test starts.
    private readonly CancellationToken _cancellation = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;

    public LibraryBridgeTests()
    {
        // Tests of one class run one after another, so the process-wide settings are this test's.
        Environment.SetEnvironmentVariable("SYVODOR_LIBRARY_ROOT", Path.Combine(RepositoryRoot(), "stubs", "library"));
        // Library data lives under the temporary root, so each test starts with an empty library.
        Environment.SetEnvironmentVariable("SYVODOR_LIBRARY_DATA", Path.Combine(_root, "data"));
        // Keeps Python from writing bytecode caches beside the back end's sources in the
        // repository.
        Environment.SetEnvironmentVariable("PYTHONDONTWRITEBYTECODE", "1");
        _pictures = Directory.CreateDirectory(Path.Combine(_root, "Pictures")).FullName;
        // A 3 by 2 image at the top and a 2 by 5 one in Trip give the import two photos over two
        // folder levels.
        File.WriteAllBytes(Path.Combine(_pictures, "wide.png"), Png(3, 2));
        Directory.CreateDirectory(Path.Combine(_pictures, "Trip"));
        File.WriteAllBytes(Path.Combine(_pictures, "Trip", "tall.png"), Png(2, 5));
    }

    /// <summary>
    /// Removes the pictures and the library data together, as both live under the root.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task AddsAFolderThroughTheScreenshotImportAndListsItsImages()
    {
        using var bridge = new LibraryBridge(true);
        var libraryId = (await bridge.CallAsync<JsonElement>(new("identity"), _cancellation)).GetProperty("libraryId").GetString()!;
        Assert.Matches("^[0-9a-f]{64}$", libraryId);

        // No bridge is passed, yet the overview below sees what it adds, as both use the data
        // folder set in the constructor.
        await ScreenshotLibraryImport.AddLocalFolderAsync(_pictures, _cancellation);

        var overview = await bridge.CallAsync<LibraryOverview>(new("overview"), _cancellation);
        Assert.Equal(libraryId, overview.LibraryId);
        // Two photos, no videos and nothing pending: the image in the subfolder counts with the
        // top-level one.
        Assert.Equal((2, 2, 0, 0), (overview.Total, overview.Photos, overview.Videos, overview.Pending));
        var source = Assert.Single(overview.Sources);
        Assert.Equal((_pictures, "Pictures"), (source.Path, source.Name));
        Assert.True(Guid.TryParse(source.Id, out _));
        var page = await bridge.CallAsync<JsonElement>(new("items"), _cancellation);
        // Web defaults bind the back end's camelCase names to MediaItem's properties.
        var items = page.GetProperty("items").Deserialize<MediaItem[]>(new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        var tall = Assert.Single(items, item => item.Name == "tall.png");
        // Height 5 matches the 2 by 5 PNG written in Trip.
        Assert.Equal(5, tall.Metadata.GetProperty("heightPixels").GetInt32());
        // The item points to its source id, is a Photo dated from the file's modification time,
        // and carries a 64-character hash.
        Assert.Equal((source.Id, "Photo", "FileMtime", 64), (tall.Source, tall.MediaType, tall.DateSource, tall.Hash.Length));

        // Adding the same folder again keeps its source, and the identity outlives the bridge.
        var lines = new List<string>();
        // A second bridge runs the import's command lines while the first stays open, and lines
        // collects what they print.
        using var runner = new LibraryBridge(true);
        // Hands the known id back as the library's identity, so the import's library check passes.
        Task<string> Identity() => Task.FromResult(libraryId);
        await ScreenshotLibraryImport.AddAsync(_pictures, libraryId, Identity, arguments => runner.RunCliAsync(arguments, lines.Add, _cancellation));
        // The output names the existing source id, and the overview still lists a single source.
        Assert.Contains(lines, line => line.Contains(source.Id));
        Assert.Single((await bridge.CallAsync<LibraryOverview>(new("overview"), _cancellation)).Sources);
    }

    [Fact]
    public async Task AnotherLibraryStopsTheImportBeforeItAddsAnything()
    {
        using var bridge = new LibraryBridge(true);
        var calls = new List<string[]>();
        // The expected id of 64 zeros differs from the library's own, so AddAsync throws before
        // running any command and calls stays empty.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ScreenshotLibraryImport.AddAsync(_pictures, new string('0', 64),
            async () => (await bridge.CallAsync<JsonElement>(new("identity"), _cancellation)).GetProperty("libraryId").GetString()!,
            arguments => { calls.Add(arguments); return bridge.RunCliAsync(arguments, _ => { }, _cancellation); }));
        Assert.Empty(calls);
    }

    [Fact]
    public async Task ReportsWhatTheBackEndRefuses()
    {
        using var bridge = new LibraryBridge(true);
        // Syncing an unknown source id makes the command fail, and RunCliAsync raises its message
        // as an InvalidOperationException.
        var failure = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            bridge.RunCliAsync(["sync", Guid.NewGuid().ToString(), "--no-input"], _ => { }, _cancellation));
        Assert.Contains("No library source has the id", failure.Message);
        // A refused request comes back as an error property in the JSON answer, not as an
        // exception.
        var refused = await bridge.CallAsync<JsonElement>(new { command = "people", action = "rename", personId = "nobody", name = "Ann" }, _cancellation);
        Assert.Contains("no longer in the library", refused.GetProperty("error").GetString());
        // The serving process survives a refused request.
        Assert.True((await bridge.CallAsync<JsonElement>(new("identity"), _cancellation)).TryGetProperty("libraryId", out _));

        // A program that doesn't exist makes starting the back end fail; finally clears the
        // variable so later tests start normally.
        Environment.SetEnvironmentVariable("SYVODOR_PYTHON", "no-such-python");
        try
        {
            using var missing = new LibraryBridge(true);
            // The constructor did not throw; the failure shows up on the first call.
            var start = await Assert.ThrowsAsync<InvalidOperationException>(() => missing.CallAsync<JsonElement>(new("identity"), _cancellation));
            Assert.Contains("could not be started", start.Message);
        }
        finally { Environment.SetEnvironmentVariable("SYVODOR_PYTHON", null); }
    }

    [Fact]
    public async Task ScansForFacesToTheEndAndRefusesAnotherLibrary()
    {
        using var bridge = new LibraryBridge(true);
        var libraryId = (await bridge.CallAsync<JsonElement>(new("identity"), _cancellation)).GetProperty("libraryId").GetString()!;
        await ScreenshotLibraryImport.AddLocalFolderAsync(_pictures, _cancellation);

        var reports = new Reports();
        // Limit 10 is above the two photos, so the last report shows the scan done with both
        // selected and completed.
        await PeopleScanner.RunAsync(bridge, libraryId, new PeopleScanOptions { Limit = 10 }, reports, _cancellation);
        Assert.Equal((true, 2, 2), (reports.Items[^1].Done, reports.Items[^1].Selected, reports.Items[^1].Completed));

        var mismatch = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            PeopleScanner.RunAsync(bridge, new string('0', 64), new PeopleScanOptions(), null, _cancellation));
        Assert.Contains("library changed", mismatch.Message);
    }

    /// <summary>
    /// Drive letters go under /mnt in lower case, both WSL share prefixes drop the host and
    /// distribution name, and a drive-relative path comes back unchanged.
    /// </summary>
    [Theory]
    [InlineData(@"C:\Users\Ann\Pictures", "/mnt/c/Users/Ann/Pictures")]
    [InlineData(@"\\wsl$\Ubuntu\home\ann\library", "/home/ann/library")]
    [InlineData(@"\\wsl.localhost\Ubuntu", "/")]
    [InlineData("C:relative", "C:relative")]
    public void TurnsWindowsPathsIntoWslPaths(string path, string expected) => Assert.Equal(expected, LibraryBridge.ToWslPath(path));

    /// <summary>
    /// Keeps every progress report; the lock guards the list in case reports arrive on other
    /// threads.
    /// </summary>
    private sealed class Reports : IProgress<PeopleScanProgress>
    {
        public List<PeopleScanProgress> Items { get; } = [];
        public void Report(PeopleScanProgress value) { lock (Items) Items.Add(value); }
    }

    /// <summary>The folder that holds SyvoDor.sln, found upwards from the test assembly.</summary>
    private static string RepositoryRoot()
    {
        // Walks up from the test binaries' folder through each parent until one holds the solution
        // file.
        for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder is not null; folder = folder.Parent)
            if (File.Exists(Path.Combine(folder.FullName, "SyvoDor.sln"))) return folder.FullName;
        throw new DirectoryNotFoundException("SyvoDor.sln was not found above the test assembly.");
    }

    /// <summary>A real PNG of the given size, one grey RGB pixel after another.</summary>
    private static byte[] Png(int width, int height)
    {
        // One PNG chunk: a big-endian length, the four-letter type, the data, then a CRC-32 over
        // type and data.
        static byte[] Chunk(string type, byte[] data)
        {
            var bytes = new byte[data.Length + 12];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(bytes, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(bytes, 4);
            data.CopyTo(bytes, 8);
            var crc = 0xFFFFFFFFu;
            foreach (var value in bytes.AsSpan(4, data.Length + 4))
            {
                crc ^= value;
                // Bitwise CRC-32 with the reflected polynomial: the mask is all ones only when the
                // low bit is set, so the polynomial is XORed in only then.
                for (var bit = 0; bit < 8; bit++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            // The final CRC is inverted, as PNG's CRC-32 requires.
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(data.Length + 8), ~crc);
            return bytes;
        }
        // The header's last three bytes (compression, filter, interlace) stay zero.
        var header = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8; // bit depth; colour type 2 (RGB) follows
        header[9] = 2;
        var pixels = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the zlib stream is disposed, and that
        // disposal flushes the compressed data before ToArray reads it.
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
            for (var row = 0; row < height; row++)
                zlib.Write([0, .. Enumerable.Repeat((byte)0x80, width * 3)]); // filter byte, then the row
        // The eight-byte PNG signature, then the header, the compressed pixels and an empty end
        // chunk.
        return [0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A,
            .. Chunk("IHDR", header), .. Chunk("IDAT", pixels.ToArray()), .. Chunk("IEND", [])];
    }
}

/*
 * Turns command-line arguments into a request to open one photo file, or an error message for the
 * user. LocalPhotoSet starts from that one file. It can later load every photo in the same folder
 * on a background thread and hand out items by index.
 */
namespace SyvoDor.Models;

public sealed record PhotoOpenRequest(
    string? Path,
    string? Error)
{
    public static readonly string[] Extensions =
    {
    ".avif", ".bmp", ".gif", ".heic", ".heif",
    ".jpeg", ".jpg", ".png", ".tif", ".tiff", ".webp"
};

    public bool CaptureCrop { get; init; }

    /// <summary>
    /// The extension includes its dot and is compared ignoring case; a file with no extension never
    /// matches.
    /// </summary>
    public static bool IsPhoto(string path)
        => Extensions.Contains(System.IO.Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);

    public static PhotoOpenRequest? Parse(IReadOnlyList<string> arguments)
    {
        // No arguments gives no request at all, unlike bad arguments, which give an error.
        if (arguments.Count == 0)
            return null;
        // Only two forms are accepted: exactly "--open" plus a path, or one argument that does not
        // start with a dash.
        string? path = arguments.Count == 2 && arguments[0] == "--open"
            ? arguments[1]
            : arguments.Count == 1 && !arguments[0].StartsWith('-')
                ? arguments[0]
                : null;
        if (string.IsNullOrWhiteSpace(path))
            return new(null, "Open one photo with SyvoDor, or use --open followed by its file path.");
        try
        {
            // URLs, device-namespace prefixes and control characters are refused before the path
            // is resolved.
            if (path.Contains("://", StringComparison.Ordinal)
                || path.StartsWith(@"\\.\", StringComparison.Ordinal)
                || path.StartsWith(@"\\?\", StringComparison.Ordinal)
                || path.Any(char.IsControl))
                return new(null, "Choose a local or network photo file, not a URL or device path.");
            // A relative path resolves against the current directory.
            string full = System.IO.Path.GetFullPath(path);
            if (!IsPhoto(full))
                return new(null, "This file type is not supported for quick photo viewing. Camera RAW and videos are not included.");
            return new(full, null);
        }
        catch (Exception error) when (error is ArgumentException
            or NotSupportedException or IOException)
        {
            return new(null, "The photo path is invalid. Choose a photo file using Open with.");
        }
    }
}

public sealed class LocalPhotoSet
{
    private Task? _loading;

    public LocalPhotoSet(string selectedPath)
    {
        SelectedPath = selectedPath;
        Paths = [selectedPath];
    }

    public string SelectedPath { get; }
    public IReadOnlyList<string> Paths { get; private set; }
    public bool FolderLoaded { get; private set; }

    /// <summary>
    /// The first call starts the load and caches its task, so later calls share it along with the
    /// first call's token.
    /// </summary>
    public Task LoadFolderAsync(CancellationToken token)
        => _loading ??= LoadAsync(token);

    private async Task LoadAsync(CancellationToken token)
    {
        var paths = await Task.Run(() =>
        {
            // The case-insensitive set starts with the selected file, so the list always contains
            // it even if the folder scan skips or fails it.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { SelectedPath };
            string? folder = Path.GetDirectoryName(SelectedPath);
            if (folder != null)
                try
                {
                    foreach (string file in Directory.EnumerateFiles(
                        folder,
                        "*",
                        new EnumerationOptions
                        {
                            RecurseSubdirectories = false,
                            IgnoreInaccessible = true,
                            AttributesToSkip = FileAttributes.Hidden
                                | FileAttributes.System
                                | FileAttributes.ReparsePoint
                        }))
                    {
                        token.ThrowIfCancellationRequested();
                        if (PhotoOpenRequest.IsPhoto(file))
                            set.Add(file);
                    }
                }
                catch (Exception error) when (error is IOException or UnauthorizedAccessException)
                {
                }
            return set
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .ThenBy(path => path, StringComparer.Ordinal)
                .ToArray();
        }, token);
        // A cancelled load leaves Paths and FolderLoaded untouched.
        token.ThrowIfCancellationRequested();
        Paths = paths;
        FolderLoaded = true;
    }

    public int IndexOf(string path)
    {
        for (int i = 0; i < Paths.Count; i++)
            if (string.Equals(Paths[i], path, StringComparison.OrdinalIgnoreCase))
                return i;
        // An unknown path falls back to index 0.
        return 0;
    }

    /// <summary>
    /// An index outside the list returns null.
    /// </summary>
    public MediaItem? ItemAt(int index)
        => index < 0 || index >= Paths.Count
            ? null
            : new()
            {
                Key = "external:" + Paths[index],
                Name = Path.GetFileName(Paths[index]),
                Path = Paths[index],
                Paths = [Paths[index]],
                MediaType = "Photo",
                Source = "File Explorer"
            };
}

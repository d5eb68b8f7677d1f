/*
 * Keeps one small JSON recipe file for each pair of full source path and preset. The file name is
 * a SHA-256 hash of the normalized path and preset, and the recipe is tied to one version of the
 * source through its size and modified ticks. Saving validates the recipe, writes it to a unique
 * temporary file and moves that file over the target. Loading returns null whenever the file is
 * missing, too large, unreadable or does not match the request. A single static gate serializes
 * every save and load in the process.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SyvoDor.Models;

namespace SyvoDor.Services;

/// <summary>Presentation-only settings for one local regular photograph and one platform preset.</summary>
public sealed record PlatformLayoutRecipe(int SchemaVersion, string PresetId, ulong SourceSize,
    long SourceModifiedUtcTicks, PlatformComposition Composition, LayoutGuide? CustomGuide);

/// <summary>Loads and saves recipes through unique, atomically replaced per-source files.</summary>
public sealed partial class PlatformLayoutRecipes
{
    public const int CurrentSchemaVersion = 1;
    /// <summary>
    /// 65,536 bytes, checked against the serialized bytes on save and against the file length on
    /// load.
    /// </summary>
    public const int MaxRecipeBytes = 64 * 1024;
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        IgnoreReadOnlyProperties = true, MaxDepth = 12
    };
    /// <summary>
    /// Static, so it is shared by every instance, even instances that use different directories.
    /// </summary>
    private static readonly SemaphoreSlim Access = new(1, 1);
    private readonly string _directory;

    public PlatformLayoutRecipes(string? rootDirectory = null) =>
        _directory = Path.GetFullPath(rootDirectory ?? Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData), "SyvoDor", "platform-layouts"));

    public async Task SaveAsync(
        string sourcePath, string presetId, ulong sourceSize, long sourceModifiedUtcTicks,
        PlatformComposition composition, LayoutGuide? customGuide = null, CancellationToken cancellationToken = default)
    {
        // Path and preset are checked before anything is written, so bad arguments throw
        // ArgumentException to the caller.
        var destination = FileFor(sourcePath, presetId);
        ValidateStamp(sourceSize, sourceModifiedUtcTicks);
        ArgumentNullException.ThrowIfNull(composition);
        composition.Validate();
        customGuide?.Validate();
        var recipe = new PlatformLayoutRecipe(CurrentSchemaVersion, presetId, sourceSize,
            sourceModifiedUtcTicks, composition, customGuide);
        var bytes = JsonSerializer.SerializeToUtf8Bytes(recipe, JsonOptions);
        // The size check runs before the gate is taken, so an oversized recipe never touches the
        // disk.
        if (bytes.Length > MaxRecipeBytes) { throw new InvalidOperationException("The layout recipe exceeds the size limit."); }
        // A GUID makes the temporary name unique beside the destination, and CreateNew refuses to
        // reuse an existing file.
        var temporary = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await Access.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            Directory.CreateDirectory(_directory);
            await using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write,
                FileShare.None, 4096, FileOptions.Asynchronous | FileOptions.WriteThrough))
            {
                await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            // Checked again before the move, so a cancelled save leaves the previous recipe in
            // place.
            cancellationToken.ThrowIfCancellationRequested();
            File.Move(temporary, destination, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary file no longer exists, so this only removes a
            // partial file left by a failure. Cleanup errors are ignored, and the gate is always
            // released.
            try { File.Delete(temporary); }
            catch (Exception cleanupException) when (cleanupException is IOException or UnauthorizedAccessException) { }
            finally { Access.Release(); }
        }
    }

    /// <summary>
    /// The recipe saved for this source and preset, or null when there is none, it belongs to
    /// another version of the file (size or modified time differ), or it is unreadable or invalid;
    /// a stored recipe is only ever a suggestion, so any doubt means none.
    /// </summary>
    public async Task<PlatformLayoutRecipe?> LoadAsync(
        string sourcePath, string presetId, ulong sourceSize, long sourceModifiedUtcTicks,
        CancellationToken cancellationToken = default)
    {
        // FileFor and ValidateStamp run outside the try, so bad arguments throw instead of
        // yielding null.
        var file = FileFor(sourcePath, presetId);
        ValidateStamp(sourceSize, sourceModifiedUtcTicks);
        // The same gate as SaveAsync, so a read never holds the file open while a save moves the
        // new one over it.
        await Access.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var info = new FileInfo(file);
            // An empty or oversized file is treated as no recipe without being read.
            if (!info.Exists || info.Length == 0 || info.Length > MaxRecipeBytes) return null;
            await using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 4096,
                FileOptions.Asynchronous);
            var recipe = await JsonSerializer.DeserializeAsync<PlatformLayoutRecipe>(stream, JsonOptions, cancellationToken)
                .ConfigureAwait(false);
            // A JSON literal null gives a null recipe or composition. A different schema, preset
            // or source stamp means the recipe belongs to something else.
            if (recipe?.Composition is null || recipe.SchemaVersion != CurrentSchemaVersion || recipe.PresetId != presetId
                || recipe.SourceSize != sourceSize || recipe.SourceModifiedUtcTicks != sourceModifiedUtcTicks) return null;
            recipe.Composition.Validate();
            recipe.CustomGuide?.Validate();
            return recipe;
        }
        catch (Exception exception) when (exception is JsonException or ArgumentException or IOException
            or UnauthorizedAccessException)
        {
            // Only these exception types become null. Cancellation and any other exception reach
            // the caller.
            return null;
        }
        finally
        {
            Access.Release();
        }
    }

    /// <summary>
    /// Also requires the stored composition's source width and height to equal the given ones,
    /// otherwise null.
    /// </summary>
    public async Task<PlatformLayoutRecipe?> LoadAsync(
        string sourcePath, string presetId, ulong sourceSize, long sourceModifiedUtcTicks,
        int sourceWidth, int sourceHeight, CancellationToken cancellationToken = default)
    {
        var recipe = await LoadAsync(sourcePath, presetId, sourceSize, sourceModifiedUtcTicks, cancellationToken).ConfigureAwait(false);
        return recipe?.Composition.SourceWidth == sourceWidth && recipe.Composition.SourceHeight == sourceHeight ? recipe : null;
    }

    private string FileFor(string sourcePath, string presetId)
    {
        if (string.IsNullOrWhiteSpace(sourcePath) || !Path.IsPathFullyQualified(sourcePath))
        {
            throw new ArgumentException("A layout recipe requires the full source path.", nameof(sourcePath));
        }
        if (string.IsNullOrWhiteSpace(presetId) || presetId.Length > 256)
        {
            throw new ArgumentException("A layout recipe requires a bounded preset identifier.", nameof(presetId));
        }
        // On Windows, "c:/photos/a.jpg" and "C:\Photos\a.jpg" normalize to the same text, so they
        // share one recipe file.
        var normalizedPath = Path.GetFullPath(sourcePath).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        if (OperatingSystem.IsWindows()) { normalizedPath = normalizedPath.ToUpperInvariant(); }
        // The "|" joins path and preset before hashing. The hex digest gives a 64-character file
        // name whatever the path contains.
        var identity = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(normalizedPath + "|" + presetId)));
        return Path.Combine(_directory, identity + ".json");
    }

    private static void ValidateStamp(ulong size, long modifiedUtcTicks)
    {
        // A zero size is rejected, and ticks must lie between 0 and DateTime.MaxValue.Ticks.
        if (size is 0) { throw new ArgumentOutOfRangeException(nameof(size)); }
        if (modifiedUtcTicks < 0 || modifiedUtcTicks > DateTime.MaxValue.Ticks)
        {
            throw new ArgumentOutOfRangeException(nameof(modifiedUtcTicks));
        }
    }
}

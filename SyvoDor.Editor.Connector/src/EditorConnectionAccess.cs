/*
 * Issues, checks and revokes per-project access tokens, keeping a small JSON grant file in the
 * project directory. Enable confirms the project's stored id, creates a random token, and saves
 * only its SHA-256 hash with the permissions and an expiry; the raw token is returned once to the
 * caller. Authenticate reads the grant back and refuses a malformed token, a mismatched, expired
 * or unreadable grant, or missing permissions. Revoke replaces the grant with one that can never
 * match, and both writes go through a temporary file that is then moved over the grant.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SyvoDor.Editor.Core;

namespace SyvoDor.Editor.Connector;

public static class EditorConnectionAccess
{
    public static string DefaultProjectDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyvoDor", "Editor", "projects");

    public static string ProjectPath(string directory, Guid projectId) =>
        Path.Combine(Path.GetFullPath(directory), $"{projectId:D}.nmproject");
    private static string GrantPath(string directory, Guid projectId) => Path.Combine(Path.GetFullPath(directory), $"{projectId:D}.access.json");

    public static string Enable(string directory, Guid projectId, EditorPermissions permissions, TimeSpan? lifetime = null)
    {
        // Only the low eight permission bits are accepted, so any higher bit throws before the
        // project is touched.
        if (((int)permissions & ~0xFF) != 0) throw new ArgumentOutOfRangeException(nameof(permissions));
        if ((permissions & EditorPermissions.DeliverMedia) != 0 && (permissions & EditorPermissions.InspectMedia) == 0)
            throw new EditorException("INSPECTION_GRANT_REQUIRED", "Media delivery also requires explicit local extraction permission.");
        // The discarded conditional exists only to throw when the project read from disk carries a
        // different id than the one requested.
        _ = new EditorEngine(new EditorProjectStore(ProjectPath(directory, projectId))).Read().Id == projectId
            ? TimeSpan.Zero : throw new EditorException("PROJECT_ID_MISMATCH", "The project identity does not match this connection.");
        var duration = lifetime ?? TimeSpan.FromHours(24);
        // The default is 24 hours, and the accepted range is above zero up to seven days
        // inclusive.
        if (duration <= TimeSpan.Zero || duration > TimeSpan.FromDays(7)) throw new ArgumentOutOfRangeException(nameof(lifetime));
        // 32 random bytes become 64 uppercase hex characters, the exact length Authenticate
        // requires.
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        // Read is always added to whatever permissions were asked for.
        Write(directory, projectId, new EditorConnectionGrant(projectId, Hash(token), permissions | EditorPermissions.Read, DateTimeOffset.UtcNow + duration));
        return token;
    }

    /// <summary>
    /// An empty hash fails the 64-character check in Authenticate and the expiry is already
    /// reached, so every token is refused.
    /// </summary>
    public static void Revoke(string directory, Guid projectId) => Write(directory, projectId, new EditorConnectionGrant(projectId, "", default, DateTimeOffset.UtcNow));

    public static EditorConnectionGrant Authenticate(string directory, Guid projectId, string token, EditorPermissions required)
    {
        // Shape checks run before any file access, and a zero requirement is refused so the
        // permission test below cannot pass trivially.
        if (token is null || token.Length != 64 || !token.All(Uri.IsHexDigit) || projectId == Guid.Empty || required == 0)
            throw Denied();
        EditorConnectionGrant? grant;
        try
        {
            var path = GrantPath(directory, projectId);
            // Oversized grant files are refused unread, and a missing file raises an IOException
            // that also becomes a denial.
            if (new FileInfo(path).Length > 2048) throw Denied();
            grant = JsonSerializer.Deserialize<EditorConnectionGrant>(File.ReadAllText(path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { throw Denied(); }
        // FixedTimeEquals compares the stored and recomputed hashes without stopping at the first
        // differing byte, and every failure gives the same denial.
        if (grant is null || grant.ProjectId != projectId || grant.ExpiresUtc <= DateTimeOffset.UtcNow ||
            (grant.Permissions & required) != required || grant.TokenHash is not { Length: 64 } saved ||
            !saved.All(Uri.IsHexDigit) ||
            !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(saved), Encoding.ASCII.GetBytes(Hash(token))))
            throw Denied();
        return grant;
    }

    private static EditorException Denied() => new("ACCESS_DENIED", "This editor connection is disabled, expired, or does not have permission for that action.");
    private static string Hash(string token) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)));

    private static void Write(string directory, Guid projectId, EditorConnectionGrant grant)
    {
        Directory.CreateDirectory(directory);
        var path = GrantPath(directory, projectId);
        // A random suffix keeps concurrent writers apart, and CreateNew fails rather than reuse an
        // existing file.
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
            {
                JsonSerializer.Serialize(output, grant);
                output.Flush(true);
            }
            // Outside Windows the file is restricted to its owner before it takes the grant's
            // name.
            if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(temp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.Move(temp, path, overwrite: true);
        }
        finally
        {
            // After a successful move the temp file is gone, so this only removes leftovers from a
            // failed write.
            if (File.Exists(temp)) File.Delete(temp);
        }
    }
}

public sealed record EditorExportStatus(
    string JobId,
    Guid ProjectId,
    long Revision,
    string Status,
    string Preset,
    double Fraction,
    string Stage,
    string? Artifact = null,
    string? OutputSha256 = null,
    string? GraphHash = null,
    long? FrameCount = null,
    int? Width = null,
    int? Height = null,
    string? FailureCode = null);

/// <summary>
/// The stored grant, `&lt;id&gt;.access.json` beside the project: only the token's hash is kept.
/// </summary>
public sealed record EditorConnectionGrant(Guid ProjectId, string TokenHash, EditorPermissions Permissions, DateTimeOffset ExpiresUtc);

/*
 * Keeps extracted inspection media for one project on disk and returns it as base64 only after
 * checking it again. PublishAsync checks the project, the source hash, the cache quota, the size
 * and the output hash. It then writes a random-id blob and a JSON metadata file into the project's
 * folder, and deletes both if any step fails. ReadAsync loads the metadata by id and checks it
 * against the current snapshot and its expiry. It hashes the original source file and the blob
 * again before returning the bytes. The two methods share only the root folder and the id.blob /
 * id.json naming.
 */
using System.Security.Cryptography;
using System.Text.Json;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Connector;

public sealed record EditorInspectionArtifact(
    string ArtifactId, Guid ProjectId, long Revision, Guid SourceId, string SourceSha256, InspectionKind Kind,
    long SourceInFrame, long SourceOutFrameExclusive, Rational FrameRate, string MimeType, long ByteLength,
    string OutputSha256, DateTimeOffset ExpiresUtc);

public sealed record EditorArtifactContent(
    EditorInspectionArtifact Artifact, string Encoding, string Data,
    string Notice = "The human explicitly allowed this connected agent to receive this bounded extracted media. The agent may run outside this computer; this does not authorize unrelated uploads, paid calls or further distribution.");

public sealed class EditorInspectionArtifacts
{
    /// <summary>
    /// 8 × 1024 × 1024 = 8,388,608 bytes, enforced both when publishing and when reading back.
    /// </summary>
    public const long MaximumArtifactBytes = 8L * 1024 * 1024;
    private readonly string _root; private Guid _projectId;
    /// <summary>
    /// The root is directory/inspection/&lt;project id in D format&gt;, so each project's artifacts
    /// live in their own folder.
    /// </summary>
    public EditorInspectionArtifacts(string directory, Guid projectId)
    { _projectId = projectId; _root = Path.Combine(Path.GetFullPath(directory), "inspection", _projectId.ToString("D")); }
    public async Task<EditorInspectionArtifact> PublishAsync(ProjectSnapshot project, InspectedMedia media, CancellationToken cancellationToken)
    {
        // All(...) is true when no source matches both id and hash, including when the project has
        // no sources, so the media must belong to a current source.
        if (project.Id != _projectId || project.Sources.All(s => s.Id != media.SourceId || s.Sha256 != media.SourceSha256))
            throw Invalid();
        Directory.CreateDirectory(_root); var files = new DirectoryInfo(_root).EnumerateFiles().ToArray();
        // The quota counts every file, blobs and metadata alike, so at most 128 complete artifacts
        // fit, and all files together may not exceed 64 MiB.
        if (files.Length >= 256 || files.Sum(f => f.Length) > 64L * 1024 * 1024)
            throw new EditorException("INSPECTION_QUOTA", "This project's local inspection cache is full. Clear old inspection artifacts explicitly before extracting more.");
        // 32 random bytes become a 64-character uppercase hex id, the exact form ReadAsync
        // requires.
        var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)); var path = Path.Combine(_root, id + ".blob"); var metadata = Path.Combine(_root, id + ".json"); var complete = false;
        try
        {
            await using var input = new FileStream(media.Path, FileMode.Open, FileAccess.Read, FileShare.Read); var length = input.Length;
            if (length <= 0 || length > MaximumArtifactBytes) throw new EditorException("INSPECTION_TOO_LARGE", "This excerpt exceeds the 8 MiB retrieval bound. Request a shorter excerpt or smaller frame.");
            // Hashing reads the stream to its end, so the position is reset before copying; the
            // comparison is ordinal, so OutputSha256 must be uppercase hex.
            var hash = Convert.ToHexString(await SHA256.HashDataAsync(input, cancellationToken)); input.Position = 0;
            if (hash != media.OutputSha256) throw Invalid();
            // CreateNew fails rather than overwrite an existing file.
            await using (var output = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65536, FileOptions.WriteThrough)) { await input.CopyToAsync(output, cancellationToken); output.Flush(true); }
            var mime = media.Kind switch { InspectionKind.Frame => "image/png", InspectionKind.Video => "video/mp4", InspectionKind.Audio => "audio/wav", _ => throw Invalid() };
            var artifact = new EditorInspectionArtifact(id, _projectId, project.Revision, media.SourceId, media.SourceSha256, media.Kind, media.SourceInFrame, media.SourceOutFrameExclusive, media.FrameRate, mime, input.Length, hash, DateTimeOffset.UtcNow.AddHours(24));
            await using (var output = new FileStream(metadata, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough)) { await JsonSerializer.SerializeAsync(output, artifact, EditorAgentSession.Json, cancellationToken); output.Flush(true); }
            // complete is set only after both files are written, so any earlier exception,
            // cancellation included, makes the finally delete the partial files.
            complete = true; return artifact;
        }
        finally { if (!complete) { if (File.Exists(path)) File.Delete(path); if (File.Exists(metadata)) File.Delete(metadata); } }
    }
    public async Task<EditorArtifactContent> ReadAsync(ProjectSnapshot project, string artifactId, CancellationToken cancellationToken)
    {
        // Requiring exactly 64 hex digits keeps separators and dots out of the combined paths.
        if (artifactId.Length != 64 || !artifactId.All(Uri.IsHexDigit) || project.Id != _projectId) throw Invalid();
        var metadataPath = Path.Combine(_root, artifactId + ".json"); EditorInspectionArtifact artifact;
        // Metadata over 16384 bytes, a missing file or malformed JSON all end in the same
        // unavailable error.
        try { using var meta = new FileStream(metadataPath, FileMode.Open, FileAccess.Read, FileShare.Read); if (meta.Length > 16384) throw Invalid(); artifact = await JsonSerializer.DeserializeAsync<EditorInspectionArtifact>(meta, EditorAgentSession.Json, cancellationToken) ?? throw Invalid(); }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException) { throw Invalid(); }
        var source = project.Sources.SingleOrDefault(s => s.Id == artifact.SourceId);
        // The frame range must fit the current source: for a 48-frame source, in 0 and out 48
        // pass, but out 49 fails; title sources and mismatched MIME types are rejected.
        if (artifact.ArtifactId != artifactId || artifact.ProjectId != _projectId || artifact.ExpiresUtc <= DateTimeOffset.UtcNow || source is null || source.Kind == SourceKind.Title || source.Sha256 != artifact.SourceSha256 ||
            artifact.ByteLength <= 0 || artifact.ByteLength > MaximumArtifactBytes || artifact.SourceInFrame < 0 || artifact.SourceOutFrameExclusive <= artifact.SourceInFrame || artifact.SourceOutFrameExclusive > source.DurationFrames ||
            !Enum.IsDefined(artifact.Kind) || artifact.MimeType != artifact.Kind switch { InspectionKind.Frame => "image/png", InspectionKind.Video => "video/mp4", _ => "audio/wav" }) throw Invalid();
        await using var original = new FileStream(source.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        // The source hash is compared ignoring case, unlike the ordinal output hash check.
        if (!string.Equals(Convert.ToHexString(await SHA256.HashDataAsync(original, cancellationToken)), artifact.SourceSha256, StringComparison.OrdinalIgnoreCase)) throw Invalid();
        await using var blob = new FileStream(Path.Combine(_root, artifactId + ".blob"), FileMode.Open, FileAccess.Read, FileShare.Read);
        // The length is checked against the metadata before the buffer is allocated.
        if (blob.Length != artifact.ByteLength) throw Invalid(); var bytes = new byte[checked((int)blob.Length)]; await blob.ReadExactlyAsync(bytes, cancellationToken);
        if (Convert.ToHexString(SHA256.HashData(bytes)) != artifact.OutputSha256) throw Invalid();
        return new EditorArtifactContent(artifact, "base64", Convert.ToBase64String(bytes));
    }
    /// <summary>
    /// Every failure shares one code and message, so callers cannot tell which check failed.
    /// </summary>
    private static EditorException Invalid() => new("INSPECTION_ARTIFACT_UNAVAILABLE", "This local inspection artifact is unavailable, changed, expired, or belongs to another project. Request a fresh authorized excerpt.");
}

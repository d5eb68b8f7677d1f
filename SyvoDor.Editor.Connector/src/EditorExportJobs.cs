/*
 * Keeps a per-project outbox of export jobs as JSON journals, keyed by a hash of the project and
 * the caller's request identity, so a resent request finds its earlier job instead of creating
 * another. ExportAsync takes an exclusive lock file for the job and then does one of three things.
 * It checks an existing journal against the request and reconciles it with the delivered files, or
 * it adopts a finished delivery left without a journal once its provenance manifest and media
 * probe agree, or it journals a fresh Queued job; it renders nothing itself. StatusAsync
 * reconciles only when it can take the same lock without waiting. ReconcileAsync turns a journal
 * into Completed or ReconcileRequired, and every journal change here goes through Save's
 * write-then-rename.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Connector;

public sealed partial class EditorExportJobs
{
    /// <summary>
    /// Both values fix where this instance reads and writes: every journal, lock and delivery path
    /// sits under &lt;root&gt;/outbox/&lt;projectId&gt;.
    /// </summary>
    public EditorExportJobs(string projectDirectory, Guid projectId)
    {
        _projectId = projectId;
        // Resolved to an absolute path once, so paths built from it compare directly with
        // Path.GetFullPath of the paths recorded in a delivery manifest.
        _root = Path.GetFullPath(projectDirectory);
    }

    private readonly Guid _projectId;
    private readonly string _root;

    /// <summary>
    /// Journal persisted as &lt;jobId&gt;.job.json; the nullable result fields are filled only when
    /// a delivery is verified.
    /// </summary>
    private sealed class ExportJournal
    {
        public required string JobId { get; set; }
        public required Guid ProjectId { get; set; }
        public required string RequestId { get; set; }
        /// <summary>
        /// SHA-256 of project id, expected revision and preset; a resent request must reproduce it
        /// exactly or it is an IDEMPOTENCY_CONFLICT.
        /// </summary>
        public required string PayloadHash { get; set; }
        public required ProjectSnapshot Snapshot { get; set; }
        /// <summary>
        /// Hash of the snapshot's JSON under the shared options, so it changes with any serialized
        /// field, not only the revision.
        /// </summary>
        public required string SnapshotHash { get; set; }
        public ExportPreset Preset { get; set; }
        public string Status { get; set; } = "Queued";
        public string Stage { get; set; } = "Queued";
        public double Fraction { get; set; }
        public string? OutputSha256 { get; set; }
        public string? GraphHash { get; set; }
        public long? FrameCount { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public string? FailureCode { get; set; }
    }

    /// <summary>
    /// Shared by journals, manifests and HashObject; enums are written by name, and changing these
    /// options changes every hash computed from then on.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        MaxDepth = 100,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Holds journals (.job.json), their .lock files, deliveries (.mp4) and .provenance.json
    /// manifests.
    /// </summary>
    private string Outbox => Path.Combine(_root, "outbox", _projectId.ToString("D"));
    internal Action<string>? DurableBoundary { get; set; }

    public async Task<EditorExportStatus> ExportAsync(
        ProjectSnapshot project,
        long expectedRevision,
        string requestId,
        string preset,
        CancellationToken cancellation = default)
    {
        // Created first because the lock file taken next lives in this directory.
        Directory.CreateDirectory(Outbox);
        // Example: "<guid>\n42\nreview" is hashed; a resend with the same requestId but revision
        // 43 gets the same jobId and a different payload, which fails the check below.
        var payload = HashText($"{_projectId:D}\n{expectedRevision}\n{preset}");
        // Revision and preset are left out, so one requestId always maps to one job; the 64
        // uppercase hex characters pass ValidateJobId.
        var jobId = HashText($"{_projectId:D}\n{requestId}");
        // Held until the method returns; a second caller for the same job polls in LeaseAsync
        // until then, so check, reconcile and save run one at a time per job.
        using var gate = await LeaseAsync(JournalPath(jobId) + ".lock", cancellation).ConfigureAwait(false);
        var path = JournalPath(jobId);
        ExportJournal? job;
        if (File.Exists(path))
        {
            // Load answers a journal it can't read as EXPORT_JOB_DAMAGED.
            job = Load(jobId);
            // The file name is only a hash of the request identity, so the stored RequestId is
            // compared too; a mismatch is reported and the file left untouched.
            if (job is null || !string.Equals(job.RequestId, requestId, StringComparison.Ordinal))
            {
                throw new IOException("Export job identity is damaged and was not modified.");
            }
            if (!string.Equals(job.PayloadHash, payload, StringComparison.Ordinal))
                throw Conflict();
            // When ReconcileAsync returns false, the journal (possibly saved as ReconcileRequired)
            // is returned below rather than re-queued; any other status is returned as stored.
            if (job.Status is "Queued" or "Rendering" or "Completed" or "ReconcileRequired" &&
                await ReconcileAsync(job, cancellation).ConfigureAwait(false))
                return Public(job);
        }
        else
        {
            // A previous process may have stopped immediately after rename(2), after
            // delivery, before its journal was written. Verify that private provenance
            // before treating the request identity as new.
            var output = OutputPath(jobId);
            var provenance = output + ".provenance.json";
            // Both files are required; with only one present, this branch is skipped and the
            // request is journalled as new.
            if (File.Exists(output) && File.Exists(provenance))
            {
                try
                {
                    await using var manifestStream = new FileStream(provenance, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // Length is checked before deserializing, so an oversized manifest is rejected
                    // without being parsed.
                    if (manifestStream.Length > 16_000_000)
                        throw new InvalidDataException();
                    var manifest = await JsonSerializer.DeserializeAsync<DeliveryManifest>(manifestStream, Json, cancellation).ConfigureAwait(false)
                        ?? throw new InvalidDataException();
                    var result = manifest.Result;
                    // With no journal yet, every field is compared with the incoming snapshot and
                    // preset string; the resolved Path and ProvenancePath must name exactly these
                    // outbox files.
                    if (manifest.Snapshot.Id != _projectId
                        || result.ProjectId != _projectId
                        || result.Revision != project.Revision
                        || PresetName(result.Preset) != preset
                        || result.FrameCount != project.DurationFrames
                        || result.FrameRate.Reduced() != project.Settings.FrameRate.Reduced()
                        || result.Width < 2
                        || result.Height < 2
                        || !string.Equals(Path.GetFullPath(result.Path), output, StringComparison.OrdinalIgnoreCase)
                        || !string.Equals(Path.GetFullPath(result.ProvenancePath), provenance, StringComparison.OrdinalIgnoreCase)
                        || HashObject(manifest.Snapshot) != HashObject(project)
                        || manifest.OutputSha256.Length != 64
                        || !manifest.OutputSha256.All(Uri.IsHexDigit))
                        throw new InvalidDataException();

                    // Hashes the delivered bytes; case is ignored because Convert.ToHexString
                    // emits uppercase while the manifest may not.
                    await using var outputStream = new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, FileOptions.Asynchronous);
                    var actualHash = Convert.ToHexString(await SHA256.HashDataAsync(outputStream, cancellation).ConfigureAwait(false));
                    if (!actualHash.Equals(manifest.OutputSha256, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException();
                    using var media = new FfmpegMediaEngine(MediaEngineConfiguration.ReadOptions(_root, Path.Combine(_root, "cache")));
                    var probe = await media.ProbeAsync(output, cancellation).ConfigureAwait(false);
                    // The probe must agree on video presence, dimensions, reduced frame rate,
                    // audio presence, frame count and its own hash of the file.
                    if (!probe.HasVideo
                        || probe.Width != result.Width
                        || probe.Height != result.Height
                        || probe.FrameRate?.Reduced() != result.FrameRate.Reduced()
                        || probe.HasAudio != result.HasAudio
                        || probe.FrameCount != result.FrameCount
                        || !probe.Sha256.Equals(actualHash, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException();

                    // Built as already Completed, with this request's payload hash, so a later
                    // identical resend matches the journal.
                    job = new ExportJournal
                    {
                        JobId = jobId,
                        ProjectId = _projectId,
                        RequestId = requestId,
                        PayloadHash = payload,
                        Snapshot = project,
                        SnapshotHash = HashObject(project),
                        Preset = preset == "review" ? ExportPreset.Review : ExportPreset.HighQuality,
                        Status = "Completed",
                        Stage = "Export complete and verified",
                        Fraction = 1,
                        OutputSha256 = actualHash,
                        GraphHash = result.GraphHash,
                        FrameCount = result.FrameCount,
                        Width = result.Width,
                        Height = result.Height
                    };
                    Save(job);
                    return Public(job);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException
                                                or InvalidDataException or ArgumentException or NullReferenceException
                                                or EditorException or MediaEngineException)
                {
                    // Any failure leaves both files in place and writes no journal; the cause is
                    // kept as the inner exception.
                    throw new IOException("The existing export and its provenance could not be verified; they were not overwritten.", ex);
                }
            }

            // This is a new request. It is journalled as queued, and nothing is rendered in this
            // method. The job journals the snapshot it renders, so that snapshot must be the
            // revision the request named; a resent request found above answers from its job even
            // after the project has moved on.
            if (project.Revision != expectedRevision)
                throw new EditorException("REVISION_CONFLICT", $"The export names revision {expectedRevision}; the project is now {project.Revision}.");
            // Any preset string other than "review" maps to HighQuality, while the payload hash
            // keeps the raw string.
            job = new ExportJournal
            {
                JobId = jobId,
                ProjectId = _projectId,
                RequestId = requestId,
                PayloadHash = payload,
                Snapshot = project,
                SnapshotHash = HashObject(project),
                Preset = preset == "review" ? ExportPreset.Review : ExportPreset.HighQuality
            };
            // Saved while still holding the lease, so a concurrent identical request finds this
            // journal instead of creating its own.
            Save(job);
        }
        return Public(job);
    }

    public async Task<EditorExportStatus> StatusAsync(string jobId, CancellationToken cancellation = default)
    {
        var job = Load(jobId);
        // Non-blocking: if another call holds the lock, null comes back and the stored journal is
        // reported without reconciling.
        using var active = TryLease(JournalPath(jobId) + ".lock");
        // When reconciliation fails and the job is still Queued or Rendering, only the returned
        // Stage changes; it is not saved.
        if (active is not null && job.Status is "Queued" or "Rendering" or "Completed" or "ReconcileRequired" &&
            !await ReconcileAsync(job, cancellation).ConfigureAwait(false) &&
            job.Status is "Queued" or "Rendering")
        {
            // No in-process renderer can still own this identity.
            job.Stage = "No active renderer; resend the identical export request to resume safely";
        }
        return Public(job);
    }

    /// <summary>
    /// Returns true after saving a Completed job with verified metadata, and false otherwise. On a
    /// failed check it saves ReconcileRequired; with no delivery it saves that only for a job that
    /// was Completed.
    /// </summary>
    private async Task<bool> ReconcileAsync(ExportJournal job, CancellationToken cancellation)
    {
        var output = OutputPath(job.JobId);
        var provenance = output + ".provenance.json";
        // Only when both files are absent; with just one present, opening the other below throws
        // FileNotFoundException and the job becomes ReconcileRequired.
        if (!File.Exists(output) && !File.Exists(provenance))
        {
            // Queued or ReconcileRequired jobs with nothing delivered are left unchanged; a
            // Completed one is downgraded and nothing is recreated.
            if (job.Status == "Completed")
            {
                job.Status = "ReconcileRequired";
                job.Stage = "The delivery is missing; it has not been recreated";
                Save(job);
            }
            return false;
        }
        try
        {
            await using var manifestStream = new FileStream(provenance, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (manifestStream.Length > 16 * 1024 * 1024)
                throw new InvalidDataException();
            var manifest = await JsonSerializer.DeserializeAsync<DeliveryManifest>(manifestStream, Json, cancellation).ConfigureAwait(false)
                ?? throw new InvalidDataException();
            var rendered = manifest.Result;
            // Unlike the adoption path, these checks use the journalled snapshot and preset, so
            // the delivery must match what the job recorded rather than the caller's current
            // project.
            if (manifest.Snapshot.Id != _projectId
                || rendered.ProjectId != _projectId
                || rendered.Revision != job.Snapshot.Revision
                || rendered.Preset != job.Preset
                || rendered.FrameCount != job.Snapshot.DurationFrames
                || rendered.FrameRate.Reduced() != job.Snapshot.Settings.FrameRate.Reduced()
                || rendered.Width < 2
                || rendered.Height < 2
                || !string.Equals(Path.GetFullPath(rendered.Path), output, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(Path.GetFullPath(rendered.ProvenancePath), provenance, StringComparison.OrdinalIgnoreCase)
                || HashObject(manifest.Snapshot) != HashObject(job.Snapshot)
                || manifest.OutputSha256.Length != 64
                || !manifest.OutputSha256.All(Uri.IsHexDigit))
                throw new InvalidDataException();

            await using var file = new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, FileOptions.Asynchronous);
            var actualHash = Convert.ToHexString(await SHA256.HashDataAsync(file, cancellation).ConfigureAwait(false));
            if (!actualHash.Equals(manifest.OutputSha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException();
            using var media = new FfmpegMediaEngine(MediaEngineConfiguration.ReadOptions(_root, Path.Combine(_root, "cache")));
            var probe = await media.ProbeAsync(output, cancellation).ConfigureAwait(false);
            if (!probe.HasVideo
                || probe.Width != rendered.Width
                || probe.Height != rendered.Height
                || probe.FrameRate?.Reduced() != rendered.FrameRate.Reduced()
                || probe.HasAudio != rendered.HasAudio
                || probe.FrameCount != rendered.FrameCount
                || !probe.Sha256.Equals(actualHash, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException();

            // FailureCode is cleared, so a job recovered from ReconcileRequired no longer reports
            // one.
            job.Status = "Completed";
            job.Stage = "Export complete and verified";
            job.Fraction = 1;
            job.FailureCode = null;
            job.OutputSha256 = actualHash;
            job.GraphHash = rendered.GraphHash;
            job.FrameCount = rendered.FrameCount;
            job.Width = rendered.Width;
            job.Height = rendered.Height;
            Save(job);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException
                                            or InvalidDataException or ArgumentException or NullReferenceException
                                            or EditorException or MediaEngineException)
        {
            // The delivery files stay as they are; only the journal records the failure.
            job.Status = "ReconcileRequired";
            job.Stage = "Existing delivery or provenance could not be verified; neither will be overwritten";
            job.FailureCode = "EXPORT_RECONCILIATION_REQUIRED";
            Save(job);
            return false;
        }
    }

    /// <summary>
    /// Writes a uniquely named temporary file, forces it to disk, then renames it over the journal,
    /// so the journal file is replaced only by complete JSON.
    /// </summary>
    private void Save(ExportJournal job)
    {
        var path = JournalPath(job.JobId);
        // The random suffix keeps two saves of one job from sharing a temporary file, and
        // CreateNew refuses to reuse an existing one.
        var tmp = path + ".writing-" + Guid.NewGuid().ToString("N");
        try
        {
            using (var stream = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 64 * 1024, FileOptions.WriteThrough))
            {
                JsonSerializer.Serialize(stream, job, Json);
                // Flush(true) asks the OS to push the file's buffers to the device before the
                // rename.
                stream.Flush(true);
            }
            // Limits the journal to the owning user on Unix-like systems; the mode set on the
            // temporary file carries over through the rename.
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(tmp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.Move(tmp, path, true);
        }
        finally
        {
            // The temporary file still exists only when the move did not happen, for example after
            // a serialization or disk error.
            if (File.Exists(tmp)) File.Delete(tmp);
        }
    }

    /// <summary>
    /// Validation here stops a caller-supplied id from adding separators or dots to the outbox
    /// path.
    /// </summary>
    private string JournalPath(string jobId)
    {
        ValidateJobId(jobId);
        return Path.Combine(Outbox, jobId + ".job.json");
    }

    private string OutputPath(string jobId)
    {
        ValidateJobId(jobId);
        return Path.Combine(Outbox, jobId + ".mp4");
    }

    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 text, always 64 characters.
    /// </summary>
    private static string HashText(string value) => Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(value)));
    /// <summary>
    /// Two objects hash equal exactly when they serialize to identical bytes under the shared
    /// options.
    /// </summary>
    private static string HashObject<T>(T value) => Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(value, Json)));
    /// <summary>
    /// Inverse of the preset mapping used when journals are created.
    /// </summary>
    private static string PresetName(ExportPreset preset) => preset == ExportPreset.Review ? "review" : "high-quality";
    private static void ValidateJobId(string jobId)
    {
        // Accepts exactly 64 hex digits in either case, the shape HashText produces.
        if (jobId.Length != 64 || !jobId.All(Uri.IsHexDigit))
            throw new EditorException("EXPORT_JOB_REQUIRED", "Choose a valid opaque export job identity.");
    }
    private static EditorException Conflict() => new("IDEMPOTENCY_CONFLICT", "This export request identity was already used with another revision or preset.");

    /// <summary>
    /// An exclusive handle on the lock file is the lease; an IOException while another handle holds
    /// it returns null. The file is created if absent and is not deleted here.
    /// </summary>
    private static FileStream? TryLease(string path)
    {
        try { return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
        catch (IOException) { return null; }
    }
    private static async Task<FileStream> LeaseAsync(string path, CancellationToken cancellation)
    {
        // Polls every 50 ms until the lease is free; cancellation ends the wait by throwing an
        // OperationCanceledException.
        while (true)
        {
            cancellation.ThrowIfCancellationRequested();
            var lease = TryLease(path);
            if (lease is not null) return lease;
            await Task.Delay(50, cancellation).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The output reference is the job id and is given only for a Completed job.
    /// </summary>
    private static EditorExportStatus Public(ExportJournal job)
        => new(job.JobId, job.ProjectId, job.Snapshot.Revision, job.Status, PresetName(job.Preset), job.Fraction, job.Stage,
            job.Status == "Completed" ? job.JobId : null, job.OutputSha256, job.GraphHash, job.FrameCount, job.Width, job.Height, job.FailureCode);

    /// <summary>
    /// Provenance written beside a delivery; only Result, OutputSha256 and Snapshot are checked
    /// here.
    /// </summary>
    private sealed record DeliveryManifest(string RendererVersion, DateTimeOffset CompletedAt, RenderedMedia Result, string OutputSha256, ProjectSnapshot Snapshot);

    /// <summary>
    /// Passes each report straight to the delegate on the reporting thread, without the
    /// synchronization-context posting that Progress&lt;T&gt; does.
    /// </summary>
    private sealed class DirectProgress(Action<RenderProgress> report) : IProgress<RenderProgress>
    {
        public void Report(RenderProgress value) => report(value);
    }
}

/*
 * Keeps one editor project as a single JSON aggregate: the current snapshot plus its event feed,
 * operation log, request receipts, undo and redo steps, proposals and checkpoints. Every public
 * path first takes an exclusive lock file, then loads and fully validates the aggregate before
 * acting on it. Update runs the caller's action on the loaded document and saves it only if the
 * action returns. Save writes to a unique sibling file and swaps it in with File.Replace, which
 * can move the old file to ".bak". RecoverBackup validates that ".bak" copy, appends a Recovery
 * entry to its history, keeps a copy of the current file, and saves the result without overwriting
 * ".bak".
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace SyvoDor.Editor.Core;

/// <summary>
/// Serializes one local project through a cross-process lock. Every replacement is first written
/// to a unique sibling and then exchanged with the previous committed file by the filesystem.
/// Successful saves retain the immediately preceding committed project as product-owned recovery.
/// </summary>
public sealed class EditorProjectStore
{
    /// <summary>
    /// Persistence, Clone and Hash all share these options. ValidateDocument recomputes each
    /// proposal hash through them, so changing naming, converters or the resolver changes the bytes
    /// hashed and stored proposals then fail verification.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter() },
        MaxDepth = 100,
        TypeInfoResolver = CreateResolver()
    };
    /// <summary>
    /// The lock, ".bak", temporary and damaged-copy paths are all built by appending a suffix to
    /// this full path.
    /// </summary>
    public string FilePath { get; }
    public TimeSpan LockTimeout { get; init; } = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Internal deterministic boundary tests verify abandonment at stages that the public API must
    /// commit or transactionally compensate internally.
    /// </summary>
    internal Action<StoreCommitStage>? CommitBoundary { get; set; }

    /// <summary>
    /// The path is resolved before the extension check, which ignores case, so "draft.NMPROJECT" is
    /// accepted.
    /// </summary>
    public EditorProjectStore(string filePath)
    {
        FilePath = Path.GetFullPath(filePath);
        if (!string.Equals(Path.GetExtension(FilePath), ".nmproject",
                StringComparison.OrdinalIgnoreCase))
            throw new EditorException("INVALID_PROJECT_PATH", "Choose a .nmproject project file.");
    }

    /// <summary>
    /// The lock covers both the load and the action, so the action sees one consistent file.
    /// Changes it makes to the document are not written back.
    /// </summary>
    internal T Read<T>(Func<EditorDocument, T> action)
    { using var _ = Acquire(); return action(Load()); }

    /// <summary>
    /// If the action throws, Save is skipped and the file stays as it was. The lock is held until
    /// after the save, so no other process can write between the load and the save.
    /// </summary>
    internal T Update<T>(Func<EditorDocument, T> action)
    {
        using var _ = Acquire();
        var document = Load();
        var result = action(document);
        Save(document);
        return result;
    }

    /// <summary>
    /// The existence check runs under the lock, so two creators cannot both pass it. With no
    /// existing file, Save takes the Move branch and no ".bak" is produced.
    /// </summary>
    internal void Create(ProjectSnapshot snapshot)
    {
        EditorReducer.Validate(snapshot);
        if (snapshot.Revision != 0)
            throw new EditorException("INVALID_INITIAL_REVISION", "New projects begin at revision zero.");
        using var _ = Acquire();
        if (File.Exists(FilePath))
            throw new EditorException("PROJECT_EXISTS", "That project already exists. Open it instead.");
        // The stored snapshot is a JSON round-trip copy, so later changes to the caller's object
        // do not reach the saved document.
        Save(new() { Current = Clone(snapshot) }, preservePrevious: true);
    }

    public ProjectSnapshot RecoverBackup()
    {
        using var _ = Acquire();
        var recovery = FilePath + ".bak";
        if (!File.Exists(recovery))
            throw new EditorException("RECOVERY_UNAVAILABLE", "No earlier saved version is available for this project.");
        EditorDocument verified;
        // Any failure to read or validate the backup becomes RECOVERY_INVALID before anything on
        // disk is touched.
        try { verified = LoadFile(recovery); }
        catch (Exception ex) when (ex is EditorException or IOException or UnauthorizedAccessException or
            OverflowException or NullReferenceException or InvalidOperationException or ArgumentException)
        {
            throw new EditorException("RECOVERY_INVALID", "The earlier saved version could not be verified. Nothing has been replaced.");
        }
        // The identity check against the file name applies only when the name parses as a GUID;
        // other names skip it.
        if (Guid.TryParse(Path.GetFileNameWithoutExtension(FilePath), out var pathIdentity) &&
            pathIdentity != verified.Current.Id)
            throw new EditorException("RECOVERY_IDENTITY", "The earlier saved version belongs to another project. Nothing has been replaced.");
        if (File.Exists(FilePath))
        {
            // An unreadable current project does not block recovery.
            try
            {
                // Any other EditorException from loading the current file, such as
                // PROJECT_DAMAGED, is swallowed. A mismatched project id still aborts recovery.
                if (Load().Current.Id != verified.Current.Id)
                    throw new EditorException("RECOVERY_IDENTITY", "The earlier saved version belongs to another project. Nothing has been replaced.");
            }
            catch (EditorException ex) when (ex.Code != "RECOVERY_IDENTITY") { }
        }

        // A recovered project is not a replay of edits that the user may have made after the
        // failed autosave. It is a distinct context transition: the restored project becomes the
        // new current revision.
        var predecessor = verified.Current.Revision;
        // For example, a backup at revision 7 becomes revision 8. checked raises OverflowException
        // instead of wrapping at the type's maximum.
        var next = checked(predecessor + 1);
        var operationId = Guid.NewGuid();
        var occurredAt = DateTimeOffset.UtcNow;
        var requestId = "human-recovery-" + operationId.ToString("N");
        // The payload hash covers only the kind, project id and base revision, not the time or
        // operation id.
        var payloadHash = Hash(new { Kind = "ExplicitRecovery", ProjectId = verified.Current.Id,
            BaseRevision = predecessor });
        verified.Current = verified.Current with { Revision = next };
        // The backup already passed validation, so it holds exactly Revision events with cursors
        // 1..N. Appending one event, operation and receipt keeps the counts equal: 7 events become
        // 8, with cursor 8 and revision 8.
        var cursor = verified.Events.Count == 0 ? 1 : checked(verified.Events[^1].Cursor + 1);
        verified.Events.Add(new EditorChangeEvent(cursor, operationId, next, "User",
            nameof(EditorOperationKind.Recovery), occurredAt, []));
        verified.Operations.Add(new CommittedOperation(operationId, predecessor, next,
            "User", nameof(EditorOperationKind.Recovery), [], payloadHash, occurredAt));
        verified.Requests.Add(requestId, new CommitReceipt(operationId, next, cursor, requestId, payloadHash));
        // Earlier approvals are dropped, so every approved proposal must be approved again. Status
        // and Approval are reset together because validation rejects an Approved record that has
        // no approval.
        foreach (var proposal in verified.Proposals.Where(p => p.Status == "Approved"))
        { proposal.Status = "Pending"; proposal.Approval = null; }

        // Revalidate the complete next aggregate before it becomes externally visible. The old
        // current project is retained as a damaged copy.
        ValidateDocument(verified);
        try
        {
            // The current file is copied under a unique CreateNew name and flushed to disk before
            // it is replaced, so the version being overwritten survives even if it was unreadable.
            if (File.Exists(FilePath))
            {
                var damagedCopy = FilePath + ".damaged-" + Guid.NewGuid().ToString("N") + ".recovery";
                using var source = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var saved = new FileStream(damagedCopy, FileMode.CreateNew, FileAccess.Write,
                    FileShare.None, 65_536, FileOptions.WriteThrough);
                source.CopyTo(saved); saved.Flush(flushToDisk: true);
            }
            // preservePrevious is false so the old current file does not overwrite ".bak", which
            // stays available for another recovery.
            Save(verified, preservePrevious: false);
            return Clone(verified.Current);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new EditorException("RECOVERY_FAILED", "The earlier saved version could not be restored. Your saved project versions have been retained.");
        }
    }

    /// <summary>
    /// The lock file is opened with FileShare.None, so a second holder gets an IOException and
    /// retries every 25 ms until LockTimeout; at the default 15 s that is about 600 attempts. The
    /// caller releases the lock by disposing the returned stream, and the lock file itself stays on
    /// disk.
    /// </summary>
    FileStream Acquire()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        var clock = Stopwatch.StartNew();
        while (true)
        {
            try { return new(FilePath + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
            catch (IOException) when (clock.Elapsed < LockTimeout) { Thread.Sleep(25); continue; }
            catch (IOException) { throw new EditorException("PROJECT_BUSY", "Another editor is saving this project. Please try again shortly."); }
        }
    }

    EditorDocument Load()
    {
        if (!File.Exists(FilePath)) throw new EditorException("PROJECT_MISSING", "The project file was not found.");
        return LoadFile(FilePath);
    }

    static EditorDocument LoadFile(string path)
    {
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            // 268,435,456 bytes is 256 × 1024 × 1024. The file is checked before parsing, and Save
            // checks the same limit after serializing.
            if (stream.Length > 268_435_456)
                throw new EditorException("PROJECT_TOO_LARGE", "This project exceeds the supported 256 MB local project size.");
            var value = JsonSerializer.Deserialize<EditorDocument>(stream, Json);
            // A file whose JSON is the literal null deserializes to null and is reported as
            // damaged.
            if (value is null) throw new JsonException();
            ValidateDocument(value);
            return value;
        }
        catch (Exception ex) when (ex is JsonException or NullReferenceException or InvalidOperationException or ArgumentException or OverflowException)
        {
            // IOException and UnauthorizedAccessException are not in the filter, so they propagate
            // unwrapped.
            throw new EditorException("PROJECT_DAMAGED", "The project could not be read. An earlier saved version may be available; nothing has been restored automatically.");
        }
    }

    /// <summary>
    /// For ClipAppearance, the opacityKeyframes property is written only when it is a non-empty
    /// array, so null and empty arrays produce identical JSON and identical hashes.
    /// </summary>
    static DefaultJsonTypeInfoResolver CreateResolver() =>
        new DefaultJsonTypeInfoResolver
        {
            Modifiers =
            {
                info =>
                {
                    if (info.Type != typeof(ClipAppearance))
                        return;
                    var property = info.Properties.FirstOrDefault(p => p.Name == "opacityKeyframes");
                    if (property is not null)
                        property.ShouldSerialize = static (_, value) =>
                            value is OpacityKeyframe[] { Length: > 0 };
                }
            }
        };

    static void ValidateDocument(EditorDocument document)
    {
        if (document.StoreVersion != 1)
            throw new EditorException("UNSUPPORTED_STORE", "This project store version is unsupported.");
        EditorReducer.Validate(document.Current);
        // Each committed operation must add exactly one event, one operation record and one
        // receipt, so all three counts must equal the current revision.
        if (document.Events is null || document.Operations is null || document.Requests is null ||
            document.Undo is null || document.Redo is null || document.Proposals is null ||
            document.ProposalRequests is null || document.Checkpoints is null ||
            document.Current.Revision != document.Events.Count ||
            document.Events.Count != document.Operations.Count ||
            document.Events.Count != document.Requests.Count)
            throw new EditorException("INVALID_AGGREGATE", "The saved project history is incomplete. Nothing has been replaced.");

        // Collects every committed operation id. The undo, redo and checkpoint checks below then
        // require references into this set.
        var operations = new HashSet<Guid>();
        var receiptsByOperation = document.Requests.Values.GroupBy(receipt => receipt.OperationId)
            .ToDictionary(group => group.Key, group => group.ToArray());
        for (var i = 0; i < document.Events.Count; i++)
        {
            var change = document.Events[i];
            var operation = document.Operations[i];
            // Position i must describe the step from revision i to i+1. Index 0 needs cursor 1,
            // revision 1 and base revision 0, plus exactly one receipt that matches its revision,
            // cursor and payload hash.
            if (change.Cursor != i + 1 || change.Revision != i + 1 || !operations.Add(change.OperationId) ||
                operation.Id != change.OperationId || operation.BaseRevision != i ||
                operation.Revision != change.Revision || operation.Kind != change.Kind ||
                !receiptsByOperation.TryGetValue(operation.Id, out var requestReceipts) ||
                requestReceipts.Length != 1 || requestReceipts[0].Revision != change.Revision ||
                requestReceipts[0].EventCursor != change.Cursor ||
                requestReceipts[0].PayloadHash != operation.PayloadHash)
                throw new EditorException("INVALID_AGGREGATE", "The saved project history could not be verified. Nothing has been replaced.");
        }
        // Each receipt must be stored under its own request id, so a retry lookup by key finds the
        // matching receipt.
        foreach (var receipt in document.Requests)
            if (receipt.Key != receipt.Value.RequestId)
                throw new EditorException("INVALID_AGGREGATE", "The saved project retry history is invalid.");
        // Undo and redo steps must stay within this project, reference a committed operation, and
        // hold valid snapshots on both sides.
        foreach (var step in document.Undo.Concat(document.Redo))
        {
            if (step.Before.Id != document.Current.Id || step.After.Id != document.Current.Id ||
                !operations.Contains(step.OperationId))
                throw new EditorException("INVALID_AGGREGATE", "The saved edit history belongs to another project.");
            EditorReducer.Validate(step.Before); EditorReducer.Validate(step.After);
        }
        // A checkpoint's id must be a committed operation id, and its snapshot must carry the
        // recorded revision, which cannot be ahead of the current one.
        foreach (var checkpoint in document.Checkpoints)
        {
            if (checkpoint.Snapshot.Id != document.Current.Id || checkpoint.Snapshot.Revision !=
                    checkpoint.Revision || checkpoint.Revision > document.Current.Revision ||
                    !operations.Contains(checkpoint.Id))
                throw new EditorException("INVALID_AGGREGATE", "A saved checkpoint belongs to another project or revision.");
            EditorReducer.Validate(checkpoint.Snapshot);
        }
        foreach (var proposal in document.Proposals)
        {
            var value = proposal.Proposal;
            var hash = value.Hash;
            // The hash is computed over the proposal with Hash blanked, so the stored hash never
            // covers itself.
            var unsigned = value with { Hash = "" };
            if (hash != Hash(unsigned) || value.BaseRevision > document.Current.Revision ||
                proposal.Status is not ("Pending" or "Approved" or "Applied" or "Rejected") ||
                (proposal.Status == "Approved" && proposal.Approval is null) ||
                (proposal.Approval is not null && (proposal.Approval.ProposalId != value.Id ||
                proposal.Approval.ProposalHash != value.Hash || proposal.Approval.BaseRevision != value.BaseRevision)))
                throw new EditorException("INVALID_AGGREGATE", "The saved proposal approval history could not be verified.");
        }
        // Every proposal retry record must point at a proposal that still exists.
        if (document.ProposalRequests.Any(r => document.Proposals.All(p => p.Proposal.Id != r.Value.ProposalId)))
            throw new EditorException("INVALID_AGGREGATE", "The saved proposal retry history is incomplete.");
    }

    /// <summary>
    /// Callers must already hold the lock from Acquire; Save does not take it.
    /// </summary>
    void Save(EditorDocument document, bool preservePrevious = true)
    {
        // The temporary file sits in the same directory as the project, so the later Replace or
        // Move stays on one volume.
        var temp = FilePath + ".writing-" + Guid.NewGuid().ToString("N");
        // If the size limit, serialization, the test hook or the swap fails, the finally block
        // deletes any leftover temporary file. The committed project is untouched in that case.
        try
        {
            using (var stream = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65536, FileOptions.WriteThrough))
            { JsonSerializer.Serialize(stream, document, Json); if (stream.Length > 268_435_456) throw new EditorException("PROJECT_TOO_LARGE", "This project exceeds the supported 256 MB local project size."); stream.Flush(flushToDisk: true); }
            // A hook for tests to abandon the save between writing the temporary file and
            // committing it. It is null in normal use.
            CommitBoundary?.Invoke(StoreCommitStage.Prepared);
            // When preservePrevious is true, the replaced file becomes ".bak", overwriting any
            // earlier backup.
            if (File.Exists(FilePath))
                File.Replace(temp, FilePath, preservePrevious ? FilePath + ".bak" : null,
                    ignoreMetadataErrors: false);
            else
                File.Move(temp, FilePath);
            CommitBoundary?.Invoke(StoreCommitStage.Committed);
        }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }

    /// <summary>
    /// Makes a deep copy by serializing and deserializing with Json. Values the serializer rejects
    /// become INVALID_PAYLOAD.
    /// </summary>
    internal static T Clone<T>(T value)
    {
        try { return JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(value, Json), Json)!; }
        catch (Exception ex) when (ex is ArgumentException or JsonException or NotSupportedException)
        { throw new EditorException("INVALID_PAYLOAD", "The editor command contains invalid or unsupported values."); }
    }

    /// <summary>
    /// Returns the uppercase hex SHA-256 of the value's JSON under Json, so equal hashes require
    /// identical serialization.
    /// </summary>
    internal static string Hash<T>(T value) => Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(value, Json)));
}

sealed class EditorDocument
{
    public required ProjectSnapshot Current { get; set; }
    /// <summary>
    /// 1 is the only version ValidateDocument accepts.
    /// </summary>
    public int StoreVersion { get; set; } = 1;
    public List<EditorChangeEvent> Events { get; set; } = [];
    public List<CommittedOperation> Operations { get; set; } = [];
    /// <summary>
    /// Request ids compare ordinally, so keys differing only in case are distinct entries.
    /// </summary>
    public Dictionary<string, CommitReceipt> Requests { get; set; } = new(StringComparer.Ordinal);
    public List<HistoryEntry> Undo { get; set; } = [];
    public List<HistoryEntry> Redo { get; set; } = [];
    public List<ProposalRecord> Proposals { get; set; } = [];
    public Dictionary<string, ProposalRequestRecord> ProposalRequests { get; set; } = new(StringComparer.Ordinal);
    public List<NamedCheckpoint> Checkpoints { get; set; } = [];
}

public sealed record ProposalStatus(EditProposal Proposal, string Status, ApprovalReceipt? Approval, string? RejectionReason = null);
internal sealed record HistoryEntry(Guid OperationId, ProjectSnapshot Before, ProjectSnapshot After, string Actor);

/// <summary>
/// The stored, mutable form of ProposalStatus; the engine moves Status from Pending through
/// Approved to Applied, or to Rejected.
/// </summary>
sealed class ProposalRecord
{
    public required EditProposal Proposal { get; set; }
    /// <summary>
    /// Validation accepts only Pending, Approved, Applied or Rejected.
    /// </summary>
    public string Status { get; set; } = "Pending";
    public ApprovalReceipt? Approval { get; set; }
    public string? RejectionReason { get; set; }
}

/// <summary>
/// The retry record of a proposal request id: which proposal it created, from which payload.
/// </summary>
sealed record ProposalRequestRecord(Guid ProposalId, string PayloadHash);

/// <summary>
/// The Kind strings the engine writes to the change feed and operation log.
/// </summary>
public enum EditorOperationKind
{
    /// <summary>
    /// The member names, taken with nameof, are the stored Kind strings. Renaming a member changes
    /// what new events record, but not what already-saved events hold.
    /// </summary>
    Manual,
    ApprovedProposal,
    Undo,
    Redo,
    Checkpoint,
    RestoreCheckpoint,
    Recovery
}

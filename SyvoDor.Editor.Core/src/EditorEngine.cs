/*
 * Runs editor commands against a shared EditorProjectStore. Reads run inside _store.Read and hand
 * back clones, while changes run inside _store.Update and mostly end in Commit. Commit raises the
 * revision by one, validates the result, appends an event and an operation record, and stores the
 * request id. Most commands require the caller's base revision to equal the current one, and
 * replaying a request id with the same payload returns the first receipt. Assistant edits go
 * through create, approve and apply, and each step re-checks the proposal hash, base revision and,
 * at apply, the recomputed impact.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace SyvoDor.Editor.Core;

/// <summary>
/// UI-free command surface for the editor. Product rules live here.
/// </summary>
public sealed class EditorEngine
{
    /// <summary>
    /// All document access happens inside this store's Read or Update callbacks; no method here
    /// keeps the document outside them.
    /// </summary>
    private readonly EditorProjectStore _store;

    public EditorEngine(EditorProjectStore store) => _store = store;

    public void Create(ProjectSnapshot project) => _store.Create(project);

    public static void ValidateSnapshot(ProjectSnapshot project) => EditorReducer.Validate(project);

    /// <summary>
    /// Evaluates the live snapshot without cloning it, so the constraint evaluation must not alter
    /// it.
    /// </summary>
    public CueBindingStatus[] EvaluateCueBindings() => _store.Read(d => CueConstraints.Evaluate(d.Current));

    public CueTrimPlan PlanCueTrim(long baseRevision, CueTrimPlanRequest request)
        => _store.Read(d =>
        {
            // Rejects a plan built on a stale revision before any planning work.
            Revision(d, baseRevision);
            // Plans on a clone so the planner cannot touch the stored snapshot.
            return CueTrimPlanner.Plan(EditorProjectStore.Clone(d.Current), request);
        });

    public ProjectSnapshot Read() => _store.Read(d => EditorProjectStore.Clone(d.Current));

    /// <summary>
    /// Operations are filtered by revision, not cursor; with the default of 0 every recorded
    /// operation whose revision is above 0 is returned, and afterRevision 5 yields revisions 6, 7
    /// and later.
    /// </summary>
    public CommittedOperation[] ReadOperations(long afterRevision = 0)
        => _store.Read(d => EditorProjectStore.Clone(d.Operations.Where(o => o.Revision > afterRevision).ToArray()));

    public ChangePage Changes(long afterCursor)
        => _store.Read(d =>
        {
            // Cursors start at 1 in Commit, so 0 means no events yet. Valid afterCursor values run
            // from 0 to latest: with latest 7, a cursor of 7 returns the snapshot and no events,
            // while 8 or -1 throws INVALID_CURSOR.
            long latest = d.Events.Count == 0 ? 0 : d.Events[^1].Cursor;
            if (afterCursor < 0 || afterCursor > latest)
                throw new EditorException("INVALID_CURSOR", "Read a current snapshot before resuming change events.");
            return new ChangePage(EditorProjectStore.Clone(d.Current),
                d.Events.Where(e => e.Cursor > afterCursor).ToArray(), latest);
        });

    public CommitReceipt CommitManual(long baseRevision, string requestId,
        IReadOnlyList<EditorOperation> operations, string actor = "User")
    {
        // Cloning and size checks happen before Update, so an oversized batch fails without
        // touching the document.
        EditorOperation[] frozen = Freeze(operations);
        // The hash covers base revision, actor and operations but not the request id, so a retry
        // with identical content matches while any change to them is an idempotency conflict.
        string hash = EditorProjectStore.Hash(new ManualRequest(baseRevision, actor, frozen));
        return _store.Update(d =>
        {
            // Replay is checked before the revision, so a retry after later edits still gets its
            // original receipt rather than REVISION_CONFLICT.
            CommitReceipt? previous = Existing(d, requestId, hash);
            if (previous != null) return previous;
            Revision(d, baseRevision);
            ProjectSnapshot after = EditorReducer.Apply(d.Current, frozen, false);
            return Commit(d, after, requestId, hash, actor, "Manual", frozen, true);
        });
    }

    public EditProposal CreateProposal(long baseRevision, IReadOnlyList<EditorOperation> operations,
        string rationale, string author = "Assistant", string? requestId = null)
    {
        EditorOperation[] frozen = Freeze(operations);
        return _store.Update(d =>
        {
            string proposalHash = EditorProjectStore.Hash(
                new ProposalRequest(baseRevision, author, rationale, frozen));
            // A request id already spent on a committed command cannot be reused for a proposal.
            if (requestId != null && d.Requests.ContainsKey(requestId))
                throw new EditorException("IDEMPOTENCY_CONFLICT",
                    "This request identity was already used for a different command.");
            // Replaying a proposal request returns a clone of the stored proposal instead of
            // creating a second one.
            if (requestId != null && d.ProposalRequests.TryGetValue(requestId, out var replay))
            {
                if (replay.PayloadHash != proposalHash)
                    throw new EditorException("IDEMPOTENCY_CONFLICT",
                        "This proposal request identity was already used for different changes.");
                return EditorProjectStore.Clone(Proposal(d, replay.ProposalId).Proposal);
            }
            // The id format is checked only for new requests.
            if (requestId != null) RequestId(requestId);
            Revision(d, baseRevision);
            // Author stamping happens before preview and hashing, so the stored operations and the
            // approval hash include the attribution.
            EditorOperation[] attributed = AssistantProvenance(d.Current, frozen, author);
            // The preview is used only to compute the clip impact shown for review; nothing is
            // committed.
            ProjectSnapshot previewed = EditorReducer.Apply(d.Current, attributed, true);
            var proposal = new EditProposal(Guid.NewGuid(), baseRevision, author, rationale, attributed,
                Impact(d.Current, previewed), "", DateTimeOffset.UtcNow);
            // ProposalHash hashes the record with Hash blanked, so storing the result in Hash does
            // not change it, and Integrity can recompute it later the same way.
            proposal = proposal with { Hash = ProposalHash(proposal) };
            d.Proposals.Add(new ProposalRecord { Proposal = proposal });
            // The replay map keeps the payload hash, not the proposal hash, since the proposal
            // carries a fresh Guid and timestamp on each creation.
            if (requestId != null) d.ProposalRequests.Add(requestId, new(proposal.Id, proposalHash));
            return EditorProjectStore.Clone(proposal);
        });
    }

    public ProposalPreview PreviewProposal(Guid proposalId)
        => _store.Read(d =>
        {
            EditProposal proposal = Proposal(d, proposalId).Proposal;
            // A stored proposal whose contents no longer match its hash is refused before
            // previewing.
            Integrity(proposal);
            Revision(d, proposal.BaseRevision);
            // The future snapshot gets current revision + 1, the same number Commit would assign
            // if this proposal were applied now.
            ProjectSnapshot future = EditorReducer.Apply(EditorProjectStore.Clone(d.Current), proposal.Operations, true) with
            {
                Revision = d.Current.Revision + 1,
            };
            return new ProposalPreview(EditorProjectStore.Clone(proposal), EditorProjectStore.Clone(d.Current), future);
        });

    public ProposalStatus[] ReadProposals()
        => _store.Read(d => d.Proposals.Select(p => new ProposalStatus(
            EditorProjectStore.Clone(p.Proposal), p.Status, p.Approval, p.RejectionReason)).ToArray());

    public ApprovalReceipt ApproveProposal(Guid proposalId, string expectedHash, string humanActor)
    {
        // Checked before Update so a missing approver fails without touching the document.
        if (string.IsNullOrWhiteSpace(humanActor))
            throw new EditorException("HUMAN_REQUIRED", "Record the person approving this proposal.");
        return _store.Update(d =>
        {
            ProposalRecord record = Proposal(d, proposalId);
            Integrity(record.Proposal);
            Revision(d, record.Proposal.BaseRevision);
            // Closed status is tested after integrity and revision checks, so a stale proposal
            // reports REVISION_CONFLICT first.
            if (record.Status is "Rejected" or "Applied")
                throw new EditorException("PROPOSAL_CLOSED", "That proposal is already closed.");
            // The caller must pass the exact hash they reviewed; ordinal comparison means any
            // character difference fails.
            if (!string.Equals(record.Proposal.Hash, expectedHash, StringComparison.Ordinal))
                throw new EditorException("APPROVAL_MISMATCH",
                    "The proposal changed. Review its current exact changes before approval.");
            // The result is discarded; the call runs the operations against the current snapshot
            // so any exception it raises blocks approval.
            EditorReducer.Apply(d.Current, record.Proposal.Operations, true);
            // Approving an already approved proposal returns the existing approval, keeping the
            // first approver and time.
            if (record.Status == "Approved" && record.Approval != null) return record.Approval;
            // The approval records the hash and base revision that ApplyProposal later compares
            // against the proposal.
            record.Approval = new(Guid.NewGuid(), proposalId, expectedHash, record.Proposal.BaseRevision,
                humanActor, DateTimeOffset.UtcNow);
            record.Status = "Approved";
            return record.Approval;
        });
    }

    public void RejectProposal(Guid proposalId, string reason = "Rejected by user")
        => _store.Update(d =>
        {
            ProposalRecord record = Proposal(d, proposalId);
            // Only applied proposals are protected; pending or approved ones can be rejected, and
            // rejecting again overwrites the reason. No revision or integrity check applies here.
            if (record.Status == "Applied")
                throw new EditorException("PROPOSAL_APPLIED",
                    "Undo an applied proposal rather than rejecting its history.");
            record.Status = "Rejected";
            // Clearing the approval stops ApplyProposal from accepting it even if the status were
            // changed back.
            record.Approval = null;
            record.RejectionReason = reason;
            return true;
        });

    public CommitReceipt ApplyProposal(Guid proposalId, string requestId)
        => _store.Update(d =>
        {
            ProposalRecord record = Proposal(d, proposalId);
            EditProposal proposal = record.Proposal;
            Integrity(proposal);
            // The idempotency hash is built from the proposal id and proposal hash, so replaying
            // the same request id for the same proposal returns its receipt.
            string hash = EditorProjectStore.Hash(new ApplyRequest(proposal.Id, proposal.Hash));
            CommitReceipt? previous = Existing(d, requestId, hash);
            if (previous != null) return previous;
            Revision(d, proposal.BaseRevision);
            // Apply needs an Approved record whose approval matches both the current proposal hash
            // and its base revision.
            if (record.Status != "Approved" || record.Approval is not { } approval
                || approval.ProposalHash != proposal.Hash || approval.BaseRevision != proposal.BaseRevision)
                throw new EditorException("APPROVAL_REQUIRED",
                    "Review and approve this exact proposal in the editor first.");
            ProjectSnapshot after = EditorReducer.Apply(d.Current, proposal.Operations, true);
            // Impacts are compared through their serialized hashes, so any difference in clip
            // effects from the reviewed ones aborts the commit.
            if (EditorProjectStore.Hash(Impact(d.Current, after)) != EditorProjectStore.Hash(proposal.Impact))
                throw new EditorException("IMPACT_MISMATCH",
                    "The proposed effects changed. Create and review a new proposal.");
            // The commit is attributed to the proposal author and goes on the undo stack, clearing
            // redo.
            CommitReceipt commit = Commit(d, after, requestId, hash, proposal.Author,
                "ApprovedProposal", proposal.Operations, true);
            // Status is set only after Commit succeeds, so a failed commit leaves the proposal
            // Approved.
            record.Status = "Applied";
            return commit;
        });

    public CommitReceipt Undo(long baseRevision, string requestId) => History(baseRevision, requestId, false);

    public CommitReceipt Redo(long baseRevision, string requestId) => History(baseRevision, requestId, true);

    public NamedCheckpoint[] Checkpoints() => _store.Read(d => EditorProjectStore.Clone(d.Checkpoints.ToArray()));

    public NamedCheckpoint SaveCheckpoint(long baseRevision, string name, string requestId)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new EditorException("CHECKPOINT_NAME_REQUIRED", "Give this checkpoint a name.");
        string hash = EditorProjectStore.Hash(new CheckpointRequest(baseRevision, name));
        return _store.Update(d =>
        {
            CommitReceipt? previous = Existing(d, requestId, hash);
            // The checkpoint id was used as the commit's operation id, which is how a replayed
            // receipt finds its checkpoint.
            if (previous != null)
                return d.Checkpoints.Single(c => c.Id == previous.OperationId);
            Revision(d, baseRevision);
            var identity = Guid.NewGuid();
            // Content is unchanged but the revision still goes up by one; history is false, so
            // undo and redo stacks stay as they were.
            CommitReceipt commit = Commit(d, d.Current, requestId, hash, "User", "Checkpoint",
                Array.Empty<EditorOperation>(), false, operationId: identity);
            // d.Current is now the committed snapshot, so the checkpoint stores the new revision.
            var checkpoint = new NamedCheckpoint(identity, name, commit.Revision,
                DateTimeOffset.UtcNow, EditorProjectStore.Clone(d.Current));
            d.Checkpoints.Add(checkpoint);
            return checkpoint;
        });
    }

    public CommitReceipt RestoreCheckpoint(long baseRevision, Guid checkpointId, string requestId)
    {
        string hash = EditorProjectStore.Hash(new RestoreCheckpointRequest(baseRevision, checkpointId));
        return _store.Update(d =>
        {
            CommitReceipt? previous = Existing(d, requestId, hash);
            if (previous != null) return previous;
            Revision(d, baseRevision);
            NamedCheckpoint checkpoint = d.Checkpoints.SingleOrDefault(c => c.Id == checkpointId)
                ?? throw new EditorException("CHECKPOINT_MISSING", "That saved checkpoint is no longer available.");
            // Only snapshots of the same project id and schema version can be restored.
            if (checkpoint.Snapshot.Id != d.Current.Id
                || checkpoint.Snapshot.SchemaVersion != d.Current.SchemaVersion)
                throw new EditorException("CHECKPOINT_IDENTITY",
                    "This checkpoint belongs to another project or unsupported project version.");
            // Keep the current saved revision and record the restore as the next user edit.
            ProjectSnapshot restored = EditorProjectStore.Clone(checkpoint.Snapshot) with
            {
                Revision = d.Current.Revision,
            };
            // Validated before Commit so a failing snapshot leaves the document untouched.
            EditorReducer.Validate(restored);
            // The restore is undoable and clears redo; the operation record points at the
            // checkpoint through revertsOperationId.
            return Commit(d, restored, requestId, hash, "User", "RestoreCheckpoint",
                Array.Empty<EditorOperation>(), true, revertsOperationId: checkpoint.Id);
        });
    }

    /// <summary>
    /// Hashes the whole file with SHA-256 as uppercase hex; duration, rate, rotation and audio come
    /// from the caller, not the file. A missing file throws from FileStream, and other readers may
    /// share it meanwhile.
    /// </summary>
    public static SourceReference RegisterLocalSource(string path, SourceKind kind, long durationFrames,
        string? assetId = null, Rational? originalFrameRate = null, int rotationDegrees = 0, bool hasAudio = false)
    {
        string absolute = Path.GetFullPath(path);
        using (var stream = new FileStream(absolute, FileMode.Open, FileAccess.Read, FileShare.Read))
            return new SourceReference(Guid.NewGuid(), Path.GetFileName(absolute), kind, absolute,
                Convert.ToHexString(SHA256.HashData(stream)), durationFrames, assetId, originalFrameRate,
                rotationDegrees, null, hasAudio);
    }

    private CommitReceipt History(long baseRevision, string requestId, bool redo)
    {
        string hash = EditorProjectStore.Hash(new HistoryRequest(baseRevision, redo));
        return _store.Update(d =>
        {
            CommitReceipt? previous = Existing(d, requestId, hash);
            if (previous != null) return previous;
            Revision(d, baseRevision);
            // Undo pops from Undo and pushes onto Redo; redo does the reverse, moving the same
            // entry between stacks.
            var source = redo ? d.Redo : d.Undo;
            var target = redo ? d.Undo : d.Redo;
            if (source.Count == 0) throw new EditorException(redo ? "NOTHING_TO_REDO" : "NOTHING_TO_UNDO",
                redo ? "Nothing to redo." : "Nothing to undo.");
            HistoryEntry entry = source[^1];
            // The stored snapshot is rebased on the current revision so Commit increments it: at
            // revision 9, undoing an entry whose Before was revision 4 commits revision 10.
            ProjectSnapshot after = (redo ? entry.After : entry.Before) with { Revision = d.Current.Revision };
            // Validation happens before the stacks are changed, so a failing snapshot leaves both
            // stacks as they were.
            EditorReducer.Validate(after);
            source.RemoveAt(source.Count - 1);
            target.Add(entry);
            // history is false so Commit neither pushes this onto Undo nor clears Redo, which
            // would erase the redo chain.
            return Commit(d, after, requestId, hash, "User", redo ? "Redo" : "Undo",
                Array.Empty<EditorOperation>(), false, revertsOperationId: entry.OperationId);
        });
    }

    private static CommitReceipt Commit(EditorDocument document, ProjectSnapshot after, string requestId,
        string hash, string actor, string kind, IReadOnlyList<EditorOperation> operations, bool history,
        Guid? operationId = null, Guid? revertsOperationId = null)
    {
        ProjectSnapshot before = document.Current;
        Guid operation = operationId ?? Guid.NewGuid();
        // Revision overflow throws OverflowException instead of wrapping.
        after = after with { Revision = checked(before.Revision + 1) };
        // All validation precedes mutation, so a failure leaves current state, stacks, events and
        // requests unchanged.
        EditorReducer.Validate(after);
        long cursor = document.Events.Count == 0
            ? 1 : checked(document.Events[^1].Cursor + 1);
        var receipt = new CommitReceipt(operation, after.Revision, cursor, requestId, hash);
        if (history)
        {
            // A new history entry invalidates every redo step.
            document.Undo.Add(new(operation, before, after, actor));
            document.Redo.Clear();
        }
        document.Current = after;
        DateTimeOffset now = DateTimeOffset.UtcNow;
        // Events store only operation type names; full operations go in the operation log as
        // clones.
        document.Events.Add(new(cursor, operation, after.Revision, actor, kind, now,
            operations.Select(o => o.GetType().Name).ToArray()));
        document.Operations.Add(new(operation, before.Revision, after.Revision, actor, kind,
            EditorProjectStore.Clone(operations.ToArray()), hash, now, revertsOperationId));
        // Dictionary.Add throws on a duplicate key, so callers must run Existing first.
        document.Requests.Add(requestId, receipt);
        return receipt;
    }

    /// <summary>
    /// Returns the earlier receipt for a matching replay, null for a fresh id, and throws if the id
    /// belongs to a proposal or was used with another payload.
    /// </summary>
    private static CommitReceipt? Existing(EditorDocument document, string requestId, string hash)
    {
        RequestId(requestId);
        if (document.ProposalRequests.ContainsKey(requestId))
            throw new EditorException("IDEMPOTENCY_CONFLICT",
                "This request identity was already used for a different command.");
        if (!document.Requests.TryGetValue(requestId, out CommitReceipt? receipt)) return null;
        if (receipt.PayloadHash != hash)
            throw new EditorException("IDEMPOTENCY_CONFLICT",
                "This request identity was already used for different changes.");
        return receipt;
    }

    /// <summary>
    /// Requires exact equality; neither older nor newer revisions are accepted.
    /// </summary>
    private static void Revision(EditorDocument document, long expected)
    {
        if (expected != document.Current.Revision)
            throw new EditorException("REVISION_CONFLICT",
                $"Assistant or editor is working from revision {expected}; project is now "
                + $"{document.Current.Revision}. Read the current project and review new changes.");
    }

    private static void RequestId(string requestId)
    {
        // A request id must hold a non-whitespace character and be at most 200 characters long.
        if (string.IsNullOrWhiteSpace(requestId) || requestId.Length > 200)
            throw new EditorException("IDEMPOTENCY_REQUIRED",
                "Use a unique request identity of at most 200 characters.");
    }

    private static EditorOperation[] Freeze(IReadOnlyList<EditorOperation> operations)
    {
        // Batches must hold 1 to 1,000 operations.
        if (operations.Count is < 1 or > 1000)
            throw new EditorException("INVALID_BATCH", "An edit batch must contain 1–1,000 operations.");
        EditorOperation[] result = EditorProjectStore.Clone(operations.ToArray());
        // The serialized clone must be at most 8,388,608 bytes in UTF-8 JSON.
        if (JsonSerializer.SerializeToUtf8Bytes(result, EditorProjectStore.Json).Length > 8 * 1024 * 1024)
            throw new EditorException("BATCH_TOO_LARGE", "An edit batch must be at most 8 MB.");
        return result;
    }

    /// <summary>
    /// Reviews and protections get their author overwritten. A cue keeps its origin only when it
    /// equals, by record equality, the existing cue with its id; otherwise it becomes Assistant.
    /// Other operations pass through unchanged.
    /// </summary>
    private static EditorOperation[] AssistantProvenance(ProjectSnapshot project, EditorOperation[] operations,
        string author)
    {
        if (string.IsNullOrWhiteSpace(author) || author.Length > 200)
            throw new EditorException("ASSISTANT_IDENTITY_REQUIRED",
                "Record the assistant responsible for this proposal.");
        return operations.Select(operation => operation switch
        {
            SetReview review => review with { Annotation = review.Annotation with { Author = author } },
            AddProtection protection => protection with { Protection = protection.Protection with { Author = author } },
            SetCue cue => cue with
            {
                Cue = cue.Cue with
                {
                    Origin = project.Cues.FirstOrDefault(existing => existing.Id == cue.Cue.Id) is { } current
                        && current == cue.Cue ? current.Origin : "Assistant",
                },
            },
            _ => operation,
        }).ToArray();
    }

    /// <summary>
    /// These records are hashed for idempotency; each includes the base revision so a retry at
    /// another revision conflicts.
    /// </summary>
    private sealed record ManualRequest(long Revision, string Actor, EditorOperation[] Operations);
    private sealed record ApplyRequest(Guid ProposalId, string ProposalHash);
    private sealed record HistoryRequest(long Revision, bool Redo);
    private sealed record CheckpointRequest(long Revision, string Name);
    private sealed record RestoreCheckpointRequest(long Revision, Guid CheckpointId);
    private sealed record ProposalRequest(long Revision, string Author, string Rationale,
        EditorOperation[] Operations);

    /// <summary>
    /// SingleOrDefault also throws if two stored proposals share an id.
    /// </summary>
    private static ProposalRecord Proposal(EditorDocument document, Guid id)
        => document.Proposals.SingleOrDefault(p => p.Proposal.Id == id)
           ?? throw new EditorException("PROPOSAL_MISSING", "That proposal was not found.");

    private static string ProposalHash(EditProposal proposal) => EditorProjectStore.Hash(proposal with { Hash = "" });

    private static void Integrity(EditProposal proposal)
    {
        if (ProposalHash(proposal) != proposal.Hash)
            throw new EditorException("PROPOSAL_DAMAGED",
                "The proposal contents no longer match its approval identity.");
    }

    /// <summary>
    /// Covers every clip id in either snapshot, sorted, and drops clips equal by record comparison.
    /// Added clips have null old fields and removed clips null new fields; the source name comes
    /// from the after snapshot, falling back to before.
    /// </summary>
    private static ProposalImpact[] Impact(ProjectSnapshot before, ProjectSnapshot after)
        => before.Clips.Select(c => c.Id).Union(after.Clips.Select(c => c.Id)).Order().Select(id =>
        {
            EditorClip? old = before.Clips.FirstOrDefault(c => c.Id == id);
            EditorClip? next = after.Clips.FirstOrDefault(c => c.Id == id);
            if (old == next) return null;
            EditorClip clip = next ?? old!;
            SourceReference source = after.Sources.FirstOrDefault(s => s.Id == clip.SourceId)
                ?? before.Sources.Single(s => s.Id == clip.SourceId);
            return new ProposalImpact(id, clip.Label, source.DisplayName,
                old?.TimelineStartFrame, next?.TimelineStartFrame,
                old?.SourceInFrame, next?.SourceInFrame,
                old?.SourceOutFrameExclusive, next?.SourceOutFrameExclusive,
                old?.TimelineDurationFrames, next?.TimelineDurationFrames);
        }).OfType<ProposalImpact>().ToArray();
}

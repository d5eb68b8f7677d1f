/*
 * Exercises the editor core end to end on a project file in a fresh temporary folder. The
 * constructor creates one project, and most tests then call Timeline to commit three clips as
 * revision 1. Every later commit passes the revision it expects, so each test counts revisions up
 * by one per successful call. Failures are checked by the string Code of the EditorException
 * raised, or by the FailureCode of a cue-trim plan, which fails without throwing.
 */
using SyvoDor.Editor.Core;
using Xunit;

namespace SyvoDor.Editor.Tests;

/// <summary>
/// The editor core's jobs through EditorEngine and EditorProjectStore, on a real project file.
/// </summary>
public sealed class CoreTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own folder and project file;
    /// Dispose deletes the folder recursively.
    /// </summary>
    private readonly string _directory = Directory.CreateTempSubdirectory("syvodor-core-").FullName;
    private readonly EditorEngine _engine;
    private readonly EditorProjectStore _store;
    private readonly ProjectSnapshot _created;
    /// <summary>
    /// The source every clip from Clip points at; its local path is never created on disk, so these
    /// tests never touch its file.
    /// </summary>
    private readonly SourceReference _source = new(Guid.NewGuid(), "beach.mp4", SourceKind.Video, "/media/beach.mp4", new string('A', 64), 1000);

    public CoreTests()
    {
        // The name is padded with spaces on purpose: CreatesAndReadsAProject expects it stored
        // trimmed, as "Holiday".
        _created = ProjectSnapshot.Create("  Holiday ");
        // The project file is named after the snapshot's Id with the .nmproject extension.
        _store = new EditorProjectStore(Path.Combine(_directory, _created.Id + ".nmproject"));
        _engine = new EditorEngine(_store);
        // Writes the project at revision 0; a second Create on the same store throws
        // PROJECT_EXISTS.
        _engine.Create(_created);
    }

    public void Dispose() => Directory.Delete(_directory, true);

    /// <summary>
    /// Reads the project afresh on every access, so after a SetTrack commit it returns the changed
    /// track; it picks the first of the two video tracks.
    /// </summary>
    private EditorTrack Video => _engine.Read().Tracks.First(t => t.Kind == TrackKind.Video);

    /// <summary>
    /// The source range is exclusive at its end and matches the timeline length: Clip(100, 100,
    /// 300) uses source frames 300..400 placed at timeline frames 100..200.
    /// </summary>
    private EditorClip Clip(long start, long length, long sourceIn = 0, string label = "") =>
        new(Guid.NewGuid(), _source.Id, Video.Id, sourceIn, sourceIn + length, start, length, label);

    /// <summary>Three touching clips on the first video track, committed as revision 1.</summary>
    private EditorClip[] Timeline()
    {
        // Timeline spans A 0..100, B 100..200 and C 200..300, cut from source frames 0..100,
        // 300..400 and 600..700.
        EditorClip[] clips = [Clip(0, 100, 0, "A"), Clip(100, 100, 300, "B"), Clip(200, 100, 600, "C")];
        // The source is added in the same commit ahead of the clips that refer to it; committing
        // at expected revision 0 produces revision 1.
        _engine.CommitManual(0, "timeline", [new AddSource(_source), .. clips.Select(c => new AddClip(c))]);
        return clips;
    }

    [Fact]
    public void CreatesAndReadsAProject()
    {
        var read = _engine.Read();
        Assert.Equal(_created.Id, read.Id);
        Assert.Equal("Holiday", read.Name);
        Assert.Equal(0, read.Revision);
        Assert.Equal([TrackKind.Video, TrackKind.Video, TrackKind.Music, TrackKind.SourceAudio], read.Tracks.Select(t => t.Kind));
        var error = Assert.Throws<EditorException>(() => _engine.Create(_created));
        Assert.Equal("PROJECT_EXISTS", error.Code);
    }

    [Fact]
    public void CommitsManualEditsOnceAndRefusesStaleOrReusedRequests()
    {
        var clips = Timeline();
        var receipt = _engine.CommitManual(1, "move-a", [new MoveClip(clips[2].Id, Video.Id, 400)]);
        Assert.Equal(2, receipt.Revision);
        // A retry of the same request id and payload returns the first receipt without committing.
        Assert.Equal(receipt, _engine.CommitManual(1, "move-a", [new MoveClip(clips[2].Id, Video.Id, 400)]));
        Assert.Equal(2, _engine.Read().Revision);
        Assert.Equal(400, _engine.Read().Clips.Single(c => c.Id == clips[2].Id).TimelineStartFrame);
        // The expected revision 1 is stale here too, yet the code is IDEMPOTENCY_CONFLICT: a
        // reused request id with a new payload is detected before the revision check.
        Assert.Equal("IDEMPOTENCY_CONFLICT", Assert.Throws<EditorException>(() =>
            _engine.CommitManual(1, "move-a", [new MoveClip(clips[2].Id, Video.Id, 500)])).Code);
        // A fresh request id at stale revision 1 (the project is at 2) is refused.
        Assert.Equal("REVISION_CONFLICT", Assert.Throws<EditorException>(() =>
            _engine.CommitManual(1, "move-b", [new MoveClip(clips[2].Id, Video.Id, 500)])).Code);
        // Moving B to start at frame 50 would put it over A's frames 0..100 on the same track.
        Assert.Equal("TRACK_OVERLAP", Assert.Throws<EditorException>(() =>
            _engine.CommitManual(2, "overlap", [new MoveClip(clips[1].Id, Video.Id, 50)])).Code);
        // Changes(n) returns the events after revision n, so cursor 1 yields only the move commit;
        // cursor 9 lies past the current revision 2 and is refused.
        var page = _engine.Changes(1);
        Assert.Equal(["Manual"], page.Events.Select(e => e.Kind));
        Assert.Equal("INVALID_CURSOR", Assert.Throws<EditorException>(() => _engine.Changes(9)).Code);
    }

    [Fact]
    public void ProposalsNeedApprovalOfTheExactHashBeforeTheyApply()
    {
        var clips = Timeline();
        // Trimming A to source 10..100 leaves 90 frames, the AfterDuration seen in the impact;
        // repeating request id "p-1" returns the same proposal instead of a new one.
        var proposal = _engine.CreateProposal(1, [new TrimClip(clips[0].Id, 10, 100)], "Tighten the opening", "Agent", "p-1");
        Assert.Equal(proposal.Id, _engine.CreateProposal(1, [new TrimClip(clips[0].Id, 10, 100)], "Tighten the opening", "Agent", "p-1").Id);
        Assert.Equal(90, Assert.Single(proposal.Impact).AfterDuration);
        // Applying before and after approval is in AgentSessionTests, through the agent session.
        Assert.Equal("APPROVAL_MISMATCH", Assert.Throws<EditorException>(() => _engine.ApproveProposal(proposal.Id, new string('0', 64), "Ana")).Code);

        // No request id is given here, and the proposal is rejected with a reason.
        var other = _engine.CreateProposal(1, [new RemoveClip(clips[1].Id)], "Drop B");
        _engine.RejectProposal(other.Id, "Keep B");
        var rejected = _engine.ReadProposals().Single(p => p.Proposal.Id == other.Id);
        Assert.Equal(("Rejected", "Keep B"), (rejected.Status, rejected.RejectionReason));
        // A rejected proposal stays closed even when approved with its own hash.
        Assert.Equal("PROPOSAL_CLOSED", Assert.Throws<EditorException>(() => _engine.ApproveProposal(other.Id, other.Hash, "Ana")).Code);
    }

    [Fact]
    public void SplitsRemovesRestoresAndStylesClipsAndALockedTrackRefusesEdits()
    {
        var clips = Timeline();
        Guid left = Guid.NewGuid(), right = Guid.NewGuid();
        // Splitting A at frame 40 gives a left piece on source 0..40 and a right piece on source
        // 40..100 starting at timeline frame 40; the unsplit A is kept as a removed moment.
        _engine.CommitManual(1, "split", [new SplitClip(clips[0].Id, 40, left, right)]);
        var split = _engine.Read();
        var (l, r) = (split.Clips.Single(c => c.Id == left), split.Clips.Single(c => c.Id == right));
        Assert.Equal((0L, 40L, 40L, 100L, 40L), (l.SourceInFrame, l.SourceOutFrameExclusive, r.SourceInFrame, r.SourceOutFrameExclusive, r.TimelineStartFrame));
        Assert.Equal(clips[0].Id, Assert.Single(split.RemovedMoments).Clip.Id);

        _engine.CommitManual(2, "remove", [new RemoveClip(clips[1].Id)]);
        var moment = _engine.Read().RemovedMoments.Single(r => r.Clip.Id == clips[1].Id);
        // Restoring brings back a clip equal to the original record and uses up the moment, so
        // restoring it again fails with REMOVED_MOMENT_MISSING.
        _engine.CommitManual(3, "restore", [new RestoreClip(moment.Id)]);
        Assert.Equal(clips[1], _engine.Read().Clips.Single(c => c.Id == clips[1].Id));
        Assert.Equal("REMOVED_MOMENT_MISSING", Assert.Throws<EditorException>(() => _engine.CommitManual(4, "restore-2", [new RestoreClip(moment.Id)])).Code);

        var style = new SetClipStyle(clips[2].Id, new ClipAppearance(Opacity: .5, FadeInFrames: 10), new ClipAudio(true, .5));
        _engine.CommitManual(4, "style", [style]);
        var styled = _engine.Read().Clips.Single(c => c.Id == clips[2].Id);
        Assert.Equal((style.Appearance, style.Audio), (styled.Appearance, styled.Audio));

        var locked = Video with { Muted = true, Solo = true, Locked = true };
        _engine.CommitManual(5, "lock", [new SetTrack(locked)]);
        Assert.Equal(locked, Video);
        // The locked track refuses a move onto it.
        Assert.Equal("TRACK_LOCKED", Assert.Throws<EditorException>(() => _engine.CommitManual(6, "move", [new MoveClip(clips[2].Id, locked.Id, 400)])).Code);
    }

    [Fact]
    public void AProtectionRefusesATrimInsideItCuesUnbindTheBriefIsTheUsersAndSourcesRelink()
    {
        var clips = Timeline();
        // Protects source frames 20..60 of the shared source; trimming A to start at 30 would drop
        // frames 20..30 inside that span.
        _engine.CommitManual(1, "protect", [new AddProtection(new SourceProtection(Guid.NewGuid(), _source.Id, 20, 60, "Gesture", "User"))]);
        Assert.Equal("PROTECTED_MOMENT", Assert.Throws<EditorException>(() => _engine.CommitManual(2, "trim", [new TrimClip(clips[0].Id, 30, 100)])).Code);

        var cue = new MusicCue(Guid.NewGuid(), 100, "Drop");
        var binding = new CueBinding(Guid.NewGuid(), cue.Id, clips[1].Id, CueAnchor.ClipStart);
        // A cue and its binding are set in one commit; after removing the binding, a second
        // removal of the same binding is refused.
        _engine.CommitManual(2, "cue", [new SetCue(cue), new SetCueBinding(binding)]);
        _engine.CommitManual(3, "unbind", [new RemoveCueBinding(binding.Id)]);
        Assert.Empty(_engine.Read().CueBindings);
        Assert.Equal("CUE_BINDING_MISSING", Assert.Throws<EditorException>(() => _engine.CommitManual(4, "unbind-2", [new RemoveCueBinding(binding.Id)])).Code);

        _engine.CommitManual(4, "brief", [new SetBrief("Keep the drop on the beat.")]);
        Assert.Equal("Keep the drop on the beat.", _engine.Read().Brief);
        // Only the person in the editor writes the brief; an assistant can't propose it.
        Assert.Equal("UNSUPPORTED_OPERATION", Assert.Throws<EditorException>(() => _engine.CreateProposal(5, [new SetBrief("Faster")], "Pace")).Code);

        // A moved original relinks to its new place; a file with other content is refused.
        var original = Path.Combine(_directory, "take.mp4");
        File.WriteAllText(original, "take one");
        // The test file is registered by its content hash, which RelinkSource must then match.
        var take = EditorEngine.RegisterLocalSource(original, SourceKind.Video, 100);
        _engine.CommitManual(5, "take", [new AddSource(take)]);
        var moved = Path.Combine(_directory, "moved.mp4");
        File.Move(original, moved);
        // Relinking succeeds because the moved file still has the registered content.
        _engine.CommitManual(6, "relink", [new RelinkSource(take.Id, moved, take.Sha256)]);
        Assert.Equal(moved, _engine.Read().Sources.Single(s => s.Id == take.Id).LocalPath);
        // A new file at the old path with different content fails the hash check, so relinking to
        // it throws SOURCE_CHANGED.
        File.WriteAllText(original, "take two");
        Assert.Equal("SOURCE_CHANGED", Assert.Throws<EditorException>(() => _engine.CommitManual(7, "relink-2", [new RelinkSource(take.Id, original, take.Sha256)])).Code);
    }

    [Fact]
    public void SavesAndRestoresCheckpoints()
    {
        var clips = Timeline();
        // Saving again with request id "save-1" returns the same checkpoint rather than a second
        // one.
        var checkpoint = _engine.SaveCheckpoint(1, "Rough cut", "save-1");
        Assert.Equal(checkpoint.Id, _engine.SaveCheckpoint(1, "Rough cut", "save-1").Id);
        _engine.CommitManual(2, "remove", [new RemoveClip(clips[0].Id)]);
        // Restoring commits a new revision rather than rewinding: revision 3 becomes 4, and A,
        // removed at revision 3, is back among three clips.
        _engine.RestoreCheckpoint(3, checkpoint.Id, "restore-1");
        var restored = _engine.Read();
        Assert.Equal(4, restored.Revision);
        Assert.Equal(3, restored.Clips.Length);
        Assert.Equal("CHECKPOINT_MISSING", Assert.Throws<EditorException>(() => _engine.RestoreCheckpoint(4, Guid.NewGuid(), "restore-2")).Code);
        // A name that is only whitespace counts as missing.
        Assert.Equal("CHECKPOINT_NAME_REQUIRED", Assert.Throws<EditorException>(() => _engine.SaveCheckpoint(4, " ", "save-2")).Code);
    }

    [Fact]
    public void RecoversTheEarlierSavedVersionAfterDamage()
    {
        Timeline();
        // Overwrites the main project file with invalid JSON; its .bak copy is left untouched.
        File.WriteAllText(_store.FilePath, "{ damaged");
        Assert.Equal("PROJECT_DAMAGED", Assert.Throws<EditorException>(() => _engine.Read()).Code);
        var recovered = _store.RecoverBackup();
        // The backup held revision 0; recovery commits it as the next revision.
        Assert.Equal(1, recovered.Revision);
        Assert.Equal(1, _engine.Read().Revision);
        Assert.Equal("Recovery", _engine.Changes(0).Events.Single().Kind);
        // The damaged file is kept aside as exactly one *.recovery file in the folder.
        Assert.Single(Directory.GetFiles(_directory, "*.recovery"));
    }

    [Fact]
    public void RecoveryRefusesWithoutABackup()
    {
        // The store keeps its backup beside the project file with a .bak suffix; with it deleted,
        // there is nothing to recover.
        File.Delete(_store.FilePath + ".bak");
        Assert.Equal("RECOVERY_UNAVAILABLE", Assert.Throws<EditorException>(() => _store.RecoverBackup()).Code);
    }

    [Fact]
    public void PlansACueTrimThatKeepsTheHardEntranceFixed()
    {
        var clips = Timeline();
        var cue = new MusicCue(Guid.NewGuid(), 200, "Drop");
        // A hard binding pins C's start to the cue at frame 200, where C already begins.
        var binding = new CueBinding(Guid.NewGuid(), cue.Id, clips[2].Id, CueAnchor.ClipStart, CueStrength.Hard);
        _engine.CommitManual(1, "cue", [new SetCue(cue), new SetCueBinding(binding)]);

        // Asks to lengthen A by 20 frames with B as the only donor, so that C's bound start does
        // not move.
        var plan = _engine.PlanCueTrim(2, new CueTrimPlanRequest(clips[0].Id, 20, binding.Id, [clips[1].Id]));
        Assert.True(plan.CanApply, plan.FailureCode);
        Assert.Equal(20, plan.FundedFrames);
        // B gives up the 20 frames that A gains, so A ends at 120 while C still starts at 200 and
        // the binding stays satisfied.
        Assert.Equal(20, Assert.Single(plan.DonorTrims).TimelineFramesLost);
        _engine.CommitManual(2, "apply-plan", plan.Operations);
        var after = _engine.Read();
        Assert.Equal(120, after.Clips.Single(c => c.Id == clips[0].Id).TimelineDurationFrames);
        Assert.Equal(200, after.Clips.Single(c => c.Id == clips[2].Id).TimelineStartFrame);
        Assert.True(_engine.EvaluateCueBindings().Single().Satisfied);

        // The boundary clip itself may not donate, and a soft binding is not a fixed entrance.
        Assert.Equal("INVALID_DONOR_SELECTION", _engine.PlanCueTrim(3, new CueTrimPlanRequest(clips[0].Id, 5, binding.Id, [clips[2].Id])).FailureCode);
        _engine.CommitManual(3, "soften", [new SetCueBinding(binding with { Strength = CueStrength.Soft })]);
        // Once the binding is soft there is no fixed entrance to fund against, and the plan fails
        // with UNSUPPORTED_DONOR_BOUNDARY.
        Assert.Equal("UNSUPPORTED_DONOR_BOUNDARY", _engine.PlanCueTrim(4, new CueTrimPlanRequest(clips[0].Id, 5, binding.Id, [clips[1].Id])).FailureCode);
    }
}

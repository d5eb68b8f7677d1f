/*
 * Runs EditorAgentSession against a real project under a temporary root. The constructor stores a
 * project, registers a 50-frame video and a one-frame still, and commits both with one clip at
 * base revision 0, so every test starts at revision 1. Each test issues a grant through
 * EditorConnectionAccess.Enable, passes its token to a new session, and builds requests from Ask
 * with only the fields its command needs. Run casts a served result to the command's answer type,
 * while ServeAsync is used where a refusal is expected and its Code is checked. Effects are
 * confirmed by reading the same engine directly.
 */
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Connector.StatusEndpoint;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using SyvoDor.Stubs;
using Xunit;

namespace SyvoDor.Editor.Tests;

/// <summary>
/// The agent connection's session through the real engine, store, grants, FFmpeg and the status
/// endpoint stand-in, on a project holding one two-second clip the fixture made.
/// </summary>
public sealed class AgentSessionTests : IClassFixture<MediaFixture>, IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-agent-").FullName;
    private readonly ProjectSnapshot _project = ProjectSnapshot.Create("Agent", MediaFixture.Settings);
    private readonly EditorEngine _engine;
    private readonly SourceReference _source;
    private readonly SourceReference _still;
    private readonly EditorClip _clip;

    public AgentSessionTests(MediaFixture media)
    {
        _engine = new(new EditorProjectStore(EditorConnectionAccess.ProjectPath(_root, _project.Id)));
        _engine.Create(_project);
        // Registered as 50 frames with audio; the clip below covers all 50, which is why the
        // export reports 50 frames.
        _source = EditorEngine.RegisterLocalSource(media.Video, SourceKind.Video, 50, hasAudio: true);
        // An image counts as one frame, so frame 0 is the only frame inspect can ask of it.
        _still = EditorEngine.RegisterLocalSource(media.Still, SourceKind.Image, 1);
        // Starts on the first track at timeline frame 0 with its source in at 0; the trim below
        // moves that in point to 10.
        _clip = new(Guid.NewGuid(), _source.Id, _project.Tracks[0].Id, 0, 50, 0, 50, "Whole", Audio: new ClipAudio(true));
        // Committed against base revision 0, this brings the project to revision 1, the base every
        // request below names.
        _engine.CommitManual(0, "timeline", [new AddSource(_source), new AddSource(_still), new AddClip(_clip)]);
    }

    /// <summary>
    /// Deletes the whole root, so the project, grants, jobs and artifacts each test wrote go with
    /// it.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Every call issues a new grant for the project and hands its token to the session; tests pass
    /// the permissions their commands need, and the default is the value cast from 0xFF.
    /// </summary>
    private EditorAgentSession Session(EditorPermissions permissions = (EditorPermissions)0xFF) =>
        new(_root, _project.Id, EditorConnectionAccess.Enable(_root, _project.Id, permissions));

    private static EditorAgentRequest Ask(string command) => new(EditorAgentSession.Protocol, command);

    /// <summary>
    /// Casts the result of RunAsync to the type the command answers with; where a refusal is
    /// expected, tests call ServeAsync and read its Code instead.
    /// </summary>
    private static async Task<T> Run<T>(EditorAgentSession session, EditorAgentRequest request) => (T)(await session.RunAsync(request))!;

    [Fact]
    public async Task ReadsTheSnapshotItsChangesAndTheEditorsContext()
    {
        var session = Session(EditorPermissions.Read);
        // Revision 1 is the constructor's commit, and its single Manual event is the only change
        // read-changes reports.
        Assert.Equal(1, (await Run<ProjectSnapshot>(session, Ask("read-snapshot"))).Revision);
        Assert.Equal(["Manual"], (await Run<ChangePage>(session, Ask("read-changes"))).Events.Select(e => e.Kind));
        // The context names the project's current revision 1, the clip as selected and playhead
        // frame 12, so read-context reports it active with both.
        new EditorSessionContextStore(_root).Write(new(_project.Id, Guid.NewGuid(), 1, 1, _clip.Id, 12, "timeline", true, DateTimeOffset.UtcNow));
        var context = await Run<EditorSessionContextView>(session, Ask("read-context"));
        Assert.True(context.Active);
        Assert.Equal((_clip.Id, 12L), (context.SelectedClipId, context.PlayheadFrame));
    }

    [Fact]
    public async Task ProposesComparesAndAppliesOnlyAfterTheHumanApproves()
    {
        var session = Session();
        // Proposing only records the trim of the clip's source to frames 10 to 50; the project
        // stays at revision 1 until apply-approved.
        var proposal = await Run<EditProposal>(session, Ask("propose") with
        {
            BaseRevision = 1, RequestId = "trim-1", Rationale = "Tighter opening", Operations = [new TrimClip(_clip.Id, 10, 50)],
        });
        var comparison = await Run<RenderedComparison>(session, Ask("compare") with { ProposalId = proposal.Id, StartFrame = 0, EndFrameExclusive = 10, ContextFrames = 5 });
        // Frames 0 to 10 with 5 frames of context give 0 to 15: the end grows by 5 while the start
        // stays at 0 rather than going to -5.
        Assert.Equal(new ProjectFrameRange(0, 15), comparison.Window);
        var apply = Ask("apply-approved") with { ProposalId = proposal.Id, RequestId = "apply-1" };
        // The same request is refused here and served after approval, so apply-approved checks the
        // approval each time it is served.
        Assert.Equal("APPROVAL_REQUIRED", (await session.ServeAsync(apply)).Code);
        // The approval is made on the engine, outside the session, with the hash the proposal came
        // back with.
        _engine.ApproveProposal(proposal.Id, proposal.Hash, "Ana");
        // Applying commits revision 2, and the clip's source in frame becomes 10 as the trim
        // asked.
        Assert.Equal(2, (await Run<CommitReceipt>(session, apply)).Revision);
        Assert.Equal(10, _engine.Read().Clips.Single().SourceInFrame);
        // Once applied, the proposal can no longer be rejected.
        Assert.Equal("PROPOSAL_APPLIED", Assert.Throws<EditorException>(() => _engine.RejectProposal(proposal.Id)).Code);
    }

    [Fact]
    public async Task UndoesAndRedoes()
    {
        var session = Session(EditorPermissions.Undo);
        // Undo from revision 1 takes back the constructor's commit, so revision 2 has no clips.
        await Run<CommitReceipt>(session, Ask("undo") with { BaseRevision = 1, RequestId = "undo-1" });
        Assert.Empty(_engine.Read().Clips);
        // The only commit has been undone, so a second undo is refused.
        Assert.Equal("NOTHING_TO_UNDO", (await session.ServeAsync(Ask("undo") with { BaseRevision = 2, RequestId = "undo-2" })).Code);
        // Redo from revision 2 restores the clip as revision 3; undo and redo each add a revision
        // rather than moving back through old ones.
        Assert.Equal(3, (await Run<CommitReceipt>(session, Ask("redo") with { BaseRevision = 2, RequestId = "redo-1" })).Revision);
        Assert.Single(_engine.Read().Clips);
        // With the one undone commit redone, redo has nothing left.
        Assert.Equal("NOTHING_TO_REDO", (await session.ServeAsync(Ask("redo") with { BaseRevision = 3, RequestId = "redo-2" })).Code);
    }

    [Fact]
    public async Task ExportsAndRendersTheJobToCompleted()
    {
        var session = Session(EditorPermissions.Render);
        var export = Ask("export") with { BaseRevision = 1, RequestId = "export-1", Preset = "review" };
        // Run answers once the job is Completed: fraction 1.0 over the clip's 50 frames, with the
        // file at outbox/<project>/<job id>.mp4 under the root.
        var done = await Run<EditorExportStatus>(session, export);
        Assert.Equal(("Completed", 1.0, 50L), (done.Status, done.Fraction, done.FrameCount));
        Assert.True(File.Exists(Path.Combine(_root, "outbox", _project.Id.ToString("D"), done.JobId + ".mp4")));
        // Resending the request answers from the verified delivery instead of rendering again.
        Assert.Equal(done.OutputSha256, (await Run<EditorExportStatus>(session, export)).OutputSha256);
        // export-status looks the finished job up by its id alone.
        Assert.Equal("Completed", (await Run<EditorExportStatus>(session, Ask("export-status") with { JobId = done.JobId })).Status);
        // Once the project has moved on, the resent request still answers from its finished job;
        // a new request for the old revision is refused.
        _engine.CommitManual(1, "trim", [new TrimClip(_clip.Id, 10, 50)]);
        // The project is now at revision 2 after the trim, yet the resent request still gets the
        // job it started.
        var resent = await Run<EditorExportStatus>(session, export);
        Assert.Equal((done.JobId, "Completed", done.OutputSha256), (resent.JobId, resent.Status, resent.OutputSha256));
        // export-2 is a new request, and its base revision 1 is behind the project's revision 2.
        Assert.Equal("REVISION_CONFLICT", (await session.ServeAsync(export with { RequestId = "export-2" })).Code);
    }

    [Fact]
    public async Task InspectsASourceThenDeliversTheArtifact()
    {
        var session = Session(EditorPermissions.InspectMedia | EditorPermissions.DeliverMedia);
        // A frame of the video and the still's only frame are both delivered back.
        foreach (var (source, frame) in new[] { (_source, 10L), (_still, 0L) })
        {
            // Asks for the single frame from frame to frame + 1, with MaxDimension 160.
            var artifact = await Run<EditorInspectionArtifact>(session, Ask("inspect") with
            {
                SourceId = source.Id, InFrame = frame, OutFrameExclusive = frame + 1, InspectionKind = "frame", MaxDimension = 160,
            });
            var content = await Run<EditorArtifactContent>(session, Ask("read-artifact") with { ArtifactId = artifact.ArtifactId });
            // The data decoded from Base64 must be exactly the byte length the artifact recorded,
            // for the video frame and the still alike.
            Assert.Equal(("image/png", artifact.ByteLength), (content.Artifact.MimeType, (long)Convert.FromBase64String(content.Data).Length));
        }
        // An id that no inspect call published is refused.
        Assert.Equal("INSPECTION_ARTIFACT_UNAVAILABLE", (await session.ServeAsync(Ask("read-artifact") with { ArtifactId = new string('0', 64) })).Code);
    }

    [Fact]
    public async Task ReportsProgressToTheStatusEndpointStandIn()
    {
        const string token = "nts1_0123456789abcdefghijklmnopqrstuvwxyzABCDEFG";
        // Port 0 leaves the choice of port to the server.
        await using var server = await StatusEndpointServer.StartAsync(token, port: 0);
        var task = Guid.NewGuid().ToString("D");
        // The settings below name this environment variable rather than hold the token, so it is
        // set to the token the server expects.
        Environment.SetEnvironmentVariable("SYVODOR_TEST_STATUS_TOKEN", token);
        StatusEndpointConfiguration.Save(_root, _project.Id, new(true, "https://localhost", task, "rough-cut", "SYVODOR_TEST_STATUS_TOKEN"));
        // StatusHandler routes the session's deliveries to the server's handler.
        var session = new EditorAgentSession(_root, _project.Id, EditorConnectionAccess.Enable(_root, _project.Id, EditorPermissions.ReportProgress))
        {
            StatusHandler = server.Handler,
        };
        foreach (var (id, status) in new[] { ("r1", "investigating"), ("r2", "implemented") })
            Assert.Equal("Accepted", (await Run<StatusDelivery>(session, Ask("report-progress") with { RequestId = id, Progress = new(status, "Now " + status) })).State);
        // Each accepted report raises the task's aggregate revision by one, so the two reports
        // read back as 1 and 2.
        Assert.Equal([1, 2], server.Events(task).Select(e => e.GetProperty("aggregate_revision").GetInt32()));
    }

    [Fact]
    public async Task RefusesAWrongTokenAMissingPermissionAndUnknownRequests()
    {
        var reader = Session(EditorPermissions.Read);
        // A token made up here rather than returned by Enable.
        var stranger = new EditorAgentSession(_root, _project.Id, new string('0', 64));
        Assert.Equal("ACCESS_DENIED", (await stranger.ServeAsync(Ask("read-snapshot"))).Code);
        // A Read grant is refused undo, and that refusal leaves the project at revision 1.
        Assert.Equal("ACCESS_DENIED", (await reader.ServeAsync(Ask("undo") with { BaseRevision = 1, RequestId = "undo-1" })).Code);
        Assert.Equal(1, _engine.Read().Revision);
        Assert.Equal("UNKNOWN_COMMAND", (await reader.ServeAsync(Ask("delete-project"))).Code);
        Assert.Equal("PROTOCOL_UNSUPPORTED", (await reader.ServeAsync(Ask("read-snapshot") with { Protocol = 2 })).Code);
        // plan-cue-trim is a known command, so its empty request fails on a missing field rather
        // than as unknown.
        Assert.Equal("FIELD_REQUIRED", (await reader.ServeAsync(Ask("plan-cue-trim"))).Code);
    }
}

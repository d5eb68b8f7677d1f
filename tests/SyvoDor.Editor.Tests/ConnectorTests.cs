/*
 * Exercises the connector's file-backed services under a temporary root, with the media fixture's
 * FFmpeg-backed engine where sources must be verified. Plan import writes a manifest through
 * ManifestAsync, reads it into a report, and commits that report, given the report's own hash, as
 * a new project at EditorConnectionAccess.ProjectPath. LegacyPlan builds the JSON, CSV and XML
 * files the legacy adapter reads. Export jobs, session context, grants and status endpoint
 * settings are each checked on their own, over a fresh project from NewProject or a bare context
 * id. Each instance gets its own root, deleted in Dispose.
 */
using System.Text.Json;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Connector.StatusEndpoint;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using Xunit;

namespace SyvoDor.Editor.Tests;

/// <summary>
/// The connector's jobs: plan import, export jobs, session context, agent grants and status endpoint
/// settings (inspection artifacts are published and read through the session in AgentSessionTests).
/// </summary>
public sealed class ConnectorTests(MediaFixture media) : IClassFixture<MediaFixture>, IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-connector-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Stores a new project where jobs, grants and context look for it, and returns it at the
    /// revision Create gave it.
    /// </summary>
    private void NewProject(out ProjectSnapshot project)
    {
        project = ProjectSnapshot.Create("Connected", MediaFixture.Settings);
        new EditorEngine(new EditorProjectStore(EditorConnectionAccess.ProjectPath(_root, project.Id))).Create(project);
    }

    /// <summary>
    /// Always writes the same plan.json under the root, so a later call replaces the file an
    /// earlier report was read from; change alters the manifest before it is serialized with the
    /// session's JSON options.
    /// </summary>
    private async Task<string> ManifestAsync(Func<EditorImportManifest, EditorImportManifest>? change = null)
    {
        using var engine = media.Engine(Path.Combine(_root, "cache"));
        // Registering the fixture video yields the hash and duration the manifest must quote for
        // its source to verify.
        var source = await engine.RegisterSourceAsync(media.Video, MediaFixture.Settings);
        // shot-1 puts source frames 0 to 20 at timeline frame 0 for 20 frames, shot-2 spreads
        // source 30 to 50 over 40 frames from frame 20, and the 25-frame title follows at 60; the
        // cue at frame 20 is bound to shot-2's start.
        var manifest = new EditorImportManifest("syvodor-edit-plan", 1, "Trip", "r1", "Trip cut", MediaFixture.Settings,
            [new ImportSource("clip", media.Video, source.Sha256, SourceKind.Video, source.DurationFrames, "A001"),
             new ImportSource("title", "", "", SourceKind.Title, 25, "T1", "End card", "The end")],
            [new ImportTrack("v1", "Video 1", TrackKind.Video), new ImportTrack("music", "Music", TrackKind.Music)],
            [new ImportOccurrence("shot-1", "clip", "v1", 0, 20, 0, 20, "E1", "Opening", Review: new ImportReview(ReviewDecision.Keeper)),
             new ImportOccurrence("shot-2", "clip", "v1", 30, 50, 20, 40, "E2", "Slow", Review: new ImportReview(ReviewDecision.Unreviewed)),
             new ImportOccurrence("end", "title", "v1", 0, 25, 60, 25, "T1", "End card")],
            Cues: [new ImportCue("drop", 20, "Drop")],
            CueBindings: [new ImportCueBinding("bind", "drop", "shot-2", CueAnchor.ClipStart)]);
        var path = Path.Combine(_root, "plan.json");
        File.WriteAllText(path, JsonSerializer.Serialize((change ?? (m => m))(manifest), EditorAgentSession.Json));
        return path;
    }

    [Fact]
    public async Task ImportsAPlanAndCommitsItAsANewProject()
    {
        var path = await ManifestAsync();
        using var engine = media.Engine(Path.Combine(_root, "cache"));
        var importer = new EditorPlanImporter(engine);
        // The issue messages are the failure text, so a plan that cannot commit shows why.
        var report = await importer.ReadAsync(path);
        Assert.True(report.CanCommit, string.Join("; ", report.Issues.Select(i => i.Message)));
        // Reading an unchanged plan again yields the same report hash.
        Assert.Equal(report.ReportHash, (await importer.ReadAsync(path)).ReportHash);
        Assert.All(report.Sources, s => Assert.True(s.Verified));
        Assert.Equal(new Rational(1, 1), report.Occurrences[0].Speed);
        // shot-2 covers 20 source frames over 40 timeline frames, giving speed 1/2; shot-1 maps 20
        // to 20 at 1/1.
        Assert.Equal(new Rational(1, 2), report.Occurrences[1].Speed);

        // The commit takes the report together with the hash it is approved under and creates the
        // project under the root.
        var created = await importer.CommitAsync(report, report.ReportHash, _root);
        var saved = new EditorEngine(new EditorProjectStore(EditorConnectionAccess.ProjectPath(_root, report.ProjectId))).Read();
        // The three occurrences become three clips, and the one binding becomes one cue binding.
        Assert.Equal((created.Id, "Trip cut", 3, 1), (saved.Id, saved.Name, saved.Clips.Length, saved.CueBindings.Length));
        Assert.Equal(ReviewDecision.Keeper, saved.Annotations.Single(a => a.ClipId == report.Occurrences[0].ClipId).Decision);
        // Provenance keeps the occurrence keys in manifest order.
        Assert.Equal(["shot-1", "shot-2", "end"], saved.ImportProvenance!.Occurrences.Select(o => o.OccurrenceKey));
        // Any hash other than the report's own is refused.
        Assert.Equal("IMPORT_REVIEW_REQUIRED", (await Assert.ThrowsAsync<EditorException>(() => importer.CommitAsync(report, "stale", _root))).Code);
    }

    [Fact]
    public async Task ImportReportsChangedSourcesAndRefusesBadManifests()
    {
        using var engine = media.Engine(Path.Combine(_root, "cache"));
        var importer = new EditorPlanImporter(engine);
        // Replacing the video's recorded hash yields a report rather than an exception: it cannot
        // commit, has no snapshot and carries a single issue.
        var changed = await importer.ReadAsync(await ManifestAsync(m => m with { Sources = [m.Sources[0] with { Sha256 = new string('0', 64) }, m.Sources[1]] }));
        Assert.False(changed.CanCommit);
        Assert.Null(changed.Snapshot);
        Assert.Equal("SOURCE_CHANGED", changed.Issues.Single().Code);

        // Starting shot-1 at 5 makes it cover 5 to 25 on v1, running into shot-2 from 20; that
        // overlap is the plan's only issue.
        var broken = await importer.ReadAsync(await ManifestAsync(m => m with { Occurrences = [m.Occurrences[0] with { TimelineStartFrame = 5 }, .. m.Occurrences[1..]] }));
        Assert.Equal("TRACK_OVERLAP", Assert.Single(broken.Issues).Code);

        // Track keys must be unique; a duplicate throws instead of becoming a report issue.
        var duplicateKey = await ManifestAsync(m => m with { Tracks = [m.Tracks[0], m.Tracks[1] with { Key = "v1" }] });
        Assert.Equal("IMPORT_KEY_INVALID", (await Assert.ThrowsAsync<EditorException>(() => importer.ReadAsync(duplicateKey))).Code);

        var oversized = Path.Combine(_root, "huge.json");
        // One byte past MaximumManifestBytes is enough for the file to be refused.
        File.WriteAllBytes(oversized, new byte[EditorPlanImporter.MaximumManifestBytes + 1]);
        Assert.Equal("IMPORT_TOO_LARGE", (await Assert.ThrowsAsync<EditorException>(() => importer.ReadAsync(oversized))).Code);

        // A reference key the plan leaves out is a missing reference, like one it does not define.
        var unnamed = await importer.ReadAsync(await ManifestAsync(m => m with
        {
            Occurrences = [m.Occurrences[0] with { SourceKey = null! }, m.Occurrences[1], m.Occurrences[2] with { TrackKey = null! }],
            Protections = [new ImportProtection("keep", null!, 0, 10, "Hold")],
            CueBindings = [m.CueBindings![0] with { CueKey = null! }],
        }));
        // shot-2 keeps both keys and is the only occurrence absent; issues come in the order
        // occurrences, protections, cue bindings.
        Assert.Equal(["shot-1", "end", "keep", "bind"], unnamed.Issues.Select(i => i.Subject));
        Assert.All(unnamed.Issues, i => Assert.Equal("IMPORT_REFERENCE_MISSING", i.Code));

        var unknown = Path.Combine(_root, "other.json");
        // The known format at version 2 is refused by its version.
        File.WriteAllText(unknown, """{"format":"syvodor-edit-plan","version":2}""");
        Assert.Equal("IMPORT_VERSION_UNSUPPORTED", (await Assert.ThrowsAsync<EditorException>(() => importer.ReadAsync(unknown))).Code);
    }

    [Fact]
    public async Task CommitRefusesAReportWhosePlanChangedSinceItWasRead()
    {
        using var engine = media.Engine(Path.Combine(_root, "cache"));
        var importer = new EditorPlanImporter(engine);
        var report = await importer.ReadAsync(await ManifestAsync());
        // Rewrites the same plan.json with another name after the report was read.
        await ManifestAsync(m => m with { Name = "Another cut" });
        Assert.Equal("IMPORT_REVIEW_STALE", (await Assert.ThrowsAsync<EditorException>(() => importer.CommitAsync(report, report.ReportHash, _root))).Code);
        // The refused commit leaves no project file behind.
        Assert.False(File.Exists(EditorConnectionAccess.ProjectPath(_root, report.ProjectId)));
    }

    [Fact]
    public async Task ImportsTheLegacyV58PlanThroughItsAdapter()
    {
        var music = Path.Combine(_root, "music.wav");
        // Renders a two-second 220 Hz stereo tone at 48 kHz as the soundtrack file.
        MediaFixture.Ffmpeg("-f", "lavfi", "-i", "sine=frequency=220:duration=2:sample_rate=48000", "-ac", "2", music);
        var plan = LegacyPlan(media.Video, music);
        using var engine = media.Engine(Path.Combine(_root, "cache"));
        var importer = new EditorPlanImporter(engine);
        var report = await importer.ReadAsync(plan);
        Assert.True(report.CanCommit, string.Join("; ", report.Issues.Select(i => i.Message)));
        // 70 shots from the JSON plus the one soundtrack from the XML make 71 occurrences.
        Assert.Equal(71, report.Occurrences.Length);

        var created = await importer.CommitAsync(report, report.ReportHash, _root);
        var saved = new EditorEngine(new EditorProjectStore(EditorConnectionAccess.ProjectPath(_root, created.Id))).Read();
        Assert.Equal(("Vanishing Moments", "V58"), (saved.ImportProvenance!.PlanIdentity, saved.ImportProvenance.PlanRevision));
        // The video is registered as a video source and the music as an audio source.
        Assert.Equal([SourceKind.Video, SourceKind.Audio], saved.Sources.Select(s => s.Kind));
        var track = saved.Tracks.ToDictionary(t => t.Id, t => t.Kind);
        // The 70 shots land on video tracks and the soundtrack on a music track.
        Assert.Equal((70, 1), (saved.Clips.Count(c => track[c.TrackId] == TrackKind.Video), saved.Clips.Count(c => track[c.TrackId] == TrackKind.Music)));
        // 70 shots of 10 frames each, running from 0 to 700, set the saved duration.
        Assert.Equal(700, saved.DurationFrames);

        // The adapter takes only that plan: a CSV that disagrees with the JSON stops it.
        var csv = Path.Combine(Path.GetDirectoryName(plan)!, "Show_Clip_Map.csv");
        // Only the seventh shot's note changes, and only in the CSV.
        File.WriteAllText(csv, File.ReadAllText(csv).Replace("Shot note 7", "Other note"));
        Assert.Equal("IMPORT_LEGACY_MISMATCH", (await Assert.ThrowsAsync<EditorException>(() => importer.ReadAsync(plan))).Code);
    }

    /// <summary>
    /// The V58 plan the legacy adapter reads: Show_Edit_Plan.json with 70 ten-frame shots on video
    /// track 1, its Show_Clip_Map.csv beside it and Show_Editable.xml one folder up, whose stereo
    /// soundtrack is the music file.
    /// </summary>
    private string LegacyPlan(string video, string music)
    {
        // The plan files go into a plan folder, while Show_Editable.xml goes in the root one level
        // above it.
        var folder = Directory.CreateDirectory(Path.Combine(_root, "plan")).FullName;
        string[] fields = ["shot", "id", "source_path", "full_edit_media", "source_in", "source_in_frame", "start_frame", "end_frame",
            "duration_frames", "timeline_in", "timeline_out", "note", "capture_evidence", "search_asset_id", "video_track",
            "render_start_frame", "render_end_frame", "render_source_in_frame", "opacity_keyframes", "new_cut_label", "v35_clip",
            "v36_clip", "v37_clip", "v38_clip", "v39_clip", "v40_clip", "v41_clip", "v42_clip", "v43_clip", "v44_clip", "v45_clip", "v52_clip"];
        // Shot n renders from frame (n - 1) * 10 to n * 10, so shot 1 covers 0 to 10 and shot 70
        // covers 690 to 700, each from source frame 0 on video track 1.
        var shots = Enumerable.Range(1, 70).Select(n => new Dictionary<string, object?>
        {
            ["shot"] = n, ["source_path"] = "camera/A001.mov", ["full_edit_media"] = video, ["note"] = $"Shot note {n}",
            ["video_track"] = 1, ["render_start_frame"] = (n - 1) * 10, ["render_end_frame"] = n * 10, ["render_source_in_frame"] = 0,
            ["opacity_keyframes"] = null,
        }).ToArray();
        File.WriteAllText(Path.Combine(folder, "Show_Edit_Plan.json"), JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["title"] = "Vanishing Moments V58 test", ["fps"] = "30000/1001", ["duration_frames"] = 10_257, ["audio"] = music,
            ["shots"] = shots, ["revision"] = "r58",
        }));
        // A header of every field name, then one row per shot; a field the shot does not set is
        // empty, and so is one set to null, which interpolates to an empty string.
        File.WriteAllLines(Path.Combine(folder, "Show_Clip_Map.csv"), [string.Join(",", fields),
            .. shots.Select(shot => string.Join(",", fields.Select(f => shot.TryGetValue(f, out var value) ? $"{value}" : "")))]);
        // One clipitem lasting end - start frames from source frame 0, with the file given as an
        // absolute file URI.
        string Clip(int start, int end, string file, string kind, int index) =>
            $"<clipitem><start>{start}</start><end>{end}</end><in>0</in><out>{end - start}</out><rate><timebase>30</timebase><ntsc>TRUE</ntsc></rate>" +
            $"<file><pathurl>{new Uri(file).AbsoluteUri}</pathurl></file><enabled>TRUE</enabled><sourcetrack><mediatype>{kind}</mediatype><trackindex>{index}</trackindex></sourcetrack></clipitem>";
        // 70 ten-frame video clips back to back on one track, an empty second video track, and the
        // music's first 50 frames on audio tracks for channels 1 and 2.
        File.WriteAllText(Path.Combine(_root, "Show_Editable.xml"),
            "<xmeml><sequence><duration>10257</duration><rate><timebase>30</timebase><ntsc>TRUE</ntsc></rate><media><video><format><samplecharacteristics>" +
            "<width>1920</width><height>1080</height><anamorphic>FALSE</anamorphic><pixelaspectratio>square</pixelaspectratio><fielddominance>none</fielddominance>" +
            "</samplecharacteristics></format><track><enabled>TRUE</enabled>" + string.Concat(Enumerable.Range(0, 70).Select(i => Clip(i * 10, i * 10 + 10, video, "video", 1))) +
            "</track><track><enabled>TRUE</enabled></track></video><audio>" + string.Concat(new[] { 1, 2 }.Select(channel =>
                $"<track><enabled>TRUE</enabled>{Clip(0, 50, music, "audio", channel)}</track>")) + "</audio></media></sequence></xmeml>");
        return Path.Combine(folder, "Show_Edit_Plan.json");
    }

    [Fact]
    public async Task QueuesAnExportJobAndReadsItsStatus()
    {
        NewProject(out var project);
        var jobs = new EditorExportJobs(_root, project.Id);
        // The job is recorded as Queued; nothing is rendered by the jobs store alone.
        var queued = await jobs.ExportAsync(project, project.Revision, "request-1", "review");
        Assert.Equal(("Queued", "review"), (queued.Status, queued.Preset));
        // The same request id with the same preset returns the job it already queued.
        Assert.Equal(queued.JobId, (await jobs.ExportAsync(project, project.Revision, "request-1", "review")).JobId);
        // Reusing the request id with another preset is refused.
        Assert.Equal("IDEMPOTENCY_CONFLICT", (await Assert.ThrowsAsync<EditorException>(() => jobs.ExportAsync(project, project.Revision, "request-1", "high-quality"))).Code);
        Assert.Equal("Queued", (await jobs.StatusAsync(queued.JobId)).Status);
        // An id no export produced is reported as missing.
        Assert.Equal("EXPORT_JOB_MISSING", (await Assert.ThrowsAsync<EditorException>(() => jobs.StatusAsync(new string('A', 64)))).Code);
    }

    [Fact]
    public void WritesAndReadsTheLatestSessionContext()
    {
        NewProject(out var project);
        var store = new EditorSessionContextStore(_root);
        var session = Guid.NewGuid();
        var context = new EditorSessionContext(project.Id, session, 2, project.Revision, null, 12, "timeline", true, DateTimeOffset.UtcNow);
        // The first context of this session is accepted.
        Assert.True(store.Write(context));
        // An older version of the same session never replaces a newer one.
        Assert.False(store.Write(context with { ContextVersion = 1 }));
        // Reads the context back against the project it was written for.
        var view = store.Read(project)!;
        // Version 2 was kept; with no clip selected the view is still fresh but gives no-selection
        // as its reason.
        Assert.Equal((2L, 12L, true, "no-selection"), (view.ContextVersion, view.PlayheadFrame, view.IsFresh, view.InvalidReason));
        // Read against revision 5, the context written at the project's own revision is stale.
        Assert.Equal("revision-stale", store.Read(project with { Revision = 5 })!.InvalidReason);
        // Overwrites the context file with 5000 spaces; Read then returns null rather than
        // throwing.
        File.WriteAllText(Path.Combine(_root, "context", project.Id + ".context.json"), new string(' ', 5000));
        Assert.Null(store.Read(project));
    }

    [Fact]
    public void GrantsAuthenticatesAndRevokesAgentAccess()
    {
        NewProject(out var project);
        var token = EditorConnectionAccess.Enable(_root, project.Id, EditorPermissions.Propose);
        // A wrong token and a missing permission are refused in AgentSessionTests.
        var grant = EditorConnectionAccess.Authenticate(_root, project.Id, token, EditorPermissions.Read | EditorPermissions.Propose);
        // A grant made for Propose also authenticates a request for Read together with Propose.
        Assert.Equal(EditorPermissions.Read | EditorPermissions.Propose, grant.Permissions);
        // DeliverMedia alone is refused; the session tests grant it together with InspectMedia.
        Assert.Equal("INSPECTION_GRANT_REQUIRED", Assert.Throws<EditorException>(() => EditorConnectionAccess.Enable(_root, project.Id, EditorPermissions.DeliverMedia)).Code);
        // After revoking, the token that authenticated above is refused.
        EditorConnectionAccess.Revoke(_root, project.Id);
        Assert.Equal("ACCESS_DENIED", Assert.Throws<EditorException>(() => EditorConnectionAccess.Authenticate(_root, project.Id, token, EditorPermissions.Read)).Code);

        // A grant that lasts one millisecond has expired once the 20 ms sleep ends.
        var brief = EditorConnectionAccess.Enable(_root, project.Id, EditorPermissions.Read, TimeSpan.FromMilliseconds(1));
        Thread.Sleep(20);
        Assert.Equal("ACCESS_DENIED", Assert.Throws<EditorException>(() => EditorConnectionAccess.Authenticate(_root, project.Id, brief, EditorPermissions.Read)).Code);
    }

    [Fact]
    public async Task SavesReadsAndValidatesStatusEndpointSettings()
    {
        var context = Guid.NewGuid();
        // A context with nothing saved reads as disabled.
        Assert.False(StatusEndpointConfiguration.Read(_root, context).Enabled);
        // A token variable no environment sets, so the delivery below never depends on the caller's.
        var settings = new StatusEndpointConfiguration(true, "https://status.localhost", Guid.NewGuid().ToString("D"), "item-1",
            "SYVODOR_UNSET_" + Guid.NewGuid().ToString("N").ToUpperInvariant());
        StatusEndpointConfiguration.Save(_root, context, settings);
        // Saved settings read back equal to what was saved.
        Assert.Equal(settings, StatusEndpointConfiguration.Read(_root, context));
        // An http origin is refused, where https was accepted.
        Assert.Equal("INVALID_ORIGIN", Assert.Throws<StatusEndpointException>(() =>
            StatusEndpointConfiguration.Save(_root, context, settings with { Origin = "http://status.localhost" })).Code);
        // The task id must parse as a GUID, as the one saved above does.
        Assert.Equal("INVALID_CONFIGURATION", Assert.Throws<StatusEndpointException>(() =>
            StatusEndpointConfiguration.Save(_root, context, settings with { TaskId = "not-a-task" })).Code);
        // With the named variable unset, reporting returns NotConfigured with
        // PUBLISHER_CREDENTIAL_MISSING instead of throwing.
        Assert.Equal(new StatusDelivery("NotConfigured", false, Code: "PUBLISHER_CREDENTIAL_MISSING"),
            await new StatusEndpointPublisher(_root, context).ReportAsync("r-1", new StatusProgress("investigating", "Looking")));
    }
}

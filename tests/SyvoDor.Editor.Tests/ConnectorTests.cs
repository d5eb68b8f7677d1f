using System.Text.Json;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Connector.StatusEndpoint;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using Xunit;

namespace SyvoDor.Editor.Tests;

/// <summary>
/// The connector's jobs: plan import, export jobs, inspection artifacts, session context, agent
/// grants and status endpoint settings.
/// </summary>
public sealed class ConnectorTests(MediaFixture media) : IClassFixture<MediaFixture>, IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-connector-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private EditorEngine NewProject(out ProjectSnapshot project, SourceReference? source = null)
    {
        project = ProjectSnapshot.Create("Connected", MediaFixture.Settings);
        var engine = new EditorEngine(new EditorProjectStore(EditorConnectionAccess.ProjectPath(_root, project.Id)));
        engine.Create(project);
        if (source is not null)
        {
            engine.CommitManual(0, "source", [new AddSource(source),
                new AddClip(new EditorClip(Guid.NewGuid(), source.Id, project.Tracks[0].Id, 0, 50, 0, 50))]);
            project = engine.Read();
        }
        return engine;
    }

    private async Task<string> ManifestAsync(Func<EditorImportManifest, EditorImportManifest>? change = null)
    {
        using var engine = media.Engine(Path.Combine(_root, "cache"));
        var source = await engine.RegisterSourceAsync(media.Video, MediaFixture.Settings);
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
        var report = await importer.ReadAsync(path);
        Assert.True(report.CanCommit, string.Join("; ", report.Issues.Select(i => i.Message)));
        Assert.Equal(report.ReportHash, (await importer.ReadAsync(path)).ReportHash);
        Assert.All(report.Sources, s => Assert.True(s.Verified));
        Assert.Equal(new Rational(1, 1), report.Occurrences[0].Speed);
        Assert.Equal(new Rational(1, 2), report.Occurrences[1].Speed);

        var created = await importer.CommitAsync(report, report.ReportHash, _root);
        var saved = new EditorEngine(new EditorProjectStore(EditorConnectionAccess.ProjectPath(_root, report.ProjectId))).Read();
        Assert.Equal((created.Id, "Trip cut", 3, 1), (saved.Id, saved.Name, saved.Clips.Length, saved.CueBindings.Length));
        Assert.Equal(ReviewDecision.Keeper, saved.Annotations.Single(a => a.ClipId == report.Occurrences[0].ClipId).Decision);
        Assert.Equal(["shot-1", "shot-2", "end"], saved.ImportProvenance!.Occurrences.Select(o => o.OccurrenceKey));
        Assert.Equal("IMPORT_REVIEW_REQUIRED", (await Assert.ThrowsAsync<EditorException>(() => importer.CommitAsync(report, "stale", _root))).Code);
    }

    [Fact]
    public async Task ImportReportsChangedSourcesAndRefusesBadManifests()
    {
        using var engine = media.Engine(Path.Combine(_root, "cache"));
        var importer = new EditorPlanImporter(engine);
        var changed = await importer.ReadAsync(await ManifestAsync(m => m with { Sources = [m.Sources[0] with { Sha256 = new string('0', 64) }, m.Sources[1]] }));
        Assert.False(changed.CanCommit);
        Assert.Null(changed.Snapshot);
        Assert.Equal("SOURCE_CHANGED", changed.Issues.Single().Code);

        var broken = await importer.ReadAsync(await ManifestAsync(m => m with { Occurrences = [m.Occurrences[0] with { TimelineStartFrame = 5 }, .. m.Occurrences[1..]] }));
        Assert.Equal("TRACK_OVERLAP", Assert.Single(broken.Issues).Code);

        var duplicateKey = await ManifestAsync(m => m with { Tracks = [m.Tracks[0], m.Tracks[1] with { Key = "v1" }] });
        Assert.Equal("IMPORT_KEY_INVALID", (await Assert.ThrowsAsync<EditorException>(() => importer.ReadAsync(duplicateKey))).Code);

        var oversized = Path.Combine(_root, "huge.json");
        File.WriteAllBytes(oversized, new byte[EditorPlanImporter.MaximumManifestBytes + 1]);
        Assert.Equal("IMPORT_TOO_LARGE", (await Assert.ThrowsAsync<EditorException>(() => importer.ReadAsync(oversized))).Code);

        var unknown = Path.Combine(_root, "other.json");
        File.WriteAllText(unknown, """{"format":"syvodor-edit-plan","version":2}""");
        Assert.Equal("IMPORT_VERSION_UNSUPPORTED", (await Assert.ThrowsAsync<EditorException>(() => importer.ReadAsync(unknown))).Code);
    }

    [Fact]
    public async Task QueuesAnExportJobAndReadsItsStatus()
    {
        NewProject(out var project);
        var jobs = new EditorExportJobs(_root, project.Id);
        var queued = await jobs.ExportAsync(project, project.Revision, "request-1", "review");
        Assert.Equal(("Queued", "review"), (queued.Status, queued.Preset));
        Assert.Equal(queued.JobId, (await jobs.ExportAsync(project, project.Revision, "request-1", "review")).JobId);
        Assert.Equal("IDEMPOTENCY_CONFLICT", (await Assert.ThrowsAsync<EditorException>(() => jobs.ExportAsync(project, project.Revision, "request-1", "high-quality"))).Code);
        Assert.Equal("Queued", (await jobs.StatusAsync(queued.JobId)).Status);
        Assert.Equal("EXPORT_JOB_MISSING", (await Assert.ThrowsAsync<EditorException>(() => jobs.StatusAsync(new string('A', 64)))).Code);
    }

    [Fact]
    public async Task PublishesAndReadsAnInspectionArtifact()
    {
        using var engine = media.Engine(Path.Combine(_root, "cache"));
        var source = await engine.RegisterSourceAsync(media.Video, MediaFixture.Settings);
        NewProject(out var project, source);
        var inspected = await engine.InspectSourceAsync(source, project.Settings, new InspectionRequest(InspectionKind.Frame, 5, 6, 128));
        var artifacts = new EditorInspectionArtifacts(_root, project.Id);
        var artifact = await artifacts.PublishAsync(project, inspected, CancellationToken.None);
        var content = await artifacts.ReadAsync(project, artifact.ArtifactId, CancellationToken.None);
        Assert.Equal("image/png", content.Artifact.MimeType);
        Assert.Equal(File.ReadAllBytes(inspected.Path), Convert.FromBase64String(content.Data));
        Assert.Equal("INSPECTION_ARTIFACT_UNAVAILABLE", (await Assert.ThrowsAsync<EditorException>(() =>
            new EditorInspectionArtifacts(_root, Guid.NewGuid()).ReadAsync(project, artifact.ArtifactId, CancellationToken.None))).Code);
    }

    [Fact]
    public void WritesAndReadsTheLatestSessionContext()
    {
        NewProject(out var project);
        var store = new EditorSessionContextStore(_root);
        var session = Guid.NewGuid();
        var context = new EditorSessionContext(project.Id, session, 2, project.Revision, null, 12, "timeline", true, DateTimeOffset.UtcNow);
        Assert.True(store.Write(context));
        // An older version of the same session never replaces a newer one.
        Assert.False(store.Write(context with { ContextVersion = 1 }));
        var view = store.Read(project)!;
        Assert.Equal((2L, 12L, true, "no-selection"), (view.ContextVersion, view.PlayheadFrame, view.IsFresh, view.InvalidReason));
        Assert.Equal("revision-stale", store.Read(project with { Revision = 5 })!.InvalidReason);
        File.WriteAllText(Path.Combine(_root, "context", project.Id + ".context.json"), new string(' ', 5000));
        Assert.Null(store.Read(project));
    }

    [Fact]
    public void GrantsAuthenticatesAndRevokesAgentAccess()
    {
        NewProject(out var project);
        var token = EditorConnectionAccess.Enable(_root, project.Id, EditorPermissions.Propose);
        var grant = EditorConnectionAccess.Authenticate(_root, project.Id, token, EditorPermissions.Read | EditorPermissions.Propose);
        Assert.Equal(EditorPermissions.Read | EditorPermissions.Propose, grant.Permissions);
        Assert.Equal("ACCESS_DENIED", Assert.Throws<EditorException>(() => EditorConnectionAccess.Authenticate(_root, project.Id, token, EditorPermissions.Render)).Code);
        Assert.Equal("ACCESS_DENIED", Assert.Throws<EditorException>(() => EditorConnectionAccess.Authenticate(_root, project.Id, new string('A', 64), EditorPermissions.Read)).Code);
        Assert.Equal("INSPECTION_GRANT_REQUIRED", Assert.Throws<EditorException>(() => EditorConnectionAccess.Enable(_root, project.Id, EditorPermissions.DeliverMedia)).Code);
        EditorConnectionAccess.Revoke(_root, project.Id);
        Assert.Equal("ACCESS_DENIED", Assert.Throws<EditorException>(() => EditorConnectionAccess.Authenticate(_root, project.Id, token, EditorPermissions.Read)).Code);

        var brief = EditorConnectionAccess.Enable(_root, project.Id, EditorPermissions.Read, TimeSpan.FromMilliseconds(1));
        Thread.Sleep(20);
        Assert.Equal("ACCESS_DENIED", Assert.Throws<EditorException>(() => EditorConnectionAccess.Authenticate(_root, project.Id, brief, EditorPermissions.Read)).Code);
    }

    [Fact]
    public async Task SavesReadsAndValidatesStatusEndpointSettings()
    {
        var context = Guid.NewGuid();
        Assert.False(StatusEndpointConfiguration.Read(_root, context).Enabled);
        var settings = new StatusEndpointConfiguration(true, "https://status.localhost", Guid.NewGuid().ToString("D"), "item-1");
        StatusEndpointConfiguration.Save(_root, context, settings);
        Assert.Equal(settings, StatusEndpointConfiguration.Read(_root, context));
        Assert.Equal("INVALID_ORIGIN", Assert.Throws<StatusEndpointException>(() =>
            StatusEndpointConfiguration.Save(_root, context, settings with { Origin = "http://status.localhost" })).Code);
        Assert.Equal("INVALID_CONFIGURATION", Assert.Throws<StatusEndpointException>(() =>
            StatusEndpointConfiguration.Save(_root, context, settings with { TaskId = "not-a-task" })).Code);
        Assert.Equal(new StatusDelivery("NotConfigured", false, Code: "PUBLISHER_CREDENTIAL_MISSING"),
            await new StatusEndpointPublisher(_root, context).ReportAsync("r-1", new StatusProgress("investigating", "Looking")));
    }
}

using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Core;
using Xunit;

namespace SyvoDor.Editor.Tests;

/// <summary>
/// The agent client SyvoDor.Editor.Cli as its user runs it: its own process, a grant's token in
/// SYVODOR_EDITOR_TOKEN, request lines on standard input and one reply a line on standard output.
/// </summary>
public sealed class AgentClientTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-client-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task AnswersEveryLineAndGoesOnAfterOnesItCannotServe()
    {
        var project = ProjectSnapshot.Create("Client");
        new EditorEngine(new EditorProjectStore(EditorConnectionAccess.ProjectPath(_root, project.Id))).Create(project);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var argument in (string[])[Path.Combine(AppContext.BaseDirectory, "SyvoDor.Editor.Cli.dll"), "--project", project.Id.ToString(), "--root", _root])
            start.ArgumentList.Add(argument);
        start.Environment["SYVODOR_EDITOR_TOKEN"] = EditorConnectionAccess.Enable(_root, project.Id, (EditorPermissions)0xFF);
        // A damaged journal for the export below: the JsonException reading it is that command's
        // failure, not a line the client could not read.
        var outbox = Directory.CreateDirectory(Path.Combine(_root, "outbox", project.Id.ToString("D"))).FullName;
        var job = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{project.Id:D}\nexport-1")));
        File.WriteAllText(Path.Combine(outbox, job + ".job.json"), "{ damaged");

        const string cue = """{"id":"6f1c2a52-3d0e-4c1a-9a57-2b8f0f7f2a10","frame":30,"label":"Drop","locked":false,"origin":"Assistant","confidence":0.8}""";
        static string Propose(string id, string operation) =>
            $$"""{"protocol":1,"command":"propose","baseRevision":0,"requestId":"{{id}}","rationale":"Mark the drop","operations":[{{operation}}]}""";
        string[] lines =
        [
            """{"protocol":1,"command":"read-snapshot"}""",
            "read the snapshot, please",
            // The operation's name after its fields, then an operation without its cue, then one without its name.
            Propose("cue-1", $$"""{"cue":{{cue}},"operation":"set-cue"}"""),
            Propose("cue-2", """{"operation":"set-cue"}"""),
            Propose("cue-3", $$"""{"cue":{{cue}}}"""),
            // A part missing one level down: a review without its notes.
            Propose("review-1", """{"operation":"set-review","annotation":{"id":"6f1c2a52-3d0e-4c1a-9a57-2b8f0f7f2a11","clipId":"6f1c2a52-3d0e-4c1a-9a57-2b8f0f7f2a12","decision":"Keeper","notes":null}}"""),
            """{"protocol":1,"command":"export","baseRevision":0,"requestId":"export-1","preset":"review"}""",
            """{"protocol":1,"command":"read-changes","afterCursor":0}""",
        ];
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        using var client = Process.Start(start)!;
        foreach (var line in lines) await client.StandardInput.WriteLineAsync(line);
        client.StandardInput.Close();
        var replies = (await client.StandardOutput.ReadToEndAsync(timeout.Token)).Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(reply => JsonDocument.Parse(reply).RootElement).ToArray();
        await client.WaitForExitAsync(timeout.Token);

        Assert.Equal(0, client.ExitCode);
        Assert.Equal([null, "INVALID_REQUEST", null, "FIELD_REQUIRED", "INVALID_FIELD", "FIELD_REQUIRED", "EXPORT_JOB_DAMAGED", null],
            replies.Select(reply => reply.TryGetProperty("code", out var code) ? code.GetString() : null));
        Assert.Equal(0, replies[0].GetProperty("result").GetProperty("revision").GetInt32());
        Assert.Equal("set-cue", replies[2].GetProperty("result").GetProperty("operations")[0].GetProperty("operation").GetString());
        Assert.Equal(JsonValueKind.Object, replies[^1].GetProperty("result").ValueKind);
    }
}

using System.Text.Json;
using SyvoDor.Editor.Connector;

// The agent's client: the app's launch command gives `--project <id> --root <project directory>`
// and puts the token in SYVODOR_EDITOR_TOKEN, so the token never shows in a command line.
if (args is not ["--project", var id, "--root", var root] || !Guid.TryParse(id, out var projectId))
{
    Console.Error.WriteLine("usage: SyvoDor.Editor.Cli --project <guid> --root <directory>  (token in SYVODOR_EDITOR_TOKEN)");
    return 2;
}
var session = new EditorAgentSession(root, projectId, Environment.GetEnvironmentVariable("SYVODOR_EDITOR_TOKEN") ?? "");
// One JSON request a line in, one JSON reply a line out, in order, until standard input ends.
while (Console.ReadLine() is { } line)
{
    if (string.IsNullOrWhiteSpace(line)) continue;
    Console.WriteLine(JsonSerializer.Serialize(await AnswerAsync(line), EditorAgentSession.Json));
}
return 0;

// Only reading the line can answer INVALID_REQUEST: a JsonException inside a command is that
// command's own failure, which the session answers with its code.
async Task<EditorAgentReply> AnswerAsync(string line)
{
    EditorAgentRequest? request;
    try { request = JsonSerializer.Deserialize<EditorAgentRequest>(line, EditorAgentSession.Json); }
    catch (JsonException) { return new(Code: "INVALID_REQUEST", Message: "Send one JSON request object a line."); }
    // The serializer's way of refusing an operation that has no "operation" name.
    catch (NotSupportedException e) { return new(Code: "INVALID_FIELD", Message: e.Message); }
    // A line that reads is read again under the records' declarations: what fails now is a part
    // missing or null, which the serializer's message names with its path.
    try { request = JsonSerializer.Deserialize<EditorAgentRequest>(line, EditorAgentSession.RequestJson); }
    catch (JsonException e) { return new(Code: "FIELD_REQUIRED", Message: e.Message); }
    return request is { Command: not null }
        ? await session.ServeAsync(request)
        : new(Code: "FIELD_REQUIRED", Message: "A request needs protocol and command.");
}

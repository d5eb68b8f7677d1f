namespace SyvoDor.Editor.Connector;

using System.Text.Json;

public sealed partial class EditorSessionContextStore
{
    /// <summary>
    /// The saved context of a project, re-checked as Write checks it; null when it is missing,
    /// oversized, unreadable, invalid or names another project.
    /// </summary>
    private EditorSessionContext? Load(Guid projectId)
    {
        try
        {
            using var stream = new FileStream(ContextPath(projectId), FileMode.Open, FileAccess.Read, FileShare.Read);
            if (stream.Length > MaximumBytes)
            {
                return null;
            }
            var context = JsonSerializer.Deserialize<EditorSessionContext>(stream, Json);
            return context is not null && context.ProjectId == projectId && Valid(context) ? context : null;
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException
            or JsonException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }
}

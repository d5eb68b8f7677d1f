/*
 * Loads one export job's journal from its per-job path, so callers get either a journal that names
 * this job and this project, or an EditorException carrying a code.
 */
using System.Text.Json;
using SyvoDor.Editor.Core;

namespace SyvoDor.Editor.Connector;

public sealed partial class EditorExportJobs
{
    /// <summary>
    /// Reads a job's journal; a job id this project never journalled is refused by code.
    /// </summary>
    private ExportJournal Load(string jobId)
    {
        var path = JournalPath(jobId);
        try
        {
            // Both ids must match, so a journal copied under another job's path, or from another
            // project, reads as damaged.
            return JsonSerializer.Deserialize<ExportJournal>(File.ReadAllBytes(path), Json) is { } job && job.JobId == jobId && job.ProjectId == _projectId
                ? job
                : throw new EditorException("EXPORT_JOB_DAMAGED", "This export job's journal could not be verified.");
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            throw new EditorException("EXPORT_JOB_MISSING", "That export job was not found for this project.");
        }
        catch (JsonException)
        {
            throw new EditorException("EXPORT_JOB_DAMAGED", "This export job's journal could not be verified.");
        }
    }
}

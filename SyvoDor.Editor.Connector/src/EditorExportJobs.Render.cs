using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Connector;

public sealed partial class EditorExportJobs
{
    /// <summary>
    /// The renderer half: renders a Queued job, or resumes one a stopped renderer left Rendering,
    /// from its journalled snapshot and preset to the job's output path, under the job's lease.
    /// A job another renderer holds, or one already finished, is returned as its journal stands.
    /// </summary>
    public async Task<EditorExportStatus> RenderAsync(string jobId, CancellationToken cancellation = default)
    {
        // Taken without waiting: a held lease means a renderer is already working on this job.
        using var lease = TryLease(JournalPath(jobId) + ".lock");
        var job = Load(jobId);
        if (lease is null || job.Status is not ("Queued" or "Rendering")) return Public(job);
        var gate = new object();
        var saved = -1.0;
        void Journal(RenderProgress progress)
        {
            // Progress arrives on FFmpeg's output reader; the gate keeps saves in order, and the
            // step of 0.02 bounds how often a long render rewrites its journal.
            lock (gate)
            {
                if (progress.Fraction - saved < 0.02 && progress.Fraction < 1 && saved >= 0) return;
                (job.Status, job.Fraction, job.Stage, saved) = ("Rendering", progress.Fraction, progress.Stage, progress.Fraction);
                Save(job);
            }
        }
        Journal(new(job.Snapshot.Revision, 0, "Rendering pinned revision"));
        DurableBoundary?.Invoke("Rendering");
        try
        {
            using var media = new FfmpegMediaEngine(MediaEngineConfiguration.ReadOptions(_root, Path.Combine(_root, "cache")));
            // DirectProgress reports on the caller's thread; Progress<T> would post reports that
            // could land in the journal after the job has completed.
            await media.ExportAsync(job.Snapshot, OutputPath(jobId), job.Preset, new DirectProgress(Journal), cancellation).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is MediaEngineException or EditorException or IOException or UnauthorizedAccessException)
        {
            // A cancelled render is not caught: its job stays Rendering, and StatusAsync then tells
            // the agent to resend the request to resume it.
            lock (gate)
            {
                job.Status = "Failed";
                job.Stage = ex.Message;
                job.FailureCode = ex switch { MediaEngineException m => m.Code, EditorException e => e.Code, _ => "EXPORT_FAILED" };
                Save(job);
            }
            return Public(job);
        }
        DurableBoundary?.Invoke("Published");
        // The job becomes Completed only through the same verification of the output, its hash and
        // its provenance that recovery uses; a delivery that fails it is left ReconcileRequired.
        await ReconcileAsync(job, cancellation).ConfigureAwait(false);
        return Public(job);
    }
}

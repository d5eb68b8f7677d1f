using System.Globalization;

namespace SyvoDor.Models;

/// <summary>
/// One step of the library's processing as the processing window lists it, e.g. reading file
/// metadata of one source. Counts are null while the back end doesn't know them yet; an error count
/// that isn't complete is a lower bound (the back end stopped counting).
/// </summary>
public sealed record ProcessingOperation(int Number, string Name, string State, string Phase,
    long? Completed, long? Total, long? ErrorCount, bool ErrorCountIsComplete)
{
    public string NumberText => Number.ToString(CultureInfo.CurrentCulture) + ".";

    public string StateText => State switch
    {
        "Pending" => "Waiting",
        "Running" => Phase.Length > 0 ? Phase + "…" : "Running…",
        "Completed" => "Done",
        "Failed" => "Stopped with an error",
        "Cancelled" => "Cancelled",
        _ => State
    };

    /// <summary>E.g. "1,200 of 3,400 · 2 errors", "12 done" or "3 of 3 · at least 1 error".</summary>
    public string CountText
    {
        get
        {
            var done = Completed is { } completed
                ? Total is { } total ? $"{completed:N0} of {total:N0}" : $"{completed:N0} done"
                : Total is { } all ? $"{all:N0} to do" : "";
            var errors = ErrorCount is > 0 and var count
                ? (ErrorCountIsComplete ? "" : "at least ") + (count == 1 ? "1 error" : $"{count:N0} errors")
                : ErrorCount == 0 && !ErrorCountIsComplete ? "counting errors…" : "";
            return string.Join(" · ", new[] { done, errors }.Where(part => part.Length > 0));
        }
    }
}

/// <summary>One line of the library's processing log; Sequence only grows within one library.</summary>
public sealed record ProcessingLogEntry(long Sequence, DateTimeOffset Time, string Stage, string Message)
{
    public string TimeText => Time.ToLocalTime().ToString("T", CultureInfo.CurrentCulture);

    /// <summary>
    /// What of <paramref name="incoming"/> (the back end's latest lines, oldest first) the log must
    /// show after <paramref name="lastShown"/>, the last sequence it shows (0 for none). When even the
    /// newest incoming line is older than that, the log is another library's (or began again): the
    /// shown lines are replaced (Reset). Otherwise only lines newer than those shown are appended,
    /// so polling the same tail repeats nothing.
    /// </summary>
    public static (bool Reset, ProcessingLogEntry[] Lines) Merge(long lastShown, IReadOnlyList<ProcessingLogEntry> incoming)
    {
        var ordered = incoming.OrderBy(entry => entry.Sequence).ToArray();
        if (ordered.Length > 0 && ordered[^1].Sequence < lastShown)
            return (true, ordered);
        return (false, ordered.Where(entry => entry.Sequence > lastShown).ToArray());
    }
}

/// <summary>
/// The library back end's reply to {"command": "processing", "action": "status"}: the summary the
/// status window shows (Snapshot), each source's pending work, the operations and the log's tail.
/// </summary>
public sealed class ProcessingStatus
{
    public bool Running { get; init; }
    public string Phase { get; init; } = "";
    public string ErrorSummary { get; init; } = "";
    public string Message { get; init; } = "";
    public string LastRunLogPath { get; init; } = "";
    public SourcePendingWork[] Sources { get; init; } = [];
    public ProcessingOperation[] Operations { get; init; } = [];
    public ProcessingLogEntry[] Log { get; init; } = [];

    public ProcessingSnapshot Snapshot => new(Running, Phase, ErrorSummary, Message, LastRunLogPath);
}

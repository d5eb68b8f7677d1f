namespace SyvoDor.Services;

/// <summary>
/// Records exceptions the app handled itself (the user already saw a notice, or the failure was
/// harmless) so a support log still shows them. One line per record, in internal.log beside the
/// crash log.
/// </summary>
public static class InternalDiagnostics
{
    /// <summary>
    /// area names the place, e.g. "photo-info.quick". severity 1 (the default) marks a failure the
    /// user may notice; callers pass 0 for expected, transient failures (a stale preview frame, a
    /// copy the user can retry) so the log can be read past them.
    /// </summary>
    public static void Record(string area, Exception error, int severity = 1)
    {
        // The message is kept to one line so each record stays one line of the log.
        var message = error.Message.ReplaceLineEndings(" ");
        DiagnosticLog.Append("internal.log",
            $"{DiagnosticLog.Stamp()} [{severity}] {area} {error.GetType().FullName}: {message}{Environment.NewLine}");
    }
}

using System.Diagnostics;
using System.Diagnostics.Tracing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace SyvoDor.Services;

/// <summary>
/// Start-up and frame timing as an EventSource named "SyvoDor-Trace", read by any .NET trace
/// collector (dotnet-trace, PerfView). While no collector listens it costs nothing.
/// </summary>
[EventSource(Name = "SyvoDor-Trace")]
public sealed class DiagnosticTrace : EventSource
{
    private static readonly DiagnosticTrace Log = new();
    /// <summary>The environment variable that asks start-up to wait for a collector, in seconds.</summary>
    private const string WaitVariable = "SYVODOR_TRACE_WAIT";

    private DiagnosticTrace() { }

    /// <summary>
    /// A collector attached after launch misses the start-up. With SYVODOR_TRACE_WAIT set to a
    /// number of seconds (at most 60), start-up waits until a collector enables this source or the
    /// time runs out; without it this returns at once.
    /// </summary>
    public static async Task WaitForCollectorAsync()
    {
        if (!int.TryParse(Environment.GetEnvironmentVariable(WaitVariable), out var seconds) || seconds <= 0)
            return;
        var deadline = Stopwatch.GetTimestamp() + Math.Min(seconds, 60) * Stopwatch.Frequency;
        while (!Log.IsEnabled() && Stopwatch.GetTimestamp() < deadline)
            await Task.Delay(50).ConfigureAwait(false);
        Log.CollectorReady(Log.IsEnabled());
    }

    /// <summary>
    /// Reports the time between rendered frames of the window. Only when a collector is already
    /// listening: subscribing to Rendering keeps the compositor drawing every frame, which an
    /// untraced session should not pay for. The handler is removed when the window closes.
    /// </summary>
    public static void AttachFrames(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        if (!Log.IsEnabled()) return;
        long last = Stopwatch.GetTimestamp();
        void Rendered(object? sender, object args)
        {
            long now = Stopwatch.GetTimestamp();
            Log.Frame((now - last) * 1000.0 / Stopwatch.Frequency);
            last = now;
        }
        CompositionTarget.Rendering += Rendered;
        window.Closed += (_, _) => CompositionTarget.Rendering -= Rendered;
    }

    [Event(1, Level = EventLevel.Informational)]
    public void CollectorReady(bool attached) => WriteEvent(1, attached);

    [Event(2, Level = EventLevel.Verbose)]
    public void Frame(double intervalMilliseconds) => WriteEvent(2, intervalMilliseconds);
}

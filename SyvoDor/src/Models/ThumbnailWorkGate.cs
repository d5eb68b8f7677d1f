using System.Diagnostics;

namespace SyvoDor.Models;

/// <summary>
/// Pauses low-priority speculative thumbnail work independently of work in progress. Pulse marks recent user
/// scrolling; it pauses idle prefetches but deliberately does not cancel a thumbnail that is already promoted.
/// </summary>
public sealed class ThumbnailWorkGate
{
    private int _held;
    private int _allHeld;
    private long _quietUntil;

    public bool IsFullyPaused => Volatile.Read(ref _allHeld) != 0;

    /// <summary>
    /// Paused by a full hold, by Hold, or until the last Pulse deadline passes.
    /// </summary>
    public bool IsPaused => IsFullyPaused || Volatile.Read(ref _held) != 0 ||
        Stopwatch.GetTimestamp() < Volatile.Read(ref _quietUntil);

    /// <summary>Suspends all preparation.</summary>
    public void HoldAll(bool held)
    {
        Volatile.Write(ref _allHeld, held ? 1 : 0);
    }

    /// <summary>Extends a quiet window after ordinary scrolling without interrupting a promoted thumbnail.</summary>
    public void Pulse(int quietMilliseconds = 180)
    {
        // The latest call sets the deadline, so a shorter pulse can end the window sooner.
        // Negative durations count as zero.
        Interlocked.Exchange(ref _quietUntil,
            Stopwatch.GetTimestamp() + (long)(Math.Max(0, quietMilliseconds) *
                Stopwatch.Frequency / 1000.0));
    }

    public void Hold(bool held)
    {
        Volatile.Write(ref _held, held ? 1 : 0);
        // Releasing the hold starts a default quiet window, so work does not resume at once.
        if (!held)
        {
            Pulse();
        }
    }

    /// <summary>
    /// Returns when the speculative task becomes eligible, or when a promoted task completes. A foreground request
    /// during a pause must wait for the pause to end instead of stealing the thumbnail preparation lane.
    /// </summary>
    public async Task WaitAsync(Task promoted, CancellationToken token = default)
    {
        // A full pause waits even after the promoted task finishes. Otherwise a finished promoted
        // task ends the wait.
        while (IsFullyPaused || (!promoted.IsCompleted && IsPaused))
        {
            token.ThrowIfCancellationRequested();
            var wait = Task.Delay(40, token);
            if (IsFullyPaused)
            {
                await wait.ConfigureAwait(false);
                continue;
            }
            // Wakes early if the promoted task finishes within the 40 ms poll.
            await Task.WhenAny(promoted, wait).ConfigureAwait(false);
            if (!promoted.IsCompleted)
            {
                // Here the delay has ended or was cancelled, and awaiting it surfaces the
                // cancellation.
                await wait.ConfigureAwait(false);
            }
        }
        // Cancellation that arrives as the loop exits still throws.
        token.ThrowIfCancellationRequested();
    }
}

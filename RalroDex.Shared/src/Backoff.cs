/*
 * Picks the delay before the next relay retry from a schedule indexed by retries already made.
 */
using System;
using System.Collections.Generic;

namespace RalroDex.Shared;

/// <summary>Delays for relay retries per spec §11.4 (index by attempt count already made).</summary>
public static class Backoff
{
    private static readonly TimeSpan[] DefaultSchedule =
    [
        TimeSpan.FromSeconds(5),
        TimeSpan.FromSeconds(15),
        TimeSpan.FromMinutes(1),
        TimeSpan.FromMinutes(5),
        TimeSpan.FromMinutes(15),
    ];

    public static TimeSpan ForAttempt(int attemptsAlreadyMade, IReadOnlyList<TimeSpan>? schedule = null)
    {
        schedule ??= DefaultSchedule;
        var idx = Math.Max(0, attemptsAlreadyMade);
        // Counts past the end reuse the last entry: with the default schedule, 7 prior attempts
        // wait 15 minutes.
        return idx >= schedule.Count ? schedule[^1] : schedule[idx];
    }
}

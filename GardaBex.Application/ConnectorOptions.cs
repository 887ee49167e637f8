/*
 * Holds tunable timings and counts for polling, retries and ledger reporting, each with a default
 * when configuration leaves it unset.
 */
using System;

namespace GardaBex.Application;

// Configures runtime polling behavior without rebuilding the app.
public sealed class ConnectorOptions
{
    /// <summary>
    /// Default 100 ms gives at most ten snapshot reads per second.
    /// </summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromMilliseconds(100);

    public TimeSpan RetryInterval { get; init; } = TimeSpan.FromSeconds(30);

    public int RetryBatchSize { get; init; } = 10;

    public TimeSpan LedgerReportInterval { get; init; } = TimeSpan.FromMinutes(15);

    public TimeSpan LedgerRetention { get; init; } = TimeSpan.FromDays(30);
}

namespace GardaBex.Persistence;

/// <summary>
/// Durable history of every lap the app saw and what became of it, reported to the site in
/// batches. Failures never reach the caller: each call returns its fallback instead.
/// </summary>
public interface ILapLedger
{
    /// <summary>Adds a row and returns its id (0 when the ledger is unavailable).</summary>
    Task<long> RecordAsync(LapLedgerEntry entry, CancellationToken cancellationToken);

    /// <summary>Sets the outcome of the rows carrying <paramref name="clientLapId"/> and adds to their attempts.</summary>
    Task UpdateOutcomeAsync(string clientLapId, string outcome, string? reasonCode, string? reasonText,
        int? httpStatus, int attemptsIncrement, CancellationToken cancellationToken);

    /// <summary>Rows whose current outcome has not been reported yet, oldest first.</summary>
    Task<IReadOnlyList<LapLedgerEntry>> GetUnreportedAsync(int maxCount, CancellationToken cancellationToken);

    /// <summary>Per UTC day (yyyy-MM-dd), the number of rows per outcome.</summary>
    Task<IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>>> GetDayCountersAsync(
        IReadOnlyCollection<string> days, CancellationToken cancellationToken);

    /// <summary>Marks rows as reported with the outcome they had when read.</summary>
    Task MarkReportedAsync(IReadOnlyCollection<(long Id, string Outcome)> rows, CancellationToken cancellationToken);

    /// <summary>Deletes rows from UTC days before <paramref name="olderThan"/>'s day.</summary>
    Task PurgeAsync(DateTimeOffset olderThan, CancellationToken cancellationToken);
}

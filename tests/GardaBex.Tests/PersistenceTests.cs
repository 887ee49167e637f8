/*
 * Checks that the SQLite pending-laps store and the lap ledger keep their data across instances
 * and compute report data correctly. Each test gets a fresh database file in the temp folder
 * through TempDatabase, which ApplicationTests also uses.
 */
using GardaBex.Api.Models;
using GardaBex.Persistence;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace GardaBex.Tests;

public class PersistenceTests
{
    private static readonly DateTimeOffset Day1 = new(2025, 6, 14, 15, 30, 0, TimeSpan.Zero);
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// A new GUID directory on every call keeps each caller on its own database file.
    /// </summary>
    internal static PendingLapsOptions TempDatabase() => new()
    {
        DatabasePath = Path.Combine(Path.GetTempPath(), "gardabex-tests", Guid.NewGuid().ToString("N"), "pending_laps.db"),
    };

    /// <summary>
    /// An already-normalized request, for tests that enqueue straight into the store without the
    /// pipeline.
    /// </summary>
    internal static SubmitLapRequest Lap(string clientLapId, int lapMs = 215_000) => new()
    {
        TrackCode = "Le Mans", TrackName = "Le Mans", CarCode = "Porsche 963", CarName = "Porsche 963",
        CarClass = "Hypercar", LapTimeMs = lapMs, IsOnline = false, SessionType = "Practice",
        LmuVersion = "connector-2.0.0", ClientLapId = clientLapId,
    };

    private static SqliteLapLedger Ledger(PendingLapsOptions options) => new(options, NullLogger<SqliteLapLedger>.Instance);

    [Fact]
    public async Task Pending_laps_survive_a_reopen_with_their_attempt_count()
    {
        var options = TempDatabase();
        var first = new SqlitePendingLapsStore(options);
        var a = await first.EnqueueAsync(Lap("lap-a"), Day1, None);
        await first.EnqueueAsync(Lap("lap-b", 216_000), Day1.AddMinutes(4), None);
        await first.MarkFailureAsync(a, "HTTP 503", None);

        // A fresh instance on the same path stands in for a restart: only what was written to the
        // file comes back.
        var reopened = new SqlitePendingLapsStore(options);
        var batch = await reopened.GetNextBatchAsync(10, None);

        // The batch lists lap-a before lap-b, matching both enqueue order and capture time.
        Assert.Equal(new[] { "lap-a", "lap-b" }, batch.Select(p => p.Payload.ClientLapId));
        Assert.Equal((1, "HTTP 503", Day1, 215_000), (batch[0].AttemptCount, batch[0].LastError, batch[0].CapturedAt, batch[0].Payload.LapTimeMs));
        // An untouched lap has zero attempts and a null error.
        Assert.Equal((0, (string?)null), (batch[1].AttemptCount, batch[1].LastError));

        await reopened.RemoveAsync(a, None);
        Assert.Equal(1, await reopened.CountPendingAsync(None));
    }

    [Fact]
    public async Task Ledger_counts_outcomes_per_utc_day()
    {
        var ledger = Ledger(TempDatabase());
        await ledger.RecordAsync(new LapLedgerEntry { ClientLapId = "a", CapturedAt = Day1, Outcome = LapOutcomes.Pending }, None);
        await ledger.RecordAsync(new LapLedgerEntry { ClientLapId = "b", CapturedAt = Day1, Outcome = LapOutcomes.Pending }, None);
        await ledger.RecordAsync(new LapLedgerEntry { CapturedAt = Day1, Outcome = LapOutcomes.NotSentCuts }, None);
        // 01:30 in UTC+2 is still the previous UTC day.
        await ledger.RecordAsync(new LapLedgerEntry { CapturedAt = new(2025, 6, 16, 1, 30, 0, TimeSpan.FromHours(2)), Outcome = LapOutcomes.StaleTime }, None);
        // Updating by client id replaces the Pending outcome, so the counters below show accepted
        // and rejected with no pending key.
        await ledger.UpdateOutcomeAsync("a", LapOutcomes.Accepted, null, null, 200, 1, None);
        await ledger.UpdateOutcomeAsync("b", LapOutcomes.Rejected, "out_of_range", "Lap too slow", 422, 1, None);

        // Counters are requested only for the listed days and come back keyed by outcome string.
        var counters = await ledger.GetDayCountersAsync(new[] { "2025-06-14", "2025-06-15" }, None);

        Assert.Equal(new Dictionary<string, int> { ["accepted"] = 1, ["rejected"] = 1, ["not_sent_cuts"] = 1 }, counters["2025-06-14"]);
        Assert.Equal(new Dictionary<string, int> { ["stale_time"] = 1 }, counters["2025-06-15"]);
    }

    [Fact]
    public async Task Reported_row_comes_back_when_its_outcome_changes()
    {
        var ledger = Ledger(TempDatabase());
        var id = await ledger.RecordAsync(new LapLedgerEntry { ClientLapId = "a", CapturedAt = Day1, Outcome = LapOutcomes.Pending }, None);
        // Marking a row reported also stores the outcome that was reported with it.
        await ledger.MarkReportedAsync(new[] { (id, LapOutcomes.Pending) }, None);
        Assert.Empty(await ledger.GetUnreportedAsync(10, None));

        await ledger.UpdateOutcomeAsync("a", LapOutcomes.Accepted, null, null, 200, 1, None);

        // The row returns because its outcome no longer matches the reported one, while
        // ReportedOutcome keeps the old Pending value.
        var row = Assert.Single(await ledger.GetUnreportedAsync(10, None));
        Assert.Equal((LapOutcomes.Accepted, LapOutcomes.Pending, 1), (row.Outcome, row.ReportedOutcome, row.Attempts));
    }
}

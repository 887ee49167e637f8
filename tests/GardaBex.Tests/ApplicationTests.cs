/*
 * Exercises the lap flow end to end against a temporary SQLite database and an in-memory API
 * double. Each test builds a Setup whose pipeline, pending-laps store and ledger share one
 * database file. It then drives laps through ProcessAsync or one of the background services and
 * checks three things: what the API recorded, what stays in the cache, and which outcome the
 * ledger row holds. The retry, polling and report services run on their own timers, so tests start
 * them, poll with Until, then stop them. The static pipeline events and the static rules registry
 * are attached and reset around each use, so no handler or rule leaks into another test.
 */
using GardaBex.Api;
using GardaBex.Api.Models;
using GardaBex.Application;
using GardaBex.Domain;
using GardaBex.Domain.Normalization;
using GardaBex.Persistence;
using GardaBex.SharedMemory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace GardaBex.Tests;

// Shares the collection of the scoring-map tests: the map name and the static rules registry and
// pipeline events are process-wide.
[Collection("scoring map")]
public class ApplicationTests
{
    /// <summary>
    /// Shorthand passed to every async call; no test here cancels anything.
    /// </summary>
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>Stands in for the Dorrovik API: answers laps from a queue (then Success) and records what it got.
    /// Also used by AppTests' position relay test.</summary>
    internal sealed class FakeApi : IDorrovikApiClient
    {
        /// <summary>
        /// Answers are consumed in FIFO order by SubmitLapAsync. Once the queue is empty, every lap
        /// gets a Success answer.
        /// </summary>
        public Queue<SubmitLapResult> Answers { get; } = new();
        public List<SubmitLapRequest> Laps { get; } = [];
        public List<RacePositionsRequest> Positions { get; } = [];
        public List<LapLedgerReport> Reports { get; } = [];
        /// <summary>
        /// Returned for every ledger report; a test switches it to EndpointMissing to see how the
        /// report service reacts.
        /// </summary>
        public LedgerSendResult LedgerAnswer { get; set; } = LedgerSendResult.Accepted;
        public bool ConnectorOutdated => false;
        public string? ConnectorOutdatedMessage => null;

        public Task<SubmitLapResult> SubmitLapAsync(SubmitLapRequest request, CancellationToken cancellationToken)
        {
            // The list locks on itself because the polling and retry services add to it from their
            // background loops.
            lock (Laps) Laps.Add(request);
            // Laps.Count is read after the add, so the first default Success carries 1 and the
            // second carries 2.
            return Task.FromResult(Answers.Count > 0 ? Answers.Dequeue() : new SubmitLapResult.Success(Laps.Count, false, false, false));
        }

        public Task<bool> SubmitRacePositionsAsync(RacePositionsRequest request, CancellationToken cancellationToken)
        {
            lock (Positions) Positions.Add(request);
            return Task.FromResult(true);
        }

        public Task<LedgerSendResult> SubmitLapLedgerAsync(LapLedgerReport report, CancellationToken cancellationToken)
        {
            Reports.Add(report);
            return Task.FromResult(LedgerAnswer);
        }
    }

    /// <summary>
    /// Fixed local session rules. Only CutRules comes from the constructor; the other values are
    /// constants, so tests vary the cut setting alone.
    /// </summary>
    private sealed class Rules((int Cut, string Label)? cutRules) : ILocalSessionRules
    {
        public (int Cut, string Label)? CutRules => cutRules;
        public int? CutsAllowed => 3;
        public bool? LastReadOk => true;
        public Task RefreshAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>
    /// Points both the store and the ledger at one fresh database file, so the pipeline, the retry
    /// service and the assertions all see the same rows.
    /// </summary>
    private sealed class Setup
    {
        public PendingLapsOptions Options { get; } = PersistenceTests.TempDatabase();
        public FakeApi Api { get; } = new();
        public SqlitePendingLapsStore Store { get; }
        public SqliteLapLedger Ledger { get; }
        public LapSubmissionPipeline Pipeline { get; }

        public Setup()
        {
            Store = new SqlitePendingLapsStore(Options);
            Ledger = new SqliteLapLedger(Options, NullLogger<SqliteLapLedger>.Instance);
            // The version string given to the payload builder reappears in the LmuVersion that the
            // first test checks.
            Pipeline = new LapSubmissionPipeline(
                new LapPayloadBuilder(new CarNameNormalizer(), new CarClassNormalizer(), new CarClassCorrector(), "2.0.0"),
                Store, Api, NullLogger<LapSubmissionPipeline>.Instance, Ledger);
        }

        /// <summary>
        /// Returns the single unreported ledger row among the first ten. It fails if the lap was
        /// never recorded, if the row is already reported, or if there is more than one.
        /// </summary>
        public async Task<LapLedgerEntry> LedgerRow() => Assert.Single(await Ledger.GetUnreportedAsync(10, None));
    }

    /// <summary>
    /// The sectors add up to the lap time: 70,000 + 75,000 + 70,000 = 215,000 ms.
    /// </summary>
    private static CompletedLap Lap() => new()
    {
        CapturedAt = new DateTimeOffset(2025, 6, 14, 15, 30, 0, TimeSpan.Zero),
        TrackRaw = "Le Mans", CarRaw = "Porsche 963 #6", CarClassRaw = "Hypercar",
        LapTimeMs = 215_000, Sector1Ms = 70_000, Sector2Ms = 75_000, Sector3Ms = 70_000,
        IsOnline = false, SessionType = SessionType.Practice,
    };

    /// <summary>
    /// Short poll and retry intervals let the background services loop many times within Until's
    /// window.
    /// </summary>
    private static IOptions<ConnectorOptions> Fast() => Options.Create(new ConnectorOptions
    {
        PollInterval = TimeSpan.FromMilliseconds(20),
        RetryInterval = TimeSpan.FromMilliseconds(50),
    });

    /// <summary>
    /// Polls up to 200 times with 25 ms pauses, about five seconds, and returns quietly on timeout;
    /// the assertions after it are what fail then.
    /// </summary>
    private static async Task Until(Func<Task<bool>> done)
    {
        for (var i = 0; i < 200 && !await done(); i++)
            await Task.Delay(25);
    }

    [Fact]
    public async Task Accepted_lap_is_sent_with_its_id_and_leaves_the_cache()
    {
        var s = new Setup();
        CompletedLap? submitted = null;
        EventHandler<CompletedLap> onSubmitted = (_, lap) => submitted = lap;
        // The event is static, so the handler is removed in finally to keep it from firing in
        // other tests.
        LapSubmissionPipeline.LapSubmitted += onSubmitted;
        try
        {
            // InPit is set to show it is forwarded as 1 while the lap still counts as valid.
            await s.Pipeline.ProcessAsync(Lap() with { InPit = true }, None);
        }
        finally
        {
            LapSubmissionPipeline.LapSubmitted -= onSubmitted;
        }

        var sent = Assert.Single(s.Api.Laps);
        var row = await s.LedgerRow();
        Assert.Equal((215_000, "Le Mans", "connector-2.0.0"), (sent.LapTimeMs, sent.TrackName, sent.LmuVersion));
        Assert.Equal((true, 1), (sent.IsValidLap, sent.InPit)); // pit state is sent, it does not void the lap
        // The ledger row carries the same client id that was sent, plus status 200 for the default
        // Success answer.
        Assert.Equal((sent.ClientLapId, LapOutcomes.Accepted, 200), (row.ClientLapId, row.Outcome, row.HttpStatus));
        Assert.Equal(0, await s.Store.CountPendingAsync(None));
        Assert.Equal(215_000, submitted!.LapTimeMs);
    }

    [Fact]
    public async Task Rejected_lap_is_dropped_and_reported_not_accepted()
    {
        var s = new Setup();
        // One queued ValidationRejected answer makes this lap's only send fail with status 422.
        s.Api.Answers.Enqueue(new SubmitLapResult.ValidationRejected("Lap too slow", "out_of_range", 422));
        LapNotAcceptedInfo? notAccepted = null;
        EventHandler<LapNotAcceptedInfo> onNotAccepted = (_, info) => notAccepted = info;
        LapSubmissionPipeline.LapNotAccepted += onNotAccepted;
        try
        {
            await s.Pipeline.ProcessAsync(Lap(), None);
        }
        finally
        {
            LapSubmissionPipeline.LapNotAccepted -= onNotAccepted;
        }

        var row = await s.LedgerRow();
        Assert.Equal((LapOutcomes.Rejected, "out_of_range", "Lap too slow", 422), (row.Outcome, row.ReasonCode, row.ReasonText, row.HttpStatus));
        // Rejected laps are not kept for retry, so the pending store ends up empty.
        Assert.Equal(0, await s.Store.CountPendingAsync(None));
        // Abandoned is false because the server refused the lap, not a retry limit.
        Assert.Equal(new LapNotAcceptedInfo(215_000, "Le Mans", "out_of_range", "Lap too slow", Abandoned: false), notAccepted);
    }

    [Fact]
    public async Task Transient_failure_keeps_the_lap_until_the_retry_service_sends_it()
    {
        var s = new Setup();
        // A transient 503 makes the pipeline keep the lap with one recorded attempt and a Pending
        // ledger row.
        s.Api.Answers.Enqueue(new SubmitLapResult.TransientFailure("HTTP 503", 503));
        await s.Pipeline.ProcessAsync(Lap(), None);
        Assert.Equal(1, Assert.Single(await s.Store.GetNextBatchAsync(10, None)).AttemptCount);
        Assert.Equal(LapOutcomes.Pending, (await s.LedgerRow()).Outcome);

        // The retry service shares the store, API and ledger; its resend finds the answer queue
        // empty and gets Success.
        var retry = new RetryBackgroundService(s.Store, s.Api, TimeProvider.System, Fast(), NullLogger<RetryBackgroundService>.Instance, s.Ledger);
        await retry.StartAsync(None);
        // The lap leaves the cache before its ledger row is updated: wait for the row.
        await Until(async () => (await s.LedgerRow()).Outcome == LapOutcomes.Accepted);
        await retry.StopAsync(None);

        // Two sends with one client id show the retry resends the stored payload instead of
        // building a new lap.
        Assert.Equal(2, s.Api.Laps.Count);
        Assert.Equal(s.Api.Laps[0].ClientLapId, s.Api.Laps[1].ClientLapId);
        var row = await s.LedgerRow();
        // Attempts counts both sends, the first failed one and the accepted retry.
        Assert.Equal((LapOutcomes.Accepted, 2), (row.Outcome, row.Attempts));
    }

    [Fact]
    public async Task Retry_service_abandons_a_lap_on_its_tenth_failure()
    {
        var s = new Setup();
        // The lap goes straight into the store with nine recorded failures, so the single queued
        // TransientFailure becomes its tenth.
        var id = await s.Store.EnqueueAsync(PersistenceTests.Lap("lap-9"), DateTimeOffset.UtcNow, None);
        for (var i = 0; i < 9; i++)
            await s.Store.MarkFailureAsync(id, "timeout", None);
        s.Api.Answers.Enqueue(new SubmitLapResult.TransientFailure("timeout"));
        LapNotAcceptedInfo? notAccepted = null;
        EventHandler<LapNotAcceptedInfo> onNotAccepted = (_, info) => notAccepted = info;
        LapSubmissionPipeline.LapNotAccepted += onNotAccepted;

        // This service is built without the ledger argument, so only the store and the event are
        // checked.
        var retry = new RetryBackgroundService(s.Store, s.Api, TimeProvider.System, Fast(), NullLogger<RetryBackgroundService>.Instance);
        await retry.StartAsync(None);
        // The store empties once the lap is dropped after its tenth failure.
        await Until(async () => await s.Store.CountPendingAsync(None) == 0);
        await retry.StopAsync(None);
        LapSubmissionPipeline.LapNotAccepted -= onNotAccepted;

        // A single send shows the service gave up instead of trying the lap again.
        Assert.Single(s.Api.Laps);
        Assert.True(notAccepted!.Abandoned);
    }

    [Fact]
    public async Task Lax_local_cut_rules_block_the_lap_before_any_send()
    {
        var s = new Setup();
        // Installs rules with cut value 0 and label Lax; the registry is static, so it is cleared
        // in finally.
        LocalSessionRulesRegistry.Current = new Rules((0, "Lax"));
        try
        {
            await s.Pipeline.ProcessAsync(Lap(), None);
        }
        finally
        {
            LocalSessionRulesRegistry.Current = null;
        }

        // The blocked lap is neither sent nor cached, yet it still gets a NotSentCuts ledger row
        // whose LocalApiOk comes from the rules' LastReadOk.
        Assert.Empty(s.Api.Laps);
        Assert.Equal(0, await s.Store.CountPendingAsync(None));
        var row = await s.LedgerRow();
        Assert.Equal((LapOutcomes.NotSentCuts, "local_cut_rules", "Lax", (bool?)true), (row.Outcome, row.ReasonCode, row.CutRulesLabel, row.LocalApiOk));
    }

    [Fact]
    public async Task Polling_service_sends_the_lap_it_reads_from_the_game()
    {
        var s = new Setup();
        // ScoringMap publishes the game memory area the reader opens; its name is process-wide,
        // which is why this class shares a test collection.
        using var map = new ScoringMap();
        map.Session("Portimao", 3, vehicles: 1);
        // One player car with one completed lap of 98.765 s and sector marks at 30 s and 65 s.
        map.Vehicle(0, "Ana", "Alpine A424 #36", "Hypercar", player: true, laps: 1, lastLap: 98.765, s1: 30, s2: 65);
        using var reader = new SharedMemoryReader(NullLogger<SharedMemoryReader>.Instance, TimeProvider.System);

        var polling = new LapPollingService(reader, new LapDetector(), s.Pipeline, TimeProvider.System, Fast(), NullLogger<LapPollingService>.Instance);
        await polling.StartAsync(None);
        await Until(() => Task.FromResult(s.Api.Laps.Count > 0));
        await polling.StopAsync(None);

        var sent = Assert.Single(s.Api.Laps);
        // Sector 3 is the lap time minus the second mark: 98,765 − 65,000 = 33,765 ms.
        Assert.Equal(("Portimao", "Alpine A424 #36", 98_765, 33_765, "Practice"), (sent.TrackName, sent.CarName, sent.LapTimeMs, sent.Sector3Ms, sent.SessionType));
    }

    [Fact]
    public async Task Ledger_report_sends_day_counters_and_marks_rows_reported()
    {
        var s = new Setup();
        await s.Pipeline.ProcessAsync(Lap(), None);   // accepted: counted only
        // The discard is recorded without any send and becomes an out_of_range ledger row.
        await s.Pipeline.RecordDiscardAsync(new LapDiscard
        {
            Kind = "out_of_range", CapturedAt = Lap().CapturedAt, TrackRaw = "Le Mans", CarRaw = "Porsche 963 #6",
            CarClassRaw = "Hypercar", SessionType = SessionType.Practice, ServerName = "", ObservedLapMs = 900_000, TotalLaps = 3,
        }, None);
        var report = new LapLedgerReportService(s.Ledger, s.Api, TimeProvider.System, s.Options,
            Options.Create(new ConnectorOptions()), NullLogger<LapLedgerReportService>.Instance);

        await report.SendAsync("periodic", None);

        var sent = Assert.Single(s.Api.Reports);
        var day = Assert.Single(sent.Days);
        // Both rows fall on the capture's UTC day, so one day entry holds one of each counter.
        Assert.Equal(("2025-06-14", 1, 1), (day.Day, day.Counters["accepted"], day.Counters["out_of_range"]));
        // Only the discard is listed lap by lap; the accepted lap appears in the counters alone.
        Assert.Equal("out_of_range", Assert.Single(sent.Laps).Outcome);
        // A successful report marks every row as reported.
        Assert.Empty(await s.Ledger.GetUnreportedAsync(10, None));
    }

    [Fact]
    public async Task Ledger_report_pauses_when_the_server_has_no_endpoint()
    {
        var s = new Setup();
        await s.Pipeline.ProcessAsync(Lap(), None);
        s.Api.LedgerAnswer = LedgerSendResult.EndpointMissing;
        var report = new LapLedgerReportService(s.Ledger, s.Api, TimeProvider.System, s.Options,
            Options.Create(new ConnectorOptions()), NullLogger<LapLedgerReportService>.Instance);

        await report.SendAsync("startup", None);
        // This second call sends nothing, since the service stops reporting after EndpointMissing.
        await report.SendAsync("periodic", None);

        Assert.Single(s.Api.Reports);
        // LedgerRow passes only while the row is still unreported.
        await s.LedgerRow();   // still unreported
    }

    [Fact]
    public void Container_resolves_every_hosted_service()
    {
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton(TimeProvider.System)
            .AddGardaBex(PersistenceTests.TempDatabase(), "2.0.0")
            .AddDorrovikApiClient(new DorrovikApiOptions { BaseUrl = new Uri("https://www.racehub.example/api"), ApiKey = "key-1", ConnectorVersion = "2.0.0" });
        // ValidateOnBuild makes a missing dependency fail while the provider is built, not later
        // when a service is resolved.
        using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });

        // Checks both which hosted services are registered and the order they were registered in.
        Assert.Equal(
            new[] { typeof(LapPollingService), typeof(RetryBackgroundService), typeof(LapLedgerReportService) },
            provider.GetServices<IHostedService>().Select(h => h.GetType()));
    }
}

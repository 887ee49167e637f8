using Microsoft.Extensions.Logging;
using GardaBex.Api;
using GardaBex.Api.Models;
using GardaBex.Domain;
using GardaBex.Persistence;
using GardaBex.SharedMemory;

namespace GardaBex.Application;

/// <summary>
/// Processes a <see cref="CompletedLap"/> coming from the shared memory.
///
/// Reliability model: each lap is cached in pending_laps BEFORE the request is sent.
/// Success or duplicate → cache row removed; retryable HTTP failure → <c>attempt_count</c> bumped,
/// row stays in the cache; non-retryable rejection → row removed, lap reported via
/// <see cref="LapNotAccepted"/>.
/// </summary>
public sealed class LapSubmissionPipeline
{
    /// <summary>
    /// Raised after a lap is definitively accepted by the server
    /// (<see cref="SubmitLapResult.Success"/> or <see cref="SubmitLapResult.Duplicate"/>).
    /// Never raised for a cache-buffered lap. Observers running on another thread must marshal
    /// the notification themselves.
    /// </summary>
    public static event EventHandler<CompletedLap>? LapSubmitted;

    /// <summary>
    /// Raised after a lap is permanently refused by the server, or abandoned after too many
    /// transient failures.
    /// </summary>
    public static event EventHandler<LapNotAcceptedInfo>? LapNotAccepted;

    private readonly LapPayloadBuilder _builder;
    private readonly IPendingLapsStore _store;
    private readonly IDorrovikApiClient _apiClient;
    private readonly ILogger<LapSubmissionPipeline> _logger;
    private readonly ILapLedger? _ledger;

    public LapSubmissionPipeline(
        LapPayloadBuilder builder,
        IPendingLapsStore store,
        IDorrovikApiClient apiClient,
        ILogger<LapSubmissionPipeline> logger,
        ILapLedger? ledger = null)
    {
        _builder = builder;
        _store = store;
        _apiClient = apiClient;
        _logger = logger;
        _ledger = ledger;
    }

    public async Task ProcessAsync(CompletedLap lap, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(lap);

        // Refresh only when a rules source exists but has no cut rules yet. This runs before the
        // LocalCutsDisabled check so that check sees the refreshed state.
        var rules = LocalSessionRulesRegistry.Current;
        if (rules is not null && !rules.CutRules.HasValue)
            await rules.RefreshAsync(cancellationToken).ConfigureAwait(false);

        // When local cuts are disabled the lap is only written to the ledger as "not_sent_cuts".
        // It is never cached, never sent and raises no event. It carries no client lap id, so no
        // later outcome update can match that row.
        if (LocalSessionRulesRegistry.LocalCutsDisabled)
        {
            _logger.LogWarning(
                "Tour NON soumis : cuts désactivés (online={IsOnline}, server={Server}, track={Track}, timeMs={LapTimeMs}).",
                lap.IsOnline, lap.ServerName, lap.TrackRaw, lap.LapTimeMs);
            // The payload is built only so the ledger row carries normalized names and times.
            var preview = _builder.Build(lap);
            await RecordAsync(lap, preview, null, LapOutcomes.NotSentCuts, "local_cut_rules", cancellationToken).ConfigureAwait(false);
            return;
        }

        // A fresh id is made for every processed lap. It travels inside the cached payload, so
        // every retry resends the same id. The ledger updates here and in RetryBackgroundService
        // find the row through it.
        var clientLapId = Guid.NewGuid().ToString("D");
        var request = _builder.Build(lap) with { ClientLapId = clientLapId };

        // 1) Cache FIRST: a lap must never be lost between the memory map and the API round-trip.
        var id = await _store.EnqueueAsync(request, lap.CapturedAt, cancellationToken).ConfigureAwait(false);
        // The "pending" ledger row is written before the send, so the outcome updates below have a
        // row to match by clientLapId.
        await RecordAsync(lap, request, clientLapId, LapOutcomes.Pending, null, cancellationToken).ConfigureAwait(false);

        var (normalizedCar, normalizedClass) = _builder.NormalizeForDisplay(lap);
        _logger.LogInformation(
            "Lap queued id={Id} track={Track} car={Car} (raw={CarRaw}) class={Class} (raw={ClassRaw}) timeMs={LapTimeMs} sectorsMs={S1}/{S2}/{S3} rawSectors={Raw1}/{Raw2} cuts={Cuts} lapId={ClientLapId}",
            id, request.TrackName, normalizedCar, request.CarBrut,
            normalizedClass, request.CarClass,
            request.LapTimeMs, request.Sector1Ms, request.Sector2Ms, request.Sector3Ms,
            lap.RawLastSector1, lap.RawLastSector2, request.LocalCutRulesLabel ?? "?", clientLapId);

        // 2) Attempt synchronous submission.
        var result = await _apiClient.SubmitLapAsync(request, cancellationToken).ConfigureAwait(false);

        // Every branch settles the cache row first, then the ledger, and raises events last.
        switch (result)
        {
            // A duplicate means the server already holds the lap, so it is settled like a success.
            // Keeping the row would resend it on every retry pass. The ledger status is always
            // recorded as 200 here, whatever the response carried.
            case SubmitLapResult.Success or SubmitLapResult.Duplicate:
                await _store.RemoveAsync(id, cancellationToken).ConfigureAwait(false);
                await UpdateLedgerAsync(clientLapId,
                        result is SubmitLapResult.Duplicate ? LapOutcomes.Duplicate : LapOutcomes.Accepted, null, null, 200, cancellationToken)
                    .ConfigureAwait(false);
                // Only InvalidOperationException from a subscriber is swallowed. Any other
                // exception leaves ProcessAsync after the cache row has already been removed.
                try
                {
                    LapSubmitted?.Invoke(this, lap);
                }
                catch (InvalidOperationException)
                {
                    // A subscriber bug must not break submission.
                }
                break;

            case SubmitLapResult.ValidationRejected rejected:
                _logger.LogWarning("Lap id={Id} rejected permanently by server: {Reason}", id, rejected.Reason);
                await _store.RemoveAsync(id, cancellationToken).ConfigureAwait(false); // non-retryable error → do not cache
                await UpdateLedgerAsync(clientLapId, LapOutcomes.Rejected, rejected.Code, rejected.Reason, rejected.HttpStatus, cancellationToken)
                    .ConfigureAwait(false);
                RaiseNotAccepted(this, new LapNotAcceptedInfo(
                    request.LapTimeMs, request.TrackName, rejected.Code, rejected.Reason, Abandoned: false));
                break;

            // The row stays cached with its attempt count already at one. Only
            // RetryBackgroundService can abandon it, after MaxAttempts failures in total.
            case SubmitLapResult.TransientFailure failure:
                await _store.MarkFailureAsync(id, failure.Reason, cancellationToken).ConfigureAwait(false);
                await UpdateLedgerAsync(clientLapId, LapOutcomes.Pending, null, failure.Reason, failure.HttpStatus, cancellationToken)
                    .ConfigureAwait(false);
                // stays in the cache → RetryBackgroundService will pick it up; no overlay event yet
                break;

            // An unknown result is treated like a retryable failure, so the row remains for the
            // retry service.
            default:
                _logger.LogError("Unhandled submission result type {Type}", result.GetType().Name);
                await _store.MarkFailureAsync(id, "unknown result type", cancellationToken).ConfigureAwait(false);
                break;
        }
    }

    /// <summary>
    /// Traces a lap counted by the game but not submitted.
    /// Ledger + log only — never enqueued, never sent, never an overlay event.
    /// </summary>
    public async Task RecordDiscardAsync(LapDiscard discard, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(discard);
        // Without a ledger a discard leaves no trace at all, not even the warning below.
        if (_ledger is null)
            return;
        // "no_time" discards go to the ledger only, with no log line.
        if (discard.Kind != LapOutcomes.NoTime)
            _logger.LogWarning(
                "Tour compté par le jeu mais non envoyé ({Kind}) : track={Track}, lapMs={LapMs}, totalLaps={TotalLaps}.",
                discard.Kind, discard.TrackRaw, discard.ObservedLapMs, discard.TotalLaps);
        await _ledger.RecordAsync(new LapLedgerEntry
        {
            CapturedAt = discard.CapturedAt,
            Track = discard.TrackRaw,
            Car = discard.CarRaw,
            CarClass = discard.CarClassRaw,
            SessionType = discard.SessionType.ToString(),
            IsOnline = !string.IsNullOrEmpty(discard.ServerName),
            ServerName = discard.ServerName,
            LapTimeMs = Math.Max(0, discard.ObservedLapMs),
            Outcome = discard.Kind,
            CutRulesLabel = LocalSessionRulesRegistry.Current?.CutRules is { } rules ? rules.Label : null,
            LocalApiOk = LocalSessionRulesRegistry.Current?.LastReadOk,
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// This is internal and static so RetryBackgroundService reports refusals and abandons through
    /// the same event and guard.
    /// </summary>
    internal static void RaiseNotAccepted(object? sender, LapNotAcceptedInfo args)
    {
        try
        {
            LapNotAccepted?.Invoke(sender, args);
        }
        catch (InvalidOperationException)
        {
            // Subscriber bug must not break submission.
        }
    }

    /// <summary>
    /// Mirrors an outcome into the local ledger.
    /// </summary>
    private Task RecordAsync(
        CompletedLap lap, SubmitLapRequest request, string? clientLapId,
        string outcome, string? reasonCode, CancellationToken cancellationToken)
    {
        // The ledger is optional, and with none every ledger write is a completed no-op.
        if (_ledger is null)
            return Task.CompletedTask;
        var entry = new LapLedgerEntry
        {
            ClientLapId = clientLapId,
            CapturedAt = lap.CapturedAt,
            Track = request.TrackName,
            Car = request.CarName,
            CarClass = request.CarClass,
            SessionType = request.SessionType,
            IsOnline = request.IsOnline,
            ServerName = request.ServerName,
            LapTimeMs = request.LapTimeMs,
            Sector1Ms = request.Sector1Ms,
            Sector2Ms = request.Sector2Ms,
            Sector3Ms = request.Sector3Ms,
            RawLastSector1 = lap.RawLastSector1,
            RawLastSector2 = lap.RawLastSector2,
            Outcome = outcome,
            ReasonCode = reasonCode,
            CutRulesLabel = request.LocalCutRulesLabel,
            LocalApiOk = LocalSessionRulesRegistry.Current?.LastReadOk,
        };
        return _ledger.RecordAsync(entry, cancellationToken);
    }

    private Task UpdateLedgerAsync(
        string clientLapId, string outcome, string? reasonCode, string? reasonText,
        int? httpStatus, CancellationToken cancellationToken)
    {
        if (_ledger is null)
            return Task.CompletedTask;
        return _ledger.UpdateOutcomeAsync(clientLapId, outcome, reasonCode, reasonText, httpStatus, 1, cancellationToken);
    }
}

/// <summary>
/// Payload of <see cref="LapSubmissionPipeline.LapNotAccepted"/>: the lap never reached the
/// website, either because the server refused it (<paramref name="Abandoned"/> false) or because
/// it was given up after too many transient failures (true). <paramref name="Code"/> is the
/// site's refusal code, null when there is none.
/// </summary>
public sealed record LapNotAcceptedInfo(
    int LapTimeMs, string TrackName, string? Code, string Reason, bool Abandoned);

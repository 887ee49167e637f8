/*
 * Replays cached laps on a timer. Each pass pulls one batch of pending rows from the store,
 * resubmits each stored payload through the API client, and settles the row by the result: it is
 * removed on success, duplicate or permanent refusal, marked failed on a transient failure, and
 * removed and reported as abandoned once the attempt limit is reached. When a ledger is present,
 * its rows are updated by the payload's client lap id. Refusals and abandonments go out through
 * the submission pipeline's static notification, so observers get a single event stream for both
 * paths.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GardaBex.Api;
using GardaBex.Persistence;

namespace GardaBex.Application;

/// <summary>
/// Replays laps accumulated in the connection cache when the API was unreachable.
/// On success the cache row is removed; on a retryable failure the attempt counter is bumped;
/// on a non-retryable rejection the row is removed and the outcome reported via
/// <see cref="LapSubmissionPipeline"/>.
/// </summary>
public sealed class RetryBackgroundService : BackgroundService
{
    /// <summary>
    /// The limit counts the attempt just made. A row whose stored AttemptCount is 9 fails for the
    /// tenth time (9 + 1 &gt;= 10) and is dropped instead of marked.
    /// </summary>
    private const int MaxAttempts = 10;

    private readonly IPendingLapsStore _store;
    private readonly IDorrovikApiClient _apiClient;
    private readonly TimeProvider _clock;
    private readonly ILogger<RetryBackgroundService> _logger;
    private readonly TimeSpan _interval;
    private readonly int _batchSize;
    private readonly ILapLedger? _ledger;

    public RetryBackgroundService(
        IPendingLapsStore store,
        IDorrovikApiClient apiClient,
        TimeProvider clock,
        IOptions<ConnectorOptions> options,
        ILogger<RetryBackgroundService> logger,
        ILapLedger? ledger = null)
    {
        _ledger = ledger;
        // Options are read once here, so later changes to RetryInterval or RetryBatchSize are not
        // seen by a running service.
        ArgumentNullException.ThrowIfNull(options);
        _store = store;
        _apiClient = apiClient;
        _clock = clock;
        _logger = logger;
        _interval = options.Value.RetryInterval;
        _batchSize = options.Value.RetryBatchSize;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Retry service started (interval={Interval}).", _interval);

        // The wait runs on the injected TimeProvider (net48 has no PeriodicTimer, so each wait is a
        // Delay of RetryInterval after the batch).
        // The first batch runs at once on start, before any wait.
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Batches run inline on this loop, so two passes never overlap.
                await ProcessBatchAsync(stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Any OperationCanceledException from a pass ends the service, whatever raised it.
                // Other exceptions are logged, and the loop still waits before the next pass.
                break;
            }
            catch (Exception ex)
            {
                // Never let an unhandled exception kill the loop.
                _logger.LogError(ex, "Unexpected error in retry loop; continuing after next tick.");
            }

            try
            {
                // The wait starts only after a pass finishes, so the real period is the pass
                // duration plus RetryInterval. Cancellation during the wait exits at once.
                await _clock.Delay(_interval, stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }

        _logger.LogInformation("Retry service stopped.");
    }

    private async Task ProcessBatchAsync(CancellationToken cancellationToken)
    {
        var batch = await _store.GetNextBatchAsync(_batchSize, cancellationToken).ConfigureAwait(false);
        // An empty cache returns quietly, which keeps the log free of a line on every idle tick.
        if (batch.Count == 0) return;

        _logger.LogInformation("Retrying {Count} pending lap(s).", batch.Count);

        foreach (var pending in batch)
        {
            // Rows are sent one at a time, in the order the store returns them. If this call
            // throws rather than returning a result, the rest of the batch waits for the next
            // pass.
            var result = await _apiClient.SubmitLapAsync(pending.Payload, cancellationToken).ConfigureAwait(false);

            switch (result)
            {
                case SubmitLapResult.Success or SubmitLapResult.Duplicate:
                    await _store.RemoveAsync(pending.Id, cancellationToken).ConfigureAwait(false);
                    _logger.LogInformation("Pending lap id={Id} resolved.", pending.Id);
                    // Status 200 is recorded for both success and duplicate, as on the first
                    // attempt.
                    await UpdateLedgerAsync(pending,
                            result is SubmitLapResult.Duplicate ? LapOutcomes.Duplicate : LapOutcomes.Accepted,
                            null, null, 200, cancellationToken)
                        .ConfigureAwait(false);
                    break;

                case SubmitLapResult.ValidationRejected rejected:
                    _logger.LogWarning("Pending lap id={Id} rejected permanently on retry: {Reason}",
                        pending.Id, rejected.Reason);
                    await _store.RemoveAsync(pending.Id, cancellationToken).ConfigureAwait(false);
                    await UpdateLedgerAsync(pending, LapOutcomes.Rejected, rejected.Code, rejected.Reason, rejected.HttpStatus, cancellationToken)
                        .ConfigureAwait(false);
                    LapSubmissionPipeline.RaiseNotAccepted(this, new LapNotAcceptedInfo(
                        pending.Payload.LapTimeMs, pending.Payload.TrackName, rejected.Code, rejected.Reason, Abandoned: false));
                    break;

                case SubmitLapResult.TransientFailure failure:
                    // For example, with AttemptCount 3 the check is 4 >= 10, which is false, so
                    // the row is only marked and retried on a later pass.
                    if (pending.AttemptCount + 1 >= MaxAttempts)
                    {
                        _logger.LogError("Pending lap id={Id} discarded after {Attempts} failed attempts: {Reason}",
                            pending.Id, pending.AttemptCount + 1, failure.Reason);
                        await _store.RemoveAsync(pending.Id, cancellationToken).ConfigureAwait(false);
                        await UpdateLedgerAsync(pending, LapOutcomes.Abandoned, null, failure.Reason, failure.HttpStatus, cancellationToken)
                            .ConfigureAwait(false);
                        // Code is null because no refusal code exists for a transient failure.
                        // Abandoned true tells observers the lap was given up rather than refused.
                        LapSubmissionPipeline.RaiseNotAccepted(this, new LapNotAcceptedInfo(
                            pending.Payload.LapTimeMs, pending.Payload.TrackName, null, failure.Reason, Abandoned: true));
                    }
                    else
                    {
                        await _store.MarkFailureAsync(pending.Id, failure.Reason, cancellationToken).ConfigureAwait(false);
                        await UpdateLedgerAsync(pending, LapOutcomes.Pending, null, failure.Reason, failure.HttpStatus, cancellationToken)
                            .ConfigureAwait(false);
                    }

                    break;

                default:
                    // An unknown result only marks the row. The ledger and observers are not told.
                    await _store.MarkFailureAsync(pending.Id, "unknown result type", cancellationToken).ConfigureAwait(false);
                    break;
            }
        }
    }

    /// <summary>Mirrors a retry outcome into the ledger, matching rows via the client id.</summary>
    private Task UpdateLedgerAsync(
        PendingLap pending, string outcome, string? reasonCode, string? reasonText,
        int? httpStatus, CancellationToken cancellationToken)
    {
        // Without a client lap id there is no ledger row to match, so the update is skipped.
        if (_ledger is null || string.IsNullOrEmpty(pending.Payload.ClientLapId))
            return Task.CompletedTask;
        return _ledger.UpdateOutcomeAsync(
            pending.Payload.ClientLapId, outcome, reasonCode, reasonText, httpStatus, 1, cancellationToken);
    }
}

/*
 * Periodically pulls a batch of pending laps from the store and resubmits each stored payload
 * through the API client. Each entry is then removed, marked as failed or discarded according to
 * the result. The worker handles only what LapSubmissionPipeline left in the store and never
 * rebuilds payloads. Entries in a batch are processed one after another, and a transient failure
 * is retried on later ticks until the attempt cap is reached.
 */
using GardaBex.Api;
using GardaBex.Persistence;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GardaBex.Application;

/// <summary>
/// Worker de retry : périodiquement, lit jusqu'à <c>BatchSize</c> pending et retente la soumission.
/// Règles :
/// - Accepted ou Duplicate → supprime du pending
/// - ValidationRejected → supprime du pending (400 serveur = terminal, pas la peine de retenter)
/// - TransientFailure → MarkFailure. Si <c>AttemptCount + 1 &gt;= MaxAttempts</c>, le tour est supprimé
///   avec un log d'erreur pour éviter l'empilement infini des tours invalides.
///
/// Aucune dépendance Windows : OS-agnostic.
/// </summary>
public sealed class RetryBackgroundService : BackgroundService
{
    /// <summary>
    /// Cap on total attempts, counted as the stored AttemptCount plus the attempt just made.
    /// </summary>
    private const int MaxAttempts = 10;

    private readonly IPendingLapsStore _store;
    private readonly IDorrovikApiClient _apiClient;
    private readonly TimeProvider _clock;
    private readonly ILogger<RetryBackgroundService> _logger;
    private readonly TimeSpan _interval;
    /// <summary>
    /// Upper bound passed to GetNextBatchAsync on each tick, taken from RetryBatchSize.
    /// </summary>
    private readonly int _batchSize;

    public RetryBackgroundService(
        IPendingLapsStore store,
        IDorrovikApiClient apiClient,
        TimeProvider clock,
        IOptions<ConnectorOptions> options,
        ILogger<RetryBackgroundService> logger)
    {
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

        // The first batch runs as soon as the service starts, then once per RetryInterval.
        using var timer = new PeriodicTimer(_interval, _clock);
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await ProcessBatchAsync(stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // An exception anywhere in a batch, including a store call, ends that batch.
                // Entries after the failing one wait for the next tick.
                _logger.LogError(ex, "Unexpected error in retry loop; continuing after next tick.");
            }

            try
            {
                await timer.WaitForNextTickAsync(stoppingToken).ConfigureAwait(false);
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
        var pending = await _store
            .GetNextBatchAsync(_batchSize, cancellationToken)
            .ConfigureAwait(false);

        // An empty batch returns without logging, so idle ticks leave no trace.
        if (pending.Count == 0) return;

        _logger.LogInformation("Retrying {Count} pending lap(s).", pending.Count);

        foreach (var entry in pending)
        {
            var result = await _apiClient
                .SubmitLapAsync(entry.Payload, cancellationToken)
                .ConfigureAwait(false);

            switch (result)
            {
                case SubmitLapResult.Success:
                case SubmitLapResult.Duplicate:
                    await _store.RemoveAsync(entry.Id, cancellationToken).ConfigureAwait(false);
                    _logger.LogInformation("Pending lap id={Id} resolved.", entry.Id);
                    break;

                case SubmitLapResult.ValidationRejected rejected:
                    _logger.LogWarning(
                        "Pending lap id={Id} rejected permanently on retry: {Reason}",
                        entry.Id, rejected.Reason);
                    await _store.RemoveAsync(entry.Id, cancellationToken).ConfigureAwait(false);
                    break;

                case SubmitLapResult.TransientFailure transient:
                    // With AttemptCount 9 the sum is 10, so the entry is removed and logged as
                    // discarded after 10 attempts. With 8 the sum is 9, and the failure is only
                    // recorded.
                    if (entry.AttemptCount + 1 >= MaxAttempts)
                    {
                        _logger.LogError(
                            "Pending lap id={Id} discarded after {Attempts} failed attempts: {Reason}",
                            entry.Id, entry.AttemptCount + 1, transient.Reason);
                        await _store.RemoveAsync(entry.Id, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        await _store.MarkFailureAsync(entry.Id, transient.Reason, cancellationToken).ConfigureAwait(false);
                    }
                    break;

                default:
                    // An unrecognized result is recorded as a failure with a fixed reason and
                    // skips the MaxAttempts check.
                    await _store.MarkFailureAsync(entry.Id, "unknown result type", cancellationToken).ConfigureAwait(false);
                    break;
            }
        }

        _ = _clock;
    }
}

/*
 * Runs a hosted loop that reads a shared-memory snapshot and passes it to the lap detector. When
 * the detector reports a finished lap, the loop awaits the submission pipeline before waiting for
 * the next timer tick. Each pass is awaited in full, so a slow submission delays the next read
 * instead of overlapping it.
 */
using GardaBex.SharedMemory;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GardaBex.Application;

/// <summary>
/// Boucle principale du connecteur :
/// 1. Lit le segment mémoire à chaque intervalle de polling (100 ms par défaut).
/// 2. Transmet le snapshot au détecteur de tours.
/// 3. Sur tour terminé, déclenche la pipeline (stockage + soumission).
///
/// Aucune dépendance Windows ici : tout passe par ISharedMemoryReader.
/// </summary>
public sealed class LapPollingService : BackgroundService
{
    private readonly ISharedMemoryReader _reader;
    private readonly ILapDetector _detector;
    private readonly LapSubmissionPipeline _pipeline;
    private readonly TimeProvider _clock;
    private readonly ILogger<LapPollingService> _logger;
    private readonly TimeSpan _pollInterval;

    public LapPollingService(
        ISharedMemoryReader reader,
        ILapDetector detector,
        LapSubmissionPipeline pipeline,
        TimeProvider clock,
        IOptions<ConnectorOptions> options,
        ILogger<LapPollingService> logger)
    {
        ArgumentNullException.ThrowIfNull(options);
        _reader = reader;
        _detector = detector;
        _pipeline = pipeline;
        _clock = clock;
        _logger = logger;
        _pollInterval = options.Value.PollInterval;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Lap polling loop started (interval={Interval}).", _pollInterval);

        // Driven by the configured PollInterval and the injected TimeProvider. A zero or negative
        // interval makes the PeriodicTimer constructor throw.
        using var timer = new PeriodicTimer(_pollInterval, _clock);
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // The read comes before the first wait, so the first snapshot is taken as soon as
                // the service starts. A null snapshot skips straight to the next tick.
                var snapshot = _reader.TryRead();
                if (snapshot is not null)
                {
                    var completedLap = _detector.Observe(snapshot);
                    if (completedLap is not null)
                    {
                        await _pipeline.ProcessAsync(completedLap, stoppingToken).ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Any cancellation that surfaces from the reader, detector or pipeline ends the
                // loop. Other exceptions are logged, and polling resumes after the next tick.
                break;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error in poll loop; continuing after next tick.");
            }

            try
            {
                // If a pass overran one or more ticks, PeriodicTimer completes at once for a
                // single missed tick rather than replaying each of them.
                await timer.WaitForNextTickAsync(stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }

        _logger.LogInformation("Lap polling loop stopped.");
    }
}

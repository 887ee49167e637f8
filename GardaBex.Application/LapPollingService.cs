/*
 * Runs a background loop that reads a shared-memory snapshot and feeds it to the lap detector. Any
 * completed lap and any pending discard are handed to the submission pipeline. Each pass ends with
 * a delay of the configured poll interval on the injected clock, so the interval runs from the end
 * of processing rather than at a fixed rate. An OperationCanceledException from any step ends the
 * loop. Other exceptions are logged and the loop keeps going.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GardaBex.SharedMemory;

namespace GardaBex.Application;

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

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // A null snapshot skips detection for this pass but still waits the interval.
                var snapshot = _reader.TryRead();
                if (snapshot is not null)
                {
                    var lap = _detector.Observe(snapshot);
                    if (lap is not null)
                    {
                        // Awaited in line, so a slow submission delays the next read.
                        await _pipeline.ProcessAsync(lap, stoppingToken).ConfigureAwait(false);
                    }

                    // Discards are taken on every snapshot, whether or not a lap completed.
                    var discard = _detector.TakeDiscard();
                    if (discard is not null)
                    {
                        await _pipeline.RecordDiscardAsync(discard, stoppingToken).ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception exception)
            {
                // Logging instead of rethrowing keeps one faulty snapshot or submission from
                // stopping lap capture.
                _logger.LogError(exception, "Unexpected error in poll loop; continuing after next tick.");
            }

            try
            {
                // Kept outside the try above so the delay still runs after a logged error,
                // avoiding a tight failure loop.
                await _clock.Delay(_pollInterval, stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }

        _logger.LogInformation("Lap polling loop stopped.");
    }
}

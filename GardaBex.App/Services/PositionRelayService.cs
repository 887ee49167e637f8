/*
 * Runs one background loop that, every 250 ms, may upload the positions of all vehicles read from
 * shared memory for the current race. Whether it uploads depends on the server's check-in answer,
 * fetched on the first tick and then roughly every 30 s, which sets `_isRelay` and `_raceId`. Both
 * fields are written and read only by that loop. `CheckinChanged` reports the relay state once on
 * the first successful check-in and again on every change after that. `Start` launches the loop,
 * `Stop` cancels it, and `Dispose` cancels, waits briefly and releases the token source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GardaBex.Api;
using GardaBex.Api.Models;
using GardaBex.SharedMemory;
using System.Net.Http.Json;
using GardaBex.App.Resources;

namespace GardaBex.App.Services;

/// <summary>
/// Pushes all visible vehicle positions to the server when this connector is the elected relay.
/// Checks the relay status every 30s; uploads happen every 250 ms once the relay flag flips on.
///
/// Falls back to "non-relay" mode silently if the SHM has no positions or the server is unreachable
/// — never throws into the main loop.
/// </summary>
internal sealed class PositionRelayService : IDisposable
{
    private readonly ISharedMemoryReader _reader;
    private readonly IDorrovikApiClient _api;
    /// <summary>
    /// Requests the relative path "connector/checkin", so this client's base address decides which
    /// server is asked.
    /// </summary>
    private readonly HttpClient _statusHttp;
    private readonly ILogger<PositionRelayService> _logger;
    private readonly CancellationTokenSource _cts = new();
    private Task? _loop;

    private static readonly TimeSpan UploadInterval = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan RelayCheckInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// `MinValue` makes the very first tick run a relay check immediately.
    /// </summary>
    private DateTimeOffset _nextRelayCheck = DateTimeOffset.MinValue;
    private bool _isRelay;
    /// <summary>
    /// Stays null until the server sends a race id; while it is null nothing is uploaded, even when
    /// relay.
    /// </summary>
    private int? _raceId;
    /// <summary>
    /// Null until the first successful check-in; it separates the first report from later flips.
    /// </summary>
    private bool? _lastCheckinReported;

    /// <summary>Fires when the relay status is first learned and whenever it flips afterwards.</summary>
    public event EventHandler<bool>? CheckinChanged;

    public PositionRelayService(
        ISharedMemoryReader reader,
        IDorrovikApiClient api,
        HttpClient statusHttp,
        ILogger<PositionRelayService> logger)
    {
        _reader = reader;
        _api = api;
        _statusHttp = statusHttp;
        _logger = logger;
    }

    public void Start() => _loop = Task.Run(() => RunLoopAsync(_cts.Token));

    public void Stop()
    {
        // `Cancel` on an already disposed token source throws `ObjectDisposedException`, which is
        // ignored here.
        try { _cts.Cancel(); } catch (ObjectDisposedException) { /* during shutdown */ }
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
        _logger.LogInformation("Position relay service started (idle — polls relay status every {Interval}s).", RelayCheckInterval.TotalSeconds);

        while (!ct.IsCancellationRequested)
        {
            try
            {
                if (DateTimeOffset.UtcNow >= _nextRelayCheck)
                {
                    await RefreshRelayStatusAsync(ct).ConfigureAwait(false);
                    // If the refresh throws, this line is skipped and the check is retried on the
                    // next tick 250 ms later. A non-success status returns normally and waits the
                    // full 30 s.
                    _nextRelayCheck = DateTimeOffset.UtcNow.Add(RelayCheckInterval);
                }

                if (_isRelay && _raceId is int raceId)
                {
                    // An empty list skips the upload for this tick.
                    IReadOnlyList<VehiclePosition> positions = _reader.ReadAllVehiclePositions();
                    if (positions.Count > 0)
                    {
                        // Speed is converted from m/s with ×3.6 and rounded, e.g. 25 m/s becomes
                        // 90 km/h; the boolean flags are sent as 1 or 0.
                        RacePositionsRequest req = new()
                        {
                            RaceId = raceId,
                            Positions = positions.Select(p => new RacePositionEntry
                            {
                                CarId = p.CarId,
                                PilotName = p.DriverName,
                                VehicleName = p.VehicleName,
                                CarModel = p.CarModel,
                                Class = p.VehicleClass,
                                X = p.X,
                                Z = p.Z,
                                SpeedKmh = (int)Math.Round(p.SpeedMps * 3.6),
                                PitLimiter = p.SpeedLimiterOn ? 1 : 0,
                                Place = p.Place,
                                Laps = p.TotalLaps,
                                InPits = p.InPits ? 1 : 0,
                                IsPlayer = p.IsPlayer ? 1 : 0
                            }).ToList()
                        };

                        // At most one upload per tick, so uploads come roughly every 250 ms plus
                        // the request time.
                        await _api.SubmitRacePositionsAsync(req, ct).ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Cancellation from the token ends the loop; all other errors, an HTTP timeout
                // among them, only skip this tick.
                break;
            }
            catch (Exception ex)
            {
                // Never let a single tick kill the loop or crash the host.
                _logger.LogDebug(ex, "Position relay tick failed (silent, will retry).");
            }

            // Cancellation cuts the wait short so `Stop` ends the loop without waiting out the
            // interval.
            try { await Task.Delay(UploadInterval, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
        }

        _logger.LogInformation("Position relay service stopped.");
    }

    private async Task RefreshRelayStatusAsync(CancellationToken ct)
    {
        HttpResponseMessage response = await _statusHttp
            .GetAsync("connector/checkin", ct)
            .ConfigureAwait(false);

        // A failed status keeps the previous relay flag and race id.
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogDebug("Relay status check non-success: {Status}", response.StatusCode);
            return;
        }

        RelayStatusResponse? body = await response.Content
            .ReadFromJsonAsync<RelayStatusResponse>(_jsonOptions, ct)
            .ConfigureAwait(false);

        // A missing body or `Success` false likewise leaves the previous state untouched.
        if (body is not { Success: true }) return;

        bool previousState = _isRelay;
        _isRelay = body.IsRelay;
        // The race id is overwritten even with null, which pauses uploads until a later check
        // supplies one.
        _raceId = body.RaceId;

        // After the first report, the event fires only when the relay flag actually flips.
        if (previousState != body.IsRelay && _lastCheckinReported.HasValue)
        {
            _logger.LogInformation(body.IsRelay ? AppStrings.MsgRelayElected : AppStrings.MsgRelayNotElected);
            CheckinChanged?.Invoke(this, body.IsRelay);
        }
        else if (!_lastCheckinReported.HasValue)
        {
            // The first successful check-in always reports its state once, relay or not.
            _logger.LogInformation(body.IsRelay ? AppStrings.MsgRelayActive : AppStrings.MsgRelayNonRelay);
            CheckinChanged?.Invoke(this, body.IsRelay);
        }

        _lastCheckinReported = _isRelay;
    }

    public void Dispose()
    {
        Stop();
        // Waits at most 2 s for the loop to exit. `Wait` throws `AggregateException` if the task
        // ended faulted or canceled.
        try { _loop?.Wait(TimeSpan.FromSeconds(2)); }
        catch (AggregateException) { /* expected on cancel */ }
        catch (ObjectDisposedException) { /* host tears down before loop exits */ }
        // Disposed after the wait so the loop is not still reading the token when it goes away.
        _cts.Dispose();
    }

    /// <summary>
    /// With the snake-case policy below, the JSON fields map as `success`, `is_relay` and
    /// `race_id`; matching is case-insensitive.
    /// </summary>
    private sealed record RelayStatusResponse(bool Success, bool IsRelay, int? RaceId);
    private static readonly System.Text.Json.JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true
    };
}

using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GardaBex.Api;
using GardaBex.Api.Models;
using GardaBex.SharedMemory;

namespace GardaBex.App;

/// <summary>
/// Background service that relays vehicle positions to the DORROVIK backend during live races.
///
/// Guarantees:
///   1. SILENT — never shows dialog boxes. Errors only go to the log.
///   2. GRACEFUL — skips the current tick if anything fails; tries again on the next.
/// </summary>
internal sealed class PositionRelayService : IDisposable
{
    // Upload cadence between ticks.
    private static readonly TimeSpan UploadInterval = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan RelayCheckInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan FailureBackoffMin = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan FailureBackoffMax = TimeSpan.FromSeconds(30);

    // Consecutive upload failures before the overlay is told relaying is broken.
    // Outdated-endpoint failures surface instantly via ConnectorOutdated instead.
    private const int FailuresBeforeErrorState = 3;

    // snake_case to match the backend's payload reader.
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
    };

    private readonly ISharedMemoryReader _reader;
    private readonly IDorrovikApiClient _api;
    private readonly HttpClient _statusHttp;
    private readonly ILogger<PositionRelayService> _logger;
    private readonly CancellationTokenSource _cts = new();
    private Task? _loop;
    private bool _isRelay;
    private int? _raceId;
    private bool? _lastCheckinReported;
    private int _consecutiveFailures;
    /// <summary>
    /// MinValue makes the first tick query relay status at once.
    /// </summary>
    private DateTimeOffset _nextRelayCheck = DateTimeOffset.MinValue;
    /// <summary>
    /// Zero means no running session has been seen yet, which disables change detection.
    /// </summary>
    private double _lastElapsedSec;
    private bool _errorStateReported;

    /// <summary>Raised when the race check-in (the server's relay context) is authoritatively on/off.</summary>
    public event EventHandler<bool>? CheckinChanged;

    /// <summary>Raised when uploads stop / recover: true = sustained failure.</summary>
    public event EventHandler<bool>? RelayErrorChanged;

    /// <summary>Raised when the backend reports the connector is outdated for the current Open.
    /// The relay stops and the message is passed on.</summary>
    public event EventHandler<string>? ConnectorOutdated;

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

    public void Start()
    {
        // The loop runs on the thread pool, so every event is raised off the UI thread.
        _loop = Task.Run(() => RunLoopAsync(_cts.Token));
    }

    public void Stop()
    {
        // Stop may be called after Dispose, when Cancel throws ObjectDisposedException.
        try { _cts.Cancel(); } catch (ObjectDisposedException) { }
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
        _logger.LogInformation("Position relay service started (idle — polls relay status every {Interval}s).",
            RelayCheckInterval.TotalSeconds);

        while (!ct.IsCancellationRequested)
        {
            try
            {
                if (DateTimeOffset.UtcNow >= _nextRelayCheck)
                {
                    await RefreshRelayStatusAsync(ct).ConfigureAwait(false);
                    // The next check is scheduled after the refresh returns, including failed
                    // ones. A forced check set to MinValue by the outcome handler only takes
                    // effect on the following tick.
                    _nextRelayCheck = DateTimeOffset.UtcNow + RelayCheckInterval;
                }

                // Uploads need both an active relay flag and a race id. The id is copied to a
                // local for this tick.
                if (_isRelay && _raceId is int raceId)
                {
                    var vehicles = _reader.ReadAllVehiclePositions();
                    var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                    // Session elapsed time tags this tick. 0 / negative = no running
                    // session, so the tick is sent without a timestamp tag.
                    var sessionElapsed = _reader.ReadSessionTimeElapsedSec();
                    // The elapsed time and snapshot time are either both sent or both null.
                    bool hasTimer = sessionElapsed > 0;
                    double? elapsedSent = hasTimer ? sessionElapsed : null;
                    long? snapshotSent = hasTimer ? nowMs : null;

                    // Session change detection: the timeline restarted from 0.
                    // Force an immediate server resync so the fresh session maps to the
                    // right race.
                    if (hasTimer && _lastElapsedSec > 0 && sessionElapsed < _lastElapsedSec - 30)
                    {
                        // The 30 s margin ignores small backward jitter. A drop from 1800 s to 5 s
                        // counts as a new session.
                        _logger.LogInformation(
                            "Session change detected (elapsed {Old:F0}s -> {New:F0}s) — forcing relay context resync.",
                            _lastElapsedSec, sessionElapsed);
                        _nextRelayCheck = DateTimeOffset.MinValue;
                    }
                    // This is updated only while a session timer runs. After an idle gap, the next
                    // session is still compared with the last running one.
                    if (hasTimer) _lastElapsedSec = sessionElapsed;

                    // With no vehicles, nothing is posted and the outcome handler is not run, so
                    // the failure count and error state stay unchanged.
                    if (vehicles.Count > 0)
                    {
                        var entries = new List<RacePositionEntry>(vehicles.Count);
                        foreach (var v in vehicles)
                        {
                            // A per-vehicle catch means one bad record drops only that vehicle,
                            // not the whole tick.
                            try
                            {
                                // A vehicle without finite X and Z is dropped rather than sent
                                // with zeroed coordinates.
                                if (!double.IsFinite(v.X) || !double.IsFinite(v.Z))
                                    continue;

                                // Worked example: 50 m/s gives 180 km/h. The value is clamped to
                                // -100..600 before rounding, and NaN or infinite speed is sent as
                                // 0.
                                var speedKmh = double.IsFinite(v.SpeedMps)
                                    ? (int)Math.Round(Math.Clamp(v.SpeedMps * 3.6, -100, 600))
                                    : 0;

                                entries.Add(new RacePositionEntry
                                {
                                    CarId = v.CarId,
                                    PilotName = v.DriverName ?? string.Empty,
                                    VehicleName = v.VehicleName ?? string.Empty,
                                    CarModel = v.CarModel ?? string.Empty,
                                    Class = v.VehicleClass ?? string.Empty,
                                    X = v.X,
                                    Z = v.Z,
                                    SpeedKmh = speedKmh,
                                    PitLimiter = v.SpeedLimiterOn ? 1 : 0,
                                    Place = v.Place,
                                    Laps = v.TotalLaps,
                                    InPits = v.InPits ? 1 : 0,
                                    IsPlayer = v.IsPlayer ? 1 : 0,
                                });
                            }
                            catch (Exception vEx)
                            {
                                _logger.LogDebug(vEx, "Vehicle entry skipped (toxic data).");
                            }
                        }

                        if (entries.Count > 0)
                        {
                            var request = new RacePositionsRequest
                            {
                                RaceId = raceId,
                                // Instant tagged with the session's elapsed time.
                                SessionTimeElapsedSec = elapsedSent,
                                SnapshotAtMs = snapshotSent,
                                PositionsAtMs = nowMs,
                                Positions = entries,
                            };

                            var ok = await _api.SubmitRacePositionsAsync(request, ct).ConfigureAwait(false);
                            await HandleSubmitOutcomeAsync(ok, ct).ConfigureAwait(false);
                        }
                        else
                        {
                            _logger.LogWarning("All {Count} vehicles skipped as toxic — tick not posted.", vehicles.Count);
                        }
                    }
                }
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Position relay tick failed (silent, will retry).");
            }

            // The tick interval also applies after a failed tick.
            try { await Task.Delay(UploadInterval, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
        }

        _logger.LogInformation("Position relay service stopped.");
    }

    /// <summary>
    /// Post-tick state machine for upload outcomes:
    ///  - success  → reset the failure counter; if the error state was shown, clear it
    ///  - outdated → API reported the connector version is below the Open's minimum:
    ///               pause the relay, postpone the status refresh 10min,
    ///               signal immediately (every attempt fails identically)
    ///  - failure  → count it; once FailuresBeforeErrorState consecutive failures pile up,
    ///               signal the overlay and keep retrying
    /// </summary>
    private async Task HandleSubmitOutcomeAsync(bool ok, CancellationToken ct)
    {
        if (ok)
        {
            if (_consecutiveFailures > 0)
                _logger.LogInformation("Race positions upload recovered after {N} failure(s).", _consecutiveFailures);
            _consecutiveFailures = 0;
            if (_errorStateReported)
            {
                _errorStateReported = false;
                RelayErrorChanged?.Invoke(this, false);
            }
            return;
        }

        // This is checked before the counter is incremented, so an outdated connector never counts
        // as a failure and skips the backoff delay.
        if (_api.ConnectorOutdated)
        {
            // _raceId is kept. Only the status refresh, postponed 10 minutes here, can turn
            // relaying back on.
            _isRelay = false;
            _nextRelayCheck = DateTimeOffset.UtcNow.AddMinutes(10);
            _logger.LogWarning("Relay stopped: connector outdated for this Open ({Msg}).", _api.ConnectorOutdatedMessage);
            ConnectorOutdated?.Invoke(this, _api.ConnectorOutdatedMessage ?? "Connecteur trop ancien pour cet Open.");
            return;
        }

        _consecutiveFailures++;
        // The flag makes the event fire once per failure streak. Only a successful upload clears
        // it.
        if (_consecutiveFailures >= FailuresBeforeErrorState && !_errorStateReported)
        {
            _errorStateReported = true;
            _logger.LogWarning(
                "Race positions upload failing ({N} consecutive) — relay error state raised.",
                _consecutiveFailures);
            RelayErrorChanged?.Invoke(this, true);
            // Retry the relay-status check right away: the backend may have come back,
            // and the next tick's upload will confirm either way.
            _nextRelayCheck = DateTimeOffset.MinValue;
        }

        // Exponential backoff on network/server failure so we don't hammer.
        var delay = TimeSpan.FromTicks(Math.Min(FailureBackoffMax.Ticks, FailureBackoffMin.Ticks * (1L << Math.Min(_consecutiveFailures - 1, 5))));
        // This delay blocks the loop, so it adds to the 500 ms tick interval. Worked numbers:
        // failures 1 to 5 give 2, 4, 8, 16 and 32 s. The last is capped to 30 s, and the shift
        // stops at 5, so every later failure waits 30 s. Cancellation ends the wait early, and the
        // loop then exits at its own delay.
        try { await Task.Delay(delay, ct).ConfigureAwait(false); }
        catch (OperationCanceledException) { }
    }

    private async Task RefreshRelayStatusAsync(CancellationToken ct)
    {
        try
        {
            using var response = await _statusHttp
                .GetAsync("api/race-positions/relay-status", ct)
                .ConfigureAwait(false);

            // _raceId is kept here. Clearing _isRelay alone is enough to stop uploads.
            if (!response.IsSuccessStatusCode)
            {
                if (_isRelay)
                {
                    _logger.LogWarning("Relay status endpoint returned {Code} — pausing uploads.", (int)response.StatusCode);
                    _isRelay = false;
                }
                return;
            }

            var body = await response.Content
                .ReadFromJsonAsync<RelayStatusResponse>(_jsonOptions, ct)
                .ConfigureAwait(false);

            // This covers both a JSON null body and Success = false.
            if (body is not { Success: true })
            {
                if (_isRelay) _logger.LogInformation("Relay status returned no relay context — pausing uploads.");
                _isRelay = false;
                _raceId = null;
                return;
            }

            if (body.IsRelay && body.RaceId is int id)
            {
                if (!_isRelay || _raceId != id)
                    _logger.LogInformation("Relay context active — raceId={RaceId}.", id);
                _isRelay = true;
                _raceId = id;
            }
            else
            {
                if (_isRelay) _logger.LogInformation("Relay context inactive — pausing uploads.");
                _isRelay = false;
                _raceId = null;
            }
            // The first successful answer is always reported, later ones only on a change.
            if (_lastCheckinReported != _isRelay) CheckinChanged?.Invoke(this, _isRelay);
            _lastCheckinReported = _isRelay;
        }
        catch (Exception ex)
        {
            // Network errors and cancellation are swallowed here. The previous relay context stays
            // in force, so uploads continue with the last known race id.
            _logger.LogDebug(ex, "Relay status refresh failed — will retry.");
        }
    }

    public void Dispose()
    {
        Stop();
        // The wait is capped at 2 s, and a faulted loop's exception is ignored.
        try { _loop?.Wait(TimeSpan.FromSeconds(2)); }
        catch (AggregateException) { }
        catch (ObjectDisposedException) { }
        _cts.Dispose();
    }

    private sealed record RelayStatusResponse(bool Success, bool IsRelay, int? RaceId);
}

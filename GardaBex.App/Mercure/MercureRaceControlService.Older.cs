using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GardaBex.Overlays;

namespace GardaBex.App.Mercure;

/// <summary>
/// Orchestrates the bridge between the DORROVIK Racing Mercure hub and the local
/// overlay manager. Lifecycle:
///
///   1. Bootstrap — call the subscribe endpoint with the API key
///      to get a subscriber JWT and the topics to listen to.
///   2. Connect — open the <see cref="MercureSseClient"/> against the hub URL.
///   3. Dispatch — for each typed event:
///        * <c>flag</c>     → overlay (drapeau)
///        * <c>cat_flag</c> → overlay (CaT pit flag)
///        * <c>pit</c>      → overlay (cosmetic; PitGate already enforces)
///        * <c>direction</c>→ overlay (race marshal message)
///        * <c>heartbeat</c>→ ignored
///
/// Reconnect logic: if the SSE stream ends (network blip / server suspend,
/// intermediate proxy reset), we wait briefly and re-subscribe with the
/// last-seen event id so the hub backfills what was missed.
/// </summary>
internal sealed class MercureRaceControlService : IDisposable
{
    /// <summary>
    /// Interval after which the current session is cancelled and a fresh
    /// subscriber JWT is requested, so the Mercure hub never sees a stale token.
    /// </summary>
    private static readonly TimeSpan JwtRenewInterval = TimeSpan.FromMinutes(3);

    /// <summary>
    /// Watchdog deadline for socket-death detection. If we go 45s+ without any
    /// event, the stream is treated as silently dead. Recycle the session so we
    /// re-subscribe and resume from <see cref="_lastEventId"/>.
    /// </summary>
    private static readonly TimeSpan WatchdogTimeout = TimeSpan.FromSeconds(45);

    /// <summary>Backoff between full reconnect attempts (subscribe + SSE).</summary>
    private static readonly TimeSpan ReconnectBackoff = TimeSpan.FromSeconds(2);

    private readonly Uri _apiBase;
    private readonly Uri _hubBase;
    private readonly string _apiKey;
    private readonly IOverlayManager _overlays;
    private readonly ILogger<MercureRaceControlService> _logger;
    private readonly CancellationTokenSource _cts = new();
    private Task? _loop;
    private string? _lastEventId;

    public MercureRaceControlService(
        Uri apiBase,
        Uri hubBase,
        string apiKey,
        IOverlayManager overlays,
        ILogger<MercureRaceControlService> logger)
    {
        ArgumentNullException.ThrowIfNull(apiBase);
        ArgumentNullException.ThrowIfNull(hubBase);
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);
        ArgumentNullException.ThrowIfNull(overlays);

        // A trailing slash is forced because relative URIs resolved against a base without one
        // replace its last path segment, e.g. ".../api" plus "subscribe" gives ".../subscribe".
        _apiBase = apiBase.AbsoluteUri.EndsWith('/') ? apiBase : new Uri(apiBase.AbsoluteUri + "/");
        _hubBase = hubBase;
        _apiKey = apiKey;
        _overlays = overlays;
        _logger = logger;
    }

    public void Start()
    {
        _loop = Task.Run(() => RunForeverAsync(_cts.Token));
    }

    public void Stop()
    {
        try { _cts.Cancel(); }
        catch (ObjectDisposedException) { /* already disposed */ }
    }

    private async Task RunForeverAsync(CancellationToken ct)
    {
        _logger.LogInformation("Mercure race-control service started.");
        using var subscribeClient = new MercureSubscribeClient(_apiBase, _apiKey);
        var sse = new MercureSseClient(_hubBase);

        while (!ct.IsCancellationRequested)
        {
            try
            {
                var sub = await subscribeClient.SubscribeAsync(ct).ConfigureAwait(false);
                // An unusable subscribe response is retried after a longer 15s pause instead of
                // the 2s backoff.
                if (sub is null || sub.Topics is null || string.IsNullOrEmpty(sub.Jwt))
                {
                    // This continue skips the backoff delay below, so the 15s wait is the whole
                    // pause before the next subscribe.
                    await Task.Delay(TimeSpan.FromSeconds(15), ct).ConfigureAwait(false);
                    continue;
                }

                // Per-session CTS so JWT renewal can force-cancel just the SSE
                // loop without tearing down the service-level cancellation.
                using var sessionCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // One-shot timer with an infinite period: each session lives at most
                // JwtRenewInterval (3 minutes) before it is cancelled and a new JWT is fetched.
                using var renewTimer = new Timer(_ =>
                {
                    try { sessionCts.Cancel(); }
                    catch (ObjectDisposedException) { /* session already torn down */ }
                }, null, JwtRenewInterval, Timeout.InfiniteTimeSpan);

                // When renewal cancels the session, OperationCanceledException lands in the
                // general catch, because the filter below only matches service-level cancellation.
                await StreamSessionAsync(sse, sub.Topics, sub.Jwt, sessionCts.Token).ConfigureAwait(false);
                // Stream ended by JWT renewal — fall through, reconnect below.
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Mercure session ended with error — reconnecting.");
            }

            // Cancellation during the backoff must also end the loop, otherwise Stop() could be
            // missed here.
            try { await Task.Delay(ReconnectBackoff, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
        }

        _logger.LogInformation("Mercure race-control service stopped.");
    }

    private async Task StreamSessionAsync(
        MercureSseClient sse,
        IReadOnlyList<string> topics,
        string jwt,
        CancellationToken sessionCt)
    {
        using var watchdogCts = CancellationTokenSource.CreateLinkedTokenSource(sessionCt);
        // Written by the stream loop and read on a timer thread with no lock; a stale read can
        // only delay the watchdog by one period.
        var lastTickUtc = DateTimeOffset.UtcNow;
        // Watchdog timer fires every WatchdogTimeout and cancels the session
        // once no event has arrived for longer than WatchdogTimeout.
        using var watchdog = new Timer(_ =>
        {
            // With checks every 45s and a 45s threshold, a dead stream is detected between 45s and
            // about 90s after its last event.
            if (DateTimeOffset.UtcNow - lastTickUtc > WatchdogTimeout)
            {
                _logger.LogDebug("Mercure watchdog fired (no events for {Sec}s) — recycling session.", WatchdogTimeout.TotalSeconds);
                try { watchdogCts.Cancel(); }
                catch (ObjectDisposedException) { /* session already torn down */ }
            }
        }, null, WatchdogTimeout, WatchdogTimeout);

        // Resuming from _lastEventId lets the hub replay missed events; it persists across
        // sessions and renewals for the life of the service.
        await foreach (var ev in sse.StreamAsync(topics, jwt, _lastEventId, watchdogCts.Token).ConfigureAwait(false))
        {
            lastTickUtc = DateTimeOffset.UtcNow;
            // Events without an id keep the previous resume point, so an id-less event never
            // resets it.
            if (!string.IsNullOrEmpty(ev.Id))
            {
                _lastEventId = ev.Id;
            }

            // Dispatch runs inline, so slow overlay handling also delays the watchdog tick for the
            // next event.
            DispatchEvent(ev);
        }
    }

    private void DispatchEvent(MercureEvent ev)
    {
        try
        {
            // Only JsonException is caught here; exceptions from the overlay manager propagate and
            // end the session, which then reconnects.
            using var doc = System.Text.Json.JsonDocument.Parse(ev.DataJson);
            var payload = doc.RootElement;
            switch (ev.Type)
            {
                case "flag":
                    HandleFlag(payload);
                    break;
                case "cat_flag":
                    HandleCatFlag(payload);
                    break;
                case "pit":
                    HandlePit(payload);
                    break;
                case "direction":
                    HandleDirection(payload);
                    break;
                case "heartbeat":
                case "hello":
                    // No-op.
                    break;
                default:
                    _logger.LogTrace("Mercure event ignored: type={Type}", ev.Type);
                    break;
            }
        }
        catch (System.Text.Json.JsonException ex)
        {
            _logger.LogWarning(ex, "Mercure event payload not JSON: type={Type}", ev.Type);
        }
    }

    private void HandleFlag(System.Text.Json.JsonElement payload)
    {
        // A missing or non-string event_type becomes empty and falls to the default branch of
        // MapFlagToStatus.
        var eventType = TryGet(payload, "event_type") ?? string.Empty;
        var label = TryGet(payload, "label");
        var status = MapFlagToStatus(eventType, label);
        // MapFlagToStatus always returns a non-null status, so this check never skips.
        if (status is not null)
        {
            _overlays.UpdateRaceControl(status);
        }
    }

    private void HandleCatFlag(System.Text.Json.JsonElement payload)
    {
        var eventType = TryGet(payload, "event_type") ?? string.Empty;
        var category = TryGet(payload, "category");
        // When label is absent and category is null, the title falls back to " — " plus the event
        // type.
        var label = TryGet(payload, "label") ?? $"{category} — {eventType}";

        _overlays.UpdateRaceControl(new RaceControlStatus
        {
            EventType = eventType,
            Title = label.ToUpperInvariant(),
            Subtitle = category ?? string.Empty,
            Severity = MapCatSeverity(eventType),
            // CaT flags stay until the next CaT flag arrives — no auto-hide
            // (driver-acknowledged states like "order sent" or "pit closed" are
            // operational, not contextual).
        });
    }

    private void HandlePit(System.Text.Json.JsonElement payload)
    {
        var eventType = TryGet(payload, "event_type") ?? string.Empty;
        var label = TryGet(payload, "label");
        _overlays.UpdateRaceControl(new RaceControlStatus
        {
            EventType = eventType,
            Title = (label ?? eventType).ToUpperInvariant(),
            Subtitle = string.Empty,
            Severity = eventType == "pit_closed" ? RaceControlSeverity.Orange : RaceControlSeverity.Info,
        });
    }

    private void HandleDirection(System.Text.Json.JsonElement payload)
    {
        var type = TryGet(payload, "type") ?? "info";
        var title = TryGet(payload, "title") ?? "DIRECTION DE COURSE";
        var message = TryGet(payload, "message") ?? string.Empty;

        _overlays.UpdateRaceControl(new RaceControlStatus
        {
            EventType = $"direction_{type}",
            Title = title.ToUpperInvariant(),
            Subtitle = message,
            Severity = MapDirectionSeverity(type),
            AutoHideAfter = TimeSpan.FromSeconds(10),
        });
    }

    private static RaceControlStatus? MapFlagToStatus(string eventType, string? label)
    {
        // Only green, chequered and pit open/closed auto-hide; yellow, red, VSC and unknown flags
        // stay until replaced.
        var (sev, title, autoHide) = eventType switch
        {
            "green" or "green_countdown" => (RaceControlSeverity.Green, "DRAPEAU VERT", (TimeSpan?)TimeSpan.FromSeconds(10)),
            "yellow" or "fcy_announce" or "fcy_deployed" or "fcy_countdown" => (RaceControlSeverity.Yellow, "FULL COURSE YELLOW", null),
            "red" => (RaceControlSeverity.Red, "DRAPEAU ROUGE", null),
            "vsc_announce" or "vsc_deployed" or "vsc_countdown" => (RaceControlSeverity.Vsc, "VIRTUAL SAFETY CAR", null),
            "chequered" => (RaceControlSeverity.Green, "DRAPEAU À DAMIER", TimeSpan.FromSeconds(15)),
            "pit_open" => (RaceControlSeverity.Info, "PIT LANE OUVERTE", TimeSpan.FromSeconds(8)),
            "pit_closed" => (RaceControlSeverity.Orange, "PIT LANE FERMÉE", TimeSpan.FromSeconds(8)),
            _ => (RaceControlSeverity.Info, label ?? eventType.ToUpperInvariant(), (TimeSpan?)null),
        };

        return new RaceControlStatus
        {
            EventType = eventType,
            Title = title,
            Subtitle = (label is not null && !title.Equals(label, StringComparison.OrdinalIgnoreCase))
                ? label
                : string.Empty,
            Severity = sev,
            AutoHideAfter = autoHide,
        };
    }

    private static RaceControlSeverity MapCatSeverity(string eventType) => eventType switch
    {
        "cat_yellow" => RaceControlSeverity.Yellow,
        "cat_ready" => RaceControlSeverity.Orange,
        "cat_green" => RaceControlSeverity.Green,
        _ => RaceControlSeverity.Info,
    };

    private static RaceControlSeverity MapDirectionSeverity(string type) => type switch
    {
        "warning" => RaceControlSeverity.Yellow,
        "penalty" => RaceControlSeverity.Orange,
        "alert" => RaceControlSeverity.Red,
        _ => RaceControlSeverity.Info,
    };

    private static string? TryGet(System.Text.Json.JsonElement el, string prop)
    {
        if (!el.TryGetProperty(prop, out var v)) return null;
        // Non-string values such as numbers or null are treated as absent, not converted.
        return v.ValueKind == System.Text.Json.JsonValueKind.String ? v.GetString() : null;
    }

    public void Dispose()
    {
        Stop();
        // Waits at most 2s; a loop still running after that is abandoned and keeps running against
        // a disposed token source.
        try { _loop?.Wait(TimeSpan.FromSeconds(2)); }
        catch (AggregateException) { /* expected during shutdown race */ }
        catch (ObjectDisposedException) { /* watchdog Timer already disposed */ }
        // Disposing after a timed-out wait can make later access to _cts throw
        // ObjectDisposedException, which Stop() already tolerates.
        _cts.Dispose();
    }
}

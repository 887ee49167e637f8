/*
 * Keeps a Mercure server-sent-events subscription alive and turns its race-control events into
 * overlay updates. RunForeverAsync runs on a background task and repeats one cycle until Stop
 * cancels: get topics and a JWT from the subscribe client, open one SSE session through
 * StreamSessionAsync, then back off. A session ends when its renew timer fires, when the watchdog
 * sees no frame, or on error. Each received frame goes to DispatchEvent, which parses the JSON
 * payload and routes it by type to a handler that builds a RaceControlStatus for IOverlayManager.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GardaBex.Overlays;

namespace GardaBex.App.Mercure;

/// <summary>
/// Live wire between the SaaS Mercure hub and the local overlay manager.
///
/// <para><b>What it handles.</b></para>
/// <list type="bullet">
///   <item><c>flag</c> — track flags (drapeau vert / FCY / VSC / rouge / damier / pit lane)</item>
///   <item><c>cat_flag</c> — category-specific flags</item>
///   <item><c>pit</c> — pit lane open/closed</item>
///   <item><c>direction</c> — bannières de la direction de course</item>
///   <item><c>heartbeat</c> / <c>hello</c> — keep the watchdog alive</item>
/// </list>
///
/// <para><b>Reconnection.</b> The outer task loops with a fixed backoff and asks
/// <see cref="MercureSubscribeClient.SubscribeAsync"/> for the JWT on every reconnect.</para>
///
/// <para><b>Liveness rules.</b> A 45 s watchdog recycles the session if no frame arrives.</para>
/// </summary>
internal sealed class MercureRaceControlService : IDisposable
{
    /// <summary>Each session is recycled after 3 minutes so that the next one renews the JWT.</summary>
    private static readonly TimeSpan JwtRenewInterval = TimeSpan.FromMinutes(3);

    /// <summary>If no Mercure event lands for 45 s while the SSE loop is supposedly connected,
    /// the connection is presumed zombie. Reconnect.</summary>
    private static readonly TimeSpan WatchdogTimeout = TimeSpan.FromSeconds(45);

    /// <summary>Pause between retry cycles after a session ends.</summary>
    private static readonly TimeSpan ReconnectBackoff = TimeSpan.FromSeconds(2);

    private readonly Uri _apiBase;
    private readonly Uri _hubBase;
    private readonly string _apiKey;
    private readonly IOverlayManager _overlays;
    private readonly ILogger<MercureRaceControlService> _logger;
    /// <summary>
    /// Owned for the service's lifetime; Stop cancels it and Dispose disposes it, so the service
    /// cannot be restarted after Dispose.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Kept so Dispose can wait briefly for the loop to finish.
    /// </summary>
    private Task? _loop;

    /// <summary>
    /// Last non-empty event ID seen, carried across sessions and handed to the next StreamAsync
    /// call so a reconnect can pass where the previous stream stopped.
    /// </summary>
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

        _apiBase = apiBase.AbsoluteUri.EndsWith('/') ? apiBase : new Uri(apiBase.AbsoluteUri + "/");
        _hubBase = hubBase;
        _apiKey = apiKey;
        _overlays = overlays;
        _logger = logger;
    }

    public void Start()
    {
        // Runs the loop on the thread pool so Start returns at once; the loop only stops when _cts
        // is cancelled.
        _loop = Task.Run(() => RunForeverAsync(_cts.Token));
    }

    public void Stop()
    {
        // Cancel can run after Dispose has disposed _cts, so that exception is swallowed.
        try { _cts.Cancel(); } catch (ObjectDisposedException) { }
    }

    private async Task RunForeverAsync(CancellationToken ct)
    {
        _logger.LogInformation("Mercure race-control service started.");

        // One subscribe client for the whole life of the loop.
        using var subscribeClient = new MercureSubscribeClient(_apiBase, _apiKey);
        // Reused across sessions; each session only supplies its own topics, JWT and token to
        // StreamAsync.
        var sseClient = new MercureSseClient(_hubBase);

        while (!ct.IsCancellationRequested)
        {
            try
            {
                var sub = await subscribeClient.SubscribeAsync(ct).ConfigureAwait(false);
                // A missing topic list or JWT means no usable subscription; wait 15 s and retry,
                // with continue skipping the shorter backoff.
                if (sub is null || sub.Topics is null || string.IsNullOrEmpty(sub.Jwt))
                {
                    // Cancellation during this wait throws OperationCanceledException, which the
                    // filtered catch below turns into a clean exit.
                    await Task.Delay(TimeSpan.FromSeconds(15), ct).ConfigureAwait(false);
                    continue;
                }

                // One SSE attempt per iteration. Then back off and re-handshake.
                // The timer ends the session after JwtRenewInterval so the JWT gets renewed.
                using var sessionCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // One-shot timer (infinite period): after 3 minutes it cancels only the session
                // token, ending the stream so the next iteration fetches a fresh JWT. The callback
                // can race with the using disposal at the end of the iteration, hence the
                // ObjectDisposedException catch.
                using var jwtRenewTimer = new Timer(_ =>
                {
                    try { sessionCts.Cancel(); } catch (ObjectDisposedException) { }
                }, null, JwtRenewInterval, Timeout.InfiniteTimeSpan);

                await StreamSessionAsync(sseClient, sub.Topics, sub.Jwt, sessionCts.Token).ConfigureAwait(false);
                // If StreamSessionAsync returns, fall through to backoff.
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                // Logged at debug level because errors here always lead to a reconnect after the
                // backoff.
                _logger.LogDebug(ex, "Mercure session ended with error — reconnecting.");
            }

            // Fixed 2 s pause before the next handshake, applied after normal ends and after
            // errors alike.
            try { await Task.Delay(ReconnectBackoff, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
        }

        _logger.LogInformation("Mercure race-control service stopped.");
    }

    /// <summary>
    /// One session = one SSE connection, ended at <see cref="JwtRenewInterval"/> or by the
    /// watchdog; the outer loop reconnects.
    /// </summary>
    private async Task StreamSessionAsync(
        MercureSseClient sse,
        IReadOnlyList<string> topics,
        string jwt,
        CancellationToken sessionCt)
    {
        // Linked to the session token so either the renew timer or outer cancellation, or the
        // watchdog alone, can stop the stream.
        using var watchdogCts = CancellationTokenSource.CreateLinkedTokenSource(sessionCt);
        var lastTickUtc = DateTimeOffset.UtcNow;
        // Starts after 45 s and repeats every 45 s, cancelling once the gap since the last frame
        // exceeds 45 s. Example: last frame at t=10 s, check at t=45 sees 35 s and waits; check at
        // t=90 sees 80 s and fires, so a silent stream is cut after 45 to 90 s.
        using var watchdogTimer = new Timer(_ =>
        {
            if (DateTimeOffset.UtcNow - lastTickUtc > WatchdogTimeout)
            {
                _logger.LogDebug(
                    "Mercure watchdog fired (no events for {Sec}s) — recycling session.",
                    WatchdogTimeout.TotalSeconds);
                try { watchdogCts.Cancel(); } catch (ObjectDisposedException) { }
            }
        }, null, WatchdogTimeout, WatchdogTimeout);

        await foreach (var ev in sse.StreamAsync(topics, jwt, _lastEventId, watchdogCts.Token).ConfigureAwait(false))
        {
            // Any frame, including heartbeat and hello, refreshes the watchdog's timestamp.
            lastTickUtc = DateTimeOffset.UtcNow;
            // Frames without an ID leave the stored ID unchanged, so the resume point only moves
            // forward on identified events.
            if (!string.IsNullOrEmpty(ev.Id))
            {
                _lastEventId = ev.Id;
            }

            // Runs inline on the stream loop, so the next frame is not read until the overlay
            // update returns.
            DispatchEvent(ev);
        }
    }

    private void DispatchEvent(MercureEvent ev)
    {
        JsonDocument doc;
        try
        {
            // A payload that is not valid JSON is logged and dropped; the session keeps streaming.
            doc = JsonDocument.Parse(ev.DataJson);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Mercure event payload not JSON: type={Type}", ev.Type);
            return;
        }

        // Disposes the JsonDocument after the handlers return, so they must not keep JsonElements
        // beyond the call.
        using (doc)
        {
            var root = doc.RootElement;
            switch (ev.Type)
            {
                case "flag":
                    HandleFlag(root);
                    break;
                case "cat_flag":
                    HandleCatFlag(root);
                    break;
                case "pit":
                    HandlePit(root);
                    break;
                case "direction":
                    HandleDirection(root);
                    break;
                case "heartbeat":
                case "hello":
                    // No overlay side-effect; the watchdog reset already happened.
                    break;
                default:
                    // Unknown types are ignored at trace level, so new server event types do not
                    // break the session.
                    _logger.LogTrace("Mercure event ignored: type={Type}", ev.Type);
                    break;
            }
        }
    }

    private void HandleFlag(JsonElement payload)
    {
        // A missing or non-string event_type becomes an empty string and falls to the default
        // mapping branch.
        var eventType = TryGet(payload, "event_type") ?? string.Empty;
        var label = TryGet(payload, "label");
        var status = MapFlagToStatus(eventType, label);
        if (status is not null)
        {
            // MapFlagToStatus picks the title, severity and auto-hide for each known flag.
            _overlays.UpdateRaceControl(status);
        }
    }

    private void HandleCatFlag(JsonElement payload)
    {
        var eventType = TryGet(payload, "event_type") ?? string.Empty;
        var category = TryGet(payload, "category");
        // Without a label the title is built from category and event type, e.g. category GT3 with
        // cat_yellow gives "GT3 — CAT_YELLOW" after upper-casing.
        var label = TryGet(payload, "label") ?? $"{category} — {eventType}";
        var severity = MapCatSeverity(eventType);
        // Category flags set no AutoHideAfter, unlike flag, pit-via-flag and direction events.
        _overlays.UpdateRaceControl(new RaceControlStatus
        {
            EventType = eventType,
            Title = label.ToUpperInvariant(),
            Subtitle = category ?? string.Empty,
            Severity = severity,
        });
    }

    private void HandlePit(JsonElement payload)
    {
        var eventType = TryGet(payload, "event_type") ?? string.Empty;
        var label = TryGet(payload, "label");
        // Title falls back to the event type, e.g. pit_open with no label shows "PIT_OPEN". Only
        // the exact value pit_closed is a warning; every other value is Info.
        _overlays.UpdateRaceControl(new RaceControlStatus
        {
            EventType = eventType,
            Title = (label ?? eventType).ToUpperInvariant(),
            Subtitle = string.Empty,
            Severity = eventType == "pit_closed" ? RaceControlSeverity.Warning : RaceControlSeverity.Info,
        });
    }

    private void HandleDirection(JsonElement payload)
    {
        // Each field has a default, so an empty object still yields an Info banner titled
        // "DIRECTION DE COURSE" with event type direction_info.
        var type = TryGet(payload, "type") ?? "info";
        var title = TryGet(payload, "title") ?? "DIRECTION DE COURSE";
        var message = TryGet(payload, "message") ?? string.Empty;
        _overlays.UpdateRaceControl(new RaceControlStatus
        {
            EventType = $"direction_{type}",
            Title = title.ToUpperInvariant(),
            Subtitle = message,
            Severity = MapDirectionSeverity(type),
            // Direction banners are a one-shot message — auto-hide after 10 s.
            AutoHideAfter = TimeSpan.FromSeconds(10),
        });
    }

    /// <summary>
    /// Several server event types share one banner, e.g. all fcy_* and yellow show FULL COURSE
    /// YELLOW. Green, chequered and pit states auto-hide after 10, 15 and 8 s. Any other type shows
    /// the label, or the upper-cased event type, as an Info title.
    /// </summary>
    private static RaceControlStatus? MapFlagToStatus(string eventType, string? label)
    {
        (RaceControlSeverity Severity, string Title, TimeSpan? AutoHideAfter) mapped = eventType switch
        {
            "green" or "green_countdown" =>
                (RaceControlSeverity.Green, "DRAPEAU VERT", TimeSpan.FromSeconds(10)),
            "yellow" or "fcy_announce" or "fcy_deployed" or "fcy_countdown" =>
                (RaceControlSeverity.Yellow, "FULL COURSE YELLOW", null),
            "red" =>
                (RaceControlSeverity.Red, "DRAPEAU ROUGE", null),
            "vsc_announce" or "vsc_deployed" or "vsc_countdown" =>
                (RaceControlSeverity.Vsc, "VIRTUAL SAFETY CAR", null),
            "chequered" =>
                (RaceControlSeverity.Green, "DRAPEAU À DAMIER", TimeSpan.FromSeconds(15)),
            "pit_open" =>
                (RaceControlSeverity.Info, "PIT LANE OUVERTE", TimeSpan.FromSeconds(8)),
            "pit_closed" =>
                (RaceControlSeverity.Warning, "PIT LANE FERMÉE", TimeSpan.FromSeconds(8)),
            _ =>
                (RaceControlSeverity.Info, label ?? eventType.ToUpperInvariant(), null),
        };

        // The label becomes the subtitle only when it differs from the title ignoring case.
        // Example: green with label "Drapeau vert" gives no subtitle, while red with label
        // "Secteur 3" gives subtitle "Secteur 3". In the fallback branch the title already is the
        // label, so the subtitle stays empty.
        return new RaceControlStatus
        {
            EventType = eventType,
            Title = mapped.Title,
            Subtitle = label is not null && !mapped.Title.Equals(label, StringComparison.OrdinalIgnoreCase) ? label : string.Empty,
            Severity = mapped.Severity,
            AutoHideAfter = mapped.AutoHideAfter,
        };
    }

    /// <summary>
    /// Only the three listed category event types change severity; everything else is Info.
    /// </summary>
    private static RaceControlSeverity MapCatSeverity(string eventType) => eventType switch
    {
        "cat_yellow" => RaceControlSeverity.Yellow,
        "cat_ready" => RaceControlSeverity.Warning,
        "cat_green" => RaceControlSeverity.Green,
        _ => RaceControlSeverity.Info,
    };

    /// <summary>
    /// Direction types map onto the shared severity scale; unrecognised or defaulted types are
    /// Info.
    /// </summary>
    private static RaceControlSeverity MapDirectionSeverity(string type) => type switch
    {
        "warning" => RaceControlSeverity.Yellow,
        "penalty" => RaceControlSeverity.Warning,
        "alert" => RaceControlSeverity.Red,
        _ => RaceControlSeverity.Info,
    };

    /// <summary>
    /// Returns null both when the property is absent and when it is not a JSON string, e.g.
    /// "label": 3 reads as null, so callers apply their fallbacks.
    /// </summary>
    private static string? TryGet(JsonElement el, string prop) =>
        el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    /// <summary>
    /// Cancels first, then waits up to 2 s for the loop to unwind before disposing the token
    /// source. A loop still running after that keeps going with an already-cancelled token.
    /// </summary>
    public void Dispose()
    {
        Stop();
        // Exceptions from the waited task are wrapped in AggregateException and swallowed here.
        try { _loop?.Wait(TimeSpan.FromSeconds(2)); }
        catch (AggregateException) { /* cancellation noise */ }
        catch (ObjectDisposedException) { /* already cancelled */ }
        _cts.Dispose();
    }
}

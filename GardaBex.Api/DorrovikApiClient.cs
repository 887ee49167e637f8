using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GardaBex.Api.Models;

namespace GardaBex.Api;

/// <summary>
/// HTTP implementation of <see cref="IDorrovikApiClient"/> — talks to the site's
/// PHP API (v1/submit_lap.php). Typed <see cref="HttpClient"/> so the DI registration
/// can layer Polly resilience (retry/circuit breaker/timeout) on top.
/// </summary>
public sealed class DorrovikApiClient : IDorrovikApiClient
{
    private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true
    };

    // Substrings (matched case-insensitively) that mark a server-side
    // rejection as permanent — the lap will never validate, so the caller
    // must drop it rather than retry.
    private static readonly string[] _permanentMarkers =
    [
        "lap_time_ms required",
        "lap time must be",
        "tour invalide",
        "tour trop court",
        "tour trop long",
        "track_name required",
        "unknown track",
        "car_name required",
        "version obsolete",
        "version obsolète",
        "connecteur trop ancien",
        "outdated connector",
        "invalid api key",
        "api key invalide",
        "unauthorized",
        "forbidden",
        "missing field",
        "champ manquant"
    ];

    private readonly HttpClient _http;
    private readonly ILogger<DorrovikApiClient> _logger;

    /// <summary>True when a POST was refused with the structured 403
    /// {error:"connector_outdated"}.</summary>
    public bool ConnectorOutdated { get; private set; }

    /// <summary>Human-readable detail of the last outdated refusal (French,
    /// as returned by the server), or null.</summary>
    public string? ConnectorOutdatedMessage { get; private set; }

    /// <summary>Raised after every lap the server ACCEPTED (not on a
    /// duplicate resend). Static observer hook on the typed DorrovikApiClient.</summary>
    public static event EventHandler<SubmitLapResult.Success>? LapAccepted;

    /// <summary>Optional absolute override for the raw-ledger endpoint, set by
    /// the regression harness to post the captured body to a loopback fake
    /// server. Null in production, where the client resolves the relative
    /// <c>v3/lap_ledger.php</c> against the configured BaseUrl.</summary>
    public static Uri? LedgerEndpointOverride { get; set; }

    /// <summary>
    /// Typed <see cref="HttpClient"/> ctor: BaseAddress, timeout,
    /// User-Agent and the resilience pipeline are wired by the factory at DI
    /// registration (see <c>ServiceCollectionExtensions</c>). The API key is in
    /// a request header (<see cref="ApiKeyHandler"/>), never the URL or body.
    /// </summary>
    public DorrovikApiClient(HttpClient http, ILogger<DorrovikApiClient> logger)
    {
        _http = http;
        _logger = logger;
    }

    public async Task<SubmitLapResult> SubmitLapAsync(SubmitLapRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        try
        {
            using var response = await _http.PostAsJsonAsync(
                "submit_lap.php",
                request,
                _jsonOptions,
                cancellationToken).ConfigureAwait(false);

            // Status is checked before the body is read, so a 5xx, 408 or 429 error page is never
            // parsed as JSON and is reported only by its code.
            if (IsTransientStatusCode(response.StatusCode))
            {
                var reason = $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
                _logger.LogWarning("Submit lap transient failure: {Reason}", reason);
                return new SubmitLapResult.TransientFailure(reason, (int)response.StatusCode);
            }

            // Any other status, including 4xx, falls through to body parsing, because a refused
            // lap still returns a JSON body with success=false.
            var httpStatus = (int)response.StatusCode;
            var body = await response.Content.ReadFromJsonAsync<SubmitLapResponse>(_jsonOptions, cancellationToken)
                .ConfigureAwait(false);

            // A body that is the JSON literal null deserializes to null. It is retried rather than
            // dropped.
            if (body is null)
            {
                return new SubmitLapResult.TransientFailure("Empty response body");
            }

            // Duplicate is checked before Success, so a resend is never counted as a new
            // acceptance and LapAccepted is not raised for it.
            if (body.Duplicate)
            {
                _logger.LogInformation("Lap already known server-side (duplicate).");
                return new SubmitLapResult.Duplicate(body.LapId);
            }

            if (!body.Success)
            {
                var error = body.Error ?? "Unknown validation error";

                // A structured code from the server takes precedence. The substring markers below
                // only decide when the rejected field gives no code.
                var rejected = ReadRejectedCode(body.Rejected, error);
                if (rejected is not null)
                {
                    _logger.LogWarning(
                        "Lap rejected by server (permanent, code={Code}, http={Http}): {Error}",
                        rejected, httpStatus, error);
                    return new SubmitLapResult.ValidationRejected(error, rejected, httpStatus);
                }

                // Unmatched errors fall through to a transient failure, so a new server message is
                // retried rather than dropped.
                if (IsPermanentRejection(error))
                {
                    _logger.LogWarning("Lap rejected by server (permanent): {Error}", error);

                    // Derive the machine-readable code from the server's
                    // validation error for the banner: an unknown track gets
                    // its own code, every other permanent rejection keeps the
                    // generic banner.
                    var code = error.Contains("unknown track", StringComparison.OrdinalIgnoreCase)
                        ? "unknown_track"
                        : null;

                    return new SubmitLapResult.ValidationRejected(error, code, httpStatus);
                }

                _logger.LogWarning("Lap submit returned success=false (treated as transient): {Error}", error);
                return new SubmitLapResult.TransientFailure(error, httpStatus);
            }

            _logger.LogInformation(
                "Lap accepted: id={LapId}, pb={IsPersonalBest}, carRecord={IsCarRecord}, classRecord={IsClassRecord}",
                body.LapId, body.IsPersonalBest, body.IsCarRecord, body.IsClassRecord);

            try
            {
                // A missing LapId is reported as 0, both to observers and in the returned result.
                LapAccepted?.Invoke(this, new SubmitLapResult.Success(
                    body.LapId ?? 0, body.IsPersonalBest, body.IsCarRecord, body.IsClassRecord));
            }
            catch (InvalidOperationException)
            {
                // Swallowed here — the lap is ALREADY accepted above, so an
                // observer failure must never throw into SubmitLapAsync and
                // demote it to a TransientFailure (which would park the lap
                // and re-POST it every sync tick).
            }

            return new SubmitLapResult.Success(body.LapId ?? 0, body.IsPersonalBest, body.IsCarRecord, body.IsClassRecord);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning(ex, "Submit lap HTTP error.");
            return new SubmitLapResult.TransientFailure(ex.Message);
        }
        catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            _logger.LogWarning(ex, "Submit lap timed out.");
            return new SubmitLapResult.TransientFailure("Timeout");
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Submit lap response was not valid JSON.");
            return new SubmitLapResult.TransientFailure("Invalid JSON response");
        }
    }

    /// <summary>
    /// Posts the live race positions to race_positions.php. Returns false when
    /// there is nothing to post, the payload cannot be built, the server
    /// refuses it or the network fails — the caller simply retries next tick.
    /// A 403 carrying <c>connector_outdated</c> sets <see cref="ConnectorOutdated"/>.
    /// </summary>
    public async Task<bool> SubmitRacePositionsAsync(RacePositionsRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // An empty position list never reaches the network. The false return is the same as a
        // failed post.
        if (request.Positions.Count == 0)
        {
            _logger.LogDebug("Race positions: 0 cars — tick skipped, nothing posted.");
            return false;
        }

        string json;
        try
        {
            // Serialization happens before the request so that its exceptions are handled inside
            // this method and come back as false.
            json = JsonSerializer.Serialize(request, _jsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or ArgumentException)
        {
            _logger.LogWarning(ex, "Race positions serialization failed — tick skipped, nothing posted.");
            return false;
        }

        // Payloads under 40 characters are not posted; a 39-character payload returns false.
        if (string.IsNullOrEmpty(json) || json.Length < 40)
        {
            _logger.LogWarning("Race positions payload suspiciously small ({Len} chars) — tick skipped.", json?.Length ?? 0);
            return false;
        }

        try
        {
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            // The relative URI resolves against BaseAddress. That only keeps the configured path
            // because EnsureTrailingSlash is applied at registration.
            using var response = await _http.PostAsync(new Uri("race_positions.php", UriKind.Relative), content, cancellationToken)
                .ConfigureAwait(false);

            // Only a 403 is inspected for the outdated marker. Once ConnectorOutdated is set, this
            // class never clears it.
            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                if (body.Contains("connector_outdated", StringComparison.Ordinal))
                {
                    ConnectorOutdated = true;
                    ConnectorOutdatedMessage = TryExtractMessage(body);
                    _logger.LogWarning("Race positions refused: connector outdated ({Message}).", ConnectorOutdatedMessage);
                }

                return false;
            }

            // Non-success statuses other than 403 return false without logging.
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException ex)
        {
            // Logged at Debug because the caller retries on the next tick anyway.
            _logger.LogDebug(ex, "Race positions upload HTTP error (silent fallback).");
            return false;
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null for a body that is not JSON or has no message property.
    /// </summary>
    private static string? TryExtractMessage(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.TryGetProperty("message", out var message) ? message.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads the ledger's structured reject code off the response's
    /// <c>rejected</c> field. A string is the code itself (trimmed; empty or
    /// whitespace gives null). An older encoding sent a bare <c>true</c>: its
    /// error message is mapped to the matching code (sector / lap-length /
    /// too-fast), otherwise the generic <c>rejected</c> marker. A missing field
    /// returns null — the caller's substring net decides.
    ///
    /// Internal + static so this pure mapping can be pinned by a regression test.
    /// </summary>
    internal static string? ReadRejectedCode(JsonElement rejected, string error)
    {
        // Null, False, a missing field (Undefined) and any other kind all return null, which hands
        // the decision to IsPermanentRejection.
        switch (rejected.ValueKind)
        {
            case JsonValueKind.String:
                var code = rejected.GetString();
                return string.IsNullOrWhiteSpace(code) ? null : code.Trim();
            case JsonValueKind.True:
                // Checks run in order and the first match wins. An error containing both "too
                // short" and "too long" maps to lap_too_short.
                var lower = (error ?? string.Empty).ToLowerInvariant();
                if (lower.Contains("invalid sector times", StringComparison.Ordinal))
                {
                    return "sector_zero";
                }
                if (lower.Contains("sector times do not match", StringComparison.Ordinal))
                {
                    return "sector_sum";
                }
                // Same old-encoding bare-true fallbacks as the sector pair
                // above.
                if (lower.Contains("too short", StringComparison.Ordinal))
                {
                    return "lap_too_short";
                }
                if (lower.Contains("too long", StringComparison.Ordinal))
                {
                    return "lap_too_long";
                }
                if (lower.Contains("suspiciously fast", StringComparison.Ordinal))
                {
                    return "lap_too_fast";
                }
                return "rejected";
            default:
                return null;
        }
    }

    public async Task<LedgerSendResult> SubmitLapLedgerAsync(LapLedgerReport report, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(report);

        try
        {
            var json = JsonSerializer.Serialize(report, _jsonOptions);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            // An absolute override bypasses BaseAddress. The relative default resolves under the
            // trailing-slash base.
            var uri = LedgerEndpointOverride ?? new Uri("v3/lap_ledger.php", UriKind.Relative);
            using var response = await _http.PostAsync(uri, content, cancellationToken).ConfigureAwait(false);

            // A 404 is returned as EndpointMissing, so the caller can tell an absent endpoint
            // apart from a failed send.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return LedgerSendResult.EndpointMissing;
            }

            // A 400/413 is the server permanently refusing THIS packet
            // over its own content — NOT a retryable transport failure; retrying
            // the same packet yields the same answer forever. Distinct from
            // Failed, which means transport/other failures (retryable).
            var status = response.StatusCode;
            if (status == System.Net.HttpStatusCode.BadRequest
                || status == System.Net.HttpStatusCode.RequestEntityTooLarge)
            {
                _logger.LogWarning("Lap ledger report refused for its content: HTTP {Status}.", (int)status);
                return LedgerSendResult.PacketRefused;
            }

            // Every other non-success status, such as 401 or 503, stays Failed and is retryable.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogDebug("Lap ledger report refused: HTTP {Status}.", (int)response.StatusCode);
                return LedgerSendResult.Failed;
            }

            // A 2xx counts as Sent only when the body is an object with success exactly true. A
            // success of "true" as a string or 1 gives Failed.
            var responseJson = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            using var doc = JsonDocument.Parse(responseJson);
            return doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty("success", out var successProp)
                && successProp.ValueKind == JsonValueKind.True
                    ? LedgerSendResult.Accepted
                    : LedgerSendResult.Failed;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogDebug(ex, "Lap ledger report HTTP error.");
            return LedgerSendResult.Failed;
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return LedgerSendResult.Failed;
        }
        catch (JsonException)
        {
            return LedgerSendResult.Failed;
        }
        catch (NotSupportedException)
        {
            return LedgerSendResult.Failed;
        }
    }

    /// <summary>
    /// 408, 429 and every status of 500 or above are transient. For example, 503 is retried, while
    /// 400 goes on to body parsing.
    /// </summary>
    private static bool IsTransientStatusCode(System.Net.HttpStatusCode status) =>
        status is System.Net.HttpStatusCode.RequestTimeout
            or (System.Net.HttpStatusCode)429
            or >= System.Net.HttpStatusCode.InternalServerError;

    private static bool IsPermanentRejection(string error)
    {
        if (string.IsNullOrWhiteSpace(error))
        {
            return false;
        }

        // The error is lower-cased and then matched ordinally, so every entry in _permanentMarkers
        // must itself be lower case to ever match.
        var lower = error.ToLowerInvariant();
        foreach (var marker in _permanentMarkers)
        {
            if (lower.Contains(marker))
            {
                return true;
            }
        }

        return false;
    }
}

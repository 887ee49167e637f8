/*
 * Sends lap submissions and race-position ticks to a PHP backend through an injected HttpClient,
 * whose base address resolves the relative script paths. SubmitLapAsync turns each handled outcome
 * into a SubmitLapResult variant. It checks the status code first, then the JSON body's duplicate
 * flag, then its success flag, and maps network errors, client-side timeouts and unreadable JSON
 * to transient failures. SubmitRacePositionsAsync only reports true or false, and on a 403 naming
 * connector_outdated it records the outdated state in two instance properties. Accepted laps are
 * also raised through a static event shared by every instance.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GardaBex.Api.Models;

namespace GardaBex.Api;

/// <summary>
/// Client du backend PHP existant : soumission de tour et positions de course.
///
/// Classification des échecs de soumission de tour :
/// * 408/429/5xx, erreur réseau, timeout, body vide ou illisible →
///   <see cref="SubmitLapResult.TransientFailure"/> ;
/// * <c>{"success":false}</c> avec une erreur reconnue comme définitive →
///   <see cref="SubmitLapResult.ValidationRejected"/>, sinon
///   <see cref="SubmitLapResult.TransientFailure"/> ;
/// * <c>{"duplicate":true}</c> →
///   <see cref="SubmitLapResult.Duplicate"/>.
/// </summary>
public sealed class DorrovikApiClient : IDorrovikApiClient
{
    /// <summary>
    /// Injected and never disposed here; relative paths such as submit_lap.php rely on the
    /// BaseAddress the caller has set.
    /// </summary>
    private readonly HttpClient _http;
    private readonly ILogger<DorrovikApiClient> _logger;

    // Web defaults (camelCase) with case-insensitive property matching on read.
    private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// Substrings werden gegen die lowercased Fehlermeldung des PHP-Backends
    /// gematcht, da der Server in mehreren Sprachen meldet (FR, EN).
    /// Sub-string-Match ist robuster gegenüber Reformulierungen
    /// als ein exakter Vergleich.
    /// </summary>
    private static readonly string[] _permanentMarkers =
    {
        "lap_time_ms required", "lap time must be", "tour invalide",
        "tour trop court", "tour trop long", "track_name required", "car_name required",
        "version obsolete", "version obsolète", "connecteur trop ancien", "outdated connector",
        "invalid api key", "api key invalide", "unauthorized", "forbidden",
        "missing field", "champ manquant",
    };

    /// <summary>
    /// Statique, partagé entre toutes les instances : levé à chaque tour accepté
    /// par le serveur.
    /// </summary>
    public static event EventHandler<SubmitLapResult.Success>? LapAccepted;

    /// <summary>
    /// SubmitRacePositionsAsync sets this to true, together with ConnectorOutdatedMessage, after a
    /// 403 whose body contains connector_outdated; that method never clears it.
    /// </summary>
    public bool ConnectorOutdated { get; private set; }
    /// <summary>
    /// Stays null when the 403 body has no top-level message property or is not valid JSON, even
    /// while ConnectorOutdated is true.
    /// </summary>
    public string? ConnectorOutdatedMessage { get; private set; }

    public DorrovikApiClient(HttpClient http, ILogger<DorrovikApiClient> logger)
    {
        _http = http;
        _logger = logger;
    }

    /// <summary>
    /// Checks run in a fixed order: transient status, null body, duplicate, success flag. A body
    /// with duplicate true therefore wins even if success is false, and a non-transient status such
    /// as 400 or 403 still has its body read and classified.
    /// </summary>
    public async Task<SubmitLapResult> SubmitLapAsync(SubmitLapRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        try
        {
            using HttpResponseMessage response = await _http
                .PostAsJsonAsync("submit_lap.php", request, _jsonOptions, cancellationToken)
                .ConfigureAwait(false);

            // Example: a 503 or 429 returns a reason made of the numeric code and the response's
            // reason phrase without reading the body, while a 404 falls through to JSON parsing.
            if (IsTransientStatusCode(response.StatusCode))
            {
                string reason = $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
                _logger.LogWarning("Submit lap transient failure: {Reason}", reason);
                return new SubmitLapResult.TransientFailure(reason);
            }

            // A body that is not valid JSON throws JsonException, which is caught below as
            // transient; a literal JSON null gives a null body.
            SubmitLapResponse? body = await response.Content
                .ReadFromJsonAsync<SubmitLapResponse>(_jsonOptions, cancellationToken)
                .ConfigureAwait(false);

            if (body is null)
            {
                return new SubmitLapResult.TransientFailure("Empty response body");
            }

            if (body.Duplicate)
            {
                _logger.LogInformation("Lap already known server-side (duplicate).");
                return new SubmitLapResult.Duplicate(body.LapId);
            }

            if (!body.Success)
            {
                // The fallback text matches no permanent marker, so a missing error always ends up
                // transient.
                string error = body.Error ?? "Unknown validation error";
                if (IsPermanentRejection(error))
                {
                    _logger.LogWarning("Lap rejected by server (permanent): {Error}", error);
                    return new SubmitLapResult.ValidationRejected(error);
                }

                _logger.LogWarning("Lap submit returned success=false (treated as transient): {Error}", error);
                return new SubmitLapResult.TransientFailure(error);
            }

            _logger.LogInformation(
                "Lap accepted: id={LapId}, pb={IsPersonalBest}, carRecord={IsCarRecord}, classRecord={IsClassRecord}",
                body.LapId, body.IsPersonalBest, body.IsCarRecord, body.IsClassRecord);

            // Une InvalidOperationException levée par un abonné ne doit pas
            // faire échouer la soumission HTTP.
            try
            {
                // A null LapId becomes the default value here. Subscribers run synchronously
                // inside this call; only their InvalidOperationException is swallowed, and other
                // exception types reach the outer catch clauses or the caller.
                LapAccepted?.Invoke(this, new SubmitLapResult.Success(
                    body.LapId.GetValueOrDefault(), body.IsPersonalBest, body.IsCarRecord, body.IsClassRecord));
            }
            catch (InvalidOperationException)
            {
            }
            return new SubmitLapResult.Success(
                body.LapId.GetValueOrDefault(), body.IsPersonalBest, body.IsCarRecord, body.IsClassRecord);
        }
        catch (HttpRequestException e)
        {
            _logger.LogWarning(e, "Submit lap HTTP error.");
            return new SubmitLapResult.TransientFailure(e.Message);
        }
        catch (TaskCanceledException e) when (!cancellationToken.IsCancellationRequested)
        {
            // The filter tells an HttpClient timeout, where the caller's token is not cancelled,
            // apart from a cancellation the caller asked for, which propagates instead of becoming
            // a result.
            _logger.LogWarning(e, "Submit lap timed out.");
            return new SubmitLapResult.TransientFailure("Timeout");
        }
        catch (JsonException e)
        {
            _logger.LogWarning(e, "Submit lap response was not valid JSON.");
            return new SubmitLapResult.TransientFailure("Invalid JSON response");
        }
    }

    /// <summary>
    /// Returns true only for a 2xx response. Any skipped tick, refusal, transport error or client
    /// timeout gives false, and cancellation by the caller propagates.
    /// </summary>
    public async Task<bool> SubmitRacePositionsAsync(RacePositionsRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Checked before serialization, so an empty tick never reaches the network.
        if (request.Positions.Count == 0)
        {
            _logger.LogDebug("Race positions: 0 cars — tick skipped, nothing posted.");
            return false;
        }

        // Construction du payload JSON : tout échec de sérialisation fait
        // sauter le tick sans rien envoyer.
        string json;
        try
        {
            // Serializing to a string first lets the size check below inspect the exact text that
            // is posted.
            json = JsonSerializer.Serialize(request, _jsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or ArgumentException)
        {
            _logger.LogWarning(ex, "Race positions serialization failed — tick skipped, nothing posted.");
            return false;
        }

        // Un payload de moins de 40 caractères est jugé suspect et n'est pas envoyé.
        if (string.IsNullOrEmpty(json) || json.Length < 40)
        {
            // Example: a 35-character payload is logged with Len 35 and not posted; 40 characters
            // or more goes on.
            _logger.LogWarning("Race positions payload suspiciously small ({Len} chars) — tick skipped.", json?.Length ?? 0);
            return false;
        }

        try
        {
            using StringContent content = new(json, Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await _http
                .PostAsync(new Uri("race_positions.php", UriKind.Relative), content, cancellationToken)
                .ConfigureAwait(false);

            // 403 connector_outdated : seul ce code fait lire le corps de la
            // réponse ; les autres codes HTTP passent par le chemin commun.
            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                string body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

                // The match is ordinal and case-sensitive; a 403 without the marker returns false
                // and leaves both properties unchanged.
                if (body.Contains("connector_outdated", StringComparison.Ordinal))
                {
                    ConnectorOutdated = true;
                    ConnectorOutdatedMessage = TryExtractMessage(body);

                    _logger.LogWarning(
                        "Race positions refused: connector outdated ({Message}).",
                        ConnectorOutdatedMessage);
                }

                return false;
            }

            // Any other status, including 408, 429 and 5xx, is plain false here, with none of the
            // transient classification used for laps.
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException e)
        {
            _logger.LogDebug(e, "Race positions upload HTTP error (silent fallback).");
            return false;
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // A client timeout returns false without logging.
            return false;
        }
    }

    /// <summary>
    /// Returns the top-level "message" string, matched case-sensitively, or null when the property
    /// is absent or the text is not valid JSON.
    /// </summary>
    private static string? TryExtractMessage(string json)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(json);

            return document.RootElement.TryGetProperty("message", out JsonElement message)
                ? message.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Example: 408 and 429 map to true, as does any code from 500 up; 400 and 404 map to false.
    /// </summary>
    private static bool IsTransientStatusCode(System.Net.HttpStatusCode status) => status switch
    {
        System.Net.HttpStatusCode.RequestTimeout => true,
        System.Net.HttpStatusCode.TooManyRequests => true,
        _ => (int)status >= 500,
    };

    /// <summary>
    /// Example: "Tour trop court (12 s)" lowercases to "tour trop court (12 s)", which contains the
    /// marker "tour trop court", so it is permanent, while "Database busy" matches nothing and
    /// stays transient. Lowercasing is culture-invariant and Contains is ordinal, so accents must
    /// match exactly; an unaccented message only matches the unaccented marker.
    /// </summary>
    private static bool IsPermanentRejection(string error)
    {
        if (string.IsNullOrWhiteSpace(error))
        {
            return false;
        }

        string lower = error.ToLowerInvariant();

        foreach (string marker in _permanentMarkers)
        {
            if (lower.Contains(marker))
            {
                return true;
            }
        }

        return false;
    }
}

/*
 * Sends a pilot name and password as JSON to "login.php", relative to the injected HttpClient's
 * base address, and turns the reply into one LoginResult case. The body is read before the status
 * is checked, so 403 replies can still supply their account status and error text. A body that is
 * not valid JSON is logged and treated as absent. Status checks run in a fixed order: 401, then
 * 403, then 5xx/408/429, then the body's success fields. Network errors and client-side timeouts
 * become TransientFailure instead of exceptions.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GardaBex.Api.Models;

namespace GardaBex.Api;

/// <summary>
/// Anonymous one-shot login client. It authenticates without an API key and
/// returns the key issued by the server.
/// </summary>
public sealed class DorrovikLoginClient : IDorrovikLoginClient
{
    /// <summary>
    /// Web defaults make property-name matching case-insensitive on read; the JsonPropertyName
    /// attributes on the models set the wire names.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http;
    private readonly ILogger<DorrovikLoginClient> _logger;

    public DorrovikLoginClient(HttpClient http, ILogger<DorrovikLoginClient> logger)
    {
        _http = http;
        _logger = logger;
    }

    public async Task<LoginResult> LoginAsync(
        string pilotName,
        string password,
        CancellationToken cancellationToken)
    {
        // Blank or null input throws ArgumentException before any request is sent, rather than
        // returning a LoginResult.
        ArgumentException.ThrowIfNullOrWhiteSpace(pilotName);
        ArgumentException.ThrowIfNullOrWhiteSpace(password);

        var request = new LoginRequest { PilotName = pilotName, Password = password };

        try
        {
            using var response = await _http.PostAsJsonAsync(
                "login.php", request, _jsonOptions, cancellationToken).ConfigureAwait(false);

            LoginResponse? parsed = null;
            try
            {
                parsed = await response.Content.ReadFromJsonAsync<LoginResponse>(
                    _jsonOptions, cancellationToken).ConfigureAwait(false);
            }
            catch (JsonException ex)
            {
                _logger.LogWarning(ex,
                    "Login response was not valid JSON (status={Status}).",
                    response.StatusCode);
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                _logger.LogInformation("Login rejected: bad credentials.");
                return new LoginResult.BadCredentials();
            }

            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                // A 403 with no parsable body or an unrecognised status falls back to
                // BadCredentials.
                return parsed?.Status switch
                {
                    "pending"   => new LoginResult.AccountPending(),
                    "rejected"  => new LoginResult.AccountRejected(),
                    "suspended" => new LoginResult.AccountSuspended(parsed.Error),
                    _           => new LoginResult.BadCredentials(),
                };
            }

            if ((int)response.StatusCode >= 500
                || response.StatusCode == HttpStatusCode.RequestTimeout
                || response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                // For example, a 503 gives "HTTP 503 Service Unavailable".
                var reason = $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
                _logger.LogWarning("Login transient failure: {Reason}", reason);
                return new LoginResult.TransientFailure(reason);
            }

            // Any other status, such as 200 with success false or a 404 page, ends here. The
            // server's error text is preferred over the bare status code.
            if (parsed is null || !parsed.Success || parsed.ApiKey is null || parsed.PilotName is null)
            {
                // Defensive: malformed body or unexpected error envelope.
                var reason = parsed?.Error ?? $"HTTP {(int)response.StatusCode}";
                _logger.LogWarning("Login unexpected response: {Reason}", reason);
                return new LoginResult.TransientFailure(reason);
            }

            _logger.LogInformation("Login success: pilotId={PilotId}.", parsed.PilotId);
            return new LoginResult.Success(parsed.PilotId, parsed.PilotName, parsed.ApiKey);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning(ex, "Login HTTP error.");
            return new LoginResult.TransientFailure(ex.Message);
        }
        catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            // The filter catches only timeouts from the HttpClient itself; cancellation requested
            // by the caller's token still propagates.
            _logger.LogWarning(ex, "Login timed out.");
            return new LoginResult.TransientFailure("Timeout");
        }
    }
}

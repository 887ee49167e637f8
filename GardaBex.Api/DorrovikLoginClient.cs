/*
 * Sends a pilot name and password as JSON to login.php and turns the HTTP status and parsed body
 * into a LoginResult. The body is parsed before the status is checked, so a 403 can be told apart
 * by its status field, and a body that fails to parse just leaves the parse result null. A 401
 * maps to bad credentials; 408, 429, 5xx, network errors and client-side timeouts map to transient
 * failures. Success comes back only from a success body that carries both an API key and a pilot
 * name.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GardaBex.Api.Models;

namespace GardaBex.Api;

/// <summary>HTTP implementation of <see cref="IDorrovikLoginClient"/> — POST login.php.</summary>
public sealed class DorrovikLoginClient : IDorrovikLoginClient
{
    private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http;
    private readonly ILogger<DorrovikLoginClient> _logger;

    public DorrovikLoginClient(HttpClient http, ILogger<DorrovikLoginClient> logger)
    {
        _http = http;
        _logger = logger;
    }

    public async Task<LoginResult> LoginAsync(string pilotName, string password, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(pilotName);
        ArgumentException.ThrowIfNullOrWhiteSpace(password);

        var request = new LoginRequest { PilotName = pilotName, Password = password };

        try
        {
            using var response = await _http.PostAsJsonAsync(
                "login.php",
                request,
                _jsonOptions,
                cancellationToken).ConfigureAwait(false);

            // A JsonException is logged and swallowed so the status checks below still run; a 503
            // whose body fails to parse still ends as a transient failure.
            LoginResponse? parsed = null;
            try
            {
                parsed = await response.Content.ReadFromJsonAsync<LoginResponse>(_jsonOptions, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (JsonException ex)
            {
                _logger.LogWarning(ex, "Login response was not valid JSON (status={Status}).", response.StatusCode);
            }

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                _logger.LogInformation("Login rejected: bad credentials.");
                return new LoginResult.BadCredentials();
            }

            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                // A missing or unrecognised status, including an unparsed body, falls back to
                // BadCredentials; only "suspended" passes the server's error text on.
                return parsed?.Status switch
                {
                    "pending" => new LoginResult.AccountPending(),
                    "rejected" => new LoginResult.AccountRejected(),
                    "suspended" => new LoginResult.AccountSuspended(parsed.Error),
                    _ => new LoginResult.BadCredentials()
                };
            }

            // This is the same transient set as in DorrovikApiClient: 408, 429 and 5xx.
            if (response.StatusCode >= System.Net.HttpStatusCode.InternalServerError ||
                response.StatusCode == System.Net.HttpStatusCode.RequestTimeout ||
                response.StatusCode == (System.Net.HttpStatusCode)429)
            {
                var reason = $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
                _logger.LogWarning("Login transient failure: {Reason}", reason);
                return new LoginResult.TransientFailure(reason);
            }

            // Any status not handled above ends here when the body lacks success, a key or a name;
            // the reason prefers the server's error text, e.g. "HTTP 400" when there is none.
            if (parsed is null || !parsed.Success || parsed.ApiKey is null || parsed.PilotName is null)
            {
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
            // The filter keeps this to timeouts: when the caller's own token was cancelled, the
            // exception propagates instead.
            _logger.LogWarning(ex, "Login timed out.");
            return new LoginResult.TransientFailure("Timeout");
        }
    }
}

/*
 * Fetches the topic list and the JWT that MercureSseClient.StreamAsync expects, through a GET to
 * mercure_subscribe.php with the API key in the query string. SubscribeAsync returns null for an
 * unusable payload, an HTTP error, a timeout or malformed JSON, so callers only have to check for
 * null. The instance owns an HttpClient with a 5-second timeout that Dispose releases.
 * MercureSubscribeResponse maps the snake_case JSON fields.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;

namespace GardaBex.App.Mercure;

/// <summary>
/// Appelle <c>GET {ApiBaseUrl}/mercure_subscribe.php?api_key=...</c>
/// pour récupérer le couple <c>(topics[], jwt)</c> nécessaire au handshake SSE.
/// </summary>
internal sealed class MercureSubscribeClient : IDisposable
{
    private readonly HttpClient _http;
    private readonly Uri _apiBase;
    private readonly string _apiKey;

    private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(5);

    private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web);

    public MercureSubscribeClient(Uri apiBase, string apiKey)
    {
        ArgumentNullException.ThrowIfNull(apiBase);
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);

        _apiBase = apiBase.AbsoluteUri.EndsWith('/') ? apiBase : new Uri(apiBase.AbsoluteUri + "/");
        _apiKey  = apiKey;

        // This timeout applies to each individual request.
        _http = new HttpClient { Timeout = _timeout };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("GardaBex-V3-Mercure");
    }

    /// <summary>
    /// Retourne null en cas d'échec (erreur HTTP, timeout, réponse non-success, no live race).
    /// </summary>
    public async Task<MercureSubscribeResponse?> SubscribeAsync(CancellationToken ct)
    {
        var url = new Uri(_apiBase, "mercure_subscribe.php?api_key=" + Uri.EscapeDataString(_apiKey));
        try
        {
            var resp = await _http.GetFromJsonAsync<MercureSubscribeResponse>(url, _json, ct)
                                  .ConfigureAwait(false);
            // A response counts as unusable when success is false, the jwt is missing or empty, or
            // topics is null or empty. The server's error text is logged when present.
            if (resp is null || !resp.Success || string.IsNullOrEmpty(resp.Jwt) || resp.Topics is not { Length: > 0 })
            {
                Log.Debug("Mercure subscribe: no live race or empty payload (resp={Resp}).",
                    resp?.Error ?? "null");
                return null;
            }

            Log.Information("Mercure subscribe ok: race={Race} pilot={Pilot} category={Cat} topics={Topics}",
                resp.RaceId, resp.PilotName, resp.Category, resp.Topics.Length);
            return resp;
        }
        catch (HttpRequestException ex)
        {
            Log.Warning(ex, "Mercure subscribe HTTP error.");
            return null;
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            Log.Warning("Mercure subscribe timeout.");
            return null;
        }
        catch (JsonException ex)
        {
            Log.Warning(ex, "Mercure subscribe non-JSON.");
            return null;
        }
    }

    public void Dispose() => _http.Dispose();
}

/// <summary>
/// Any field absent from the JSON keeps its default value: false, 0 or null.
/// </summary>
internal sealed record MercureSubscribeResponse
{
    [JsonPropertyName("success")]    public bool   Success   { get; init; }
    [JsonPropertyName("race_id")]    public int    RaceId    { get; init; }
    [JsonPropertyName("pilot_id")]   public int    PilotId   { get; init; }
    [JsonPropertyName("pilot_name")] public string? PilotName { get; init; }
    [JsonPropertyName("category")]   public string? Category  { get; init; }
    [JsonPropertyName("is_caster")]  public bool   IsCaster  { get; init; }
    [JsonPropertyName("is_sc_driver")] public bool IsScDriver { get; init; }
    [JsonPropertyName("topics")]     public string[]? Topics { get; init; }
    [JsonPropertyName("jwt")]        public string? Jwt       { get; init; }
    [JsonPropertyName("expires_at")] public long    ExpiresAt { get; init; }
    [JsonPropertyName("error")]      public string? Error     { get; init; }
}

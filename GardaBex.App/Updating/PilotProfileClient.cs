using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GardaBex.App.Updating;

/// <summary>
/// Sends the configured API key to <c>v3/me.php</c> and returns the
/// pilot identity (name/team/tester flag) the backend derived from that key.
/// Modelled on <see cref="UpdateChecker"/>: same API base, same
/// <c>X-API-Key</c> header, and any failure yields a null return rather
/// than an exception.
/// </summary>
internal sealed class PilotProfileClient
{
    // Pilot identity as returned by the profile endpoint.
    public sealed record Profile(
        int PilotId,
        string PilotName,
        bool IsTester,
        bool IsAdmin,
        string Nationality,
        string TeamName,
        string TeamLogo);

    // Bound from the endpoint's snake_case wire shape via explicit
    // property names.
    private sealed record MeResponse(
        [property: JsonPropertyName("success")] bool Success,
        [property: JsonPropertyName("pilot_id")] int PilotId,
        [property: JsonPropertyName("pilot_name")] string PilotName,
        [property: JsonPropertyName("is_tester")] bool IsTester,
        [property: JsonPropertyName("is_admin")] bool IsAdmin,
        [property: JsonPropertyName("nationality")] string Nationality,
        [property: JsonPropertyName("team_name")] string TeamName,
        [property: JsonPropertyName("team_logo")] string TeamLogo);

    /// <summary>
    /// Web defaults make property matching case-insensitive, so casing differences in the payload
    /// still bind.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web);
    private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(5);

    public static async Task<Profile?> FetchAsync(Uri apiBase, string apiKey, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(apiBase);
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);

        using var http = new HttpClient { Timeout = _timeout };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("GardaBex/3");
        http.DefaultRequestHeaders.Add("X-API-Key", apiKey);

        // Without a trailing slash, resolving "v3/me.php" would replace the base's last path
        // segment instead of appending to it.
        var endpoint = new Uri(apiBase.AbsoluteUri.EndsWith('/') ? apiBase : new Uri(apiBase.AbsoluteUri + "/"),
            "v3/me.php");
        try
        {
            var me = await http.GetFromJsonAsync<MeResponse>(endpoint, _json, ct).ConfigureAwait(false);
            // A null body or success=false is treated like any other failure: the caller gets
            // null, never a partial profile.
            if (me?.Success != true) return null;
            return new Profile(
                me.PilotId,
                me.PilotName ?? string.Empty,
                me.IsTester,
                me.IsAdmin,
                me.Nationality ?? string.Empty,
                me.TeamName ?? string.Empty,
                me.TeamLogo ?? string.Empty);
        }
        catch (HttpRequestException ex)
        {
            Serilog.Log.Warning(ex, "Pilot profile fetch failed (HTTP).");
            return null;
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            Serilog.Log.Warning("Pilot profile fetch timed out.");
            return null;
        }
        catch (JsonException ex)
        {
            Serilog.Log.Warning(ex, "Pilot profile fetch returned non-JSON.");
            return null;
        }
    }
}

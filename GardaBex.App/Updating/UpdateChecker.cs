using System.Net.Http.Json;
using System.Text.Json;
using Serilog;

namespace GardaBex.App.Updating;

/// <summary>
/// Polls the DORROVIK API endpoint for the latest published version and returns a
/// <see cref="UpdateCheckResult"/>. Legacy behavior (no
/// <c>MinRequiredVersion</c>) is treated as <see cref="UpdateCheckResult.UpdateAvailable"/>;
/// the <see cref="UpdateCheckResult.Mandatory"/> case is determined by
/// comparing the running version against the server-provided floor.
/// </summary>
internal sealed class UpdateChecker
{
    private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web);
    private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(5);

    private readonly Uri _apiBase;
    private readonly string _currentVersion;
    private readonly UpdateChannel _channel;
    private readonly string? _apiKey;

    public UpdateChecker(Uri apiBase, string currentVersion, UpdateChannel channel, string? apiKey = null)
    {
        ArgumentNullException.ThrowIfNull(apiBase);
        ArgumentException.ThrowIfNullOrWhiteSpace(currentVersion);
        _apiBase = EnsureTrailingSlash(apiBase);
        _currentVersion = currentVersion;
        _channel = channel;
        _apiKey = apiKey;
    }

    public async Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken)
    {
        using var http = new HttpClient { Timeout = _timeout };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("GardaBex/" + _currentVersion);
        if (!string.IsNullOrEmpty(_apiKey))
        {
            http.DefaultRequestHeaders.Add("X-API-Key", _apiKey);
        }

        var relativePath = _channel == UpdateChannel.Beta ? "v3/version_beta.php" : "v3/version.php";
        var endpoint = new Uri(_apiBase, relativePath);

        UpdateInfo? info;
        try
        {
            // Both the HttpClient timeout and the caller's token apply; only the former is turned
            // into CheckFailed.
            info = await http.GetFromJsonAsync<UpdateInfo>(endpoint, _jsonOptions, cancellationToken)
                             .ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            Log.Warning(ex, "Update check HTTP error.");
            return new UpdateCheckResult.CheckFailed(ex.Message);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            Log.Warning("Update check timed out.");
            return new UpdateCheckResult.CheckFailed("Timeout");
        }
        catch (JsonException ex)
        {
            Log.Warning(ex, "Update check JSON parse error.");
            return new UpdateCheckResult.CheckFailed("Invalid JSON response");
        }

        // A disabled, unsuccessful or incomplete response is reported as UpToDate, not as a
        // failure, so no prompt is shown.
        if (info is null
            || !info.Success
            || !info.Enabled
            || string.IsNullOrWhiteSpace(info.Version)
            || string.IsNullOrWhiteSpace(info.DownloadUrl))
        {
            return new UpdateCheckResult.UpToDate();
        }

        // The auto-updater must never download over plain http.
        if (!Uri.TryCreate(info.DownloadUrl, UriKind.Absolute, out var downloadUri) ||
            downloadUri.Scheme != Uri.UriSchemeHttps)
        {
            Log.Warning("Update check returned non-https download URL: {Url}", info.DownloadUrl);
            return new UpdateCheckResult.CheckFailed("Download URL must be https");
        }

        // Server-mandated minimum version. If the running client is older
        // than the floor, escalate to Mandatory.
        if (!string.IsNullOrWhiteSpace(info.MinRequiredVersion) &&
            CompareVersions(_currentVersion, info.MinRequiredVersion) < 0)
        {
            return new UpdateCheckResult.Mandatory(info.Version, downloadUri, info.Changelog);
        }

        // Legacy: any newer advertised version is treated as an update prompt.
        if (CompareVersions(info.Version, _currentVersion) > 0)
        {
            return new UpdateCheckResult.UpdateAvailable(info.Version, downloadUri, info.Changelog);
        }

        return new UpdateCheckResult.UpToDate();
    }

    /// <summary>Numeric segment-by-segment compare. Strips beta suffixes ("3.0.65b") so they don't all parse as 0.
    /// Missing or non-numeric segments fall back to 0.</summary>
    internal static int CompareVersions(string v1, string v2)
    {
        var segs1 = StripSuffix(v1).Split('.');
        var segs2 = StripSuffix(v2).Split('.');
        var max = Math.Max(segs1.Length, segs2.Length);
        for (var i = 0; i < max; i++)
        {
            // Segments beyond the shorter version count as 0, so "3.0" equals "3.0.0"; non-numeric
            // segments also count as 0.
            var s1 = i < segs1.Length && int.TryParse(segs1[i], out var n1) ? n1 : 0;
            var s2 = i < segs2.Length && int.TryParse(segs2[i], out var n2) ? n2 : 0;
            // The first differing segment decides: "3.0.65" vs "3.0.7" compares 65 with 7 and
            // returns greater.
            if (s1 != s2) return s1.CompareTo(s2);
        }

        return 0;
    }

    private static string StripSuffix(string version)
    {
        var trimmed = version.Trim();
        // Everything from the first '-' or '+' is dropped, so "3.1.0-rc1+abc" compares as "3.1.0".
        var dash = trimmed.IndexOfAny(['-', '+']);
        if (dash >= 0) trimmed = trimmed[..dash];
        // Only trailing 'b'/'B' letters are removed; "3.0.65b" becomes "3.0.65", while other
        // letter suffixes leave the segment non-numeric and thus 0.
        return trimmed.TrimEnd('b', 'B');
    }

    private static Uri EnsureTrailingSlash(Uri uri)
    {
        // Checks AbsolutePath, so a query or fragment on the base does not hide a missing slash.
        if (!uri.AbsolutePath.EndsWith('/'))
        {
            return new Uri(uri.AbsoluteUri + "/", UriKind.Absolute);
        }
        return uri;
    }
}

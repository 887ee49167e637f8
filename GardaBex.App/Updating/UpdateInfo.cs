using System.Text.Json.Serialization;

namespace GardaBex.App.Updating;

/// <summary>
/// Manifest served by <c>v3/version.php</c> (stable) and <c>v3/version_beta.php</c> (beta), in
/// the API's snake_case wire shape.
/// </summary>
internal sealed record UpdateInfo
{
    [JsonPropertyName("success")]              public bool Success { get; init; }
    /// <summary>False lets the server pause update prompts without removing the manifest.</summary>
    [JsonPropertyName("enabled")]              public bool Enabled { get; init; }
    [JsonPropertyName("version")]              public string Version { get; init; } = string.Empty;
    [JsonPropertyName("download_url")]         public string DownloadUrl { get; init; } = string.Empty;
    /// <summary>Oldest client still accepted; empty or missing means none.</summary>
    [JsonPropertyName("min_required_version")] public string? MinRequiredVersion { get; init; }
    [JsonPropertyName("changelog")]            public string? Changelog { get; init; }
}

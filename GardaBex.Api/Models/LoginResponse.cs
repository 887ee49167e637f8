using System.Text.Json.Serialization;

namespace GardaBex.Api.Models;

/// <summary>
/// Wire shape returned by the login endpoint. Populated on HTTP 200, 401,
/// 403, and 5xx so the connector can distinguish "bad creds" from
/// "pending approval" from "banned" without sniffing status codes alone.
/// </summary>
public sealed record LoginResponse
{
    /// <summary>
    /// Defaults to false when absent, which the login client treats as failure.
    /// </summary>
    [JsonPropertyName("success")]
    public bool Success { get; init; }

    [JsonPropertyName("error")]
    public string? Error { get; init; }

    /// <summary>
    /// Only "pending", "rejected" and "suspended" are recognised on a 403; comparison is
    /// case-sensitive.
    /// </summary>
    [JsonPropertyName("status")]
    public string? Status { get; init; }

    /// <summary>
    /// Non-nullable, so a missing field reads as 0.
    /// </summary>
    [JsonPropertyName("pilot_id")]
    public int PilotId { get; init; }

    [JsonPropertyName("pilot_name")]
    public string? PilotName { get; init; }

    [JsonPropertyName("api_key")]
    public string? ApiKey { get; init; }

    [JsonPropertyName("nationality")]
    public string? Nationality { get; init; }
}

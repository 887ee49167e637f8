/*
 * Immutable records that describe JSON payloads: a login request with pilot name and password, the
 * login reply, and one entry of a per-lap ledger. Each property is bound to a snake_case JSON name
 * through JsonPropertyName, so renaming a C# property leaves the wire format unchanged.
 */
using System.Text.Json.Serialization;

namespace GardaBex.Api.Models;

/// <summary>
/// Both members use the required modifier, so any code that builds this record must set them.
/// </summary>
public sealed record LoginRequest
{
    [JsonPropertyName("pilot_name")]
    public required string PilotName { get; init; }

    [JsonPropertyName("password")]
    public required string Password { get; init; }
}

/// <summary>
/// No member is required, so a reply missing fields still deserializes; absent values fall back to
/// false, 0 or null.
/// </summary>
public sealed record LoginResponse
{
    [JsonPropertyName("success")]
    public bool Success { get; init; }

    [JsonPropertyName("error")]
    public string? Error { get; init; }

    [JsonPropertyName("status")]
    public string? Status { get; init; }

    [JsonPropertyName("pilot_id")]
    public int PilotId { get; init; }

    [JsonPropertyName("pilot_name")]
    public string? PilotName { get; init; }

    [JsonPropertyName("api_key")]
    public string? ApiKey { get; init; }

    [JsonPropertyName("nationality")]
    public string? Nationality { get; init; }
}

/// <summary>
/// CapturedAt and Outcome are plain strings that must be set; nothing here parses or checks their
/// format.
/// </summary>
public sealed record LapLedgerLap
{
    [JsonPropertyName("ledger_id")]
    public long LedgerId { get; init; }

    [JsonPropertyName("client_lap_id")]
    public string? ClientLapId { get; init; }

    [JsonPropertyName("captured_at")]
    public required string CapturedAt { get; init; }

    /// <summary>
    /// These text fields default to string.Empty, so they read as empty rather than null when the
    /// JSON omits them.
    /// </summary>
    [JsonPropertyName("track")]
    public string Track { get; init; } = string.Empty;

    [JsonPropertyName("car")]
    public string Car { get; init; } = string.Empty;

    [JsonPropertyName("car_class")]
    public string CarClass { get; init; } = string.Empty;

    [JsonPropertyName("session_type")]
    public string SessionType { get; init; } = string.Empty;

    [JsonPropertyName("is_online")]
    public bool IsOnline { get; init; }

    [JsonPropertyName("server_name")]
    public string ServerName { get; init; } = string.Empty;

    /// <summary>
    /// Times are whole milliseconds in an int; an absent value reads as 0, which cannot be told
    /// apart from a real zero.
    /// </summary>
    [JsonPropertyName("lap_time_ms")]
    public int LapTimeMs { get; init; }

    [JsonPropertyName("sector1_ms")]
    public int Sector1Ms { get; init; }

    [JsonPropertyName("sector2_ms")]
    public int Sector2Ms { get; init; }

    [JsonPropertyName("sector3_ms")]
    public int Sector3Ms { get; init; }

    /// <summary>
    /// Unlike the int fields above, these are nullable doubles, so an absent value stays null
    /// instead of becoming 0.
    /// </summary>
    [JsonPropertyName("raw_last_sector1")]
    public double? RawLastSector1 { get; init; }

    [JsonPropertyName("raw_last_sector2")]
    public double? RawLastSector2 { get; init; }

    [JsonPropertyName("outcome")]
    public required string Outcome { get; init; }

    [JsonPropertyName("reason_code")]
    public string? ReasonCode { get; init; }

    [JsonPropertyName("reason_text")]
    public string? ReasonText { get; init; }

    /// <summary>
    /// Nullable, so an absent status stays null, while Attempts below defaults to 0.
    /// </summary>
    [JsonPropertyName("http_status")]
    public int? HttpStatus { get; init; }

    [JsonPropertyName("attempts")]
    public int Attempts { get; init; }

    [JsonPropertyName("cut_rules_label")]
    public string CutRulesLabel { get; init; } = string.Empty;

    /// <summary>
    /// Three states: true, false, or null when the JSON carries no value.
    /// </summary>
    [JsonPropertyName("local_api_ok")]
    public bool? LocalApiOk { get; init; }
}

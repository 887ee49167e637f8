/*
 * Defines the JSON body for one lap submission as an immutable record whose properties map to
 * snake_case keys. Members marked required must be set in the object initializer, and
 * System.Text.Json rejects input that lacks their keys. Optional text fields default to an empty
 * string and numeric ones to zero. Properties with a WhenWritingNull condition are dropped from
 * the JSON when null, while the other nullable ones are written as explicit nulls.
 */
using System.Text.Json.Serialization;

namespace GardaBex.Api.Models;

/// <summary>
/// As a record, two requests compare equal when every property matches. A `with` expression copies
/// a request and changes only the listed properties.
/// </summary>
public sealed record SubmitLapRequest
{
    [JsonPropertyName("track_code")]
    public required string TrackCode { get; init; }

    [JsonPropertyName("track_name")]
    public required string TrackName { get; init; }

    [JsonPropertyName("car_code")]
    public required string CarCode { get; init; }

    [JsonPropertyName("car_name")]
    public required string CarName { get; init; }

    [JsonPropertyName("car_class")]
    public required string CarClass { get; init; }

    /// <summary>
    /// The empty-string default means these keys are written as "" rather than null when left
    /// unset.
    /// </summary>
    [JsonPropertyName("car_model")]
    public string CarModel { get; init; } = string.Empty;

    [JsonPropertyName("car_brut")]
    public string CarBrut { get; init; } = string.Empty;

    [JsonPropertyName("model_car")]
    public string ModelCar { get; init; } = string.Empty;

    [JsonPropertyName("lap_time_ms")]
    public required int LapTimeMs { get; init; }

    /// <summary>
    /// Sector times have no ignore condition, so each is always written and is 0 when unset.
    /// </summary>
    [JsonPropertyName("sector1_ms")]
    public int Sector1Ms { get; init; }

    [JsonPropertyName("sector2_ms")]
    public int Sector2Ms { get; init; }

    [JsonPropertyName("sector3_ms")]
    public int Sector3Ms { get; init; }

    /// <summary>
    /// Null (left out of the JSON) when the tank capacity is unknown.
    /// </summary>
    [JsonPropertyName("fuel_percent")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? FuelPercent { get; init; }

    /// <summary>
    /// Unlike FuelPercent this is non-nullable, so it is always written and reads 0 when unknown.
    /// </summary>
    [JsonPropertyName("fuel_liters")]
    public double FuelLiters { get; init; }

    [JsonPropertyName("tire_compound")]
    public string TireCompound { get; init; } = string.Empty;

    [JsonPropertyName("tire_wear_fl")]
    public double TireWearFl { get; init; }

    [JsonPropertyName("tire_wear_fr")]
    public double TireWearFr { get; init; }

    [JsonPropertyName("tire_wear_rl")]
    public double TireWearRl { get; init; }

    [JsonPropertyName("tire_wear_rr")]
    public double TireWearRr { get; init; }

    /// <summary>
    /// Both temperatures are nullable but have no ignore condition, so an unknown value is written
    /// as "ambient_temp": null instead of being left out.
    /// </summary>
    [JsonPropertyName("ambient_temp")]
    public double? AmbientTemp { get; init; }

    [JsonPropertyName("track_temp")]
    public double? TrackTemp { get; init; }

    /// <summary>
    /// The aid settings are bytes, so deserializing any value outside 0 to 255 throws.
    /// </summary>
    [JsonPropertyName("tc_level")]
    public byte TcLevel { get; init; }

    [JsonPropertyName("abs_level")]
    public byte AbsLevel { get; init; }

    [JsonPropertyName("stability_control")]
    public byte StabilityControl { get; init; }

    [JsonPropertyName("auto_shift")]
    public byte AutoShift { get; init; }

    [JsonPropertyName("auto_clutch")]
    public byte AutoClutch { get; init; }

    /// <summary>
    /// The initializer default applies both when the property is not set in code and when the key
    /// is absent from incoming JSON, so a lap counts as valid unless it is explicitly marked false.
    /// </summary>
    [JsonPropertyName("is_valid_lap")]
    public bool IsValidLap { get; init; } = true;

    [JsonPropertyName("is_online")]
    public required bool IsOnline { get; init; }

    [JsonPropertyName("session_type")]
    public required string SessionType { get; init; }

    [JsonPropertyName("server_name")]
    public string ServerName { get; init; } = string.Empty;

    [JsonPropertyName("race_position")]
    public int RacePosition { get; init; }

    /// <summary>
    /// Stored as a number rather than a bool, so a value other than 0 or 1 survives serialization.
    /// </summary>
    [JsonPropertyName("in_pit")]
    public int InPit { get; init; }

    [JsonPropertyName("lmu_version")]
    public required string LmuVersion { get; init; }

    [JsonPropertyName("lmu_pilot_name")]
    public string LmuPilotName { get; init; } = string.Empty;

    /// <summary>
    /// Each cut-rule field is omitted on its own when null, so the JSON may carry any subset of the
    /// three.
    /// </summary>
    [JsonPropertyName("local_cut_rules")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LocalCutRules { get; init; }

    [JsonPropertyName("local_cut_rules_label")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LocalCutRulesLabel { get; init; }

    [JsonPropertyName("local_cuts_allowed")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LocalCutsAllowed { get; init; }

    /// <summary>
    /// Set once per detected lap and resent unchanged on every retry, so the server and the local
    /// ledger can match the attempts of one lap.
    /// </summary>
    [JsonPropertyName("client_lap_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ClientLapId { get; init; }
}

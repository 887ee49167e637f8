/*
 * Records that System.Text.Json binds to a race-positions payload: one race id, a list of per-car
 * entries with coordinates and standings, and optional timing values. Required members make
 * deserialization throw when their JSON keys are missing.
 */
using System.Text.Json.Serialization;

namespace GardaBex.Api.Models;

public sealed record RacePositionsRequest
{
    [JsonPropertyName("race_id")]
    public required int RaceId { get; init; }

    [JsonPropertyName("positions")]
    public required IReadOnlyList<RacePositionEntry> Positions { get; init; }

    [JsonPropertyName("session_time_elapsed_sec")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? SessionTimeElapsedSec { get; init; }

    /// <summary>
    /// Like the elapsed-time field, this key is left out of serialized JSON when null.
    /// </summary>
    [JsonPropertyName("snapshot_at_ms")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? SnapshotAtMs { get; init; }

    /// <summary>
    /// Not nullable and not required, so an absent key reads as 0 and the value is always written.
    /// </summary>
    [JsonPropertyName("positions_at_ms")]
    public long PositionsAtMs { get; init; }
}

public sealed record RacePositionEntry
{
    [JsonPropertyName("car_id")]
    public required int CarId { get; init; }

    [JsonPropertyName("pilot_name")]
    public required string PilotName { get; init; }

    [JsonPropertyName("vehicle_name")]
    public required string VehicleName { get; init; }

    /// <summary>
    /// The only optional string here; it falls back to empty rather than null.
    /// </summary>
    [JsonPropertyName("car_model")]
    public string CarModel { get; init; } = string.Empty;

    [JsonPropertyName("class")]
    public required string Class { get; init; }

    [JsonPropertyName("x")]
    public required double X { get; init; }

    [JsonPropertyName("z")]
    public required double Z { get; init; }

    [JsonPropertyName("speed_kmh")]
    public int SpeedKmh { get; init; }

    [JsonPropertyName("pit_limiter")]
    public int PitLimiter { get; init; }

    /// <summary>
    /// Stored as a byte, so JSON values outside 0–255 fail to deserialize.
    /// </summary>
    [JsonPropertyName("place")]
    public required byte Place { get; init; }

    [JsonPropertyName("laps")]
    public required short Laps { get; init; }

    /// <summary>
    /// These flags bind from JSON numbers, so true/false literals would fail.
    /// </summary>
    [JsonPropertyName("in_pits")]
    public required int InPits { get; init; }

    [JsonPropertyName("is_player")]
    public required int IsPlayer { get; init; }
}

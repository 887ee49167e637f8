/*
 * Request body with a race id, a required list of position entries and optional snapshot
 * timestamps.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GardaBex.Api.Models;

public sealed record RacePositionsRequest
{
    [JsonPropertyName("race_id")]
    public required int RaceId { get; init; }

    [JsonPropertyName("positions")]
    public required IReadOnlyList<RacePositionEntry> Positions { get; init; }

    /// <summary>
    /// Null values here are left out of serialized JSON, whereas PositionsAtMs is always written,
    /// as 0 when unset.
    /// </summary>
    [JsonPropertyName("session_time_elapsed_sec")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? SessionTimeElapsedSec { get; init; }

    [JsonPropertyName("snapshot_at_ms")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? SnapshotAtMs { get; init; }

    [JsonPropertyName("positions_at_ms")]
    public long PositionsAtMs { get; init; }
}

using System.Text.Json;
using System.Text.Json.Serialization;

namespace GardaBex.Api.Models;

/// <summary>
/// Response envelope from the DORROVIK lap submission call.
///
/// Sample success: {"success":true,"lap_id":12345,"duplicate":false,"is_personal_best":true,
///                  "is_car_record":false,"is_class_record":false,"lap_time_formatted":"1:23.456"}
/// Sample failure: {"success":false,"error":"track not recognized"}
///
/// The same shape is used for both success and failure; Success tells them apart.
/// </summary>
public sealed record SubmitLapResponse
{
    /// <summary>
    /// Failure replies carry only success and error, so the lap fields below keep their defaults:
    /// false flags and null strings. Check this before reading them.
    /// </summary>
    [JsonPropertyName("success")]
    public bool Success { get; init; }

    [JsonPropertyName("error")]
    public string? Error { get; init; }

    /// <summary>
    /// Nullable because failure replies omit lap_id, so null means no id was sent, never zero.
    /// </summary>
    [JsonPropertyName("lap_id")]
    public long? LapId { get; init; }

    [JsonPropertyName("duplicate")]
    public bool Duplicate { get; init; }

    [JsonPropertyName("is_personal_best")]
    public bool IsPersonalBest { get; init; }

    [JsonPropertyName("is_car_record")]
    public bool IsCarRecord { get; init; }

    [JsonPropertyName("is_class_record")]
    public bool IsClassRecord { get; init; }

    /// <summary>
    /// Kept as the server's display text, for example "1:23.456", and never parsed into a time.
    /// </summary>
    [JsonPropertyName("lap_time_formatted")]
    public string? LapTimeFormatted { get; init; }

    /// <summary>
    /// Structured refusal: a code string, or a bare true from older servers; absent otherwise.
    /// </summary>
    [JsonPropertyName("rejected")]
    public JsonElement Rejected { get; init; }
}

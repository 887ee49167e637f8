using System.Text.Json.Serialization;

namespace GardaBex.Api.Models;

/// <summary>
/// JSON body posted to the login endpoint.
/// </summary>
public sealed record LoginRequest
{
    /// <summary>
    /// Snake_case names are pinned explicitly because the Web serializer defaults would emit
    /// camelCase.
    /// </summary>
    [JsonPropertyName("pilot_name")]
    public required string PilotName { get; init; }

    [JsonPropertyName("password")]
    public required string Password { get; init; }
}

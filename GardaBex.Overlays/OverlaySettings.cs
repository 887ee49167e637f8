/*
 * Holds the saved position and size of seven overlays, plus an opacity for four of them, stored in
 * JSON under the camelCase keys set by the attributes. Each property starts from a default
 * placement, so when System.Text.Json reads a file without one of these keys, that overlay keeps
 * the default given here.
 */
using System.Text.Json.Serialization;

namespace GardaBex.Overlays;

/// <summary>
/// On-disk overlay positions (Pilot / BestTimes / Career plus DeltaCover /
/// Connection / RaceControl / RaceRadio), each with its default placement.
/// </summary>
public sealed class OverlaySettings
{
    [JsonPropertyName("pilot")]
    public OverlayPlacement Pilot { get; set; } = new()
    {
        X = 50, Y = 50, Width = 420, Height = 220,
    };

    [JsonPropertyName("bestTimes")]
    public OverlayPlacement BestTimes { get; set; } = new()
    {
        X = 50, Y = 300, Width = 380, Height = 300,
    };

    [JsonPropertyName("career")]
    public OverlayPlacement Career { get; set; } = new()
    {
        X = 50, Y = 620, Width = 420, Height = 200,
    };

    /// <summary>
    /// Only this and the next three defaults set Opacity; the first three keep whatever default the
    /// placement type itself gives.
    /// </summary>
    [JsonPropertyName("deltaCover")]
    public OverlayPlacement DeltaCover { get; set; } = new()
    {
        X = 800, Y = 50, Width = 200, Height = 40, Opacity = 1.0,
    };

    [JsonPropertyName("connection")]
    public OverlayPlacement Connection { get; set; } = new()
    {
        X = 1500, Y = 30, Width = 340, Height = 60, Opacity = 0.92,
    };

    [JsonPropertyName("raceControl")]
    public OverlayPlacement RaceControl { get; set; } = new()
    {
        X = 480, Y = 20, Width = 960, Height = 110, Opacity = 0.0,
    };

    [JsonPropertyName("raceRadio")]
    public OverlayPlacement RaceRadio { get; set; } = new()
    {
        X = 50, Y = 500, Width = 800, Height = 350, Opacity = 0.0,
    };
}

/*
 * Immutable snapshot of values for an overlay: lap times arrive pre-formatted as strings, along
 * with a lap highlight and a ranking position out of a total. Required members must be set at
 * construction, while the three country and logo strings default to empty rather than null.
 */
using GardaBex.Overlays.Windows;

namespace GardaBex.Overlays;

public sealed record OverlayLiveData
{
    public required string PilotName { get; init; }
    public required string TrackName { get; init; }
    public required string CarClass { get; init; }
    public required string LastLapFormatted { get; init; }
    public required string SessionBestFormatted { get; init; }
    public required string PersonalBestFormatted { get; init; }
    public required string PersonalDelta { get; init; }
    /// <summary>
    /// The sign of the delta is carried separately because PersonalDelta is already text.
    /// </summary>
    public required bool DeltaIsImprovement { get; init; }
    public required string CategoryRecordFormatted { get; init; }
    public required string CategoryRecordPilot { get; init; }
    public required LapHighlight LastLapHighlight { get; init; }
    public required int RankingPosition { get; init; }
    public required int RankingTotal { get; init; }
    public string PilotCountryCode { get; init; } = string.Empty;
    public string PilotTeamLogoUrl { get; init; } = string.Empty;
    public string CategoryRecordCountryCode { get; init; } = string.Empty;
}

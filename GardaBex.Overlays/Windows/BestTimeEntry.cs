namespace GardaBex.Overlays.Windows;

/// <summary>One row of the Best Times ranking.</summary>
public sealed record BestTimeEntry(int Position, string? PilotName, string? CountryCode, string? LapTime, bool IsPlayer);

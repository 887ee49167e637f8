namespace GardaBex.Overlays.Windows;

/// <summary>One own best lap for a car on the active track.</summary>
public sealed record CareerEntry(string CarName, string LapTime, bool IsOfficial);

namespace GardaBex.Overlays.Windows;

/// <summary>
/// RACE CONTROL overlay: the site's race overlay page (flags, race-control messages) for the
/// pilot's API key; the page fetches its own data.
/// </summary>
public sealed class RaceControlOverlay : LiveOverlayWindow
{
    public RaceControlOverlay(OverlayPlacement placement, Uri apiBase, string apiKey)
        : base(placement, apiBase, apiKey, "race_control", "Race control")
    {
        Title = "Race control";
    }
}

/*
 * Per-overlay settings holding position, size, scale, opacity, background colour, volume and the
 * enabled flag.
 */
namespace GardaBex.Overlays;

public sealed class OverlayPlacement
{
    public bool Enabled { get; set; }
    /// <summary>
    /// Defaults apply to an overlay with no stored values: 50,50 at scale 1.0 and opacity 0.9.
    /// </summary>
    public int X { get; set; } = 50;
    public int Y { get; set; } = 50;
    public double Scale { get; set; } = 1.0;
    public double Opacity { get; set; } = 0.9;
    public string BackgroundColor { get; set; } = "#1A1A1E";
    public int Width { get; set; } = 200;
    public int Height { get; set; } = 40;
    /// <summary>Integrated audio gain (RACE RADIO) — 0.0 silent … 1.0 max. Default 1.0.</summary>
    public double Volume { get; set; } = 1.0;
}

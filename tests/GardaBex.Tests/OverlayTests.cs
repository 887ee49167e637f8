/*
 * Round-trips overlay settings through System.Text.Json to pin down the key names on disk and how
 * saved values merge with each panel's defaults.
 */
using System.Text.Json;
using GardaBex.Overlays;
using Xunit;

namespace GardaBex.Tests;

public class OverlayTests
{
    // Same options as the App's OverlaySettingsStore (overlays.json).
    private static readonly JsonSerializerOptions StoreJson = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    [Fact]
    public void OverlaySettings_round_trip_keeps_moved_panels_under_their_disk_keys()
    {
        var settings = new OverlaySettings();
        settings.RaceRadio.X = 120;
        settings.RaceRadio.Volume = 0.35;
        settings.RaceRadio.Enabled = true;
        settings.DeltaCover.Opacity = 0.0;

        var json = JsonSerializer.Serialize(settings, StoreJson);
        var back = JsonSerializer.Deserialize<OverlaySettings>(json, StoreJson)!;

        Assert.Contains("\"raceRadio\"", json);
        Assert.Equal((120, 0.35, true), (back.RaceRadio.X, back.RaceRadio.Volume, back.RaceRadio.Enabled));
        // A saved 0 wins over the panel's default opacity of 1.0.
        Assert.Equal(0.0, back.DeltaCover.Opacity);
        // A panel that was never touched comes back with its own 960x110 size and zero opacity.
        Assert.Equal((960, 110, 0.0), (back.RaceControl.Width, back.RaceControl.Height, back.RaceControl.Opacity));
    }

    [Fact]
    public void Missing_panels_keep_their_defaults_and_a_saved_panel_replaces_the_whole_placement()
    {
        // Hand-written JSON containing only one panel, with mixed-case keys.
        var back = JsonSerializer.Deserialize<OverlaySettings>("{\"pilot\":{\"X\":5,\"enabled\":true}}", StoreJson)!;

        Assert.Equal((5, true), (back.Pilot.X, back.Pilot.Enabled));
        // The pilot key replaces the panel's 420x220 default with OverlayPlacement's own defaults.
        Assert.Equal((50, 200, 40), (back.Pilot.Y, back.Pilot.Width, back.Pilot.Height));
        // Connection is absent from the JSON, so it keeps its panel-specific defaults.
        Assert.Equal((1500, 30, 340, 60, 0.92), (back.Connection.X, back.Connection.Y, back.Connection.Width, back.Connection.Height, back.Connection.Opacity));
        Assert.Equal((800, 350, 1.0), (back.RaceRadio.Width, back.RaceRadio.Height, back.RaceRadio.Volume));
    }
}

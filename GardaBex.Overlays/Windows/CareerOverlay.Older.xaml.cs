/*
 * Lists the user's best lap per car on the current track in a draggable overlay, set up with the
 * same placement, background and scaling steps as the other overlay windows. UpdateEntries clears
 * the panel and adds one two-column row per entry, with the car name on the left and the lap time
 * on the right. SetTrack only changes the header text, and window moves go out through
 * PositionChanged as truncated integer coordinates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GardaBex.Overlays.Windows;

/// <summary>
/// "Meine Bestzeiten" overlay — your own best laps on the active track,
/// one row per car.
/// </summary>
public partial class CareerOverlay : Window
{
    public event EventHandler<(int X, int Y)>? PositionChanged;

    public CareerOverlay(OverlayPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);
        InitializeComponent();
        Left = placement.X;
        Top = placement.Y;
        // placement.Scale is only the starting transform; once Attach's resize handler runs, it
        // can overwrite these factors if RootGrid is the window's Content.
        RootGrid.LayoutTransform = new ScaleTransform(placement.Scale, placement.Scale);
        OverlayProportionalScale.Attach(this);
        if (BackgroundBrush is not null)
        {
            // This inline fallback has the same RGB values as OverlayTheme.DorrovikDark.
            BackgroundBrush.Color = TryParseHex(placement.BackgroundColor, Color.FromRgb(0x1A, 0x1A, 0x1E));
            BackgroundBrush.Opacity = Math.Clamp(placement.Opacity, 0.0, 1.0);
        }
    }

    public void UpdateScale(double scale) =>
        RootGrid.LayoutTransform = new ScaleTransform(scale, scale);

    public void UpdateBackgroundOpacity(double opacity)
    {
        if (BackgroundBrush is not null)
        {
            BackgroundBrush.Opacity = Math.Clamp(opacity, 0.0, 1.0);
        }
    }

    /// <summary>Sets the header track name.</summary>
    public void SetTrack(string trackName) => TrackText.Text = trackName;

    /// <summary>
    /// Renders the entries into the panel, one row per entry.
    /// </summary>
    public void UpdateEntries(System.Collections.Generic.IReadOnlyList<CareerEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        EntriesPanel.Children.Clear();
        // Every entry is drawn with no row cap, and its strings are used exactly as given.
        foreach (var entry in entries)
        {
            var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Lap times always show in green bold monospace; this row layout does not use
            // IsOfficial.
            var lapText = new TextBlock
            {
                Text = entry.LapTime,
                Foreground = new SolidColorBrush(OverlayTheme.DorrovikGreen),
                FontFamily = new FontFamily("Consolas"),
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                TextAlignment = TextAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            Grid.SetColumn(lapText, 1);

            var carText = new TextBlock
            {
                Text = entry.CarName,
                Foreground = new SolidColorBrush(OverlayTheme.DorrovikWhite),
                FontFamily = new FontFamily("Segoe UI"),
                FontWeight = FontWeights.Medium,
                FontSize = 12,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            Grid.SetColumn(carText, 0);

            // Car text is added before lap text, but the column settings, not the order of adding,
            // decide where each one appears.
            row.Children.Add(carText);
            row.Children.Add(lapText);
            EntriesPanel.Children.Add(row);
        }
    }

    // Drag-to-move; the new position is reported through PositionChanged.
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // DragMove is called only while the left button is down, which avoids the
                // exception it throws otherwise.
                DragMove();
            }
        }
        catch
        {
            // Mouse-down+DragMove racing with window destruction — ignored.
        }
    }

    private void Window_LocationChanged(object? sender, EventArgs e)
        => PositionChanged?.Invoke(this, ((int)Left, (int)Top));

    // Defensive `ColorConverter` wrapper — a stray hex string should land
    // us on the fallback, not crash the overlay constructor.
    private static Color TryParseHex(string? hex, Color fallback)
    {
        // Null or blank input returns the fallback without calling the converter, and any
        // exception from parsing also yields the fallback.
        if (string.IsNullOrWhiteSpace(hex))
        {
            return fallback;
        }
        try
        {
            return (Color)ColorConverter.ConvertFromString(hex);
        }
        catch
        {
            return fallback;
        }
    }
}

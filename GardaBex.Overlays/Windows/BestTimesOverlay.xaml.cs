/*
 * Shows a session's lap-time ranking in a draggable overlay window. The constructor applies the
 * saved placement, scale and background, then SetTrack, SetPlayerPosition and UpdateEntries fill
 * the header and the rows. Every update rebuilds the rows from scratch as four-column Grids, and
 * window moves go out through PositionChanged as whole-number coordinates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GardaBex.Overlays.Windows;

/// <summary>
/// "Best Times" overlay — the ranked lap times for the current session.
/// </summary>
public partial class BestTimesOverlay : Window
{
    public event EventHandler<(int X, int Y)>? PositionChanged;

    public BestTimesOverlay(OverlayPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);
        InitializeComponent();

        Left = placement.X;
        Top = placement.Y;
        // placement.Scale sets the starting transform; after Attach, each resize rescales the
        // window's Content, and when that is RootGrid this ScaleTransform is reused and its
        // factors replaced by the clamped ratio of window size to design size.
        RootGrid.LayoutTransform = new ScaleTransform(placement.Scale, placement.Scale);
        OverlayProportionalScale.Attach(this);
        if (BackgroundBrush is not null)
        {
            // A missing, blank or unparseable BackgroundColor falls back to the theme's dark
            // color; opacity is clamped, e.g. 1.4 becomes 1.0.
            BackgroundBrush.Color = TryParseHex(placement.BackgroundColor, OverlayTheme.DorrovikDark);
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

    /// <summary>
    /// Updates the header track name and category (text + class color).
    /// </summary>
    public void SetTrack(string? trackName, string? category)
    {
        TrackText.Text = trackName ?? "—";
        // Only a null track name shows the dash, but a blank category does too; the color comes
        // from the raw category, so "lmp2_elms" shows as LMP2_ELMS in the LMP2 color.
        CategoryText.Text = string.IsNullOrWhiteSpace(category) ? "—" : category.ToUpperInvariant();
        CategoryText.Foreground = new SolidColorBrush(OverlayTheme.GetCategoryColor(category));
    }

    /// <summary>
    /// Zero or negative positions show a dash; otherwise 3 and 18 give "3/18", and total is not
    /// checked.
    /// </summary>
    public void SetPlayerPosition(int position, int total) =>
        PositionText.Text = position > 0 ? FormattableString.Invariant($"{position}/{total}") : "—";

    /// <summary>
    /// Redraws the ranked player list, limited to the first 12 rows.
    /// </summary>
    public void UpdateEntries(IReadOnlyList<BestTimeEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        EntriesPanel.Children.Clear();
        // With 20 entries only indices 0 to 11 are drawn, and index 0 gets the leader styling
        // whatever its Position value is.
        var count = Math.Min(entries.Count, 12);
        for (var i = 0; i < count; i++)
        {
            var entry = entries[i];
            EntriesPanel.Children.Add(BuildRow(entry, i == 0));
        }
    }

    private static Grid BuildRow(BestTimeEntry entry, bool isLeader)
    {
        var grid = new Grid
        {
            Margin = new Thickness(0, 2, 0, 2),
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) }); // "Pos"
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) }); // "Country"
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // "Name"
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto   }); // "Zeit"

        var nameBrush = entry.IsPlayer ? OverlayTheme.DorrovikGreen : OverlayTheme.DorrovikWhite;
        // The player highlight wins over the leader one: a player in first place gets a green
        // time, not yellow.
        var timeBrush = entry.IsPlayer
            ? OverlayTheme.DorrovikGreen
            : (isLeader ? OverlayTheme.DorrovikYellow : OverlayTheme.DorrovikWhite);

        grid.Children.Add(Cell(0, $"{entry.Position}", nameBrush, "Segoe UI", bold: true));
        grid.Children.Add(Cell(1, (entry.CountryCode ?? string.Empty).ToUpperInvariant(), OverlayTheme.DorrovikGray, "Segoe UI", bold: false));
        grid.Children.Add(Cell(2, entry.PilotName ?? string.Empty, nameBrush, "Segoe UI", bold: false));
        grid.Children.Add(Cell(3, entry.LapTime ?? "—", timeBrush, "Consolas", bold: true, align: TextAlignment.Right));

        return grid;
    }

    private static TextBlock Cell(int col, string text, Color color, string fontFamily, bool bold,
        TextAlignment align = TextAlignment.Left)
    {
        // The lap-time cell uses Consolas at 13, all other cells 12; long text is cut with an
        // ellipsis instead of widening the row.
        var block = new TextBlock
        {
            Text = text,
            Foreground = new SolidColorBrush(color),
            FontFamily = new FontFamily(fontFamily),
            FontSize = fontFamily == "Consolas" ? 13 : 12,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            TextAlignment = align,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(block, col);
        return block;
    }

    // Drag-to-move; the new position is reported through PositionChanged.
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // The Pressed check avoids DragMove's exception when the button is already up; the
                // bare catch drops anything else thrown here.
                DragMove();
            }
        }
        catch
        {
            // Mouse-down race with overlay shutdown — ignored.
        }
    }

    /// <summary>
    /// Coordinates are truncated toward zero, so a Left of 100.7 is reported as 100 and -3.5 as -3.
    /// </summary>
    private void Window_LocationChanged(object? sender, EventArgs e)
        => PositionChanged?.Invoke(this, ((int)Left, (int)Top));

    private static Color TryParseHex(string? hex, Color fallback)
    {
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

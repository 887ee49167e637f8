/*
 * Shows the user's best lap for each car on a track, under a header with the pilot name, the track
 * and the car class, in a draggable overlay. The constructor applies the saved position, scale and
 * background before attaching proportional scaling. UpdateEntries then rebuilds the panel, and
 * BuildRow turns each entry into a colored marker, the car name and the lap time.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace GardaBex.Overlays.Windows;

public partial class CareerOverlay : Window
{
    public event EventHandler<(int X, int Y)>? PositionChanged;

    public CareerOverlay(OverlayPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);
        InitializeComponent();

        Left = placement.X;
        Top = placement.Y;

        // When RootGrid is the window's Content, the resize handler reuses this ScaleTransform and
        // replaces placement.Scale with the clamped resize ratio.
        RootGrid.LayoutTransform = new ScaleTransform(placement.Scale, placement.Scale);

        if (BackgroundBrush is not null)
        {
            BackgroundBrush.Color  = TryParseHex(placement.BackgroundColor, OverlayTheme.DorrovikDark);
            BackgroundBrush.Opacity = Math.Clamp(placement.Opacity, 0.0, 1.0);
        }

        OverlayProportionalScale.Attach(this);
    }

    public void UpdateScale(double scale) =>
        RootGrid.LayoutTransform = new ScaleTransform(scale, scale);

    public void UpdateBackgroundOpacity(double opacity)
    {
        if (BackgroundBrush is not null)
            BackgroundBrush.Opacity = Math.Clamp(opacity, 0.0, 1.0);
    }

    public void SetPilotName(string name) =>
        PilotText.Text = string.IsNullOrWhiteSpace(name) ? "PILOTE" : name.ToUpperInvariant();

    public void SetTrack(string trackName, string category)
    {
        // Only a null track shows the dash; a blank category shows the dash and, because
        // GetCategoryColor trims it to nothing, gets the white fallback color.
        TrackText.Text = trackName ?? "—";
        CategoryText.Text = string.IsNullOrWhiteSpace(category) ? "—" : category.ToUpperInvariant();
        CategoryText.Foreground = new SolidColorBrush(
            OverlayTheme.GetCategoryColor(category));
    }

    public void UpdateEntries(IReadOnlyList<CareerEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);

        EntriesPanel.Children.Clear();

        // Every entry is drawn with no cap; an empty list leaves the panel cleared.
        foreach (var e in entries)
            EntriesPanel.Children.Add(BuildRow(e));
    }

    private static Grid BuildRow(CareerEntry entry)
    {
        var row = new Grid { Margin = new Thickness(0, 3, 0, 3) };

        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Official dot
        var dotColor = entry.IsOfficial ? OverlayTheme.DorrovikYellow : OverlayTheme.DorrovikGreen;
        var dot = new Border
        {
            Width = 10, Height = 10,
            CornerRadius = new CornerRadius(2),
            Background = new SolidColorBrush(dotColor),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(dot, 0);
        row.Children.Add(dot);

        // A null CarName becomes empty text, so a record with a missing name still produces a row.
        var carText = new TextBlock
        {
            Text = entry.CarName ?? string.Empty,
            Foreground = new SolidColorBrush(OverlayTheme.DorrovikWhite),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0)
        };
        Grid.SetColumn(carText, 1);
        row.Children.Add(carText);

        // A null LapTime is shown as a dash.
        var lapText = new TextBlock
        {
            Text = entry.LapTime ?? "—",
            Foreground = new SolidColorBrush(OverlayTheme.DorrovikWhite),
            FontFamily = new FontFamily("Consolas"),
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(lapText, 2);
        row.Children.Add(lapText);

        return row;
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The Pressed check skips DragMove once the button is released; any other exception here
        // is discarded.
        try { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); } catch { /* swallow */ }
    }

    /// <summary>
    /// Left and Top are truncated toward zero, e.g. 412.6 is reported as 412.
    /// </summary>
    private void Window_LocationChanged(object? sender, EventArgs e) =>
        PositionChanged?.Invoke(this, ((int)Left, (int)Top));

    private static Color TryParseHex(string? hex, Color fallback)
    {
        // Blank input and any failure in the converter both return the fallback, so a bad saved
        // color cannot stop the constructor.
        if (string.IsNullOrWhiteSpace(hex)) return fallback;
        try { return (Color)ColorConverter.ConvertFromString(hex); }
        catch { return fallback; }
    }
}

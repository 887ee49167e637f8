/*
 * Shows a draggable WPF overlay with a pilot's last lap, session best, category record, personal
 * best with a delta, and a ranking badge. The constructor places the window at the stored
 * coordinates, applies scale and background through ApplyStyle, then attaches proportional
 * scaling. Each setter overwrites the text and brushes of its named controls, and blank times show
 * a dash. Left-dragging moves the window, and every move raises PositionChanged.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace GardaBex.Overlays.Windows;

public partial class PilotOverlay : Window
{
    /// <summary>
    /// Raised on every location change, including the initial placement, with Left and Top
    /// truncated to whole pixels, so 120.7 reports 120.
    /// </summary>
    public event EventHandler<(int X, int Y)>? PositionChanged;

    public PilotOverlay(OverlayPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);
        InitializeComponent();

        Left = placement.X;
        Top  = placement.Y;

        // Runs after InitializeComponent because it reads RootGrid and BackgroundBrush, which
        // exist only once the XAML has loaded.
        ApplyStyle(placement);

        OverlayProportionalScale.Attach(this);
    }

    private void ApplyStyle(OverlayPlacement placement)
    {
        // Keeps an existing ScaleTransform so calling this again does not reset the scale set via
        // UpdateScale.
        if (RootGrid.LayoutTransform is not ScaleTransform)
            RootGrid.LayoutTransform = new ScaleTransform(placement.Scale, placement.Scale);

        if (BackgroundBrush is not null)
        {
            // A null, blank or unparsable colour falls back to the same dark grey.
            BackgroundBrush.Color   = TryParseHex(placement.BackgroundColor, OverlayTheme.DorrovikDark);
            // Values outside 0 to 1 are clamped, so 1.4 becomes fully opaque and -0.2 fully
            // transparent.
            BackgroundBrush.Opacity = Math.Clamp(placement.Opacity, 0.0, 1.0);
        }
    }

    /// <summary>
    /// Replaces the transform outright, overriding the scale from the placement; a scale of 1
    /// restores the natural size.
    /// </summary>
    public void UpdateScale(double scale) =>
        RootGrid.LayoutTransform = new ScaleTransform(scale, scale);

    public void UpdateBackgroundOpacity(double opacity)
    {
        if (BackgroundBrush is not null)
            BackgroundBrush.Opacity = Math.Clamp(opacity, 0.0, 1.0);
    }

    /// <summary>
    /// Blank or null names show the placeholder; any other name is upper-cased with invariant
    /// culture.
    /// </summary>
    public void SetPilotName(string name) =>
        PilotName.Text = string.IsNullOrWhiteSpace(name) ? "PILOTE" : name.ToUpperInvariant();

    /// <summary>
    /// The highlight picks the colour: yellow for session best, green for personal best, white
    /// otherwise.
    /// </summary>
    public void SetLastLap(string time, LapHighlight highlight = LapHighlight.Normal)
    {
        LastLapTime.Text = string.IsNullOrWhiteSpace(time) ? "—" : time;
        LastLapTime.Foreground = new SolidColorBrush(highlight switch
        {
            LapHighlight.SessionBest  => OverlayTheme.DorrovikYellow,
            LapHighlight.PersonalBest => OverlayTheme.DorrovikGreen,
            _                         => OverlayTheme.DorrovikWhite
        });
    }

    public void SetSessionBest(string time) =>
        SessionBestTime.Text = string.IsNullOrWhiteSpace(time) ? "—" : time;

    public void SetCategoryRecord(string time, string pilotName)
    {
        CategoryRecord.Text       = string.IsNullOrWhiteSpace(time) ? "—" : time;
        // A null pilot name leaves the text empty rather than showing the dash used for a missing
        // time.
        CategoryRecordPilot.Text  = pilotName ?? string.Empty;
    }

    /// <summary>
    /// The delta is red unless marked as an improvement, including when no delta text is shown.
    /// </summary>
    public void SetPersonalBest(string time, string? delta = null, bool deltaIsImprovement = false)
    {
        PersonalBestTime.Text = string.IsNullOrWhiteSpace(time) ? "—" : time;
        PersonalDelta.Text    = delta ?? string.Empty;
        PersonalDelta.Foreground = new SolidColorBrush(
            deltaIsImprovement ? OverlayTheme.DorrovikGreen : OverlayTheme.DorrovikRed);
    }

    /// <summary>
    /// A position of zero or less means unranked and shows a grey placeholder; total is shown as
    /// given, e.g. 3 of 12 displays "3/12".
    /// </summary>
    public void SetRanking(int position, int total, string? carClass = null)
    {
        if (position <= 0)
        {
            RankingText.Text = "—";
            RankingBadge.Background = new SolidColorBrush(OverlayTheme.DorrovikGray);
            return;
        }
        RankingText.Text = $"{position}/{total}";
        // The badge colour follows the car class, which is passed as given, even when null.
        RankingBadge.Background = new SolidColorBrush(OverlayTheme.GetCategoryColor(carClass));
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws if the button is released before it runs, so failures are ignored.
        try { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); } catch { /* swallow */ }
    }

    private void Window_LocationChanged(object? sender, EventArgs e) =>
        PositionChanged?.Invoke(this, ((int)Left, (int)Top));

    private static Color TryParseHex(string? hex, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(hex)) return fallback;
        // Accepts any string WPF's ColorConverter understands; a conversion exception gives the
        // fallback.
        try { return (Color)ColorConverter.ConvertFromString(hex); }
        catch { return fallback; }
    }
}

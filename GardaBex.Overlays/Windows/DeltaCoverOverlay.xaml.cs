/*
 * A draggable cover window is positioned from a saved placement and fills with a configurable
 * solid colour and opacity. The constructor enforces a minimum size of 50 by 20, and the colour
 * string is parsed with a theme fallback. Moves and resizes are raised as events with integer
 * coordinates.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace GardaBex.Overlays.Windows;

public partial class DeltaCoverOverlay : Window
{
    public event EventHandler<(int X, int Y)>? PositionChanged;
    public event EventHandler<(int W, int H)>? SizeChangedByUser;

    public DeltaCoverOverlay(OverlayPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);
        InitializeComponent();

        Left   = placement.X;
        Top    = placement.Y;
        // Small sizes are raised to minimums rather than replaced: Width 30 becomes 50 and Height
        // 0 becomes 20.
        Width  = Math.Max(50, placement.Width);
        Height = Math.Max(20, placement.Height);

        if (BackgroundBrush is not null)
        {
            BackgroundBrush.Color   = TryParseHex(placement.BackgroundColor, OverlayTheme.DorrovikDark);
            BackgroundBrush.Opacity = Math.Clamp(placement.Opacity, 0.0, 1.0);
        }
    }

    public void UpdateBackgroundOpacity(double opacity)
    {
        if (BackgroundBrush is not null)
            BackgroundBrush.Opacity = Math.Clamp(opacity, 0.0, 1.0);
    }

    /// <summary>
    /// A null, blank or unparseable string resets the colour to the theme dark colour.
    /// </summary>
    public void UpdateBackgroundColor(string? hex)
    {
        if (BackgroundBrush is not null)
            BackgroundBrush.Color = TryParseHex(hex, OverlayTheme.DorrovikDark);
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); } catch { /* swallow */ }
    }

    private void Window_LocationChanged(object? sender, EventArgs e) =>
        PositionChanged?.Invoke(this, ((int)Left, (int)Top));

    /// <summary>
    /// There is no suppression flag here, so the initial layout after showing can also raise this
    /// event.
    /// </summary>
    private void Window_SizeChanged(object sender, SizeChangedEventArgs e) =>
        SizeChangedByUser?.Invoke(this, ((int)ActualWidth, (int)ActualHeight));

    private static Color TryParseHex(string? hex, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(hex)) return fallback;
        // ColorConverter accepts forms such as "#RRGGBB", "#AARRGGBB" and named colours; any
        // failure, for example "zzz", returns the fallback.
        try { return (Color)ColorConverter.ConvertFromString(hex); }
        catch { return fallback; }
    }
}

/*
 * A draggable window shows connection state as a coloured dot with matching glow, an uppercase
 * event name and an optional organisation logo fetched over HTTP. The constructor applies a saved
 * placement, falls back to a default size and scales the contents proportionally. UpdateStatus
 * sets the dot and text, then passes logo URLs to LoadOrgLogo. LoadOrgLogo resolves relative
 * paths, skips refetching a logo it already shows and starts LoadAsync without awaiting it.
 * LoadAsync decodes on the dispatcher and drops results whose URL no longer matches
 * _cachedLogoUrl; moves and user resizes are raised as integer-valued events.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace GardaBex.Overlays.Windows;

public partial class ConnectionOverlay : Window
{
    private static readonly Color ColorConnected    = Color.FromRgb(34,  197, 94);
    private static readonly Color ColorDisconnected = OverlayTheme.DorrovikRed;

    /// <summary>
    /// Shared by every instance; when the 5-second timeout expires, the request throws
    /// TaskCanceledException, which LoadAsync catches.
    /// </summary>
    private static readonly System.Net.Http.HttpClient _imageHttp = new()
    {
        Timeout = TimeSpan.FromSeconds(5),
    };

    /// <summary>
    /// The last logo URL requested, compared ordinally both to skip redundant fetches and to
    /// discard stale downloads; empty means no logo is wanted.
    /// </summary>
    private string _cachedLogoUrl = string.Empty;

    public event EventHandler<(int X, int Y)>? PositionChanged;
    public event EventHandler<(int W, int H)>? SizeChangedByUser;

    /// <summary>
    /// Stays true until Loaded, so the size set from the placement in the constructor does not
    /// raise SizeChangedByUser.
    /// </summary>
    private bool _suppressSizeEvent = true;

    public ConnectionOverlay(OverlayPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);
        InitializeComponent();

        Left = placement.X;
        Top = placement.Y;

        // Zero or negative stored sizes fall back to 320 by 60; for example, Width 0 gives 320
        // while Width 400 is kept.
        Width  = placement.Width  > 0 ? placement.Width  : 320;
        Height = placement.Height > 0 ? placement.Height :  60;

        // Stored opacity is clamped to the 0..1 range, so 1.5 becomes 1.0 and -0.2 becomes 0.
        if (BackgroundBrush is not null)
            BackgroundBrush.Opacity = Math.Clamp(placement.Opacity, 0.0, 1.0);

        // Unlock size-changed events once window is fully laid out
        Loaded += (_, _) => _suppressSizeEvent = false;

        OverlayProportionalScale.Attach(this);
    }

    public void UpdateBackgroundOpacity(double opacity)
    {
        if (BackgroundBrush is not null)
            BackgroundBrush.Opacity = Math.Clamp(opacity, 0.0, 1.0);
    }

    public void UpdateStatus(bool connected, string eventName, string? orgLogoUrl)
    {
        var dotColor = connected ? ColorConnected : ColorDisconnected;
        DotBrush.Color = dotColor;
        // The glow effect is optional; when present it takes the same colour as the dot.
        if (DotGlow is { } glow)
            glow.Color = dotColor;

        if (connected)
        {
            // A null or blank event name shows a fixed connected label instead.
            EventNameText.Text = string.IsNullOrWhiteSpace(eventName)
                ? "CONNECTÉ"
                : eventName.ToUpperInvariant();

            if (!string.IsNullOrWhiteSpace(orgLogoUrl))
            {
                LoadOrgLogo(orgLogoUrl);
            }
            else
            {
                // Clearing the URL also makes any download still running discard its result in
                // LoadAsync.
                _cachedLogoUrl = string.Empty;
                OrgLogo.Visibility = Visibility.Collapsed;
            }
        }
        else
        {
            EventNameText.Text = "DÉCONNECTÉ";
            _cachedLogoUrl = string.Empty;
            OrgLogo.Visibility = Visibility.Collapsed;
            // Dropping the source along with the URL means a later reconnect with the same logo
            // URL downloads it again.
            OrgLogo.Source = null;
        }
    }

    private void LoadOrgLogo(string url)
    {
        // URLs that do not start with "http" (ignoring case) are treated as site-relative: leading
        // slashes are trimmed and the fixed base is prefixed, so "/img/a.png" becomes base +
        // "img/a.png".
        var fullUrl = url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
            ? url
            : "https://www.dorlerio.com/" + url.TrimStart('/');

        // A matching URL that already has a decoded image is only shown again, with no network
        // call.
        if (string.Equals(fullUrl, _cachedLogoUrl, StringComparison.Ordinal)
            && OrgLogo.Source is not null)
        {
            OrgLogo.Visibility = Visibility.Visible;
            return;
        }

        // Set before the download starts, so repeated calls with the same URL while a fetch is
        // running can start another fetch. The old source is dropped so that a failed download
        // leaves it null and no earlier logo stands for this URL.
        _cachedLogoUrl = fullUrl;
        OrgLogo.Source = null;
        // Not awaited: this method returns at once and the image is applied later on the
        // dispatcher.
        _ = LoadAsync(fullUrl);
    }

    private async Task LoadAsync(string url)
    {
        try
        {
            // ConfigureAwait(false) lets the continuation run off the UI thread, so every UI
            // change below is marshalled through Dispatcher.
            var data    = await _imageHttp.GetByteArrayAsync(url).ConfigureAwait(false);
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                // A disconnect or a newer URL since this download started wins over it.
                if (!string.Equals(url, _cachedLogoUrl, StringComparison.Ordinal)) return;
                try
                {
                    // OnLoad reads the whole stream during EndInit, and Freeze makes the bitmap
                    // immutable before it is assigned on the UI thread.
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.StreamSource = new System.IO.MemoryStream(data);
                    bmp.CacheOption  = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    bmp.Freeze();
                    OrgLogo.Source     = bmp;
                    OrgLogo.Visibility = Visibility.Visible;
                }
                catch (NotSupportedException) { OrgLogo.Visibility = Visibility.Collapsed; }
                catch (System.IO.FileFormatException) { OrgLogo.Visibility = Visibility.Collapsed; }
            }));
        }
        catch (System.Net.Http.HttpRequestException)
        {
            // Network failures hide the logo but keep the URL cached; the source stays null, so the
            // next call with this URL retries.
            await Dispatcher.BeginInvoke(() => OrgLogo.Visibility = Visibility.Collapsed);
        }
        catch (TaskCanceledException)
        {
            // Timeouts from the shared client end up here and are treated like network failures.
            await Dispatcher.BeginInvoke(() => OrgLogo.Visibility = Visibility.Collapsed);
        }
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws when the left button is no longer pressed; every exception is ignored so
        // a failed drag does not propagate.
        try { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); } catch { /* swallow */ }
    }

    /// <summary>
    /// Coordinates are truncated to int, so 100.7 becomes 100.
    /// </summary>
    private void Window_LocationChanged(object? sender, EventArgs e) =>
        PositionChanged?.Invoke(this, ((int)Left, (int)Top));

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (_suppressSizeEvent) return;
        SizeChangedByUser?.Invoke(this, ((int)ActualWidth, (int)ActualHeight));
    }
}

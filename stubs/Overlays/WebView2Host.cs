// Stand-in for GardaBex.Overlays' WebView2Host, for runs under Mono (no WebView2 there): only the settings the App hands on.
namespace GardaBex.Overlays;

public static class WebView2Host
{
    public static Action<string, Exception?>? Warn { get; set; }

    public static string ConnectorVersion { get; set; } = string.Empty;
}

using System;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace GardaBex.Overlays;

/// <summary>
/// Shared WebView2 environment for the connector: browser switches that let
/// media autoplay without a user gesture and limit renderer processes, plus
/// the connector's User-Agent token (<c>GardaBex/&lt;version&gt;</c>).
/// </summary>
public static class WebView2Host
{
    private static readonly object _gate = new();
    private static Task<CoreWebView2Environment>? _env;

    /// <summary>Non-fatal init diagnostics sink.</summary>
    public static Action<string, Exception?>? Warn { get; set; }

    /// <summary>
    /// The shared environment, created once; a faulted creation is retried
    /// on the next call.
    /// </summary>
    public static Task<CoreWebView2Environment> GetEnvironmentAsync()
    {
        lock (_gate)
        {
            // A faulted task is replaced so a failed creation is retried; a task still running is
            // shared, so concurrent callers await one creation.
            if (_env is null || _env.IsFaulted)
            {
                var options = new CoreWebView2EnvironmentOptions
                {
                    // Autoplay without a user gesture (also for Web Audio);
                    // `--renderer-process-limit=1` caps Chromium's renderer
                    // process spawning.
                    AdditionalBrowserArguments =
                        "--autoplay-policy=no-user-gesture-required --disable-features=AutoplayIgnoreWebAudio --renderer-process-limit=1",
                };
                // Null browser folder and user-data folder mean the default runtime lookup and
                // default profile location.
                _env = CoreWebView2Environment.CreateAsync(null, null, options);
            }
            return _env;
        }
    }

    /// <summary>
    /// Appends the connector token to the WebView2's User-Agent; call once
    /// after CoreWebView2 init. Idempotent (already-suffixed UAs pass through).
    /// </summary>
    public static void ApplyUserAgent(CoreWebView2? core)
    {
        // With no version set, the User-Agent is left untouched rather than getting a bare
        // "GardaBex/" token.
        if (core is null || string.IsNullOrEmpty(ConnectorVersion))
        {
            return;
        }
        try
        {
            var ua = core.Settings.UserAgent ?? string.Empty;
            var token = "GardaBex/" + ConnectorVersion;
            // The Contains check keeps repeated calls from stacking the token; Trim removes the
            // leading space when the original UA is empty.
            if (!ua.Contains(token, StringComparison.Ordinal))
            {
                core.Settings.UserAgent = (ua + " " + token).Trim();
            }
        }
        catch (InvalidOperationException)
        {
            // Settings not accessible right now — the User-Agent stays unchanged.
        }
    }

    /// <summary>Display name of the connector build ("1.x.y" sans leading "v").</summary>
    public static string ConnectorVersion { get; set; } = string.Empty;
}

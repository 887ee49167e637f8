using GardaBex.Api;
using GardaBex.Application;
using GardaBex.App.Mercure;
using GardaBex.App.Updating;
using GardaBex.App.Vr;
using GardaBex.Persistence;
using GardaBex.SharedMemory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;

namespace GardaBex.App;

/// <summary>
/// Entry point and composition root. With <c>--vr-host</c> the exe is the VR host that
/// VrHostClient starts. Otherwise: log file, config and language, sign-in when no key is saved,
/// pilot profile, plug-in check, then the background host (lap polling, retries, ledger report),
/// the position relay and race control, all running for as long as the main window is open.
/// </summary>
internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Contains(VrHostProtocol.HostArg)) return VrHostProcess.Run(args);

        AppPaths.EnsureDirectories();
        // MainForm's "open logs" button and DiagnosticReportBuilder read the *.log files of this folder.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            // Per-request lines of the HTTP client and its resilience pipeline would drown the connector's own.
            .MinimumLevel.Override("System.Net.Http", Serilog.Events.LogEventLevel.Warning)
            .MinimumLevel.Override("Polly", Serilog.Events.LogEventLevel.Warning)
            .WriteTo.File(Path.Combine(AppPaths.LogsDirectory, "gardabex-.log"),
                rollingInterval: RollingInterval.Day, retainedFileCountLimit: 7, shared: true,
                formatProvider: System.Globalization.CultureInfo.InvariantCulture)
            .CreateLogger();
        try
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            return Run(args);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "GardaBex stopped on an unhandled error.");
            return 1;
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    private static int Run(string[] args)
    {
        var version = MainForm.GetVersion();
        Log.Information("GardaBex {Version} starting.", version);
        UpdateAttemptTracker.ClearIfUpgraded(version);

        var config = ProtectedConfigStore.Load();
        Lang.SetLanguage(config.Language);
        var apiKey = ProtectedConfigStore.DecryptApiKey(config.EncryptedApiKey);
        if (string.IsNullOrEmpty(apiKey))
        {
            // Closing the sign-in window without signing in ends the program. Run, not ShowDialog:
            // the window hides while a mandatory update runs, and hiding would end a modal loop.
            using var login = new LoginForm(config);
            System.Windows.Forms.Application.Run(login);
            if (login.DialogResult != DialogResult.OK) return 0;
            config = login.UpdatedConfig;
            apiKey = ProtectedConfigStore.DecryptApiKey(config.EncryptedApiKey);
            if (string.IsNullOrEmpty(apiKey)) return 0;
        }
        var apiBase = new Uri(config.ApiUrl);
        var siteRoot = new Uri(apiBase, "/");

        // The profile on the server wins over the saved one (name, team, tester flag); offline, the saved one stays.
        var profile = Task.Run(() => PilotProfileClient.FetchAsync(apiBase, apiKey, CancellationToken.None)).GetAwaiter().GetResult();
        if (profile is not null)
        {
            config = config with
            {
                PilotId = profile.PilotId, PilotName = profile.PilotName, IsTester = profile.IsTester, IsAdmin = profile.IsAdmin,
                Nationality = profile.Nationality, TeamName = profile.TeamName, TeamLogo = profile.TeamLogo,
            };
            ProtectedConfigStore.Save(config);
        }

        var plugin = LmuInstallDetector.RunDiagnostic();
        if (!plugin.IsFullyConfigured)
        {
            // Install or Ignore: either way the connector goes on.
            using var pluginForm = new PluginDiagnosticForm(plugin);
            pluginForm.ShowDialog();
        }

        LocalSessionRulesRegistry.Current = LmuLocalApi.Instance;
        // The overlays' browser adds "GardaBex/<version>" to its User-Agent and reports its failures here.
        Overlays.WebView2Host.ConnectorVersion = version;
        Overlays.WebView2Host.Warn = (message, ex) => Log.Warning(ex, "{Message}", message);
        var builder = Host.CreateApplicationBuilder();
        builder.Services.AddSerilog();
        builder.Services.AddSingleton(TimeProvider.System);
        builder.Services.AddDorrovikApiClient(new DorrovikApiOptions { BaseUrl = apiBase, ApiKey = apiKey, ConnectorVersion = version });
        builder.Services.AddGardaBex(new PendingLapsOptions { DatabasePath = AppPaths.PendingLapsDatabase }, version);
        using var host = builder.Build();
        host.Start();

        using var form = new MainForm(
            host.Services,
            config.PilotName,
            new MainForm.OverlayFeedConfig
            {
                ApiBase = apiBase, ApiKey = apiKey, PilotId = config.PilotId,
                PilotCountryCode = config.Nationality, PilotTeamLogoUrl = config.TeamLogo,
            },
            config,
            startInTray: args.Contains(WindowsAutoStart.Argument),
            autoStartWithLmu: config.AutoStartWithLmu);

        // The relay asks for its status under the site root ("api/race-positions/relay-status").
        using var relayHttp = new HttpClient { BaseAddress = siteRoot, Timeout = TimeSpan.FromSeconds(10) };
        relayHttp.DefaultRequestHeaders.Add("X-API-Key", apiKey);
        using var relay = new PositionRelayService(
            host.Services.GetRequiredService<ISharedMemoryReader>(),
            host.Services.GetRequiredService<IDorrovikApiClient>(),
            relayHttp,
            host.Services.GetRequiredService<ILogger<PositionRelayService>>());
        relay.ConnectorOutdated += (_, message) => OnUiThread(form, () => form.UpdateConnectorOutdated(message));
        relay.RelayErrorChanged += (_, inError) => OnUiThread(form, () => form.UpdateRelayErrorState(inError));
        relay.CheckinChanged += (_, connected) => OnUiThread(form, () => form.UpdateConnectionStatus(connected));

        // Race control comes from the site's own Mercure hub; the SSE client adds /.well-known/mercure.
        using var raceControl = new MercureRaceControlService(
            apiBase,
            siteRoot,
            apiKey,
            form.Overlays,
            host.Services.GetRequiredService<ILogger<MercureRaceControlService>>());

        // Started once the window has a handle, so their events can be marshalled to it. Once only:
        // Mono raises Load again each time the handle is recreated (ShowInTaskbar, tray hide/show).
        EventHandler? startOnce = null;
        startOnce = (_, _) =>
        {
            form.Load -= startOnce;
            relay.Start();
            raceControl.Start();
        };
        form.Load += startOnce;
        System.Windows.Forms.Application.Run(form);

        raceControl.Stop();
        relay.Stop();
        host.StopAsync(TimeSpan.FromSeconds(10)).GetAwaiter().GetResult();
        Log.Information("GardaBex stopped.");
        return 0;
    }

    private static void OnUiThread(Form form, Action action)
    {
        // Dropped once the window is closed.
        try { form.BeginInvoke(action); }
        catch (Exception ex) when (ex is ObjectDisposedException or InvalidOperationException) { }
    }
}

/*
 * Main desktop window of the connector. It builds a fixed-position WinForms layout: a header, the
 * circuit and car context, streamer overlay toggles with opacity sliders, an Event button that
 * gates the live race overlays, an optional VR adjustment panel, and an action bar. A one-second
 * UI timer drives the rest. Each tick saves window bounds, polls the race server for event status,
 * runs display and runtime probes, reads the shared-memory scoring snapshot, and from it updates
 * the status line and labels and pushes live data into the OverlayManager. Events from the lap
 * pipeline, the overlay manager, the process watcher, the wheel input service and the local game
 * API feed handlers, several of which re-post themselves with BeginInvoke or Invoke before
 * touching controls. Each settings write loads the current ProtectedConfigStore record, replaces
 * fields with a with-expression and saves it, ignoring failures.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Guna.UI2.WinForms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GardaBex.Application;
using GardaBex.Api;
using GardaBex.Api.Models;
using GardaBex.App.Input;
using GardaBex.App.Vr;
using GardaBex.Domain;
using GardaBex.Overlays;
using GardaBex.Overlays.Windows;
using GardaBex.SharedMemory;

namespace GardaBex.App;

internal sealed class MainForm : Form
{
    /// <summary>
    /// Kept as a provider rather than as resolved services: the tick, the auto check-in and the
    /// simulator each ask it for ISharedMemoryReader when they run, and the simulator also asks it
    /// for LapPayloadBuilder and IDorrovikApiClient.
    /// </summary>
    private readonly IServiceProvider _services;
    /// <summary>Feature VR en test — masquée à tous les pilotes. Repasser à <c>true</c> (ou le rendre réglable)
    /// pour la sortir du placard ; le code (panneau d'ajustement, hôte OpenXR, registre de miroirs) reste en
    /// place pour ne pas tout réécrire.</summary>
    private const bool VrFeatureEnabled = false;
    private readonly string _pilotName;
    private readonly OverlayManager _overlayManager;
    /// <summary>The window's overlays, for the services that feed them (race control).</summary>
    internal IOverlayManager Overlays => _overlayManager;
    /// <summary>
    /// Null when the constructor received no overlay feed. Every use goes through a
    /// null-conditional call, so without a feed the server-fed overlays simply get no refreshes or
    /// invalidations.
    /// </summary>
    private readonly OverlayDataSource? _overlayDataSource;
    private readonly string _pilotCountryCode;
    private readonly string _pilotTeamLogoUrl;
    private readonly Label _lastLap;
    /// <summary>
    /// One button per overlay kind, filled by the two row builders. RefreshToggleStates walks this
    /// map to repaint labels and colours, so a toggle missing from it would never show its open
    /// state.
    /// </summary>
    private readonly Dictionary<OverlayKind, Guna2Button> _overlayToggles = new();
    private Guna2Button? _eventButton;
    /// <summary>
    /// True between UnlockLiveSection and LockLiveSection. It decides whether the Event button asks
    /// to close or runs a status check, whether the auto-check polls status or posts check-ins, and
    /// whether race-end notices are acted on.
    /// </summary>
    private bool _liveSectionUnlocked;
    /// <summary>
    /// Refusal translation keys already shown as a tray balloon. It is never cleared, so each kind
    /// of refusal pops a balloon once per window lifetime; later refusals of that kind only update
    /// the last-lap text.
    /// </summary>
    private readonly HashSet<string> _lapRefusalBalloonsShown = new(StringComparer.Ordinal);
    /// <summary>
    /// Controls shown only while the live section is unlocked: the two live toggles, the wheel
    /// binding button and the caption, value and slider of each volume slider added with
    /// trackChildren.
    /// </summary>
    private readonly List<Control> _liveSectionControls = new();
    private PictureBox? _trackFlag;
    private Label? _trackName;
    private PictureBox? _carLogo;
    private Label? _carName;
    private Label? _statusLine;
    /// <summary>
    /// A WinForms timer, so OnTick runs on the UI thread and may touch controls directly. Every
    /// periodic job inside it keeps its own next-run timestamp instead of its own timer.
    /// </summary>
    private readonly System.Windows.Forms.Timer _uiTimer;
    /// <summary>
    /// Matched by substring, not by key lookup: FindTrackCountry walks every entry and returns the
    /// code of the first name found inside the track string. The initializer uses indexer
    /// assignments, so a repeated name overwrites the earlier one instead of throwing. The search
    /// is ordinal and does not fold accents, which is why spellings with and without the umlaut are
    /// both listed.
    /// </summary>
    private static readonly Dictionary<string, string> _trackCountries = new(StringComparer.OrdinalIgnoreCase)
    {
        // France
        ["Le Mans"] = "fr", ["Sarthe"] = "fr", ["Paul Ricard"] = "fr",
        // Italy
        ["Monza"] = "it", ["Imola"] = "it", ["Mugello"] = "it", ["Vallelunga"] = "it",
        // Belgium
        ["Spa"] = "be", ["Francorchamps"] = "be",
        // Bahrain
        ["Bahrain"] = "bh",
        // USA
        ["Sebring"] = "us", ["COTA"] = "us", ["Circuit of the Americas"] = "us",
        ["Road America"] = "us", ["Watkins Glen"] = "us", ["Daytona"] = "us",
        ["Laguna Seca"] = "us", ["WeatherTech"] = "us", ["Indianapolis"] = "us",
        ["Long Beach"] = "us", ["Detroit"] = "us",
        // Portugal
        ["Portimao"] = "pt", ["Algarve"] = "pt", ["Estoril"] = "pt",
        // Japan
        ["Fuji"] = "jp", ["Suzuka"] = "jp", ["Motegi"] = "jp", ["Okayama"] = "jp",
        // UK
        ["Silverstone"] = "gb", ["Brands Hatch"] = "gb", ["Donington"] = "gb",
        ["Oulton"] = "gb", ["Snetterton"] = "gb", ["Thruxton"] = "gb",
        // Brazil
        ["Interlagos"] = "br", ["Jose Carlos Pace"] = "br",
        // Germany
        ["Nürburgring"] = "de", ["Nurburgring"] = "de", ["Hockenheim"] = "de",
        ["Sachsenring"] = "de", ["Lausitz"] = "de", ["Norisring"] = "de",
        // Netherlands
        ["Zandvoort"] = "nl", ["Assen"] = "nl",
        // Hungary
        ["Hungaroring"] = "hu",
        // China
        ["Shanghai"] = "cn", ["Zhuhai"] = "cn",
        // Austria
        ["Red Bull Ring"] = "at", ["A1-Ring"] = "at", ["Salzburgring"] = "at",
        // Spain
        ["Barcelona"] = "es", ["Catalunya"] = "es", ["Jarama"] = "es", ["Jerez"] = "es",
        // UAE
        ["Yas Marina"] = "ae",
        // Saudi Arabia
        ["Jeddah"] = "sa",
        // Qatar
        ["Qatar"] = "qa", ["Lusail"] = "qa",
        // Mexico
        ["Mexico"] = "mx", ["Hermanos Rodriguez"] = "mx",
        // Canada
        ["Montreal"] = "ca", ["Mosport"] = "ca", ["Canadian Tire"] = "ca", ["Gilles Villeneuve"] = "ca",
        // Australia
        ["Sydney"] = "au", ["Bathurst"] = "au", ["Phillip Island"] = "au", ["Albert Park"] = "au",
        // Malaysia
        ["Sepang"] = "my",
        // Singapore
        ["Marina Bay"] = "sg", ["Singapore"] = "sg",
        // South Africa
        ["Kyalami"] = "za",
        // Argentina
        ["Buenos Aires"] = "ar", ["Termas"] = "ar",
        // Belgium
        ["Zolder"] = "be",
    };
    /// <summary>
    /// Order matters. ExtractBrand returns the first brand that starts the model name or sits next
    /// to a space, so Mercedes-AMG is tried before Mercedes. Several spellings share one logo slug;
    /// for example Corvette and Chevrolet both give chevrolet.
    /// </summary>
    private static readonly (string brand, string logoSlug)[] _carBrands =
    {
        ("Aston Martin", "aston_martin"),
        ("Mercedes-AMG", "mercedes"), ("Mercedes AMG", "mercedes"), ("Mercedes", "mercedes"),
        ("Isotta Fraschini", "isotta-fraschini"),
        ("Alfa Romeo", "alfa_romeo"),
        ("Audi", "audi"),
        ("BMW", "bmw"),
        ("Cadillac", "cadillac"),
        ("Chevrolet", "chevrolet"), ("Corvette", "chevrolet"),
        ("Ferrari", "ferrari"),
        ("Ford", "ford"),
        ("Honda", "honda"),
        ("Hyundai", "hyundai"),
        ("Lamborghini", "lamborghini"),
        ("Lexus", "lexus"),
        ("Ligier", "ligier"),
        ("Lotus", "lotus"),
        ("Maserati", "maserati"),
        ("McLaren", "mclaren"),
        ("Nissan", "nissan"),
        ("Oreca", "oreca"),
        ("Peugeot", "peugeot"),
        ("Porsche", "porsche"),
        ("Renault", "renault"),
        ("Toyota", "toyota"),
        ("Vanwall", "vanwall"),
        ("Glickenhaus", "glickenhaus"),
        ("Duqueine", "duqueine"),
        ("Acura", "acura"),
        ("Alpine", "alpine"),
        ("Bentley", "bentley"),
        ("Dallara", "dallara"),
        ("Genesis", "genesis"),
        ("Ginetta", "ginetta"),
        ("Subaru", "subaru"),
    };
    /// <summary>
    /// Last country code and logo slug requested. A download starts only when the new value
    /// differs, and resetting them to empty forces a fresh download the next time a flag or logo is
    /// needed.
    /// </summary>
    private string _lastTrackForFlag = string.Empty;
    private string _lastCarForLogo = string.Empty;
    private readonly LmuProcessWatcher _lmuWatcher;
    private NotifyIcon? _trayIcon;
    private CheckBox? _autoStartCheckbox;
    private CheckBox? _vrOverlaysCheckbox;
    private VrHostClient? _vrHost;
    /// <summary>
    /// Next time the tick may re-read the active OpenXR runtime while a VR host runs. MinValue
    /// makes the first check immediate, and StartVrHost resets it to that.
    /// </summary>
    private DateTimeOffset _nextVrRuntimeCheck = DateTimeOffset.MinValue;
    /// <summary>
    /// Name of the active OpenXR runtime when IsSteamVrRuntime rejects it, otherwise null.
    /// SetStatus appends a warning while it is set, and StopVrHost clears it.
    /// </summary>
    private string? _vrForeignRuntime;
    /// <summary>
    /// Foreign runtime for which the popup was last shown, so each distinct runtime produces the
    /// popup only once per run.
    /// </summary>
    private string? _vrRuntimePopupShownFor;
    /// <summary>
    /// Placement arguments are width, forward Z, up Y, right X and the world-anchored flag. These
    /// four fields start at these numbers, the constructor overwrites them from the persisted
    /// config when one is given, and OnVrResetClicked restores the same numbers.
    /// </summary>
    private VrMirrorPlacement _vrRcPlacement = new(0.9f, -1.2f, 0.1f, 0f);
    private VrMirrorPlacement _vrRrPlacement = new(0.7f, -1.2f, -0.1f, 0.3f);
    private VrMirrorPlacement _vrRcFixedPlacement = new(0.9f, -0.8f, 0.1f, 0f, WorldAnchored: true);
    private VrMirrorPlacement _vrRrFixedPlacement = new(0.7f, -0.8f, -0.2f, 0f, WorldAnchored: true);
    private RadioButton? _vrTargetRaceControl;
    private RadioButton? _vrTargetRaceRadio;
    private RadioButton? _vrTargetBoth;
    private RadioButton? _vrAnchorMobile;
    private RadioButton? _vrAnchorFixed;
    private Guna2Button? _vrPreviewBtn;
    /// <summary>
    /// Created in the constructor and set to null only in Dispose after its handlers are removed;
    /// OpenWheelBindingWizard still checks it before opening the wizard.
    /// </summary>
    private WheelInputService? _wheelInput;
    /// <summary>
    /// TALK button parsed from the persisted DcButtonTalk string or chosen in the wizard. While it
    /// is null, both wheel handlers return at once and push-to-talk does nothing.
    /// </summary>
    private WheelInputService.DeviceButton? _talkBinding;
    private Guna2Button? _wheelBindBtn;
    /// <summary>
    /// Laps reported as submitted and the fastest of them. int.MaxValue stands for no lap yet, and
    /// PushToOverlays shows a dash while it holds.
    /// </summary>
    private int _acceptedToday;
    private int _personalBestMs = int.MaxValue;
    private int _sessionBestMs = int.MaxValue;
    /// <summary>"track|sessionType|server" of the session that <see cref="_sessionBestMs"/> belongs to.</summary>
    private string? _sessionBestKey;
    /// <summary>
    /// Size of a fresh window. The width is also the minimum width and, together with a height of
    /// 480, the threshold ComputeInitialBounds uses before trusting saved bounds.
    /// </summary>
    private const int DefaultWidth = 740;
    private const int DefaultHeight = 820;
    /// <summary>
    /// Subtracted from the working-area height before capping at DefaultHeight, so a default window
    /// on a short screen still leaves some margin.
    /// </summary>
    private const int MarginPx = 50;
    /// <summary>
    /// Bounds captured by the Move and Resize handlers and not yet saved. The tick writes them at
    /// most once every 2 s, using the timestamp below.
    /// </summary>
    private Rectangle? _pendingWindowBounds;
    private DateTimeOffset _lastBoundsWriteUtc = DateTimeOffset.MinValue;
    /// <summary>
    /// Next allowed check-in while the live section is open. It is set to MaxValue when a check-in
    /// reply reports the connector outdated, which stops further check-ins for this run.
    /// </summary>
    private DateTimeOffset _nextAutoCheckin = DateTimeOffset.MinValue;
    // Règles de cut locales : relecture immédiate à chaque transition de session (ou changement de serveur),
    // puis relecture périodique (60 s) tant que LMU tourne.
    private DateTimeOffset? _localRulesFollowUp;
    /// <summary>
    /// Next call to the local API's TickAsync. Resetting it to MinValue makes the next tick re-read
    /// the cut rules while the game runs.
    /// </summary>
    private DateTimeOffset _nextLocalRulesTick = DateTimeOffset.MinValue;
    /// <summary>
    /// In-session flag and server name seen on the previous tick. A change in either counts as a
    /// session transition and triggers a cut-rules re-read.
    /// </summary>
    private bool _lastInSession;
    private string _lastServerName = string.Empty;
    /// <summary>
    /// Message id of the last DC prompt shown. A TALK press starts recording only while it is set,
    /// and a voice reply clears it.
    /// </summary>
    private int? _pendingDcMessageId;
    /// <summary>
    /// Set while a recording runs. It blocks a second start while the button is held and tells the
    /// release handler whether there is anything to stop.
    /// </summary>
    private bool _isRecordingVoice;
    /// <summary>
    /// Set through UpdateRelayErrorState. While true, SetStatus appends a relay warning and turns
    /// the line red.
    /// </summary>
    private volatile bool _relayInError;
    /// <summary>
    /// Result of looking for the runtime DLL in the system directory. It is refreshed at most every
    /// 30 s and is shown as a warning on the status line.
    /// </summary>
    private bool _vcRuntimeMissing;
    private DateTimeOffset _nextVcRuntimeCheck = DateTimeOffset.MinValue;
    /// <summary>
    /// Foreground state at the previous display probe, so the live-overlay diagnosis runs only on
    /// the switch back to foreground.
    /// </summary>
    private bool _lmuWasForeground;
    /// <summary>
    /// True only after three consecutive exclusive-fullscreen probes and at least 30 s since the
    /// launch. The streak counter below resets to zero on any other reading.
    /// </summary>
    private bool _lmuExclusiveFullscreen;
    /// <summary>
    /// Makes the exclusive-fullscreen balloon appear once per game run. OnLmuExited resets it.
    /// </summary>
    private bool _exclusiveFsBalloonShown;
    private int _exclusiveFsStreak;
    /// <summary>
    /// First pending OpenXR environment probe. It starts 5 s after construction with the startup
    /// reason, and OnLmuLaunched moves it to 45 s after the launch. The second probe is armed only
    /// by a launch.
    /// </summary>
    private DateTimeOffset? _vrProbeAt = DateTimeOffset.UtcNow.AddSeconds(5);
    private string _vrProbeReason = "démarrage";
    private DateTimeOffset? _vrProbeSecondAt;
    /// <summary>
    /// Launch time used for the 30 s grace before exclusive fullscreen is reported. It stays
    /// MinValue until a launch event arrives, and then the elapsed time is already far past the
    /// grace.
    /// </summary>
    private DateTimeOffset _lmuLaunchedAt = DateTimeOffset.MinValue;
    private DateTimeOffset _nextDisplayProbe = DateTimeOffset.MinValue;
    private DateTimeOffset _nextDisplayConfigRead = DateTimeOffset.MinValue;
    private DateTimeOffset _nextLiveOverlayDiag = DateTimeOffset.MinValue;
    /// <summary>
    /// True once lax cut rules have lasted 6 s in session, and read by SetStatus. The start time
    /// below times that 6 s. The balloon flag is reset only when the snapshot disappears, so the
    /// warning appears once per stretch of shared-memory data.
    /// </summary>
    private bool _localSessionLaxCuts;
    private bool _laxCutsBalloonShown;
    private DateTimeOffset? _laxCutsSince;

    // Envois « Event » automatiques : vérification silencieuse du statut course toutes les 60 s, avant même
    // que le pilote ne clique le bouton. Une fois la section live déverrouillée, check-in périodique.
    private DateTimeOffset _nextEventAutoCheck = DateTimeOffset.MinValue;
    /// <summary>
    /// Keeps a second RunEventAutoCheckAsync from starting while one is still waiting on the
    /// server. The finally block in that method clears it.
    /// </summary>
    private bool _eventAutoCheckBusy;
    /// <summary>
    /// True while the Event button shows the race-live invitation. The auto-check uses it to log
    /// and restyle only when the state changes.
    /// </summary>
    private bool _eventLiveAvailable;

    /// <summary>
    /// <c>null</c> = connector à jour. Message non nul (serveur) = version plus récente exigée :
    /// bouton Event en rouge. Écrit depuis le thread UI et lu depuis d'autres threads — d'où le
    /// champ <c>volatile</c>.
    /// </summary>
    private volatile string? _connectorOutdatedMessage;
    private bool StartInTray { get; }
    private bool AutoStartWithLmu { get; }
    /// <summary>Kept so Dispose can detach it from the game API's static instance.</summary>
    private EventHandler? _onCutRulesEnforced;

    /// <summary>
    /// Streamer toggles, opacity captions, value labels and sliders. SetStreamerSectionCollapsed
    /// hides or shows all of them together.
    /// </summary>
    private readonly List<Control> _streamerSectionControls = new();
    private Label? _streamerCollapsedHint;
    private bool _streamerCollapsed;

    /// <summary>
    /// Control-to-key map filled by Tr. RefreshLanguageStrings re-reads each key after a language
    /// change, skipping disposed controls.
    /// </summary>
    private readonly Dictionary<Control, string> _i18nText = new();
    /// <summary>
    /// Config record passed to the constructor. It is read for the API address, encrypted key,
    /// pilot identity, admin flag and VR settings, and it is not reloaded when the form saves
    /// changes through ProtectedConfigStore.
    /// </summary>
    private PersistedConfig? PersistedConfigRef { get; }

    /// <summary>
    /// Wires the window in a fixed order. The overlay manager and data source come first, because
    /// toggles and sliders built later read volume, opacity and open state from it. Then come the
    /// event subscriptions, geometry from the saved config, wheel input, the layout builders from
    /// top to bottom, VR placements and restored overlays. The timer, process watcher, cut-rules
    /// handler and tray icon come last. A null pilot name becomes empty, and a missing feed leaves
    /// the data source null.
    /// </summary>
    public MainForm(
        IServiceProvider services,
        string pilotName,
        OverlayFeedConfig? overlayFeed = null,
        PersistedConfig? persistedConfig = null,
        bool startInTray = false,
        bool autoStartWithLmu = false)
    {
        ArgumentNullException.ThrowIfNull(services);
        StartInTray = startInTray;
        AutoStartWithLmu = autoStartWithLmu;
        PersistedConfigRef = persistedConfig;

        _services = services;
        _pilotName = pilotName ?? string.Empty;
        var overlaySettings = OverlaySettingsStore.Load();
        // The logger falls back to NullLogger when the container has none registered, so a missing
        // logging setup does not stop the window from opening.
        _overlayManager = new OverlayManager(
            overlaySettings,
            services.GetService<ILogger<OverlayManager>>() ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<OverlayManager>.Instance,
            overlayFeed?.ApiBase,
            overlayFeed?.ApiKey);
        // Built only with a feed, which carries the base address, key and pilot id that the data
        // source needs.
        _overlayDataSource = overlayFeed is null
            ? null
            : new OverlayDataSource(_overlayManager, overlayFeed.ApiBase, overlayFeed.ApiKey, overlayFeed.PilotId);
        _pilotCountryCode = overlayFeed?.PilotCountryCode ?? string.Empty;
        _pilotTeamLogoUrl = overlayFeed?.PilotTeamLogoUrl ?? string.Empty;
        // Saves the settings object loaded above, the one handed to the manager, and repaints the
        // toggle buttons to match.
        _overlayManager.SettingsChanged += (_, _) =>
        {
            OverlaySettingsStore.Save(overlaySettings);
            RefreshToggleStates();
        };
        _overlayManager.RaceEnded += (_, _) => OnRaceEndedFromOverlay();
        _overlayManager.DcPromptShown += (_, mid) => OnDcPromptShownFromOverlay(mid);
        _overlayManager.DcVoice += (_, t) => OnDcVoiceFromOverlay(t.Item1, t.Item2, t.Item3);
        // Static events: their delegates keep this form reachable until Dispose removes them.
        LapSubmissionPipeline.LapSubmitted += OnLapSubmittedFromPipeline;
        LapSubmissionPipeline.LapNotAccepted += OnLapNotAcceptedFromPipeline;

        Text = "GardaBex";
        // Le contenu non visible quand la fenêtre est réduite reste accessible via le défilement (AutoScroll).
        MinimumSize = new Size(DefaultWidth, 480);
        FormBorderStyle = FormBorderStyle.Sizable;
        AutoScroll = true;
        MaximizeBox = true;

        StartPosition = FormStartPosition.Manual;
        // Applied before the Move and Resize handlers are attached, and OnFormBoundsChanged also
        // ignores changes before the handle exists, so the initial placement never queues a write.
        var bounds = ComputeInitialBounds(ProtectedConfigStore.Load());
        Location = bounds.Location;
        Size = bounds.Size;
        Resize += OnFormBoundsChanged;
        Move += OnFormBoundsChanged;
        Icon = AppIcon.Instance;
        BackColor = DorrovikTheme.Background;
        ForeColor = DorrovikTheme.TextPrimary;
        Font = DorrovikTheme.BodyFont;
        DoubleBuffered = true;

        // Charger la config persistée pour récupérer le bouton TALK du volant.
        var dcPersisted = ProtectedConfigStore.Load();
        _talkBinding = WheelInputService.DeviceButton.Parse(dcPersisted.DcButtonTalk);
        // Started here so presses reach the handlers as soon as the window exists. Dispose removes
        // the handlers before disposing the service.
        _wheelInput = new WheelInputService();
        _wheelInput.ButtonPressed += OnWheelButtonPressed;
        _wheelInput.ButtonReleased += OnWheelButtonReleased;
        _wheelInput.Start();

        BuildAccentStripe();
        BuildHeader(_pilotName);
        BuildStatusLine();
        BuildLiveContextBar();
        // The returned label becomes _lastLap, which the lap handlers and the simulator write
        // into.
        _lastLap = BuildLastLapRow();
        BuildStreamerOverlaysRow();
        BuildLiveOverlaysRow();
        BuildActionBar();
        // VrFeatureEnabled is a constant, so this branch is fixed at compile time. When it is
        // false, BuildVrAdjustPanel never runs, every VR radio and checkbox field stays null,
        // IsAnchorFixed reads false and no VR host is started.
        if (VrFeatureEnabled)
        {
            BuildVrAdjustPanel();
            if (PersistedConfigRef?.VrOverlaysEnabled == true) Load += StartVrHostOnLoad;
        }
        // Saved placements replace the defaults for all four slots, head-following and fixed,
        // without any range check. Only later step adjustments clamp the width.
        if (PersistedConfigRef is not null)
        {
            _vrRcPlacement = new VrMirrorPlacement(
                PersistedConfigRef.VrRaceControlWidth,
                PersistedConfigRef.VrRaceControlForwardZ,
                PersistedConfigRef.VrRaceControlUpY,
                PersistedConfigRef.VrRaceControlRightX);
            _vrRrPlacement = new VrMirrorPlacement(
                PersistedConfigRef.VrRaceRadioWidth,
                PersistedConfigRef.VrRaceRadioForwardZ,
                PersistedConfigRef.VrRaceRadioUpY,
                PersistedConfigRef.VrRaceRadioRightX);
            _vrRcFixedPlacement = new VrMirrorPlacement(
                PersistedConfigRef.VrRaceControlFixedWidth,
                PersistedConfigRef.VrRaceControlFixedForwardZ,
                PersistedConfigRef.VrRaceControlFixedUpY,
                PersistedConfigRef.VrRaceControlFixedRightX,
                WorldAnchored: true);
            _vrRrFixedPlacement = new VrMirrorPlacement(
                PersistedConfigRef.VrRaceRadioFixedWidth,
                PersistedConfigRef.VrRaceRadioFixedForwardZ,
                PersistedConfigRef.VrRaceRadioFixedUpY,
                PersistedConfigRef.VrRaceRadioFixedRightX,
                WorldAnchored: true);
        }
        // Fournisseur de placement lu à l'affichage de chaque miroir VR (mise à jour immédiate depuis le panneau).
        _overlayManager.SetVrPlacementProvider(GetVrPlacement);
        // The manager is given the GetVrPlacement method rather than values, so each time a mirror
        // is shown it reads the current field for the current anchor mode. Overlays are restored
        // after the toggles exist, so the repaint inside RestoreOverlays reaches them.
        RestoreOverlays();

        // Ticks once a second. Each periodic task inside OnTick spaces itself with its own
        // next-run timestamp.
        _uiTimer = new System.Windows.Forms.Timer { Interval = 1000 };
        _uiTimer.Tick += OnTick;
        _uiTimer.Start();

        // Handlers are attached before Start, so a launch or exit reported by the watcher cannot
        // slip between the two.
        _lmuWatcher = new LmuProcessWatcher(10_000);
        _lmuWatcher.LmuLaunched += OnLmuLaunched;
        _lmuWatcher.LmuExited += OnLmuExited;
        _lmuWatcher.Start();

        // Règles de cut imposées : balloon tip « cuts appliqués ».
        LmuLocalApi.Instance.CutRulesEnforced += _onCutRulesEnforced = (_, _) =>
        {
            // The delegate is kept in a field because the local API is a static instance that
            // outlives this form, and Dispose removes exactly this delegate. The balloon is posted
            // with BeginInvoke; both the post and the balloon itself catch the exceptions of a
            // closed window or one whose handle does not exist yet.
            try { BeginInvoke(() => { try { _trayIcon?.ShowBalloonTip(5000, "GardaBex", Lang.Get("cutrules_enforced_balloon"), ToolTipIcon.Info); } catch (InvalidOperationException) { } }); }
            catch (ObjectDisposedException) { /* fenêtre fermée pendant l'envoi */ }
            catch (InvalidOperationException) { /* handle pas encore créé */ }
        };

        SetupTrayIcon();

        // Hiding is done in Shown: Application.Run makes the form visible after Load, which would
        // undo a Hide there. ShowInTaskbar, which stays false until ShowFromTray, is set first:
        // setting it recreates the window, and on Mono that maps it again. A game already running
        // (seen by the watcher's first poll above) leaves the window shown.
        if (StartInTray && !_lmuWatcher.IsLmuRunning)
            Shown += (_, _) =>
            {
                ShowInTaskbar = false;
                Hide();
                try { _trayIcon?.ShowBalloonTip(4000, "GardaBex", "Lancé en arrière-plan (auto-start LMU). Double-clic sur l'icône DORROVIK dans la barre système pour ouvrir.", ToolTipIcon.Info); }
                catch (ObjectDisposedException) { /* fenêtre fermée pendant le lancement */ }
            };
    }

    /// <summary>
    /// Hides the window and its taskbar entry, then tells the pilot how to reopen it. The balloon
    /// is skipped when no tray icon exists.
    /// </summary>
    private void HideToTray()
    {
        Hide();
        ShowInTaskbar = false;
        if (_trayIcon is not null)
        {
            try { _trayIcon.ShowBalloonTip(2500, "GardaBex", "Reduit dans la barre systeme. Double-clic pour rouvrir.", ToolTipIcon.Info); }
            catch (ObjectDisposedException) { /* fenêtre fermée pendant le lancement */ }
        }
    }

    /// <summary>
    /// Quit disposes the icon before closing, so the icon leaves the tray at once. Double-click and
    /// Open both go through ShowFromTray.
    /// </summary>
    private void SetupTrayIcon()
    {
        var ctx = new ContextMenuStrip();
        ctx.Items.Add("Ouvrir GardaBex", null, (_, _) => ShowFromTray());
        ctx.Items.Add("Réinitialiser fenêtre", null, (_, _) => ResetWindowBounds());
        ctx.Items.Add(new ToolStripSeparator());
        ctx.Items.Add("Quitter", null, (_, _) => { _trayIcon?.Dispose(); Close(); });

        _trayIcon = new NotifyIcon
        {
            Icon = AppIcon.Instance,
            Visible = true,
            Text = "GardaBex (attente LMU)",
            ContextMenuStrip = ctx,
        };
        _trayIcon.DoubleClick += (_, _) => ShowFromTray();
    }

    /// <summary>
    /// Undoes a tray hide: it shows the window, restores the taskbar entry, leaves any minimized
    /// state and brings the window to the front.
    /// </summary>
    private void ShowFromTray()
    {
        Show();
        ShowInTaskbar = true;
        WindowState = FormWindowState.Normal;
        Activate();
        BringToFront();
    }

    /// <summary>
    /// Reuses saved bounds only when they are at least DefaultWidth by 480 and lie entirely inside
    /// one screen's working area. Bounds that straddle two monitors or sit on a screen that is gone
    /// fall back to a centred default on the primary screen, or on a 1920x1080 area if none is
    /// reported. Example: a 1920x1040 work area at the origin gives height min(820, max(480, 990))
    /// = 820, left (1920 - 740) / 2 = 590 and top (1040 - 820) / 2 = 110.
    /// </summary>
    private static (Point Location, Size Size) ComputeInitialBounds(PersistedConfig cfg)
    {
        if (cfg.WindowWidth >= DefaultWidth && cfg.WindowHeight >= 480)
        {
            var persisted = new Rectangle(cfg.WindowLeft, cfg.WindowTop, cfg.WindowWidth, cfg.WindowHeight);
            foreach (var screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.Contains(persisted))
                    return (persisted.Location, persisted.Size);
            }
        }
        var work = Screen.PrimaryScreen?.WorkingArea ?? new Rectangle(0, 0, 1920, 1080);
        var width = Math.Min(DefaultWidth, Math.Max(DefaultWidth, work.Width - MarginPx));
        var height = Math.Min(DefaultHeight, Math.Max(480, work.Height - MarginPx));
        var x = work.X + (work.Width - width) / 2;
        var y = work.Y + (work.Height - height) / 2;
        return (new Point(x, y), new Size(width, height));
    }

    /// <summary>
    /// Records bounds only in the normal state, so minimizing or maximizing never overwrites the
    /// restored size, and only once the handle exists.
    /// </summary>
    private void OnFormBoundsChanged(object? sender, EventArgs e)
    {
        if (WindowState != FormWindowState.Normal) return;
        if (!IsHandleCreated) return;
        _pendingWindowBounds = new Rectangle(Location, Size);
    }

    /// <summary>
    /// Called every tick, it writes at most once per 2 s. The pending value is cleared before the
    /// save, so a save that throws drops those bounds until the window moves again. Example: a drag
    /// that ends 0.5 s after the last write is saved on the first tick at least 2 s after that
    /// write.
    /// </summary>
    private void PersistWindowBoundsIfNeeded()
    {
        if (_pendingWindowBounds is not { } r) return;
        if (DateTimeOffset.UtcNow - _lastBoundsWriteUtc < TimeSpan.FromSeconds(2)) return;
        _pendingWindowBounds = null;
        _lastBoundsWriteUtc = DateTimeOffset.UtcNow;
        try
        {
            var current = ProtectedConfigStore.Load() with
            {
                WindowLeft = r.X, WindowTop = r.Y, WindowWidth = r.Width, WindowHeight = r.Height,
            };
            ProtectedConfigStore.Save(current);
        }
        catch { /* persistance best-effort */ }
    }

    /// <summary>
    /// Writes zero bounds, which fail the size check in ComputeInitialBounds, so the next start
    /// also uses the default. The window is moved now, and shown if it was hidden in the tray.
    /// </summary>
    private void ResetWindowBounds()
    {
        try
        {
            var current = ProtectedConfigStore.Load() with
            {
                WindowLeft = 0, WindowTop = 0, WindowWidth = 0, WindowHeight = 0,
            };
            ProtectedConfigStore.Save(current);
        }
        catch { /* best-effort */ }
        var def = ComputeInitialBounds(new PersistedConfig());
        Location = def.Location;
        Size = def.Size;
        if (!Visible) ShowFromTray();
    }

    /// <summary>
    /// Sets the tray text, schedules two OpenXR probes at 45 s and 120 s, restarts the
    /// exclusive-fullscreen streak and the 30 s grace, and plays the ready sound. In start-in-tray
    /// mode it restores the window, going through Invoke when called off the UI thread.
    /// </summary>
    private void OnLmuLaunched(object? sender, EventArgs e)
    {
        if (_trayIcon is not null)
            _trayIcon.Text = "GardaBex (LMU détecté)";
        // Sonde runtime OpenXR : 45 s après le lancement, puis une seconde à 120 s.
        _vrProbeAt = DateTimeOffset.UtcNow.AddSeconds(45);
        _vrProbeReason = "LMU lancé (+45 s)";
        _vrProbeSecondAt = DateTimeOffset.UtcNow.AddSeconds(120);
        _lmuLaunchedAt = DateTimeOffset.UtcNow;
        _exclusiveFsStreak = 0;
        SoundService.PlayReadySound();
        // A game already running at start is seen inside the constructor (the watcher's first poll):
        // the window is not hidden then, and Application.Run shows it.
        if (StartInTray && IsHandleCreated)
        {
            if (InvokeRequired) Invoke(ShowFromTray);
            else ShowFromTray();
        }
    }

    /// <summary>
    /// A pending probe whose reason starts with LMU was set by OnLmuLaunched; it runs at once on a
    /// worker, so a short game run is still probed. A probe still pending from startup is left to
    /// the timer. The second probe is cancelled, and the display-mode state is reset so the next
    /// launch is judged from scratch.
    /// </summary>
    private void OnLmuExited(object? sender, EventArgs e)
    {
        if (_trayIcon is not null)
            _trayIcon.Text = "GardaBex (attente LMU)";
        // Jeu quitté avant la sonde +45 s : on lance la sonde tout de suite.
        if (_vrProbeAt.HasValue && _vrProbeReason.StartsWith("LMU", StringComparison.Ordinal))
        {
            _vrProbeAt = null;
            _ = Task.Run(() => VrEnvironmentProbe.Run("LMU quitté avant +45 s"));
        }
        _vrProbeSecondAt = null;
        LmuDisplayModeDetector.Reset();
        _nextDisplayConfigRead = DateTimeOffset.MinValue;
        _lmuExclusiveFullscreen = false;
        _exclusiveFsBalloonShown = false;
        _lmuWasForeground = false;
    }

    /// <summary>
    /// Anchored left and right, so the 3 px stripe keeps the form's width when resized.
    /// </summary>
    private void BuildAccentStripe()
    {
        var stripe = new Guna2Panel
        {
            Location = new Point(0, 0),
            Size = new Size(Width, 3),
            FillColor = DorrovikTheme.Accent,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
        };
        Controls.Add(stripe);
    }

    /// <summary>
    /// Lays out the header with absolute positions. The version label starts 8 px after the
    /// measured title width, and the pilot row advances an x cursor by each measured element plus a
    /// gap. Images load asynchronously into boxes already placed, so a failed download leaves an
    /// empty box instead of shifting the row.
    /// </summary>
    private void BuildHeader(string pilotName)
    {
        // Pictogramme DORROVIK circulaire, extrait du logo officiel.
        var icon = new Guna2CirclePictureBox
        {
            Size = new Size(44, 44),
            Location = new Point(20, 22),
            SizeMode = PictureBoxSizeMode.StretchImage,
            Image = AppIcon.Instance?.ToBitmap(),
        };
        Controls.Add(icon);

        var title = new Label
        {
            Text = "GARDABEX",
            Font = DorrovikTheme.TitleFont,
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(76, 22),
        };
        Controls.Add(title);

        var sub = new Label
        {
            Text = "v" + GetVersion(),
            Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
        };
        sub.Location = new Point(title.Location.X + TextRenderer.MeasureText(title.Text, title.Font).Width + 8, title.Location.Y + 8);
        Controls.Add(sub);

        var langBtn = new PictureBox
        {
            Size = new Size(28, 18),
            SizeMode = PictureBoxSizeMode.StretchImage,
            BackColor = DorrovikTheme.Background,
            Cursor = Cursors.Hand,
            Location = new Point(680, 30),
            BorderStyle = BorderStyle.FixedSingle,
        };

        var currentLang = Lang.CurrentLanguage;
        // A language without an entry in LanguageFlags falls back to the fr flag.
        var countryCode = Lang.LanguageFlags.TryGetValue(currentLang, out var code) ? code : "fr";

        new ToolTip().SetToolTip(langBtn, "Langue / Language");

        // The popup is modal and disposed after use. Only OK with a non-empty choice changes the
        // language.
        langBtn.Click += (_, _) =>
        {
            using var popup = new LanguagePopupForm(Lang.CurrentLanguage);
            if (popup.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(popup.ChosenLanguage))
            {
                ApplyLanguageChange(popup.ChosenLanguage, langBtn);
            }
        };

        Controls.Add(langBtn);
        _ = LoadCountryFlagAsync(langBtn, countryCode);

        // Ligne compacte : "Connecté en tant que [drapeau] [nom] [logo équipe]"
        const int pilotInfoY = 52;
        const int flagW = 22;
        const int logoSize = 20;

        var displayName = string.IsNullOrWhiteSpace(pilotName) ? "(no pilot)" : pilotName;

        var connectedLabel = Tr(new Label
        {
            Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(76, pilotInfoY),
        }, "connected_as");
        Controls.Add(connectedLabel);
        // The measured width of the translated caption decides where the flag or name starts. A
        // later language change updates the caption text but does not re-run this layout.
        int pilotInfoX = 76 + TextRenderer.MeasureText(connectedLabel.Text, DorrovikTheme.SubtitleFont).Width + 4;

        var pilotCountry = PersistedConfigRef?.Nationality ?? string.Empty;
        // Nationality needs at least two characters; it is trimmed and lowercased before it goes
        // into the flag image address.
        if (!string.IsNullOrWhiteSpace(pilotCountry) && pilotCountry.Length >= 2)
        {
            var pilotFlagPic = new PictureBox
            {
                Size = new Size(flagW, 14),
                SizeMode = PictureBoxSizeMode.StretchImage,
                BackColor = DorrovikTheme.Background,
                Location = new Point(pilotInfoX, pilotInfoY + 2),
            };
            Controls.Add(pilotFlagPic);
            _ = LoadPilotImageAsync(pilotFlagPic,
                $"https://flagcdn.com/w40/{pilotCountry.Trim().ToLowerInvariant()}.png");
            pilotInfoX += flagW + 4;
        }

        var nameLabel = new Label
        {
            Text = displayName,
            Font = new Font("Segoe UI", 9.0f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(pilotInfoX, pilotInfoY),
        };
        Controls.Add(nameLabel);
        pilotInfoX += TextRenderer.MeasureText(displayName, nameLabel.Font).Width + 10;

        var teamLogo = PersistedConfigRef?.TeamLogo ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(teamLogo))
        {
            // A value starting with http is used as given. Anything else is treated as a path on
            // the portal site with its leading slashes removed, so /logos/team.png becomes
            // logos/team.png after the site root.
            var teamLogoUrl = teamLogo.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? teamLogo
                : "https://www.race-portal.example/" + teamLogo.TrimStart('/');
            var teamLogoPic = new PictureBox
            {
                Size = new Size(logoSize, logoSize),
                SizeMode = PictureBoxSizeMode.StretchImage,
                BackColor = DorrovikTheme.Background,
                Location = new Point(pilotInfoX, pilotInfoY - 3),
            };
            Controls.Add(teamLogoPic);
            _ = LoadPilotImageAsync(teamLogoPic, teamLogoUrl);
        }

        var divider = new Guna2Panel
        {
            Location = new Point(20, 84),
            Size = new Size(700, 1),
            FillColor = DorrovikTheme.Divider,
        };
        Controls.Add(divider);
    }

    /// <summary>
    /// Returns the first entry of _carBrands whose brand starts the model or appears next to a
    /// space, ignoring case. Example: Porsche 963 matches at the start, and Oreca 07 Gibson matches
    /// Oreca. An empty or whitespace model returns null, which hides the logo.
    /// </summary>
    private static (string brand, string logoSlug)? ExtractBrand(string carModel)
    {
        if (string.IsNullOrWhiteSpace(carModel)) return null;
        foreach (var (brand, logoSlug) in _carBrands)
        {
            if (carModel.StartsWith(brand, StringComparison.OrdinalIgnoreCase) ||
                carModel.Contains(" " + brand, StringComparison.OrdinalIgnoreCase) ||
                carModel.Contains(brand + " ", StringComparison.OrdinalIgnoreCase))
                return (brand, logoSlug);
        }
        return null;
    }

    /// <summary>
    /// Case-insensitive substring search over _trackCountries. Circuit de la Sarthe contains Sarthe
    /// and yields fr. An empty name or no match returns null, which hides the flag.
    /// </summary>
    private static string? FindTrackCountry(string trackName)
    {
        if (string.IsNullOrWhiteSpace(trackName)) return null;
        foreach (var (circuit, code) in _trackCountries)
        {
            if (trackName.Contains(circuit, StringComparison.OrdinalIgnoreCase))
                return code;
        }
        return null;
    }

    /// <summary>
    /// Updates the circuit and car labels from the snapshot. When a flag or logo is visible, the
    /// name next to it shifts right: 28 px for the flag, 34 px for the logo. It moves back when the
    /// image is hidden. A download starts only when the country code or logo slug differs from the
    /// last one requested.
    /// </summary>
    private void UpdateLiveContext(ScoringSnapshot snap)
    {
        if (_trackName is not null)
            _trackName.Text = string.IsNullOrWhiteSpace(snap.TrackName) ? "—" : snap.TrackName;

        var trackCountry = FindTrackCountry(snap.TrackName) ?? string.Empty;
        if (_trackFlag is not null)
        {
            if (!string.IsNullOrEmpty(trackCountry))
            {
                _trackFlag.Visible = true;
                if (_trackName is not null)
                    _trackName.Location = new Point(22 + 28, _trackName.Location.Y);

                if (!string.Equals(_lastTrackForFlag, trackCountry, StringComparison.Ordinal))
                {
                    _lastTrackForFlag = trackCountry;
                    _ = LoadPilotImageAsync(_trackFlag, $"https://flagcdn.com/w40/{trackCountry}.png");
                }
            }
            else
            {
                _trackFlag.Visible = false;
                if (_trackName is not null)
                    _trackName.Location = new Point(22, _trackName.Location.Y);
                _lastTrackForFlag = string.Empty;
            }
        }

        // Prefers the car model and falls back to the vehicle name when the model is blank.
        var carModel = !string.IsNullOrWhiteSpace(snap.PlayerCarModel)
            ? snap.PlayerCarModel
            : snap.PlayerVehicleName;
        if (_carName is not null)
            _carName.Text = string.IsNullOrWhiteSpace(carModel) ? "—" : carModel;

        var brand = ExtractBrand(carModel);
        if (_carLogo is not null)
        {
            if (brand is { } b)
            {
                _carLogo.Visible = true;
                if (_carName is not null)
                    _carName.Location = new Point(370 + 28 + 6, _carName.Location.Y);

                if (!string.Equals(_lastCarForLogo, b.logoSlug, StringComparison.Ordinal))
                {
                    _lastCarForLogo = b.logoSlug;
                    _ = LoadPilotImageAsync(_carLogo, $"https://www.race-portal.example/logos/{b.logoSlug}.png");
                }
            }
            else
            {
                _carLogo.Visible = false;
                if (_carName is not null)
                    _carName.Location = new Point(370, _carName.Location.Y);
                _lastCarForLogo = string.Empty;
            }
        }
    }

    /// <summary>
    /// Resets labels, positions and image caches, so the next session reloads flags and logos even
    /// when they are unchanged.
    /// </summary>
    private void ClearLiveContext()
    {
        if (_trackFlag is not null) _trackFlag.Visible = false;
        if (_trackName is not null)
        {
            _trackName.Text = "—";
            _trackName.Location = new Point(22, _trackName.Location.Y);
        }
        if (_carLogo is not null) _carLogo.Visible = false;
        if (_carName is not null)
        {
            _carName.Text = "—";
            _carName.Location = new Point(370, _carName.Location.Y);
        }
        _lastTrackForFlag = string.Empty;
        _lastCarForLogo = string.Empty;
        // Out of a session: the next one starts its own session best, even on the same track.
        _sessionBestKey = null;
    }

    private static Task LoadCountryFlagAsync(PictureBox target, string country)
        => LoadPilotImageAsync(target, $"https://flagcdn.com/w40/{country}.png");

    /// <summary>
    /// Switches the language, reloads the flag, saves the choice, then re-reads every registered
    /// string. A failed save still leaves the new language active for this run.
    /// </summary>
    private void ApplyLanguageChange(string newLang, PictureBox langBtn)
    {
        Lang.SetLanguage(newLang);

        // Update flag
        if (Lang.LanguageFlags.TryGetValue(newLang, out var code))
        {
            _ = LoadCountryFlagAsync(langBtn, code);
        }

        // Persist to config
        try
        {
            var current = ProtectedConfigStore.Load() with { Language = newLang };
            ProtectedConfigStore.Save(current);
        }
        catch { /* persistence best-effort */ }

        // Refresh all localized strings on the existing form
        RefreshLanguageStrings();
    }

    /// <summary>
    /// Downloads with a 5 s timeout and copies the decoded image into a separate Bitmap, so the
    /// stream can be disposed at once; an Image loaded from a stream needs that stream for as long
    /// as it lives. The swap is posted to the box's thread with BeginInvoke. Disposal is checked
    /// before posting and again inside the delegate, because the box may close in between. The
    /// replaced image is disposed, and any failure keeps the previous one.
    /// </summary>
    private static async Task LoadPilotImageAsync(PictureBox target, string url)
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            var bytes = await http.GetByteArrayAsync(url).ConfigureAwait(false);
            using var ms = new MemoryStream(bytes);
            using var img = Image.FromStream(ms);
            var clone = new Bitmap(img);
            if (target.IsDisposed || !target.IsHandleCreated) return;
            // The replaced copy belongs to this box alone, so it is released here.
            target.BeginInvoke(() => { if (!target.IsDisposed) { var old = target.Image; target.Image = clone; old?.Dispose(); } });
        }
        catch { /* drapeau/logos non disponibles : placeholder conservé */ }
    }

    /// <summary>
    /// A fixed 700x20 box, so a long combined status is cut off instead of resizing the layout.
    /// </summary>
    private void BuildStatusLine()
    {
        _statusLine = new Label
        {
            Text = Lang.Get("status_waiting_lmu"),
            Font = new Font("Segoe UI", 9.0f, FontStyle.Italic),
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(700, 20),
            Location = new Point(22, 95),
        };
        Controls.Add(_statusLine);
    }

    /// <summary>
    /// Circuit column at x 22 and car column at x 370. The flag and logo start hidden, and
    /// UpdateLiveContext shifts the names when they appear.
    /// </summary>
    private void BuildLiveContextBar()
    {
        Controls.Add(Tr(new Label
        {
            Font = DorrovikTheme.CardCaptionFont,
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 130),
        }, "section_circuit"));

        _trackFlag = new PictureBox
        {
            Size = new Size(22, 14),
            SizeMode = PictureBoxSizeMode.StretchImage,
            BackColor = DorrovikTheme.Background,
            Location = new Point(22, 150),
            Visible = false,
        };
        Controls.Add(_trackFlag);

        _trackName = new Label
        {
            Text = "—",
            Font = new Font("Segoe UI", 10.0f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(310, 22),
            Location = new Point(22, 148),
        };
        Controls.Add(_trackName);

        Controls.Add(Tr(new Label
        {
            Font = DorrovikTheme.CardCaptionFont,
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(370, 130),
        }, "section_car"));

        _carLogo = new PictureBox
        {
            Size = new Size(28, 22),
            SizeMode = PictureBoxSizeMode.StretchImage,
            BackColor = DorrovikTheme.Background,
            Location = new Point(370, 146),
            Visible = false,
        };
        Controls.Add(_carLogo);

        _carName = new Label
        {
            Text = "—",
            Font = new Font("Segoe UI", 10.0f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(330, 22),
            Location = new Point(370, 148),
        };
        Controls.Add(_carName);
    }

    /// <summary>
    /// Adds the positioning caption and the edit-mode checkbox, which passes every change straight
    /// to the overlay manager's edit mode. The invisible label returned is the one kept as
    /// _lastLap.
    /// </summary>
    private Label BuildLastLapRow()
    {
        Controls.Add(Tr(new Label
        {
            Font = DorrovikTheme.CardCaptionFont,
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 178),
        }, "section_position_overlays"));

        var chkEdit = Tr(new CheckBox
        {
            Font = new Font("Segoe UI", 10.0f, FontStyle.Bold),
            ForeColor = Color.FromArgb(255, 200, 100),
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 200),
        }, "chk_position_overlays");
        chkEdit.CheckedChanged += (_, _) => _overlayManager.SetEditMode(chkEdit.Checked);
        Controls.Add(chkEdit);

        return new Label { Visible = false };
    }

    /// <summary>
    /// Five streamer toggles 140 px apart, with their opacity sliders 48 px lower, plus a clickable
    /// hint placed over the toggle row. The toggles and slider parts are registered in
    /// _streamerSectionControls so the whole section can collapse; the hint is managed separately.
    /// </summary>
    private void BuildStreamerOverlaysRow()
    {
        var streamerHeader = new Guna2Panel
        {
            Location = new Point(20, 230),
            Size = new Size(700, 3),
            FillColor = DorrovikTheme.Accent,
        };
        Controls.Add(streamerHeader);
        Controls.Add(Tr(new Label
        {
            Font = new Font("Segoe UI", 10.0f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 242),
        }, "section_streamer_overlays"));

        _overlayToggles[OverlayKind.Pilot] = AddToggle(Lang.Get("btn_pilot"), 20, 264, OverlayKind.Pilot);
        _overlayToggles[OverlayKind.BestTimes] = AddToggle(Lang.Get("btn_best_times"), 160, 264, OverlayKind.BestTimes);
        _overlayToggles[OverlayKind.Career] = AddToggle(Lang.Get("btn_career"), 300, 264, OverlayKind.Career);
        _overlayToggles[OverlayKind.DeltaCover] = AddToggle(Lang.Get("btn_delta_cover"), 440, 264, OverlayKind.DeltaCover);
        _overlayToggles[OverlayKind.Connection] = AddToggle(Lang.Get("btn_connection"), 580, 264, OverlayKind.Connection);

        foreach (var k in new[] { OverlayKind.Pilot, OverlayKind.BestTimes, OverlayKind.Career, OverlayKind.DeltaCover, OverlayKind.Connection })
            _streamerSectionControls.Add(_overlayToggles[k]);

        _streamerCollapsedHint = Tr(new Label
        {
            Font = new Font("Segoe UI", 9.0f, FontStyle.Italic),
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 270),
            Cursor = Cursors.Hand,
            Visible = false,
        }, "streamer_collapsed_hint");
        _streamerCollapsedHint.Click += (_, _) => ToggleStreamerSection();
        Controls.Add(_streamerCollapsedHint);

        AddOpacitySlider(OverlayKind.Pilot, 20, 312);
        AddOpacitySlider(OverlayKind.BestTimes, 160, 312);
        AddOpacitySlider(OverlayKind.Career, 300, 312);
        AddOpacitySlider(OverlayKind.DeltaCover, 440, 312);
        AddOpacitySlider(OverlayKind.Connection, 580, 312);
    }

    /// <summary>
    /// Builds the Event button and the live controls. The live toggles, wheel button and volume
    /// sliders start hidden until UnlockLiveSection shows them.
    /// </summary>
    private void BuildLiveOverlaysRow()
    {
        var liveHeader = new Guna2Panel
        {
            Location = new Point(20, 360),
            Size = new Size(700, 3),
            FillColor = DorrovikTheme.Accent,
        };
        Controls.Add(liveHeader);
        Controls.Add(Tr(new Label
        {
            Font = new Font("Segoe UI", 10.0f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 372),
        }, "section_live_overlays"));

        _eventButton = MakeButton(Lang.Get("btn_event_locked"), 180, 394, 380, OnEventButtonClickAsync);
        _eventButton.Height = 40;
        ApplyEventButtonStyle(unlocked: false);
        Controls.Add(_eventButton);

        var raceCtrl = AddToggle(Lang.Get("btn_race_control"), 20, 448, OverlayKind.RaceControl);
        var raceRadio = AddToggle(Lang.Get("btn_race_radio"), 160, 448, OverlayKind.RaceRadio);
        _overlayToggles[OverlayKind.RaceControl] = raceCtrl;
        _overlayToggles[OverlayKind.RaceRadio] = raceRadio;
        _liveSectionControls.Add(raceCtrl);
        _liveSectionControls.Add(raceRadio);

        // Bouton « Tester les overlays » : lance la séquence de test ; le libellé suit l'état de la séquence.
        Guna2Button? testBtn = null;
        // testBtn is declared as null first so the click lambda can refer to its own button. The
        // label switches to the active text while the sequence runs, and TestSequenceEnded puts
        // the idle text back through BeginInvoke.
        testBtn = Tr(MakeButton(Lang.Get("btn_test_overlays"), 300, 194, 270, (_, _) =>
        {
            _overlayManager.RunTestSequence();
            if (testBtn is not null)
                testBtn.Text = _overlayManager.IsTestSequenceActive
                    ? Lang.Get("btn_test_overlays_active")
                    : Lang.Get("btn_test_overlays");
        }), "btn_test_overlays");
        Controls.Add(testBtn);
        _overlayManager.TestSequenceEnded += (_, _) =>
        {
            try { BeginInvoke(() => { if (testBtn is not null) testBtn.Text = Lang.Get("btn_test_overlays"); }); }
            catch (InvalidOperationException) { /* fenêtre fermée pendant la séquence */ }
        };

        AddVolumeSlider(OverlayKind.RaceControl, 20, 500, "lbl_volume_race_control", trackChildren: true);
        AddVolumeSlider(OverlayKind.RaceRadio, 380, 500, "lbl_volume_race_radio", trackChildren: true);

        _wheelBindBtn = MakeButton(Lang.Get("btn_wheel_bind"), 300, 448, 270, (_, _) => OpenWheelBindingWizard());
        Controls.Add(_wheelBindBtn);
        _liveSectionControls.Add(_wheelBindBtn);
        RefreshWheelBindButtonLabel();

        // Reste caché tant que le contrôle live n'est pas déverrouillé via le bouton Event.
        ApplyLiveSectionVisibility(unlocked: false);
    }

    /// <summary>
    /// The unlocked style is solid green with white text. The locked style is the neutral surface
    /// with muted text, and the live hint and outdated states restyle on top of it.
    /// </summary>
    private void ApplyEventButtonStyle(bool unlocked)
    {
        if (_eventButton is null) return;
        if (unlocked)
        {
            _eventButton.FillColor = DorrovikTheme.Success;
            _eventButton.ForeColor = Color.White;
            _eventButton.BorderColor = DorrovikTheme.Success;
            _eventButton.HoverState.FillColor = Color.FromArgb(22, 163, 74);
            _eventButton.HoverState.ForeColor = Color.White;
            _eventButton.HoverState.BorderColor = DorrovikTheme.Success;
        }
        else
        {
            _eventButton.FillColor = DorrovikTheme.Surface;
            _eventButton.ForeColor = DorrovikTheme.TextMuted;
            _eventButton.BorderColor = DorrovikTheme.SurfaceBorder;
            _eventButton.HoverState.FillColor = Color.FromArgb(48, 48, 54);
            _eventButton.HoverState.ForeColor = DorrovikTheme.TextPrimary;
            _eventButton.HoverState.BorderColor = DorrovikTheme.TextMuted;
        }
    }

    /// <summary>
    /// Disposed controls are skipped, so calling this during shutdown does not throw.
    /// </summary>
    private void ApplyLiveSectionVisibility(bool unlocked)
    {
        foreach (var c in _liveSectionControls)
        {
            if (c.IsDisposed) continue;
            c.Visible = unlocked;
        }
    }

    /// <summary>
    /// Active ou désactive les toggles Race Control + Radio.
    /// </summary>
    private void SetLiveOverlayTogglesEnabled(bool enabled)
    {
        if (_overlayToggles.TryGetValue(OverlayKind.RaceControl, out var ctrl) && !ctrl.IsDisposed)
            ctrl.Enabled = enabled;
        if (_overlayToggles.TryGetValue(OverlayKind.RaceRadio, out var radio) && !radio.IsDisposed)
            radio.Enabled = enabled;
    }

    /// <summary>
    /// With the section open, a confirmation whose default is No closes it. Otherwise the button is
    /// disabled and the server is asked for the event status. The reply is handled in this order:
    /// HTTP failure, outdated connector, not registered, then unlock with the championship name.
    /// ConfigureAwait(true) keeps the continuations on the UI thread, so the message boxes and
    /// control changes run there.
    /// </summary>
    private async void OnEventButtonClickAsync(object? sender, EventArgs e)
    {
        if (_liveSectionUnlocked)
        {
            var confirm = MessageBox.Show(this, Lang.Get("confirm_close_live"), "GardaBex",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;
            LockLiveSection(reason: "manual");
            return;
        }

        if (_eventButton is null) return;
        _eventButton.Enabled = false;
        _eventButton.Text = Lang.Get("event_status_checking");

        try
        {
            var apiBase = PersistedConfigRef?.ApiUrl?.TrimEnd('/') ?? "https://www.race-portal.example/api";
            var apiKey = ProtectedConfigStore.DecryptApiKey(PersistedConfigRef?.EncryptedApiKey);

            using var http = ConnectorIdentity.CreateClient(TimeSpan.FromSeconds(8));
            using var req = new HttpRequestMessage(HttpMethod.Get, $"{apiBase}/v3/event_status.php");
            if (!string.IsNullOrEmpty(apiKey)) req.Headers.Add("X-API-Key", apiKey);

            using var resp = await http.SendAsync(req).ConfigureAwait(true);
            var json = await resp.Content.ReadAsStringAsync().ConfigureAwait(true);

            if (!resp.IsSuccessStatusCode)
            {
                MessageBox.Show(this,
                    Lang.Get("event_status_check_failed_body", "HTTP " + ((int)resp.StatusCode).ToString()),
                    Lang.Get("event_status_check_failed_title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            using var doc = JsonDocument.Parse(json);
            // A missing registered field counts as false. A non-boolean value makes GetBoolean
            // throw, which ends in the catch and is shown as a failed check.
            var registered = doc.RootElement.TryGetProperty("registered", out var regEl) && regEl.GetBoolean();
            // Outdated is tested before registration, so an outdated connector never unlocks the
            // section even when the pilot is registered.
            if (doc.RootElement.TryGetProperty("connector_outdated", out var outEl) && outEl.ValueKind == JsonValueKind.True)
            {
                var msg = doc.RootElement.TryGetProperty("message", out var msgEl) ? msgEl.GetString() : null;
                msg ??= Lang.Get("outdated_status");
                SetConnectorOutdated(msg);
                if (MessageBox.Show(this, msg + "\n\n" + Lang.Get("outdated_open_download"), "GardaBex",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    OpenDownloadPage();
                }
                return;
            }

            if (!registered)
            {
                MessageBox.Show(this,
                    Lang.Get("event_status_not_registered_body"),
                    Lang.Get("event_status_not_registered_title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var raceName = doc.RootElement.TryGetProperty("championship_name", out var nameEl)
                ? nameEl.GetString() ?? string.Empty
                : string.Empty;
            // On retire l'indice « course en cours » avant d'ouvrir la section.
            _eventLiveAvailable = false;
            UnlockLiveSection(raceName);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this,
                Lang.Get("event_status_check_failed_body", ex.Message),
                Lang.Get("event_status_check_failed_title"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        finally
        {
            // Runs in every outcome. The locked label comes back only when the text is still the
            // checking text, so an outdated label set above is kept.
            _eventButton.Enabled = true;
            if (!_liveSectionUnlocked && _eventButton.Text == Lang.Get("event_status_checking"))
                _eventButton.Text = Lang.Get("btn_event_locked");
        }
    }

    /// <summary>
    /// Indice visuel « course en cours » : dès que le serveur signale une course live, le bouton
    /// Event affiche l'invitation à cliquer — purement indicatif, rien n'est envoyé.
    /// </summary>
    private void ApplyEventLiveHint(string? championshipName)
    {
        // Any non-null name, even an empty one, counts as live. The flag is updated either way,
        // but the button is restyled only while the section is locked.
        _eventLiveAvailable = championshipName is not null;
        if (_eventButton is null || _liveSectionUnlocked) return;
        if (championshipName is null)
        {
            _eventButton.Text = Lang.Get("btn_event_locked");
            ApplyEventButtonStyle(unlocked: false);
            return;
        }
        _eventButton.Text = Lang.Get("btn_event_live_click");
        _eventButton.FillColor = DorrovikTheme.Surface;
        _eventButton.ForeColor = DorrovikTheme.Success;
        _eventButton.BorderColor = DorrovikTheme.Success;
        _eventButton.HoverState.BorderColor = DorrovikTheme.Success;
    }

    /// <summary>
    /// Stores the message for SetStatus and restyles the Event button only while the section is
    /// locked; while it is open, the outdated state shows only on the status line. Null clears the
    /// state and returns a locked button to its normal look.
    /// </summary>
    private void SetConnectorOutdated(string? message)
    {
        _connectorOutdatedMessage = message;
        if (_eventButton is null) return;
        if (message is not null)
        {
            _eventLiveAvailable = false;
            if (!_liveSectionUnlocked)
            {
                _eventButton.Text = Lang.Get("btn_event_outdated");
                _eventButton.ForeColor = DorrovikTheme.Error;
                _eventButton.BorderColor = DorrovikTheme.Error;
            }
        }
        else if (!_liveSectionUnlocked)
        {
            _eventButton.Text = Lang.Get("btn_event_locked");
            ApplyEventButtonStyle(unlocked: false);
        }
    }

    /// <summary>
    /// Bascule le bouton Event en « connector obsolète » (redirigé sur le thread UI si besoin).
    /// </summary>
    public void UpdateConnectorOutdated(string message)
    {
        if (InvokeRequired)
        {
            try { BeginInvoke(() => UpdateConnectorOutdated(message)); }
            catch (ObjectDisposedException) { /* fenêtre fermée */ }
            return;
        }
        SetConnectorOutdated(message);
    }

    /// <summary>
    /// Opened through the shell so the default browser handles it. A missing file association is
    /// ignored.
    /// </summary>
    private static void OpenDownloadPage()
    {
        try
        {
            Process.Start(new ProcessStartInfo("https://www.race-portal.example/download.php") { UseShellExecute = true });
        }
        catch (System.ComponentModel.Win32Exception) { /* pas de navigateur associé — le pilote ira à l'URL lui-même */ }
    }

    /// <summary>
    /// Envois « Event » automatiques (appelé à chaque tick UI) : tant que la section live est verrouillée,
    /// on interroge silencieusement le statut course toutes les 60 s. Une fois la section déverrouillée,
    /// check-in périodique.
    /// </summary>
    private void EventAutoTick()
    {
        if (_eventAutoCheckBusy || DateTimeOffset.UtcNow < _nextEventAutoCheck) return;
        // The next slot is booked before the request starts, so a failed or slow attempt still
        // waits 60 s. The busy flag keeps a second run from overlapping one that takes longer.
        _nextEventAutoCheck = DateTimeOffset.UtcNow.AddSeconds(60);
        _eventAutoCheckBusy = true;
        _ = RunEventAutoCheckAsync();
    }

    /// <summary>
    /// Started from the UI timer and continued with ConfigureAwait(true), so SetConnectorOutdated
    /// and ApplyEventLiveHint change controls on the UI thread. With no stored API key nothing is
    /// sent, and the finally block still clears the busy flag.
    /// </summary>
    private async Task RunEventAutoCheckAsync()
    {
        try
        {
            var apiBase = PersistedConfigRef?.ApiUrl?.TrimEnd('/') ?? "https://www.race-portal.example/api";
            var apiKey = ProtectedConfigStore.DecryptApiKey(PersistedConfigRef?.EncryptedApiKey);
            if (string.IsNullOrEmpty(apiKey)) return;

            // Vérification silencieuse du statut course, avant tout déverrouillage manuel.
            if (!_liveSectionUnlocked)
            {
                using var http = ConnectorIdentity.CreateClient(TimeSpan.FromSeconds(8));
                using var req = new HttpRequestMessage(HttpMethod.Get, $"{apiBase}/v3/event_status.php");
                req.Headers.Add("X-API-Key", apiKey);
                using var resp = await http.SendAsync(req).ConfigureAwait(true);
                if (!resp.IsSuccessStatusCode) return;
                using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync().ConfigureAwait(true));
                var registered = doc.RootElement.TryGetProperty("registered", out var regEl) && regEl.GetBoolean();
                // Connector obsolète : bouton Event en rouge (SetConnectorOutdated).
                if (doc.RootElement.TryGetProperty("connector_outdated", out var outEl) && outEl.ValueKind == JsonValueKind.True)
                {
                    var outMsg = doc.RootElement.TryGetProperty("message", out var msgEl) ? msgEl.GetString() : null;
                    SetConnectorOutdated(outMsg ?? Lang.Get("outdated_status"));
                    return;
                }
                // Plus obsolète côté serveur → on retire l'état.
                if (_connectorOutdatedMessage is not null) SetConnectorOutdated(null);
                if (!registered)
                {
                    // Plus de course live : on retire l'indice.
                    if (_eventLiveAvailable) ApplyEventLiveHint(null);
                    return;
                }
                var name = doc.RootElement.TryGetProperty("championship_name", out var nameEl)
                    ? nameEl.GetString() ?? string.Empty
                    : string.Empty;
                // Only the change from not-live to live logs and restyles. While the race stays
                // live, later polls change nothing.
                if (!_eventLiveAvailable)
                {
                    Serilog.Log.Information("Event auto-check: race live ({Name}) — waiting for the pilot to click Event.", name);
                    ApplyEventLiveHint(name);
                }
            }

            // Section live ouverte : check-in périodique (~1 / 5 min).
            if (_liveSectionUnlocked && DateTimeOffset.UtcNow >= _nextAutoCheckin)
            {
                // No snapshot means the game is not providing data. The check-in is skipped
                // without moving its time, so it is tried again on the next 60 s pass.
                var snap = _services.GetRequiredService<ISharedMemoryReader>().TryRead();
                if (snap is null) return;
                _nextAutoCheckin = DateTimeOffset.UtcNow.AddMinutes(5);
                // The check-in carries the pilot id (0 when unknown), the key, server and track
                // from the snapshot with empty text for nulls, and the product version.
                var body = JsonSerializer.Serialize(new
                {
                    action = "checkin",
                    pilot_id = PersistedConfigRef?.PilotId ?? 0,
                    api_key = apiKey,
                    server_name = snap.ServerName ?? string.Empty,
                    track_name = snap.TrackName ?? string.Empty,
                    connector_version = System.Windows.Forms.Application.ProductVersion,
                });
                using var http = ConnectorIdentity.CreateClient(TimeSpan.FromSeconds(8));
                using var content = new StringContent(body, Encoding.UTF8, "application/json");
                using var resp = await http.PostAsync(new Uri(apiBase + "/race_checkin.php"), content).ConfigureAwait(true);
                Serilog.Log.Information("Auto check-in posted (track {Track}) — HTTP {Code}.", snap.TrackName, (int)resp.StatusCode);
                // Connector obsolète : bouton Event en rouge et arrêt des auto-check-ins jusqu'à la mise à jour.
                var txt = await resp.Content.ReadAsStringAsync().ConfigureAwait(true);
                // A plain substring test avoids parsing every reply. Only a reply that mentions
                // the field is parsed, and it must carry a true value to count.
                if (txt.Contains("connector_outdated", StringComparison.Ordinal))
                {
                    try
                    {
                        using var od = JsonDocument.Parse(txt);
                        if (od.RootElement.TryGetProperty("connector_outdated", out var outEl) && outEl.ValueKind == JsonValueKind.True)
                        {
                            var msg = od.RootElement.TryGetProperty("message", out var msgEl) ? msgEl.GetString() : null;
                            SetConnectorOutdated(msg ?? Lang.Get("outdated_status"));
                            _nextAutoCheckin = DateTimeOffset.MaxValue;
                            Serilog.Log.Warning("Check-in refused: connector outdated ({Msg}).", msg);
                        }
                    }
                    catch (JsonException) { /* corps non-JSON : on ignore ce signal */ }
                }
            }
        }
        catch (Exception ex)
        {
            // Best-effort silencieux : réessai dans 60 s (niveau Debug pour éviter le bruit de log).
            Serilog.Log.Debug(ex, "Event auto-check failed (silent, next attempt in 60s).");
        }
        finally
        {
            _eventAutoCheckBusy = false;
        }
    }

    /// <summary>
    /// Shows the live controls and turns the Event button green with the championship name cut to
    /// 14 characters plus an ellipsis: European Endurance Cup becomes European Endur…. It then
    /// collapses the streamer section, opens both live overlays and disables their toggles, so they
    /// stay open while the section is unlocked.
    /// </summary>
    private void UnlockLiveSection(string championshipName)
    {
        _liveSectionUnlocked = true;
        ApplyLiveSectionVisibility(unlocked: true);
        ApplyEventButtonStyle(unlocked: true);
        if (_eventButton is not null)
        {
            var raceName = string.IsNullOrWhiteSpace(championshipName) ? "—" : championshipName;
            if (raceName.Length > 14) raceName = raceName[..14] + "…";
            _eventButton.Text = Lang.Get("btn_event_unlocked", raceName);
        }

        SetStreamerSectionCollapsed(true);

        // Ouvre les overlays Race Control et Radio dès le déverrouillage.
        try { _overlayManager.Show(OverlayKind.RaceControl); } catch (InvalidOperationException) { }
        try { _overlayManager.Show(OverlayKind.RaceRadio); } catch (InvalidOperationException) { }
        RefreshToggleStates();
        SetLiveOverlayTogglesEnabled(enabled: false);
    }

    /// <summary>
    /// Undoes UnlockLiveSection: it closes the live overlays that are open, hides the live
    /// controls, restores the button and streamer section, and enables the toggles again. The
    /// reason is logged, and only race_ended also shows a tray notice.
    /// </summary>
    private void LockLiveSection(string reason)
    {
        Serilog.Log.Information("LIVE section locked (reason={Reason}).", reason ?? "?");
        _liveSectionUnlocked = false;

        if (_overlayManager.IsOpen(OverlayKind.RaceControl)) _overlayManager.Hide(OverlayKind.RaceControl);
        if (_overlayManager.IsOpen(OverlayKind.RaceRadio)) _overlayManager.Hide(OverlayKind.RaceRadio);
        ApplyLiveSectionVisibility(unlocked: false);
        ApplyEventButtonStyle(unlocked: false);
        if (_eventButton is not null) _eventButton.Text = Lang.Get("btn_event_locked");

        SetStreamerSectionCollapsed(false);
        SetLiveOverlayTogglesEnabled(enabled: true);
        RefreshToggleStates();

        if (reason == "race_ended")
        {
            try { _trayIcon?.ShowBalloonTip(6000, "GardaBex", Lang.Get("race_ended_notice"), ToolTipIcon.Info); }
            catch (InvalidOperationException) { /* handle pas encore créé */ }
        }
    }

    /// <summary>
    /// Callback des overlays live lorsqu'ils estiment la course terminée : on vérifie auprès du
    /// serveur que la course n'est plus live avant de fermer les overlays et re-verrouiller la section.
    /// </summary>
    public void OnRaceEndedFromOverlay()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnRaceEndedFromOverlay));
            return;
        }

        // Ignored while the section is locked, so notices that arrive after a lock cost nothing.
        if (!_liveSectionUnlocked) return;

        _ = VerifyRaceEndedThenLockAsync();
    }

    /// <summary>
    /// Locks only when the server answers with success and does not report the pilot as registered;
    /// a missing registered field counts as ended. An HTTP error, parse error or any exception
    /// keeps the overlays open. The flag is checked again after the await because the pilot may
    /// have closed the section meanwhile.
    /// </summary>
    private async Task VerifyRaceEndedThenLockAsync()
    {
        try
        {
            var apiBase = PersistedConfigRef?.ApiUrl?.TrimEnd('/') ?? "https://www.race-portal.example/api";
            var apiKey = ProtectedConfigStore.DecryptApiKey(PersistedConfigRef?.EncryptedApiKey);

            using var http = ConnectorIdentity.CreateClient(TimeSpan.FromSeconds(8));
            using var req = new HttpRequestMessage(HttpMethod.Get, $"{apiBase}/v3/event_status.php");
            if (!string.IsNullOrEmpty(apiKey)) req.Headers.Add("X-API-Key", apiKey);

            using var resp = await http.SendAsync(req).ConfigureAwait(true);
            if (!resp.IsSuccessStatusCode)
            {
                Serilog.Log.Warning("race_ended received but event_status HTTP {Code} — overlays kept open.", (int)resp.StatusCode);
                return;
            }

            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync().ConfigureAwait(true));
            if (doc.RootElement.TryGetProperty("registered", out var regEl) && regEl.GetBoolean())
            {
                Serilog.Log.Warning("race_ended received but the server still reports the race LIVE — ignored.");
                return;
            }
            if (_liveSectionUnlocked) LockLiveSection(reason: "race_ended");
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "race_ended verification failed — overlays kept open.");
        }
    }

    /// <summary>Invite DC affichée : on mémorise l'id du message pour l'enregistrement vocal au bouton TALK.</summary>
    private void OnDcPromptShownFromOverlay(int messageId)
    {
        if (InvokeRequired) { BeginInvoke(new Action(() => OnDcPromptShownFromOverlay(messageId))); return; }
        _pendingDcMessageId = messageId;
    }

    /// <summary>Le pilote vient de répondre à un message par un vocal WebM : envoi au serveur.</summary>
    private void OnDcVoiceFromOverlay(int messageId, int durationMs, string audioBase64)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDcVoiceFromOverlay(messageId, durationMs, audioBase64)));
            return;
        }
        // Cleared first, so another TALK press cannot start a new recording for a message that was
        // already answered.
        _pendingDcMessageId = null;
        var apiBase = PersistedConfigRef?.ApiUrl?.TrimEnd('/') ?? "https://www.race-portal.example/api";
        var apiKey = ProtectedConfigStore.DecryptApiKey(PersistedConfigRef?.EncryptedApiKey);
        // Without a key no upload is tried, and the overlay is told at once that the send failed.
        if (string.IsNullOrEmpty(apiKey))
        {
            try { _overlayManager?.MarkVoiceSent(messageId, false); } catch (InvalidOperationException) { }
            return;
        }
        // Uploads on a worker thread with a 20 s timeout. The multipart body holds the audio as
        // voice.webm plus the message id and duration written with invariant digits. Bad base64,
        // network errors and timeouts leave ok false, and after those catches MarkVoiceSent
        // reports the result to the overlay.
        _ = Task.Run(async () =>
        {
            bool ok = false;
            try
            {
                var bytes = Convert.FromBase64String(audioBase64);
                using var http = ConnectorIdentity.CreateClient(TimeSpan.FromSeconds(20));
                http.DefaultRequestHeaders.Add("X-API-Key", apiKey);
                using var form = new MultipartFormDataContent();
                var file = new ByteArrayContent(bytes);
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("audio/webm");
                form.Add(file, "audio", "voice.webm");
                form.Add(new StringContent(messageId.ToString(System.Globalization.CultureInfo.InvariantCulture)), "message_id");
                form.Add(new StringContent(durationMs.ToString(System.Globalization.CultureInfo.InvariantCulture)), "duration_ms");
                using var resp = await http.PostAsync($"{apiBase}/pilot_voice.php", form).ConfigureAwait(false);
                ok = resp.IsSuccessStatusCode;
            }
            catch (FormatException) { }   // base64 corrompu
            catch (HttpRequestException) { }
            catch (TaskCanceledException) { }
            try { _overlayManager?.MarkVoiceSent(messageId, ok); } catch (InvalidOperationException) { }
        });
    }

    /// <summary>
    /// Reacts only to the bound device and button index. The button flashes even when no prompt is
    /// pending. Recording starts only with a pending DC message and no recording already running;
    /// if starting fails, the flag is cleared so the next press can try again.
    /// </summary>
    private void OnWheelButtonPressed(object? sender, (WheelInputService.DeviceButton, string) e)
    {
        if (_talkBinding is null) return;
        if (e.Item1.DeviceGuid != _talkBinding.DeviceGuid || e.Item1.ButtonIndex != _talkBinding.ButtonIndex) return;
        FlashWheelBindButton(true);
        if (_pendingDcMessageId is not { } messageId) return;
        if (_isRecordingVoice) return;
        _isRecordingVoice = true;
        try { _overlayManager?.StartVoiceRecording(messageId); }
        catch (InvalidOperationException) { _isRecordingVoice = false; }
    }

    /// <summary>
    /// Stops only a recording that a press started; the wheel button returns to its bound label
    /// either way.
    /// </summary>
    private void OnWheelButtonReleased(object? sender, (WheelInputService.DeviceButton, string) e)
    {
        if (_talkBinding is null) return;
        if (e.Item1.DeviceGuid != _talkBinding.DeviceGuid || e.Item1.ButtonIndex != _talkBinding.ButtonIndex) return;
        FlashWheelBindButton(false);
        if (!_isRecordingVoice) return;
        _isRecordingVoice = false;
        try { _overlayManager?.StopVoiceRecording(); }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// The wizard gets the current binding. Cancel keeps it, and OK without a TALK result also
    /// leaves the binding unchanged. A new binding is saved and shown on the button.
    /// </summary>
    private void OpenWheelBindingWizard()
    {
        if (_wheelInput is null)
        {
            MessageBox.Show(this, "Service DirectInput indisponible — aucun volant détecté ou DirectInput non chargé.",
                "Bouton volant", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        using var wizard = new DcBindingWizardForm(_wheelInput, _talkBinding);
        if (wizard.ShowDialog(this) != DialogResult.OK) return;
        if (wizard.ResultTalk is null)
        {
            MessageBox.Show(this, "Aucun bouton TALK n'a été enregistré. Le push-to-talk reste désactivé.",
                "Bouton volant", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        _talkBinding = wizard.ResultTalk;
        PersistDcBindings();
        RefreshWheelBindButtonLabel();
    }

    /// <summary>
    /// Saved as the binding's string form, or empty when unbound, so the constructor's Parse can
    /// read it back on the next start.
    /// </summary>
    private void PersistDcBindings()
    {
        try
        {
            var current = ProtectedConfigStore.Load() with { DcButtonTalk = _talkBinding?.ToString() ?? string.Empty };
            ProtectedConfigStore.Save(current);
        }
        catch { /* best-effort */ }
    }

    /// <summary>
    /// Volume is kept as 0..1 and shown as a rounded percent, so 0.456 shows as 46%. Each slider
    /// move updates the label and sends value / 100 to the manager. With trackChildren, all three
    /// controls join the live section and hide with it.
    /// </summary>
    private void AddVolumeSlider(OverlayKind kind, int x, int y, string captionKey, bool trackChildren = false)
    {
        int initial = (int)Math.Round(_overlayManager.GetVolume(kind) * 100d);
        var caption = Tr(new Label
        {
            Font = new Font("Segoe UI", 8.0f),
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, y),
        }, captionKey);
        Controls.Add(caption);

        var valueLabel = new Label
        {
            Text = initial + "%",
            Font = new Font("Segoe UI", 8.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(36, 16),
            Location = new Point(x + 296, y),
            TextAlign = ContentAlignment.MiddleRight,
        };
        Controls.Add(valueLabel);

        var track = new TrackBar
        {
            Minimum = 0,
            Maximum = 100,
            Value = initial,
            TickFrequency = 10,
            Location = new Point(x - 4, y + 16),
            Size = new Size(340, 30),
            BackColor = DorrovikTheme.Background,
        };
        track.ValueChanged += (_, _) =>
        {
            valueLabel.Text = track.Value + "%";
            _overlayManager.SetVolume(kind, track.Value / 100d);
        };
        Controls.Add(track);

        if (trackChildren)
        {
            _liveSectionControls.Add(caption);
            _liveSectionControls.Add(valueLabel);
            _liveSectionControls.Add(track);
        }
    }

    /// <summary>
    /// Opacity 0..1 is shown as a percent truncated toward zero by the int cast, so 0.456 shows as
    /// 45. Each move sets opacity to value / 100. The label, caption and slider join the streamer
    /// section and collapse with it.
    /// </summary>
    private void AddOpacitySlider(OverlayKind kind, int x, int y)
    {
        var valueLabel = new Label
        {
            Text = $"{(int)(_overlayManager.GetOpacity(kind) * 100d)}%",
            Font = new Font("Segoe UI", 8.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(36, 16),
            Location = new Point(x + 96, y),
            TextAlign = ContentAlignment.MiddleRight,
        };
        Controls.Add(valueLabel);
        _streamerSectionControls.Add(valueLabel);

        var caption = Tr(new Label
        {
            Font = new Font("Segoe UI", 8.0f),
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, y),
        }, "opacity");
        Controls.Add(caption);
        _streamerSectionControls.Add(caption);

        var track = new TrackBar
        {
            Minimum = 0,
            Maximum = 100,
            Value = (int)(_overlayManager.GetOpacity(kind) * 100d),
            TickFrequency = 10,
            Location = new Point(x - 4, y + 16),
            Size = new Size(140, 30),
            BackColor = DorrovikTheme.Background,
        };
        track.ValueChanged += (_, _) =>
        {
            double opacity = track.Value / 100d;
            valueLabel.Text = $"{track.Value}%";
            _overlayManager.SetOpacity(kind, opacity);
        };
        Controls.Add(track);
        _streamerSectionControls.Add(track);
    }

    /// <summary>
    /// Hides or shows every streamer control. The hint is visible only while the live section is
    /// unlocked, whatever the collapsed state, and its text tells whether clicking will expand or
    /// collapse.
    /// </summary>
    private void SetStreamerSectionCollapsed(bool collapsed)
    {
        _streamerCollapsed = collapsed;
        foreach (var c in _streamerSectionControls)
        {
            if (c.IsDisposed) continue;
            c.Visible = !collapsed;
        }
        if (_streamerCollapsedHint is not null && !_streamerCollapsedHint.IsDisposed)
        {
            _streamerCollapsedHint.Visible = _liveSectionUnlocked;
            _streamerCollapsedHint.Text = collapsed
                ? Lang.Get("streamer_collapsed_hint")
                : Lang.Get("streamer_expanded_hint");
        }
    }

    private void ToggleStreamerSection() => SetStreamerSectionCollapsed(!_streamerCollapsed);

    /// <summary>
    /// A click only toggles the overlay; RefreshToggleStates repaints the label and colours.
    /// Opening a server-fed overlay also invalidates the data source, so its data is fetched again.
    /// </summary>
    private Guna2Button AddToggle(string label, int x, int y, OverlayKind kind)
    {
        var btn = new Guna2Button
        {
            Text = "◯  " + label,
            Location = new Point(x, y),
            Size = new Size(132, 40),
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            FillColor = DorrovikTheme.Surface,
            BorderRadius = 8,
            BorderThickness = 1,
            BorderColor = DorrovikTheme.SurfaceBorder,
            Animated = true,
            Cursor = Cursors.Hand,
            TextAlign = HorizontalAlignment.Left,
        };
        btn.HoverState.FillColor = Color.FromArgb(48, 48, 54);
        btn.HoverState.ForeColor = DorrovikTheme.TextPrimary;
        btn.HoverState.BorderColor = DorrovikTheme.TextMuted;
        btn.Click += (_, _) =>
        {
            bool wasOpen = _overlayManager.IsOpen(kind);
            _overlayManager.Toggle(kind);
            if (!wasOpen && IsServerFedOverlay(kind))
                _overlayDataSource?.Invalidate();
        };
        Controls.Add(btn);
        return btn;
    }

    /// <summary>
    /// Pilot, best times and career take their data from the server; every other kind returns
    /// false.
    /// </summary>
    private static bool IsServerFedOverlay(OverlayKind kind) => kind switch
    {
        OverlayKind.Pilot => true,
        OverlayKind.BestTimes => true,
        OverlayKind.Career => true,
        _ => false,
    };

    /// <summary>
    /// Open overlays get a filled dot and accent colours, closed ones a hollow dot and the surface
    /// colours. A kind without a listed key uses its enum name as the translation key.
    /// </summary>
    private void RefreshToggleStates()
    {
        foreach (var (kind, btn) in _overlayToggles)
        {
            bool open = _overlayManager.IsOpen(kind);
            var key = kind switch
            {
                OverlayKind.Pilot => "btn_pilot",
                OverlayKind.BestTimes => "btn_best_times",
                OverlayKind.Career => "btn_career",
                OverlayKind.DeltaCover => "btn_delta_cover",
                OverlayKind.Connection => "btn_connection",
                OverlayKind.RaceControl => "btn_race_control",
                OverlayKind.RaceRadio => "btn_race_radio",
                _ => kind.ToString(),
            };
            btn.Text = (open ? "●  " : "◯  ") + Lang.Get(key);
            btn.FillColor = open ? DorrovikTheme.Accent : DorrovikTheme.Surface;
            btn.ForeColor = open ? Color.White : DorrovikTheme.TextPrimary;
            btn.BorderColor = open ? DorrovikTheme.Accent : DorrovikTheme.SurfaceBorder;
        }
    }

    /// <summary>
    /// Reopens every overlay whose saved setting is enabled, the two live ones included, even
    /// though the live section starts locked.
    /// </summary>
    private void RestoreOverlays()
    {
        var settings = _overlayManager.Settings;
        if (settings.Pilot.Enabled) _overlayManager.Show(OverlayKind.Pilot);
        if (settings.BestTimes.Enabled) _overlayManager.Show(OverlayKind.BestTimes);
        if (settings.Career.Enabled) _overlayManager.Show(OverlayKind.Career);
        if (settings.DeltaCover.Enabled) _overlayManager.Show(OverlayKind.DeltaCover);
        if (settings.Connection.Enabled) _overlayManager.Show(OverlayKind.Connection);
        if (settings.RaceControl.Enabled) _overlayManager.Show(OverlayKind.RaceControl);
        if (settings.RaceRadio.Enabled) _overlayManager.Show(OverlayKind.RaceRadio);
        RefreshToggleStates();
    }

    /// <summary>
    /// Builds the enable checkbox, the target and anchor radio groups, each in its own panel so
    /// each group is exclusive, four step groups, and reset, recenter and preview buttons. Initial
    /// Checked values are set before the handlers are attached, so building the panel writes no
    /// config.
    /// </summary>
    private void BuildVrAdjustPanel()
    {
        var vrHeader = new Guna2Panel
        {
            Location = new Point(20, 548),
            Size = new Size(700, 3),
            FillColor = DorrovikTheme.Accent,
        };
        Controls.Add(vrHeader);

        _vrOverlaysCheckbox = Tr(new CheckBox
        {
            Font = new Font("Segoe UI", 9.0f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 556),
            Checked = PersistedConfigRef?.VrOverlaysEnabled ?? false,
        }, "chk_vr_overlays_enabled");
        _vrOverlaysCheckbox.CheckedChanged += OnVrOverlaysToggled;
        Controls.Add(_vrOverlaysCheckbox);

        var targetPanel = new Panel
        {
            Location = new Point(200, 551),
            Size = new Size(350, 28),
            BackColor = DorrovikTheme.Background,
        };
        _vrTargetRaceControl = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(0, 5),
            Checked = true,
        }, "btn_race_control");
        targetPanel.Controls.Add(_vrTargetRaceControl);
        _vrTargetRaceRadio = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(160, 5),
        }, "btn_race_radio");
        targetPanel.Controls.Add(_vrTargetRaceRadio);
        _vrTargetBoth = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(268, 5),
        }, "vr_target_both");
        targetPanel.Controls.Add(_vrTargetBoth);
        Controls.Add(targetPanel);

        bool anchorFixed = PersistedConfigRef?.VrAnchorFixed ?? false;
        var anchorPanel = new Panel
        {
            Location = new Point(565, 551),
            Size = new Size(155, 28),
            BackColor = DorrovikTheme.Background,
        };
        _vrAnchorMobile = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(0, 5),
            Checked = !anchorFixed,
        }, "vr_anchor_mobile");
        _vrAnchorMobile.CheckedChanged += OnVrAnchorChanged;
        anchorPanel.Controls.Add(_vrAnchorMobile);
        _vrAnchorFixed = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(76, 5),
            Checked = anchorFixed,
        }, "vr_anchor_fixed");
        _vrAnchorFixed.CheckedChanged += OnVrAnchorChanged;
        anchorPanel.Controls.Add(_vrAnchorFixed);
        Controls.Add(anchorPanel);

        AddVrStepGroup("vr_lbl_horizontal", 22, 595, "←", "→", deltaX: -0.05f, deltaX2: 0.05f);
        AddVrStepGroup("vr_lbl_vertical", 130, 595, "↑", "↓", deltaY: 0.05f, deltaY2: -0.05f);
        AddVrStepGroup("vr_lbl_depth", 238, 595, "−", "+", deltaZ: 0.05f, deltaZ2: -0.05f);
        AddVrStepGroup("vr_lbl_size", 346, 595, "−", "+", deltaSize: -0.05f, deltaSize2: 0.05f);

        Controls.Add(Tr(MakeButton(Lang.Get("vr_btn_reset"), 440, 595, 80, (_, _) => OnVrResetClicked()), "vr_btn_reset"));
        Controls.Add(Tr(MakeButton(Lang.Get("vr_btn_recenter"), 525, 595, 95, (_, _) => _vrHost?.Recenter()), "vr_btn_recenter"));

        _vrPreviewBtn = MakeButton(Lang.Get("vr_btn_preview"), 625, 595, 95, (_, _) =>
        {
            _overlayManager.RunTestSequence(true);
            RefreshVrPreviewButton();
        });
        Controls.Add(_vrPreviewBtn);
        _overlayManager.TestSequenceEnded += (_, _) =>
        {
            try { BeginInvoke(RefreshVrPreviewButton); }
            catch (InvalidOperationException) { /* fenêtre fermée */ }
        };
    }

    /// <summary>
    /// The label follows IsTestLoopActive and is refreshed after a click and when the test sequence
    /// ends.
    /// </summary>
    private void RefreshVrPreviewButton()
    {
        if (_vrPreviewBtn is null) return;
        _vrPreviewBtn.Text = Lang.Get(_overlayManager.IsTestLoopActive ? "vr_btn_preview_active" : "vr_btn_preview");
    }

    /// <summary>
    /// Each of the two buttons applies its own delta set, and only the axis named by the caller is
    /// nonzero. Example: the depth group's minus button adds 0.05 to ForwardZ, and its plus button
    /// subtracts 0.05.
    /// </summary>
    private void AddVrStepGroup(string labelKey, int x, int y, string sym1, string sym2,
        float deltaX = 0f, float deltaX2 = 0f, float deltaY = 0f, float deltaY2 = 0f,
        float deltaZ = 0f, float deltaZ2 = 0f, float deltaSize = 0f, float deltaSize2 = 0f)
    {
        Controls.Add(Tr(new Label
        {
            Font = new Font("Segoe UI", 8.0f),
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, y - 14),
        }, labelKey));

        var first = MakeButton(sym1, x, y, 32, (_, _) => ApplyVrDelta(deltaX, deltaY, deltaZ, deltaSize));
        first.Size = new Size(32, 28);
        var second = MakeButton(sym2, x + 36, y, 32, (_, _) => ApplyVrDelta(deltaX2, deltaY2, deltaZ2, deltaSize2));
        second.Size = new Size(32, 28);
        Controls.Add(first);
        Controls.Add(second);
    }

    /// <summary>
    /// False when the anchor radios were never built.
    /// </summary>
    private bool IsAnchorFixed => _vrAnchorFixed?.Checked ?? false;

    /// <summary>
    /// Only the race_control key selects the race control slots; any other key gets the race radio
    /// ones.
    /// </summary>
    private VrMirrorPlacement GetVrPlacement(string key)
    {
        if (key == "race_control")
            return IsAnchorFixed ? _vrRcFixedPlacement : _vrRcPlacement;
        return IsAnchorFixed ? _vrRrFixedPlacement : _vrRrPlacement;
    }

    /// <summary>Cibles de l'ajustement : <c>true</c> = Race Control, <c>false</c> = Race Radio.</summary>
    private bool[] VrAdjustTargets()
    {
        // Without Both, the single target is Race Control when its radio is checked and Race Radio
        // otherwise, including when the radio does not exist.
        if (!(_vrTargetBoth?.Checked ?? false))
            return new[] { _vrTargetRaceControl?.Checked ?? false };
        return new[] { true, false };
    }

    /// <summary>
    /// Replaces the slot for this mirror and anchor mode and sends it to a running host under its
    /// key. Without a host the value waits in the field until GetVrPlacement reads it.
    /// </summary>
    private void SetVrPlacement(bool isRc, bool isFixed, VrMirrorPlacement placement)
    {
        if (isRc)
        {
            if (isFixed) _vrRcFixedPlacement = placement;
            else _vrRcPlacement = placement;
        }
        else if (isFixed)
        {
            _vrRrFixedPlacement = placement;
        }
        else
        {
            _vrRrPlacement = placement;
        }
        _vrHost?.UpdatePlacement(isRc ? "race_control" : "race_radio", placement);
    }

    /// <summary>
    /// Moves every targeted mirror in the current anchor mode, then saves all placements. The width
    /// is clamped to 0.05..4 m but the positions are not: a width of 3.98 plus 0.05 becomes 4.
    /// </summary>
    private void ApplyVrDelta(float dx, float dy, float dz, float dSize)
    {
        bool isFixed = IsAnchorFixed;
        foreach (var isRc in VrAdjustTargets())
        {
            var current = isRc
                ? (isFixed ? _vrRcFixedPlacement : _vrRcPlacement)
                : (isFixed ? _vrRrFixedPlacement : _vrRrPlacement);
            float width = Math.Clamp(current.WidthMeters + dSize, 0.05f, 4f);
            SetVrPlacement(isRc, isFixed, new VrMirrorPlacement(width, current.ForwardZ + dz, current.UpY + dy, current.RightX + dx, isFixed));
        }
        PersistVrPlacements();
    }

    /// <summary>
    /// Puts back the constructor defaults for each targeted mirror, and only for the current anchor
    /// mode.
    /// </summary>
    private void OnVrResetClicked()
    {
        bool isFixed = IsAnchorFixed;
        foreach (var isRc in VrAdjustTargets())
        {
            var placement = (isRc, isFixed) switch
            {
                (true, false) => new VrMirrorPlacement(0.9f, -1.2f, 0.1f, 0f, false),
                (false, false) => new VrMirrorPlacement(0.7f, -1.2f, -0.1f, 0.3f, false),
                (true, true) => new VrMirrorPlacement(0.9f, -0.8f, 0.1f, 0f, true),
                _ => new VrMirrorPlacement(0.7f, -0.8f, -0.2f, 0f, true),
            };
            SetVrPlacement(isRc, isFixed, placement);
        }
        PersistVrPlacements();
    }

    /// <summary>
    /// Switching anchor raises CheckedChanged on both radios. The one being unchecked returns
    /// early, so the host gets both placements for the new mode once and the mode is saved once.
    /// </summary>
    private void OnVrAnchorChanged(object? sender, EventArgs e)
    {
        if (sender is not RadioButton radio || !radio.Checked) return;
        _vrHost?.UpdatePlacement("race_control", IsAnchorFixed ? _vrRcFixedPlacement : _vrRcPlacement);
        _vrHost?.UpdatePlacement("race_radio", IsAnchorFixed ? _vrRrFixedPlacement : _vrRrPlacement);
        PersistVrPlacements();
    }

    /// <summary>
    /// The value is clamped to 0..100 before it is stored.
    /// </summary>
    private static void PersistBeepVolume(int value)
    {
        try
        {
            var current = ProtectedConfigStore.Load() with { BeepVolume = Math.Clamp(value, 0, 100) };
            ProtectedConfigStore.Save(current);
        }
        catch { /* best-effort */ }
    }

    /// <summary>
    /// Saves all four slots and the anchor mode together, whichever one changed.
    /// </summary>
    private void PersistVrPlacements()
    {
        try
        {
            var current = ProtectedConfigStore.Load() with
            {
                VrRaceControlWidth = _vrRcPlacement.WidthMeters,
                VrRaceControlForwardZ = _vrRcPlacement.ForwardZ,
                VrRaceControlUpY = _vrRcPlacement.UpY,
                VrRaceControlRightX = _vrRcPlacement.RightX,
                VrRaceRadioWidth = _vrRrPlacement.WidthMeters,
                VrRaceRadioForwardZ = _vrRrPlacement.ForwardZ,
                VrRaceRadioUpY = _vrRrPlacement.UpY,
                VrRaceRadioRightX = _vrRrPlacement.RightX,
                VrRaceControlFixedWidth = _vrRcFixedPlacement.WidthMeters,
                VrRaceControlFixedForwardZ = _vrRcFixedPlacement.ForwardZ,
                VrRaceControlFixedUpY = _vrRcFixedPlacement.UpY,
                VrRaceControlFixedRightX = _vrRcFixedPlacement.RightX,
                VrRaceRadioFixedWidth = _vrRrFixedPlacement.WidthMeters,
                VrRaceRadioFixedForwardZ = _vrRrFixedPlacement.ForwardZ,
                VrRaceRadioFixedUpY = _vrRrFixedPlacement.UpY,
                VrRaceRadioFixedRightX = _vrRrFixedPlacement.RightX,
                VrAnchorFixed = IsAnchorFixed,
            };
            ProtectedConfigStore.Save(current);
        }
        catch { /* best-effort */ }
    }

    /// <summary>
    /// Admins get launch, simulate, logs, diagnostic and log-out buttons; everyone else gets
    /// launch, diagnostic and log-out at wider sizes. The auto-start box starts checked only when
    /// both the start flag and WindowsAutoStart agree, and its handler is attached afterwards, so
    /// opening the window changes nothing.
    /// </summary>
    private void BuildActionBar()
    {
        var topDivider = new Guna2Panel
        {
            Location = new Point(20, 640),
            Size = new Size(700, 1),
            FillColor = DorrovikTheme.Divider,
        };
        Controls.Add(topDivider);

        _autoStartCheckbox = Tr(new CheckBox
        {
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 653),
            Checked = AutoStartWithLmu && WindowsAutoStart.IsEnabled(),
        }, "chk_auto_start_windows_lmu");
        _autoStartCheckbox.CheckedChanged += OnAutoStartToggled;
        Controls.Add(_autoStartCheckbox);

        var beepCaption = Tr(new Label
        {
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(360, 653),
        }, "lbl_volume_beep");
        Controls.Add(beepCaption);

        var beepValue = new Label
        {
            Text = SoundService.Volume + "%",
            Font = new Font("Segoe UI", 8.0f),
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(40, 16),
            Location = new Point(540, 654),
            TextAlign = ContentAlignment.MiddleLeft,
        };
        Controls.Add(beepValue);

        var beepTrack = new TrackBar
        {
            Minimum = 0,
            Maximum = 100,
            Value = Math.Clamp(SoundService.Volume, 0, 100),
            TickFrequency = 25,
            Location = new Point(456, 650),
            Size = new Size(82, 30),
            BackColor = DorrovikTheme.Background,
        };
        // Each move applies the beep volume at once and saves it.
        beepTrack.ValueChanged += (_, _) =>
        {
            SoundService.Volume = beepTrack.Value;
            beepValue.Text = beepTrack.Value + "%";
            PersistBeepVolume(beepTrack.Value);
        };
        Controls.Add(beepTrack);

        var testBeep = Tr(MakeButton(Lang.Get("btn_test_beep"), 590, 648, 110, (_, _) => SoundService.PlayRecordBeeps(1)), "btn_test_beep");
        Controls.Add(testBeep);

        var bottomDivider = new Guna2Panel
        {
            Location = new Point(20, 683),
            Size = new Size(700, 1),
            FillColor = DorrovikTheme.Divider,
        };
        Controls.Add(bottomDivider);

        if (PersistedConfigRef?.IsAdmin ?? false)
        {
            Controls.Add(Tr(MakeAccentButton(Lang.Get("btn_launch_lmu"), 20, 698, 150, OnLaunchLmu), "btn_launch_lmu"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_simulate_lap"), 180, 698, 130, OnSimulateAsync), "btn_simulate_lap"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_open_logs"), 320, 698, 110, (_, _) =>
                Process.Start(new ProcessStartInfo { FileName = AppPaths.LogsDirectory, UseShellExecute = true })), "btn_open_logs"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_diagnostic"), 440, 698, 130, OnSendDiagnostic), "btn_diagnostic"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_log_out"), 580, 698, 140, (_, _) => OnLogout()), "btn_log_out"));
        }
        else
        {
            Controls.Add(Tr(MakeAccentButton(Lang.Get("btn_launch_lmu"), 20, 698, 220, OnLaunchLmu), "btn_launch_lmu"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_diagnostic"), 260, 698, 220, OnSendDiagnostic), "btn_diagnostic"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_log_out"), 500, 698, 220, (_, _) => OnLogout()), "btn_log_out"));
        }

        Controls.Add(new Label
        {
            Text = "v" + GetVersion(),
            Font = DorrovikTheme.VersionFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(100, 16),
            Location = new Point(622, 790),
            TextAlign = ContentAlignment.MiddleRight,
        });
    }

    /// <summary>
    /// Does nothing when a process with any of the three names is running. Otherwise it tries the
    /// Steam URI first, then an executable in the detected install folder under either of two file
    /// names. It reports when no install is found or the start fails.
    /// </summary>
    private void OnLaunchLmu(object? sender, EventArgs e)
    {
        var running = Process.GetProcessesByName("LMU")
            .Concat(Process.GetProcessesByName("Le Mans Ultimate"))
            .Concat(Process.GetProcessesByName("LeMansUltimate"))
            .FirstOrDefault();
        if (running is not null)
        {
            // LMU déjà lancé : rien à faire.
            try { _ = running.MainWindowHandle; }
            catch (InvalidOperationException) { /* processus terminé entre-temps */ }
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo { FileName = "steam://rungameid/2399420", UseShellExecute = true });
            return;
        }
        catch (System.ComponentModel.Win32Exception) { /* Steam absent : repli sur l'exécutable */ }
        catch (InvalidOperationException) { /* repli sur l'exécutable */ }

        var lmuPath = LmuInstallDetector.DetectLmuPath();
        if (lmuPath is null)
        {
            MessageBox.Show(this, "Impossible de lancer Le Mans Ultimate :\nni Steam ni l'exécutable ne sont détectés sur ce PC.",
                "GardaBex", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        var exe = Path.Combine(lmuPath, "Le Mans Ultimate.exe");
        if (!File.Exists(exe)) exe = Path.Combine(lmuPath, "LMU.exe");
        try
        {
            Process.Start(new ProcessStartInfo { FileName = exe, WorkingDirectory = lmuPath, UseShellExecute = true });
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            MessageBox.Show(this, "Lancement échoué : " + ex.Message, "GardaBex",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Starts or stops the host to match the box and saves the choice.
    /// </summary>
    private void OnVrOverlaysToggled(object? sender, EventArgs e)
    {
        if (_vrOverlaysCheckbox is null) return;
        bool enabled = _vrOverlaysCheckbox.Checked;
        if (enabled) StartVrHost();
        else StopVrHost();
        PersistVrToggle(enabled);
    }

    private void StartVrHostOnLoad(object? sender, EventArgs e) => StartVrHost();

    /// <summary>
    /// Does nothing when a host already exists. The ActiveChanged handler captures this host and
    /// ignores events from one that has since been replaced; the registry is set now and again on
    /// each activity change. The runtime check is forced to run immediately.
    /// </summary>
    private void StartVrHost()
    {
        if (_vrHost is not null) return;
        var host = new VrHostClient();
        _vrHost = host;
        host.ActiveChanged += (_, _) =>
        {
            try
            {
                BeginInvoke(() =>
                {
                    // Ignore l'événement si l'hôte a déjà été remplacé.
                    if (!ReferenceEquals(_vrHost, host)) return;
                    _overlayManager.SetVrRegistry(host);
                });
            }
            catch (InvalidOperationException) { /* form closed */ }
        };
        host.Start();
        _overlayManager.SetVrRegistry(host);
        // Diag au démarrage : quel runtime OpenXR est actif (les overlays n'existent que dans SteamVR).
        _nextVrRuntimeCheck = DateTimeOffset.MinValue;
        CheckVrRuntime();
    }

    /// <summary>
    /// A runtime that IsSteamVrRuntime rejects is stored as foreign, and each change is logged
    /// once. The popup is shown once per distinct foreign runtime and only while the game is not
    /// running, posted through BeginInvoke.
    /// </summary>
    private void CheckVrRuntime()
    {
        string? active;
        try { active = VrEnvironmentProbe.EffectiveRuntimeName(); }
        catch (Exception ex)
        {
            Serilog.Log.Debug(ex, "VR : lecture du runtime OpenXR impossible.");
            return;
        }
        string? foreign = active is null || VrEnvironmentProbe.IsSteamVrRuntime(active) ? null : active;
        if (!string.Equals(foreign, _vrForeignRuntime, StringComparison.Ordinal))
        {
            if (foreign is null) Serilog.Log.Information("VR : runtime OpenXR actif = {Runtime}.", active ?? "aucun");
            else Serilog.Log.Warning("VR : runtime OpenXR actif = {Runtime} (pas SteamVR) — overlays invisibles en jeu.", foreign);
            _vrForeignRuntime = foreign;
        }
        // Runtime autre que SteamVR, LMU pas encore lancé : popup une fois par runtime différent.
        if (foreign is null || _lmuWatcher.IsLmuRunning || string.Equals(_vrRuntimePopupShownFor, foreign, StringComparison.Ordinal)) return;
        _vrRuntimePopupShownFor = foreign;
        try
        {
            BeginInvoke(() => DorrovikPopup.Show(this, Lang.Get("vr_runtime_popup_title"),
                Lang.Get("vr_runtime_popup_body", foreign), DorrovikPopup.Kind.Warning));
        }
        catch (InvalidOperationException) { /* fenêtre fermée */ }
    }

    /// <summary>
    /// Detaches the manager from the host before disposing it, and clears the foreign runtime so
    /// the status line drops that warning.
    /// </summary>
    private void StopVrHost()
    {
        _overlayManager.SetVrRegistry(null);
        _vrHost?.Dispose();
        _vrHost = null;
        _vrForeignRuntime = null;
    }

    private static void PersistVrToggle(bool enabled)
    {
        try
        {
            var current = ProtectedConfigStore.Load() with { VrOverlaysEnabled = enabled };
            ProtectedConfigStore.Save(current);
        }
        catch { /* best-effort */ }
    }

    /// <summary>
    /// Registers or removes the Windows start entry first, then saves the flag. A failed save
    /// leaves the registration as changed.
    /// </summary>
    private void OnAutoStartToggled(object? sender, EventArgs e)
    {
        if (_autoStartCheckbox is null) return;
        if (_autoStartCheckbox.Checked)
            WindowsAutoStart.Enable();
        else
            WindowsAutoStart.Disable();

        try
        {
            var current = ProtectedConfigStore.Load() with
            {
                AutoStartWithLmu = _autoStartCheckbox.Checked,
            };
            ProtectedConfigStore.Save(current);
        }
        catch { /* best-effort */ }
    }

    /// <summary>
    /// Styling only: the caller attaches the result to Controls. The hover and pressed shades
    /// darken the accent.
    /// </summary>
    private static Guna2Button MakeAccentButton(string text, int x, int y, int width, EventHandler click)
    {
        var btn = new Guna2Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(width, 38),
            Font = new Font("Segoe UI", 9.0f, FontStyle.Bold),
            ForeColor = Color.White,
            FillColor = DorrovikTheme.Accent,
            BorderRadius = 8,
            Animated = true,
            Cursor = Cursors.Hand,
        };
        btn.HoverState.FillColor = Color.FromArgb(220, 25, 58);
        btn.HoverState.ForeColor = Color.White;
        btn.PressedColor = Color.FromArgb(190, 20, 50);
        btn.Click += click;
        return btn;
    }

    /// <summary>
    /// The neutral counterpart of MakeAccentButton; like it, the result is not added to any
    /// container here.
    /// </summary>
    private static Guna2Button MakeButton(string text, int x, int y, int width, EventHandler click)
    {
        var btn = new Guna2Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(width, 38),
            Font = new Font("Segoe UI", 9.0f),
            ForeColor = DorrovikTheme.TextPrimary,
            FillColor = DorrovikTheme.Surface,
            BorderRadius = 8,
            BorderThickness = 1,
            BorderColor = DorrovikTheme.SurfaceBorder,
            Animated = true,
            Cursor = Cursors.Hand,
        };
        btn.HoverState.FillColor = Color.FromArgb(48, 48, 54);
        btn.HoverState.ForeColor = DorrovikTheme.TextPrimary;
        btn.HoverState.BorderColor = DorrovikTheme.TextMuted;
        btn.Click += click;
        return btn;
    }

    /// <summary>
    /// Runs every second on the UI thread, each periodic task gated by its own next-run time. The
    /// order is: bounds save, event auto-check, runtime DLL check every 30 s, OpenXR runtime check
    /// every 10 s while a host runs, delayed probes, display probe every 2 s while the game runs,
    /// live-overlay diagnosis every 30 s and cut-rules re-read. Last, the snapshot drives status,
    /// labels and overlays, and an exception in that part turns the status red.
    /// </summary>
    private async void OnTick(object? sender, EventArgs e)
    {
        PersistWindowBoundsIfNeeded();
        EventAutoTick();
        // Runtime Visual C++ 2013 (msvcr120.dll) : vérifié au plus une fois toutes les 30 s.
        if (DateTimeOffset.UtcNow >= _nextVcRuntimeCheck)
        {
            _nextVcRuntimeCheck = DateTimeOffset.UtcNow.AddSeconds(30);
            try
            {
                // Looks for the DLL in the system directory. On an IO or access error the previous
                // result is kept.
                _vcRuntimeMissing = !File.Exists(Path.Combine(Environment.SystemDirectory, "msvcr120.dll"));
            }
            catch (IOException) { /* on garde la dernière lecture */ }
            catch (UnauthorizedAccessException) { /* on garde la dernière lecture */ }
        }
        // Runtime OpenXR : re-vérifié toutes les 10 s tant que l'hôte VR tourne.
        if (_vrHost is not null && DateTimeOffset.UtcNow >= _nextVrRuntimeCheck)
        {
            _nextVrRuntimeCheck = DateTimeOffset.UtcNow.AddSeconds(10);
            CheckVrRuntime();
        }
        // Sonde runtime OpenXR différée, exécutée en arrière-plan.
        if (_vrProbeAt.HasValue && DateTimeOffset.UtcNow >= _vrProbeAt.Value)
        {
            _vrProbeAt = null;
            var probeReason = _vrProbeReason;
            _ = Task.Run(() => VrEnvironmentProbe.Run(probeReason));
        }
        // Seconde sonde, +120 s après le lancement de LMU.
        if (_vrProbeSecondAt.HasValue && DateTimeOffset.UtcNow >= _vrProbeSecondAt.Value)
        {
            _vrProbeSecondAt = null;
            // The second probe is dropped when the game has already exited by then.
            if (_lmuWatcher.IsLmuRunning)
                _ = Task.Run(() => VrEnvironmentProbe.Run("LMU lancé (+120 s)"));
        }
        // Sonde écran pendant que LMU tourne : mode d'affichage + premier plan.
        if (_lmuWatcher.IsLmuRunning && DateTimeOffset.UtcNow >= _nextDisplayProbe)
        {
            _nextDisplayProbe = DateTimeOffset.UtcNow.AddSeconds(2);
            if (DateTimeOffset.UtcNow >= _nextDisplayConfigRead)
            {
                _nextDisplayConfigRead = DateTimeOffset.UtcNow.AddSeconds(30);
                LmuDisplayModeDetector.ReadConfigured();
            }
            LmuDisplayModeDetector.Probe();
            // Plein écran exclusif confirmé : 3 sondes de suite et plus de 30 s après le lancement du jeu.
            bool exclusiveFs = LmuDisplayModeDetector.EffectiveMode(out _) == LmuDisplayModeDetector.Mode.ExclusiveFullscreen;
            // Example: probes at launch plus 30, 32 and 34 s all report exclusive, so the streak
            // reaches 3 at +34 s and the flag turns on. One probe with another mode resets the
            // streak to 0 and the flag off.
            _exclusiveFsStreak = exclusiveFs ? _exclusiveFsStreak + 1 : 0;
            _lmuExclusiveFullscreen = _exclusiveFsStreak >= 3
                && DateTimeOffset.UtcNow - _lmuLaunchedAt >= TimeSpan.FromSeconds(30);
            bool foreground = LmuDisplayModeDetector.LmuIsForeground;
            // Diagnoses the live overlays only on the switch back to the foreground, not on every
            // probe while the game stays there.
            if (foreground && !_lmuWasForeground && _overlayManager.AreLiveOverlaysOpen)
                _overlayManager.DiagnoseLiveOverlays("LMU repasse au premier plan", forceResetAlreadyVisible: true);
            _lmuWasForeground = foreground;
            if (_lmuExclusiveFullscreen && !_exclusiveFsBalloonShown)
            {
                _exclusiveFsBalloonShown = true;
                try { _trayIcon?.ShowBalloonTip(10000, "GardaBex", Lang.Get("lmu_exclusive_fs_balloon"), ToolTipIcon.Warning); }
                catch (InvalidOperationException) { /* handle pas encore créé */ }
            }
        }
        // Diagnostic des overlays live toutes les 30 s tant qu'ils sont ouverts.
        if (!_overlayManager.AreLiveOverlaysOpen)
            _nextLiveOverlayDiag = DateTimeOffset.UtcNow.AddSeconds(30);
        else if (DateTimeOffset.UtcNow >= _nextLiveOverlayDiag)
        {
            // While no live overlay is open, the time is pushed 30 s ahead on each tick, so the
            // first diagnosis comes 30 s after they open and then every 30 s.
            _nextLiveOverlayDiag = DateTimeOffset.UtcNow.AddSeconds(30);
            _overlayManager.DiagnoseLiveOverlays("périodique 30 s", forceResetAlreadyVisible: true);
        }
        // Relecture des règles de cut : juste après une transition, puis toutes les 60 s tant que LMU tourne.
        if (_localRulesFollowUp is { } followUp && DateTimeOffset.UtcNow >= followUp)
        {
            // A transition sets a follow-up 3 s ahead. When it comes due, the tick time is cleared
            // again, so the rules are read on the next tick, again about 3 s later, and then every
            // 60 s.
            _localRulesFollowUp = null;
            _nextLocalRulesTick = DateTimeOffset.MinValue;
        }
        if (_lmuWatcher.IsLmuRunning && DateTimeOffset.UtcNow >= _nextLocalRulesTick)
        {
            _nextLocalRulesTick = DateTimeOffset.UtcNow.AddSeconds(60);
            LmuLocalApi.Instance.TickAsync();
        }
        try
        {
            var snap = _services.GetRequiredService<ISharedMemoryReader>().TryRead();
            var inSession = snap is not null && snap.PlayerFound;
            var serverName = snap?.ServerName ?? string.Empty;
            // The key is track|session type|server, or null when out of session or the track name
            // is empty. The lap count is -1 out of session.
            LmuLocalApi.Instance.NoteSession(inSession && !string.IsNullOrEmpty(snap!.TrackName)
                ? snap.TrackName + "|" + snap.SessionType + "|" + snap.ServerName
                : null, inSession ? snap!.PlayerTotalLaps : -1);
            // Either change counts as a transition and triggers a re-read; the re-read happens on
            // the next tick, because the rules check above has already run for this one.
            if (inSession != _lastInSession || !string.Equals(serverName, _lastServerName, StringComparison.Ordinal))
            {
                _lastInSession = inSession;
                _lastServerName = serverName;
                _nextLocalRulesTick = DateTimeOffset.MinValue;
                _localRulesFollowUp = DateTimeOffset.UtcNow.AddSeconds(3);
                Serilog.Log.Information("Transition de session (enSession={InSession}, serveur='{Server}') — relecture des règles de cut.", inSession, serverName);
            }

            // No snapshot: the status depends on whether the process is seen. The lax-cuts state
            // is fully reset, so its balloon can show again when data returns.
            if (snap is null)
            {
                if (_lmuWatcher.IsLmuRunning)
                    SetStatus(Lang.Get("status_lmu_running_no_data"), DorrovikTheme.Warning);
                else
                    SetStatus(Lang.Get("status_waiting_lmu"), DorrovikTheme.TextMuted);
                _localSessionLaxCuts = false;
                _laxCutsBalloonShown = false;
                _laxCutsSince = null;
                ClearLiveContext();
            }
            else if (!snap.PlayerFound)
            {
                SetStatus(Lang.Get("status_lmu_detected"), DorrovikTheme.Warning);
                ClearLiveContext();
            }
            else
            {
                // Alerte « cuts permissifs » : affichée seulement si la situation dure au moins 6 s.
                bool laxCutsNow = LmuLocalApi.Instance.CutRules is { } cutsNow
                    && !LmuLocalApi.IsCutRulesAcceptable(cutsNow.Item2);
                if (!laxCutsNow)
                {
                    _laxCutsSince = null;
                }
                else
                {
                    _laxCutsSince ??= DateTimeOffset.UtcNow;
                }
                // Example: lax rules first read at t = 10 s are confirmed on the first tick at or
                // after t = 16 s. A compliant reading before that clears the start time, and
                // nothing is shown.
                bool laxCutsConfirmed = _laxCutsSince is { } since && DateTimeOffset.UtcNow - since >= TimeSpan.FromSeconds(6);
                _localSessionLaxCuts = laxCutsConfirmed;
                if (laxCutsConfirmed && !_laxCutsBalloonShown)
                {
                    _laxCutsBalloonShown = true;
                    Serilog.Log.Warning("Règles de cut non conformes ({Label}) — chronos NON envoyés (Default ou Strict requis).", LmuLocalApi.Instance.CutRules?.Item2);
                    try { _trayIcon?.ShowBalloonTip(8000, "GardaBex", Lang.Get("local_lax_cuts_balloon"), ToolTipIcon.Warning); }
                    catch (InvalidOperationException) { /* handle pas encore créé */ }
                }

                SetStatus(BuildConnectedStatus(snap), DorrovikTheme.Success);
                UpdateLiveContext(snap);

                PushToOverlays(snap);

                // Started without waiting on every tick, with the track, class and model of the
                // current snapshot.
                if (_overlayDataSource is not null)
                    _ = _overlayDataSource.RefreshAsync(snap.TrackName, snap.PlayerVehicleClass, snap.PlayerCarModel, CancellationToken.None);
            }
            await Task.CompletedTask.ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Lecture de la mémoire partagée ou mise à jour des overlays en échec.");
            SetStatus(Lang.Get("status_error_see_logs"), DorrovikTheme.Error);
        }
    }

    /// <summary>
    /// Marshals itself to the UI thread. The flag only shows on the next SetStatus call.
    /// </summary>
    public void UpdateRelayErrorState(bool inError)
    {
        if (InvokeRequired)
        {
            try { BeginInvoke(() => UpdateRelayErrorState(inError)); }
            catch (ObjectDisposedException) { /* fenêtre fermée */ }
            return;
        }
        _relayInError = inError;
    }

    /// <summary>Ligne de statut en session : connecté + session + serveur + règles de cut.</summary>
    private static string BuildConnectedStatus(ScoringSnapshot snap)
    {
        var parts = new List<string> { Lang.Get("status_connected") };

        var sessionName = LmuLocalApi.Instance.SessionName;
        if (!string.IsNullOrEmpty(sessionName)) parts.Add(PrettySessionName(sessionName));

        parts.Add(string.IsNullOrEmpty(snap.ServerName)
            ? "💻 " + Lang.Get("ctx_local_session")
            : "🌐 " + Lang.Get("ctx_online") + " (" + snap.ServerName + ")");

        // The parts are the connected text, the session name when the API knows it, local or
        // online with the server name, and then the cut label or an unknown-cuts note, joined with
        // a middle dot.
        var cuts = LmuLocalApi.Instance.CutRules;
        if (cuts is { } c && !string.IsNullOrEmpty(c.Item2)) parts.Add("Cuts: " + c.Item2);
        else if (snap.PlayerFound) parts.Add(Lang.Get("ctx_cuts_unknown"));

        return string.Join("  ·  ", parts);
    }

    /// <summary>
    /// Prefix match ignoring case, so QUALIFY2 gives the qualify text. Names matching no prefix are
    /// shown as they are.
    /// </summary>
    private static string PrettySessionName(string raw)
    {
        if (raw.StartsWith("PRACTICE", StringComparison.OrdinalIgnoreCase)) return Lang.Get("ctx_practice");
        if (raw.StartsWith("QUAL", StringComparison.OrdinalIgnoreCase)) return Lang.Get("ctx_qualify");
        if (raw.StartsWith("RACE", StringComparison.OrdinalIgnoreCase)) return Lang.Get("ctx_race");
        if (raw.StartsWith("WARMUP", StringComparison.OrdinalIgnoreCase)) return Lang.Get("ctx_warmup");
        return raw; // fallback pour les sessions custom (raw LMU)
    }

    /// <summary>
    /// Appends warnings in a fixed order. Relay error, outdated connector and lax cuts force red;
    /// the missing DLL, confirmed exclusive fullscreen and VR problems turn the line orange only if
    /// it is not already red. Example: a relay error plus a missing DLL shows both warnings in red.
    /// While the game runs, the display mode is added, except exclusive fullscreen, which waits for
    /// confirmation.
    /// </summary>
    private void SetStatus(string text, Color color)
    {
        if (_statusLine is null) return;
        // Relai en erreur : alerte ajoutée au statut courant.
        if (_relayInError)
        {
            text = text + "  ·  ⚠ " + Lang.Get("relay_error_status");
            color = DorrovikTheme.Error;
        }
        // Connector obsolète.
        if (_connectorOutdatedMessage is not null)
        {
            text = text + "  ·  ⚠ " + Lang.Get("outdated_status");
            color = DorrovikTheme.Error;
        }
        // Cuts permissifs en session locale.
        if (_localSessionLaxCuts)
        {
            text = text + "  ·  ⚠ " + Lang.Get("local_lax_cuts_status");
            color = DorrovikTheme.Error;
        }
        if (_vcRuntimeMissing)
        {
            text = text + "  ·  ⚠ " + Lang.Get("vcrt_missing_status");
            if (color != DorrovikTheme.Error) color = DorrovikTheme.Warning;
        }
        if (_lmuWatcher.IsLmuRunning)
        {
            var mode = LmuDisplayModeDetector.EffectiveMode(out var fromConfig);
            var configNote = fromConfig ? " (" + Lang.Get("display_mode_from_config") + ")" : string.Empty;
            switch (mode)
            {
                case LmuDisplayModeDetector.Mode.ExclusiveFullscreen:
                    if (_lmuExclusiveFullscreen)
                    {
                        text = text + "  ·  ⚠ " + Lang.Get("lmu_exclusive_fs_status") + configNote;
                        if (color != DorrovikTheme.Error) color = DorrovikTheme.Warning;
                    }
                    break;
                case LmuDisplayModeDetector.Mode.Borderless:
                    text = text + "  ·  🖥 " + Lang.Get("display_mode_label") + " : " + Lang.Get("display_mode_borderless") + configNote;
                    break;
                case LmuDisplayModeDetector.Mode.Windowed:
                    text = text + "  ·  🖥 " + Lang.Get("display_mode_label") + " : " + Lang.Get("display_mode_windowed") + configNote;
                    break;
                default:
                    text = text + "  ·  🖥 " + Lang.Get("display_mode_label") + " : " + Lang.Get("display_mode_unknown");
                    break;
            }
        }
        if (_vrHost is not null)
        {
            text = text + "  ·  🥽 VR : " + _vrHost.StatusText;
            if (_vrHost.Disabled && color != DorrovikTheme.Error) color = DorrovikTheme.Warning;
            // Runtime OpenXR autre que SteamVR : overlays invisibles dans le casque.
            if (_vrForeignRuntime is not null)
            {
                text += "  ·  ⚠ " + Lang.Get("vr_runtime_status", _vrForeignRuntime);
                if (color != DorrovikTheme.Error) color = DorrovikTheme.Warning;
            }
        }
        _statusLine.Text = text;
        _statusLine.ForeColor = color;
    }

    /// <summary>
    /// A null lap is ignored before marshaling. The lap is counted, the lowest positive time is
    /// kept as personal best, the text is shown and the server-fed overlays are invalidated.
    /// </summary>
    private void OnLapSubmittedFromPipeline(object? sender, CompletedLap lap)
    {
        if (lap is null) return;
        if (InvokeRequired)
        {
            try { BeginInvoke(() => OnLapSubmittedFromPipeline(sender, lap)); }
            catch (InvalidOperationException) { /* fenêtre fermée */ }
            return;
        }

        _acceptedToday++;
        if (lap.LapTimeMs > 0 && lap.LapTimeMs < _personalBestMs) _personalBestMs = lap.LapTimeMs;
        _lastLap.Text = FormatLastLap(lap);
        // Nouveau tour côté serveur : rafraîchir immédiatement les overlays alimentés par le serveur.
        _overlayDataSource?.Invalidate();
    }

    /// <summary>
    /// Runs on the UI thread after re-posting. An abandoned lap takes precedence over any code, and
    /// codes map to grouped keys: sector_zero and sector_sum share one message and one balloon.
    /// </summary>
    private void OnLapNotAcceptedFromPipeline(object? sender, LapNotAcceptedInfo info)
    {
        if (info is null) return;
        if (InvokeRequired)
        {
            try { BeginInvoke(() => OnLapNotAcceptedFromPipeline(sender, info)); }
            catch (InvalidOperationException) { /* fenêtre fermée */ }
            return;
        }

        // Chaque refus est expliqué au pilote, une clé de traduction par motif.
        var refusalKey = info.Abandoned
            ? "lap_refused_abandoned"
            : info.Code switch
            {
                "sector_zero" or "sector_sum" => "lap_refused_sectors",
                "cut_rules_missing" => "lap_refused_cuts_missing",
                "local_cut_rules" => "lap_refused_cuts_rules",
                "lap_too_short" or "lap_too_long" => "lap_refused_duration",
                "lap_too_fast" => "lap_refused_too_fast",
                "unknown_track" => "lap_refused_unknown_track",
                _ => "lap_refused_other",
            };
        var reason = Lang.Get(refusalKey);
        _lastLap.Text = FormatTime(info.LapTimeMs) + "   •   " + info.TrackName + "   •   " + Lang.Get("lap_refused_prefix") + " : " + reason;
        Serilog.Log.Warning("Tour non retenu affiché au pilote : {Time} à {Track} — {Key} ({Code}) {Reason}",
            FormatTime(info.LapTimeMs), info.TrackName, refusalKey, info.Code ?? "-", info.Reason);
        // HashSet.Add returns false for a key already shown, so only the first refusal of each
        // kind gets a balloon.
        if (_lapRefusalBalloonsShown.Add(refusalKey))
        {
            try { _trayIcon?.ShowBalloonTip(8000, "GardaBex", Lang.Get("lap_refused_prefix") + " : " + reason, ToolTipIcon.Warning); }
            catch (InvalidOperationException) { /* handle pas encore créé */ }
        }
    }

    /// <summary>
    /// Sets the translated text and remembers the key, so RefreshLanguageStrings can re-read it
    /// later.
    /// </summary>
    private T Tr<T>(T control, string key) where T : Control
    {
        control.Text = Lang.Get(key);
        _i18nText[control] = key;
        return control;
    }

    /// <summary>
    /// Controls not registered through Tr, such as the overlay toggles and the wheel button, are
    /// refreshed by their own methods after the loop.
    /// </summary>
    private void RefreshLanguageStrings()
    {
        foreach (var (control, key) in _i18nText)
        {
            if (!control.IsDisposed)
                control.Text = Lang.Get(key);
        }
        RefreshToggleStates();
        RefreshWheelBindButtonLabel();
    }

    /// <summary>
    /// The button index is shown 1-based, so index 4 reads as #5, on a green button. Unbound shows
    /// the plain translated label on the surface colour.
    /// </summary>
    private void RefreshWheelBindButtonLabel()
    {
        if (_wheelBindBtn is null || _wheelBindBtn.IsDisposed) return;
        var label = Lang.Get("btn_wheel_bind");
        if (_talkBinding is null)
        {
            _wheelBindBtn.Text = label;
            _wheelBindBtn.FillColor = DorrovikTheme.Surface;
            _wheelBindBtn.ForeColor = DorrovikTheme.TextPrimary;
            return;
        }
        _wheelBindBtn.Text = $"✓ TALK · Bouton #{_talkBinding.ButtonIndex + 1}";
        _wheelBindBtn.FillColor = DorrovikTheme.Success;
        _wheelBindBtn.ForeColor = Color.White;
    }

    /// <summary>
    /// Re-posts itself when needed. A press turns the button orange with the microphone text, and a
    /// release restores the bound label.
    /// </summary>
    private void FlashWheelBindButton(bool active)
    {
        if (_wheelBindBtn is null || _wheelBindBtn.IsDisposed) return;
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => FlashWheelBindButton(active)));
            return;
        }
        if (active)
        {
            _wheelBindBtn.FillColor = DorrovikTheme.Warning;
            _wheelBindBtn.Text = $"🎙\uFE0F APPUI · Bouton #{_talkBinding?.ButtonIndex + 1}";
            return;
        }
        RefreshWheelBindButtonLabel();
    }

    /// <summary>
    /// Sends only the connection flag; the event name and organisation logo are sent empty.
    /// </summary>
    public void UpdateConnectionStatus(bool connected)
    {
        _overlayManager.UpdateConnection(new OverlayConnectionStatus
        {
            Connected = connected,
            EventName = string.Empty,
            OrgLogoUrl = string.Empty,
        });
    }

    private void PushToOverlays(ScoringSnapshot snap)
    {
        // The session best comes from the live snapshot. The personal best comes only from laps
        // reported as submitted, by the pipeline or the simulator. When the last lap equals both,
        // PersonalBest wins. Example: PB 105000 ms, session best 106000 ms, last lap 105000 ms
        // gives PersonalBest. A new track, session type or server, or a new session after leaving
        // one (ClearLiveContext), starts a new session best.
        var sessionKey = snap.TrackName + "|" + snap.SessionType + "|" + snap.ServerName;
        if (!string.Equals(sessionKey, _sessionBestKey, StringComparison.Ordinal)) { _sessionBestKey = sessionKey; _sessionBestMs = int.MaxValue; }
        if (snap.PlayerLastLapMs > 0 && snap.PlayerLastLapMs < _sessionBestMs) _sessionBestMs = snap.PlayerLastLapMs;
        var highlight = snap.PlayerLastLapMs == _personalBestMs
            ? LapHighlight.PersonalBest
            : snap.PlayerLastLapMs == _sessionBestMs
                ? LapHighlight.SessionBest
                : LapHighlight.Normal;
        // The delta, category record and ranking are not computed here and are sent as empty text,
        // a dash or zero.
        _overlayManager.UpdateLiveData(new OverlayLiveData
        {
            PilotName = _pilotName,
            TrackName = snap.TrackName,
            CarClass = snap.PlayerVehicleClass,
            LastLapFormatted = snap.PlayerLastLapMs > 0 ? FormatTime(snap.PlayerLastLapMs) : "—",
            SessionBestFormatted = _sessionBestMs < int.MaxValue ? FormatTime(_sessionBestMs) : "—",
            PersonalBestFormatted = _personalBestMs < int.MaxValue ? FormatTime(_personalBestMs) : "—",
            PersonalDelta = string.Empty,
            DeltaIsImprovement = false,
            CategoryRecordFormatted = "—",
            CategoryRecordPilot = string.Empty,
            CategoryRecordCountryCode = string.Empty,
            LastLapHighlight = highlight,
            RankingPosition = 0,
            RankingTotal = 0,
            PilotCountryCode = _pilotCountryCode,
            PilotTeamLogoUrl = _pilotTeamLogoUrl,
        });
    }

    /// <summary>
    /// Bouton « Simuler un tour » (admin) : construit un tour fictif de 4 à 6 min à partir du snapshot
    /// LMU en cours (circuit, voiture et classe réels) et le soumet au serveur de production, après
    /// confirmation. Permet de vérifier toute la chaîne d'envoi sans attendre la fin d'une session.
    /// </summary>
    private async void OnSimulateAsync(object? sender, EventArgs e)
    {
        // Only a Guna2Button sender runs it. The button stays disabled with a submitting label
        // until the finally block restores its text.
        if (sender is not Guna2Button button) return;
        button.Enabled = false;
        var originalText = button.Text;
        button.Text = "Submitting…";
        try
        {
            var live = _services.GetRequiredService<ISharedMemoryReader>().TryRead();
            if (live is null || !live.PlayerFound)
            {
                MessageBox.Show(
                    "LMU is not running or you are not in a session.\n\nLaunch LMU and enter a session (practice/qualifying) so the simulation\ncan pick up your real car, class and track.",
                    "Simulation — LMU not ready", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var confirm = MessageBox.Show(this,
                "Envoyer un FAUX tour (4 à 6 min) au serveur de PRODUCTION ?\n"
                + $"Circuit : {live.TrackName}\nVoiture : {live.PlayerVehicleName}\n\n"
                + "Il sera enregistré sous votre compte (lap_times / best_times).",
                "Simuler un tour", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;

            var fake = BuildSimulatedLap(live);
            var payloadBuilder = _services.GetRequiredService<LapPayloadBuilder>();
            var apiClient = _services.GetRequiredService<IDorrovikApiClient>();
            SubmitLapRequest request = payloadBuilder.Build(fake);
            var result = await apiClient.SubmitLapAsync(request, CancellationToken.None).ConfigureAwait(true);
            // Success and Duplicate both count as accepted and update the counters. Every result,
            // accepted or not, is then shown in the dialog.
            if (result is SubmitLapResult.Success or SubmitLapResult.Duplicate)
            {
                _acceptedToday++;
                if (fake.LapTimeMs < _personalBestMs) _personalBestMs = fake.LapTimeMs;
                _lastLap.Text = FormatLastLap(fake);
            }
            ShowResultDialog(fake, result);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Simulation failed: " + ex.Message, "Simulation",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            button.Enabled = true;
            button.Text = originalText;
        }
    }

    /// <summary>
    /// Envoi de diagnostic : affiche d'abord le diagnostic local (installation LMU, processus, mémoire
    /// partagée), puis demande une description au pilote (annuler = rien n'est envoyé) avant de poster
    /// le rapport à <c>/v3/diagnostic.php</c>.
    /// </summary>
    private async void OnSendDiagnostic(object? sender, EventArgs e)
    {
        if (sender is not Guna2Button btn) return;

        var diag = LmuInstallDetector.RunDiagnostic();
        var deep = DeepDiagnostic.Run(diag.LmuPath);
        bool gameProcessRunning = deep.RunningExeDir is not null || DiagnosticReportBuilder.IsLmuProcessRunning();
        // Checks whether the named shared-memory mapping exists, for display in the dialog.
        var smm = DiagnosticReportBuilder.MmfExists("$rFactor2SMMP_Scoring$");
        string? description;
        using (var dlg = new DeepDiagnosticForm(diag, deep, gameProcessRunning, smm))
        {
            if (dlg.ShowDialog(this) != DialogResult.Yes) return;
        }
        description = PromptForDescription();
        // Cancel gives null and stops here; an empty description is still sent.
        if (description is null) return;

        var originalText = btn.Text;
        btn.Enabled = false;
        btn.Text = "Envoi…";
        try
        {
            var report = DiagnosticReportBuilder.Build(description, PersistedConfigRef?.PilotName, PersistedConfigRef?.PilotId);
            var json = DiagnosticReportBuilder.Serialize(report);
            var apiBase = PersistedConfigRef?.ApiUrl?.TrimEnd('/') ?? "https://www.race-portal.example/api";
            using var http = ConnectorIdentity.CreateClient(TimeSpan.FromSeconds(30));
            using var msg = new HttpRequestMessage(HttpMethod.Post, $"{apiBase}/v3/diagnostic.php");
            msg.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var apiKey = ProtectedConfigStore.DecryptApiKey(PersistedConfigRef?.EncryptedApiKey);
            if (!string.IsNullOrEmpty(apiKey)) msg.Headers.Add("X-API-Key", apiKey);
            var resp = await http.SendAsync(msg).ConfigureAwait(true);
            // The body is read and discarded. Only the status code decides which popup appears.
            await resp.Content.ReadAsStringAsync().ConfigureAwait(true);
            if (resp.IsSuccessStatusCode)
                DorrovikPopup.Show(this, Lang.Get("diag_sent_title"), Lang.Get("diag_sent_body"), DorrovikPopup.Kind.Info);
            else
                DorrovikPopup.Show(this, Lang.Get("diag_send_failed_title"), Lang.Get("diag_send_failed_body"), DorrovikPopup.Kind.Warning);
        }
        catch (Exception)
        {
            // Best-effort: if it fails the pilote can simply re-send later.
            DorrovikPopup.Show(this, Lang.Get("diag_send_failed_title"), Lang.Get("diag_send_failed_body"), DorrovikPopup.Kind.Error);
        }
        finally
        {
            btn.Enabled = true;
            btn.Text = originalText;
        }
    }

    /// <summary>
    /// Modal (owned by <c>this</c>, so it stays above the main window) prompting the
    /// pilot for a description of the problem. Returns the entered text, or null if
    /// the pilot cancels.
    /// </summary>
    private string? PromptForDescription()
    {
        using var dlg = new Form
        {
            Text = Lang.Get("diag_dialog_title"),
            Size = new Size(520, 320),
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false, MaximizeBox = false,
            BackColor = DorrovikTheme.Background, ForeColor = DorrovikTheme.TextPrimary,
            Icon = AppIcon.Instance,
        };
        var prompt = new Label
        {
            Text = Lang.Get("diag_dialog_prompt"),
            Location = new Point(16, 16), Size = new Size(480, 18),
            BackColor = DorrovikTheme.Background, ForeColor = DorrovikTheme.TextPrimary,
        };
        // AcceptsReturn lets Enter add lines in the box instead of pressing OK. Esc still cancels
        // through CancelButton.
        var box = new TextBox
        {
            Multiline = true, AcceptsReturn = true,
            Location = new Point(16, 38), Size = new Size(480, 180),
            BackColor = DorrovikTheme.Surface, ForeColor = DorrovikTheme.TextPrimary,
            BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 9.0f),
        };
        var ok = new Guna2Button
        {
            Text = Lang.Get("diag_send"),
            Size = new Size(120, 36), Location = new Point(376, 230),
            FillColor = DorrovikTheme.Accent, ForeColor = Color.White,
            BorderRadius = 8, Font = new Font("Segoe UI", 9.0f, FontStyle.Bold),
            Cursor = Cursors.Hand,
        };
        ok.HoverState.FillColor = Color.FromArgb(220, 25, 58);
        ok.HoverState.ForeColor = Color.White;
        ok.Click += (_, _) => { dlg.DialogResult = DialogResult.OK; dlg.Close(); };
        var cancel = new Guna2Button
        {
            Text = Lang.Get("diag_cancel"),
            Size = new Size(110, 36), Location = new Point(256, 230),
            FillColor = DorrovikTheme.Surface, ForeColor = DorrovikTheme.TextPrimary,
            BorderColor = DorrovikTheme.SurfaceBorder, BorderThickness = 1,
            BorderRadius = 8, Font = new Font("Segoe UI", 9.0f),
            Cursor = Cursors.Hand,
        };
        cancel.HoverState.FillColor = Color.FromArgb(48, 48, 54);
        cancel.HoverState.ForeColor = DorrovikTheme.TextPrimary;
        cancel.Click += (_, _) => { dlg.DialogResult = DialogResult.Cancel; dlg.Close(); };
        dlg.Controls.AddRange(new Control[] { prompt, box, ok, cancel });
        dlg.AcceptButton = ok;
        dlg.CancelButton = cancel;

        return dlg.ShowDialog(this) == DialogResult.OK ? box.Text : null;
    }

    /// <summary>
    /// Deleting the config file removes the stored key. A failed delete is ignored, and the window
    /// closes either way.
    /// </summary>
    private void OnLogout()
    {
        var result = MessageBox.Show(
            "Log out and remove the stored API key?",
            "GardaBex",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);
        if (result != DialogResult.Yes) return;

        try { File.Delete(AppPaths.ConfigFile); } catch { /* best effort */ }
        Close();
    }

    /// <summary>
    /// The last-lap line shows time, car, track and a submitted marker, separated by bullets.
    /// </summary>
    private static string FormatLastLap(CompletedLap lap)
        => FormatTime(lap.LapTimeMs) + "   •   " + lap.CarRaw + "   •   " + lap.TrackRaw + "   •   submitted";

    /// <summary>
    /// The lap time is 240000..360000 ms inclusive. Sectors 1 and 2 are each a third plus or minus
    /// 3 s, and sector 3 takes the rest. Example: 300000 with offsets +1200 and -500 gives 101200,
    /// 99500 and 99300. In this range sector 3 never drops below 74000, so the 1000 ms floors never
    /// change a value and the sectors always add up to the lap time.
    /// </summary>
    private static CompletedLap BuildSimulatedLap(ScoringSnapshot live)
    {
        int lapMs = Random.Shared.Next(240_000, 360_001);
        int s1 = lapMs / 3 + Random.Shared.Next(-3000, 3001);
        int s2 = lapMs / 3 + Random.Shared.Next(-3000, 3001);
        int s3 = lapMs - s1 - s2;
        return new CompletedLap
        {
            CapturedAt = DateTimeOffset.UtcNow,
            TrackRaw = live.TrackName,
            CarRaw = live.PlayerVehicleName,
            CarClassRaw = live.PlayerVehicleClass,
            LmuPilotName = live.PlayerDriverName,
            CarModel = live.PlayerCarModel,
            LapTimeMs = lapMs,
            Sector1Ms = Math.Max(1000, s1),
            Sector2Ms = Math.Max(1000, s2),
            Sector3Ms = Math.Max(1000, s3),
            IsOnline = !string.IsNullOrEmpty(live.ServerName),
            SessionType = live.SessionType,
            ServerName = live.ServerName,
            RacePosition = live.PlayerPlace,
            InPit = live.PlayerInPits,
            FuelLiters = live.PlayerFuelLiters,
            FuelCapacity = live.PlayerFuelCapacity,
            TireCompound = live.PlayerTireCompound,
            TireWearFl = live.PlayerTireWearFl,
            TireWearFr = live.PlayerTireWearFr,
            TireWearRl = live.PlayerTireWearRl,
            TireWearRr = live.PlayerTireWearRr,
            AmbientTemp = live.AmbientTemp,
            TrackTemp = live.TrackTemp,
            TcLevel = live.TcLevel,
            AbsLevel = live.AbsLevel,
            StabilityControl = live.StabilityControl,
            AutoShift = live.AutoShift,
            AutoClutch = live.AutoClutch,
        };
    }

    /// <summary>
    /// One dialog per result type, each starting with the same track, car, class and time header. A
    /// result of any other type gets a generic warning.
    /// </summary>
    private static void ShowResultDialog(CompletedLap fake, SubmitLapResult result)
    {
        var header = $"track = {fake.TrackRaw}\ncar   = {fake.CarRaw}\nclass = {fake.CarClassRaw}\ntime  = {FormatTime(fake.LapTimeMs)}\n";
        switch (result)
        {
            case SubmitLapResult.Success ok:
                MessageBox.Show(header + $"\n✔ ACCEPTED by server\nlap_id = {ok.LapId}\n"
                    + $"PB: {ok.IsPersonalBest} | car record: {ok.IsCarRecord} | class record: {ok.IsClassRecord}",
                    "Simulation — accepted", MessageBoxButtons.OK, MessageBoxIcon.Information);
                break;
            case SubmitLapResult.Duplicate dup:
                MessageBox.Show(header + "\n⚠ Server says DUPLICATE (lap_id="
                    + (dup.LapId?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "?") + ").",
                    "Simulation — duplicate", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                break;
            case SubmitLapResult.ValidationRejected rejected:
                MessageBox.Show(header + "\n✘ REJECTED by server: " + rejected.Reason,
                    "Simulation — rejected", MessageBoxButtons.OK, MessageBoxIcon.Error);
                break;
            case SubmitLapResult.TransientFailure failure:
                MessageBox.Show(header + "\n✘ Network/server error: " + failure.Reason + "\nPipeline would retry automatically.",
                    "Simulation — network error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                break;
            default:
                MessageBox.Show(header + "\nUnknown result.", "Simulation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                break;
        }
    }

    /// <summary>
    /// Example: 83456 ms gives minutes 1 and seconds 23.456, shown as 1:23.456 with invariant
    /// formatting.
    /// </summary>
    private static string FormatTime(int ms)
    {
        var minutes = ms / 60000;
        var seconds = (ms % 60000) / 1000.0;
        return FormattableString.Invariant($"{minutes}:{seconds:00.000}");
    }

    /// <summary>
    /// Uses the informational version first, then the assembly version with three parts, then the
    /// fixed text.
    /// </summary>
    internal static string GetVersion()
    {
        // Priorité à la version informationnelle, sinon la version d'assemblée (x.y.z).
        var asm = Assembly.GetExecutingAssembly();
        return asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? asm.GetName().Version?.ToString(3)
            ?? "3.0.0";
    }

    /// <summary>
    /// Static events and the local API's instance event are detached first, so those long-lived
    /// sources stop holding this form. The timer is stopped before the services it uses are
    /// disposed, and the wheel handlers are removed before the service goes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            LapSubmissionPipeline.LapSubmitted -= OnLapSubmittedFromPipeline;
            LapSubmissionPipeline.LapNotAccepted -= OnLapNotAcceptedFromPipeline;
            LmuLocalApi.Instance.CutRulesEnforced -= _onCutRulesEnforced;
            _uiTimer.Stop();
            _uiTimer.Dispose();
            // However the window closed, the watcher stops and the tray icon leaves the tray.
            _lmuWatcher.Dispose();
            _trayIcon?.Dispose();
            _overlayDataSource?.Dispose();
            _overlayManager.Dispose();
            _vrHost?.Dispose();
            if (_wheelInput is not null)
            {
                _wheelInput.ButtonPressed -= OnWheelButtonPressed;
                _wheelInput.ButtonReleased -= OnWheelButtonReleased;
                _wheelInput.Dispose();
                _wheelInput = null;
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Feed settings for the overlay manager and data source. The base address, key and pilot id
    /// are required; the country code and logo address default to empty.
    /// </summary>
    public sealed class OverlayFeedConfig
    {
        public required Uri ApiBase { get; init; }
        public required string ApiKey { get; init; }
        public required int PilotId { get; init; }
        public string PilotCountryCode { get; init; } = string.Empty;
        public string PilotTeamLogoUrl { get; init; } = string.Empty;
    }
}

/*
 * Runs the desktop control window of a sim-racing companion: it lays out every control by hand at
 * fixed pixel positions, polls shared memory once a second to fill the track and car context, and
 * pushes live lap data to an OverlayManager. Overlay toggles and the volume and opacity sliders
 * write through that manager, whose SettingsChanged, RaceEnded and voice-prompt events come back
 * here. A bound wheel button drives push-to-talk recording for voice replies, and several handlers
 * call web endpoints with a decrypted API key. Tray and game-process events show or hide the
 * window, and Dispose unhooks the static lap event and releases every service.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using GardaBex.Api;
using GardaBex.Api.Models;
using GardaBex.App.Input;
using GardaBex.App.Vr;
using GardaBex.Application;
using GardaBex.Overlays;
using GardaBex.Overlays.Windows;
using LapHighlight = GardaBex.Overlays.Windows.LapHighlight;

namespace GardaBex.App;

/// <summary>
/// Holds all UI state in instance fields and expects to run on the UI thread. Handlers that can be
/// raised elsewhere (race end, DC prompt and voice, lap submission, button flash, game launch)
/// first check InvokeRequired and re-enter through Invoke or BeginInvoke before touching controls
/// or shared fields.
/// </summary>
internal sealed class MainForm : Form
{
    /// <summary>
    /// Services are looked up when they are needed rather than cached: OnTick resolves the
    /// shared-memory reader on every tick, and OnSimulateAsync resolves the reader, payload builder
    /// and API client on each click.
    /// </summary>
    private readonly IServiceProvider _services;

    // Feature "Mirrors VR" desactivee temporairement : la section "Reglage VR"
    // (positionnement pilote) n'est pas construite. Le code HUD 2D desktop reste actif.
    private const bool VrFeatureEnabled = false;

    /// <summary>
    /// Never null, because the constructor turns a null argument into an empty string. The header
    /// shows a placeholder for a blank name, and PushToOverlays sends the value unchanged with
    /// every live-data update.
    /// </summary>
    private readonly string _pilotName;
    /// <summary>
    /// Created in the constructor from the stored overlay settings and disposed last among the
    /// overlay objects in Dispose; almost every toggle, slider and event in this form goes through
    /// it.
    /// </summary>
    private readonly OverlayManager _overlayManager;
    /// <summary>
    /// Null when no feed config is passed to the constructor. Every use goes through ?., so
    /// server-side refreshes and invalidations are skipped silently in that case.
    /// </summary>
    private readonly OverlayDataSource? _overlayDataSource;
    /// <summary>
    /// Copied from the feed config, or empty when there is none, and passed unchanged to the
    /// overlays with each live-data push.
    /// </summary>
    private readonly string _pilotCountryCode;
    private readonly string _pilotTeamLogoUrl;
    /// <summary>
    /// Readonly, so it has to be assigned in the constructor; BuildLastLapRow returns it for that
    /// reason, and lap handlers overwrite its Text.
    /// </summary>
    private readonly Label _lastLap;
    /// <summary>
    /// Assigned in BuildLiveOverlaysRow. ApplyEventButtonStyle, UnlockLiveSection and
    /// LockLiveSection check it for null so they stay harmless if called before that.
    /// </summary>
    private Guna.UI2.WinForms.Guna2Button? _eventButton;
    /// <summary>
    /// True only between a successful event-status check and the next lock. The event button reads
    /// it to choose between checking and relocking, and OnRaceEndedFromOverlay ignores race-end
    /// notices while it is false.
    /// </summary>
    private bool _liveSectionUnlocked;
    /// <summary>
    /// These live-context controls are created in BuildLiveContextBar, after field initializers
    /// run, so they are nullable. UpdateLiveContext and ClearLiveContext check each one before use.
    /// </summary>
    private PictureBox? _trackFlag;
    private Label? _trackName;
    private PictureBox? _carLogo;
    private Label? _carName;
    private Label? _statusLine;
    /// <summary>
    /// A WinForms timer raises Tick on the UI thread, so OnTick can update labels and call the
    /// overlay manager directly without marshaling.
    /// </summary>
    private readonly System.Windows.Forms.Timer _uiTimer;
    /// <summary>
    /// Raises game launch and exit events. OnLmuLaunched marshals its window changes with Invoke
    /// when it runs off the UI thread.
    /// </summary>
    private readonly LmuProcessWatcher _lmuWatcher;
    /// <summary>
    /// Created by SetupTrayIcon. It is disposed by the Quit menu item just before Close, and again
    /// in Dispose on any other way of closing.
    /// </summary>
    private NotifyIcon? _trayIcon;
    private CheckBox? _autoStartCheckbox;
    /// <summary>
    /// Read only by OnVrOverlaysToggled, which returns at once while this is null.
    /// </summary>
    private CheckBox? _vrOverlaysCheckbox;
    /// <summary>
    /// Created on the first enable of VR overlays and reused after a stop. All placement calls use
    /// ?., so placement edits still update the fields and the saved config when no service exists.
    /// </summary>
    private VrOverlayService? _vrService;
    /// <summary>
    /// While these target and anchor radio buttons are null, ApplyVrDelta and OnVrResetClicked act
    /// on race radio, and IsAnchorFixed reads false, so the mobile placements are the ones used.
    /// </summary>
    private RadioButton? _vrTargetRaceControl;
    private RadioButton? _vrTargetRaceRadio;
    private RadioButton? _vrAnchorMobile;
    private RadioButton? _vrAnchorFixed;
    /// <summary>
    /// Set to null in Dispose after its handlers are removed; OpenWheelBindingWizard checks for
    /// null and shows a warning instead of opening the wizard.
    /// </summary>
    private WheelInputService? _wheelInput;
    /// <summary>
    /// Parsed from the stored config at startup and replaced by the binding wizard. While it is
    /// null, both wheel handlers return before any flash or recording.
    /// </summary>
    private WheelInputService.DeviceButton? _talkBinding;
    private Guna.UI2.WinForms.Guna2Button? _wheelBindBtn;
    /// <summary>
    /// Counts up from zero for the life of the form: once per lap delivered by the submission
    /// pipeline and once per simulated lap the server accepts or reports as a duplicate.
    /// </summary>
    private int _acceptedToday;
    /// <summary>
    /// Message id of the voice prompt that is waiting for an answer. DcPromptShown sets it and a
    /// finished recording clears it; a wheel press starts recording only while it holds a value.
    /// </summary>
    private int? _pendingDcMessageId;
    /// <summary>
    /// Stops a second StartVoiceRecording call on repeated press events, and lets a release call
    /// StopVoiceRecording only when this form started a recording.
    /// </summary>
    private bool _isRecordingVoice;

    /// <summary>
    /// Maps each overlay kind to its toggle button. RefreshToggleStates repaints every entry; the
    /// two live kinds are added in BuildLiveOverlaysRow and the five streamer kinds in
    /// BuildStreamerOverlaysRow.
    /// </summary>
    private readonly Dictionary<OverlayKind, Guna.UI2.WinForms.Guna2Button> _overlayToggles = new();
    /// <summary>
    /// Controls that are shown together when the live section unlocks and hidden together when it
    /// locks. ApplyLiveSectionVisibility walks this list and skips disposed entries.
    /// </summary>
    private readonly List<Control> _liveSectionControls = new();
    /// <summary>
    /// Control-to-key map filled by Tr. Only controls registered here are re-localized by
    /// RefreshLanguageStrings; the toggle buttons and the wheel-bind button are relabeled by their
    /// own refresh methods instead.
    /// </summary>
    private readonly Dictionary<Control, string> _i18nText = new();
    /// <summary>
    /// Last country code and car brand slug whose image was requested, so the one-second tick
    /// downloads a flag or logo only when it changes. Empty means no image is currently shown.
    /// </summary>
    private string _lastTrackForFlag = string.Empty;
    private string _lastCarForLogo = string.Empty;
    /// <summary>
    /// Default placements in the order width in meters, forward Z, up Y, right X, fixed anchor.
    /// They equal the values OnVrResetClicked restores and are overwritten from the stored config
    /// when one is passed in.
    /// </summary>
    private VrMirrorPlacement _vrRcPlacement = new(0.9f, -1.2f, 0.1f, 0f, false);
    private VrMirrorPlacement _vrRrPlacement = new(0.7f, -1.2f, -0.1f, 0.3f, false);
    private VrMirrorPlacement _vrRcFixedPlacement = new(0.9f, -0.8f, 0.1f, 0f, true);
    private VrMirrorPlacement _vrRrFixedPlacement = new(0.7f, -0.8f, -0.2f, 0f, true);
    /// <summary>
    /// int.MaxValue means no valid lap yet. PushToOverlays shows a dash while it still holds that
    /// value, and any positive lap time is lower, so the first real lap always replaces it.
    /// </summary>
    private int _personalBestMs = int.MaxValue;
    /// <summary>
    /// The session best and the track|session|server key it belongs to. PushToOverlays resets the
    /// best whenever the key changes, and ClearLiveContext nulls the key so that the next
    /// connection starts a fresh best even on an identical key.
    /// </summary>
    private int _sessionBestMs = int.MaxValue;
    private string? _sessionBestKey;

    // The options come in through the constructor: the constructor reads them, and an object
    // initializer would set them only after it ends.
    public MainForm(IServiceProvider services, string pilotName, OverlayFeedConfig? overlayFeed = null,
        PersistedConfig? persistedConfig = null, bool startInTray = false, bool autoStartWithLmu = false,
        bool minimizeToTrayOnLmu = false)
    {
        // The order of startup matters. The settings load before OverlayManager is created,
        // handlers are attached before any overlay can show, and the UI builders run before the
        // stored VR placements and RestoreOverlays, which repaints the toggle buttons. The timer,
        // watcher and tray icon come last, so their first callbacks find every control already
        // built.
        ArgumentNullException.ThrowIfNull(services);
        // The options are stored first because BuildHeader and BuildActionBar read
        // PersistedConfigRef and AutoStartWithLmu while they build the layout.
        StartInTray = startInTray;
        AutoStartWithLmu = autoStartWithLmu;
        MinimizeToTrayOnLmu = minimizeToTrayOnLmu;
        PersistedConfigRef = persistedConfig;
        _services = services;
        _pilotName = pilotName ?? string.Empty;

        // One settings object is loaded. It is handed to OverlayManager, and the SettingsChanged
        // handler below saves that same instance.
        var overlaySettings = OverlaySettingsStore.Load();
        _overlayManager = new OverlayManager(
            overlaySettings,
            NullLogger<OverlayManager>.Instance,
            overlayFeed?.ApiBase,
            overlayFeed?.ApiKey);

        // The data source is only created when a feed is configured; it shares the manager and the
        // feed's API base, key and pilot id.
        _overlayDataSource = overlayFeed is null
            ? null
            : new OverlayDataSource(
                _overlayManager,
                overlayFeed.ApiBase,
                overlayFeed.ApiKey,
                overlayFeed.PilotId);

        _pilotCountryCode = overlayFeed?.PilotCountryCode ?? string.Empty;
        _pilotTeamLogoUrl = overlayFeed?.PilotTeamLogoUrl ?? string.Empty;

        // Chaque changement cote overlay (position, taille, fermeture) est sauvegarde
        // et l'etat des toggles de l'UI est resynchronise.
        _overlayManager.SettingsChanged += (_, _) =>
        {
            // Saves the settings object captured from the constructor, the one handed to
            // OverlayManager, then repaints the toggles so a closed overlay shows as off.
            OverlaySettingsStore.Save(overlaySettings);
            RefreshToggleStates();
        };

        // Course terminee : reverrouille la section "Live overlays".
        _overlayManager.RaceEnded += (_, _) => OnRaceEndedFromOverlay();

        // Un DC a besoin d'une reponse vocale -> on memorise son MessageId.
        _overlayManager.DcPromptShown += (_, mid) => OnDcPromptShownFromOverlay(mid);
        // Enregistrement vocal termine -> envoie l'audio au site.
        _overlayManager.DcVoice += (_, t) => OnDcVoiceFromOverlay(t.Item1, t.Item2, t.Item3);

        // Les tours acceptes par le pipeline d'envoi rafraichissent le dernier tour / meilleur tour.
        LapSubmissionPipeline.LapSubmitted += OnLapSubmittedFromPipeline;

        // Every control below uses absolute coordinates inside this 740 by 820 window, so the
        // border is fixed and maximize is turned off.
        Text = "GardaBex";
        Size = new Size(740, 820);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Icon = AppIcon.Instance;
        // Default WinForms background (0xF0F0F0) bleeds through tooltip gaps and any
        // unstyled holes — set it to the dark palette so the form looks intentional.
        BackColor = DorrovikTheme.Background;
        ForeColor = DorrovikTheme.TextPrimary;
        Font = DorrovikTheme.BodyFont;
        // Avoids the "everything stacked at 0,0" glitch where every panel is
        // momentarily painted before its sibling overlays.
        DoubleBuffered = true;

        // Push-to-talk volant : charge le binding + demarre le service DirectInput.
        var persistedTalkBinding = ProtectedConfigStore.Load();
        // The parsed binding can be null, in which case push-to-talk stays off until the wizard
        // records a button.
        _talkBinding = WheelInputService.DeviceButton.Parse(persistedTalkBinding.DcButtonTalk);
        // Both wheel handlers are attached before Start, so the first presses the service reports
        // already reach them.
        _wheelInput = new WheelInputService();
        _wheelInput.ButtonPressed += OnWheelButtonPressed;
        _wheelInput.ButtonReleased += OnWheelButtonReleased;
        _wheelInput.Start();

        BuildAccentStripe();
        BuildHeader(_pilotName);
        BuildStatusLine();
        BuildLiveContextBar();
        // BuildLastLapRow runs between the live context bar and the overlay rows because each
        // builder places its controls below the previous section's fixed y positions.
        _lastLap = BuildLastLapRow();
        BuildStreamerOverlaysRow();
        BuildLiveOverlaysRow();
        BuildActionBar();

        // Stored placements replace the field defaults only when a config object is passed;
        // without one, the hard-coded defaults from the field initializers stay in force.
        if (PersistedConfigRef is not null)
        {
            _vrRcPlacement = new VrMirrorPlacement(
                PersistedConfigRef.VrRaceControlWidth,
                PersistedConfigRef.VrRaceControlForwardZ,
                PersistedConfigRef.VrRaceControlUpY,
                PersistedConfigRef.VrRaceControlRightX,
                AnchorFixed: false);
            _vrRrPlacement = new VrMirrorPlacement(
                PersistedConfigRef.VrRaceRadioWidth,
                PersistedConfigRef.VrRaceRadioForwardZ,
                PersistedConfigRef.VrRaceRadioUpY,
                PersistedConfigRef.VrRaceRadioRightX,
                AnchorFixed: false);
            _vrRcFixedPlacement = new VrMirrorPlacement(
                PersistedConfigRef.VrRaceControlFixedWidth,
                PersistedConfigRef.VrRaceControlFixedForwardZ,
                PersistedConfigRef.VrRaceControlFixedUpY,
                PersistedConfigRef.VrRaceControlFixedRightX,
                AnchorFixed: true);
            _vrRrFixedPlacement = new VrMirrorPlacement(
                PersistedConfigRef.VrRaceRadioFixedWidth,
                PersistedConfigRef.VrRaceRadioFixedForwardZ,
                PersistedConfigRef.VrRaceRadioFixedUpY,
                PersistedConfigRef.VrRaceRadioFixedRightX,
                AnchorFixed: true);
        }
        // The lambda reads the fields each time it is called, so later nudges, resets and anchor
        // switches are seen without registering the provider again.
        _overlayManager.SetVrPlacementProvider(key => GetVrPlacement(key));
        // Runs after every toggle button exists, because it ends with RefreshToggleStates
        // repainting them to match the overlays it just opened.
        RestoreOverlays();

        // One-second polling of shared memory drives the status line, the live context and the
        // overlay feed.
        _uiTimer = new System.Windows.Forms.Timer { Interval = 1000 };
        _uiTimer.Tick += OnTick;
        _uiTimer.Start();

        // The watcher is created with 3000 as its constructor argument, and both handlers are
        // attached before Start.
        _lmuWatcher = new LmuProcessWatcher(3000);
        _lmuWatcher.LmuLaunched += OnLmuLaunched;
        _lmuWatcher.LmuExited += OnLmuExited;
        _lmuWatcher.Start();

        SetupTrayIcon();

        if (StartInTray)
        {
            // Cache le form au premier affichage (apres que le constructeur est termine)
            // pour eviter le clignotement ou l'etat semi-visible.
            Load += (_, _) =>
            {
                // Clearing ShowInTaskbar together with Hide leaves only the tray icon;
                // ShowFromTray sets both back.
                Hide();
                ShowInTaskbar = false;
                try
                {
                    // The balloon is skipped when the tray icon is null; a disposal race during
                    // teardown is swallowed.
                    _trayIcon?.ShowBalloonTip(
                        timeout: 4000,
                        tipTitle: "GardaBex",
                        tipText: "Lancé en arrière-plan (auto-start LMU). Double-clic sur l'icône DORROVIK dans la barre système pour ouvrir.",
                        tipIcon: ToolTipIcon.Info);
                }
                catch (ObjectDisposedException) { /* balloon shown during teardown */ }
            };
        }
    }

    /// <summary>
    /// Hides the window and its taskbar button, then shows a short balloon when the tray icon
    /// exists. OnLmuLaunched calls it when MinimizeToTrayOnLmu is set and StartInTray is not.
    /// </summary>
    private void HideToTray()
    {
        Hide();
        ShowInTaskbar = false;
        if (_trayIcon is not null)
        {
            try
            {
                _trayIcon.ShowBalloonTip(
                    timeout: 2500,
                    tipTitle: "GardaBex",
                    tipText: "Reduit dans la barre systeme. Double-clic pour rouvrir.",
                    tipIcon: ToolTipIcon.Info);
            }
            catch (ObjectDisposedException) { /* balloon shown during teardown */ }
        }
    }

    /// <summary>
    /// Builds the tray menu with an open item, a separator and a quit item, plus a double-click
    /// handler that also reopens the window. The icon starts visible with a waiting tooltip that
    /// the game-process handlers later switch.
    /// </summary>
    private void SetupTrayIcon()
    {
        var contextMenu = new ContextMenuStrip();
        contextMenu.Items.Add("Ouvrir GardaBex", null, (_, _) => ShowFromTray());
        contextMenu.Items.Add(new ToolStripSeparator());
        contextMenu.Items.Add("Quitter", null, (_, _) =>
        {
            // The icon is disposed before Close so it leaves the tray at once; Dispose later
            // disposes it again as part of normal teardown.
            _trayIcon?.Dispose();
            Close();
        });

        _trayIcon = new NotifyIcon
        {
            Icon = AppIcon.Instance,
            Visible = true,
            Text = "GardaBex (attente LMU)",
            ContextMenuStrip = contextMenu,
        };
        _trayIcon.DoubleClick += (_, _) => ShowFromTray();
    }

    /// <summary>
    /// Restores the window state after Show so a minimized window comes back at its normal size,
    /// then Activate and BringToFront give it focus and put it on top.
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
    /// Runs on each launch event: it updates the tray tooltip, plays the ready sound, then either
    /// shows or hides the window. StartInTray wins over MinimizeToTrayOnLmu, so with both true the
    /// window is shown and the early return skips hiding.
    /// </summary>
    private void OnLmuLaunched(object? sender, EventArgs e)
    {
        if (_trayIcon is not null)
        {
            _trayIcon.Text = "GardaBex (LMU détecté)";
        }

        SoundService.PlayReadySound();

        if (StartInTray)
        {
            // Invoke is synchronous here, so the window is shown before the handler returns to the
            // caller.
            if (InvokeRequired) Invoke(new Action(ShowFromTray));
            else ShowFromTray();
            return;
        }
        if (MinimizeToTrayOnLmu)
        {
            if (InvokeRequired) Invoke(new Action(HideToTray));
            else HideToTray();
        }
    }

    /// <summary>
    /// Only the tray tooltip goes back to waiting; the window stays however the user left it.
    /// </summary>
    private void OnLmuExited(object? sender, EventArgs e)
    {
        if (_trayIcon is not null)
        {
            _trayIcon.Text = "GardaBex (attente LMU)";
        }
    }

    /// <summary>
    /// These four values are read-only and set once by the constructor from its arguments.
    /// </summary>
    public bool StartInTray { get; }
    public bool AutoStartWithLmu { get; }
    public bool MinimizeToTrayOnLmu { get; }
    public PersistedConfig? PersistedConfigRef { get; }

    /// <summary>
    /// The stripe takes the form's width at build time, and the left and right anchors keep it
    /// spanning the top edge if the width ever changes.
    /// </summary>
    private void BuildAccentStripe()
    {
        var stripe = new Guna.UI2.WinForms.Guna2Panel
        {
            Location = new Point(0, 0),
            Size = new Size(Width, 3),
            FillColor = DorrovikTheme.Accent,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
        };
        Controls.Add(stripe);
    }

    /// <summary>
    /// Lays out the header left to right with a running x position that starts at 76, just past the
    /// 44-pixel avatar. Each later element moves it by its measured text width or its fixed image
    /// size, so long translated text pushes the next element right instead of overlapping it.
    /// </summary>
    private void BuildHeader(string pilotName)
    {
        // Avatar circulaire avec l'icone de l'application.
        var avatar = new Guna.UI2.WinForms.Guna2CirclePictureBox
        {
            Size = new Size(44, 44),
            Location = new Point(20, 22),
            SizeMode = PictureBoxSizeMode.Zoom,
            Image = AppIcon.Instance?.ToBitmap(),
        };
        Controls.Add(avatar);

        var title = new Label
        {
            Text = "GARDABEX",
            Font = DorrovikTheme.TitleFont,
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,  // explicit so ToolTip can't bleed through
            AutoSize = true,
            Location = new Point(76, 22),
        };
        Controls.Add(title);

        // Version aligned on title baseline (smaller font, gray).
        var version = new Label
        {
            Text = "v" + GetVersion(),
            Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
        };
        // The version label is placed 8 pixels past the title's measured width and 8 pixels lower,
        // which lines its smaller font up with the title.
        version.Location = new Point(title.Location.X + TextRenderer.MeasureText(title.Text, title.Font).Width + 8,
                                     title.Location.Y + 8);
        Controls.Add(version);

        // Bouton langue a droite du header : au clic, ouvre le popup de choix de langue.
        var langBtn = new PictureBox
        {
            Size = new Size(28, 18),
            SizeMode = PictureBoxSizeMode.Zoom,
            BackColor = DorrovikTheme.Background,
            Cursor = Cursors.Hand,
            Location = new Point(Width - 60, 30),
            BorderStyle = BorderStyle.FixedSingle,
        };
        // The code falls back to "fr" when the current language has no entry in the flag map, so
        // some flag is always requested.
        string currentLang = Lang.CurrentLanguage;
        string currentCode = Lang.LanguageFlags.TryGetValue(currentLang, out string? cc) ? cc : "fr";
        // The tooltip object is not stored; it lives as long as the control it is attached to.
        new System.Windows.Forms.ToolTip().SetToolTip(langBtn, "Langue / Language");
        // The popup is modal. The language changes only on OK with a non-empty choice, and the
        // using disposes the popup once the click handler returns.
        langBtn.Click += (_, _) =>
        {
            using var popup = new LanguagePopupForm(Lang.CurrentLanguage);
            var result = popup.ShowDialog(this);
            if (result == DialogResult.OK && !string.IsNullOrEmpty(popup.ChosenLanguage))
            {
                ApplyLanguageChange(popup.ChosenLanguage, langBtn);
            }
        };
        Controls.Add(langBtn);
        // The download is discarded and runs on its own, setting the image when it arrives or
        // leaving the box empty on failure.
        _ = LoadCountryFlagAsync(langBtn, currentCode);

        string safeName = string.IsNullOrWhiteSpace(pilotName) ? "(no pilot)" : pilotName;
        int x = 76;

        var connectedAs = Tr(new Label
        {
            Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, 52),
        }, "connected_as");
        Controls.Add(connectedAs);
        // The cursor moves past the caption's measured width plus a 4-pixel gap before the
        // optional flag.
        x += TextRenderer.MeasureText(connectedAs.Text, DorrovikTheme.SubtitleFont).Width + 4;

        // Mini-drapeau nationalite pilote (code ISO-2).
        string? nat = PersistedConfigRef?.Nationality;
        // The nationality needs at least two characters. It is trimmed and lowercased for the flag
        // address, so " FR" becomes "fr".
        if (!string.IsNullOrWhiteSpace(nat) && nat.Length >= 2)
        {
            var pilotFlag = new PictureBox
            {
                Size = new Size(22, 14),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = DorrovikTheme.Background,
                Location = new Point(x, 54),
            };
            Controls.Add(pilotFlag);
            _ = LoadPilotImageAsync(pilotFlag, $"https://flagcdn.com/w40/{nat.Trim().ToLowerInvariant()}.png");
            // 26 is the 22-pixel flag plus a 4-pixel gap.
            x += 26;
        }

        // Nom pilote en gras.
        var nameFont = new Font("Segoe UI", 9f, FontStyle.Bold);
        var pilotNameLabel = new Label
        {
            Text = safeName,
            Font = nameFont,
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, 52),
        };
        Controls.Add(pilotNameLabel);
        // The name's measured width plus a 10-pixel gap places the team logo after it.
        x += TextRenderer.MeasureText(safeName, nameFont).Width + 10;

        // Logo de team pilote.
        string teamLogo = PersistedConfigRef?.TeamLogo ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(teamLogo))
        {
            // Absolute http or https values are used as they are. Anything else is treated as a
            // site-relative path: leading slashes are stripped and the path is joined to the
            // portal base, so "/img/x.png" and "img/x.png" give the same address.
            string teamLogoUrl = teamLogo.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? teamLogo
                : "https://www.simrace-portal.example/" + teamLogo.TrimStart('/');
            var teamPic = new PictureBox
            {
                Size = new Size(20, 20),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = DorrovikTheme.Background,
                Location = new Point(x, 49),
            };
            Controls.Add(teamPic);
            _ = LoadPilotImageAsync(teamPic, teamLogoUrl);
        }

        // Horizontal divider under the header.
        var headerBottom = new Guna.UI2.WinForms.Guna2Panel
        {
            Location = new Point(20, 84),
            Size = new Size(700, 1),
            FillColor = DorrovikTheme.Divider,
        };
        Controls.Add(headerBottom);
    }

    /// <summary>
    /// Returns the first brand in _carBrands whose name starts the model string or appears in it as
    /// a whole word bounded by a space on one side, ignoring case. Array order decides ties, so
    /// "Mercedes-AMG GT3" matches the "Mercedes-AMG" entry before plain "Mercedes". It returns null
    /// for blank input or when no entry matches.
    /// </summary>
    private static (string Name, string Slug)? ExtractBrand(string? carModel)
    {
        if (string.IsNullOrWhiteSpace(carModel)) return null;
        foreach (var (name, slug) in _carBrands)
        {
            if (carModel.StartsWith(name, StringComparison.OrdinalIgnoreCase) ||
                carModel.Contains(" " + name, StringComparison.OrdinalIgnoreCase) ||
                carModel.Contains(name + " ", StringComparison.OrdinalIgnoreCase))
                return (name, slug);
        }
        return null;
    }

    /// <summary>
    /// Returns the country code of the first key in the map found anywhere inside the track name,
    /// ignoring case. For example "Circuit de Spa-Francorchamps" contains "Spa" and gives "be".
    /// Blank or unmatched names give null, which hides the flag.
    /// </summary>
    private static string? FindTrackCountry(string? trackName)
    {
        if (string.IsNullOrWhiteSpace(trackName)) return null;
        foreach (var (key, country) in _trackCountries)
        {
            if (trackName.Contains(key, StringComparison.OrdinalIgnoreCase))
                return country;
        }
        return null;
    }

    /// <summary>
    /// Called on every tick while the player is found. It updates text on each call but requests a
    /// new image only when the country code or brand slug differs from the cached one.
    /// </summary>
    private void UpdateLiveContext(GardaBex.SharedMemory.ScoringSnapshot snap)
    {
        if (_trackName is not null)
        {
            _trackName.Text = string.IsNullOrWhiteSpace(snap.TrackName) ? "—" : snap.TrackName;
        }
        string country = FindTrackCountry(snap.TrackName) ?? string.Empty;
        if (_trackFlag is not null)
        {
            if (!string.IsNullOrEmpty(country))
            {
                _trackFlag.Visible = true;
                // The track name shifts from x 22 to x 50 to clear the 22-pixel flag drawn at x
                // 22, and shifts back when there is no flag.
                if (_trackName is not null) _trackName.Location = new Point(50, _trackName.Location.Y);
                // Ordinal comparison against the cache means a track that stays the same across
                // ticks costs no further downloads.
                if (!string.Equals(_lastTrackForFlag, country, StringComparison.Ordinal))
                {
                    _lastTrackForFlag = country;
                    _ = LoadPilotImageAsync(_trackFlag, $"https://flagcdn.com/w40/{country}.png");
                }
            }
            else
            {
                _trackFlag.Visible = false;
                if (_trackName is not null) _trackName.Location = new Point(22, _trackName.Location.Y);
                _lastTrackForFlag = string.Empty;
            }
        }

        // The car model is preferred; the vehicle name is the fallback when the model is blank,
        // and the brand is then looked up in whichever string was chosen.
        string carStr = !string.IsNullOrWhiteSpace(snap.PlayerCarModel) ? snap.PlayerCarModel! : snap.PlayerVehicleName;
        if (_carName is not null)
        {
            _carName.Text = string.IsNullOrWhiteSpace(carStr) ? "—" : carStr;
        }
        var brand = ExtractBrand(carStr);
        if (_carLogo is not null)
        {
            if (brand.HasValue)
            {
                _carLogo.Visible = true;
                // The car name moves from x 370 to x 404 to clear the 28-pixel logo and returns to
                // 370 without one.
                if (_carName is not null) _carName.Location = new Point(404, _carName.Location.Y);
                if (!string.Equals(_lastCarForLogo, brand.Value.Slug, StringComparison.Ordinal))
                {
                    _lastCarForLogo = brand.Value.Slug;
                    _ = LoadPilotImageAsync(_carLogo, $"https://www.simrace-portal.example/logos/{brand.Value.Slug}.png");
                }
            }
            else
            {
                _carLogo.Visible = false;
                if (_carName is not null) _carName.Location = new Point(370, _carName.Location.Y);
                _lastCarForLogo = string.Empty;
            }
        }
    }

    /// <summary>
    /// Resets the bar to dashes at the original x positions and clears both image caches, so the
    /// same flag and logo are fetched again on the next connection.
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

    /// <summary>
    /// Builds a flag image address from a two-letter code and reuses the generic image loader.
    /// </summary>
    private static Task LoadCountryFlagAsync(PictureBox target, string country)
    {
        var url = $"https://flagcdn.com/w40/{country}.png";
        return LoadPilotImageAsync(target, url);
    }

    /// <summary>
    /// Switches the language, reloads the header flag only when the new language has a known code,
    /// saves the choice, then relabels every tracked control. A failure while saving is ignored, so
    /// the change still applies for this session.
    /// </summary>
    private void ApplyLanguageChange(string newLang, PictureBox langBtn)
    {
        Lang.SetLanguage(newLang);
        if (Lang.LanguageFlags.TryGetValue(newLang, out string? cc))
        {
            _ = LoadCountryFlagAsync(langBtn, cc);
        }
        try
        {
            var cfg = ProtectedConfigStore.Load();
            // The with expression copies the loaded config and replaces only Language before
            // saving, so the other stored fields are kept.
            ProtectedConfigStore.Save(cfg with { Language = newLang });
        }
        catch { /* not a blocker */ }
        RefreshLanguageStrings();
    }

    /// <summary>
    /// Downloads an image and assigns it to a picture box. Any failure, including the 5-second
    /// timeout, an HTTP error or unreadable image bytes, leaves the box as it was without a
    /// message.
    /// </summary>
    private static async Task LoadPilotImageAsync(PictureBox target, string url)
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            // ConfigureAwait(false) lets decoding run off the UI thread, which is why the
            // assignment below goes through BeginInvoke.
            byte[] bytes = await http.GetByteArrayAsync(url).ConfigureAwait(false);
            // GDI+ reads an image from its stream for as long as it lives, so a Bitmap copy is kept.
            using var ms = new MemoryStream(bytes);
            using var src = Image.FromStream(ms);
            var img = new Bitmap(src);
            // BeginInvoke needs a window handle, so a control that is disposed or has no handle
            // yet gets no image and the download is dropped.
            if (target.IsDisposed || !target.IsHandleCreated) return;
            target.BeginInvoke(new Action(() =>
            {
                // Disposal is checked again on the UI thread because the control may have been
                // disposed between the queueing and this callback.
                if (!target.IsDisposed) target.Image = img;
            }));
        }
        catch { /* image unavailable, silent */ }
    }

    /// <summary>
    /// Creates the status label with the waiting text; SetStatus later changes its text and color
    /// on each tick.
    /// </summary>
    private void BuildStatusLine()
    {
        _statusLine = new Label
        {
            Text = Lang.Get("status_waiting_lmu"),
            Font = new Font("Segoe UI", 9f, FontStyle.Italic),
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(700, 20),
            Location = new Point(22, 95),
        };
        Controls.Add(_statusLine);
    }

    /// <summary>
    /// Builds the circuit and car captions, their hidden image boxes and the two name labels. The x
    /// positions 22 and 370 are the resting positions that UpdateLiveContext and ClearLiveContext
    /// move the labels back to.
    /// </summary>
    private void BuildLiveContextBar()
    {
        // Section title
        var section = Tr(new Label
        {
            Font = DorrovikTheme.CardCaptionFont,
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 130),
        }, "section_circuit");
        Controls.Add(section);

        // Track flag + name (single line, circuit name only).
        _trackFlag = new PictureBox
        {
            Size = new Size(22, 14),
            SizeMode = PictureBoxSizeMode.Zoom,
            BackColor = DorrovikTheme.Background,
            Location = new Point(22, 150),
            Visible = false,
        };
        Controls.Add(_trackFlag);

        _trackName = new Label
        {
            Text = "—",
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(310, 22),
            Location = new Point(22, 148),
        };
        Controls.Add(_trackName);

        // Car logo + name.
        var carSection = Tr(new Label
        {
            Font = DorrovikTheme.CardCaptionFont,
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(370, 130),
        }, "section_car");
        Controls.Add(carSection);

        _carLogo = new PictureBox
        {
            Size = new Size(28, 22),
            SizeMode = PictureBoxSizeMode.Zoom,
            BackColor = DorrovikTheme.Background,
            Location = new Point(370, 146),
            Visible = false,
        };
        Controls.Add(_carLogo);

        _carName = new Label
        {
            Text = "—",
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(330, 22),
            Location = new Point(370, 148),
        };
        Controls.Add(_carName);
    }

    /// <summary>
    /// Adds the position-overlays caption and an edit-mode checkbox whose state is passed straight
    /// to the overlay manager on every change.
    /// </summary>
    private Label BuildLastLapRow()
    {
        // Tight gap under the live context section. Section caption + checkbox stay;
        // the standalone Last lap line is gone — _lastLap is kept as an invisible
        // label only because OnLapSubmittedFromPipeline still writes its text.
        var section = Tr(new Label
        {
            Font = DorrovikTheme.CardCaptionFont,
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 178),
        }, "section_position_overlays");
        Controls.Add(section);

        var chkEdit = Tr(new CheckBox
        {
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = Color.FromArgb(255, 200, 100),
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 200),
        }, "chk_position_overlays");
        chkEdit.CheckedChanged += (_, _) => _overlayManager.SetEditMode(chkEdit.Checked);
        Controls.Add(chkEdit);

        // Returned unparented; its text is never shown.
        return new Label { Visible = false };
    }

    /// <summary>
    /// Places five toggles 140 pixels apart starting at x 20, with an opacity slider under each at
    /// the same x, and records each toggle under its overlay kind for RefreshToggleStates.
    /// </summary>
    private void BuildStreamerOverlaysRow()
    {
        var divider = new Guna.UI2.WinForms.Guna2Panel
        {
            Location = new Point(20, 230),
            Size = new Size(700, 3),
            FillColor = DorrovikTheme.Accent,
        };
        Controls.Add(divider);

        var caption = Tr(new Label
        {
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 242),
        }, "section_streamer_overlays");
        Controls.Add(caption);

        _overlayToggles[OverlayKind.Pilot] = AddToggle(Lang.Get("btn_pilot"), 20, 264, OverlayKind.Pilot);
        _overlayToggles[OverlayKind.BestTimes] = AddToggle(Lang.Get("btn_best_times"), 160, 264, OverlayKind.BestTimes);
        _overlayToggles[OverlayKind.Career] = AddToggle(Lang.Get("btn_career"), 300, 264, OverlayKind.Career);
        _overlayToggles[OverlayKind.DeltaCover] = AddToggle(Lang.Get("btn_delta_cover"), 440, 264, OverlayKind.DeltaCover);
        _overlayToggles[OverlayKind.Connection] = AddToggle(Lang.Get("btn_connection"), 580, 264, OverlayKind.Connection);

        AddOpacitySlider(OverlayKind.Pilot, 20, 312);
        AddOpacitySlider(OverlayKind.BestTimes, 160, 312);
        AddOpacitySlider(OverlayKind.Career, 300, 312);
        AddOpacitySlider(OverlayKind.DeltaCover, 440, 312);
        AddOpacitySlider(OverlayKind.Connection, 580, 312);
    }

    /// <summary>
    /// Builds the event button, the two live toggles, the test button, the two volume sliders and
    /// the wheel-bind button. Everything except the event button is added to the live-section list
    /// and starts hidden.
    /// </summary>
    private void BuildLiveOverlaysRow()
    {
        var divider = new Guna.UI2.WinForms.Guna2Panel
        {
            Location = new Point(20, 360),
            Size = new Size(700, 3),
            FillColor = DorrovikTheme.Accent,
        };
        Controls.Add(divider);

        var caption = Tr(new Label
        {
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 372),
        }, "section_live_overlays");
        Controls.Add(caption);

        // EVENT unlock button — gates the Live overlays. Surface sombre tant que verrouille ;
        // passe en accent quand /v3/event_status.php confirme l'enregistrement pilote.
        _eventButton = MakeButton(Lang.Get("btn_event_locked"), 180, 394, 380, OnEventButtonClickAsync);
        _eventButton.Height = 40;
        ApplyEventButtonStyle(unlocked: false);
        Controls.Add(_eventButton);

        // Live overlays toggles : caches et bloques tant que EVENT n'est pas deverrouille.
        var rcToggle = AddToggle(Lang.Get("btn_race_control"), 20, 448, OverlayKind.RaceControl);
        var radioToggle = AddToggle(Lang.Get("btn_race_radio"), 160, 448, OverlayKind.RaceRadio);
        _overlayToggles[OverlayKind.RaceControl] = rcToggle;
        _overlayToggles[OverlayKind.RaceRadio] = radioToggle;
        _liveSectionControls.Add(rcToggle);
        _liveSectionControls.Add(radioToggle);

        // Bouton "Test overlays" : lance la sequence de test des overlays.
        Guna.UI2.WinForms.Guna2Button testBtn = null!;
        testBtn = Tr(MakeButton(Lang.Get("btn_test_overlays"), 300, 448, 270, (_, _) =>
        {
            _overlayManager.RunTestSequence();
            if (testBtn is not null)
            {
                // After RunTestSequence the label reflects IsTestSequenceActive, so the button
                // reads as active while the sequence runs.
                testBtn.Text = _overlayManager.IsTestSequenceActive
                    ? Lang.Get("btn_test_overlays_active")
                    : Lang.Get("btn_test_overlays");
            }
        }), "btn_test_overlays");
        Controls.Add(testBtn);
        _liveSectionControls.Add(testBtn);

        // Volume Race control / Race radio.
        AddVolumeSlider(OverlayKind.RaceControl, 20, 500, "lbl_volume_race_control", trackChildren: true);
        AddVolumeSlider(OverlayKind.RaceRadio, 380, 500, "lbl_volume_race_radio", trackChildren: true);

        // Bouton binding volant push-to-talk.
        _wheelBindBtn = MakeButton(Lang.Get("btn_wheel_bind"), 20, 560, 550, (_, _) =>
        {
            OpenWheelBindingWizard();
        });
        Controls.Add(_wheelBindBtn);
        _liveSectionControls.Add(_wheelBindBtn);
        // Sets the initial label from the binding loaded in the constructor.
        RefreshWheelBindButtonLabel();

        // Etat initial : verrouille. Le bouton deverrouille "Live overlays" quand EVENT correspond.
        ApplyLiveSectionVisibility(unlocked: false);
    }

    /// <summary>
    /// Sets the fill, text, border and hover colors for the locked or unlocked look. It returns
    /// early on the unlocked branch so the locked colors below only apply when locked.
    /// </summary>
    private void ApplyEventButtonStyle(bool unlocked)
    {
        if (_eventButton is null) return;
        if (unlocked)
        {
            _eventButton.FillColor = DorrovikTheme.Accent;
            _eventButton.ForeColor = Color.White;
            _eventButton.BorderColor = DorrovikTheme.Accent;
            _eventButton.HoverState.FillColor = Color.FromArgb(220, 25, 58);
            _eventButton.HoverState.ForeColor = Color.White;
            _eventButton.HoverState.BorderColor = DorrovikTheme.Accent;
            return;
        }
        // Etat verrouille : surface sombre + bordure discrete.
        _eventButton.FillColor = DorrovikTheme.Surface;
        _eventButton.ForeColor = DorrovikTheme.TextMuted;
        _eventButton.BorderColor = DorrovikTheme.SurfaceBorder;
        _eventButton.HoverState.FillColor = Color.FromArgb(48, 48, 54);
        _eventButton.HoverState.ForeColor = DorrovikTheme.TextPrimary;
        _eventButton.HoverState.BorderColor = DorrovikTheme.TextMuted;
    }

    /// <summary>
    /// Sets Visible on every tracked control and skips disposed ones, so the method can run during
    /// teardown without throwing.
    /// </summary>
    private void ApplyLiveSectionVisibility(bool unlocked)
    {
        foreach (var ctrl in _liveSectionControls)
        {
            if (ctrl.IsDisposed) continue;
            ctrl.Visible = unlocked;
        }
    }

    /// <summary>
    /// Enables or disables only the race-control and race-radio toggles, and only when they exist
    /// and are not disposed.
    /// </summary>
    private void SetLiveOverlayTogglesEnabled(bool enabled)
    {
        if (_overlayToggles.TryGetValue(OverlayKind.RaceControl, out var rcBtn) && !rcBtn.IsDisposed)
        {
            rcBtn.Enabled = enabled;
        }
        if (_overlayToggles.TryGetValue(OverlayKind.RaceRadio, out var radioBtn) && !radioBtn.IsDisposed)
        {
            radioBtn.Enabled = enabled;
        }
    }

    /// <summary>
    /// A click while unlocked relocks without any request. Otherwise the button is disabled and
    /// shows a checking label during the request. A failed status, a missing or false "registered"
    /// value, or any exception keeps the section locked and shows a message; only a true value
    /// unlocks it.
    /// </summary>
    private async void OnEventButtonClickAsync(object? sender, EventArgs e)
    {
        // Si deja deverrouille, le clic verrouille a nouveau (toggle simple).
        if (_liveSectionUnlocked)
        {
            LockLiveSection(reason: "manual");
            return;
        }

        if (_eventButton is null) return;
        _eventButton.Enabled = false;
        _eventButton.Text = Lang.Get("event_status_checking");

        try
        {
            // TrimEnd removes a trailing slash from the stored API address so the path joins with
            // a single slash; a built-in address is used when the config or its URL is null.
            string baseUrl = PersistedConfigRef?.ApiUrl?.TrimEnd('/') ?? "https://www.simrace-portal.example/api";
            string apiKey = ProtectedConfigStore.DecryptApiKey(PersistedConfigRef?.EncryptedApiKey);
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            using var req = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}/v3/event_status.php");
            // The key header is added only when decryption yields a non-empty key; otherwise the
            // request goes out without it.
            if (!string.IsNullOrEmpty(apiKey))
            {
                req.Headers.Add("X-API-Key", apiKey);
            }

            // ConfigureAwait(true) keeps each continuation on the UI thread, which the owned
            // message boxes and the button updates need.
            using var resp = await http.SendAsync(req).ConfigureAwait(true);
            string body = await resp.Content.ReadAsStringAsync().ConfigureAwait(true);
            if (!resp.IsSuccessStatusCode)
            {
                MessageBox.Show(this,
                    Lang.Get("event_status_check_failed_body", $"HTTP {(int)resp.StatusCode}"),
                    Lang.Get("event_status_check_failed_title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            using var doc = JsonDocument.Parse(body);
            // Only a JSON true unlocks. A missing property reads as false, and a non-boolean value
            // makes GetBoolean throw, which the catch reports as a failed check.
            bool registered = doc.RootElement.TryGetProperty("registered", out var regEl) && regEl.GetBoolean();
            if (!registered)
            {
                MessageBox.Show(this,
                    Lang.Get("event_status_not_registered_body"),
                    Lang.Get("event_status_not_registered_title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // A missing or null championship name becomes empty, which UnlockLiveSection shows as
            // a dash.
            string champName = doc.RootElement.TryGetProperty("championship_name", out var champEl)
                ? champEl.GetString() ?? string.Empty
                : string.Empty;
            UnlockLiveSection(champName);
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
            // The finally runs on every path. The label resets only if it still shows the checking
            // text, so the unlocked label set by UnlockLiveSection is not overwritten.
            _eventButton.Enabled = true;
            // Si reste verrouille et bouton texte == "checking" remplace par defaut.
            if (!_liveSectionUnlocked && _eventButton.Text == Lang.Get("event_status_checking"))
                _eventButton.Text = Lang.Get("btn_event_locked");
        }
    }

    /// <summary>
    /// Marks the section unlocked, shows its controls, restyles the button with a shortened
    /// championship name, opens both live overlays, repaints the toggles, and finally disables the
    /// two live toggles so they cannot be turned off while unlocked.
    /// </summary>
    private void UnlockLiveSection(string championshipName)
    {
        _liveSectionUnlocked = true;
        ApplyLiveSectionVisibility(unlocked: true);
        ApplyEventButtonStyle(unlocked: true);
        if (_eventButton is not null)
        {
            // Names longer than 14 characters are cut with an ellipsis; a 20-character name keeps
            // its first 14 characters plus "…", and a blank name becomes a dash.
            string cleanName = string.IsNullOrWhiteSpace(championshipName)
                ? "—"
                : championshipName.Length > 14
                    ? championshipName[..14] + "…"
                    : championshipName;
            _eventButton.Text = Lang.Get("btn_event_unlocked", cleanName);
        }
        // Affiche directement les 2 overlays "Live"
        try { _overlayManager.Show(OverlayKind.RaceControl); }
        catch (InvalidOperationException) { }
        try { _overlayManager.Show(OverlayKind.RaceRadio); }
        catch (InvalidOperationException) { }
        RefreshToggleStates();
        SetLiveOverlayTogglesEnabled(false);
    }

    /// <summary>
    /// Reverses UnlockLiveSection: it hides whichever live overlays are open, hides the section,
    /// restores the locked button and re-enables the toggles before repainting them. Only the
    /// "race_ended" reason shows a notice; a manual lock is silent.
    /// </summary>
    private void LockLiveSection(string reason)
    {
        _liveSectionUnlocked = false;
        if (_overlayManager.IsOpen(OverlayKind.RaceControl)) _overlayManager.Hide(OverlayKind.RaceControl);
        if (_overlayManager.IsOpen(OverlayKind.RaceRadio)) _overlayManager.Hide(OverlayKind.RaceRadio);
        ApplyLiveSectionVisibility(unlocked: false);
        ApplyEventButtonStyle(unlocked: false);
        if (_eventButton is not null)
        {
            _eventButton.Text = Lang.Get("btn_event_locked");
        }
        SetLiveOverlayTogglesEnabled(true);
        RefreshToggleStates();
        if (reason == "race_ended")
        {
            MessageBox.Show(this,
                Lang.Get("race_ended_notice"),
                "GardaBex",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// Public and safe to call from any thread: it re-posts itself to the UI thread, then ignores
    /// the event unless the section is currently unlocked.
    /// </summary>
    public void OnRaceEndedFromOverlay()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnRaceEndedFromOverlay));
            return;
        }
        if (!_liveSectionUnlocked) return;
        LockLiveSection(reason: "race_ended");
    }

    /// <summary>
    /// Marshals to the UI thread before storing the id, so the wheel handlers and the voice handler
    /// read it on the same thread that writes it.
    /// </summary>
    private void OnDcPromptShownFromOverlay(int messageId)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDcPromptShownFromOverlay(messageId)));
            return;
        }
        _pendingDcMessageId = messageId;
    }

    /// <summary>
    /// Clears the pending id first, whatever the upload outcome, so one prompt gets one answer. The
    /// upload needs an API key; without one the overlay is told at once that sending failed.
    /// </summary>
    private void OnDcVoiceFromOverlay(int messageId, int durationMs, string audioBase64)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDcVoiceFromOverlay(messageId, durationMs, audioBase64)));
            return;
        }
        // Reponse vocale consommee (peu importe le resultat de l'envoi) -> on libere l'etat.
        _pendingDcMessageId = null;

        // Same address and key source as the event-status check.
        string apiBase = PersistedConfigRef?.ApiUrl?.TrimEnd('/') ?? "https://www.simrace-portal.example/api";
        string apiKey = ProtectedConfigStore.DecryptApiKey(PersistedConfigRef?.EncryptedApiKey);
        if (string.IsNullOrEmpty(apiKey))
        {
            try { _overlayManager?.MarkVoiceSent(messageId, success: false); }
            catch (InvalidOperationException) { /* fenetre disposee */ }
            return;
        }

        // The upload runs on the thread pool and is not awaited, so the UI thread returns right
        // away; the result reaches the overlay through MarkVoiceSent.
        Task.Run(async () =>
        {
            bool success = false;
            try
            {
                // Invalid base64 throws FormatException, which leaves success false and still
                // reports back to the overlay.
                byte[] audioBytes = Convert.FromBase64String(audioBase64);
                // The 20-second timeout raises TaskCanceledException, caught below as a failed
                // upload.
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                http.DefaultRequestHeaders.Add("X-API-Key", apiKey);
                using var content = new MultipartFormDataContent();
                var audioPart = new ByteArrayContent(audioBytes);
                audioPart.Headers.ContentType = new MediaTypeHeaderValue("audio/webm");
                // The upload is multipart: the audio part as a webm file, plus the message id and
                // duration written with the invariant culture so the numbers have no locale
                // separators.
                content.Add(audioPart, "audio", "voice.webm");
                content.Add(new StringContent(messageId.ToString(CultureInfo.InvariantCulture)), "message_id");
                content.Add(new StringContent(durationMs.ToString(CultureInfo.InvariantCulture)), "duration_ms");

                using var resp = await http.PostAsync($"{apiBase}/pilot_voice.php", content).ConfigureAwait(false);
                // Any 2xx status counts as success; other statuses report failure without an
                // exception.
                success = resp.IsSuccessStatusCode;
            }
            catch (FormatException) { /* base64 corrompu (improbable) */ }
            catch (HttpRequestException) { /* serveur injoignable */ }
            catch (TaskCanceledException) { /* timeout */ }

            try
            {
                // Called from the pool thread after every outcome, so the overlay always gets a
                // result for the message id.
                _overlayManager?.MarkVoiceSent(messageId, success);
            }
            catch (InvalidOperationException)
            {
                // Fenetre HUD disposee pendant l'upload : ignorer.
            }
        });
    }

    // Push-to-talk volant pour les reponses vocales.
    private void OnWheelButtonPressed(object? sender, (WheelInputService.DeviceButton Device, string GameName) e)
    {
        // A press counts only when both the device GUID and the button index match the stored
        // binding. The flash runs even when no prompt is pending, which lets the user check the
        // binding at any time.
        if (_talkBinding is null) return;
        if (e.Device.DeviceGuid != _talkBinding.DeviceGuid ||
            e.Device.ButtonIndex != _talkBinding.ButtonIndex)
        {
            return;
        }
        FlashWheelBindButton(active: true);

        // Recording starts only while a prompt id is pending and no recording is already running.
        if (_pendingDcMessageId is not { } messageId) return;
        if (_isRecordingVoice) return;
        _isRecordingVoice = true;
        // If starting throws InvalidOperationException the flag is cleared, so a later press can
        // try again.
        try { _overlayManager?.StartVoiceRecording(messageId); }
        catch (InvalidOperationException) { _isRecordingVoice = false; }
    }

    private void OnWheelButtonReleased(object? sender, (WheelInputService.DeviceButton Device, string GameName) e)
    {
        // Release uses the same device and button match as press, and the flash is cleared before
        // the recording check.
        if (_talkBinding is null) return;
        if (e.Device.DeviceGuid != _talkBinding.DeviceGuid ||
            e.Device.ButtonIndex != _talkBinding.ButtonIndex)
        {
            return;
        }
        FlashWheelBindButton(active: false);

        // A release without a recording this form started only restores the button label.
        if (!_isRecordingVoice) return;
        _isRecordingVoice = false;
        try { _overlayManager?.StopVoiceRecording(); }
        catch (InvalidOperationException) { /* fenetre disposee */ }
    }

    /// <summary>
    /// Opens the modal binding wizard with the current binding. A cancelled wizard changes nothing,
    /// and a wizard that returns no TALK button keeps the previous binding and says so. Otherwise
    /// the new binding is stored, saved and shown on the button.
    /// </summary>
    private void OpenWheelBindingWizard()
    {
        if (_wheelInput is null)
        {
            MessageBox.Show(this,
                "Service DirectInput indisponible — aucun volant détecté ou DirectInput non chargé.",
                "Bouton volant",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        using var wizard = new Input.DcBindingWizardForm(_wheelInput, _talkBinding);
        if (wizard.ShowDialog(this) != DialogResult.OK) return;

        if (wizard.ResultTalk is null)
        {
            MessageBox.Show(this,
                "Aucun bouton TALK n'a été enregistré. Le push-to-talk reste désactivé.",
                "Bouton volant",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        _talkBinding = wizard.ResultTalk;
        PersistDcBindings();
        RefreshWheelBindButtonLabel();
    }

    /// <summary>
    /// Saves the binding as its string form, or as an empty string when unbound. Errors are
    /// swallowed, so the in-memory binding still works for this session.
    /// </summary>
    private void PersistDcBindings()
    {
        try
        {
            var current = ProtectedConfigStore.Load();
            ProtectedConfigStore.Save(current with
            {
                DcButtonTalk = _talkBinding?.ToString() ?? string.Empty,
            });
        }
        catch
        {
            // Echec silencieux : la session courante garde le binding en memoire.
        }
    }

    /// <summary>
    /// Adds a caption, a percentage label and a 0 to 100 track bar. The manager's volume is scaled
    /// and rounded, so 0.754 starts the bar at 75.
    /// </summary>
    private void AddVolumeSlider(OverlayKind kind, int x, int y, string captionKey, bool trackChildren = false)
    {
        // Convention "valeur AFFICHEE entiere = valeur PERSISTEE".
        // SetVolume() persiste d'abord puis refresh l'instance.
        int initial = (int)Math.Round(_overlayManager.GetVolume(kind) * 100.0);
        var caption = Tr(new Label
        {
            Font = new Font("Segoe UI", 8f),
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, y),
        }, captionKey);
        Controls.Add(caption);

        var valueLabel = new Label
        {
            Text = $"{initial}%",
            Font = new Font("Segoe UI", 8f),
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
        // Each change updates the label and divides by 100, so position 37 sends 0.37.
        track.ValueChanged += (_, _) =>
        {
            valueLabel.Text = $"{track.Value}%";
            // Valeur trackbar (entiere 0..100) directement vers SetVolume (/100).
            _overlayManager.SetVolume(kind, track.Value / 100.0);
        };
        Controls.Add(track);

        // Only sliders built with trackChildren join the live section; the default keeps them
        // always visible.
        if (trackChildren)
        {
            _liveSectionControls.Add(caption);
            _liveSectionControls.Add(valueLabel);
            _liveSectionControls.Add(track);
        }
    }

    /// <summary>
    /// The opacity slider truncates rather than rounds when it reads the stored opacity, so 0.999
    /// starts at 99. Each move sets the label and sends the value divided by 100.
    /// </summary>
    private void AddOpacitySlider(OverlayKind kind, int x, int y)
    {
        var valueLabel = new Label
        {
            Text = $"{(int)(_overlayManager.GetOpacity(kind) * 100)}%",
            Font = new Font("Segoe UI", 8f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(36, 16),
            Location = new Point(x + 96, y),
            TextAlign = ContentAlignment.MiddleRight,
        };
        Controls.Add(valueLabel);

        var caption = Tr(new Label
        {
            Font = new Font("Segoe UI", 8f),
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, y),
        }, "opacity");
        Controls.Add(caption);

        var track = new TrackBar
        {
            Minimum = 0,
            Maximum = 100,
            Value = (int)(_overlayManager.GetOpacity(kind) * 100),
            TickFrequency = 10,
            Location = new Point(x - 4, y + 16),
            Size = new Size(140, 30),
            BackColor = DorrovikTheme.Background,
        };
        track.ValueChanged += (_, _) =>
        {
            double value = track.Value / 100.0;
            valueLabel.Text = $"{track.Value}%";
            _overlayManager.SetOpacity(kind, value);
        };
        Controls.Add(track);
    }

    /// <summary>
    /// Creates a toggle button showing the empty-circle off marker. The click flips the overlay
    /// through the manager, and RefreshToggleStates later repaints the button from the manager's
    /// real state.
    /// </summary>
    private Guna.UI2.WinForms.Guna2Button AddToggle(string label, int x, int y, OverlayKind kind)
    {
        // Bouton toggle overlay : surface sombre, bordure discrete, texte aligne a gauche.
        // L'etat ON/OFF est applique par RefreshToggleStates.
        var btn = new Guna.UI2.WinForms.Guna2Button
        {
            Text = "◯  " + label,
            Location = new Point(x, y),
            Size = new Size(132, 40),
            Font = new Font("Segoe UI", 9f),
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
            // The state is read before Toggle so the data source is invalidated only when a
            // server-fed overlay goes from closed to open, not when it closes.
            bool wasOpen = _overlayManager.IsOpen(kind);
            _overlayManager.Toggle(kind);
            // Overlays alimentes par le serveur : force un rafraichissement immediat a l'ouverture.
            if (!wasOpen && IsServerFedOverlay(kind))
            {
                _overlayDataSource?.Invalidate();
            }
        };
        Controls.Add(btn);
        return btn;
    }

    /// <summary>
    /// Pilot, BestTimes and Career are the kinds counted as server-fed, the ones whose opening
    /// forces a data refresh.
    /// </summary>
    private static bool IsServerFedOverlay(OverlayKind kind) =>
        kind is OverlayKind.Pilot or OverlayKind.BestTimes or OverlayKind.Career;

    /// <summary>
    /// Repaints every registered toggle from the manager's IsOpen: a filled dot, accent fill and
    /// white text when open, an empty circle and the dark surface when closed. The label comes from
    /// a fixed key per kind, and an unknown kind falls back to its enum name as the key.
    /// </summary>
    private void RefreshToggleStates()
    {
        foreach (var (kind, btn) in _overlayToggles)
        {
            bool open = _overlayManager.IsOpen(kind);
            string key = kind switch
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
            // Etat ON : fond accent + texte blanc ; etat OFF : surface sombre + bordure discrete.
            // Lang.Get(key) : libelles ON/OFF localises.
            btn.Text = (open ? "●  " : "◯  ") + Lang.Get(key);
            btn.FillColor = open ? DorrovikTheme.Accent : DorrovikTheme.Surface;
            btn.ForeColor = open ? Color.White : DorrovikTheme.TextPrimary;
            btn.BorderColor = open ? DorrovikTheme.Accent : DorrovikTheme.SurfaceBorder;
        }
    }

    /// <summary>
    /// Reopens each of the seven overlays whose stored setting is enabled, then repaints the
    /// toggles to match.
    /// </summary>
    private void RestoreOverlays()
    {
        var s = _overlayManager.Settings;
        if (s.Pilot.Enabled) _overlayManager.Show(OverlayKind.Pilot);
        if (s.BestTimes.Enabled) _overlayManager.Show(OverlayKind.BestTimes);
        if (s.Career.Enabled) _overlayManager.Show(OverlayKind.Career);
        if (s.DeltaCover.Enabled) _overlayManager.Show(OverlayKind.DeltaCover);
        if (s.Connection.Enabled) _overlayManager.Show(OverlayKind.Connection);
        if (s.RaceControl.Enabled) _overlayManager.Show(OverlayKind.RaceControl);
        if (s.RaceRadio.Enabled) _overlayManager.Show(OverlayKind.RaceRadio);
        RefreshToggleStates();
    }

    /// <summary>
    /// Lays out the VR placement editor: a target choice between race control and race radio, an
    /// anchor choice between mobile and fixed, four nudge groups and a reset button. Every button
    /// edits only the placement for the selected target and anchor.
    /// </summary>
    private void BuildVrAdjustPanel()
    {
        // Panneau "Positionnement VR" : deplace / redimensionne chaque HUD-miroir.
        // Selecteur d'overlay cible + boutons pas a pas.
        var divider = new Guna.UI2.WinForms.Guna2Panel
        {
            Location = new Point(20, 548),
            Size = new Size(700, 3),
            FillColor = DorrovikTheme.Accent,
        };
        Controls.Add(divider);

        var caption = Tr(new Label
        {
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 558),
        }, "section_vr_adjust");
        Controls.Add(caption);

        _vrTargetRaceControl = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(220, 556),
            Checked = true,
        }, "btn_race_control");
        Controls.Add(_vrTargetRaceControl);

        _vrTargetRaceRadio = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(380, 556),
        }, "btn_race_radio");
        Controls.Add(_vrTargetRaceRadio);

        // Anchor selector (Mobile vs Fixe) — appliqué aux deux miroirs en même temps.
        bool initialFixed = PersistedConfigRef?.VrAnchorFixed ?? false;
        var anchorPanel = new Panel
        {
            Location = new Point(510, 551),
            Size = new Size(220, 28),
            BackColor = DorrovikTheme.Background,
        };
        _vrAnchorMobile = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(0, 5),
            Checked = !initialFixed,
        }, "vr_anchor_mobile");
        // The same handler serves both anchor buttons; it filters out the button that is being
        // unchecked.
        _vrAnchorMobile.CheckedChanged += OnVrAnchorChanged;
        anchorPanel.Controls.Add(_vrAnchorMobile);

        _vrAnchorFixed = Tr(new RadioButton
        {
            Font = new Font("Segoe UI", 9f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(110, 5),
            Checked = initialFixed,
        }, "vr_anchor_fixed");
        _vrAnchorFixed.CheckedChanged += OnVrAnchorChanged;
        anchorPanel.Controls.Add(_vrAnchorFixed);
        Controls.Add(anchorPanel);

        // Un groupe de boutons par axe : chaque bouton applique un delta fixe sur
        // l'overlay selectionne (X, Y, Z, taille).
        AddVrStepGroup("vr_lbl_horizontal", x: 22, y: 595,
            sym1: "←", sym2: "→",
            deltaX: -0.05f, deltaX2: +0.05f);
        // Up adds 0.05 to UpY and down subtracts it; on the depth group "−" adds 0.05 to ForwardZ
        // and "+" subtracts it.
        AddVrStepGroup("vr_lbl_vertical", x: 180, y: 595,
            sym1: "↑", sym2: "↓",
            deltaY: +0.05f, deltaY2: -0.05f);
        AddVrStepGroup("vr_lbl_depth", x: 330, y: 595,
            sym1: "−", sym2: "+",
            deltaZ: +0.05f, deltaZ2: -0.05f);
        // The size group changes WidthMeters by 0.05 per click, within the clamp applied in
        // ApplyVrDelta.
        AddVrStepGroup("vr_lbl_size", x: 490, y: 595,
            sym1: "−", sym2: "+",
            deltaSize: -0.05f, deltaSize2: +0.05f);

        // Reset : restaure le placement par defaut de l'overlay selectionne.
        Controls.Add(MakeButton(Lang.Get("vr_btn_reset"), x: 640, y: 595, width: 80, click: (_, _) =>
        {
            OnVrResetClicked();
        }));
    }

    /// <summary>
    /// Creates a caption and two 32 by 28 buttons. The first button applies the first set of deltas
    /// and the second applies the "2" set; the defaults of zero mean each group moves only the axis
    /// its caller names.
    /// </summary>
    private void AddVrStepGroup(string labelKey, int x, int y, string sym1, string sym2,
        float deltaX = 0f, float deltaX2 = 0f,
        float deltaY = 0f, float deltaY2 = 0f,
        float deltaZ = 0f, float deltaZ2 = 0f,
        float deltaSize = 0f, float deltaSize2 = 0f)
    {
        var caption = Tr(new Label
        {
            Font = new Font("Segoe UI", 8f),
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, y - 14),
        }, labelKey);
        Controls.Add(caption);

        var b1 = MakeButton(sym1, x: x, y: y, width: 32, click: (_, _) =>
        {
            ApplyVrDelta(deltaX, deltaY, deltaZ, deltaSize);
        });
        b1.Size = new Size(32, 28);
        var b2 = MakeButton(sym2, x: x + 36, y: y, width: 32, click: (_, _) =>
        {
            ApplyVrDelta(deltaX2, deltaY2, deltaZ2, deltaSize2);
        });
        b2.Size = new Size(32, 28);
        Controls.Add(b1);
        Controls.Add(b2);
    }

    /// <summary>
    /// Reads false while the fixed-anchor radio button does not exist, so the mobile placements are
    /// used.
    /// </summary>
    private bool IsAnchorFixed => _vrAnchorFixed?.Checked ?? false;

    /// <summary>
    /// The "race_control" key gets the race-control placement; any other key gets race radio. The
    /// fixed or mobile variant follows the anchor radio at the time of the call.
    /// </summary>
    private VrMirrorPlacement GetVrPlacement(string key)
    {
        if (key == "race_control")
        {
            return IsAnchorFixed ? _vrRcFixedPlacement : _vrRcPlacement;
        }
        return IsAnchorFixed ? _vrRrFixedPlacement : _vrRrPlacement;
    }

    /// <summary>
    /// Builds the next placement from the one selected by target and anchor, stores it back in the
    /// same field, pushes it to the VR service and saves all placements. Width is clamped to
    /// between 0.05 and 4 meters, so 0.05 minus 0.05 stays at 0.05; the other axes are not bounded.
    /// </summary>
    private void ApplyVrDelta(float dx, float dy, float dz, float dSize)
    {
        bool isRaceControl = _vrTargetRaceControl?.Checked ?? false;
        bool anchorFixed = IsAnchorFixed;
        var current = isRaceControl
            ? (anchorFixed ? _vrRcFixedPlacement : _vrRcPlacement)
            : (anchorFixed ? _vrRrFixedPlacement : _vrRrPlacement);
        var next = new VrMirrorPlacement(
            WidthMeters: Math.Clamp(current.WidthMeters + dSize, 0.05f, 4f),
            ForwardZ: current.ForwardZ + dz,
            UpY: current.UpY + dy,
            RightX: current.RightX + dx,
            AnchorFixed: anchorFixed);
        if (isRaceControl)
        {
            if (anchorFixed) _vrRcFixedPlacement = next;
            else _vrRcPlacement = next;
        }
        else
        {
            if (anchorFixed) _vrRrFixedPlacement = next;
            else _vrRrPlacement = next;
        }
        _vrService?.UpdatePlacement(isRaceControl ? "race_control" : "race_radio", next);
        PersistVrPlacements();
    }

    /// <summary>
    /// Restores the same default values the fields start with, only for the selected target and
    /// anchor, then pushes and saves them just like a nudge.
    /// </summary>
    private void OnVrResetClicked()
    {
        bool isRaceControl = _vrTargetRaceControl?.Checked ?? false;
        bool anchorFixed = IsAnchorFixed;
        var defaults = isRaceControl
            ? (anchorFixed
                ? new VrMirrorPlacement(WidthMeters: 0.9f, ForwardZ: -0.8f, UpY: 0.1f, RightX: 0f, AnchorFixed: true)
                : new VrMirrorPlacement(WidthMeters: 0.9f, ForwardZ: -1.2f, UpY: 0.1f, RightX: 0f, AnchorFixed: false))
            : (anchorFixed
                ? new VrMirrorPlacement(WidthMeters: 0.7f, ForwardZ: -0.8f, UpY: -0.2f, RightX: 0f, AnchorFixed: true)
                : new VrMirrorPlacement(WidthMeters: 0.7f, ForwardZ: -1.2f, UpY: -0.1f, RightX: 0.3f, AnchorFixed: false));
        if (isRaceControl)
        {
            if (anchorFixed) _vrRcFixedPlacement = defaults;
            else _vrRcPlacement = defaults;
        }
        else
        {
            if (anchorFixed) _vrRrFixedPlacement = defaults;
            else _vrRrPlacement = defaults;
        }
        _vrService?.UpdatePlacement(isRaceControl ? "race_control" : "race_radio", defaults);
        PersistVrPlacements();
    }

    /// <summary>
    /// Both anchor buttons raise CheckedChanged on a switch, so only the newly checked sender
    /// passes the first check and the work runs once. Switching to fixed first recenters the fixed
    /// anchor on the headset, then both mirrors get the placements for the new anchor and
    /// everything is saved.
    /// </summary>
    private void OnVrAnchorChanged(object? sender, EventArgs e)
    {
        if (sender is not RadioButton rb || !rb.Checked) return;
        if (IsAnchorFixed)
        {
            // Passage en mode fixe : re-centre l'ancre fixe sur le casque.
            _vrService?.RecenterFixeAnchorOnHmd();
        }
        _vrService?.UpdatePlacement("race_control", IsAnchorFixed ? _vrRcFixedPlacement : _vrRcPlacement);
        _vrService?.UpdatePlacement("race_radio", IsAnchorFixed ? _vrRrFixedPlacement : _vrRrPlacement);
        PersistVrPlacements();
    }

    /// <summary>
    /// Clamps to 0 to 100 before saving, so an out-of-range value is stored as the nearest bound;
    /// save errors are ignored.
    /// </summary>
    private static void PersistBeepVolume(int value)
    {
        try
        {
            var cfg = ProtectedConfigStore.Load();
            ProtectedConfigStore.Save(cfg with { BeepVolume = Math.Clamp(value, 0, 100) });
        }
        catch
        {
            // Persistance best-effort.
        }
    }

    /// <summary>
    /// Writes all four placements and the current anchor choice in one save, so the stored config
    /// always holds a full set. Errors leave the values in memory only.
    /// </summary>
    private void PersistVrPlacements()
    {
        try
        {
            var current = ProtectedConfigStore.Load();
            ProtectedConfigStore.Save(current with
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
            });
        }
        catch
        {
            // Persistance best-effort : n'affiche pas d'erreur si une DPAPI / disk lock
            // est en cours, le placement reste en mémoire pour la session courante.
        }
    }

    /// <summary>
    /// Builds the bottom bar: the auto-start checkbox, beep volume controls, a row of action
    /// buttons that depends on the admin flag, and the version footer.
    /// </summary>
    private void BuildActionBar()
    {
        var divider = new Guna.UI2.WinForms.Guna2Panel
        {
            Location = new Point(20, 640),
            Size = new Size(700, 1),
            FillColor = DorrovikTheme.Divider,
        };
        Controls.Add(divider);

        // Visible pour tous les utilisateurs (admin et non-admin).
        _autoStartCheckbox = Tr(new CheckBox
        {
            Font = new Font("Segoe UI", 9f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(22, 653),
            Checked = AutoStartWithLmu && WindowsAutoStart.IsEnabled(),
        }, "chk_auto_start_windows_lmu");
        // The handler is attached after Checked was set in the initializer, so the initial value
        // does not call Enable or Disable. The box starts checked only when the config option and
        // the system auto-start entry agree.
        _autoStartCheckbox.CheckedChanged += OnAutoStartToggled;
        Controls.Add(_autoStartCheckbox);

        // Volume du bip radio : slider + valeur visible, initialises depuis SoundService.Volume.
        var beepCaption = Tr(new Label
        {
            Font = new Font("Segoe UI", 9f),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(360, 653),
        }, "lbl_volume_beep");
        Controls.Add(beepCaption);

        var beepValue = new Label
        {
            Text = $"{SoundService.Volume}%",
            Font = new Font("Segoe UI", 8f),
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
        // Every change sets the live volume and the label and saves the value, so dragging the
        // slider triggers a load-and-save of the config per step.
        beepTrack.ValueChanged += (_, _) =>
        {
            SoundService.Volume = beepTrack.Value;
            beepValue.Text = $"{beepTrack.Value}%";
            PersistBeepVolume(beepTrack.Value);
        };
        Controls.Add(beepTrack);

        // Bouton test du bip radio.
        var testSoundBtn = Tr(MakeButton(Lang.Get("btn_test_beep"), 590, 648, 110, (_, _) =>
        {
            SoundService.PlayRecordBeeps(1);
        }), "btn_test_beep");
        Controls.Add(testSoundBtn);

        var actionDivider = new Guna.UI2.WinForms.Guna2Panel
        {
            Location = new Point(20, 683),
            Size = new Size(700, 1),
            FillColor = DorrovikTheme.Divider,
        };
        Controls.Add(actionDivider);

        // Boutons admin : full set (Launch / Simulate / Open logs / Diagnostic / Log out).
        // Boutons non-admin : minimal set (Launch LMU / Diagnostic / Log out) avec boutons pleine largeur.
        if (PersistedConfigRef?.IsAdmin ?? false)
        {
            // A null config or a false IsAdmin gives the three-button layout with wider buttons;
            // admins get five narrower ones on the same row.
            Controls.Add(Tr(MakeAccentButton(Lang.Get("btn_launch_lmu"), 20, 698, 150, OnLaunchLmu), "btn_launch_lmu"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_simulate_lap"), 180, 698, 130, OnSimulateAsync), "btn_simulate_lap"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_open_logs"), 320, 698, 110, (_, _) =>
            {
                // Opening a folder path with UseShellExecute hands it to the shell, which shows it
                // in the file browser.
                Process.Start(new ProcessStartInfo { FileName = AppPaths.LogsDirectory, UseShellExecute = true });
            }), "btn_open_logs"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_diagnostic"), 440, 698, 130, OnSendDiagnostic), "btn_diagnostic"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_log_out"), 580, 698, 140, (_, _) => OnLogout()), "btn_log_out"));
        }
        else
        {
            Controls.Add(Tr(MakeAccentButton(Lang.Get("btn_launch_lmu"), 20, 698, 220, OnLaunchLmu), "btn_launch_lmu"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_diagnostic"), 260, 698, 220, OnSendDiagnostic), "btn_diagnostic"));
            Controls.Add(Tr(MakeButton(Lang.Get("btn_log_out"), 500, 698, 220, (_, _) => OnLogout()), "btn_log_out"));
        }

        // Version label bottom-right.
        var footer = new Label
        {
            Text = "v" + GetVersion(),
            Font = DorrovikTheme.VersionFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(100, 16),
            Location = new Point(622, 790),
            TextAlign = ContentAlignment.MiddleRight,
        };
        Controls.Add(footer);
    }

    /// <summary>
    /// Launches the game at most once. A running process under any of the three names ends the
    /// method; otherwise the Steam URL is tried, and only if the shell rejects it is a locally
    /// detected executable started. A missing install or a failed start shows a message.
    /// </summary>
    private void OnLaunchLmu(object? sender, EventArgs e)
    {
        // 1) Si LMU est deja lance, ne relance pas (multi-launch confuse LMU).
        var existing = Process.GetProcessesByName("LMU")
            .Concat(Process.GetProcessesByName("Le Mans Ultimate"))
            .Concat(Process.GetProcessesByName("LeMansUltimate"))
            .FirstOrDefault();
        if (existing is not null)
        {
            // Reading MainWindowHandle throws InvalidOperationException if the process has already
            // exited; either way the method returns without launching.
            try { _ = existing.MainWindowHandle; }
            catch (InvalidOperationException) { /* process exit race */ }
            return;
        }

        // 2) Essaie d'abord Steam (appid LMU = 2399420) : le jeu peut ne pas être
        //    dans un Program Files standard (drive custom, library Steam custom).
        try
        {
            // Success here means only that the shell accepted the URL, not that the game started,
            // so the local fallback is not tried after it.
            Process.Start(new ProcessStartInfo
            {
                FileName = "steam://rungameid/2399420",
                UseShellExecute = true,
            });
            return;
        }
        catch (System.ComponentModel.Win32Exception) { /* Steam non installé / non registered URL handler */ }
        catch (InvalidOperationException) { /* shell verb manquant */ }

        // 3) Fallback : exé détecté localement via LmuInstallDetector.
        string? lmuFolder = LmuInstallDetector.DetectLmuPath();
        if (lmuFolder is null)
        {
            MessageBox.Show(this,
                "Impossible de lancer Le Mans Ultimate :\nni Steam ni l'exécutable ne sont détectés sur ce PC.",
                "GardaBex",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        // "Le Mans Ultimate.exe" is tried first and "LMU.exe" second. If neither file exists the
        // second path is still started, and the resulting Win32Exception is shown as a launch
        // error.
        string exe = Path.Combine(lmuFolder, "Le Mans Ultimate.exe");
        if (!File.Exists(exe)) exe = Path.Combine(lmuFolder, "LMU.exe");
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = exe,
                WorkingDirectory = lmuFolder,
                UseShellExecute = true,
            });
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            MessageBox.Show(this,
                "Lancement échoué : " + ex.Message,
                "GardaBex",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Turning the option on creates the VR service if needed and starts it. On failure the box is
    /// unchecked, a warning shows the init error, and nothing is saved. On success the manager gets
    /// the service as its VR registry; turning the option off clears the registry and stops the
    /// service. The state is saved only after a successful change.
    /// </summary>
    private void OnVrOverlaysToggled(object? sender, EventArgs e)
    {
        if (_vrOverlaysCheckbox is null) return;
        bool enabled = _vrOverlaysCheckbox.Checked;
        if (enabled)
        {
            _vrService ??= new VrOverlayService();
            if (!_vrService.Start())
            {
                // The handler is removed while the box is unchecked in code, so unchecking does
                // not re-enter this method and stop the service it just failed to start.
                _vrOverlaysCheckbox.CheckedChanged -= OnVrOverlaysToggled;
                _vrOverlaysCheckbox.Checked = false;
                _vrOverlaysCheckbox.CheckedChanged += OnVrOverlaysToggled;
                // The init error code is appended only when it is not None, so a failure without a
                // code shows the plain message.
                string err = _vrService.LastInitError != Valve.VR.EVRInitError.None
                    ? $"\n\n[{_vrService.LastInitError}]"
                    : string.Empty;
                DorrovikPopup.Show(this,
                    Lang.Get("vr_unavailable_title"),
                    Lang.Get("vr_unavailable_body") + err,
                    DorrovikPopup.Kind.Warning);
                return;
            }
            _overlayManager.SetVrRegistry(_vrService);
        }
        else
        {
            _overlayManager.SetVrRegistry(null);
            _vrService?.Stop();
        }
        PersistVrToggle(enabled);
    }

    /// <summary>
    /// Saves only the VR toggle flag with a with copy of the stored config; errors are ignored.
    /// </summary>
    private static void PersistVrToggle(bool enabled)
    {
        try
        {
            var current = ProtectedConfigStore.Load();
            ProtectedConfigStore.Save(current with { VrOverlaysEnabled = enabled });
        }
        catch
        {
            // Persistance best-effort.
        }
    }

    /// <summary>
    /// Turns the system auto-start entry on or off to match the box, then saves the choice. Save
    /// errors are ignored, but the Enable and Disable calls are not wrapped.
    /// </summary>
    private void OnAutoStartToggled(object? sender, EventArgs e)
    {
        if (_autoStartCheckbox is null) return;
        if (_autoStartCheckbox.Checked)
        {
            WindowsAutoStart.Enable();
        }
        else
        {
            WindowsAutoStart.Disable();
        }
        try
        {
            var current = ProtectedConfigStore.Load();
            ProtectedConfigStore.Save(current with { AutoStartWithLmu = _autoStartCheckbox.Checked });
        }
        catch
        {
            // ignore persistence errors
        }
    }

    /// <summary>
    /// Builds a filled accent button 38 pixels high with bold text and attaches the click handler;
    /// the caller adds it to a control collection.
    /// </summary>
    private static Guna.UI2.WinForms.Guna2Button MakeAccentButton(string text, int x, int y, int width, EventHandler click)
    {
        var btn = new Guna.UI2.WinForms.Guna2Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(width, 38),
            Font = new Font("Segoe UI", 9f, FontStyle.Bold),
            ForeColor = Color.White,
            FillColor = DorrovikTheme.Accent,
            BorderRadius = 8,
            Animated = true,
            Cursor = Cursors.Hand,
            HoverState = { FillColor = Color.FromArgb(220, 25, 58), ForeColor = Color.White },
            PressedColor = Color.FromArgb(190, 20, 50),
        };
        btn.Click += click;
        return btn;
    }

    /// <summary>
    /// Builds the standard dark-surface button with a thin border, 38 pixels high. Callers that
    /// need another height, such as the event button or the VR nudge buttons, resize it afterwards.
    /// </summary>
    private static Guna.UI2.WinForms.Guna2Button MakeButton(string text, int x, int y, int width, EventHandler click)
    {
        var btn = new Guna.UI2.WinForms.Guna2Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(width, 38),
            Font = new Font("Segoe UI", 9f),
            ForeColor = DorrovikTheme.TextPrimary,
            FillColor = DorrovikTheme.Surface,
            BorderRadius = 8,
            BorderThickness = 1,
            BorderColor = DorrovikTheme.SurfaceBorder,
            Animated = true,
            Cursor = Cursors.Hand,
            HoverState =
            {
                FillColor = Color.FromArgb(48, 48, 54),
                ForeColor = DorrovikTheme.TextPrimary,
                BorderColor = DorrovikTheme.TextMuted,
            },
        };
        btn.Click += click;
        return btn;
    }

    /// <summary>
    /// Picks one of three states per tick. Without a snapshot the game is not detected; a snapshot
    /// without the player means the game runs but no session; otherwise the form is connected. The
    /// first two clear the live context; the third updates it and feeds the overlays.
    /// </summary>
    private async void OnTick(object? sender, EventArgs e)
    {
        try
        {
            // GetRequiredService throws if no reader is registered; the catch below turns that
            // into the error status.
            var reader = _services.GetRequiredService<GardaBex.SharedMemory.ISharedMemoryReader>();
            var snap = reader.TryRead();
            if (snap is null)
            {
                SetStatus(Lang.Get("status_waiting_lmu"), DorrovikTheme.TextMuted);
                ClearLiveContext();
            }
            else if (!snap.PlayerFound)
            {
                SetStatus(Lang.Get("status_lmu_detected"), DorrovikTheme.Warning);
                ClearLiveContext();
            }
            else
            {
                SetStatus(Lang.Get("status_connected"), DorrovikTheme.Success);
                UpdateLiveContext(snap);

                // Live data feed for overlays.
                PushToOverlays(snap);
                // RefreshAsync is called without await, so the tick does not wait for the server;
                // its parameters come straight from the snapshot.
                _overlayDataSource?.RefreshAsync(snap.TrackName, snap.PlayerVehicleClass, snap.PlayerCarModel, CancellationToken.None);
            }
            // Task.CompletedTask is already finished, so this await continues synchronously within
            // the same tick.
            await Task.CompletedTask.ConfigureAwait(true);
        }
        catch
        {
            // Any exception from reading, updating or pushing turns the status line red, and the
            // next tick tries again from scratch.
            SetStatus(Lang.Get("status_error_see_logs"), DorrovikTheme.Error);
        }
    }

    /// <summary>
    /// Does nothing until BuildStatusLine has created the label.
    /// </summary>
    private void SetStatus(string text, Color color)
    {
        if (_statusLine is null) return;
        _statusLine.Text = text;
        _statusLine.ForeColor = color;
    }

    /// <summary>
    /// Appele apres chaque tour accepte par le pipeline d'envoi : met a jour le compteur
    /// du jour, le meilleur tour perso et la derniere ligne resumee.
    /// </summary>
    private void OnLapSubmittedFromPipeline(object? sender, GardaBex.Domain.CompletedLap lap)
    {
        // A null lap is ignored. Calls from another thread are posted to the UI thread, and a form
        // that is already disposed makes BeginInvoke throw, which is swallowed.
        if (lap is null) return;
        if (InvokeRequired)
        {
            try { BeginInvoke(new Action(() => OnLapSubmittedFromPipeline(sender, lap))); }
            catch (InvalidOperationException) { /* fenetre disposee : event souscrit teardown race */ }
            return;
        }
        // Every delivered lap counts, whatever its time.
        _acceptedToday++;

        // Meilleur tour perso local.
        if (lap.LapTimeMs > 0 && lap.LapTimeMs < _personalBestMs)
        {
            // Only a positive time below the current best replaces it; with a best of 95000 ms, a
            // 94500 ms lap becomes the new best and a lap of 0 is ignored.
            _personalBestMs = lap.LapTimeMs;
        }

        // Invalidating afterwards makes the data source fetch fresh records and rankings on its
        // next refresh.
        _lastLap.Text = FormatLastLap(lap);

        // Force un refresh serveur pour recuperer les records / classements mis a jour.
        _overlayDataSource?.Invalidate();
    }

    /// <summary>
    /// Track a control's text + localize it immediately. The key is kept so
    /// <see cref="RefreshLanguageStrings"/> can re-localize it after a runtime
    /// language change.
    /// </summary>
    private T Tr<T>(T control, string key) where T : Control
    {
        // Sets the text now and records the key; passing the same control again replaces its key.
        // The control is returned so the call can wrap an initializer inline.
        control.Text = Lang.Get(key);
        _i18nText[control] = key;
        return control;
    }

    /// <summary>
    /// Relabels every tracked control that is not disposed, then the toggles and the wheel-bind
    /// button, whose texts are built outside Tr.
    /// </summary>
    private void RefreshLanguageStrings()
    {
        foreach (var (control, key) in _i18nText)
        {
            if (!control.IsDisposed) control.Text = Lang.Get(key);
        }
        RefreshToggleStates();
        RefreshWheelBindButtonLabel();
    }

    // Libelle du bouton push-to-talk volant.
    private void RefreshWheelBindButtonLabel()
    {
        // Shows the plain label on the surface color when unbound. When bound, it shows the
        // success color and the button number counted from 1, so index 0 reads "#1".
        if (_wheelBindBtn is null || _wheelBindBtn.IsDisposed) return;
        string baseLabel = Lang.Get("btn_wheel_bind");
        if (_talkBinding is null)
        {
            _wheelBindBtn.Text = baseLabel;
            _wheelBindBtn.FillColor = DorrovikTheme.Surface;
            _wheelBindBtn.ForeColor = DorrovikTheme.TextPrimary;
        }
        else
        {
            _wheelBindBtn.Text = $"✓ TALK bindé — Bouton #{_talkBinding.ButtonIndex + 1} (clic pour changer)";
            _wheelBindBtn.FillColor = DorrovikTheme.Success;
            _wheelBindBtn.ForeColor = Color.White;
        }
    }

    // Indicateur visuel "appui detecte" sur le bouton volant configure.
    private void FlashWheelBindButton(bool active)
    {
        // The null and disposed check runs before marshaling, then the method re-posts itself to
        // the UI thread when needed. Press shows the warning color and the button number; release
        // falls back to the normal label. A null binding makes the number empty in the text.
        if (_wheelBindBtn is null || _wheelBindBtn.IsDisposed) return;
        if (InvokeRequired) { BeginInvoke(new Action(() => FlashWheelBindButton(active))); return; }
        if (active)
        {
            _wheelBindBtn.FillColor = DorrovikTheme.Warning;
            _wheelBindBtn.Text = $"🎙️ APPUI DÉTECTÉ — Bouton #{_talkBinding?.ButtonIndex + 1}";
        }
        else
        {
            RefreshWheelBindButtonLabel();
        }
    }

    /// <summary>
    /// Live connection indicator : bascule l'overlay connexion entre connecte et reconnexion.
    /// </summary>
    public void UpdateConnectionStatus(bool connected)
    {
        // Sends only the connected flag; the event name and logo address are always empty.
        _overlayManager.UpdateConnection(new OverlayConnectionStatus
        {
            Connected = connected,
            EventName = string.Empty,
            OrgLogoUrl = string.Empty,
        });
    }

    /// <summary>
    /// Updates the session best from the snapshot, picks a highlight for the last lap and sends one
    /// complete live-data object to the overlays. Personal best comes only from submitted or
    /// simulated laps, while session best comes from shared memory.
    /// </summary>
    private void PushToOverlays(GardaBex.SharedMemory.ScoringSnapshot snap)
    {
        // Session best is tracked on this side from shared memory; int.MaxValue means no valid lap
        // yet, and non-positive lap times are ignored. A new track, session type or server starts
        // a new session best.
        var sessionKey = snap.TrackName + "|" + snap.SessionType + "|" + snap.ServerName;
        // The key joins track, session type and server, so a change of any one resets the best.
        // For example, moving from "Spa|Race|" to "Spa|Qualify|" clears the race best.
        if (!string.Equals(sessionKey, _sessionBestKey, StringComparison.Ordinal)) { _sessionBestKey = sessionKey; _sessionBestMs = int.MaxValue; }
        if (snap.PlayerLastLapMs > 0 && snap.PlayerLastLapMs < _sessionBestMs)
            _sessionBestMs = snap.PlayerLastLapMs;

        // Personal is checked first, so a last lap equal to both bests is highlighted as personal.
        // For example, with personal best 95000, session best 96000 and a last lap of 96000, the
        // highlight is Session.
        var highlight = snap.PlayerLastLapMs == _personalBestMs ? LapHighlight.Personal
                      : snap.PlayerLastLapMs == _sessionBestMs ? LapHighlight.Session
                      : LapHighlight.None;

        // Delta, category record and ranking fields are always sent as placeholders: empty
        // strings, a dash or zero. A best still at int.MaxValue is shown as a dash.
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
    /// Submits a synthetic lap built from the live session. The button is disabled with a
    /// submitting label during the call and restored in the finally. It does nothing unless the
    /// player is in a session, and it counts the lap like a real one only when the server accepts
    /// it or reports a duplicate.
    /// </summary>
    private async void OnSimulateAsync(object? sender, EventArgs e)
    {
        if (sender is not Guna.UI2.WinForms.Guna2Button button) return;
        button.Enabled = false;
        string originalText = button.Text;
        button.Text = "Submitting…";

        try
        {
            var reader = _services.GetRequiredService<GardaBex.SharedMemory.ISharedMemoryReader>();
            var live = reader.TryRead();

            if (live is null || !live.PlayerFound)
            {
                MessageBox.Show(
                    "LMU is not running or you are not in a session.\n\n" +
                    "Launch LMU and enter a session (practice/qualifying) so the simulation\n" +
                    "can pick up your real car, class and track.",
                    "Simulation — LMU not ready",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                // The return goes through the finally, so the button is re-enabled and relabeled.
                return;
            }

            var fake = BuildSimulatedLap(live);

            var payloadBuilder = _services.GetRequiredService<LapPayloadBuilder>();
            var apiClient = _services.GetRequiredService<IDorrovikApiClient>();

            // The lap goes through the same payload builder and API client as real laps, so the
            // server sees a normal request.
            var request = payloadBuilder.Build(fake);
            var result = await apiClient.SubmitLapAsync(request, CancellationToken.None)
                .ConfigureAwait(true);

            // A duplicate counts as accepted here as well, so it bumps the counter and can update
            // the personal best.
            if (result is SubmitLapResult.Success or SubmitLapResult.Duplicate)
            {
                _acceptedToday++;
                // There is no positive-time check because simulated laps are at least 240000 ms.
                if (fake.LapTimeMs < _personalBestMs) _personalBestMs = fake.LapTimeMs;
                _lastLap.Text = FormatLastLap(fake);
            }

            // The dialog is shown for every result, including rejections and network errors.
            ShowResultDialog(fake, result);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Simulation failed: " + ex.Message,
                "Simulation",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
        finally
        {
            button.Enabled = true;
            button.Text = originalText;
        }
    }

    /// <summary>
    /// Asks for a description and sends a JSON diagnostic report with the pilot name and id from
    /// the config. Cancelling the prompt sends nothing, while an empty description on OK is still
    /// sent. Success, an HTTP failure and an exception each show their own popup, and the button is
    /// restored in every case.
    /// </summary>
    private async void OnSendDiagnostic(object? sender, EventArgs e)
    {
        if (sender is not Guna.UI2.WinForms.Guna2Button btn) return;
        string? description = PromptForDescription();
        if (description is null) return;

        string originalText = btn.Text;
        btn.Enabled = false;
        btn.Text = "Envoi…";

        try
        {
            var report = DiagnosticReportBuilder.Build(
                description,
                PersistedConfigRef?.PilotName,
                PersistedConfigRef?.PilotId);
            string json = DiagnosticReportBuilder.Serialize(report);

            string baseUrl = PersistedConfigRef?.ApiUrl?.TrimEnd('/') ?? "https://www.simrace-portal.example/api";
            // The 30-second timeout ends in TaskCanceledException, which the general catch reports
            // as a failed send.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            using var msg = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/v3/diagnostic.php")
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json"),
            };
            // As in the other calls, the key header is added only when decryption yields a
            // non-empty key.
            string apiKey = ProtectedConfigStore.DecryptApiKey(PersistedConfigRef?.EncryptedApiKey);
            if (!string.IsNullOrEmpty(apiKey))
            {
                msg.Headers.Add("X-API-Key", apiKey);
            }

            using var resp = await http.SendAsync(msg).ConfigureAwait(true);
            string body = await resp.Content.ReadAsStringAsync().ConfigureAwait(true);

            if (resp.IsSuccessStatusCode)
            {
                DorrovikPopup.Show(this,
                    Lang.Get("diag_sent_title"),
                    Lang.Get("diag_sent_body"),
                    DorrovikPopup.Kind.Info);
            }
            else
            {
                DorrovikPopup.Show(this,
                    Lang.Get("diag_send_failed_title"),
                    Lang.Get("diag_send_failed_body"),
                    DorrovikPopup.Kind.Warning);
            }
        }
        catch (Exception)
        {
            DorrovikPopup.Show(this,
                Lang.Get("diag_send_failed_title"),
                Lang.Get("diag_send_failed_body"),
                DorrovikPopup.Kind.Error);
        }
        finally
        {
            btn.Enabled = true;
            btn.Text = originalText;
        }
    }

    /// <summary>
    /// Shows a modal dialog with a multiline box. It returns the text on Send, including an empty
    /// string, and null on Cancel or when the window is closed.
    /// </summary>
    private string? PromptForDescription()
    {
        using var dlg = new Form
        {
            // Barre de titre aux couleurs de l'application.
            Text = Lang.Get("diag_dialog_title"),
            Size = new Size(520, 320),
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false,
            BackColor = DorrovikTheme.Background,
            ForeColor = DorrovikTheme.TextPrimary,
            Icon = AppIcon.Instance,
        };

        var lbl = new Label
        {
            Text = Lang.Get("diag_dialog_prompt"),
            Location = new Point(16, 16),
            Size = new Size(480, 18),
            BackColor = DorrovikTheme.Background,
            ForeColor = DorrovikTheme.TextPrimary,
        };
        var txt = new TextBox
        {
            Multiline = true,
            AcceptsReturn = true,
            Location = new Point(16, 38),
            Size = new Size(480, 180),
            BackColor = DorrovikTheme.Surface,
            ForeColor = DorrovikTheme.TextPrimary,
            BorderStyle = BorderStyle.FixedSingle,
            Font = new Font("Segoe UI", 9f),
        };
        string sendLabel = Lang.Get("diag_send");
        string cancelLabel = Lang.Get("diag_cancel");
        var send = new Guna.UI2.WinForms.Guna2Button
        {
            Text = sendLabel,
            Size = new Size(120, 36),
            Location = new Point(376, 230),
            FillColor = DorrovikTheme.Accent,
            ForeColor = Color.White,
            BorderRadius = 8,
            Font = new Font("Segoe UI", 9f, FontStyle.Bold),
            Cursor = Cursors.Hand,
        };
        send.HoverState.FillColor = Color.FromArgb(220, 25, 58);
        send.HoverState.ForeColor = Color.White;
        // Setting DialogResult before Close makes ShowDialog return that value.
        send.Click += (_, _) => { dlg.DialogResult = DialogResult.OK; dlg.Close(); };
        var cancel = new Guna.UI2.WinForms.Guna2Button
        {
            Text = cancelLabel,
            Size = new Size(110, 36),
            Location = new Point(256, 230),
            FillColor = DorrovikTheme.Surface,
            ForeColor = DorrovikTheme.TextPrimary,
            BorderColor = DorrovikTheme.SurfaceBorder,
            BorderThickness = 1,
            BorderRadius = 8,
            Font = new Font("Segoe UI", 9f),
            Cursor = Cursors.Hand,
        };
        cancel.HoverState.FillColor = Color.FromArgb(48, 48, 54);
        cancel.HoverState.ForeColor = DorrovikTheme.TextPrimary;
        cancel.Click += (_, _) => { dlg.DialogResult = DialogResult.Cancel; dlg.Close(); };

        dlg.Controls.AddRange(new Control[] { lbl, txt, send, cancel });
        // AcceptsReturn makes Enter insert a newline inside the text box, so only clicking Send
        // confirms; Escape maps to Cancel.
        dlg.AcceptButton = send;
        dlg.CancelButton = cancel;
        // The text is read while the dialog still exists; the using disposes it after this
        // expression is evaluated.
        return dlg.ShowDialog(this) == DialogResult.OK ? txt.Text : null;
    }

    /// <summary>
    /// After a Yes, deletes the config file and closes the window. A failed delete is ignored and
    /// the window still closes.
    /// </summary>
    private void OnLogout()
    {
        if (MessageBox.Show("Log out and remove the stored API key?",
            "GardaBex", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        // Dispose runs through Close as usual, so every service is released on this path as well.
        try { File.Delete(AppPaths.ConfigFile); } catch { }
        Close();
    }

    /// <summary>
    /// Formats with the invariant culture as time, car, track and a "submitted" marker separated by
    /// bullets, for example "1:23.456   •   car   •   track   •   submitted".
    /// </summary>
    private static string FormatLastLap(GardaBex.Domain.CompletedLap lap)
        => string.Create(CultureInfo.InvariantCulture,
            $"{FormatTime(lap.LapTimeMs)}   •   {lap.CarRaw}   •   {lap.TrackRaw}   •   submitted");

    /// <summary>
    /// Builds a synthetic CompletedLap for the simulation button. Pulls real track/car
    /// strings from the live ScoringSnapshot so the request exercises the matcher path
    /// instead of a hardcoded mock. Lap time is random (4:00.000–6:00.000), sectors are
    /// split roughly in thirds so the three sectors sum to the lap.
    /// </summary>
    private static GardaBex.Domain.CompletedLap BuildSimulatedLap(GardaBex.SharedMemory.ScoringSnapshot live)
    {
        // Trace for lapMs 300000 with offsets +1200 and −800: s1 is 101200, s2 is 99200, and s3 is
        // 300000 − 101200 − 99200 = 99600. s3 takes whatever remains, including any ms lost in the
        // division, so the three sectors sum to the lap; each is at least 77000, far above the
        // 1000-ms floor.
        int lapMs = Random.Shared.Next(240_000, 360_001);
        int s1 = lapMs / 3 + Random.Shared.Next(-3_000, 3_001);
        int s2 = lapMs / 3 + Random.Shared.Next(-3_000, 3_001);
        // The remainder keeps the sum exact even when the two random offsets push s1 and s2 in the
        // same direction.
        int s3 = lapMs - s1 - s2;

        return new GardaBex.Domain.CompletedLap
        {
            CapturedAt = DateTimeOffset.UtcNow,
            TrackRaw = live.TrackName,
            CarRaw = live.PlayerVehicleName,
            CarClassRaw = live.PlayerVehicleClass,
            LmuPilotName = live.PlayerDriverName,
            CarModel = live.PlayerCarModel,
            LapTimeMs = lapMs,
            Sector1Ms = Math.Max(1_000, s1),
            Sector2Ms = Math.Max(1_000, s2),
            Sector3Ms = Math.Max(1_000, s3),
            IsOnline = !string.IsNullOrEmpty(live.ServerName),
            SessionType = live.SessionType,
            ServerName = live.ServerName,
            RacePosition = (int)live.PlayerPlace,
            InPit = live.PlayerInPits,
            // Carburant, pneus, temperatures et aides.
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
    /// Shows the request summary followed by a result-specific line and icon: accepted, duplicate
    /// with its id or "?", rejected with the reason, a transient failure, or an unknown result for
    /// any other type.
    /// </summary>
    private static void ShowResultDialog(GardaBex.Domain.CompletedLap fake, SubmitLapResult result)
    {
        string request =
            $"track = {fake.TrackRaw}\n" +
            $"car   = {fake.CarRaw}\n" +
            $"class = {fake.CarClassRaw}\n" +
            $"time  = {FormatTime(fake.LapTimeMs)}\n";

        switch (result)
        {
            case SubmitLapResult.Success success:
                MessageBox.Show(
                    request +
                    $"\n✔ ACCEPTED by server\n" +
                    $"lap_id = {success.LapId}\n" +
                    $"PB: {success.IsPersonalBest} | car record: {success.IsCarRecord} | class record: {success.IsClassRecord}",
                    "Simulation — accepted",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                break;
            case SubmitLapResult.Duplicate dup:
                MessageBox.Show(
                    request + $"\n⚠ Server says DUPLICATE (lap_id={dup.LapId?.ToString(CultureInfo.InvariantCulture) ?? "?"}).",
                    "Simulation — duplicate",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                break;
            case SubmitLapResult.ValidationRejected rejected:
                MessageBox.Show(
                    request + $"\n✘ REJECTED by server: {rejected.Reason}",
                    "Simulation — rejected",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                break;
            case SubmitLapResult.TransientFailure transient:
                MessageBox.Show(
                    request + $"\n✘ Network/server error: {transient.Reason}\n" +
                    "Pipeline would retry automatically.",
                    "Simulation — network error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                break;
            default:
                MessageBox.Show(
                    request + "\nUnknown result.",
                    "Simulation",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                break;
        }
    }

    /// <summary>
    /// Splits milliseconds into whole minutes and seconds padded to two digits with three decimals.
    /// For example 83456 gives minute 1 and 23.456 seconds, "1:23.456", and 65000 gives "1:05.000".
    /// </summary>
    private static string FormatTime(int ms)
    {
        int minutes = ms / 60_000;
        double seconds = (ms % 60_000) / 1000.0;
        return string.Create(CultureInfo.InvariantCulture, $"{minutes}:{seconds:00.000}");
    }

    /// <summary>
    /// Prefers the informational version attribute, then the first three parts of the assembly
    /// version, then a built-in string when neither is available.
    /// </summary>
    private static string GetVersion()
    {
        var asm = System.Reflection.Assembly.GetExecutingAssembly();
        var info = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false)
            .OfType<System.Reflection.AssemblyInformationalVersionAttribute>().FirstOrDefault();
        return info?.InformationalVersion ?? asm.GetName().Version?.ToString(3) ?? "3.0.0";
    }

    /// <summary>
    /// Releases everything this form started: the static lap event, the timer, the watcher, the
    /// tray icon, the data source, the overlay manager, the VR service and the wheel input. All of
    /// it runs only on an explicit dispose, before the base class releases the controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // LapSubmitted is static, so an attached handler would keep this form reachable after
            // it closes; removing it first also stops new laps from arriving during teardown.
            LapSubmissionPipeline.LapSubmitted -= OnLapSubmittedFromPipeline;
            _uiTimer.Stop();
            _uiTimer.Dispose();
            // However the window closed, the watcher stops and the tray icon leaves the tray.
            _lmuWatcher.Dispose();
            _trayIcon?.Dispose();
            _overlayDataSource?.Dispose();
            _overlayManager.Dispose();
            _vrService?.Dispose();
            // Libere le service DirectInput.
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
    /// Mapping nom de circuit → code ISO2 pays pour afficher un drapeau flagcdn à côté du
    /// nom du circuit. Matching case-insensitive + partiel (Contains) car LMU peut
    /// retourner des noms variés ("Le Mans" / "Circuit des 24 Heures du Mans" / "24 Heures du Mans").
    /// </summary>
    private static readonly Dictionary<string, string> _trackCountries = new(StringComparer.OrdinalIgnoreCase)
    {
        // France
        ["Le Mans"] = "fr", ["Sarthe"] = "fr",
        ["Paul Ricard"] = "fr",
        // Italie
        ["Monza"] = "it", ["Imola"] = "it", ["Mugello"] = "it", ["Vallelunga"] = "it",
        // Belgique
        ["Spa"] = "be", ["Francorchamps"] = "be",
        // Bahrein
        ["Bahrain"] = "bh",
        // US
        ["Sebring"] = "us", ["COTA"] = "us", ["Circuit of the Americas"] = "us",
        ["Road America"] = "us", ["Watkins Glen"] = "us", ["Daytona"] = "us",
        ["Laguna Seca"] = "us", ["WeatherTech"] = "us", ["Indianapolis"] = "us",
        ["Long Beach"] = "us", ["Detroit"] = "us",
        // Portugal
        ["Portimao"] = "pt", ["Algarve"] = "pt", ["Estoril"] = "pt",
        // Japon
        ["Fuji"] = "jp", ["Suzuka"] = "jp", ["Motegi"] = "jp", ["Okayama"] = "jp",
        // UK
        ["Silverstone"] = "gb", ["Brands Hatch"] = "gb", ["Donington"] = "gb",
        ["Oulton"] = "gb", ["Snetterton"] = "gb", ["Thruxton"] = "gb",
        // Brésil
        ["Interlagos"] = "br", ["Jose Carlos Pace"] = "br",
        // Allemagne
        ["Nürburgring"] = "de", ["Nurburgring"] = "de", ["Hockenheim"] = "de",
        ["Sachsenring"] = "de", ["Lausitz"] = "de", ["Norisring"] = "de",
        // Pays-Bas
        ["Zandvoort"] = "nl", ["Assen"] = "nl",
        // Hongrie
        ["Hungaroring"] = "hu",
        // Chine
        ["Shanghai"] = "cn", ["Zhuhai"] = "cn",
        // Autriche
        ["Red Bull Ring"] = "at", ["A1-Ring"] = "at", ["Salzburgring"] = "at",
        // Espagne
        ["Barcelona"] = "es", ["Catalunya"] = "es", ["Jarama"] = "es", ["Jerez"] = "es",
        // UAE
        ["Yas Marina"] = "ae",
        // Arabie
        ["Jeddah"] = "sa",
        // Qatar
        ["Qatar"] = "qa", ["Lusail"] = "qa",
        // Mexique
        ["Mexico"] = "mx", ["Hermanos Rodriguez"] = "mx",
        // Canada
        ["Montreal"] = "ca", ["Mosport"] = "ca", ["Canadian Tire"] = "ca",
        ["Gilles Villeneuve"] = "ca",
        // Australie
        ["Sydney"] = "au", ["Bathurst"] = "au", ["Phillip Island"] = "au",
        ["Albert Park"] = "au",
        // Malaisie
        ["Sepang"] = "my",
        // Singapour
        ["Marina Bay"] = "sg", ["Singapore"] = "sg",
        // Afrique du Sud
        ["Kyalami"] = "za",
        // Argentine
        ["Buenos Aires"] = "ar", ["Termas"] = "ar",
        // Belgique suite
        ["Zolder"] = "be",
    };

    /// <summary>
    /// Mapping marque de voiture → slug logo (https://www.simrace-portal.example/logos/{slug}.png).
    /// Le matching se fait par StartsWith / Contains dans PlayerCarModel pour tolerer les
    /// noms variant ("Aston Martin Valkyrie LMH" / "Valkyrie LMH").
    /// </summary>
    private static readonly (string Name, string Slug)[] _carBrands =
    {
        ("Aston Martin", "aston_martin"),
        ("Mercedes-AMG", "mercedes"),
        ("Mercedes AMG", "mercedes"),
        ("Mercedes", "mercedes"),
        ("Isotta Fraschini", "isotta-fraschini"),
        ("Alfa Romeo", "alfa_romeo"),
        ("Audi", "audi"),
        ("BMW", "bmw"),
        ("Cadillac", "cadillac"),
        ("Chevrolet", "chevrolet"),
        ("Corvette", "chevrolet"),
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
    /// Connection details for the server-fed overlays. The API base, key and pilot id are required
    /// at construction; country code and team logo address default to empty.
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

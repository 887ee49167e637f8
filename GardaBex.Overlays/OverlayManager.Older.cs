/*
 * Manages up to seven overlay windows, at most one per OverlayKind, and keeps the shared
 * OverlaySettings in step with what is shown. Show, Hide and Toggle create or close windows and
 * record each kind's Enabled flag, while the Update, opacity, volume and voice methods copy the
 * current window reference and queue work on its Dispatcher. Race control and race radio are
 * web-based windows that open only when the four-argument constructor supplied an API base and
 * key. When a VR mirror registry is active, those two are registered under "race_control" and
 * "race_radio" with placements from the provider or the fallbacks. Moves, resizes and setting
 * changes all surface through SettingsChanged.
 */
using System.Windows;
using Microsoft.Extensions.Logging;
using GardaBex.Overlays.Windows;

namespace GardaBex.Overlays;

public sealed class OverlayManager : IOverlayManager, IDisposable
{
    private readonly ILogger<OverlayManager> _logger;
    private readonly OverlaySettings _settings;

    private readonly Uri? _apiBase;
    private readonly string? _apiKey;
    /// <summary>
    /// Replaceable at any time through SetVrRegistry, and read again each time a web overlay opens
    /// or closes.
    /// </summary>
    private IVrMirrorRegistry? _vrRegistry;

    /// <summary>
    /// Resolver for the per-overlay VR placement.
    /// The Desktop process installs it after publishing the shell config.
    /// Null ⇒ falls back to the RACE_CONTROL defaults, which mirror the VR
    /// shell's compile-time placement.
    /// </summary>
    private Func<string, VrMirrorPlacement>? _vrPlacementProvider;

    /// <summary>
    /// Each window field is non-null only while that window is open; the Closed handlers set it
    /// back to null, and IsOpen reads these fields.
    /// </summary>
    private PilotOverlay? _pilot;
    private BestTimesOverlay? _bestTimes;
    private CareerOverlay? _career;
    private DeltaCoverOverlay? _deltaCover;
    private ConnectionOverlay? _connection;
    private RaceControlOverlay? _raceControl;
    private RaceRadioOverlay? _raceRadio;

    // VR mirror placements fetched from the backend; the
    // resolver lives in Desktop (IOverlayVrConfigService). Safety fallbacks
    // mirror the VR shell's compile-time previous placement so the overlay is
    // still usable if no resolver is wired (desktop-only fallback).
    private VrMirrorPlacement RaceControlPlacement() =>
        _vrPlacementProvider?.Invoke("race_control") ?? RaceControlVrFallback;

    private VrMirrorPlacement RaceRadioPlacement() =>
        _vrPlacementProvider?.Invoke("race_radio") ?? RaceRadioVrFallback;

    /// <summary>
    /// Fallbacks for the two registry keys; race radio sits lower (Y -0.10 against 0.10), is
    /// narrower (0.7 against 0.9) and is turned by a 0.30 yaw.
    /// </summary>
    private static readonly VrMirrorPlacement RaceControlVrFallback =
        new(Width: 0.9f, Distance: -1.2f, Y: 0.10f, Yaw: 0.00f, Enabled: false);
    private static readonly VrMirrorPlacement RaceRadioVrFallback =
        new(Width: 0.7f, Distance: -1.2f, Y: -0.10f, Yaw: 0.30f, Enabled: false);

    /// <summary>
    /// Passes null for apiBase and apiKey, so a manager built this way never opens race control or
    /// race radio; OpenRaceControl and OpenRaceRadio log a warning and return.
    /// </summary>
    public OverlayManager(OverlaySettings settings, ILogger<OverlayManager> logger)
        : this(settings, logger, null, null)
    {
    }

    /// <summary>
    /// Consulted only when a web overlay is registered, so a new provider affects later
    /// registrations, not mirrors already registered.
    /// </summary>
    public void SetVrPlacementProvider(Func<string, VrMirrorPlacement>? provider)
    {
        _vrPlacementProvider = provider;
    }

    /// <summary>
    /// The new registry is stored before registering, so windows opened later and their Closed
    /// handlers also use it.
    /// </summary>
    public void SetVrRegistry(IVrMirrorRegistry? registry)
    {
        _vrRegistry = registry;

        // If overlays are already open when VR becomes available (or the registry is replaced),
        // register them immediately so the mirror starts without reopening overlays.
        if (registry is not null && registry.IsActive)
        {
            if (_raceControl is not null)
            {
                registry.Register("race_control", _raceControl, RaceControlPlacement());
            }

            if (_raceRadio is not null)
            {
                registry.Register("race_radio", _raceRadio, RaceRadioPlacement());
            }
        }
        else
        {
            // Reached when the registry is null or inactive; both keys are removed from this
            // registry whether or not they were registered.
            registry?.Unregister("race_control");
            registry?.Unregister("race_radio");
        }
    }

    /// <summary>
    /// Only settings is null-checked; apiBase and apiKey may be null and are checked again each
    /// time a web overlay is opened.
    /// </summary>
    public OverlayManager(OverlaySettings settings, ILogger<OverlayManager> logger, Uri? apiBase, string? apiKey)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;
        _logger = logger;
        _apiBase = apiBase;
        _apiKey = apiKey;
    }
    /// <summary>
    /// Raised by SetOpacity, SetVolume and RaiseSettings, so window moves and resizes as well as
    /// Show and Hide fire it.
    /// </summary>
    public event EventHandler? SettingsChanged;
    /// <summary>
    /// Forwarded from both web overlays, with this manager as sender.
    /// </summary>
    public event EventHandler? RaceEnded;
    /// <summary>
    /// Carries the int that the race radio window reports with its own DcPromptShown.
    /// </summary>
    public event EventHandler<int>? DcPromptShown;

    /// <summary>
    /// Délégué au web VR : pré-enregistrement d'un vocal DC uploadé desktop
    /// Tuple = (MessageId, DurationMs, ProofUrl).
    /// </summary>
    public event EventHandler<(int MessageId, int DurationMs, string ProofUrl)>? DcVoice;

    public OverlaySettings Settings => _settings;

    /// <summary>
    /// Reflects whether a window object is held, so a window the user closed reads as closed once
    /// its Closed handler has run; unknown kinds read as closed.
    /// </summary>
    public bool IsOpen(OverlayKind kind) => kind switch
    {
        OverlayKind.Pilot => _pilot is not null,
        OverlayKind.BestTimes => _bestTimes is not null,
        OverlayKind.Career => _career is not null,
        OverlayKind.DeltaCover => _deltaCover is not null,
        OverlayKind.Connection => _connection is not null,
        OverlayKind.RaceControl => _raceControl is not null,
        OverlayKind.RaceRadio => _raceRadio is not null,
        _ => false
    };

    /// <summary>
    /// Toggling an open kind hides it and records Enabled false; toggling a closed kind calls Show,
    /// which may still leave it closed for the web overlays.
    /// </summary>
    public void Toggle(OverlayKind kind)
    {
        if (IsOpen(kind))
        {
            Hide(kind);
        }
        else
        {
            Show(kind);
        }
    }

    /// <summary>
    /// Calling Show on an open kind does not create a second window; the Open method activates the
    /// existing one instead.
    /// </summary>
    public void Show(OverlayKind kind)
    {
        switch (kind)
        {
            case OverlayKind.Pilot: OpenPilot(); break;
            case OverlayKind.BestTimes: OpenBestTimes(); break;
            case OverlayKind.Career: OpenCareer(); break;
            case OverlayKind.DeltaCover: OpenDeltaCover(); break;
            case OverlayKind.Connection: OpenConnection(); break;
            case OverlayKind.RaceControl: OpenRaceControl(); break;
            case OverlayKind.RaceRadio: OpenRaceRadio(); break;
        }
        // Records Enabled false when OpenRaceControl or OpenRaceRadio returned early without an
        // API base or key, so the saved state claims no window that never opened.
        RaiseSettings(kind, IsOpen(kind));
    }

    /// <summary>
    /// Closing first and then clearing the field keeps Hide harmless on a kind that is already
    /// closed, and Enabled is set to false in every case.
    /// </summary>
    public void Hide(OverlayKind kind)
    {
        switch (kind)
        {
            case OverlayKind.Pilot: _pilot?.Close(); _pilot = null; break;
            case OverlayKind.BestTimes: _bestTimes?.Close(); _bestTimes = null; break;
            case OverlayKind.Career: _career?.Close(); _career = null; break;
            case OverlayKind.DeltaCover: _deltaCover?.Close(); _deltaCover = null; break;
            case OverlayKind.Connection: _connection?.Close(); _connection = null; break;
            case OverlayKind.RaceControl: _raceControl?.Close(); _raceControl = null; break;
            case OverlayKind.RaceRadio: _raceRadio?.Close(); _raceRadio = null; break;
        }
        RaiseSettings(kind, false);
    }

    /// <summary>
    /// Raises SettingsChanged seven times, once per kind, and records every kind as disabled.
    /// </summary>
    public void HideAll()
    {
        Hide(OverlayKind.Pilot);
        Hide(OverlayKind.BestTimes);
        Hide(OverlayKind.Career);
        Hide(OverlayKind.DeltaCover);
        Hide(OverlayKind.Connection);
        Hide(OverlayKind.RaceControl);
        Hide(OverlayKind.RaceRadio);
    }

    public void SetOpacity(OverlayKind kind, double opacity)
    {
        // Out-of-range values are clamped, for example 1.4 becomes 1.0 and -0.2 becomes 0.0.
        var clamped = Math.Clamp(opacity, 0.0, 1.0);
        switch (kind)
        {
            case OverlayKind.Pilot:
                _settings.Pilot.Opacity = clamped;
                // The lambda reads the field again on the UI thread, so a window closed before the
                // queued call runs is skipped.
                _pilot?.Dispatcher.BeginInvoke(() => _pilot?.UpdateBackgroundOpacity(clamped));
                break;
            case OverlayKind.BestTimes:
                _settings.BestTimes.Opacity = clamped;
                _bestTimes?.Dispatcher.BeginInvoke(() => _bestTimes?.UpdateBackgroundOpacity(clamped));
                break;
            case OverlayKind.Career:
                _settings.Career.Opacity = clamped;
                _career?.Dispatcher.BeginInvoke(() => _career?.UpdateBackgroundOpacity(clamped));
                break;
            case OverlayKind.DeltaCover:
                _settings.DeltaCover.Opacity = clamped;
                _deltaCover?.Dispatcher.BeginInvoke(() => _deltaCover?.UpdateBackgroundOpacity(clamped));
                break;
            case OverlayKind.Connection:
                _settings.Connection.Opacity = clamped;
                _connection?.Dispatcher.BeginInvoke(() => _connection?.UpdateBackgroundOpacity(clamped));
                break;
            // For the two web overlays only the stored value changes; no call reaches the open
            // window here.
            case OverlayKind.RaceControl:
                _settings.RaceControl.Opacity = clamped;
                break;
            case OverlayKind.RaceRadio:
                _settings.RaceRadio.Opacity = clamped;
                break;
        }
        // Raised even when kind matches no case.
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Unknown kinds report full opacity, 1.0.
    /// </summary>
    public double GetOpacity(OverlayKind kind) => kind switch
    {
        OverlayKind.Pilot => _settings.Pilot.Opacity,
        OverlayKind.BestTimes => _settings.BestTimes.Opacity,
        OverlayKind.Career => _settings.Career.Opacity,
        OverlayKind.DeltaCover => _settings.DeltaCover.Opacity,
        OverlayKind.Connection => _settings.Connection.Opacity,
        OverlayKind.RaceControl => _settings.RaceControl.Opacity,
        OverlayKind.RaceRadio => _settings.RaceRadio.Opacity,
        _ => 1.0
    };

    public void UpdateLiveData(OverlayLiveData data)
    {
        ArgumentNullException.ThrowIfNull(data);
        // Copying the field into a local lets the queued lambda use the window captured now, even
        // if the field is cleared before the lambda runs.
        var pilot = _pilot;
        if (pilot is not null)
        {
            // Work is queued asynchronously, so the data object is read later on the window's
            // thread.
            pilot.Dispatcher.BeginInvoke(() =>
            {
                pilot.SetPilotName(data.PilotName);
                pilot.SetLastLap(data.LastLapFormatted, data.LastLapHighlight);
                pilot.SetSessionBest(data.SessionBestFormatted);
            });
        }
        var bestTimes = _bestTimes;
        if (bestTimes is not null)
        {
            bestTimes.Dispatcher.BeginInvoke(() =>
            {
                bestTimes.SetTrack(data.TrackName, data.CarClass);
            });
        }
        var career = _career;
        if (career is not null)
        {
            career.Dispatcher.BeginInvoke(() =>
            {
                career.SetPilotName(data.PilotName);
                career.SetTrack(data.TrackName, data.CarClass);
            });
        }
    }

    public void UpdateRecords(
        string? personalBestFormatted,
        string? categoryRecordFormatted,
        string? categoryRecordPilot,
        string? categoryRecordCountryCode,
        int rankingPosition,
        int rankingTotal,
        string? carClass)
    {
        // Only the pilot window shows records; with it closed the call does nothing.
        var pilot = _pilot;
        if (pilot is null)
        {
            return;
        }
        pilot.Dispatcher.BeginInvoke(() =>
        {
            pilot.SetCategoryRecord(categoryRecordFormatted, categoryRecordPilot);
            // The personal best is always shown with no session delta and without the
            // personal-best marking.
            pilot.SetPersonalBest(personalBestFormatted, sessionDelta: null, isPersonalBest: false);
            pilot.SetRanking(rankingPosition, rankingTotal, carClass);
        });
    }

    public void UpdateBestTimes(
        IReadOnlyList<BestTimeEntry> entries,
        int playerPosition,
        int totalPlayers)
    {
        // Null entries throw even when the best-times window is closed, because the check comes
        // before the open check.
        ArgumentNullException.ThrowIfNull(entries);
        var bestTimes = _bestTimes;
        if (bestTimes is null)
        {
            return;
        }
        bestTimes.Dispatcher.BeginInvoke(() =>
        {
            bestTimes.UpdateEntries(entries);
            bestTimes.SetPlayerPosition(playerPosition, totalPlayers);
        });
    }

    public void UpdateCareer(IReadOnlyList<CareerEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        var career = _career;
        if (career is null)
        {
            return;
        }
        career.Dispatcher.BeginInvoke(() => career.UpdateEntries(entries));
    }

    public void UpdateConnection(OverlayConnectionStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        var connection = _connection;
        if (connection is null)
        {
            return;
        }
        // Only the Connected, EventName and OrgLogoUrl values of status reach the window.
        connection.Dispatcher.BeginInvoke(() => connection.UpdateStatus(status.Connected, status.EventName, status.OrgLogoUrl));
    }

    public void UpdateRaceControl(RaceControlStatus status)
    {
        // RACE CONTROL is now a WebView2 to the official web overlay, which
        // fetches HasActivePenalty/ActiveFlag/ReplayStatus on its own. The 2Hz push
        // from VrOverlayContextMonitor is therefore a no-op here; we keep the method
        // for API stability (mock, test helpers).
    }

    public void SetVolume(OverlayKind kind, double volume)
    {
        // Clamped to 0.0–1.0 like opacity; other kinds store nothing but still raise
        // SettingsChanged.
        var clamped = Math.Clamp(volume, 0.0, 1.0);
        switch (kind)
        {
            case OverlayKind.RaceControl:
                _settings.RaceControl.Volume = clamped;
                _raceControl?.Dispatcher.BeginInvoke(() => _raceControl?.SetVolume(clamped));
                break;
            case OverlayKind.RaceRadio:
                _settings.RaceRadio.Volume = clamped;
                _raceRadio?.Dispatcher.BeginInvoke(() => _raceRadio?.SetVolume(clamped));
                break;
        }
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Only the two web overlays carry a volume; other kinds report 1.0.
    /// </summary>
    public double GetVolume(OverlayKind kind) => kind switch
    {
        OverlayKind.RaceControl => _settings.RaceControl.Volume,
        OverlayKind.RaceRadio => _settings.RaceRadio.Volume,
        _ => 1.0
    };

    /// <summary>
    /// The five desktop windows go through OverlayEditModeHelper with a display label, while the
    /// two web overlays switch through their own EnterEditMode and ExitEditMode; closed windows are
    /// skipped.
    /// </summary>
    public void SetEditMode(bool enabled)
    {
        ApplyEditMode(_pilot, "Pilot", enabled);
        ApplyEditMode(_bestTimes, "Classement", enabled);
        ApplyEditMode(_career, "Carrière", enabled);
        ApplyEditMode(_deltaCover, "Delta cover", enabled);
        ApplyEditMode(_connection, "Connection", enabled);
        ApplyWebViewEditMode(_raceControl, enabled);
        ApplyWebViewEditMode(_raceRadio, enabled);
    }

    /// <summary>
    /// Two overloads exist because RaceControlOverlay and RaceRadioOverlay are separate types; both
    /// queue the switch on the window's Dispatcher and swallow InvalidOperationException.
    /// </summary>
    private static void ApplyWebViewEditMode(RaceControlOverlay? rc, bool enabled)
    {
        if (rc is null)
        {
            return;
        }
        rc.Dispatcher.BeginInvoke(() =>
        {
            try
            {
                if (enabled)
                {
                    rc.EnterEditMode();
                }
                else
                {
                    rc.ExitEditMode();
                }
            }
            catch (InvalidOperationException)
            {
                // WebView2 not yet initialized — race happened during ToggleEditMode.
            }
        });
    }

    private static void ApplyWebViewEditMode(RaceRadioOverlay? rr, bool enabled)
    {
        if (rr is null)
        {
            return;
        }
        rr.Dispatcher.BeginInvoke(() =>
        {
            try
            {
                if (enabled)
                {
                    rr.EnterEditMode();
                }
                else
                {
                    rr.ExitEditMode();
                }
            }
            catch (InvalidOperationException)
            {
            }
        });
    }

    /// <summary>
    /// Accepts any Window, which is how the five desktop overlay types are passed in.
    /// </summary>
    private static void ApplyEditMode(Window? window, string name, bool enabled)
    {
        if (window is null)
        {
            return;
        }
        window.Dispatcher.BeginInvoke(() =>
        {
            try
            {
                OverlayEditModeHelper.SetEditMode(window, name, enabled);
            }
            catch (InvalidOperationException)
            {
                // Window in the middle of closing — safe to ignore.
            }
        });
    }

    // Dev/QA — relais du test micro/drapeau mock.
    public bool IsTestSequenceActive => _testActive;

    /// <summary>
    /// Does nothing while race radio is closed; otherwise the message id is handed to the window on
    /// its UI thread.
    /// </summary>
    public void StartVoiceRecording(int messageId)
    {
        var rr = _raceRadio;
        rr?.Dispatcher.BeginInvoke(() => rr.StartVoiceRecording(messageId));
    }

    public void StopVoiceRecording()
    {
        var rr = _raceRadio;
        rr?.Dispatcher.BeginInvoke(() => rr.StopVoiceRecording());
    }

    public void MarkVoiceSent(int messageId, bool ok)
    {
        var rr = _raceRadio;
        rr?.Dispatcher.BeginInvoke(() => rr.MarkVoiceSent(messageId, ok));
    }

    // RACE CONTROL — séquence mock pour tester les notifications (drapeaux + radio DC).
    private bool _testActive;

    /// <summary>
    /// Acts as a switch on _testActive: the first call shows test content, the next call restores
    /// live content.
    /// </summary>
    public void RunTestSequence()
    {
        if (_testActive)
        {
            _testActive = false;
            // Restores the LIVE status on the connection window and sends both web overlays back
            // to their live pages.
            _connection?.Dispatcher.BeginInvoke(() => _connection.UpdateStatus(true, "LIVE", string.Empty));
            var rcOff = _raceControl;
            var rrOff = _raceRadio;
            rcOff?.Dispatcher.BeginInvoke(() => rcOff.NavigateToLive());
            rrOff?.Dispatcher.BeginInvoke(() => rrOff.NavigateToLive());
            return;
        }

        // The flag is set before opening, so it stays set even if Show cannot open the web
        // overlays for lack of an API base or key.
        _testActive = true;
        _connection?.Dispatcher.BeginInvoke(() => _connection.UpdateStatus(true, "TEST", string.Empty));
        if (!IsOpen(OverlayKind.RaceControl))
        {
            // Show records Enabled true for the web overlay when it opens, so the test leaves the
            // overlay marked as enabled.
            Show(OverlayKind.RaceControl);
        }

        if (!IsOpen(OverlayKind.RaceRadio))
        {
            Show(OverlayKind.RaceRadio);
        }

        // Read after the Show calls, because Show assigns these fields; if a window could not
        // open, its navigation is skipped.
        var rc = _raceControl;
        var rr = _raceRadio;
        rc?.Dispatcher.BeginInvoke(() => rc.NavigateTo("https://www.racing-portal.example/overlay_test_flag.php"));
        rr?.Dispatcher.BeginInvoke(() => rr.NavigateTo("https://www.racing-portal.example/overlay_test_radio.php"));
    }

    /// <summary>
    /// Creation pattern shared by the Open methods: reuse and activate an existing window,
    /// otherwise build one from its settings, wire handlers, show it and log.
    /// </summary>
    private void OpenPilot()
    {
        if (_pilot is not null)
        {
            _pilot.Activate();
            return;
        }
        _pilot = new PilotOverlay(_settings.Pilot);
        // Position handlers call RaiseSettings without a kind, so only X and Y change and Enabled
        // is left as is.
        _pilot.PositionChanged += (_, p) => { _settings.Pilot.X = p.X; _settings.Pilot.Y = p.Y; RaiseSettings(); };
        _pilot.Closed += (_, _) => _pilot = null;
        _pilot.Show();
        _logger.LogInformation("Overlay opened: Pilot");
    }

    private void OpenBestTimes()
    {
        if (_bestTimes is not null)
        {
            _bestTimes.Activate();
            return;
        }
        _bestTimes = new BestTimesOverlay(_settings.BestTimes);
        _bestTimes.PositionChanged += (_, p) => { _settings.BestTimes.X = p.X; _settings.BestTimes.Y = p.Y; RaiseSettings(); };
        _bestTimes.Closed += (_, _) => _bestTimes = null;
        _bestTimes.Show();
        _logger.LogInformation("Overlay opened: BestTimes");
    }

    private void OpenCareer()
    {
        if (_career is not null)
        {
            _career.Activate();
            return;
        }
        _career = new CareerOverlay(_settings.Career);
        _career.PositionChanged += (_, p) => { _settings.Career.X = p.X; _settings.Career.Y = p.Y; RaiseSettings(); };
        _career.Closed += (_, _) => _career = null;
        _career.Show();
        _logger.LogInformation("Overlay opened: Career");
    }

    private void OpenDeltaCover()
    {
        if (_deltaCover is not null)
        {
            _deltaCover.Activate();
            return;
        }
        _deltaCover = new DeltaCoverOverlay(_settings.DeltaCover);
        _deltaCover.PositionChanged += (_, p) => { _settings.DeltaCover.X = p.X; _settings.DeltaCover.Y = p.Y; RaiseSettings(); };
        // Delta cover and connection also report user resizes, which are written to Width and
        // Height.
        _deltaCover.SizeChangedByUser += (_, s) => { _settings.DeltaCover.Width = s.Width; _settings.DeltaCover.Height = s.Height; RaiseSettings(); };
        _deltaCover.Closed += (_, _) => _deltaCover = null;
        _deltaCover.Show();
        _logger.LogInformation("Overlay opened: DeltaCover");
    }

    private void OpenConnection()
    {
        if (_connection is not null)
        {
            _connection.Activate();
            return;
        }
        _connection = new ConnectionOverlay(_settings.Connection);
        _connection.PositionChanged += (_, p) => { _settings.Connection.X = p.X; _settings.Connection.Y = p.Y; RaiseSettings(); };
        _connection.SizeChangedByUser += (_, s) => { _settings.Connection.Width = s.Width; _settings.Connection.Height = s.Height; RaiseSettings(); };
        _connection.Closed += (_, _) => _connection = null;
        _connection.Show();
        _logger.LogInformation("Overlay opened: Connection");
    }

    private void OpenRaceControl()
    {
        // This check runs before the existing-window check, so without credentials even an open
        // window is not activated.
        if (_apiBase is null || string.IsNullOrEmpty(_apiKey))
        {
            _logger.LogWarning("Race control toggle ignored: no apiBase/apiKey wired into OverlayManager.");
            return;
        }
        // Route WebView2 internal errors (runtime install, COMException, 0x8007139F, etc.)
        // to the structured logger so they appear in the primary startup log
        // instead of only in the silent async-error box.
        if (WebView2Host.Warn is null)
        {
            // Installed only when no handler is set yet, so a Warn handler that is already present
            // is kept.
            WebView2Host.Warn = (m, ex) => _logger.LogWarning(ex, "WebView2: {Message}", m);
        }
        if (_raceControl is not null)
        {
            _raceControl.Activate();
            return;
        }
        _raceControl = new RaceControlOverlay(_settings.RaceControl, _apiBase, _apiKey);
        _raceControl.PositionChanged += (_, p) => { _settings.RaceControl.X = p.X; _settings.RaceControl.Y = p.Y; RaiseSettings(); };
        _raceControl.SizeChangedByUser += (_, s) => { _settings.RaceControl.Width = s.Width; _settings.RaceControl.Height = s.Height; RaiseSettings(); };
        // Unregistering before clearing the field removes the VR mirror whenever the window
        // closes, whether through Hide or by the user.
        _raceControl.Closed += (_, _) =>
        {
            _vrRegistry?.Unregister("race_control");
            _raceControl = null;
        };
        _raceControl.RaceEnded += (_, _) => RaceEnded?.Invoke(this, EventArgs.Empty);
        _raceControl.Show();
        // Registration happens after Show and only while the registry is active; a registry that
        // becomes active later registers the open window through SetVrRegistry.
        if (_vrRegistry?.IsActive == true)
        {
            _vrRegistry.Register("race_control", _raceControl, RaceControlPlacement());
        }

        _logger.LogInformation("Overlay opened: RaceControl (WebView2 → race_overlay.php)");
    }

    private void OpenRaceRadio()
    {
        if (_apiBase is null || string.IsNullOrEmpty(_apiKey))
        {
            _logger.LogWarning("Race radio toggle ignored: no apiBase/apiKey wired into OverlayManager.");
            return;
        }
        if (WebView2Host.Warn is null)
        {
            WebView2Host.Warn = (m, ex) => _logger.LogWarning(ex, "WebView2: {Message}", m);
        }
        if (_raceRadio is not null)
        {
            _raceRadio.Activate();
            return;
        }
        _raceRadio = new RaceRadioOverlay(_settings.RaceRadio, _apiBase, _apiKey);
        _raceRadio.PositionChanged += (_, p) => { _settings.RaceRadio.X = p.X; _settings.RaceRadio.Y = p.Y; RaiseSettings(); };
        _raceRadio.SizeChangedByUser += (_, s) => { _settings.RaceRadio.Width = s.Width; _settings.RaceRadio.Height = s.Height; RaiseSettings(); };
        _raceRadio.Closed += (_, _) =>
        {
            _vrRegistry?.Unregister("race_radio");
            _raceRadio = null;
        };
        _raceRadio.RaceEnded += (_, _) => RaceEnded?.Invoke(this, EventArgs.Empty);
        // Race radio also forwards DC prompts and uploaded DC voice tuples, re-raised with this
        // manager as sender.
        _raceRadio.DcPromptShown += (_, mid) => DcPromptShown?.Invoke(this, mid);
        _raceRadio.DcVoice += (_, t) => DcVoice?.Invoke(this, t);
        _raceRadio.Show();
        if (_vrRegistry?.IsActive == true)
        {
            _vrRegistry.Register("race_radio", _raceRadio, RaceRadioPlacement());
        }

        _logger.LogInformation("Overlay opened: RaceRadio");
    }

    /// <summary>
    /// Enabled is written only when both arguments are given; SettingsChanged is raised in every
    /// case.
    /// </summary>
    private void RaiseSettings(OverlayKind? kind = null, bool? enabled = null)
    {
        if (kind is not null && enabled is not null)
        {
            switch (kind.Value)
        {
            case OverlayKind.Pilot: _settings.Pilot.Enabled = enabled.Value; break;
            case OverlayKind.BestTimes: _settings.BestTimes.Enabled = enabled.Value; break;
            case OverlayKind.Career: _settings.Career.Enabled = enabled.Value; break;
            case OverlayKind.DeltaCover: _settings.DeltaCover.Enabled = enabled.Value; break;
            case OverlayKind.Connection: _settings.Connection.Enabled = enabled.Value; break;
            case OverlayKind.RaceControl: _settings.RaceControl.Enabled = enabled.Value; break;
            case OverlayKind.RaceRadio: _settings.RaceRadio.Enabled = enabled.Value; break;
        }
        }
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Closing through HideAll also records every kind as disabled in the shared settings.
    /// </summary>
    public void Dispose()
    {
        HideAll();
    }
}

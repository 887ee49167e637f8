/*
 * Keeps at most one window per overlay kind in its own field, and opens, activates or closes it on
 * request. Every open, hide, move, resize, opacity or volume change is written into the shared
 * OverlaySettings object, and SettingsChanged is raised so a listener can save. Data pushes copy
 * the window field into a local and post the work with BeginInvoke to that window's Dispatcher.
 * The race control and radio overlays are WebView windows that need an API base and key. They are
 * mirrored into an optional VR registry, and their race-end, prompt, voice and audio events are
 * relayed outward. A test sequence sends those two overlays to a test page and restores them when
 * each reports its test ended, or when the sequence is stopped.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Threading;
using GardaBex.Overlays.Windows;

namespace GardaBex.Overlays;

/// <summary>
/// Tracks which overlay windows are open and exposes toggles, opacity,
/// volume and live-data pushes. Work on a window is posted to its own Dispatcher.
/// </summary>
public sealed class OverlayManager : IOverlayManager, IDisposable
{
    private readonly ILogger<OverlayManager> _logger;
    private readonly OverlaySettings _settings;
    /// <summary>
    /// The API base and key are handed to the race control and radio windows; a null base or a null
    /// or empty key makes both opens return without a window.
    /// </summary>
    private readonly Uri? _apiBase;
    private readonly string? _apiKey;
    /// <summary>
    /// Kept so that windows opened later and their Closed handlers can register or unregister
    /// themselves; null means no VR mirroring at all.
    /// </summary>
    private IVrMirrorRegistry? _vrRegistry;
    /// <summary>
    /// Called with the overlay id ("race_control" or "race_radio") each time a placement is needed,
    /// so a provider can return a different placement on each registration.
    /// </summary>
    private Func<string, VrMirrorPlacement>? _vrPlacementProvider;

    /// <summary>
    /// Placements used whenever no placement provider has been set.
    /// </summary>
    private static readonly VrMirrorPlacement RaceControlVrFallback = new(0.9f, -1.2f, 0.1f, 0f, false);
    private static readonly VrMirrorPlacement RaceRadioVrFallback = new(0.7f, -1.2f, -0.1f, 0.3f, false);

    /// <summary>
    /// With no provider, the ?. call yields null and the ?? picks the fallback; with a provider
    /// set, its result is used.
    /// </summary>
    private VrMirrorPlacement RaceControlPlacement()
        => _vrPlacementProvider?.Invoke("race_control") ?? RaceControlVrFallback;

    private VrMirrorPlacement RaceRadioPlacement()
        => _vrPlacementProvider?.Invoke("race_radio") ?? RaceRadioVrFallback;

    // Open WPF windows, indexed by overlay kind. The Hide path nulls
    // these after Close() so the next Show() re-instantiates fresh.
    private PilotOverlay? _pilot;
    private BestTimesOverlay? _bestTimes;
    private CareerOverlay? _career;
    private DeltaCoverOverlay? _deltaCover;
    private ConnectionOverlay? _connection;
    /// <summary>
    /// The two WebView overlays are the only windows that take part in VR mirroring and the test
    /// sequence.
    /// </summary>
    private RaceControlOverlay? _raceControl;
    private RaceRadioOverlay? _raceRadio;

    /// <summary>
    /// With this constructor no API base or key is stored, so Show for RaceControl or RaceRadio is
    /// always refused with a warning.
    /// </summary>
    public OverlayManager(OverlaySettings settings, ILogger<OverlayManager> logger)
        : this(settings, logger, null, null) { }

    /// <summary>
    /// VR: fournit le placement d'un overlay à la volée, avec un placement
    /// par défaut quand aucun fournisseur n'est renseigné.
    /// </summary>
    public void SetVrPlacementProvider(Func<string, VrMirrorPlacement>? provider)
        => _vrPlacementProvider = provider;

    /// <summary>
    /// Câble le registre VR : les overlays webview live actuellement
    /// ouverts sont enregistrés dès l'activation du registre (et retirés à la
    /// désactivation), comme ceux ouverts ensuite par <see cref="OpenRaceControl"/>/
    /// <see cref="OpenRaceRadio"/>. Le registre passé en paramètre est aussi
    /// mémorisé pour toute fenêtre ouverte ultérieurement.
    /// </summary>
    public void SetVrRegistry(IVrMirrorRegistry? registry)
    {
        // Stored before registering, so windows opened from now on consult the new registry
        // through OpenRaceControl and OpenRaceRadio.
        _vrRegistry = registry;
        if (registry?.IsActive == true)
        {
            // The placement is read from the provider at this moment; a later change in the
            // provider is not pushed to windows already registered.
            if (_raceControl is not null) registry.Register("race_control", _raceControl, RaceControlPlacement());
            if (_raceRadio is not null) registry.Register("race_radio", _raceRadio, RaceRadioPlacement());
        }
        else
        {
            // Runs when the registry is inactive; with a null registry the ?. skips both calls.
            registry?.Unregister("race_control");
            registry?.Unregister("race_radio");
        }
    }

    public OverlayManager(OverlaySettings settings, ILogger<OverlayManager> logger, Uri? apiBase, string? apiKey)
    {
        // Only settings is checked here; every open and every setter dereferences it.
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;
        _logger = logger;
        _apiBase = apiBase;
        _apiKey = apiKey;
    }

    /// <summary>
    /// Raised after opacity and volume setters, window moves and resizes, and every Show or Hide,
    /// whether or not a value actually changed.
    /// </summary>
    public event EventHandler? SettingsChanged;

    /// <summary>
    /// Raised when the race control or radio overlay reports that the race ended.
    /// </summary>
    public event EventHandler? RaceEnded;

    /// <summary>
    /// A prompt was shown by the radio overlay (the int is the message id;
    /// only raised for ids above 0).
    /// </summary>
    public event EventHandler<int>? DcPromptShown;

    /// <summary>
    /// Voice event relayed from the radio overlay: message id, recording
    /// duration in milliseconds and base64 audio.
    /// </summary>
    public event EventHandler<(int MessageId, int DurationMs, string AudioBase64)>? DcVoice;

    public OverlaySettings Settings => _settings;

    /// <summary>
    /// Reads only the window fields; because each window's Closed handler nulls its field, a window
    /// closed by the user reads as not open. Kinds outside the switch give false.
    /// </summary>
    public bool IsOpen(OverlayKind kind) => kind switch
    {
        OverlayKind.Pilot       => _pilot  is not null,
        OverlayKind.BestTimes   => _bestTimes is not null,
        OverlayKind.Career      => _career is not null,
        OverlayKind.DeltaCover  => _deltaCover is not null,
        OverlayKind.Connection  => _connection is not null,
        OverlayKind.RaceControl => _raceControl is not null,
        OverlayKind.RaceRadio   => _raceRadio is not null,
        _ => false,
    };

    public void Toggle(OverlayKind kind)
    {
        // For a race overlay with no API key, each Toggle tries Show again, gets refused and
        // leaves Enabled false.
        if (IsOpen(kind)) Hide(kind); else Show(kind);
    }

    public void Show(OverlayKind kind)
    {
        // Each open method reuses an existing window by calling Activate instead of creating a
        // second one.
        switch (kind)
        {
            case OverlayKind.Pilot:       OpenPilot();       break;
            case OverlayKind.BestTimes:   OpenBestTimes();   break;
            case OverlayKind.Career:      OpenCareer();      break;
            case OverlayKind.DeltaCover:  OpenDeltaCover();  break;
            case OverlayKind.Connection:  OpenConnection();  break;
            case OverlayKind.RaceControl: OpenRaceControl(); break;
            case OverlayKind.RaceRadio:   OpenRaceRadio();   break;
        }
        // Writes Enabled through RaiseSettings after the open call: false when it was refused.
        RaiseSettings(kind, IsOpen(kind));
    }

    /// <summary>
    /// Close raises the window's Closed event, whose handler also nulls the field and, for the two
    /// WebView overlays, unregisters them from the VR registry; the explicit null below covers the
    /// field either way.
    /// </summary>
    public void Hide(OverlayKind kind)
    {
        switch (kind)
        {
            case OverlayKind.Pilot:
                _pilot?.Close(); _pilot = null;
                break;
            case OverlayKind.BestTimes:
                _bestTimes?.Close(); _bestTimes = null;
                break;
            case OverlayKind.Career:
                _career?.Close(); _career = null;
                break;
            case OverlayKind.DeltaCover:
                _deltaCover?.Close(); _deltaCover = null;
                break;
            case OverlayKind.Connection:
                _connection?.Close(); _connection = null;
                break;
            case OverlayKind.RaceControl:
                _raceControl?.Close(); _raceControl = null;
                break;
            case OverlayKind.RaceRadio:
                _raceRadio?.Close(); _raceRadio = null;
                break;
        }
        // Called even when the overlay was already closed, so Enabled becomes false and
        // SettingsChanged fires on every Hide.
        RaiseSettings(kind, false);
    }

    /// <summary>
    /// SettingsChanged is raised seven times, once for each kind.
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

    // ---- Opacity ----------------------------------------------------------

    public void SetOpacity(OverlayKind kind, double opacity)
    {
        // Example: 1.4 is stored as 1.0 and -0.2 as 0.0.
        var clamped = Math.Clamp(opacity, 0.0, 1.0);
        switch (kind)
        {
            case OverlayKind.Pilot:
                _settings.Pilot.Opacity = clamped;
                // The value is kept in the settings object even when no window is open; that same
                // settings object is passed to the next window's constructor.
                _pilot?.Dispatcher.BeginInvoke(() => _pilot!.UpdateBackgroundOpacity(clamped));
                break;
            case OverlayKind.BestTimes:
                _settings.BestTimes.Opacity = clamped;
                _bestTimes?.Dispatcher.BeginInvoke(() => _bestTimes!.UpdateBackgroundOpacity(clamped));
                break;
            case OverlayKind.Career:
                _settings.Career.Opacity = clamped;
                _career?.Dispatcher.BeginInvoke(() => _career!.UpdateBackgroundOpacity(clamped));
                break;
            case OverlayKind.DeltaCover:
                _settings.DeltaCover.Opacity = clamped;
                _deltaCover?.Dispatcher.BeginInvoke(() => _deltaCover!.UpdateBackgroundOpacity(clamped));
                break;
            case OverlayKind.Connection:
                _settings.Connection.Opacity = clamped;
                _connection?.Dispatcher.BeginInvoke(() => _connection!.UpdateBackgroundOpacity(clamped));
                break;
            // For the WebView overlays only the setting changes; no open window is updated by this
            // call.
            case OverlayKind.RaceControl:
                _settings.RaceControl.Opacity = clamped;
                break;
            case OverlayKind.RaceRadio:
                _settings.RaceRadio.Opacity = clamped;
                break;
        }
        // Raised for any kind, including kinds that match no case and change nothing.
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Kinds that match no case report 1.0, fully opaque.
    /// </summary>
    public double GetOpacity(OverlayKind kind) => kind switch
    {
        OverlayKind.Pilot       => _settings.Pilot.Opacity,
        OverlayKind.BestTimes   => _settings.BestTimes.Opacity,
        OverlayKind.Career      => _settings.Career.Opacity,
        OverlayKind.DeltaCover  => _settings.DeltaCover.Opacity,
        OverlayKind.Connection  => _settings.Connection.Opacity,
        OverlayKind.RaceControl => _settings.RaceControl.Opacity,
        OverlayKind.RaceRadio   => _settings.RaceRadio.Opacity,
        _ => 1.0,
    };

    // ---- Live-data push ----------------------------------------------------

    public void UpdateLiveData(OverlayLiveData data)
    {
        // The argument is checked before looking at any window, so null throws even when no
        // overlay is open.
        ArgumentNullException.ThrowIfNull(data);

        // Each posted call keeps the window it was posted for, since a close nulls the field first.
        var pilot = _pilot;
        if (pilot is not null)
        {
            pilot.Dispatcher.BeginInvoke(() =>
            {
                pilot.SetPilotName(data.PilotName);
                pilot.SetLastLap(data.LastLapFormatted, data.LastLapHighlight);
                pilot.SetSessionBest(data.SessionBestFormatted);
            });
        }
        // The best-times overlay only takes track and class from live data; delta cover and
        // connection overlays get nothing from this push.
        var bestTimes = _bestTimes;
        if (bestTimes is not null)
        {
            bestTimes.Dispatcher.BeginInvoke(() =>
                bestTimes.SetTrack(data.TrackName, data.CarClass));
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

    /// <summary>
    /// Only the pilot overlay takes records; when it is closed the call returns and the values are
    /// dropped until pushed again.
    /// </summary>
    public void UpdateRecords(string personalBestFormatted, string categoryRecordFormatted, string categoryRecordPilot,
        string categoryRecordCountryCode, int rankingPosition, int rankingTotal, string carClass)
    {
        var pilot = _pilot;
        if (pilot is null) return;

        pilot.Dispatcher.BeginInvoke(() =>
        {
            pilot.SetCategoryRecord(categoryRecordFormatted, categoryRecordPilot);
            pilot.SetPersonalBest(personalBestFormatted, null, false);
            pilot.SetRanking(rankingPosition, rankingTotal, carClass);
        });
    }

    public void UpdateBestTimes(IReadOnlyList<BestTimeEntry> entries, int playerPosition, int totalPlayers)
    {
        // Checked before the open test, so null throws even with the overlay closed.
        ArgumentNullException.ThrowIfNull(entries);

        var bestTimes = _bestTimes;
        if (bestTimes is null) return;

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
        if (career is null) return;

        career.Dispatcher.BeginInvoke(() =>
            career.UpdateEntries(entries));
    }

    /// <summary>
    /// Pushes connection-status updates to the ConnectionOverlay.
    /// </summary>
    public void UpdateConnection(OverlayConnectionStatus status)
    {
        // A null status throws before the open test, like the other push methods.
        ArgumentNullException.ThrowIfNull(status);

        var connection = _connection;
        if (connection is null) return;

        connection.Dispatcher.BeginInvoke(() =>
            connection.UpdateStatus(status.Connected, status.EventName, status.OrgLogoUrl));
    }

    /// <summary>
    /// Intentionally a no-op: the race control page fetches its own data.
    /// </summary>
    public void UpdateRaceControl(RaceControlStatus status)
    {
    }

    // ---- Volume + Edit mode ----------------------------------------------

    public void SetVolume(OverlayKind kind, double volume)
    {
        // Only the two WebView overlays hold a volume; other kinds store nothing but still raise
        // SettingsChanged.
        var clamped = Math.Clamp(volume, 0.0, 1.0);
        switch (kind)
        {
            case OverlayKind.RaceControl:
                _settings.RaceControl.Volume = clamped;
                _raceControl?.Dispatcher.BeginInvoke(() => _raceControl!.SetVolume(clamped));
                break;
            case OverlayKind.RaceRadio:
                _settings.RaceRadio.Volume = clamped;
                _raceRadio?.Dispatcher.BeginInvoke(() => _raceRadio!.SetVolume(clamped));
                break;
        }
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Kinds without a volume setting report 1.0.
    /// </summary>
    public double GetVolume(OverlayKind kind) => kind switch
    {
        OverlayKind.RaceControl => _settings.RaceControl.Volume,
        OverlayKind.RaceRadio   => _settings.RaceRadio.Volume,
        _ => 1.0,
    };

    /// <summary>
    /// Edit mode is applied to the windows open at this moment only; no flag is stored, so a window
    /// opened later does not start in edit mode from this call.
    /// </summary>
    public void SetEditMode(bool enabled)
    {
        ApplyEditMode(_pilot,       "Pilot",      enabled);
        ApplyEditMode(_bestTimes,   "Classement", enabled);
        ApplyEditMode(_career,      "Carrière",   enabled);
        ApplyEditMode(_deltaCover,  "Delta cover", enabled);
        ApplyEditMode(_connection,  "Connection",  enabled);
        // WebView-based overlays switch edit mode through their own page.
        ApplyWebViewEditMode(_raceControl, enabled);
        ApplyWebViewEditMode(_raceRadio,   enabled);
    }

    /// <summary>
    /// Separate overloads for the two WebView types, since each exposes its own EnterEditMode and
    /// ExitEditMode; an InvalidOperationException is swallowed, so a request made before the page
    /// is ready is dropped.
    /// </summary>
    private static void ApplyWebViewEditMode(RaceControlOverlay? rc, bool enabled)
    {
        if (rc is null) return;
        rc.Dispatcher.BeginInvoke(() =>
        {
            try { if (enabled) rc.EnterEditMode(); else rc.ExitEditMode(); }
            catch (InvalidOperationException) { /* WebView2 not ready yet */ }
        });
    }

    private static void ApplyWebViewEditMode(RaceRadioOverlay? rr, bool enabled)
    {
        if (rr is null) return;
        rr.Dispatcher.BeginInvoke(() =>
        {
            try { if (enabled) rr.EnterEditMode(); else rr.ExitEditMode(); }
            catch (InvalidOperationException) { /* WebView2 not ready yet */ }
        });
    }

    /// <summary>
    /// The name is passed to the helper as a label with the window; only InvalidOperationException
    /// is swallowed, and any other exception is raised on that window's dispatcher.
    /// </summary>
    private static void ApplyEditMode(Window? window, string name, bool enabled)
    {
        if (window is null) return;
        window.Dispatcher.BeginInvoke(() =>
        {
            try { OverlayEditModeHelper.SetEditMode(window, name, enabled); }
            catch (InvalidOperationException) { /* Window not ready yet */ }
        });
    }

    /// <summary>
    /// True while the overlay test sequence is running.
    /// </summary>
    public bool IsTestSequenceActive => _testActive;

    /// <summary>
    /// Voice recording lifecycle forwarded to the radio overlay; each call
    /// posts to the overlay's dispatcher.
    /// </summary>
    public void StartVoiceRecording(int messageId)
    {
        // The local copy keeps the posted call on the window seen here; with the radio overlay
        // closed the request is dropped.
        var rr = _raceRadio;
        rr?.Dispatcher.BeginInvoke(() => rr.StartVoiceRecording(messageId));
    }

    public void StopVoiceRecording()
    {
        var rr = _raceRadio;
        rr?.Dispatcher.BeginInvoke(() => rr.StopVoiceRecording());
    }

    /// <summary>
    /// The message id and result are forwarded unchanged to the radio overlay.
    /// </summary>
    public void MarkVoiceSent(int messageId, bool ok)
    {
        var rr = _raceRadio;
        rr?.Dispatcher.BeginInvoke(() => rr.MarkVoiceSent(messageId, ok));
    }

    /// <summary>
    /// Raised only by StopTestSequence and only when a sequence was active.
    /// </summary>
    public event EventHandler? TestSequenceEnded;

    /// <summary>
    /// Opens the RACE CONTROL and RADIO overlays on the test page. Already-open
    /// overlays are reused and return to live at the end; overlays that were
    /// closed are closed again at the end. Calling again while running stops early.
    /// </summary>
    public void RunTestSequence() => RunTestSequence(false);

    /// <summary>
    /// True from the start of RunTestSequence until StopTestSequence; every test callback checks it
    /// first.
    /// </summary>
    private bool _testActive;
    /// <summary>
    /// The query handed to NavigateToTest for both overlays, on each start and each loop restart.
    /// </summary>
    public const string TestQuery = "test=1";
    public const bool TestUsesDevServer = false;
    /// <summary>
    /// The done flags turn true once an overlay's test has ended or when it had no window at the
    /// start; the opened flags record that the test itself opened the window, so the test closes it
    /// again at the end.
    /// </summary>
    private bool _testRcDone, _testRrDone, _testOpenedRc, _testOpenedRr, _testLoop;
    /// <summary>
    /// Loop mode counts only while a sequence is running; StopTestSequence clears both.
    /// </summary>
    public bool IsTestLoopActive => _testActive && _testLoop;

    public void RunTestSequence(bool loop)
    {
        // A second call while running acts as a stop, so one entry point starts and stops.
        if (_testActive) { StopTestSequence(); return; }
        _testActive = true;
        _testLoop = loop;

        var connection = _connection;
        // The connection overlay, if open, shows the event name "TEST" while the sequence runs.
        connection?.Dispatcher.BeginInvoke(() => connection.UpdateStatus(true, "TEST", string.Empty));
        // Recorded before Show, so only windows that did not already exist are closed at the end.
        _testOpenedRc = !IsOpen(OverlayKind.RaceControl);
        _testOpenedRr = !IsOpen(OverlayKind.RaceRadio);
        // Show goes through RaiseSettings, so Enabled becomes true for windows the test opened,
        // and Hide later sets it back to false.
        if (_testOpenedRc) Show(OverlayKind.RaceControl);
        if (_testOpenedRr) Show(OverlayKind.RaceRadio);

        // A refused Show leaves the field null, so that overlay counts as done. Example: race
        // control open, radio closed and no API key; the radio open is refused, _testRrDone is
        // true, and only the race control test end is awaited.
        _testRcDone = _raceControl is null; _testRrDone = _raceRadio is null;
        var rc = _raceControl; var rr = _raceRadio;
        rc?.Dispatcher.BeginInvoke(() => rc.NavigateToTest(TestQuery, initialFallback: false));
        rr?.Dispatcher.BeginInvoke(() => rr.NavigateToTest(TestQuery, initialFallback: false));
        _logger.LogInformation("Séquence de test des overlays lancée (RC ouvert par le test : {Rc}, Radio : {Rr}, en boucle : {Loop}).",
            _testOpenedRc, _testOpenedRr, loop);
        // With neither page to wait for, the run ends here as it would after both pages.
        if (!loop && _testRcDone && _testRrDone) StopTestSequence();
    }

    /// <summary>
    /// Called from each WebView overlay's TestEnded event; events that arrive after the sequence
    /// stopped are ignored.
    /// </summary>
    private void OnTestPageEnded(bool isRaceControl)
    {
        if (!_testActive) return;
        if (_testLoop)
        {
            // Loop mode: restart the test feed on this overlay until stopped.
            if (isRaceControl)
            {
                var rc = _raceControl;
                rc?.Dispatcher.BeginInvoke(() => rc.NavigateToTest(TestQuery, initialFallback: false));
            }
            else
            {
                var rr = _raceRadio;
                rr?.Dispatcher.BeginInvoke(() => rr.NavigateToTest(TestQuery, initialFallback: false));
            }
            return;
        }
        // The done flag makes a second TestEnded from the same overlay a no-op in a single run.
        if (isRaceControl && !_testRcDone)
        {
            _testRcDone = true;
            // The opened flag is cleared once the window is closed here.
            if (_testOpenedRc) { Hide(OverlayKind.RaceControl); _testOpenedRc = false; }
            else { var rc = _raceControl; rc?.Dispatcher.BeginInvoke(() => rc.NavigateToLive()); }
        }
        else if (!isRaceControl && !_testRrDone)
        {
            _testRrDone = true;
            if (_testOpenedRr) { Hide(OverlayKind.RaceRadio); _testOpenedRr = false; }
            else { var rr = _raceRadio; rr?.Dispatcher.BeginInvoke(() => rr.NavigateToLive()); }
        }
        // The sequence ends only when both overlays are done; StopTestSequence then finds nothing
        // left to restore.
        if (_testRcDone && _testRrDone) StopTestSequence();
    }

    /// <summary>
    /// Restores every overlay whose test has not ended: windows the test opened are hidden, the
    /// others go back to their live page. Calling it when no sequence runs does nothing and raises
    /// no event.
    /// </summary>
    public void StopTestSequence()
    {
        if (!_testActive) return;
        _testActive = false;
        _testLoop = false;
        var connection = _connection;
        // The connection overlay is set to connected with "LIVE" whatever its state was before the
        // test.
        connection?.Dispatcher.BeginInvoke(() => connection.UpdateStatus(true, "LIVE", string.Empty));
        if (!_testRcDone)
        {
            if (_testOpenedRc) Hide(OverlayKind.RaceControl);
            else { var rc = _raceControl; rc?.Dispatcher.BeginInvoke(() => rc.NavigateToLive()); }
        }
        if (!_testRrDone)
        {
            if (_testOpenedRr) Hide(OverlayKind.RaceRadio);
            else { var rr = _raceRadio; rr?.Dispatcher.BeginInvoke(() => rr.NavigateToLive()); }
        }
        // All flags reset so a later run starts from a clean state.
        _testRcDone = _testRrDone = true;
        _testOpenedRc = _testOpenedRr = false;
        _logger.LogInformation("Séquence de test des overlays terminée.");
        TestSequenceEnded?.Invoke(this, EventArgs.Empty);
    }

    // ============================================================
    // Per-overlay open
    // ============================================================

    private void OpenPilot()
    {
        // An open window is only brought forward, so repeated Show calls never create duplicates.
        if (_pilot is not null) { _pilot.Activate(); return; }

        _pilot = new PilotOverlay(_settings.Pilot);
        // Moves are stored in the shared settings and announced without touching Enabled, since
        // RaiseSettings gets no kind.
        _pilot.PositionChanged += (_, p) =>
        {
            _settings.Pilot.X = p.X; _settings.Pilot.Y = p.Y;
            RaiseSettings();
        };
        // Nulls the field when the window closes by any route, so IsOpen and the push methods stop
        // targeting it; this handler does not change Enabled in the settings.
        _pilot.Closed += (_, _) => _pilot = null;
        _pilot.Show();
        _logger.LogInformation("Overlay opened: Pilot");
    }

    private void OpenBestTimes()
    {
        if (_bestTimes is not null) { _bestTimes.Activate(); return; }

        // The window gets the best-times section of the shared settings.
        _bestTimes = new BestTimesOverlay(_settings.BestTimes);
        _bestTimes.PositionChanged += (_, p) =>
        {
            _settings.BestTimes.X = p.X; _settings.BestTimes.Y = p.Y;
            RaiseSettings();
        };
        _bestTimes.Closed += (_, _) => _bestTimes = null;
        _bestTimes.Show();
        _logger.LogInformation("Overlay opened: BestTimes");
    }

    private void OpenCareer()
    {
        if (_career is not null) { _career.Activate(); return; }

        // The window gets the career section of the shared settings.
        _career = new CareerOverlay(_settings.Career);
        _career.PositionChanged += (_, p) =>
        {
            _settings.Career.X = p.X; _settings.Career.Y = p.Y;
            RaiseSettings();
        };
        _career.Closed += (_, _) => _career = null;
        _career.Show();
        _logger.LogInformation("Overlay opened: Career");
    }

    private void OpenDeltaCover()
    {
        if (_deltaCover is not null) { _deltaCover.Activate(); return; }

        // Besides position, this overlay also stores its width and height when the user resizes
        // it.
        _deltaCover = new DeltaCoverOverlay(_settings.DeltaCover);
        _deltaCover.PositionChanged += (_, p) =>
        {
            _settings.DeltaCover.X = p.X; _settings.DeltaCover.Y = p.Y;
            RaiseSettings();
        };
        _deltaCover.SizeChangedByUser += (_, s) =>
        {
            _settings.DeltaCover.Width = s.W; _settings.DeltaCover.Height = s.H;
            RaiseSettings();
        };
        _deltaCover.Closed += (_, _) => _deltaCover = null;
        _deltaCover.Show();
        _logger.LogInformation("Overlay opened: DeltaCover");
    }

    private void OpenConnection()
    {
        if (_connection is not null) { _connection.Activate(); return; }

        // The connection overlay also stores width and height on user resize.
        _connection = new ConnectionOverlay(_settings.Connection);
        _connection.PositionChanged += (_, p) =>
        {
            _settings.Connection.X = p.X; _settings.Connection.Y = p.Y;
            RaiseSettings();
        };
        _connection.SizeChangedByUser += (_, s) =>
        {
            _settings.Connection.Width = s.W; _settings.Connection.Height = s.H;
            RaiseSettings();
        };
        _connection.Closed += (_, _) => _connection = null;
        _connection.Show();
        _logger.LogInformation("Overlay opened: Connection");
    }

    private void OpenRaceControl()
    {
        // Checked before the open test, so without credentials even the Activate path is skipped
        // and Show records Enabled false.
        if (_apiBase is null || string.IsNullOrEmpty(_apiKey))
        {
            _logger.LogWarning("Race control toggle ignored: no apiBase/apiKey wired into OverlayManager.");
            return;
        }
        // Route WebView2 warnings to the log; set only once.
        WebView2Host.Warn ??= (m, ex) => _logger.LogWarning(ex, "WebView2: {Message}", m);

        // Activate only; the existing window keeps its earlier VR registration.
        if (_raceControl is not null) { _raceControl.Activate(); return; }

        _raceControl = new RaceControlOverlay(_settings.RaceControl, _apiBase, _apiKey);
        _raceControl.PositionChanged += (_, p) =>
        {
            _settings.RaceControl.X = p.X; _settings.RaceControl.Y = p.Y;
            RaiseSettings();
        };
        _raceControl.SizeChangedByUser += (_, s) =>
        {
            _settings.RaceControl.Width = s.W;
            _settings.RaceControl.Height = s.H;
            RaiseSettings();
        };
        // On close, the VR mirror is removed before the field is nulled, using whatever registry
        // is stored at that time.
        _raceControl.Closed += (_, _) =>
        {
            _vrRegistry?.Unregister("race_control");
            _raceControl = null;
        };
        // Both WebView overlays raise the same manager RaceEnded event.
        _raceControl.RaceEnded += (_, _) => RaceEnded?.Invoke(this, EventArgs.Empty);
        // Any audio start reasserts TopMost on both WebView overlays through OnLiveOverlayAudio.
        _raceControl.AudioStarted += (_, _) => OnLiveOverlayAudio("RaceControl");
        _raceControl.TestEnded += (_, _) => OnTestPageEnded(isRaceControl: true);
        _raceControl.Show();
        // Logs the window state on open without reasserting TopMost.
        DiagnoseOne("RaceControl", _raceControl, "ouverture", reassert: false, logAlways: true);
        // Registered only while the registry is active; an inactive registry gets this window
        // later through SetVrRegistry once it is active.
        if (_vrRegistry?.IsActive == true) _vrRegistry.Register("race_control", _raceControl, RaceControlPlacement());
        _logger.LogInformation("Overlay opened: RaceControl (WebView2 → race_overlay.php)");
    }

    private void OpenRaceRadio()
    {
        if (_apiBase is null || string.IsNullOrEmpty(_apiKey))
        {
            _logger.LogWarning("Race radio toggle ignored: no apiBase/apiKey wired into OverlayManager.");
            return;
        }
        WebView2Host.Warn ??= (m, ex) => _logger.LogWarning(ex, "WebView2: {Message}", m);

        if (_raceRadio is not null) { _raceRadio.Activate(); return; }

        // Same wiring as race control, plus the prompt and voice events that only the radio
        // overlay raises.
        _raceRadio = new RaceRadioOverlay(_settings.RaceRadio, _apiBase, _apiKey);
        _raceRadio.PositionChanged += (_, p) =>
        {
            _settings.RaceRadio.X = p.X; _settings.RaceRadio.Y = p.Y;
            RaiseSettings();
        };
        _raceRadio.SizeChangedByUser += (_, s) =>
        {
            _settings.RaceRadio.Width = s.W;
            _settings.RaceRadio.Height = s.H;
            RaiseSettings();
        };
        _raceRadio.Closed += (_, _) =>
        {
            _vrRegistry?.Unregister("race_radio");
            _raceRadio = null;
        };
        _raceRadio.RaceEnded += (_, _) => RaceEnded?.Invoke(this, EventArgs.Empty);
        _raceRadio.DcPromptShown += (_, mid) => { if (mid > 0) DcPromptShown?.Invoke(this, mid); };
        // The voice tuple is passed through unchanged.
        _raceRadio.DcVoice += (_, t) => DcVoice?.Invoke(this, t);
        _raceRadio.AudioStarted += (_, _) => OnLiveOverlayAudio("RaceRadio");
        _raceRadio.TestEnded += (_, _) => OnTestPageEnded(isRaceControl: false);
        _raceRadio.Show();
        DiagnoseOne("RaceRadio", _raceRadio, "ouverture", reassert: false, logAlways: true);
        if (_vrRegistry?.IsActive == true) _vrRegistry.Register("race_radio", _raceRadio, RaceRadioPlacement());
        _logger.LogInformation("Overlay opened: RaceRadio");
    }

    // ---- topmost / focus diagnosis ---------------------------------------

    public bool AreLiveOverlaysOpen => _raceControl is not null || _raceRadio is not null;

    /// <summary>
    /// Logs the state of every open live overlay. forceResetAlreadyVisible re-applies
    /// TopMost when the window had lost it.
    /// </summary>
    public void DiagnoseLiveOverlays(string reason, bool forceResetAlreadyVisible)
    {
        // The second argument becomes the reassert flag, and the state is always logged at
        // information level unless TopMost had to be reapplied.
        DiagnoseOne("RaceControl", _raceControl, reason, forceResetAlreadyVisible, logAlways: true);
        DiagnoseOne("RaceRadio",   _raceRadio,   reason, forceResetAlreadyVisible, logAlways: true);
    }

    /// <summary>
    /// A live overlay started audio: TopMost is reasserted on both overlays,
    /// and their state is logged at most once per 5 s unless TopMost had to
    /// be re-applied.
    /// </summary>
    private void OnLiveOverlayAudio(string source)
    {
        // Throttle example: audio at 0 s logs and stamps the time, audio at 3 s logs nothing at
        // information level, audio at 5 s logs again and restamps. The reassert itself runs on
        // every call.
        var now = DateTimeOffset.UtcNow;
        var logAlways = now - _lastAudioDiag >= TimeSpan.FromSeconds(5);
        if (logAlways) _lastAudioDiag = now;
        var context = $"annonce audio {source}";
        DiagnoseOne("RaceControl", _raceControl, context, reassert: true, logAlways: logAlways);
        DiagnoseOne("RaceRadio",   _raceRadio,   context, reassert: true, logAlways: logAlways);
    }

    /// <summary>
    /// Starts at MinValue so the first audio event is always logged.
    /// </summary>
    private DateTimeOffset _lastAudioDiag = DateTimeOffset.MinValue;

    /// <summary>
    /// Runs on the window's dispatcher; with no window nothing is posted.
    /// </summary>
    private void DiagnoseOne(string name, Window? w, string reason, bool reassert, bool logAlways)
    {
        if (w is null) return;
        w.Dispatcher.BeginInvoke(() =>
        {
            try
            {
                // The state is captured before any reassert, so the logged dump shows the window
                // as it was found.
                var dump = OverlayWindowDiagnostics.Describe(w);
                // When reassert is false, && skips ReassertTopmost entirely; a true result is
                // logged as a warning even when throttled.
                var reasserted = reassert && OverlayWindowDiagnostics.ReassertTopmost(w);
                if (reasserted)
                {
                    _logger.LogWarning(
                        "Overlay {Name} [{Reason}] n'était PLUS topmost — TopMost réaffirmé. {State}",
                        name, reason, dump);
                }
                else if (logAlways)
                {
                    _logger.LogInformation(
                        "Overlay {Name} [{Reason}]{Reassert} {State}",
                        name, reason, reassert ? " (TopMost réaffirmé)" : string.Empty, dump);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and kept inside the dispatcher callback.
                _logger.LogWarning(ex, "Diagnostic overlay {Name} impossible.", name);
            }
        });
    }

    // ============================================================
    // Settings persistence
    // ============================================================

    private void RaiseSettings(OverlayKind? kind = null, bool? enabled = null)
    {
        // Mirror runtime state into settings so HideAll/external toggles are
        // reflected when Save() is called later.
        if (kind is { } k && enabled is { } e) switch (k)
        {
            // Enabled is written only when both kind and enabled are given; Show passes the IsOpen
            // result, so a refused open writes false.
            case OverlayKind.Pilot:       _settings.Pilot.Enabled = e;       break;
            case OverlayKind.BestTimes:   _settings.BestTimes.Enabled = e;   break;
            case OverlayKind.Career:      _settings.Career.Enabled = e;      break;
            case OverlayKind.DeltaCover:  _settings.DeltaCover.Enabled = e;  break;
            case OverlayKind.Connection:  _settings.Connection.Enabled = e;  break;
            case OverlayKind.RaceControl: _settings.RaceControl.Enabled = e; break;
            case OverlayKind.RaceRadio:   _settings.RaceRadio.Enabled = e;   break;
        }
        // Raised on every call, including position and size updates that pass no kind.
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Dispose goes through Hide for each kind, so Enabled is set to false for all seven in the
    /// settings and SettingsChanged fires for each.
    /// </summary>
    public void Dispose() => HideAll();
}

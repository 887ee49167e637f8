// Stand-in for GardaBex.Overlays' WPF OverlayManager, for runs under Mono (no WPF there): same public members, panel state kept in the settings, what each panel would show written to the log.
using Microsoft.Extensions.Logging;
using GardaBex.Overlays.Windows;

namespace GardaBex.Overlays;

/// <summary>
/// Keeps which panels are open, their opacity, volume and Enabled flag exactly as the WPF manager
/// does, raises the same events, and logs each push instead of drawing it.
/// </summary>
public sealed class OverlayManager : IOverlayManager, IDisposable
{
    private readonly ILogger<OverlayManager> _logger;
    private readonly OverlaySettings _settings;
    private readonly Uri? _apiBase;
    private readonly string? _apiKey;
    private readonly HashSet<OverlayKind> _open = new();
    private IVrMirrorRegistry? _vrRegistry;
    private Func<string, VrMirrorPlacement>? _vrPlacementProvider;
    private bool _testActive, _testLoop, _testOpenedRc, _testOpenedRr;

    public OverlayManager(OverlaySettings settings, ILogger<OverlayManager> logger)
        : this(settings, logger, null, null) { }

    public OverlayManager(OverlaySettings settings, ILogger<OverlayManager> logger, Uri? apiBase, string? apiKey)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;
        _logger = logger;
        _apiBase = apiBase;
        _apiKey = apiKey;
    }

    public event EventHandler? SettingsChanged;
    public event EventHandler? RaceEnded;
    public event EventHandler<int>? DcPromptShown;
    public event EventHandler<(int MessageId, int DurationMs, string AudioBase64)>? DcVoice;
    public event EventHandler? TestSequenceEnded;

    public const string TestQuery = "test=1";
    public const bool TestUsesDevServer = false;

    public OverlaySettings Settings => _settings;
    public bool IsTestSequenceActive => _testActive;
    public bool IsTestLoopActive => _testActive && _testLoop;
    public bool AreLiveOverlaysOpen => IsOpen(OverlayKind.RaceControl) || IsOpen(OverlayKind.RaceRadio);

    public void SetVrPlacementProvider(Func<string, VrMirrorPlacement>? provider) => _vrPlacementProvider = provider;

    /// <summary>No page to mirror here: the registry is only kept and told which mirrors exist.</summary>
    public void SetVrRegistry(IVrMirrorRegistry? registry)
    {
        _vrRegistry = registry;
        if (registry?.IsActive != true)
        {
            registry?.Unregister("race_control");
            registry?.Unregister("race_radio");
            return;
        }
        if (AreLiveOverlaysOpen)
        {
            _logger.LogInformation("[overlay stand-in] VR mirrors would show: race_control {Rc}, race_radio {Rr}",
                _vrPlacementProvider?.Invoke("race_control"), _vrPlacementProvider?.Invoke("race_radio"));
        }
    }

    public bool IsOpen(OverlayKind kind) => _open.Contains(kind);

    public void Toggle(OverlayKind kind)
    {
        if (IsOpen(kind)) Hide(kind); else Show(kind);
    }

    public void Show(OverlayKind kind)
    {
        // As in the WPF manager, the live overlays need an API base and key; Enabled says whether it opened.
        if (kind is OverlayKind.RaceControl or OverlayKind.RaceRadio && (_apiBase is null || string.IsNullOrEmpty(_apiKey)))
        {
            _logger.LogWarning("[overlay stand-in] {Kind} toggle ignored: no apiBase/apiKey wired into OverlayManager.", kind);
        }
        else if (_open.Add(kind))
        {
            var p = Placement(kind);
            _logger.LogInformation("[overlay stand-in] Overlay opened: {Kind} at {X},{Y} size {W}x{H} opacity {Opacity}{Page}",
                kind, p.X, p.Y, p.Width, p.Height, p.Opacity,
                kind is OverlayKind.RaceControl or OverlayKind.RaceRadio ? $" page {new Uri(new Uri(_apiBase!.AbsoluteUri.TrimEnd('/') + "/"), "race_overlay.php")}" : string.Empty);
        }
        RaiseSettings(kind, IsOpen(kind));
    }

    public void Hide(OverlayKind kind)
    {
        if (_open.Remove(kind))
        {
            _logger.LogInformation("[overlay stand-in] Overlay closed: {Kind}", kind);
            if (kind == OverlayKind.RaceControl) _vrRegistry?.Unregister("race_control");
            if (kind == OverlayKind.RaceRadio) _vrRegistry?.Unregister("race_radio");
        }
        RaiseSettings(kind, false);
    }

    public void HideAll()
    {
        foreach (OverlayKind kind in Enum.GetValues(typeof(OverlayKind))) Hide(kind);
    }

    public void SetOpacity(OverlayKind kind, double opacity)
    {
        var clamped = Math.Clamp(opacity, 0.0, 1.0);
        Placement(kind).Opacity = clamped;
        if (IsOpen(kind)) _logger.LogInformation("[overlay stand-in] {Kind} background opacity {Opacity}", kind, clamped);
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public double GetOpacity(OverlayKind kind) => Placement(kind).Opacity;

    public void SetVolume(OverlayKind kind, double volume)
    {
        var clamped = Math.Clamp(volume, 0.0, 1.0);
        // Only the two live overlays carry a volume; every call still raises SettingsChanged.
        if (kind is OverlayKind.RaceControl or OverlayKind.RaceRadio)
        {
            Placement(kind).Volume = clamped;
            if (IsOpen(kind)) _logger.LogInformation("[overlay stand-in] {Kind} volume {Volume}", kind, clamped);
        }
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public double GetVolume(OverlayKind kind) =>
        kind is OverlayKind.RaceControl or OverlayKind.RaceRadio ? Placement(kind).Volume : 1.0;

    public void SetEditMode(bool enabled)
    {
        if (_open.Count > 0)
            _logger.LogInformation("[overlay stand-in] Edit mode {State} on {Kinds}", enabled ? "on" : "off", string.Join(", ", _open));
    }

    private string? _lastLive;

    public void UpdateLiveData(OverlayLiveData data)
    {
        ArgumentNullException.ThrowIfNull(data);
        // The App pushes live data every second; only a change (or a newly opened panel) is written.
        var live = string.Join("|", string.Join(",", _open), data.PilotName, data.LastLapFormatted, data.LastLapHighlight,
            data.SessionBestFormatted, data.TrackName, data.CarClass);
        if (live == _lastLive) return;
        _lastLive = live;
        if (IsOpen(OverlayKind.Pilot))
            _logger.LogInformation("[overlay stand-in] Pilot: {Pilot} last lap {Last} ({Highlight}), session best {Session}",
                data.PilotName, data.LastLapFormatted, data.LastLapHighlight, data.SessionBestFormatted);
        if (IsOpen(OverlayKind.BestTimes))
            _logger.LogInformation("[overlay stand-in] BestTimes header: {Track} {Class}", data.TrackName, data.CarClass);
        if (IsOpen(OverlayKind.Career))
            _logger.LogInformation("[overlay stand-in] Career header: {Pilot} {Track} {Class}", data.PilotName, data.TrackName, data.CarClass);
    }

    public void UpdateRecords(string personalBestFormatted, string categoryRecordFormatted, string categoryRecordPilot,
        string categoryRecordCountryCode, int rankingPosition, int rankingTotal, string carClass)
    {
        if (!IsOpen(OverlayKind.Pilot)) return;
        _logger.LogInformation("[overlay stand-in] Pilot records: category record {Record} by {Holder}, personal best {Personal}, ranking {Pos}/{Total} {Class}",
            categoryRecordFormatted, categoryRecordPilot, personalBestFormatted, rankingPosition, rankingTotal, carClass);
    }

    public void UpdateBestTimes(IReadOnlyList<BestTimeEntry> entries, int playerPosition, int totalPlayers)
    {
        ArgumentNullException.ThrowIfNull(entries);
        if (!IsOpen(OverlayKind.BestTimes)) return;
        // The WPF table shows the first 12 rows.
        _logger.LogInformation("[overlay stand-in] BestTimes {Pos}/{Total}: {Rows}", playerPosition, totalPlayers,
            string.Join(" | ", entries.Take(12).Select(e => $"{e.Position} {e.CountryCode} {e.PilotName} {e.LapTime}{(e.IsPlayer ? " *" : string.Empty)}")));
    }

    public void UpdateCareer(IReadOnlyList<CareerEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        if (!IsOpen(OverlayKind.Career)) return;
        _logger.LogInformation("[overlay stand-in] Career: {Rows}",
            string.Join(" | ", entries.Select(e => $"{e.CarName} {e.LapTime}{(e.IsOfficial ? " (official)" : string.Empty)}")));
    }

    public void UpdateConnection(OverlayConnectionStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        if (!IsOpen(OverlayKind.Connection)) return;
        _logger.LogInformation("[overlay stand-in] Connection: {State} {Event} {Logo}",
            status.Connected ? "CONNECTÉ" : "DÉCONNECTÉ", status.EventName, status.OrgLogoUrl);
    }

    /// <summary>The WPF race control page fetches its own data; here the status is only logged.</summary>
    public void UpdateRaceControl(RaceControlStatus status)
    {
        if (!IsOpen(OverlayKind.RaceControl)) return;
        _logger.LogInformation("[overlay stand-in] RaceControl: {Severity} {Title} {Subtitle} ({Type})",
            status.Severity, status.Title, status.Subtitle, status.EventType);
    }

    public void StartVoiceRecording(int messageId)
    {
        if (IsOpen(OverlayKind.RaceRadio)) _logger.LogInformation("[overlay stand-in] RaceRadio: recording answer to message {Id}", messageId);
    }

    public void StopVoiceRecording()
    {
        if (IsOpen(OverlayKind.RaceRadio)) _logger.LogInformation("[overlay stand-in] RaceRadio: recording stopped");
    }

    public void MarkVoiceSent(int messageId, bool ok)
    {
        if (IsOpen(OverlayKind.RaceRadio)) _logger.LogInformation("[overlay stand-in] RaceRadio: voice {Id} sent={Ok}", messageId, ok);
    }

    public void RunTestSequence() => RunTestSequence(false);

    /// <summary>
    /// Opens the live overlays on the test page as the WPF manager does; with no page here to end
    /// the test, it runs until called again or StopTestSequence.
    /// </summary>
    public void RunTestSequence(bool loop)
    {
        if (_testActive) { StopTestSequence(); return; }
        _testActive = true;
        _testLoop = loop;
        UpdateConnection(new OverlayConnectionStatus { Connected = true, EventName = "TEST" });
        // Only the overlays the test opens itself are closed again at the end.
        _testOpenedRc = !IsOpen(OverlayKind.RaceControl);
        _testOpenedRr = !IsOpen(OverlayKind.RaceRadio);
        if (_testOpenedRc) Show(OverlayKind.RaceControl);
        if (_testOpenedRr) Show(OverlayKind.RaceRadio);
        _logger.LogInformation("[overlay stand-in] Test sequence started (page ?{Query}, loop {Loop}).", TestQuery, loop);
    }

    public void StopTestSequence()
    {
        if (!_testActive) return;
        _testActive = false;
        _testLoop = false;
        UpdateConnection(new OverlayConnectionStatus { Connected = true, EventName = "LIVE" });
        if (_testOpenedRc) Hide(OverlayKind.RaceControl);
        if (_testOpenedRr) Hide(OverlayKind.RaceRadio);
        _testOpenedRc = _testOpenedRr = false;
        _logger.LogInformation("[overlay stand-in] Test sequence ended.");
        TestSequenceEnded?.Invoke(this, EventArgs.Empty);
    }

    public void DiagnoseLiveOverlays(string reason, bool forceResetAlreadyVisible)
    {
        foreach (var kind in new[] { OverlayKind.RaceControl, OverlayKind.RaceRadio })
            if (IsOpen(kind)) _logger.LogInformation("[overlay stand-in] Overlay {Kind} [{Reason}] open, no window.", kind, reason);
    }

    private OverlayPlacement Placement(OverlayKind kind) => kind switch
    {
        OverlayKind.Pilot       => _settings.Pilot,
        OverlayKind.BestTimes   => _settings.BestTimes,
        OverlayKind.Career      => _settings.Career,
        OverlayKind.DeltaCover  => _settings.DeltaCover,
        OverlayKind.Connection  => _settings.Connection,
        OverlayKind.RaceControl => _settings.RaceControl,
        _                       => _settings.RaceRadio,
    };

    private void RaiseSettings(OverlayKind kind, bool enabled)
    {
        Placement(kind).Enabled = enabled;
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() => HideAll();
}

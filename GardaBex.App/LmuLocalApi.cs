using System.Text;
using System.Text.Json;
using GardaBex.Application;

namespace GardaBex.App;

/// <summary>
/// Client of the local REST API that Le Mans Ultimate serves for its own web UI
/// (<see cref="DefaultBaseAddress"/>, port 6397). It reads the running session's name and the
/// track-limits ("cut") rules, and is the <see cref="ILocalSessionRules"/> the lap pipeline asks
/// before submitting. Laps are only accepted under the "Default" or "Strict" cut rules, so when
/// the pilot is back at the menu with a laxer local setting, the setting is put back to
/// "Default" and <see cref="CutRulesEnforced"/> is raised.
///
/// Endpoints (relative to the base address):
///   GET  rest/watch/sessionInfo  → { "session": "PRACTICE1", … }
///   GET  rest/sessions           → { "SESSSET_Cut_Rules": { "currentValue": 2, "stringValue": "Default" },
///                                    "SESSSET_Cuts_Allowed": { "currentValue": 3 }, … }
///   POST rest/sessions/settings  ← { "sessionSetting": "SESSSET_Cut_Rules", "stringValue": "Default" }
/// </summary>
internal sealed class LmuLocalApi : ILocalSessionRules
{
    public static readonly Uri DefaultBaseAddress = new("http://localhost:6397/");
    internal const string CutRulesSetting = "SESSSET_Cut_Rules";
    internal const string CutsAllowedSetting = "SESSSET_Cuts_Allowed";
    private const string EnforcedLabel = "Default";

    /// <summary>The game's API on this machine (Program registers it as the pipeline's rules source).</summary>
    public static LmuLocalApi Instance { get; } = new(DefaultBaseAddress, null);

    private readonly HttpClient _http;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly object _lock = new();
    private (int Cut, string Label)? _cutRules;
    private int? _cutsAllowed;
    private string? _sessionName;
    private bool? _lastReadOk;
    private string? _sessionKey;
    private int _sessionLaps = -1;

    /// <summary>Raised (on a pool thread) after a lax local setting was put back to Default.</summary>
    public event EventHandler? CutRulesEnforced;

    internal LmuLocalApi(Uri baseAddress, HttpMessageHandler? handler)
    {
        _http = handler is null ? new HttpClient() : new HttpClient(handler);
        _http.BaseAddress = baseAddress;
        // The game answers from this machine; a slow answer means it is busy loading.
        _http.Timeout = TimeSpan.FromSeconds(3);
    }

    /// <summary>Last cut rules read for the current session, or null when unknown.</summary>
    public (int Cut, string Label)? CutRules { get { lock (_lock) return _cutRules; } }

    public int? CutsAllowed { get { lock (_lock) return _cutsAllowed; } }

    /// <summary>Raw session name from the game, e.g. "PRACTICE1", "QUALIFY1", "RACE1".</summary>
    public string? SessionName { get { lock (_lock) return _sessionName; } }

    /// <summary>Null before the first read, then whether the last read reached the game.</summary>
    public bool? LastReadOk { get { lock (_lock) return _lastReadOk; } }

    public static bool IsCutRulesAcceptable(string? label) => LocalSessionRulesRegistry.IsCutRulesAcceptable(label);

    /// <summary>
    /// Tells which session the shared memory shows ("track|type|server", or null when not in a
    /// session) and the player's lap count. A new key, or a lap count going down under the same
    /// key (session restarted), drops what was read for the previous session.
    /// </summary>
    public void NoteSession(string? sessionKey, int playerLaps)
    {
        lock (_lock)
        {
            var restarted = sessionKey is not null && playerLaps >= 0 && playerLaps < _sessionLaps;
            if (!string.Equals(sessionKey, _sessionKey, StringComparison.Ordinal) || restarted)
            {
                _sessionKey = sessionKey;
                _cutRules = null;
                _cutsAllowed = null;
                _sessionName = null;
            }
            _sessionLaps = playerLaps;
        }
    }

    /// <summary>
    /// Periodic read (the caller does not await it). At the menu, a lax cut setting is put back
    /// to Default. A read already running makes this call return at once.
    /// </summary>
    public async Task TickAsync()
    {
        if (!await _gate.WaitAsync(0).ConfigureAwait(false)) return;
        try
        {
            await ReadAsync(CancellationToken.None).ConfigureAwait(false);
            bool atMenu;
            (int Cut, string Label)? rules;
            lock (_lock) { atMenu = _sessionKey is null; rules = _cutRules; }
            if (atMenu && rules is { } r && !IsCutRulesAcceptable(r.Label))
                await EnforceDefaultAsync(r.Label).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Never thrown to the timer: an unobserved task must not bring the app down.
            Serilog.Log.Debug(ex, "API locale LMU : tick en échec.");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Reads the rules now (the pipeline asks when it has none for a lap).</summary>
    public async Task RefreshAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try { await ReadAsync(cancellationToken).ConfigureAwait(false); }
        finally { _gate.Release(); }
    }

    private async Task ReadAsync(CancellationToken cancellationToken)
    {
        string? session = null;
        (int, string)? rules = null;
        int? allowed = null;
        bool ok;
        try
        {
            using (var info = await GetJsonAsync("rest/watch/sessionInfo", cancellationToken).ConfigureAwait(false))
            {
                if (info.RootElement.ValueKind == JsonValueKind.Object
                    && info.RootElement.TryGetProperty("session", out var s) && s.ValueKind == JsonValueKind.String)
                    session = s.GetString();
            }
            using (var settings = await GetJsonAsync("rest/sessions", cancellationToken).ConfigureAwait(false))
            {
                var root = settings.RootElement;
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty(CutRulesSetting, out var cut)
                    && cut.ValueKind == JsonValueKind.Object
                    && cut.TryGetProperty("currentValue", out var v) && v.TryGetInt32(out var value)
                    && cut.TryGetProperty("stringValue", out var l) && l.ValueKind == JsonValueKind.String)
                    rules = (value, l.GetString()!);
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty(CutsAllowedSetting, out var al)
                    && al.ValueKind == JsonValueKind.Object
                    && al.TryGetProperty("currentValue", out var av) && av.TryGetInt32(out var n))
                    allowed = n;
            }
            ok = true;
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException
                                   || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // Game not running, still loading, or an answer of another shape: the rules are
            // unknown until the next read.
            Serilog.Log.Debug(ex, "API locale LMU : lecture impossible.");
            ok = false;
        }
        lock (_lock)
        {
            _sessionName = session;
            _cutRules = rules;
            _cutsAllowed = allowed;
            _lastReadOk = ok;
        }
    }

    private async Task EnforceDefaultAsync(string previousLabel)
    {
        var body = JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["sessionSetting"] = CutRulesSetting,
            ["stringValue"] = EnforcedLabel,
        });
        using var content = new StringContent(body, Encoding.UTF8, "application/json");
        using var resp = await _http.PostAsync("rest/sessions/settings", content).ConfigureAwait(false);
        if (!resp.IsSuccessStatusCode)
        {
            Serilog.Log.Warning("API locale LMU : remise des cuts à Default refusée (HTTP {Status}).", (int)resp.StatusCode);
            return;
        }
        Serilog.Log.Information("Règles de cut locales « {Previous} » remises à « {Label} ».", previousLabel, EnforcedLabel);
        // Re-read so the status line shows the rule now in force.
        await ReadAsync(CancellationToken.None).ConfigureAwait(false);
        CutRulesEnforced?.Invoke(this, EventArgs.Empty);
    }

    private async Task<JsonDocument> GetJsonAsync(string path, CancellationToken cancellationToken)
    {
        using var resp = await _http.GetAsync(path, cancellationToken).ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
        var json = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonDocument.Parse(json);
    }
}

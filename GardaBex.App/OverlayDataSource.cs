/*
 * Fetches lap-time data for the overlays from an HTTP JSON API and pushes it into an
 * OverlayManager. RefreshAsync is the entry point: it drops calls that lack a pilot id, track or
 * class, or that repeat the previous track/class/car key, and otherwise stores the key.
 * DoFetchAsync then resolves a numeric track id by fuzzy-matching the game's track name against a
 * cached tracks.php list. It runs the overlay_times, best_times_ranking and overlay_career
 * requests in parallel, and each result reaches the manager through UpdateRecords, UpdateBestTimes
 * or UpdateCareer. Invalidate clears the key so the next RefreshAsync fetches again.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using GardaBex.Overlays;
using GardaBex.Overlays.Windows;
using Serilog;

namespace GardaBex.App;

internal sealed class OverlayDataSource : IDisposable
{
    /// <summary>
    /// Web defaults make property matching case-insensitive; the explicit JsonPropertyName
    /// attributes below fix the snake_case wire names regardless.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// After this age the next track lookup reloads tracks.php before matching.
    /// </summary>
    private static readonly TimeSpan _cacheTtl = TimeSpan.FromMinutes(10);

    private readonly OverlayManager _manager;
    private readonly Uri _apiBase;
    private readonly int _pilotId;
    private readonly HttpClient _http;
    /// <summary>
    /// Maps API track names to ids with case-insensitive keys; it is read and rebuilt from
    /// concurrent fetches, so both sides lock on this dictionary instance.
    /// </summary>
    private readonly Dictionary<string, int> _trackCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// MinValue makes the very first ResolveTrackIdAsync load the cache.
    /// </summary>
    private DateTimeOffset _tracksCachedAt = DateTimeOffset.MinValue;

    /// <summary>
    /// Key of the last accepted request; because RefreshAsync requires a non-blank track, resetting
    /// these to empty guarantees the next valid call differs and fetches.
    /// </summary>
    private string _lastTrack = string.Empty;
    private string _lastClass = string.Empty;
    /// <summary>
    /// Nullable because the car model passed to RefreshAsync may be null, in which case the class
    /// name is sent as the car name.
    /// </summary>
    private string? _lastCar  = string.Empty;

    public OverlayDataSource(OverlayManager manager, Uri apiBase, string apiKey, int pilotId)
    {
        ArgumentNullException.ThrowIfNull(manager);
        ArgumentNullException.ThrowIfNull(apiBase);
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);

        _manager = manager;
        // Slash final requis pour que les chemins relatifs se résolvent sous la base.
        _apiBase = apiBase.AbsoluteUri.EndsWith('/') ? apiBase : new Uri(apiBase.AbsoluteUri + "/");
        _pilotId = pilotId;
        // A request that exceeds 8 seconds throws, and the per-endpoint catch blocks log it
        // instead of letting it escape.
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("GardaBex/3");
        // L'API utilise un header X-API-Key nommé pour authentifier les
        // requêtes (pas le Bearer standard).
        _http.DefaultRequestHeaders.Add("X-API-Key", apiKey);
    }

    /// <summary>
    /// Returns without any network call when the pilot id is zero, the inputs are blank, or nothing
    /// changed since the last accepted call.
    /// </summary>
    public async Task RefreshAsync(string trackName, string carClass, string? carModel, CancellationToken ct)
    {
        if (_pilotId == 0 || string.IsNullOrWhiteSpace(trackName) || string.IsNullOrWhiteSpace(carClass)) return;
        // Ordinal comparison; since the key is stored before fetching, a failed fetch is not
        // retried for the same key until Invalidate is called or the key changes.
        if (trackName == _lastTrack && carClass == _lastClass && carModel == _lastCar) return;

        _lastTrack = trackName;
        _lastClass = carClass;
        _lastCar   = carModel;

        await DoFetchAsync(ct).ConfigureAwait(false);
    }

    public void Invalidate()
    {
        _lastTrack = string.Empty;
        _lastClass = string.Empty;
        _lastCar   = string.Empty;
    }

    // ── Data fetching ─────────────────────────────────────────────────────

    private async Task DoFetchAsync(CancellationToken ct)
    {
        // Copied into locals because another RefreshAsync can overwrite the fields while this
        // method is awaiting.
        var track = _lastTrack;
        var cls   = _lastClass;
        var car   = _lastCar;

        Log.Information("Overlay data: fetching for pilot={PilotId} track='{Track}' class='{Class}' car='{Car}'",
            _pilotId, track, cls, car);

        var trackId = await ResolveTrackIdAsync(track, ct).ConfigureAwait(false);
        // Zero means no cached name shared any word with the game name, or the cache is empty
        // because tracks.php has never succeeded.
        if (trackId == 0)
        {
            Log.Warning("Overlay data: no track match for '{Track}' (cache size={N})", track, _trackCache.Count);
            return;
        }

        // car_name = modèle de voiture, sinon CarClass en repli
        var carName = string.IsNullOrEmpty(car) ? cls : car;
        Log.Information("Overlay data: track resolved id={TrackId}, fetching 3 endpoints (carName='{CarName}')",
            trackId, carName);

        // Every fetch catches its own exceptions, cancellation included, so one endpoint failing
        // leaves the other two to update their overlays and WhenAll completes normally.
        await Task.WhenAll(
            FetchOverlayTimesAsync(trackId, cls, carName, ct),
            FetchBestTimesRankingAsync(trackId, cls, ct),
            FetchCareerAsync(trackId, cls, ct)
        ).ConfigureAwait(false);
    }

    private async Task<int> ResolveTrackIdAsync(string trackName, CancellationToken ct)
    {
        // If the reload fails the timestamp stays old, so every later lookup retries it while
        // still matching against the previous entries.
        if (DateTimeOffset.UtcNow - _tracksCachedAt > _cacheTtl)
            await RefreshTrackCacheAsync(ct).ConfigureAwait(false);

        var normalized = NormalizeTrackName(trackName);
        var bestScore  = 0;
        var bestId     = 0;

        // Locked: two fetches for different tracks can run at once, each on the thread pool.
        lock (_trackCache)
        {
            // Example: "Circuit de Spa-Francorchamps" and a cached "Spa-Francorchamps" both
            // normalize to "spa francorchamps" and score 100; on a tie the first entry seen is
            // kept, since only a strictly higher score replaces it.
            foreach (var (name, id) in _trackCache)
            {
                var score = TrackMatchScore(normalized, NormalizeTrackName(name));
                if (score > bestScore) { bestScore = score; bestId = id; }
            }
        }
        return bestId;
    }

    private async Task RefreshTrackCacheAsync(CancellationToken ct)
    {
        try
        {
            var url      = new Uri(_apiBase, "tracks.php");
            // GetFromJsonAsync throws on a non-success status or malformed JSON; the catch below
            // turns that into a warning and leaves the cache untouched.
            var response = await _http.GetFromJsonAsync<TracksResponse>(url, _json, ct).ConfigureAwait(false);
            if (response?.Tracks is null) return;

            lock (_trackCache)
            {
                // Cleared only after a successful parse, so a bad response never empties a working
                // cache; duplicate names (ignoring case) keep the last id.
                _trackCache.Clear();
                foreach (var t in response.Tracks)
                    if (!string.IsNullOrEmpty(t.TrackName)) _trackCache[t.TrackName] = t.Id;
            }

            // Stamped only on success, which is what makes a failed reload retry on the next
            // lookup.
            _tracksCachedAt = DateTimeOffset.UtcNow;
            Log.Debug("Overlay data: tracks cache refreshed ({Count}).", _trackCache.Count);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Overlay data: tracks.php failed.");
        }
    }

    private async Task FetchOverlayTimesAsync(int trackId, string carClass, string carName, CancellationToken ct)
    {
        // Class and car are escaped because they are free text from the game; the ids are integers
        // and need no escaping.
        var path = $"overlay_times.php?pilot_id={_pilotId}&track_id={trackId}" +
                   $"&car_class={Uri.EscapeDataString(carClass)}" +
                   $"&car_name={Uri.EscapeDataString(carName)}";
        try
        {
            var url  = new Uri(_apiBase, path);
            var data = await _http.GetFromJsonAsync<OverlayTimesResponse>(url, _json, ct).ConfigureAwait(false);
            if (data is null || !data.Success)
            {
                Log.Warning("Overlay data: overlay_times.php returned null/!success (json={J})",
                    data is null ? "null" : "non-null");
                return;
            }

            Log.Information("Overlay data: overlay_times OK — catRecord={Cat} pilot={Pilot} pos={Pos}/{Total}",
                data.BestCategory?.TimeFormatted, data.BestCategory?.PilotName,
                data.PilotRanking?.Position, data.PilotRanking?.Total);

            // Mirrors into the settings whether the pilot overlay window is currently open, and
            // the records are only pushed while it is.
            _manager.Settings.Pilot.Enabled = _manager.IsOpen(OverlayKind.Pilot);

            if (_manager.IsOpen(OverlayKind.Pilot))
            {
                var rec  = data.BestCategory;
                var pers = data.BestPersonal;
                var rank = data.PilotRanking;
                // Missing objects in the response fall back to a dash for times, empty strings for
                // names and zero for the ranking.
                _manager.UpdateRecords(
                    personalBestFormatted:     pers?.TimeFormatted ?? "—",
                    categoryRecordFormatted:   rec?.TimeFormatted  ?? "—",
                    categoryRecordPilot:       rec?.PilotName      ?? string.Empty,
                    categoryRecordCountryCode: rec?.Nationality    ?? string.Empty,
                    rankingPosition:           rank?.Position ?? 0,
                    rankingTotal:              rank?.Total    ?? 0,
                    carClass:                  carClass);
            }
        }
        catch (Exception ex) { Log.Warning(ex, "Overlay data: overlay_times.php failed."); }
    }

    private async Task FetchBestTimesRankingAsync(int trackId, string carClass, CancellationToken ct)
    {
        var path = $"best_times_ranking.php?track_id={trackId}&car_class={Uri.EscapeDataString(carClass)}&pilot_id={_pilotId}";
        try
        {
            var url  = new Uri(_apiBase, path);
            var data = await _http.GetFromJsonAsync<BestTimesResponse>(url, _json, ct).ConfigureAwait(false);
            if (data is null || !data.Success || data.Ranking is null)
            {
                Log.Warning("Overlay data: best_times_ranking returned null/!success/!ranking");
                return;
            }

            Log.Information("Overlay data: best_times OK — {Count} entries, player at pos {Pos}",
                data.Ranking.Length, data.PlayerPosition);

            // Pattern "autour" : TOP 3 + zone de -5 à +3 autour du pilote.
            var all       = data.Ranking;
            var playerPos = data.PlayerPosition;

            // At most 12 rows reach the overlay, mapped to the manager's BestTimeEntry type with
            // dashes and empty strings for missing fields.
            var entries = FilterAround(all, playerPos, maxEntries: 12)
                .Select(r => new BestTimeEntry(r.Position, r.PilotName ?? string.Empty, r.Nationality ?? string.Empty, r.TimeFormatted ?? "—", r.IsPlayer))
                .ToList();

            // The total passed is the full ranking length, not the filtered count.
            _manager.UpdateBestTimes(entries, playerPos, all.Length);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Overlay data: best_times_ranking.php failed.");
        }
    }

    /// <summary>
    /// Pattern top+autour : TOP 3 + zone autour du pilote
    /// (5 positions avant, 3 après) bornée à la fin du classement. Cible ~12 entrées max.
    /// </summary>
    private static List<BestTimesEntry> FilterAround(BestTimesEntry[] all, int playerPos, int maxEntries)
    {
        // Returned empty for an empty ranking.
        var result = new List<BestTimesEntry>(maxEntries);
        if (all.Length == 0) return result;

        // Pilote non classé → on affiche juste le top du tableau.
        if (playerPos <= 0 || playerPos > all.Length)
            return new List<BestTimesEntry>(all.Take(maxEntries));

        // Top 3
        foreach (var e in all.Take(3)) result.Add(e);

        // Si le pilote est dans le top 3, on prend en plus la suite du classement.
        if (playerPos <= 3)
        {
            // Player in the top three: the list simply continues down the ranking until
            // maxEntries, e.g. positions 1 to 12 of a 30-row table.
            foreach (var e in all.Skip(3))
            {
                if (result.Count >= maxEntries) break;
                result.Add(e);
            }
            return result;
        }

        // Zone autour du pilote : -5/+3 positions, en respectant les bornes [4 .. length]
        // (on ne re-prend pas le top, déjà couvert).
        var zoneStart = Math.Max(4, playerPos - 5);
        // Positions are 1-based and array index i-1 is taken as position i. Example with 30 rows
        // and the player 10th: the zone is 5..13, nine rows, twelve with the top three; player 5th
        // gives 4..8, eight rows in all.
        var zoneEnd   = Math.Min(all.Length, playerPos + 3); // 9 autour + top = ~12 entrées
        for (var i = zoneStart; i <= zoneEnd; i++)
        {
            var e = all[i - 1];
            // Record value equality; with the zone starting at 4 this only skips rows identical to
            // a top-three row.
            if (!result.Contains(e))
            {
                result.Add(e);
                if (result.Count >= maxEntries) break;
            }
        }
        return result;
    }

    private async Task FetchCareerAsync(int trackId, string carClass, CancellationToken ct)
    {
        // The server is asked for at most ten career records.
        var path = $"overlay_career.php?pilot_id={_pilotId}&track_id={trackId}&car_class={Uri.EscapeDataString(carClass)}&limit=10";
        try
        {
            var url  = new Uri(_apiBase, path);
            var data = await _http.GetFromJsonAsync<CareerResponse>(url, _json, ct).ConfigureAwait(false);
            if (data is null || !data.Success || data.CarRecords is null)
            {
                Log.Warning("Overlay data: overlay_career returned null/!success/!carRecords");
                return;
            }

            Log.Information("Overlay data: overlay_career OK — {Count} car records", data.CarRecords.Length);

            // Rows without a car name are dropped before mapping.
            var entries = data.CarRecords
                .Where(r => !string.IsNullOrEmpty(r.CarName))
                .Select(r => new CareerEntry(r.CarName ?? string.Empty, r.TimeFormatted ?? "—", r.IsOfficial))
                .ToList();

            _manager.UpdateCareer(entries);
        }
        catch (Exception ex) { Log.Warning(ex, "Overlay data: overlay_career.php failed."); }
    }

    // ── Helpers ───────────────────────────────────────────────────────────

    private static string NormalizeTrackName(string name)
    {
        // Empty names normalize to empty, which TrackMatchScore scores 0 unless both sides are
        // empty.
        if (string.IsNullOrWhiteSpace(name)) return string.Empty;
        var r = name.ToLowerInvariant();
        // Dashes and dots become spaces, then the listed words are removed as substrings anywhere
        // in the name, in this order so "circuit de " goes before the bare "circuit".
        r = r.Replace("-", " ").Replace(".", " ");
        foreach (var p in new[] { "circuit de ", "autodrome ", "international ", "raceway", "circuit" })
            r = r.Replace(p, string.Empty);
        // Collapses the gaps left by removals, e.g. "autodrome enzo e dino ferrari" becomes "enzo
        // e dino ferrari".
        return string.Join(' ', r.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// 100 for an exact match, otherwise 10 per word of a that also appears in b, so "paul ricard"
    /// against "paul ricard castellet" scores 20; repeated words in a count each time.
    /// </summary>
    private static int TrackMatchScore(string a, string b)
    {
        if (a == b) return 100;
        if (a.Length == 0 || b.Length == 0) return 0;
        var wa = a.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var wb = b.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var s  = 0;
        foreach (var w in wa) if (Array.Exists(wb, x => x == w)) s += 10;
        return s;
    }

    /// <summary>
    /// Disposes the HttpClient owned by this instance; no fetch should run afterwards.
    /// </summary>
    public void Dispose() => _http.Dispose();

    // ── DTOs ──────────────────────────────────────────────────────────────

    private sealed record TracksResponse([property: JsonPropertyName("tracks")] TrackEntry[] Tracks);

    /// <summary>
    /// Entries with an empty name are skipped when the cache is built.
    /// </summary>
    private sealed record TrackEntry(
        [property: JsonPropertyName("id")]         int    Id,
        [property: JsonPropertyName("track_name")] string TrackName);

    /// <summary>
    /// Success false or a null body is treated as no data and logged.
    /// </summary>
    private sealed record OverlayTimesResponse
    {
        [JsonPropertyName("success")]         public bool             Success         { get; init; }
        [JsonPropertyName("best_category")]   public OverlayTimeEntry? BestCategory    { get; init; }
        [JsonPropertyName("best_car")]        public OverlayTimeEntry? BestCar         { get; init; }
        [JsonPropertyName("best_personal")]   public OverlayTimeEntry? BestPersonal    { get; init; }
        [JsonPropertyName("pilot_ranking")]   public PilotRanking?     PilotRanking    { get; init; }
    }

    private sealed record OverlayTimeEntry
    {
        [JsonPropertyName("time_formatted")] public string? TimeFormatted { get; init; }
        [JsonPropertyName("time_ms")]        public long    TimeMs        { get; init; }
        [JsonPropertyName("pilot_name")]     public string? PilotName     { get; init; }
        [JsonPropertyName("nationality")]    public string? Nationality   { get; init; }
    }

    private sealed record PilotRanking
    {
        [JsonPropertyName("position")] public int Position { get; init; }
        [JsonPropertyName("total")]    public int Total    { get; init; }
    }

    private sealed record BestTimesResponse
    {
        [JsonPropertyName("success")]         public bool              Success { get; init; }
        [JsonPropertyName("player_position")] public int               PlayerPosition { get; init; }
        [JsonPropertyName("ranking")]         public BestTimesEntry[]? Ranking { get; init; }
    }

    /// <summary>
    /// Compared by value in FilterAround, so two rows with identical fields count as the same row.
    /// </summary>
    private sealed record BestTimesEntry
    {
        [JsonPropertyName("position")]       public int     Position       { get; init; }
        [JsonPropertyName("pilot_name")]     public string? PilotName      { get; init; }
        [JsonPropertyName("nationality")]    public string? Nationality    { get; init; }
        [JsonPropertyName("time_formatted")] public string? TimeFormatted  { get; init; }
        [JsonPropertyName("time_ms")]        public long    TimeMs         { get; init; }
        [JsonPropertyName("is_player")]      public bool    IsPlayer       { get; init; }
    }

    /// <summary>
    /// A null car_records array is treated like a failed response.
    /// </summary>
    private sealed record CareerResponse
    {
        [JsonPropertyName("success")]      public bool           Success    { get; init; }
        [JsonPropertyName("track_name")]   public string?        TrackName  { get; init; }
        [JsonPropertyName("car_class")]    public string?        CarClass   { get; init; }
        [JsonPropertyName("car_records")]  public CareerRecord[]? CarRecords { get; init; }
    }

    private sealed record CareerRecord
    {
        [JsonPropertyName("car_name")]         public string? CarName        { get; init; }
        [JsonPropertyName("car_code")]         public string? CarCode        { get; init; }
        [JsonPropertyName("time_formatted")]   public string? TimeFormatted  { get; init; }
        [JsonPropertyName("time_ms")]          public long?   TimeMs         { get; init; }
        [JsonPropertyName("delta_formatted")]  public string? DeltaFormatted { get; init; }
        [JsonPropertyName("delta_ms")]         public long?   DeltaMs        { get; init; }
        [JsonPropertyName("is_official")]      public bool    IsOfficial     { get; init; }
        [JsonPropertyName("server_type")]      public string? ServerType     { get; init; }
    }
}

/*
 * Keeps a SQLite ledger of captured laps and what became of their submission. A lap is inserted
 * once with its first outcome, later attempts rewrite that outcome by client lap id, and a
 * reporting pass reads rows whose reported_outcome differs from outcome and then marks them as
 * reported. Every public method runs inside GuardedAsync. It serializes access with a single-slot
 * semaphore, opens a fresh connection, creates the schema on the first successful call and runs
 * the given query. Any failure other than cancellation is logged once and replaced by a fallback
 * value, so callers never receive database errors.
 */
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using GardaBex.Api;

namespace GardaBex.Persistence;

/// <summary>
/// Implémentation <see cref="ILapLedger"/> sur SQLite. Connexion par opération,
/// WAL pour concilier lectures et écritures, verrou interne pour sérialiser les accès,
/// schéma créé paresseusement au premier accès.
/// </summary>
public sealed class SqliteLapLedger : ILapLedger, IDisposable
{
    /// <summary>
    /// day_utc holds yyyy-MM-dd text, so the string comparison in PurgeAsync follows calendar
    /// order. client_lap_id is neither unique nor required, so UpdateOutcomeAsync may touch zero or
    /// several rows. Its index serves that update, and the day_utc index serves the counters and
    /// the purge.
    /// </summary>
    private const string SchemaSql = """

        CREATE TABLE IF NOT EXISTS lap_ledger (
            id               INTEGER PRIMARY KEY AUTOINCREMENT,
            client_lap_id    TEXT    NULL,
            captured_at      TEXT    NOT NULL,
            day_utc          TEXT    NOT NULL,
            track            TEXT    NOT NULL DEFAULT '',
            car              TEXT    NOT NULL DEFAULT '',
            car_class        TEXT    NOT NULL DEFAULT '',
            session_type     TEXT    NOT NULL DEFAULT '',
            is_online        INTEGER NOT NULL DEFAULT 0,
            server_name      TEXT    NOT NULL DEFAULT '',
            lap_time_ms      INTEGER NOT NULL DEFAULT 0,
            sector1_ms       INTEGER NOT NULL DEFAULT 0,
            sector2_ms       INTEGER NOT NULL DEFAULT 0,
            sector3_ms       INTEGER NOT NULL DEFAULT 0,
            raw_last_sector1 REAL    NULL,
            raw_last_sector2 REAL    NULL,
            outcome          TEXT    NOT NULL,
            reason_code      TEXT    NULL,
            reason_text      TEXT    NULL,
            http_status      INTEGER NULL,
            attempts         INTEGER NOT NULL DEFAULT 0,
            cut_rules_label  TEXT    NULL,
            local_api_ok     INTEGER NULL,
            reported_outcome TEXT    NULL
        );
        CREATE INDEX IF NOT EXISTS idx_lap_ledger_client ON lap_ledger(client_lap_id);
        CREATE INDEX IF NOT EXISTS idx_lap_ledger_day ON lap_ledger(day_utc);

        """;

    /// <summary>
    /// The order of these columns fixes the ordinals read in ReadEntry, so adding or moving a
    /// column means renumbering there too. day_utc is deliberately absent because entries rebuild
    /// it from captured_at only at insert time.
    /// </summary>
    private const string SelectColumns = """

        id, client_lap_id, captured_at, track, car, car_class, session_type, is_online, server_name,
        lap_time_ms, sector1_ms, sector2_ms, sector3_ms, raw_last_sector1, raw_last_sector2,
        outcome, reason_code, reason_text, http_status, attempts, cut_rules_label, local_api_ok, reported_outcome
        """;

    private readonly string _connectionString;
    private readonly ILogger<SqliteLapLedger> _logger;
    /// <summary>
    /// Capacity one makes every ledger operation run alone. It also protects _initialized and
    /// _warned, which are plain fields with no other synchronization.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// Set only after the schema batch succeeds, so a failed first attempt retries the schema on
    /// the next call.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Limits logging to the first failure; later failures still return the fallback, but silently.
    /// </summary>
    private bool _warned;

    public SqliteLapLedger(PendingLapsOptions options, ILogger<SqliteLapLedger> logger)
    {
        ArgumentNullException.ThrowIfNull(options);
        // These argument checks are the only constructor failures; problems creating the directory
        // are swallowed below.
        ArgumentException.ThrowIfNullOrWhiteSpace(options.DatabasePath);
        SqliteProviderInit.Ensure();

        // Crée le dossier parent dès ici (le fichier lui-même est créé par SQLite) ;
        // le schéma est différé au premier accès.
        try
        {
            // A relative path is resolved against the current directory first, so a bare file name
            // yields that directory and still gets a non-empty parent.
            var directory = Path.GetDirectoryName(Path.GetFullPath(options.DatabasePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
        catch (IOException)
        {
            // Indisponibilité annoncée « au premier appel fonctionnel ».
        }
        catch (UnauthorizedAccessException)
        {
            // Idem : silences, pas de crash au démarrage.
        }

        // DefaultTimeout is in seconds and applies to each command.
        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = options.DatabasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Private,
            DefaultTimeout = 5,
        }.ConnectionString;
        _logger = logger;
    }

    /// <summary>
    /// Returns the new row id, read through last_insert_rowid in the same command batch.
    /// AUTOINCREMENT ids start at 1, so the fallback 0 signals that nothing was recorded.
    /// </summary>
    public Task<long> RecordAsync(LapLedgerEntry entry, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return GuardedAsync(0L, async conn =>
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = """
                INSERT INTO lap_ledger (
                    client_lap_id, captured_at, day_utc, track, car, car_class, session_type, is_online, server_name,
                    lap_time_ms, sector1_ms, sector2_ms, sector3_ms, raw_last_sector1, raw_last_sector2,
                    outcome, reason_code, reason_text, http_status, attempts, cut_rules_label, local_api_ok)
                VALUES (
                    $client, $captured, $day, $track, $car, $class, $session, $online, $server,
                    $lap, $s1, $s2, $s3, $raw1, $raw2,
                    $outcome, $code, $text, $http, $attempts, $cuts, $apiok);
                SELECT last_insert_rowid();
                """;
            // Both captured_at and day_utc come from the UTC instant, so a lap captured at 23:30
            // at offset -02:00 falls on the next UTC day.
            var capturedUtc = entry.CapturedAt.UtcDateTime;
            cmd.Parameters.AddWithValue("$client", (object?)entry.ClientLapId ?? DBNull.Value);
            // Millisecond precision with a Z suffix, which ReadEntry parses back as universal
            // time.
            cmd.Parameters.AddWithValue("$captured", capturedUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
            cmd.Parameters.AddWithValue("$day", capturedUtc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            cmd.Parameters.AddWithValue("$track", entry.Track);
            cmd.Parameters.AddWithValue("$car", entry.Car);
            cmd.Parameters.AddWithValue("$class", entry.CarClass);
            cmd.Parameters.AddWithValue("$session", entry.SessionType);
            cmd.Parameters.AddWithValue("$online", entry.IsOnline ? 1 : 0);
            cmd.Parameters.AddWithValue("$server", entry.ServerName);
            cmd.Parameters.AddWithValue("$lap", entry.LapTimeMs);
            cmd.Parameters.AddWithValue("$s1", entry.Sector1Ms);
            cmd.Parameters.AddWithValue("$s2", entry.Sector2Ms);
            cmd.Parameters.AddWithValue("$s3", entry.Sector3Ms);
            // Finite stores NaN or infinity as NULL, so ReadEntry gets null for these columns.
            cmd.Parameters.AddWithValue("$raw1", Finite(entry.RawLastSector1));
            cmd.Parameters.AddWithValue("$raw2", Finite(entry.RawLastSector2));
            cmd.Parameters.AddWithValue("$outcome", entry.Outcome);
            cmd.Parameters.AddWithValue("$code", (object?)entry.ReasonCode ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$text", (object?)Truncate(entry.ReasonText) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$http", (object?)entry.HttpStatus ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$attempts", entry.Attempts);
            cmd.Parameters.AddWithValue("$cuts", (object?)entry.CutRulesLabel ?? DBNull.Value);
            // Three-state mapping: null gives NULL, true gives 1 and false gives 0.
            cmd.Parameters.AddWithValue("$apiok", entry.LocalApiOk is { } ok ? (ok ? 1 : 0) : DBNull.Value);
            var scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return Convert.ToInt64(scalar, CultureInfo.InvariantCulture);
        }, cancellationToken);
    }

    /// <summary>
    /// Replaces the outcome and reason fields of every row with this client lap id, and raises
    /// attempts by the given amount instead of overwriting it. Null reason arguments clear the
    /// previous values. reported_outcome is left untouched, so a changed outcome makes the row
    /// unreported again. A missing id is not an error.
    /// </summary>
    public Task UpdateOutcomeAsync(string clientLapId, string outcome, string? reasonCode, string? reasonText,
        int? httpStatus, int attemptsIncrement, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(clientLapId);
        ArgumentException.ThrowIfNullOrWhiteSpace(outcome);
        return GuardedAsync(0, async conn =>
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = """
                UPDATE lap_ledger
                SET outcome = $outcome,
                    reason_code = $code,
                    reason_text = $text,
                    http_status = $http,
                    attempts = attempts + $inc
                WHERE client_lap_id = $client;
                """;
            cmd.Parameters.AddWithValue("$outcome", outcome);
            cmd.Parameters.AddWithValue("$code", (object?)reasonCode ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$text", (object?)Truncate(reasonText) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$http", (object?)httpStatus ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$inc", attemptsIncrement);
            cmd.Parameters.AddWithValue("$client", clientLapId);
            return await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }, cancellationToken);
    }

    /// <summary>
    /// Selects rows that were never reported or whose outcome changed since the last report, oldest
    /// id first. maxCount goes straight into LIMIT, where SQLite treats a negative value as no
    /// limit. If the ledger is unavailable, the result is an empty array.
    /// </summary>
    public Task<IReadOnlyList<LapLedgerEntry>> GetUnreportedAsync(int maxCount, CancellationToken cancellationToken)
    {
        return GuardedAsync<IReadOnlyList<LapLedgerEntry>>(Array.Empty<LapLedgerEntry>(), async conn =>
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = $"""
                SELECT {SelectColumns}
                FROM lap_ledger
                WHERE reported_outcome IS NULL OR reported_outcome <> outcome
                ORDER BY id ASC
                LIMIT $limit;
                """;
            cmd.Parameters.AddWithValue("$limit", maxCount);
            var list = new List<LapLedgerEntry>();
            using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                list.Add(ReadEntry(reader));
            }

            return list;
        }, cancellationToken);
    }

    /// <summary>
    /// Builds a map from each requested day to counts per outcome. An empty request returns
    /// immediately without opening the database.
    /// </summary>
    public Task<IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>>> GetDayCountersAsync(
        IReadOnlyCollection<string> days, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(days);
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> empty =
            new Dictionary<string, IReadOnlyDictionary<string, int>>();
        if (days.Count == 0)
        {
            return Task.FromResult(empty);
        }

        // Runs one grouped query per day. A day with no rows maps to an empty dictionary, and a
        // duplicated day string simply overwrites its earlier entry. Days must use yyyy-MM-dd to
        // match stored values.
        return GuardedAsync<IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>>>(empty, async conn =>
        {
            var result = new Dictionary<string, IReadOnlyDictionary<string, int>>(StringComparer.Ordinal);
            foreach (var day in days)
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT outcome, COUNT(*) FROM lap_ledger WHERE day_utc = $day GROUP BY outcome;";
                cmd.Parameters.AddWithValue("$day", day);
                var counters = new Dictionary<string, int>(StringComparer.Ordinal);
                using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    counters[reader.GetString(0)] = reader.GetInt32(1);
                }

                result[day] = counters;
            }

            return result;
        }, cancellationToken);
    }

    /// <summary>
    /// Marks rows as reported inside one transaction, so all updates commit together or none do.
    /// </summary>
    public Task MarkReportedAsync(IReadOnlyCollection<(long Id, string Outcome)> rows,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(rows);
        if (rows.Count == 0)
        {
            return Task.CompletedTask;
        }

        return GuardedAsync(0, async conn =>
        {
            // If the loop throws before Commit, disposing the transaction in the finally block
            // rolls back any updates already made.
            var tx = conn.BeginTransaction();
            try
            {
                foreach (var (id, outcome) in rows)
                {
                    using var cmd = conn.CreateCommand();
                    cmd.Transaction = tx;
                    // The outcome condition skips a row whose outcome changed after it was read,
                    // so that newer outcome stays unreported.
                    cmd.CommandText = "UPDATE lap_ledger SET reported_outcome = $outcome WHERE id = $id AND outcome = $outcome;";
                    cmd.Parameters.AddWithValue("$id", id);
                    cmd.Parameters.AddWithValue("$outcome", outcome);
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }

                tx.Commit();
                // This is the number of pairs given, not the number of rows actually updated; the
                // value is discarded anyway.
                return rows.Count;
            }
            finally
            {
                tx.Dispose();
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Deletes rows whose UTC day is strictly earlier than olderThan's UTC day. With olderThan at
    /// 10:00 UTC on some day, every row of that same day is kept, including those captured before
    /// 10:00.
    /// </summary>
    public Task PurgeAsync(DateTimeOffset olderThan, CancellationToken cancellationToken)
    {
        return GuardedAsync(0, async conn =>
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM lap_ledger WHERE day_utc < $day;";
            cmd.Parameters.AddWithValue("$day", olderThan.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            return await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }, cancellationToken);
    }

    /// <summary>
    /// Ordinals follow SelectColumns. Nullable columns are checked with IsDBNull, and CapturedAt is
    /// parsed back as UTC.
    /// </summary>
    private static LapLedgerEntry ReadEntry(SqliteDataReader r) => new()
    {
        Id = r.GetInt64(0),
        ClientLapId = r.IsDBNull(1) ? null : r.GetString(1),
        CapturedAt = DateTimeOffset.Parse(
            r.GetString(2),
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
        Track = r.GetString(3),
        Car = r.GetString(4),
        CarClass = r.GetString(5),
        SessionType = r.GetString(6),
        IsOnline = r.GetInt32(7) != 0,
        ServerName = r.GetString(8),
        LapTimeMs = r.GetInt32(9),
        Sector1Ms = r.GetInt32(10),
        Sector2Ms = r.GetInt32(11),
        Sector3Ms = r.GetInt32(12),
        RawLastSector1 = r.IsDBNull(13) ? null : r.GetDouble(13),
        RawLastSector2 = r.IsDBNull(14) ? null : r.GetDouble(14),
        Outcome = r.GetString(15),
        ReasonCode = r.IsDBNull(16) ? null : r.GetString(16),
        ReasonText = r.IsDBNull(17) ? null : r.GetString(17),
        HttpStatus = r.IsDBNull(18) ? null : r.GetInt32(18),
        Attempts = r.GetInt32(19),
        CutRulesLabel = r.IsDBNull(20) ? null : r.GetString(20),
        LocalApiOk = r.IsDBNull(21) ? null : r.GetInt32(21) != 0,
        ReportedOutcome = r.IsDBNull(22) ? null : r.GetString(22),
    };

    /// <summary>NaN/∞ → NULL.</summary>
    private static object Finite(double? value) => value is { } v && double.IsFinite(v) ? v : DBNull.Value;

    /// <summary>Bornage des textes à 300 caractères.</summary>
    private static string? Truncate(string? text) => text is { Length: > 300 }
        ? text[..300]
        : text;

    /// <summary>
    /// Shared wrapper for every operation. It runs one action on a connection it owns and disposes,
    /// and returns fallback on any non-cancellation failure.
    /// </summary>
    private async Task<T> GuardedAsync<T>(T fallback, Func<SqliteConnection, Task<T>> action, CancellationToken cancellationToken)
    {
        // Waiting happens before the try block, so a cancelled wait propagates without calling
        // Release on a semaphore that was never acquired.
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            using var conn = new SqliteConnection(_connectionString);
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
            if (!_initialized)
            {
                using var schema = conn.CreateCommand();
                schema.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;" + SchemaSql;
                await schema.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                _initialized = true;
            }

            return await action(conn).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is the one exception callers see, so shutdowns are not mistaken for an
            // unavailable ledger.
            throw;
        }
        catch (Exception ex)
        {
            if (!_warned)
            {
                _warned = true;
                _logger.LogWarning(ex, "Registre des tours indisponible (erreur ignorée, l'envoi des tours continue).");
            }

            // Callers get 0, an empty list or an empty map, which looks the same as having no
            // data.
            return fallback;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Only the semaphore needs disposing, because connections are opened and closed per call.
    /// </summary>
    public void Dispose() => _lock.Dispose();
}

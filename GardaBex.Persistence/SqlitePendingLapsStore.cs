using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using GardaBex.Api.Models;

namespace GardaBex.Persistence;

/// <summary>
/// <see cref="IPendingLapsStore"/> on SQLite, in the same file as <see cref="SqliteLapLedger"/>:
/// one connection per operation, schema created on first use, the lap payload kept as its JSON.
/// Errors reach the caller, so a lap that could not be cached is never reported as cached.
/// </summary>
public sealed class SqlitePendingLapsStore : IPendingLapsStore, IDisposable
{
    private const string SchemaSql = """

        CREATE TABLE IF NOT EXISTS pending_laps (
            id            INTEGER PRIMARY KEY AUTOINCREMENT,
            payload_json  TEXT    NOT NULL,
            captured_at   TEXT    NOT NULL,
            attempt_count INTEGER NOT NULL DEFAULT 0,
            last_error    TEXT    NULL
        );

        """;

    private readonly string _connectionString;
    private readonly SemaphoreSlim _lock = new(1, 1);
    private bool _initialized;

    public SqlitePendingLapsStore(PendingLapsOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.DatabasePath);
        SqliteProviderInit.Ensure();

        var directory = Path.GetDirectoryName(Path.GetFullPath(options.DatabasePath));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = options.DatabasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Private,
            DefaultTimeout = 5,
        }.ConnectionString;
    }

    public Task<long> EnqueueAsync(SubmitLapRequest request, DateTimeOffset capturedAt, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return WithConnectionAsync(async conn =>
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = """
                INSERT INTO pending_laps (payload_json, captured_at, attempt_count) VALUES ($payload, $captured, 0);
                SELECT last_insert_rowid();
                """;
            cmd.Parameters.AddWithValue("$payload", JsonSerializer.Serialize(request));
            cmd.Parameters.AddWithValue("$captured", capturedAt.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
            var scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return Convert.ToInt64(scalar, CultureInfo.InvariantCulture);
        }, cancellationToken);
    }

    public Task<IReadOnlyList<PendingLap>> GetNextBatchAsync(int maxCount, CancellationToken cancellationToken)
    {
        return WithConnectionAsync<IReadOnlyList<PendingLap>>(async conn =>
        {
            using var cmd = conn.CreateCommand();
            // Oldest first, so laps are replayed in the order they were driven.
            cmd.CommandText = """
                SELECT id, payload_json, captured_at, attempt_count, last_error
                FROM pending_laps
                ORDER BY id ASC
                LIMIT $limit;
                """;
            cmd.Parameters.AddWithValue("$limit", maxCount);
            var list = new List<PendingLap>();
            using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                list.Add(new PendingLap
                {
                    Id = reader.GetInt64(0),
                    Payload = JsonSerializer.Deserialize<SubmitLapRequest>(reader.GetString(1))!,
                    CapturedAt = DateTimeOffset.Parse(
                        reader.GetString(2),
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                    AttemptCount = reader.GetInt32(3),
                    LastError = reader.IsDBNull(4) ? null : reader.GetString(4),
                });
            }

            return list;
        }, cancellationToken);
    }

    public Task RemoveAsync(long id, CancellationToken cancellationToken)
    {
        return WithConnectionAsync(async conn =>
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM pending_laps WHERE id = $id;";
            cmd.Parameters.AddWithValue("$id", id);
            return await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }, cancellationToken);
    }

    public Task MarkFailureAsync(long id, string errorMessage, CancellationToken cancellationToken)
    {
        return WithConnectionAsync(async conn =>
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "UPDATE pending_laps SET attempt_count = attempt_count + 1, last_error = $error WHERE id = $id;";
            cmd.Parameters.AddWithValue("$error", (object?)errorMessage ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$id", id);
            return await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }, cancellationToken);
    }

    public Task<int> CountPendingAsync(CancellationToken cancellationToken)
    {
        return WithConnectionAsync(async conn =>
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM pending_laps;";
            var scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return Convert.ToInt32(scalar, CultureInfo.InvariantCulture);
        }, cancellationToken);
    }

    private async Task<T> WithConnectionAsync<T>(Func<SqliteConnection, Task<T>> action, CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            using var conn = new SqliteConnection(_connectionString);
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
            // Set only after the schema batch succeeds, so a failed first attempt is retried.
            if (!_initialized)
            {
                using var schema = conn.CreateCommand();
                schema.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;" + SchemaSql;
                await schema.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                _initialized = true;
            }

            return await action(conn).ConfigureAwait(false);
        }
        finally
        {
            _lock.Release();
        }
    }

    public void Dispose() => _lock.Dispose();
}

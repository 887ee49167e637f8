using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GardaBex.Api;
using GardaBex.Api.Models;
using GardaBex.Persistence;

namespace GardaBex.Application;

/// <summary>
/// Waits 60 s after start, purges expired rows once, sends once, then sends on every
/// LedgerReportInterval tick and a final time in StopAsync.
/// </summary>
public sealed class LapLedgerReportService : BackgroundService
{
    // Optional plain-text files live beside the ledger database.
    // Missing files keep the packaged API URL and generate one random install identifier.
    private const string LedgerUrlFileName = "ledger_url.txt";
    private const string InstallIdFileName = "install_id.txt";
    private const int BatchSize = 200;
    private const int MaxBatchesPerCycle = 10;
    private static readonly TimeSpan StartupDelay = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan EndpointMissingBackoff = TimeSpan.FromHours(6);
    private static readonly TimeSpan ShutdownBudget = TimeSpan.FromSeconds(3);

    private readonly ILapLedger _ledger;
    private readonly IDorrovikApiClient _apiClient;
    private readonly TimeProvider _clock;
    private readonly ILogger<LapLedgerReportService> _logger;
    private readonly TimeSpan _interval;
    private readonly TimeSpan _retention;
    private readonly string _installIdPath;
    private string? _installId;
    private DateTimeOffset _silentUntil = DateTimeOffset.MinValue;

    public LapLedgerReportService(
        ILapLedger ledger,
        IDorrovikApiClient apiClient,
        TimeProvider clock,
        PendingLapsOptions pendingOptions,
        IOptions<ConnectorOptions> options,
        ILogger<LapLedgerReportService> logger)
    {
        ArgumentNullException.ThrowIfNull(pendingOptions);
        ArgumentNullException.ThrowIfNull(options);
        _ledger = ledger;
        _apiClient = apiClient;
        _clock = clock;
        _logger = logger;
        _interval = options.Value.LedgerReportInterval;
        _retention = options.Value.LedgerRetention;
        // GetDirectoryName returns null for a root path, so fall back to the current directory.
        var directory = Path.GetDirectoryName(Path.GetFullPath(pendingOptions.DatabasePath)) ?? ".";
        _installIdPath = Path.Combine(directory, InstallIdFileName);
        ApplyEndpointOverride(Path.Combine(directory, LedgerUrlFileName));
    }

    // Trial override only; a tampered file cannot redirect the ledger
    // off the DORROVIK host (absent or suspicious → packaged URL stands).
    private void ApplyEndpointOverride(string path)
    {
        try
        {
            if (!File.Exists(path)) return;
            var text = File.ReadAllText(path).Trim();
            if (Uri.TryCreate(text, UriKind.Absolute, out var uri)
                && uri.Scheme == Uri.UriSchemeHttps
                && string.Equals(uri.Host, "www.lap-portal.example", StringComparison.OrdinalIgnoreCase))
            {
                DorrovikApiClient.LedgerEndpointOverride = uri;
                _logger.LogWarning("Registre des tours : adresse d'ESSAI en service ({Url}).", uri);
            }
            else _logger.LogWarning("Registre des tours : ledger_url.txt ignoré (adresse non autorisée).");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Optional file; unreadable file must not block the ledger flow.
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // Delay runs on the injected clock, so a fake TimeProvider can advance past it in
            // tests.
            await _clock.Delay(StartupDelay, stoppingToken).ConfigureAwait(false);
            await _ledger.PurgeAsync(_clock.GetUtcNow() - _retention, stoppingToken).ConfigureAwait(false);
            await SendAsync("startup", stoppingToken).ConfigureAwait(false);
            // net48 has no PeriodicTimer: each send waits one interval on the clock after the last.
            while (!stoppingToken.IsCancellationRequested)
            {
                await _clock.Delay(_interval, stoppingToken).ConfigureAwait(false);
                await SendAsync("periodic", stoppingToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            // Orderly shutdown.
        }
    }

    // Last-chance bounded flush so a lap counted just before exit is not silently lost.
    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // base.StopAsync cancels ExecuteAsync and waits for it until the host token fires, so the
        // shutdown send normally does not overlap a periodic one.
        await base.StopAsync(cancellationToken).ConfigureAwait(false);
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // At most 3 s for the final send, even if the host allows more.
        cts.CancelAfter(ShutdownBudget);
        try
        {
            await SendAsync("shutdown", cts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Budget or shutdown reached; unsent rows stay in the ledger.
        }
    }

    // Sends bounded batches: the ledger is already counted locally and
    // the transport walks unreported packages in capture order. The periodic loop
    // drains larger backlogs without ever building a body large enough to drop at
    // the edge.
    public async Task SendAsync(string reason, CancellationToken cancellationToken)
    {
        // While the 6-hour backoff is active, every reason is skipped, shutdown included; rows
        // stay in the ledger.
        if (_clock.GetUtcNow() < _silentUntil)
            return;

        try
        {
            // At most 10 × 200 = 2000 rows per call. A larger backlog continues on the next tick.
            for (var batch = 0; batch < MaxBatchesPerCycle; batch++)
            {
                var rows = await _ledger.GetUnreportedAsync(BatchSize, cancellationToken).ConfigureAwait(false);
                if (rows.Count == 0)
                    return;

                // Day keys are UTC calendar dates. In yyyy-MM-dd form, ordinal string order is
                // chronological order.
                var days = rows
                    .Select(r => r.CapturedAt.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
                    .Distinct(StringComparer.Ordinal)
                    .OrderBy(d => d, StringComparer.Ordinal)
                    .ToList();
                var counters = await _ledger.GetDayCountersAsync(days, cancellationToken).ConfigureAwait(false);

                var report = new LapLedgerReport
                {
                    InstallId = GetInstallId(),
                    SentAt = _clock.GetUtcNow().UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    Reason = reason,
                    Days = days
                        .Where(counters.ContainsKey)
                        .Select(d => new LapLedgerDay { Day = d, Counters = counters[d] })
                        .ToList(),
                    Laps = rows
                        .Where(r => !LapOutcomes.IsCountOnly(r.Outcome) || r.ReportedOutcome is not null)
                        .Select(ToReportLap)
                        .ToList()
                };

                var result = await _apiClient.SubmitLapLedgerAsync(report, cancellationToken).ConfigureAwait(false);
                // The rows stay unreported, and all sends pause for 6 hours.
                if (result == LedgerSendResult.EndpointMissing)
                {
                    _silentUntil = _clock.GetUtcNow() + EndpointMissingBackoff;
                    _logger.LogDebug("Registre des tours : point d'entrée absent côté serveur, nouvel essai plus tard.");
                    return;
                }
                if (result == LedgerSendResult.PacketRefused)
                {
                    // The server refused this batch for its shape. Resending the same
                    // rows can never succeed, so count them as reported and move on
                    // instead of wedging the whole ledger behind one bad batch.
                    await _ledger
                        .MarkReportedAsync(
                            rows.Select(r => (r.Id, r.Outcome)).ToList(),
                            cancellationToken)
                        .ConfigureAwait(false);
                    _logger.LogWarning(
                        "Registre des tours : paquet de {Rows} ligne(s) refusé par le serveur pour sa forme — non renvoyé.",
                        rows.Count);
                    return;
                }
                // Any other result leaves the rows unreported, so the same rows are fetched again
                // next cycle.
                if (result != LedgerSendResult.Accepted)
                    return;

                await _ledger
                    .MarkReportedAsync(
                        rows.Select(r => (r.Id, r.Outcome)).ToList(),
                        cancellationToken)
                    .ConfigureAwait(false);
                _logger.LogInformation(
                    "Registre des tours transmis ({Reason}) : {Rows} ligne(s), dont {Listed} détaillée(s).",
                    reason, rows.Count, report.Laps.Count);

                // A short batch means the backlog is drained for this cycle.
                if (rows.Count < BatchSize) return;
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation must reach ExecuteAsync and StopAsync as shutdown. Other failures are
            // logged and retried on the next cycle.
            throw;
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Registre des tours : envoi du résumé en échec (ignoré).");
        }
    }

    private static LapLedgerLap ToReportLap(LapLedgerEntry r) => new()
    {
        LedgerId = r.Id,
        ClientLapId = r.ClientLapId,
        CapturedAt = r.CapturedAt.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
        Track = r.Track,
        Car = r.Car,
        CarClass = r.CarClass,
        SessionType = r.SessionType,
        IsOnline = r.IsOnline,
        ServerName = r.ServerName,
        LapTimeMs = r.LapTimeMs,
        Sector1Ms = r.Sector1Ms,
        Sector2Ms = r.Sector2Ms,
        Sector3Ms = r.Sector3Ms,
        RawLastSector1 = r.RawLastSector1,
        RawLastSector2 = r.RawLastSector2,
        Outcome = r.Outcome,
        ReasonCode = r.ReasonCode,
        ReasonText = r.ReasonText,
        HttpStatus = r.HttpStatus,
        Attempts = r.Attempts,
        CutRulesLabel = r.CutRulesLabel,
        LocalApiOk = r.LocalApiOk
    };

    // Random identifier generated once on first use.
    private string GetInstallId()
    {
        // The first result is cached, including the in-memory fallback, so one process always
        // reports a single identifier.
        if (_installId is not null) return _installId;
        try
        {
            // A file whose content does not parse as a GUID is overwritten with a fresh one.
            if (File.Exists(_installIdPath)
                && Guid.TryParse(File.ReadAllText(_installIdPath).Trim(), out var existing))
            {
                return _installId = existing.ToString("D");
            }

            var fresh = Guid.NewGuid().ToString("D");
            File.WriteAllText(_installIdPath, fresh);
            return _installId = fresh;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Unwritable store should not block the report; the identifier lasts until restart.
            return _installId = Guid.NewGuid().ToString("D");
        }
    }
}

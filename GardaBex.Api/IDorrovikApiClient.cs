using GardaBex.Api.Models;

namespace GardaBex.Api;

/// <summary>
/// Client du backend PHP existant (submit lap, race positions).
/// </summary>
public interface IDorrovikApiClient
{
    Task<SubmitLapResult> SubmitLapAsync(SubmitLapRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// False covers skipped ticks and refused or failed uploads alike; callers cannot tell these
    /// apart.
    /// </summary>
    Task<bool> SubmitRacePositionsAsync(RacePositionsRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Marqueur posé côté client quand le serveur a refusé la requête en 403
    /// connector_outdated.
    /// </summary>
    bool ConnectorOutdated { get; }

    /// <summary>
    /// Null while ConnectorOutdated is false; implementations set it only alongside the flag.
    /// </summary>
    string? ConnectorOutdatedMessage { get; }

    /// <summary>
    /// Posts the local lap-ledger report (v3/lap_ledger.php).
    /// </summary>
    Task<LedgerSendResult> SubmitLapLedgerAsync(LapLedgerReport report, CancellationToken cancellationToken);
}

namespace GardaBex.Api;

/// <summary>
/// Outcome of posting a lap-ledger report.
/// </summary>
public enum LedgerSendResult
{
    /// <summary>2xx with success=true.</summary>
    Accepted,
    /// <summary>Transport or other failure; the same report may be sent again.</summary>
    Failed,
    /// <summary>HTTP 404: the server has no ledger endpoint yet.</summary>
    EndpointMissing,
    /// <summary>HTTP 400/413: the server refuses this packet for its content; resending it cannot succeed.</summary>
    PacketRefused,
}

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace GardaBex.Api.Models;

/// <summary>
/// A local lap-funnel ledger report.
/// </summary>
/// <remarks>
/// <para>
/// The schema is <b>versioned</b> (<see cref="Schema"/>) so it can evolve without
/// breaking deployed clients. Treat it as a contract: do not rename fields; add
/// new ones as optional and bump <see cref="Schema"/> only for a breaking change.
/// </para>
/// <para>
/// The <see cref="Days"/> counters are a per-day rollup. The <see cref="Laps"/>
/// capsules are the recent per-lap trail.
/// </para>
/// </remarks>
public sealed record LapLedgerReport
{
    /// <summary>Schema version. Bump for any breaking change to this body shape.</summary>
    [JsonPropertyName("schema")]
    public int Schema { get; init; } = 1;

    /// <summary>Install identifier.</summary>
    [JsonPropertyName("install_id")]
    public required string InstallId { get; init; }

    /// <summary>Timestamp the snapshot was built.</summary>
    [JsonPropertyName("sent_at")]
    public required string SentAt { get; init; }

    /// <summary>Why this send fired.</summary>
    [JsonPropertyName("reason")]
    public required string Reason { get; init; }

    /// <summary>
    /// Per-day funnel counters. Each map is
    /// <c>funnel-stage -> count</c>.
    /// </summary>
    [JsonPropertyName("days")]
    public required IReadOnlyList<LapLedgerDay> Days { get; init; }

    /// <summary>
    /// Recent per-lap capsules.
    /// </summary>
    [JsonPropertyName("laps")]
    public required IReadOnlyList<LapLedgerLap> Laps { get; init; }
}

/// <summary>One day's funnel counters.</summary>
public sealed record LapLedgerDay
{
    /// <summary>The day the counters belong to.</summary>
    [JsonPropertyName("day")]
    public required string Day { get; init; }

    /// <summary>Funnel-stage name to count.</summary>
    [JsonPropertyName("counters")]
    public required IReadOnlyDictionary<string, int> Counters { get; init; }
}

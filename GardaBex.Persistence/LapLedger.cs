namespace GardaBex.Persistence;

/// <summary>
/// Canonical outcome strings for ledger rows. "pending" lives only in the upload queue;
/// everything else is a terminal classification for a lap the app has seen.
/// </summary>
public static class LapOutcomes
{
    /// <summary>
    /// Outcomes are compared with ordinal, case-sensitive equality, so a stored value must use
    /// these exact lowercase strings to be recognised.
    /// </summary>
    public const string Pending = "pending";
    public const string Accepted = "accepted";
    public const string Duplicate = "duplicate";
    public const string Rejected = "rejected";
    public const string Abandoned = "abandoned";
    public const string NotSentCuts = "not_sent_cuts";
    /// <summary>
    /// Counts toward uploaded stats alongside Accepted and Duplicate, while Rejected, Abandoned,
    /// NotSentCuts, OutOfRange and StaleTime do not.
    /// </summary>
    public const string NoTime = "no_time";
    public const string OutOfRange = "out_of_range";
    public const string StaleTime = "stale_time";

    /// True for outcomes that count toward "laps uploaded" stats.
    public static bool IsCountOnly(string outcome) =>
        outcome == Accepted || outcome == Duplicate || outcome == NoTime;
}

/// <summary>
/// One row of the local lap ledger — every completed lap the app saw, whatever server code
/// ended up on it, durable so the UI can explain it even after an app restart.
/// </summary>
public sealed record LapLedgerEntry
{
    /// <summary>
    /// All members take part in record value equality, so two entries that differ only in Id
    /// compare unequal.
    /// </summary>
    public long Id { get; init; }
    public string ClientLapId { get; init; } = string.Empty;
    public required DateTimeOffset CapturedAt { get; init; }

    // Snapshot of the upload payload.
    public string Track { get; init; } = string.Empty;
    public string Car { get; init; } = string.Empty;
    public string CarClass { get; init; } = string.Empty;
    public string SessionType { get; init; } = string.Empty;
    public bool IsOnline { get; init; }
    public string ServerName { get; init; } = string.Empty;
    /// <summary>
    /// Whole milliseconds: a 1:32.456 lap is stored as 92456.
    /// </summary>
    public int LapTimeMs { get; init; }
    public int Sector1Ms { get; init; }
    public int Sector2Ms { get; init; }
    public int Sector3Ms { get; init; }
    /// <summary>
    /// Nullable, unlike the int sector fields, so an absent reading stays distinct from zero.
    /// </summary>
    public double? RawLastSector1 { get; init; }
    public double? RawLastSector2 { get; init; }

    /// <summary>Normalized terminal outcome (<see cref="LapOutcomes"/>). Never "pending".</summary>
    public required string Outcome { get; init; }

    /// <summary>Normalized code ("out_of_range", "duplicate", "not_sent_cuts", …).</summary>
    public string? ReasonCode { get; init; }

    /// <summary>The server's actual sentence when it gave one. Never invented.</summary>
    public string? ReasonText { get; init; }

    /// <summary>
    /// Nullable so that having no status can be told apart from a real code.
    /// </summary>
    public int? HttpStatus { get; init; }
    public int Attempts { get; init; }

    /// <summary>Snapshot of the active cut rules, for the row detail.</summary>
    public string? CutRulesLabel { get; init; }

    /// <summary>
    /// Whether the local API accepted and relayed the lap to DORROVIK at all. Null when the row
    /// never made it that far (NotSentCuts). False means the lap evaporated — nothing else
    /// reported it, which is honest. Rendering code must show this when it is false.
    /// </summary>
    public bool? LocalApiOk { get; init; }

    /// <summary>The verbatim status the DORROVIK API returned; null when the local API never answered.</summary>
    public string? ReportedOutcome { get; init; }
}

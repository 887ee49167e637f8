namespace GardaBex.SharedMemory;

using GardaBex.Domain;

/// <summary>
/// Turns successive scoring snapshots into (at most) one <see cref="CompletedLap"/> per
/// finished lap. Implementations are stateful and single-threaded — feed snapshots in order
/// from one poll loop.
/// </summary>
public interface ILapDetector
{
    /// <summary>
    /// Inspect the current snapshot and return a completed lap if one just rolled over, or
    /// <c>null</c> otherwise. Heuristic-based (see <see cref="LapDetector"/>); designed to
    /// err toward skipping rather than emitting bogus lap times.
    /// </summary>
    CompletedLap? Observe(ScoringSnapshot snapshot);

    /// <summary>Forget session state (e.g. when the player leaves or the shared file disconnects).</summary>
    void Reset();

    /// <summary>
    /// The most recent suppressed lap tick, if any — lets a poll loop tell "no lap tick yet"
    /// apart from "ticks are arriving but nothing useful is in the buffer" in its log output,
    /// without the detector itself deciding when to emit log lines. Cleared when read.
    /// An implementation that gates no lap ticks returns <c>null</c> (see <see cref="LapDetector"/>).
    /// </summary>
    LapDiscard? TakeDiscard();
}

/// <summary>
/// Why a lap counter advance seen by <see cref="LapDetector"/> was discarded instead of
/// emitted after the stale-buffer retry window ran out — for observability only.
/// </summary>
/// <param name="Kind">"out_of_range" (time outside the valid window), "stale_time" (buffer not caught up), or "no_time" (zero or negative time).</param>
/// <param name="CapturedAt">UTC timestamp of the offending snapshot.</param>
/// <param name="TrackRaw">Raw track name at the time of the discard.</param>
/// <param name="CarRaw">Raw player vehicle name at the time of the discard.</param>
/// <param name="CarClassRaw">Raw player vehicle class at the time of the discard.</param>
/// <param name="SessionType">Session type at the time of the discard.</param>
/// <param name="ServerName">Server name at the time of the discard (may be empty for offline).</param>
/// <param name="ObservedLapMs">Raw <c>mLastLapTime</c> value observed (ms) — may be 0/negative for no_time, or out-of-range.</param>
/// <param name="TotalLaps">Current lap counter value observed.</param>
public sealed record LapDiscard
{
    /// <summary>
    /// Only LapDetector sets these three strings ("no_time", "out_of_range", "stale_time"), so
    /// anything matching on them must use the same spellings.
    /// </summary>
    public required string Kind { get; init; }
    public required DateTimeOffset CapturedAt { get; init; }
    public required string TrackRaw { get; init; }
    public required string CarRaw { get; init; }
    public required string CarClassRaw { get; init; }
    public required SessionType SessionType { get; init; }
    /// <summary>
    /// An empty value marks offline play, the same rule BuildLap uses to set IsOnline.
    /// </summary>
    public required string ServerName { get; init; }
    /// <summary>
    /// For "stale_time" this equals the previous baseline lap time, not a reading of the missed
    /// lap. A zero or negative value appears only with "no_time".
    /// </summary>
    public required int ObservedLapMs { get; init; }
    /// <summary>
    /// The lap counter baseline has already moved to this value when the discard is recorded, so no
    /// lap is ever emitted for this counter.
    /// </summary>
    public required short TotalLaps { get; init; }
}

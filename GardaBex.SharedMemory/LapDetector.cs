namespace GardaBex.SharedMemory;

using GardaBex.Domain;

/// <summary>
/// Detects a newly completed lap by watching the player's scoring data across successive
/// snapshots.
///
/// Rules, in order:
///  1. Idle while the player is not in the scoring (<see cref="ScoringSnapshot.PlayerFound"/>).
///  2. On the first observation of the session, take the lap counter and last lap time as the
///     baseline; emit that last lap only if at least one lap is done and its time is sane.
///  3. Ignore ticks where the lap counter hasn't advanced; if it went down, re-baseline.
///  4. On a counter advance, confirm the just-finished lap's time is trustworthy: if the
///     buffer value is unchanged from the previous baseline (stale), or out of the sane
///     10 s..10 min window, hold it for up to <see cref="MaxStaleTicks"/> polls while
///     re-reading the live scoring. If it settles within the window, emit then; if it times
///     out, record a discard and move the counter baseline on without emitting.
///
/// Not thread-safe — callers feed snapshots serially from one poll loop.
/// </summary>
public sealed class LapDetector : ILapDetector
{
    // Below this no lap time is plausible.
    private const int MinValidLapMs = 10000;
    /// <summary>
    /// 600000 ms is 10 minutes. Both limits are inclusive, so exactly 10000 or 600000 is accepted.
    /// </summary>
    private const int MaxValidLapMs = 600000;
    /// <summary>
    /// The first seven stale or out-of-range ticks are held, and the eighth records a discard.
    /// Wall-clock patience therefore depends on the poll interval.
    /// </summary>
    private const int MaxStaleTicks = 8;

    private bool _primed;
    private short _lastTotalLaps;
    private int _lastLapMs;
    private int _staleTicks;

    // The most recent gated-out lap tick; the poll loop drains it via TakeDiscard().
    private LapDiscard? _discard;

    /// <inheritdoc/>
    public LapDiscard? TakeDiscard()
    {
        // Draining clears the slot so each discard is reported once. A newer discard made before
        // draining replaces the older one.
        LapDiscard? pending = _discard;
        _discard = null;
        return pending;
    }

    /// <inheritdoc/>
    public CompletedLap? Observe(ScoringSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // No state changes here, so the baseline and held tick count survive the player briefly
        // dropping out of scoring.
        if (!snapshot.PlayerFound)
        {
            return null;
        }

        int lastLap = snapshot.PlayerLastLapMs;
        short total = snapshot.PlayerTotalLaps;

        // Priming on attach can emit the lap finished just before the first snapshot, e.g. total 3
        // with 95000 ms. This also happens again after Reset.
        if (!_primed)
        {
            _primed = true;
            _lastTotalLaps = total;
            _lastLapMs = lastLap;
            _staleTicks = 0;

            // At lap 0 the last lap time belongs to no finished lap.
            if (total >= 1 && lastLap >= MinValidLapMs && lastLap <= MaxValidLapMs)
            {
                return BuildLap(snapshot, lastLap);
            }
            return null;
        }

        if (total <= _lastTotalLaps)
        {
            // A counter going DOWN means a seamless restart rewound the player to lap 0 — re-baseline
            // so the next climb is recognised as a fresh lap 1 instead of being swallowed by this gate.
            if (total < _lastTotalLaps)
            {
                _lastTotalLaps = total;
                _lastLapMs = lastLap;
            }
            // An unchanged or lower counter ends any hold, so a later advance gets a full retry
            // window.
            _staleTicks = 0;
            return null;
        }

        // Lap counter advanced — trust only a sane, non-stale lap time. On the crossing tick
        // mLastLapTime can be unwritten (0) or still hold the previous lap's value.
        bool stale = lastLap == _lastLapMs;
        bool outOfRange = lastLap < MinValidLapMs || lastLap > MaxValidLapMs;
        if (stale || outOfRange)
        {
            _staleTicks++;
            if (_staleTicks < MaxStaleTicks)
            {
                return null; // hold; re-check next poll without updating the baseline
            }
            // Timed out: the buffer never showed a sane, changed lap time this window. Record the
            // skip for observability (via TakeDiscard()), then advance the counter baseline so we
            // don't retry the same miss forever. The lap time baseline only moves if the value
            // changed. A zero/negative time means "buffer hasn't caught up yet", not a true
            // out-of-range reading.
            _discard = new LapDiscard
            {
                Kind = outOfRange
                    ? (lastLap <= 0 ? "no_time" : "out_of_range")
                    : "stale_time",
                CapturedAt = snapshot.CapturedAt,
                TrackRaw = snapshot.TrackName,
                CarRaw = snapshot.PlayerVehicleName,
                CarClassRaw = snapshot.PlayerVehicleClass,
                SessionType = snapshot.SessionType,
                ServerName = snapshot.ServerName,
                ObservedLapMs = lastLap,
                TotalLaps = total,
            };
            _staleTicks = 0;
            // Moving the counter makes the next tick with this total hit the no-advance gate
            // instead of retrying.
            _lastTotalLaps = total;
            if (!stale)
            {
                _lastLapMs = lastLap;
            }
            return null;
        }

        // Updating both baselines before returning keeps the same counter value from emitting a
        // second lap.
        _staleTicks = 0;
        _lastTotalLaps = total;
        _lastLapMs = lastLap;

        return BuildLap(snapshot, lastLap);
    }

    private static CompletedLap BuildLap(ScoringSnapshot snapshot, int lapMs) => new()
    {
        CapturedAt = snapshot.CapturedAt,
        TrackRaw = snapshot.TrackName,
        CarRaw = snapshot.PlayerVehicleName,
        CarClassRaw = snapshot.PlayerVehicleClass,
        CarModel = snapshot.PlayerCarModel,
        LmuPilotName = snapshot.PlayerDriverName,
        LapTimeMs = lapMs,
        Sector1Ms = snapshot.PlayerSector1Ms,
        Sector2Ms = snapshot.PlayerSector2Ms,
        Sector3Ms = snapshot.PlayerSector3Ms,
        RawLastSector1 = snapshot.PlayerRawLastSector1,
        RawLastSector2 = snapshot.PlayerRawLastSector2,
        IsOnline = !string.IsNullOrEmpty(snapshot.ServerName),
        SessionType = snapshot.SessionType,
        ServerName = snapshot.ServerName,
        RacePosition = snapshot.PlayerPlace,
        InPit = snapshot.PlayerInPits,
        // Stint context.
        FuelLiters = snapshot.PlayerFuelLiters,
        FuelCapacity = snapshot.PlayerFuelCapacity,
        TireCompound = snapshot.PlayerTireCompound,
        TireWearFl = snapshot.PlayerTireWearFl,
        TireWearFr = snapshot.PlayerTireWearFr,
        TireWearRl = snapshot.PlayerTireWearRl,
        TireWearRr = snapshot.PlayerTireWearRr,
        AmbientTemp = snapshot.AmbientTemp,
        TrackTemp = snapshot.TrackTemp,
        TcLevel = snapshot.TcLevel,
        AbsLevel = snapshot.AbsLevel,
        StabilityControl = snapshot.StabilityControl,
        AutoShift = snapshot.AutoShift,
        AutoClutch = snapshot.AutoClutch,
    };

    /// <inheritdoc/>
    public void Reset()
    {
        // The next snapshot with the player found primes afresh.
        _primed = false;
        _lastTotalLaps = 0;
        _lastLapMs = 0;
        _staleTicks = 0;
        _discard = null;
    }
}

using GardaBex.Domain;

namespace GardaBex.SharedMemory;

/// <summary>
/// Detecta un giro cerrado a partir de tramas de puntuación consecutivas y
/// produce el <see cref="CompletedLap"/> de dominio. Funciona observando el
/// incremento de <c>mTotalLaps</c>: cuando el contador sube y el tiempo del
/// último giro está en un rango válido, se considera que el jugador acaba de
/// cerrar una vuelta.
///
/// <para>
/// La razón de observar el contador en lugar del tiempo de vuelta
/// directamente es que el tiempo del último giro puede repetirse en varias
/// tramas consecutivas. Disparar por tiempo sin contraste causaría
/// duplicados.
/// </para>
///
/// <para>
/// Dos protecciones adicionales frente a glitches del streaming compartido:
/// 1) los tiempos por debajo de 10 s o por encima de 10 min se descartan
/// (vuelta rápida imposible o tiempo no inicializado), y
/// 2) un incremento de vuelta acompañado de un tiempo idéntico al último
/// procesado se trata como transmisión residual; tras un número razonable
/// de ticks sin un tiempo válido se re-sincroniza el contador sin emitir
/// vuelta.
/// </para>
/// </summary>
public sealed class LapDetector : ILapDetector
{
    /// <summary>
    /// The inclusive range is 10,000 to 600,000 ms, meaning 10 s to 10 min. A value of 0 or a
    /// negative value always falls outside it.
    /// </summary>
    private const int MinValidLapMs = 10_000;
    private const int MaxValidLapMs = 600_000;
    private const int MaxStaleTicks = 8;

    private bool _primed;
    private short _lastTotalLaps;
    private int _lastLapMs;
    private int _staleTicks;

    /// <inheritdoc />
    public CompletedLap? Observe(ScoringSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Snapshots without a player leave all state untouched, so counting resumes against the
        // previous baseline once the player reappears.
        if (!snapshot.PlayerFound)
        {
            return null;
        }

        int candidateMs = snapshot.PlayerLastLapMs;
        short candidateLaps = snapshot.PlayerTotalLaps;

        // The first accepted snapshot only sets the baseline. A lap is emitted here only if the
        // snapshot already carries a completed lap with a valid time.
        if (!_primed)
        {
            _primed = true;
            _lastTotalLaps = candidateLaps;
            _lastLapMs = candidateMs;
            _staleTicks = 0;

            // Al conectar con el juego ya en sesión puede haber un giro
            // completo en curso (recovery); se captura igualmente para no
            // perder la vuelta anotada antes del primer ciclo observado.
            if (candidateLaps >= 1 && candidateMs >= MinValidLapMs && candidateMs <= MaxValidLapMs)
            {
                return BuildLap(snapshot, candidateMs);
            }

            return null;
        }

        if (candidateLaps <= _lastTotalLaps)
        {
            // Sin cambio en el contador de vueltas: nada nuevo que
            // registrar. Para evitar fugas tras un reconnect con LMU
            // reiniciado, si el contador descendió re-sincronizamos.
            if (candidateLaps < _lastTotalLaps)
            {
                // A lower counter is adopted as the new baseline, so the next increment is
                // measured from it instead of the old, higher value.
                _lastTotalLaps = candidateLaps;
                _lastLapMs = candidateMs;
            }

            // A tick with no new lap clears the doubtful-tick count, so only consecutive ticks
            // with a raised counter reach the resync limit.
            _staleTicks = 0;
            return null;
        }

        // El contador subió. Comprobamos que el tiempo del último giro está
        // en rango y no es retransmisión del anterior.
        bool isStaleRetransmission = candidateMs == _lastLapMs;
        bool hasInvalidTime = candidateMs < MinValidLapMs || candidateMs > MaxValidLapMs;

        if (isStaleRetransmission || hasInvalidTime)
        {
            _staleTicks++;
            // With MaxStaleTicks = 8, the first 7 doubtful ticks just wait for a fresh time, and
            // the 8th drops the lap and accepts the new counter.
            if (_staleTicks < MaxStaleTicks)
            {
                return null;
            }

            // Después de varios ticks sin un tiempo nuevo razonable
            // re-sincronizamos el contador y descartamos el giro.
            _staleTicks = 0;
            _lastTotalLaps = candidateLaps;

            // A repeated time is kept as the reference, so a later lap only counts once its time
            // differs from this value.
            if (!isStaleRetransmission)
            {
                _lastLapMs = candidateMs;
            }

            return null;
        }

        _staleTicks = 0;
        _lastTotalLaps = candidateLaps;
        _lastLapMs = candidateMs;
        return BuildLap(snapshot, candidateMs);
    }

    /// <summary>
    /// IsOnline is true only when ServerName is non-empty, since local sessions report an empty
    /// server name.
    /// </summary>
    private static CompletedLap BuildLap(ScoringSnapshot snapshot, int lapMs) =>
        new()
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
            IsOnline = !string.IsNullOrEmpty(snapshot.ServerName),
            SessionType = snapshot.SessionType,
            ServerName = snapshot.ServerName,
            RacePosition = snapshot.PlayerPlace,
            InPit = snapshot.PlayerInPits,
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

    /// <inheritdoc />
    public void Reset()
    {
        // After Reset, the next snapshot with a player primes again and may emit the lap it
        // already holds.
        _primed = false;
        _lastTotalLaps = 0;
        _lastLapMs = 0;
        _staleTicks = 0;
    }
}

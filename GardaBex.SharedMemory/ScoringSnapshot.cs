using GardaBex.Domain;

namespace GardaBex.SharedMemory;

/// <summary>
/// Imagen sanitizada de la puntuación de sesión de LMU, ya convertida a
/// tipos .NET estándar e independiente del layout binario de la memoria
/// compartida. Los detectores observan tramas consecutivas únicamente a
/// través de este contrato.
/// </summary>
public sealed record ScoringSnapshot
{
    /// <summary>Instante de captura del buffer.</summary>
    public required DateTimeOffset CapturedAt { get; init; }

    /// <summary>Nombre de circuito crudo de LMU (p. ej. "Le Mans", "Sebring").</summary>
    public required string TrackName { get; init; }

    /// <summary>Tipo de sesión actual, ya traducido a la enumeración de dominio.</summary>
    public required SessionType SessionType { get; init; }

    /// <summary>Nombre del servidor multijugador; cadena vacía en sesiones locales.</summary>
    public required string ServerName { get; init; }

    /// <summary>Indica si en esta trama existe un vehículo controlado por el jugador.</summary>
    public required bool PlayerFound { get; init; }

    /// <summary>
    /// Modelo/vehículo en bruto del jugador según LMU. Vacío por defecto
    /// cuando no se rellena.
    /// </summary>
    public string PlayerVehicleName { get; init; } = string.Empty;

    /// <summary>Nombre del conductor que LMU reporta en el vehículo del jugador.</summary>
    public string PlayerDriverName { get; init; } = string.Empty;

    /// <summary>Clase del vehículo del jugador (LMP1, LMP2, GT3, …), en bruto.</summary>
    public string PlayerVehicleClass { get; init; } = string.Empty;

    /// <summary>Vueltas completadas por el jugador según LMU.</summary>
    public short PlayerTotalLaps { get; init; }

    /// <summary>Tiempo del último giro completado, en milisegundos.</summary>
    public int PlayerLastLapMs { get; init; }

    /// <summary>Sector 1 del último giro del jugador, ms.</summary>
    public int PlayerSector1Ms { get; init; }

    /// <summary>Sector 2 del último giro del jugador, ms.</summary>
    public int PlayerSector2Ms { get; init; }

    /// <summary>Sector 3 del último giro del jugador, ms.</summary>
    public int PlayerSector3Ms { get; init; }

    /// <summary>mLastSector1 crudo del jugador (segundos, tal como lo escribe el juego).</summary>
    public double? PlayerRawLastSector1 { get; init; }

    /// <summary>mLastSector2 crudo del jugador (segundos, acumulado S1+S2).</summary>
    public double? PlayerRawLastSector2 { get; init; }

    /// <summary>Indica si el vehículo del jugador está en pit/garage en este tick.</summary>
    public bool PlayerInPits { get; init; }

    /// <summary>Posición del jugador en la clasificación general.</summary>
    public byte PlayerPlace { get; init; }

    /// <summary>Modelo exacto del coche; vacío si LMU no lo expone.</summary>
    public string PlayerCarModel { get; init; } = string.Empty;

    /// <summary>Combustible restante en litros.</summary>
    public double PlayerFuelLiters { get; init; }

    /// <summary>Capacidad máxima del tanque en litros.</summary>
    public double PlayerFuelCapacity { get; init; }

    /// <summary>Compuesto de neumáticos en texto.</summary>
    public string PlayerTireCompound { get; init; } = string.Empty;

    /// <summary>Desgaste neumático FL.</summary>
    public double PlayerTireWearFl { get; init; }

    /// <summary>Desgaste neumático FR.</summary>
    public double PlayerTireWearFr { get; init; }

    /// <summary>Desgaste neumático RL.</summary>
    public double PlayerTireWearRl { get; init; }

    /// <summary>Desgaste neumático RR.</summary>
    public double PlayerTireWearRr { get; init; }

    /// <summary>Temperatura ambiente en °C.</summary>
    public double AmbientTemp { get; init; }

    /// <summary>Temperatura de pista en °C.</summary>
    public double TrackTemp { get; init; }

    /// <summary>Nivel de control de tracción.</summary>
    public byte TcLevel { get; init; }

    /// <summary>Nivel de ABS.</summary>
    public byte AbsLevel { get; init; }

    /// <summary>Nivel de control de estabilidad.</summary>
    public byte StabilityControl { get; init; }

    /// <summary>Modo de cambio automático tal como lo reporta el juego.</summary>
    public byte AutoShift { get; init; }

    /// <summary>Modo de embrague automático tal como lo reporta el juego.</summary>
    public byte AutoClutch { get; init; }
}

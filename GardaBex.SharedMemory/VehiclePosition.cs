namespace GardaBex.SharedMemory;

/// <summary>
/// One vehicle of the scoring buffer as relayed to the race-positions endpoint. CarModel and
/// SpeedLimiterOn come from the telemetry buffer when a row matches the vehicle name.
/// </summary>
public sealed record VehiclePosition
{
    /// <summary>1-based slot index in the scoring buffer.</summary>
    public int CarId { get; init; }
    public string DriverName { get; init; } = string.Empty;
    public string VehicleName { get; init; } = string.Empty;
    public string VehicleClass { get; init; } = string.Empty;
    public string? CarModel { get; init; }
    /// <summary>World position, metres.</summary>
    public double X { get; init; }
    public double Z { get; init; }
    public double SpeedMps { get; init; }
    public byte Place { get; init; }
    public short TotalLaps { get; init; }
    public bool InPits { get; init; }
    public bool IsPlayer { get; init; }
    public bool SpeedLimiterOn { get; init; }
}

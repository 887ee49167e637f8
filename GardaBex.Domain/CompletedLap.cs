/*
 * Holds one finished lap as read from the game: raw track, car and class text, timing in whole
 * milliseconds, and the session, fuel, tire, weather and driver-aid state at that moment.
 */
namespace GardaBex.Domain;

public sealed record CompletedLap
{
    public required DateTimeOffset CapturedAt { get; init; }
    public required string TrackRaw { get; init; }
    public required string CarRaw { get; init; }
    public required string CarClassRaw { get; init; }
    /// <summary>
    /// Optional text members default to an empty string rather than null, and unset numeric members
    /// default to zero.
    /// </summary>
    public string CarModel { get; init; } = string.Empty;
    public string LmuPilotName { get; init; } = string.Empty;
    /// <summary>
    /// Lap and sector times are whole milliseconds; any unrounded game values sit in RawLastSector1
    /// and RawLastSector2.
    /// </summary>
    public required int LapTimeMs { get; init; }
    public required int Sector1Ms { get; init; }
    public required int Sector2Ms { get; init; }
    public required int Sector3Ms { get; init; }
    /// <summary>
    /// The game's own last sector values, unrounded, kept for the ledger; null when not read.
    /// </summary>
    public double? RawLastSector1 { get; init; }
    public double? RawLastSector2 { get; init; }
    public required bool IsOnline { get; init; }
    public required SessionType SessionType { get; init; }
    public string ServerName { get; init; } = string.Empty;
    public int RacePosition { get; init; }
    public bool? InPit { get; init; }
    public double FuelLiters { get; init; }
    public double FuelCapacity { get; init; }
    public string TireCompound { get; init; } = string.Empty;
    public double TireWearFl { get; init; }
    public double TireWearFr { get; init; }
    public double TireWearRl { get; init; }
    public double TireWearRr { get; init; }
    public double AmbientTemp { get; init; }
    public double TrackTemp { get; init; }
    public byte TcLevel { get; init; }
    public byte AbsLevel { get; init; }
    public byte StabilityControl { get; init; }
    public byte AutoShift { get; init; }
    public byte AutoClutch { get; init; }
}

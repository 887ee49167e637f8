namespace GardaBex.Overlays;

/// <summary>
/// Kind of overlay panel.
/// </summary>
public enum OverlayKind
{
    /// <summary>
    /// Explicit numbers keep each kind's value fixed even if members are reordered or new ones are
    /// added.
    /// </summary>
    Pilot = 0,
    BestTimes = 1,
    Career = 2,
    DeltaCover = 3,
    Connection = 4,
    RaceControl = 5,
    RaceRadio = 6,
}

/// <summary>
/// Severity of an in-game race-control message.
/// </summary>
public enum RaceControlSeverity
{
    /// <summary>
    /// Values are set explicitly, so each severity keeps its number regardless of declaration
    /// order.
    /// </summary>
    Info = 0,
    Green = 1,
    Yellow = 2,
    Warning = 3,
    Red = 4,
    Vsc = 5,
}

namespace GardaBex.Overlays.Windows;

/// <summary>
/// Highlight tier resolved for a lap time value.
/// </summary>
public enum LapHighlight
{
    /// <summary>
    /// No explicit values: numbers follow declaration order, so reordering changes them.
    /// </summary>
    Normal,
    SessionBest,
    PersonalBest,
}

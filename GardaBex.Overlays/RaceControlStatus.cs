/*
 * Immutable race-control message with a required severity; Subtitle defaults to empty, and
 * AutoHideAfter may be null.
 */
namespace GardaBex.Overlays;

public sealed record RaceControlStatus
{
    public required string EventType { get; init; }
    public required string Title { get; init; }
    public string Subtitle { get; init; } = string.Empty;
    public required RaceControlSeverity Severity { get; init; }
    public TimeSpan? AutoHideAfter { get; init; }
}

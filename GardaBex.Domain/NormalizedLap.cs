/*
 * Pairs a captured lap with the car, class and track names resolved for it.
 */
namespace GardaBex.Domain;

public sealed record NormalizedLap
{
    public required CompletedLap Source { get; init; }
    public required string CarName { get; init; }
    public required string CarClassName { get; init; }
    public required string TrackName { get; init; }
}

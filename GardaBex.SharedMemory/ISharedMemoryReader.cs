namespace GardaBex.SharedMemory;

/// <summary>
/// Read access to the game's rFactor2 shared-memory buffers. Every call reopens nothing that is
/// already mapped and returns an empty result while the game has not created the buffers.
/// </summary>
public interface ISharedMemoryReader
{
    /// <summary>The player's view of the scoring buffer, or <c>null</c> while it is unavailable.</summary>
    ScoringSnapshot? TryRead();

    /// <summary>Every vehicle in the scoring buffer; empty while it is unavailable.</summary>
    IReadOnlyList<VehiclePosition> ReadAllVehiclePositions();

    /// <summary>Elapsed session time in seconds (CurrentET); 0 when unavailable or not finite.</summary>
    double ReadSessionTimeElapsedSec();
}

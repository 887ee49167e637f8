/*
 * Defines a store of lap submissions awaiting processing: entries are enqueued with a capture
 * time, read in bounded batches, then removed or marked failed by id, and the pending ones
 * counted.
 */
using GardaBex.Api.Models;

namespace GardaBex.Persistence;

public interface IPendingLapsStore
{
    Task<long> EnqueueAsync(SubmitLapRequest request, DateTimeOffset capturedAt, CancellationToken cancellationToken);

    Task<IReadOnlyList<PendingLap>> GetNextBatchAsync(int maxCount, CancellationToken cancellationToken);

    Task RemoveAsync(long id, CancellationToken cancellationToken);

    Task MarkFailureAsync(long id, string errorMessage, CancellationToken cancellationToken);

    Task<int> CountPendingAsync(CancellationToken cancellationToken);
}

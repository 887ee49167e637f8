using Microsoft.Data.Sqlite;
using GardaBex.Api.Models;

namespace GardaBex.Persistence;

/// <summary>
/// A queued-up lap entry awaiting a successful POST to the local API or DORROVIK central.
/// </summary>
public sealed record PendingLap
{
    public required long Id { get; init; }
    public required SubmitLapRequest Payload { get; init; }
    public required DateTimeOffset CapturedAt { get; init; }
    public required int AttemptCount { get; init; }
    public string? LastError { get; init; }
}

/// <summary>
/// Immutable options shared by the writer and the repository. Holding the path in
/// one options type makes accidental path drift between the two halves of a feature impossible.
/// </summary>
public sealed class PendingLapsOptions
{
    /// <summary>
    /// Required and init-only, so the path is fixed at construction and a writer and repository
    /// sharing one instance use the same file.
    /// </summary>
    public required string DatabasePath { get; init; }
}

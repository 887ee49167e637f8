namespace GardaBex.Api;

/// <summary>
/// Outcome of submitting a single lap to DORROVIK.
/// </summary>
public abstract record SubmitLapResult
{
    /// <summary>
    /// Lap accepted. <paramref name="LapId"/> is the new row id on the server.
    /// </summary>
    public sealed record Success(
        long LapId,
        bool IsPersonalBest,
        bool IsCarRecord,
        bool IsClassRecord) : SubmitLapResult;

    /// <summary>
    /// Lap rejected as a server-side duplicate (HTTP 409). The caller should
    /// stop retrying and mark the row acknowledged. <paramref name="LapId"/>
    /// is the existing lap id when the server returned one.
    /// </summary>
    public sealed record Duplicate(long? LapId) : SubmitLapResult;

    /// <summary>
    /// Lap failed server-side validation (HTTP 422). Will not succeed without
    /// changing the payload — caller marks the row as a terminal failure.
    /// </summary>
    public sealed record ValidationRejected(string Reason) : SubmitLapResult;

    /// <summary>
    /// Any other failure — network, DNS, 5xx after retries, 429, rate-limited,
    /// etc. Caller schedules a retry and marks the row as failed-with-reason.
    /// </summary>
    public sealed record TransientFailure(string Reason) : SubmitLapResult;
}

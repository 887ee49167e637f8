namespace GardaBex.Api;

/// <summary>
/// Outcome of a round-trip to the DORROVIK API for lap submissions.
/// Modeled as a discriminated union so callers handle every branch
/// instead of positional <c>bool</c>/<c>long?</c> returns in
/// the lap-submit hot path.
/// </summary>
public abstract record SubmitLapResult
{
    /// <summary>Network/timeout path — caller should retry.</summary>
    public sealed record TransientFailure(string Reason, int? HttpStatus = null) : SubmitLapResult;

    /// <summary>The lap is already in DORROVIK.</summary>
    public sealed record Duplicate(long? LapId) : SubmitLapResult;

    /// <summary>Malformed request — do not retry.</summary>
    public sealed record ValidationRejected(string Reason, string? Code = null, int? HttpStatus = null) : SubmitLapResult;

    /// <summary>Lap accepted by DORROVIK.</summary>
    public sealed record Success(long LapId, bool IsPersonalBest, bool IsCarRecord, bool IsClassRecord) : SubmitLapResult;
}

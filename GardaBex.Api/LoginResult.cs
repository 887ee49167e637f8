/*
 * Closed set of login outcomes as nested records; only Success carries the pilot's API key, while
 * suspension and transient failure each carry a reason string.
 */
namespace GardaBex.Api;

public abstract record LoginResult
{
    public sealed record Success(int PilotId, string PilotName, string ApiKey) : LoginResult;
    public sealed record BadCredentials : LoginResult;
    public sealed record AccountPending : LoginResult;
    public sealed record AccountRejected : LoginResult;
    public sealed record AccountSuspended(string Reason) : LoginResult;
    public sealed record TransientFailure(string Reason) : LoginResult;
}

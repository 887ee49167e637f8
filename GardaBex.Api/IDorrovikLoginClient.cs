namespace GardaBex.Api;

/// <summary>
/// Abstraction over the DORROVIK login: signs a pilot in with name and password.
/// </summary>
public interface IDorrovikLoginClient
{
    /// <summary>
    /// Takes a pilot name and password; the outcome comes back as a LoginResult.
    /// </summary>
    Task<LoginResult> LoginAsync(string pilotName, string password, CancellationToken cancellationToken);
}

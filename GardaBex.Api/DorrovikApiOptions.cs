namespace GardaBex.Api;

/// <summary>
/// Base URL + API key + declared connector version handed to
/// <see cref="ServiceCollectionExtensions.AddDorrovikApiClient"/>.
/// </summary>
public sealed class DorrovikApiOptions
{
    public required Uri BaseUrl { get; init; }
    public required string ApiKey { get; init; }

    /// <summary>
    /// Declared connector version, e.g. app informational version.
    /// </summary>
    public required string ConnectorVersion { get; init; }

    /// <summary>
    /// Fail-fast guard run at DI registration: BaseUrl must be an absolute
    /// https:// URL and ApiKey must not be empty.
    /// </summary>
    public void Validate()
    {
        // Uri.Scheme is always lower case, so the comparison with "https" is exact. An http or
        // relative URL throws at startup.
        if (!BaseUrl.IsAbsoluteUri || BaseUrl.Scheme != Uri.UriSchemeHttps)
        {
            throw new InvalidOperationException("DorrovikApiOptions.BaseUrl must be an absolute https:// URL (see SECURITY.md).");
        }

        // A whitespace-only key is rejected too. ConnectorVersion is not checked here.
        if (string.IsNullOrWhiteSpace(ApiKey))
        {
            throw new InvalidOperationException("DorrovikApiOptions.ApiKey must not be empty.");
        }
    }
}

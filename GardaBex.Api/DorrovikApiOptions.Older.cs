namespace GardaBex.Api;

/// <summary>
/// Configuration du client API DORROVIK.
/// </summary>
public sealed class DorrovikApiOptions
{
    /// <summary>
    /// URL de base de l'API HTTPS. Doit être absolue et en HTTPS : c'est la
    /// seule frontière contre une interception de la clé API, voir
    /// <c>SECURITY.md</c> à la racine du dépôt.
    /// </summary>
    public required Uri BaseUrl { get; init; }

    /// <summary>
    /// Clé d'identification envoyée à l'API dans le header <c>X-API-Key</c>.
    /// </summary>
    public required string ApiKey { get; init; }

    /// <summary>
    /// Version du connecteur en formatage semver (ex : 2.0.0-alpha.1).
    /// </summary>
    public required string ConnectorVersion { get; init; }

    /// <summary>Invariants minimaux de la config : lever au démarrage, pas à la première requête.</summary>
    public void Validate()
    {
        // Both rules are needed: a relative URI has no scheme, and http would send the key in
        // clear text.
        if (!BaseUrl.IsAbsoluteUri || BaseUrl.Scheme != Uri.UriSchemeHttps)
            throw new InvalidOperationException("DorrovikApiOptions.BaseUrl must be an absolute https:// URL (see SECURITY.md).");
        // Whitespace-only counts as empty; ConnectorVersion is not checked here.
        if (string.IsNullOrWhiteSpace(ApiKey))
            throw new InvalidOperationException("DorrovikApiOptions.ApiKey must not be empty.");
    }
}

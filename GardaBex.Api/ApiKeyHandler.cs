namespace GardaBex.Api;

/// <summary>
/// Injecte le header <c>X-API-Key</c> sur chaque requête sortante, valeur
/// dérivée de <see cref="DorrovikApiOptions.ApiKey"/>.
/// </summary>
public sealed class ApiKeyHandler : DelegatingHandler
{
    /// <summary>
    /// Read once at construction, after validation, so a blank key fails at startup rather than on
    /// the first request.
    /// </summary>
    private readonly string _apiKey;

    public ApiKeyHandler(DorrovikApiOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.Validate();
        _apiKey = options.ApiKey;
    }

    protected override Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Remove() évite un doublon si la requête porte déjà le header.
        request.Headers.Remove("X-API-Key");
        // Remove above keeps exactly one X-API-Key value even if the caller already set one.
        request.Headers.Add("X-API-Key", _apiKey);
        return base.SendAsync(request, cancellationToken);
    }
}

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Polly;

namespace GardaBex.Api;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the typed <see cref="DorrovikApiClient"/> on a service collection.
    /// The api-key delegating handler wraps the standard resilience handler.
    /// </summary>
    public static IServiceCollection AddDorrovikApiClient(
        this IServiceCollection services,
        DorrovikApiOptions options)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(options);
        options.Validate();

        services.AddSingleton(options);
        services.AddTransient<ApiKeyHandler>();

        services
            .AddHttpClient<IDorrovikApiClient, DorrovikApiClient>((sp, http) =>
            {
                http.BaseAddress = EnsureTrailingSlash(options.BaseUrl);
                ConnectorIdentity.Apply(http);
                // 30 s sits above the 25 s total request timeout, so the resilience pipeline
                // normally times out first.
                http.Timeout = TimeSpan.FromSeconds(30); // outer hard cap; standard handler enforces per-attempt below
            })
            .AddHttpMessageHandler<ApiKeyHandler>()
            .AddStandardResilienceHandler(opts =>
            {
                opts.AttemptTimeout.Timeout = TimeSpan.FromSeconds(10);
                opts.TotalRequestTimeout.Timeout = TimeSpan.FromSeconds(25);
                // Exponential from 2 s gives waits of roughly 2, 4 and 8 s (plus jitter); with 10
                // s attempts the 25 s total cap ends the sequence early.
                opts.Retry.MaxRetryAttempts = 3;
                opts.Retry.Delay = TimeSpan.FromSeconds(2);
                opts.Retry.BackoffType = DelayBackoffType.Exponential;
                // Opens for 30 s when at least half of 5 or more sampled requests fail; calls then
                // fail fast without reaching the server.
                opts.CircuitBreaker.FailureRatio = 0.5;
                opts.CircuitBreaker.MinimumThroughput = 5;
                opts.CircuitBreaker.BreakDuration = TimeSpan.FromSeconds(30);
            });

        return services;
    }

    /// <summary>
    /// Registers an anonymous login client. Unlike the API client this has no
    /// resilience handler — login failures should surface quickly so the user
    /// gets immediate feedback in the connector UI.
    /// </summary>
    public static IServiceCollection AddDorrovikLoginClient(
        this IServiceCollection services,
        Uri baseUrl,
        string connectorVersion)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(baseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(connectorVersion);

        // Checked before registration, so a bad URL fails at startup rather than at the first
        // login.
        if (!baseUrl.IsAbsoluteUri || baseUrl.Scheme != Uri.UriSchemeHttps)
        {
            throw new InvalidOperationException(
                "Login base URL must be an absolute https:// URL (see SECURITY.md).");
        }

        services.AddHttpClient<IDorrovikLoginClient, DorrovikLoginClient>((_, http) =>
        {
            http.BaseAddress = EnsureTrailingSlash(baseUrl);
            ConnectorIdentity.Apply(http);
            // A single 10 s cap with no retries; expiry surfaces as the "Timeout" transient
            // failure in the login client.
            http.Timeout = TimeSpan.FromSeconds(10);
        });

        return services;
    }

    /// <summary>
    /// Without the trailing slash, relative paths such as "login.php" would replace the last path
    /// segment of the base address instead of being appended to it.
    /// </summary>
    private static Uri EnsureTrailingSlash(Uri uri) =>
        uri.AbsolutePath.EndsWith('/') ? uri : new Uri(uri.AbsoluteUri + "/", UriKind.Absolute);
}

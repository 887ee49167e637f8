using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;

namespace GardaBex.Api;

/// <summary>
/// DI registration for the monitor-api client — wires the shared base URL +
/// API key, the typed HttpClient and the Polly resilience pipeline.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="IDorrovikApiClient"/> (api/v1/submit_lap.php) from a
    /// validated <see cref="DorrovikApiOptions"/>. Throws if BaseUrl is not an
    /// absolute https:// URL or ApiKey is empty.
    /// </summary>
    public static IServiceCollection AddDorrovikApiClient(this IServiceCollection services, DorrovikApiOptions options)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(options);

        // Validation runs before anything is registered, so a bad configuration fails at startup
        // and not on the first send.
        options.Validate();
        services.AddSingleton(options);

        // The API key travels in a request header, never the
        // URL or body — registered BEFORE the resilience pipeline so every
        // retry/breaker attempt carries the header.
        services.AddTransient<ApiKeyHandler>();

        services.AddHttpClient<IDorrovikApiClient, DorrovikApiClient>((sp, http) =>
            {
                http.BaseAddress = EnsureTrailingSlash(options.BaseUrl);
                // Sync-side client identification via the shared User-Agent.
                ConnectorIdentity.Apply(http);
                // The 30s client timeout is above the pipeline's 25s total, so the pipeline's
                // limit normally fires first.
                http.Timeout = TimeSpan.FromSeconds(30);
            })
            .AddHttpMessageHandler<ApiKeyHandler>()
            .AddStandardResilienceHandler(opts =>
            {
                // Bad-wifi tolerance: 3 retries with exponential backoff, 10s
                // per-attempt / 25s total timeouts, circuit breaker opens
                // when ≥50% of the last 5+ calls fail and stays open ~30s.
                opts.AttemptTimeout.Timeout = TimeSpan.FromSeconds(10);
                // Two attempts timing out at 10s each, plus a 2s delay, use 22s. That leaves 3s of
                // the 25s budget for a third attempt.
                opts.TotalRequestTimeout.Timeout = TimeSpan.FromSeconds(25);

                opts.Retry.MaxRetryAttempts = 3;
                opts.Retry.Delay = TimeSpan.FromSeconds(2);
                opts.Retry.BackoffType = Polly.DelayBackoffType.Exponential;

                // The breaker opens only once at least 5 calls have been sampled and half of them
                // failed.
                opts.CircuitBreaker.FailureRatio = 0.5;
                opts.CircuitBreaker.MinimumThroughput = 5;
                opts.CircuitBreaker.BreakDuration = TimeSpan.FromSeconds(30);
            });

        return services;
    }

    /// <summary>
    /// Registers <see cref="IDorrovikLoginClient"/> (api/login.php) against an
    /// absolute https:// BaseUrl. <paramref name="connectorVersion"/> must not
    /// be empty. Throws if BaseUrl is not an absolute https:// URL.
    /// </summary>
    public static IServiceCollection AddDorrovikLoginClient(this IServiceCollection services, Uri baseUrl, string connectorVersion)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(baseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(connectorVersion);

        if (!baseUrl.IsAbsoluteUri || baseUrl.Scheme != Uri.UriSchemeHttps)
        {
            throw new InvalidOperationException("Login base URL must be an absolute https:// URL (see SECURITY.md).");
        }

        // Standard resilience handler NOT applied here.
        services.AddHttpClient<IDorrovikLoginClient, DorrovikLoginClient>((_, http) =>
            {
                http.BaseAddress = EnsureTrailingSlash(baseUrl);
                ConnectorIdentity.Apply(http);
                // Login has no retry pipeline, so each call is a single attempt capped at 10s.
                http.Timeout = TimeSpan.FromSeconds(10);
            });

        return services;
    }

    /// <summary>
    /// Without the slash a relative path replaces the last segment: a base of /api/v1 resolves
    /// submit_lap.php to /api/submit_lap.php instead of /api/v1/submit_lap.php.
    /// </summary>
    private static Uri EnsureTrailingSlash(Uri uri) =>
        uri.AbsolutePath.EndsWith('/') ? uri : new Uri(uri.AbsoluteUri + "/", UriKind.Absolute);
}

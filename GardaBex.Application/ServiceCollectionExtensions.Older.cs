/*
 * Registers the connector's application services as singletons and adds the polling and retry
 * loops as hosted services, which the host starts in registration order.
 */
using GardaBex.Api;
using GardaBex.Domain.Normalization;
using GardaBex.Persistence;
using GardaBex.SharedMemory;
using Microsoft.Extensions.DependencyInjection;

namespace GardaBex.Application;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Enregistre la couche applicative du connecteur : store SQLite, normaliseurs, builder de payload,
    /// lecteur mémoire partagée, détecteur de tours, pipeline et services BackgroundService.
    /// Le client HTTP de l'API n'est pas enregistré ici.
    /// </summary>
    public static IServiceCollection AddGardaBex(
        this IServiceCollection services,
        PendingLapsOptions pendingOptions,
        string connectorVersion)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(pendingOptions);
        // All arguments are checked before any registration, so a blank version leaves the
        // collection untouched.
        ArgumentException.ThrowIfNullOrWhiteSpace(connectorVersion);

        services.AddSingleton(pendingOptions);
        services.AddSingleton<IPendingLapsStore, SqlitePendingLapsStore>();

        services.AddSingleton<ICarNameNormalizer, CarNameNormalizer>();
        services.AddSingleton<ICarClassNormalizer, CarClassNormalizer>();
        services.AddSingleton<ICarClassCorrector, CarClassCorrector>();

        // A factory is needed because the version string cannot be resolved from the container. It
        // is captured once and shared by every consumer of the single builder.
        services.AddSingleton(sp => new LapPayloadBuilder(
            sp.GetRequiredService<ICarNameNormalizer>(),
            sp.GetRequiredService<ICarClassNormalizer>(),
            sp.GetRequiredService<ICarClassCorrector>(),
            connectorVersion));

        services.AddSingleton<ISharedMemoryReader, SharedMemoryReader>();
        services.AddSingleton<ILapDetector, LapDetector>();
        services.AddSingleton<LapSubmissionPipeline>();

        // The hosted services also need TimeProvider and IOptions<ConnectorOptions>, and the
        // pipeline and retry worker need IDorrovikApiClient. This method registers none of them,
        // so the caller must make them resolvable.
        services.AddHostedService<LapPollingService>();
        services.AddHostedService<RetryBackgroundService>();

        return services;
    }
}

using Microsoft.Extensions.DependencyInjection;
using GardaBex.Api;
using GardaBex.Api.Models;
using GardaBex.Domain.Normalization;
using GardaBex.Persistence;
using GardaBex.SharedMemory;

namespace GardaBex.Application;

/// <summary>
/// Central DI wiring for the connector. Must be called once from the composition root.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddGardaBex(
        this IServiceCollection services,
        PendingLapsOptions pendingOptions,
        string connectorVersion)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(pendingOptions);
        ArgumentException.ThrowIfNullOrWhiteSpace(connectorVersion);

        // Persistence (connection cache + history ledger)
        services.AddSingleton(pendingOptions);
        // The pending store and the ledger are singletons, so every service shares one instance of
        // each.
        services.AddSingleton<IPendingLapsStore, SqlitePendingLapsStore>();
        // Registering the ledger fills the optional ILapLedger parameters of the pipeline and the
        // retry service. Without it, both skip all history writes.
        services.AddSingleton<ILapLedger, SqliteLapLedger>();

        // Normalization
        services.AddSingleton<ICarNameNormalizer, CarNameNormalizer>();
        services.AddSingleton<ICarClassNormalizer, CarClassNormalizer>();
        services.AddSingleton<ICarClassCorrector, CarClassCorrector>();
        // This is a factory because connectorVersion is a plain string the container cannot
        // resolve. The version is checked non-blank above.
        services.AddSingleton<LapPayloadBuilder>(sp => new LapPayloadBuilder(
            sp.GetRequiredService<ICarNameNormalizer>(),
            sp.GetRequiredService<ICarClassNormalizer>(),
            sp.GetRequiredService<ICarClassCorrector>(),
            connectorVersion));

        // Shared memory capture + lap lifecycle detection
        services.AddSingleton<ISharedMemoryReader, SharedMemoryReader>();
        services.AddSingleton<ILapDetector, LapDetector>();

        // Submission pipeline (cache-first, then attempt)
        services.AddSingleton<LapSubmissionPipeline>();

        // Polling + retry of cached laps + ledger report
        services.AddHostedService<LapPollingService>();
        // Hosted services start in registration order.
        services.AddHostedService<RetryBackgroundService>();
        services.AddHostedService<LapLedgerReportService>();

        return services;
    }
}

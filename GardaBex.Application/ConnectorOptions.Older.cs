namespace GardaBex.Application;

/// <summary>
/// Options applicatives du connecteur : cadence de polling, intervalle de retry, taille de lot pour le retry.
/// </summary>
public sealed class ConnectorOptions
{
    /// <summary>
    /// Read once into each service at construction, so a change needs a restart; PeriodicTimer
    /// throws if an interval is zero or negative.
    /// </summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromMilliseconds(100);
    public TimeSpan RetryInterval { get; init; } = TimeSpan.FromSeconds(30);
    public int RetryBatchSize { get; init; } = 10;
}

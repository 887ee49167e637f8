namespace GardaBex.App.Updating;

/// <summary>
/// Canal de mise à jour de la version cliente.
/// </summary>
public enum UpdateChannel
{
    /// <summary>
    /// Explicit values keep a stored number mapping to the same channel if members are reordered.
    /// </summary>
    Stable = 0,
    Beta = 1,
}

using System.Net.Http.Headers;
using System.Reflection;

namespace GardaBex.Api;

/// <summary>
/// Identité apparente du connecteur sur ses requêtes sortantes.
///
/// Annoncer la version ne relève pas seulement de la courtoisie : le serveur
/// peut lire ce header pour refuser un connecteur trop ancien
/// (« connector_outdated »).
/// </summary>
public static class ConnectorIdentity
{
    public const string HeaderName = "X-Connector-Version";

    /// <summary>Version informative de l'assemblage, sans les métadonnées de build.</summary>
    public static string Version { get; } = ComputeVersion();

    public static string UserAgent => "GardaBex/" + Version;

    /// <summary>
    /// Applique l'identité aux défauts d'un <see cref="HttpClient"/> déjà construit.
    /// </summary>
    public static void Apply(HttpClient http)
    {
        ArgumentNullException.ThrowIfNull(http);

        // Clear then Add, and Remove then Add below, so calling Apply twice on one client leaves a
        // single value per header.
        http.DefaultRequestHeaders.UserAgent.Clear();
        http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("GardaBex", Version));

        http.DefaultRequestHeaders.Remove(HeaderName);
        http.DefaultRequestHeaders.Add(HeaderName, Version);
    }

    /// <summary>Fabrique : client avec le délai donné, l'adresse de base facultative et l'identité appliquée.</summary>
    public static HttpClient CreateClient(TimeSpan timeout, Uri? baseAddress = null)
    {
        HttpClient http = new() { Timeout = timeout };
        if (baseAddress is not null) http.BaseAddress = baseAddress;
        Apply(http);
        return http;
    }

    /// <summary>
    /// Computed once by the static initializer of Version; every later header read reuses the same
    /// string.
    /// </summary>
    private static string ComputeVersion()
    {
        Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        // InformationalVersion peut porter un suffixe « +… » (métadonnées de
        // build) ; on ne garde que la partie avant. À défaut, on retombe sur
        // la version de l'assemblage en trois composants.
        string? informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informationalVersion))
        {
            // Example: "2.1.0-beta+abc123" gives "2.1.0-beta"; an input that starts with "+"
            // leaves an empty core and falls back to the assembly version.
            int plusIndex = informationalVersion.IndexOf('+', StringComparison.Ordinal);
            string core = plusIndex >= 0 ? informationalVersion[..plusIndex] : informationalVersion;
            if (core.Length > 0) return core.Trim();
        }

        return assembly.GetName().Version?.ToString(3) ?? "0.0.0";
    }
}

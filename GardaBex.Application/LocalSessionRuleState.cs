namespace GardaBex.Application;

/// <summary>
/// État minimal des règles locales de cuts exploitées par le chemin de soumission.
/// </summary>
public interface ILocalSessionRules
{
    (int Threshold, string Label)? CutRules { get; }
    /// <summary>
    /// Exposed as-is to the server in the payload; null means the count is unknown.
    /// </summary>
    int? CutsAllowed { get; }
}

/// <summary>
/// Registre statique des règles locales courantes, lu par
/// <see cref="LapSubmissionPipeline"/> avant chaque soumission. Null = aucune règle locale connue,
/// la soumission inclut alors <c>LocalCutRules=null</c>.
/// </summary>
public static class LocalSessionRulesRegistry
{
    /// <summary>
    /// Static and unsynchronized, so readers may see either the old or new rules during a swap.
    /// </summary>
    public static ILocalSessionRules? Current { get; set; }

    // Labels acceptés pour la soumission ; tout autre label bloque la soumission.
    public static bool IsCutRulesAcceptable(string label)
        => string.Equals(label, "Default", StringComparison.OrdinalIgnoreCase)
        || string.Equals(label, "Strict", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True si une règle locale est connue ET ne satisfait PAS la politique d'acceptation.
    /// Force la non-soumission.
    /// </summary>
    public static bool LocalCutsDisabled
    {
        get
        {
            // Falls back to a null label when no rule is known; the check below then stops before
            // the label is ever used.
            var (_, label) = Current?.CutRules ?? (0, null!);
            // Unknown rules count as allowed: only a known rule with a label outside
            // Default/Strict blocks submission.
            return Current?.CutRules is not null && !IsCutRulesAcceptable(label);
        }
    }
}

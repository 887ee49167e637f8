/*
 * Defines the source of local session cut rules and a static slot holding the current source.
 */
namespace GardaBex.Application;

// Local session rules supplied by the external plugin API.
public interface ILocalSessionRules
{
    (int Cut, string Label)? CutRules { get; }

    int? CutsAllowed { get; }

    bool? LastReadOk { get; }

    Task RefreshAsync(CancellationToken cancellationToken);
}

public static class LocalSessionRulesRegistry
{
    public static ILocalSessionRules? Current { get; set; }

    public static bool IsCutRulesAcceptable(string? label)
        => string.Equals(label, "Default", StringComparison.OrdinalIgnoreCase)
        || string.Equals(label, "Strict", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True only when a source is set, it reports cut rules, and their label is neither Default nor
    /// Strict in any letter case.
    /// </summary>
    public static bool LocalCutsDisabled
        => Current?.CutRules is { } rules && !IsCutRulesAcceptable(rules.Label);
}

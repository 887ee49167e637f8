namespace GardaBex.Application;

// Local session rules supplied by the external plugin API.
public interface ILocalSessionRules
{
    (int Cut, string Label)? CutRules { get; }

    int? CutsAllowed { get; }

    bool? LastReadOk { get; }

    global::System.Threading.Tasks.Task RefreshAsync(global::System.Threading.CancellationToken cancellationToken);
}

public static class LocalSessionRulesRegistry
{
    public static ILocalSessionRules? Current { get; set; }

    /// <summary>
    /// Case-insensitive match; a null label is never acceptable.
    /// </summary>
    public static bool IsCutRulesAcceptable(string? label)
        => string.Equals(label, "Default", System.StringComparison.OrdinalIgnoreCase)
        || string.Equals(label, "Strict", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True only when rules are present and their label is neither Default nor Strict. No rules at
    /// all gives false.
    /// </summary>
    public static bool LocalCutsDisabled
        => Current?.CutRules is { } rules && !IsCutRulesAcceptable(rules.Label);
}

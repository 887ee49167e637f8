using System.Collections.Frozen;

namespace GardaBex.Domain.Normalization;

/// <summary>
/// Normaliza nombres de clase de rF (raw LMU) al nombre canónico de DORROVIK.
/// DORROVIK usa: Hypercar, LMP2_ELMS, LMP3, GT3, GTE.
/// </summary>
public sealed class CarClassNormalizer : ICarClassNormalizer
{
    /// <summary>
    /// Keys compare case-insensitively, so pairs like LMDh/LMDH are redundant but harmless; every
    /// value is one of the five canonical classes.
    /// </summary>
    private static readonly FrozenDictionary<string, string> _classMappings =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // GT3 (incluye GTD y GTD PRO — comparten SM GT3)
            ["LMGT3"]   = "GT3",
            ["GTD"]     = "GT3",
            ["GTD PRO"] = "GT3",

            // GTE (incluye GTE Pro y GTE Am — comparten SM GTE)
            ["LMGTE"]    = "GTE",
            ["GTE Pro"]  = "GTE",
            ["GTE Am"]   = "GTE",

            // Hypercar (incluye todas las variantes que rF puede reportar)
            ["LMH"]      = "Hypercar",
            ["LMDh"]     = "Hypercar",
            ["LMDH"]     = "Hypercar",
            ["Hyper"]    = "Hypercar",
            ["HYPER"]    = "Hypercar",
            ["Prototype"] = "Hypercar",
            ["LMP1"]     = "Hypercar",

            // LMP3
            ["P3"] = "LMP3",

            // LMP2 ELMS
            ["LMP2_ELM"]  = "LMP2_ELMS",
            ["LMP2-ELM"]  = "LMP2_ELMS",
            ["LMP2-ELMS"] = "LMP2_ELMS",
            ["P2_ELMS"]   = "LMP2_ELMS",
            ["P2-ELMS"]   = "LMP2_ELMS",
        }.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Exact lookup first, then a substring fallback for ELMS spellings, otherwise the trimmed
    /// input is returned as is. Null throws; blank input returns an empty string.
    /// </summary>
    public string Normalize(string rawClass)
    {
        ArgumentNullException.ThrowIfNull(rawClass);

        var trimmed = rawClass.Trim();
        if (trimmed.Length == 0)
            return trimmed;

        if (_classMappings.TryGetValue(trimmed, out var mapped))
            return mapped;

        var upper = trimmed.ToUpperInvariant();
        // Fallback for suffixed forms such as "LMP2_ELMS Pro": uppercasing keeps the ordinal
        // search case-blind.
        if (upper.Contains("_ELM", StringComparison.Ordinal) ||
            upper.Contains("-ELM", StringComparison.Ordinal))
            return "LMP2_ELMS";

        return trimmed;
    }
}

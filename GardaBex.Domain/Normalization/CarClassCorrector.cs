/*
 * Overrides the class the game reports when the car name matches a known pattern, and otherwise
 * passes the reported class through unchanged. Correct tries its rules in a fixed order and the
 * first match wins, so the order decides names that fit more than one rule. All patterns are
 * case-insensitive generated regexes.
 */
using System.Text.RegularExpressions;

namespace GardaBex.Domain.Normalization;

/// <summary>
/// Corrige la clase reportada por rF2 cuando el shared memory es incorrecto.
/// </summary>
public sealed partial class CarClassCorrector : ICarClassCorrector
{
    public string Correct(string carName, string carClass)
    {
        ArgumentNullException.ThrowIfNull(carName);
        ArgumentNullException.ThrowIfNull(carClass);

        // This rule runs first, so a name such as "BMW M4 LMGT3" returns GT3 before any later rule
        // is tried.
        if (BmwM4Gt3Pattern().IsMatch(carName))
            return "GT3";
        if (carName.Contains("m hybrid", StringComparison.OrdinalIgnoreCase) ||
            carName.Contains("hybrid v8", StringComparison.OrdinalIgnoreCase))
            return "Hypercar";
        if (Porsche911RsrPattern().IsMatch(carName))
            return "GTE";
        if (Ferrari488GtePattern().IsMatch(carName))
            return "GTE";
        // "Vantage AMR LMGT3" fails this rule and then matches the next one, which returns GT3.
        if (VantageAmrPattern().IsMatch(carName) && !LmGtPattern().IsMatch(carName))
            return "GTE";
        if (VantageAmrLmGtPattern().IsMatch(carName))
            return "GT3";
        // Z06 names skip this rule and fall through to the next one, which returns GT3.
        if (CorvetteC8rPattern().IsMatch(carName) && !carName.Contains("Z06", StringComparison.OrdinalIgnoreCase))
            return "GTE";
        if (CorvetteZ06Pattern().IsMatch(carName))
            return "GT3";
        if (GenesisPattern().IsMatch(carName))
            return "Hypercar";

        // The class is returned as given, including an empty string.
        return carClass;
    }

    [GeneratedRegex("m4.*gt3|gt3.*m4|bmw.*m4|rowe.*racing|walkenhorst|schubert", RegexOptions.IgnoreCase)]
    private static partial Regex BmwM4Gt3Pattern();

    [GeneratedRegex("911.*RSR|RSR.*19", RegexOptions.IgnoreCase)]
    private static partial Regex Porsche911RsrPattern();

    [GeneratedRegex("488.*GTE", RegexOptions.IgnoreCase)]
    private static partial Regex Ferrari488GtePattern();

    [GeneratedRegex(@"Vantage\s*AMR", RegexOptions.IgnoreCase)]
    private static partial Regex VantageAmrPattern();

    [GeneratedRegex("LMGT", RegexOptions.IgnoreCase)]
    private static partial Regex LmGtPattern();

    [GeneratedRegex("Vantage.*AMR.*LMGT", RegexOptions.IgnoreCase)]
    private static partial Regex VantageAmrLmGtPattern();

    [GeneratedRegex(@"C8\.?R", RegexOptions.IgnoreCase)]
    private static partial Regex CorvetteC8rPattern();

    [GeneratedRegex("Z06", RegexOptions.IgnoreCase)]
    private static partial Regex CorvetteZ06Pattern();

    [GeneratedRegex("Genesis|GMR.?001", RegexOptions.IgnoreCase)]
    private static partial Regex GenesisPattern();
}

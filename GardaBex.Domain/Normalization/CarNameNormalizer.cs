/*
 * Maps a raw car name and a class label to a canonical car model name, using only static,
 * read-only tables and regexes, so calls are independent of each other. Normalize runs a fixed,
 * ordered chain of tests and the first one that matches decides the result. First come class-aware
 * rules for particular makes and teams. Then it scans the team-substring table, then the model
 * list (checked against an accent-stripped copy of the name), then takes the text before a
 * "#number". Last, it tries brand or code hints for custom and team entries. If none match, the
 * trimmed raw name is returned unchanged.
 */
using System.Collections.Frozen;
using System.Text.RegularExpressions;

namespace GardaBex.Domain.Normalization;

/// <summary>
/// Normalizes raw car names from the game to canonical car model names.
/// Handles team-based mappings and class-based disambiguation.
/// </summary>
public sealed partial class CarNameNormalizer : ICarNameNormalizer
{
    /// <summary>
    /// Ordinal, case-insensitive comparison, so results do not depend on the current culture.
    /// </summary>
    private static readonly StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

    /// <summary>
    /// Class sets are looked up with the trimmed, upper-cased class, and the set comparer also
    /// ignores case. A class found in none of these sets leaves every class flag false, so only the
    /// name-based rules can decide.
    /// </summary>
    private static readonly FrozenSet<string> _gt3Classes =
        new[] { "GT3", "LMGT3", "GTD", "GTD PRO" }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    private static readonly FrozenSet<string> _gteClasses =
        new[] { "GTE", "LMGTE", "GTE PRO", "GTE AM" }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    private static readonly FrozenSet<string> _hypercarClasses =
        new[] { "HYPERCAR", "LMH", "LMDH", "LMP1" }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    private static readonly FrozenSet<string> _lmp2Classes =
        new[] { "LMP2", "LMP2_ELMS", "LMP2-ELMS" }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    private static readonly FrozenSet<string> _lmp3Classes =
        new[] { "LMP3", "P3" }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// An ordered array rather than a dictionary, because the first entry whose substring occurs in
    /// the name wins. An entry is only reached if no earlier entry matched, so a more specific team
    /// text must come before a shorter text it contains whenever the two map to different models.
    /// Matching uses the trimmed name, not the accent-stripped copy.
    /// </summary>
    private static readonly (string TeamSubstring, string CarModel)[] _specialMappings =
    [
        ("Cadillac Hertz", "Cadillac V-Series.R"),
        ("VLMDH Custom Team", "Cadillac V-Series.R"),
        ("9x8 Wing", "Peugeot 9X8"),
        ("499P Custom Team", "Ferrari 499P"),
        ("AM Valkyrie Custom Team", "Aston Martin Valkyrie AMR-LMH"),
        ("SGC 007", "Glickenhaus SCG 007"),
        ("SGC007", "Glickenhaus SCG 007"),
        ("SCG 007", "Glickenhaus SCG 007"),
        ("SCG007", "Glickenhaus SCG 007"),
        ("Porsche Penske", "Porsche 963"),
        ("Penske Motorsport", "Porsche 963"),
        ("Hertz Team Jota", "Cadillac V-Series.R"),
        ("Hertz", "Cadillac V-Series.R"),
        ("Jota Sport", "Cadillac V-Series.R"),
        ("Jota", "Cadillac V-Series.R"),
        ("Toyota Gazoo", "Toyota GR010 Hybrid"),
        ("Cadillac Racing", "Cadillac V-Series.R"),
        ("Chip Ganassi", "Cadillac V-Series.R"),
        ("Action Express", "Cadillac V-Series.R"),
        ("Peugeot TotalEnergies", "Peugeot 9X8"),
        ("Alpine Endurance", "Alpine A424"),
        ("Signatech Alpine", "Alpine A424"),
        ("Genesis Magma Racing", "Genesis GMR-001"),
        ("Genesis", "Genesis GMR-001"),
        ("DKR Engineering", "ORECA 07 Gibson"),
        ("Iron Lynx - Proton", "ORECA 07 Gibson"),
        ("Vector Sport", "ORECA 07 Gibson"),
        ("IDEC Sport", "ORECA 07 Gibson"),
        ("Algarve Pro Racing", "ORECA 07 Gibson"),
        ("Nielsen Racing", "ORECA 07 Gibson"),
        ("TDS Racing", "ORECA 07 Gibson"),
        ("Duqueine Team", "ORECA 07 Gibson"),
        ("Duqueine", "ORECA 07 Gibson"),
        ("Inter Europol", "ORECA 07 Gibson"),
        ("Inter Europol Competition", "ORECA 07 Gibson"),
        ("CLX - Pure Racing", "ORECA 07 Gibson"),
        ("CLX Motorsport", "ORECA 07 Gibson"),
        ("CLX", "ORECA 07 Gibson"),
        ("VDS Panis Racing", "ORECA 07 Gibson"),
        ("Panis Racing", "ORECA 07 Gibson"),
        ("Proton Competition LMP2", "ORECA 07 Gibson"),
        ("AF Corse LMP2", "ORECA 07 Gibson"),
        ("AF Corse ORECA", "ORECA 07 Gibson"),
        ("AO by TF", "ORECA 07 Gibson"),
        ("Cool Racing", "ORECA 07 Gibson"),
        ("PR1 Mathiasen", "ORECA 07 Gibson"),
        ("McLaren Custom Team", "McLaren 720S GT3"),
        ("Inception Racing", "McLaren 720S GT3"),
        ("Mercedes AMG Custom Team", "Mercedes-AMG GT3"),
        ("Mercedes Custom Team", "Mercedes-AMG GT3"),
        ("D'station Racing", "Aston Martin Vantage GT3"),
        ("Manthey", "Porsche 911 GT3 R"),
        ("Rutronik Racing", "Porsche 911 GT3 R"),
        ("Akkodis ASP", "Lexus RC F GT3"),
        ("AKKA ASP", "Lexus RC F GT3"),
        ("AWA Racing", "Chevrolet Corvette Z06 GT3.R"),
        ("Grasser Racing", "Lamborghini Huracan GT3 EVO2"),
        ("Rowe Racing", "BMW M4 GT3"),
        ("The Bend Team WRT", "BMW M4 GT3"),
        ("KCMG", "Porsche 911 GT3 R"),
        ("Herberth Motorsport", "Porsche 911 GT3 R"),
        ("GPX Racing", "Porsche 911 GT3 R"),
        ("Prema Racing", "Ferrari 296 GT3"),
        ("Spirit of Race", "Ferrari 296 GT3"),
        ("Kessel Racing", "Ferrari 296 GT3"),
        ("Richard Mille AF Corse", "Ferrari 296 GT3"),
        ("Ziggo Sport Tempesta", "Ferrari 296 GT3"),
        ("Corvette Racing", "Chevrolet Corvette C8.R"),
        ("JMW Motorsport", "Ferrari 488 GTE Evo"),
        ("Walkenhorst Motorsport", "Ferrari 488 GTE Evo"),
        ("Walkenhorst", "Ferrari 488 GTE Evo"),
        ("488GTE Custom Team", "Ferrari 488 GTE Evo"),
        ("911GTE Custom Team", "Porsche 911 RSR-19"),
        ("ORT by TF", "Aston Martin Vantage AMR"),
        ("TF Sport", "Aston Martin Vantage AMR"),
        ("GMB Motorsport", "Aston Martin Vantage AMR"),
        ("The Heart of Racing", "Aston Martin Vantage AMR"),
        ("Heart of Racing", "Aston Martin Vantage AMR"),
        ("Aston Martin Racing", "Aston Martin Vantage AMR"),
        ("Dempsey-Proton", "Porsche 911 RSR-19"),
        ("Project 1", "Porsche 911 RSR-19"),
        ("GR Racing", "Porsche 911 RSR-19"),
    ];

    /// <summary>
    /// Scanned in order against the accent-stripped name, and the matching entry is returned
    /// exactly as written here, casing included. Longer variants must precede their prefixes. For
    /// example, "Lamborghini Huracán GT3 EVO2 #63" becomes "...Huracan GT3 EVO2..." and hits
    /// "Lamborghini Huracan GT3 EVO2" before "Lamborghini Huracan GT3" or the short form
    /// "Lamborghini Huracan".
    /// </summary>
    private static readonly string[] _carModels =
    [
        // Hypercar / LMH / LMDH
        "Alpine A424", "Alpine A480",
        "Aston Martin Valkyrie AMR-LMH", "Aston Martin Valkyrie",
        "BMW M Hybrid V8",
        "Cadillac V-Series.R",
        "Ferrari 499P",
        "Glickenhaus SCG 007",
        "Isotta Fraschini Tipo 6",
        "Lamborghini SC63",
        "Genesis GMR-001",
        "Peugeot 9X8",
        "Porsche 963",
        "Toyota GR010 Hybrid", "Toyota GR010",
        "Vanwall Vandervell 680",
        // LMP2
        "ORECA 07 Gibson", "ORECA 07", "Oreca 07",
        // LMP3
        "Ginetta G61-LT-P325 EVO", "Ginetta G61-LT-P325-Evo", "Ginetta G61-LT-P325", "Ginetta G61",
        "Ligier JS P325", "Ligier JS P320",
        "Duqueine D09",
        // GTE
        "Aston Martin Vantage AMR LMGT3", // the LMGT3 variant contains the GTE name, so it comes first
        "Aston Martin Vantage AMR",
        "Chevrolet Corvette C8.R", "Corvette C8.R",
        "Ferrari 488 GTE Evo", "Ferrari 488 GTE",
        "Porsche 911 RSR-19", "Porsche 911 RSR",
        // GT3 — specific variants (must come before generic)
        "BMW M4 LMGT3",
        "Chevrolet Corvette Z06 LMGT3.R",
        "Ferrari 296 LMGT3",
        "Ford Mustang LMGT3",
        "Lamborghini Huracan LMGT3 Evo2", "Lamborghini Huracan LMGT3",
        "Lexus RC F LMGT3",
        "McLaren 720S LMGT3 Evo", "McLaren 720S LMGT3",
        "Mercedes-AMG LMGT3",
        "Aston Martin Vantage GT3",
        "Audi R8 LMS GT3 EVO II", "Audi R8 LMS GT3",
        "BMW M4 GT3",
        "Chevrolet Corvette Z06 GT3.R", "Corvette Z06",
        "Ferrari 296 GT3",
        "Ford Mustang GT3",
        "Lamborghini Huracan GT3 EVO2", "Lamborghini Huracan GT3",
        "Lexus RC F GT3",
        "McLaren 720S GT3 EVO", "McLaren 720S GT3",
        "Mercedes-AMG GT3 EVO", "Mercedes-AMG GT3", "Mercedes AMG GT3",
        "Nissan GT-R NISMO GT3",
        "Porsche 911 GT3 R",
        // Short forms
        "Ferrari 296", "BMW M4", "Ford Mustang", "Lexus RC F", "McLaren 720S", "Lamborghini Huracan", "Mercedes-AMG",
    ];

    /// <summary>
    /// Word boundaries keep "WRT" from matching inside a longer word; the BMW pattern below works
    /// the same way.
    /// </summary>
    [GeneratedRegex(@"\bWRT\b", RegexOptions.IgnoreCase)]
    private static partial Regex WrtPattern();

    [GeneratedRegex(@"\bBMW\b", RegexOptions.IgnoreCase)]
    private static partial Regex BmwPattern();

    /// <summary>
    /// Captures the digits after the first '#' in the name, such as "85" from "Iron Dames #85".
    /// </summary>
    [GeneratedRegex(@"#(\d+)")]
    private static partial Regex CarNumberPattern();

    /// <summary>
    /// The lazy group takes everything before the first "#digits", and \s* keeps the spaces before
    /// '#' out of the capture, so "Rebellion R13 #1" yields "Rebellion R13".
    /// </summary>
    [GeneratedRegex(@"^(.+?)\s*#\d+", RegexOptions.IgnoreCase)]
    private static partial Regex BeforeHashPattern();

    /// <summary>
    /// Unanchored and without word boundaries, so these words also match inside longer words
    /// anywhere in the text.
    /// </summary>
    [GeneratedRegex(@"custom|team|racing|motorsport|corse", RegexOptions.IgnoreCase)]
    private static partial Regex GenericTeamWordsPattern();

    [GeneratedRegex(@"custom|team", RegexOptions.IgnoreCase)]
    private static partial Regex CustomOrTeamPattern();

    /// <summary>
    /// The code patterns below are tried only in the custom/team branch of Normalize, after the
    /// plain brand-name checks, and in the order they are called there.
    /// </summary>
    [GeneratedRegex(@"911\s*GT3\s*R", RegexOptions.IgnoreCase)]
    private static partial Regex Porsche911Gt3RCodePattern();

    [GeneratedRegex(@"720\s*S", RegexOptions.IgnoreCase)]
    private static partial Regex Mclaren720SCodePattern();

    [GeneratedRegex(@"M4\s*GT3", RegexOptions.IgnoreCase)]
    private static partial Regex BmwM4Gt3CodePattern();

    [GeneratedRegex(@"296\s*GT3", RegexOptions.IgnoreCase)]
    private static partial Regex Ferrari296Gt3CodePattern();

    [GeneratedRegex(@"Huracan", RegexOptions.IgnoreCase)]
    private static partial Regex HuracanCodePattern();

    [GeneratedRegex(@"AMG\s*GT3", RegexOptions.IgnoreCase)]
    private static partial Regex AmgGt3CodePattern();

    [GeneratedRegex(@"Vantage\s*GT3", RegexOptions.IgnoreCase)]
    private static partial Regex VantageGt3CodePattern();

    /// <summary>
    /// Anchored to the start of the name, so "AMR GT3" counts only as a prefix.
    /// </summary>
    [GeneratedRegex(@"^AMR\s*GT3", RegexOptions.IgnoreCase)]
    private static partial Regex AmrGt3CodePattern();

    /// <summary>
    /// The LMS group is optional, so any "R8" in the name matches.
    /// </summary>
    [GeneratedRegex(@"R8\s*(LMS)?", RegexOptions.IgnoreCase)]
    private static partial Regex AudiR8CodePattern();

    [GeneratedRegex(@"Z06|Corvette", RegexOptions.IgnoreCase)]
    private static partial Regex CorvetteCodePattern();

    [GeneratedRegex(@"Mustang", RegexOptions.IgnoreCase)]
    private static partial Regex MustangCodePattern();

    [GeneratedRegex(@"RC\s*F", RegexOptions.IgnoreCase)]
    private static partial Regex LexusRcFCodePattern();

    /// <summary>
    /// The optional hyphen lets both "GT-R" and "GTR" match.
    /// </summary>
    [GeneratedRegex(@"GT-?R", RegexOptions.IgnoreCase)]
    private static partial Regex NissanGtrCodePattern();

    /// <summary>
    /// Returns a model name for every non-null input and never returns null. An empty or blank name
    /// matches none of the rules and comes back as an empty string.
    /// </summary>
    public string Normalize(string rawName, string carClass)
    {
        // Null arguments throw ArgumentNullException before any matching starts.
        ArgumentNullException.ThrowIfNull(rawName);
        ArgumentNullException.ThrowIfNull(carClass);

        // The trimmed name drives every test except the model-list scan, and it is also the final
        // fallback result.
        var name = rawName.Trim();
        // For example, " gtd pro " becomes "GTD PRO" and sets isGt3.
        var carClassUpper = carClass.Trim().ToUpperInvariant();
        var normalized = StripAccents(name);

        // Roles
        var isGt3 = _gt3Classes.Contains(carClassUpper);
        // The class sets do not overlap, so at most one of these flags is true.
        var isGte = _gteClasses.Contains(carClassUpper);
        var isHypercar = _hypercarClasses.Contains(carClassUpper);
        var isLmp2 = _lmp2Classes.Contains(carClassUpper);
        var isLmp3 = _lmp3Classes.Contains(carClassUpper);

        // 1. LMP3 — Ginetta and Duqueine
        if (isLmp3)
        {
            // In LMP3, a name that mentions ORECA or Gibson is still mapped to the Ginetta rather
            // than to the LMP2 car.
            if (name.Contains("ORECA", IgnoreCase) || name.Contains("Gibson", IgnoreCase))
                return "Ginetta G61-LT-P325 EVO";
        }
        // LMP3 names with these markers, including "Ferrari", map to the Duqueine. Outside LMP3
        // the same names carry on to the later rules.
        if (isLmp3 && (name.Contains("Ferrari", IgnoreCase) || name.Contains("Duqueine", IgnoreCase) || name.Contains("D09", IgnoreCase) || name.Contains("Rinaldi", IgnoreCase) || name.Contains("WTM", IgnoreCase)))
            return "Duqueine D09";

        // 2. Genesis
        if (name.Contains("Genesis", IgnoreCase) || name.Contains("GMR-001", IgnoreCase) || name.Contains("GMR001", IgnoreCase))
            return "Genesis GMR-001";

        // 3. Aston Martin Vantage
        if (name.Contains("Aston Martin Vantage", IgnoreCase) || name.Contains("AM Vantage", IgnoreCase) || name.Contains("AMV", IgnoreCase))
        {
            // This branch returns only for GTE, GT3, or a Hypercar name that also says Valkyrie.
            // Any other class falls through to the rules below. "AMV" is matched as a bare
            // substring.
            if (isGte) return "Aston Martin Vantage AMR";
            if (isGt3) return "Aston Martin Vantage GT3";
            if (isHypercar && name.Contains("Valkyrie", IgnoreCase)) return "Aston Martin Valkyrie AMR-LMH";
        }

        // 3.1 Ferrari / AF Corse or Vista
        if (name.Contains("AF Corse", IgnoreCase) || name.Contains("Vista", IgnoreCase))
        {
            // Every path in this branch returns. The class decides first, then the model number in
            // the name, and otherwise the result is the 499P. For example, "AF Corse #51" in
            // HYPERCAR gives "Ferrari 499P", while an unknown class with "488" gives "Ferrari 488
            // GTE Evo".
            if (isGt3) return "Ferrari 296 GT3";
            if (isGte) return "Ferrari 488 GTE Evo";
            if (isHypercar) return "Ferrari 499P";
            if (isLmp2) return "ORECA 07 Gibson";
            if (name.Contains("296", IgnoreCase)) return "Ferrari 296 GT3";
            if (name.Contains("488", IgnoreCase)) return "Ferrari 488 GTE Evo";
            if (name.Contains("499", IgnoreCase)) return "Ferrari 499P";
            return "Ferrari 499P";
        }

        // 3.2 Ferrari / Kessel Racing
        if (name.Contains("Kessel", IgnoreCase))
        {
            // Kessel names always end here, with the 296 GT3 for any class other than GTE.
            if (isGt3) return "Ferrari 296 GT3";
            if (isGte) return "Ferrari 488 GTE Evo";
            return "Ferrari 296 GT3";
        }

        // 10. Iron Lynx
        if (name.Contains("Iron Lynx", IgnoreCase))
        {
            // This runs before the Proton rule, so "Iron Lynx - Proton" in a hypercar class gives
            // "Lamborghini SC63", not "Porsche 963".
            if (isHypercar) return "Lamborghini SC63";
            if (isGt3) return "Lamborghini Huracan GT3 EVO2";
            if (isGte) return "Porsche 911 RSR-19";
            if (isLmp2) return "ORECA 07 Gibson";
            return "Lamborghini Huracan GT3 EVO2";
        }

        // Ligier / Racing Spirit of Leman
        if (name.Contains("Racing Spirit", IgnoreCase))
        {
            // Outside LMP3, every Racing Spirit name returns "Aston Martin Vantage GT3".
            if (isLmp3) return "Ligier JS P325";
            return "Aston Martin Vantage GT3";
        }

        // 11. Iron Dames
        if (name.Contains("Iron Dames", IgnoreCase))
        {
            // An explicit make in the name wins over the car number and the class.
            if (name.Contains("Porsche", IgnoreCase) || name.Contains("911", IgnoreCase))
            {
                if (isGte) return "Porsche 911 RSR-19";
                return "Porsche 911 GT3 R";
            }

            if (name.Contains("Lamborghini", IgnoreCase) || name.Contains("Huracan", IgnoreCase))
                return "Lamborghini Huracan GT3 EVO2";

            // Fallbacks based on car number #85 or #83
            var m = CarNumberPattern().Match(name);
            // The number is parsed straight from the matched span. If parsing fails, for instance
            // on a digit run too long for an int, the class check below decides. For example,
            // "#85" in GTE gives "Porsche 911 RSR-19", and "#85" in any other class gives the
            // Huracan.
            if (m.Success && int.TryParse(m.Groups[1].ValueSpan, out var carNum))
            {
                if (carNum == 85) return isGte ? "Porsche 911 RSR-19" : "Lamborghini Huracan GT3 EVO2";
                if (carNum == 83) return "Lamborghini Huracan GT3 EVO2";
            }

            if (isGte) return "Porsche 911 RSR-19";
            return "Lamborghini Huracan GT3 EVO2";
        }

        // 12. Proton
        if (name.Contains("Proton", IgnoreCase))
        {
            // Every Proton name returns here, so this rule takes precedence over the Proton
            // entries in the team table.
            if (isHypercar) return "Porsche 963";
            if (isGt3) return "Ford Mustang GT3";
            if (isGte) return "Porsche 911 RSR-19";
            if (isLmp2) return "ORECA 07 Gibson";
            return "Ford Mustang GT3";
        }

        // 13. Aston Heart of Racing / THOR
        if (name.Contains("Heart of Racing", IgnoreCase) || name.Contains("THOR", IgnoreCase))
        {
            // "THOR" is a case-insensitive substring test, so any name containing those four
            // letters takes this branch.
            if (isHypercar) return "Aston Martin Valkyrie AMR-LMH";
            if (isGt3) return "Aston Martin Vantage GT3";
            if (isGte) return "Aston Martin Vantage AMR";
            return "Aston Martin Vantage GT3";
        }

        // TF Sport
        if (name.Contains("TF Sport", IgnoreCase))
        {
            // Because this runs first, GT3 or unclassed TF Sport names get the Corvette, even
            // though the team table lists TF Sport as an Aston Martin.
            if (isGt3) return "Chevrolet Corvette Z06 GT3.R";
            if (isGte) return "Aston Martin Vantage AMR";
            return "Chevrolet Corvette Z06 GT3.R";
        }

        // 14 & 15. WRT / BMW
        if (WrtPattern().IsMatch(name))
        {
            // An "M4" in the name wins over hybrid hints; with no hints, only a hypercar class
            // gives the Hybrid V8.
            if (name.Contains("M4", IgnoreCase)) return "BMW M4 GT3";
            if (name.Contains("Hybrid", IgnoreCase) || name.Contains("V8", IgnoreCase) || name.Contains("BMW M Team", IgnoreCase)) return "BMW M Hybrid V8";
            if (isHypercar) return "BMW M Hybrid V8";
            return "BMW M4 GT3";
        }

        // Reached only when "WRT" is absent. Here the default flips: with no hint and a class that
        // is neither Hypercar nor GT3, the result is the Hybrid V8.
        if (BmwPattern().IsMatch(name))
        {
            if (name.Contains("Hybrid", IgnoreCase) || name.Contains("M Team", IgnoreCase)) return "BMW M Hybrid V8";
            if (name.Contains("GT3", IgnoreCase) || name.Contains("M4", IgnoreCase)) return "BMW M4 GT3";
            if (isHypercar) return "BMW M Hybrid V8";
            if (isGt3) return "BMW M4 GT3";
            return "BMW M Hybrid V8";
        }

        // 16. United Autosports
        if (name.Contains("United Autosports", IgnoreCase))
        {
            // Any class other than LMP2 yields the McLaren.
            if (isGt3) return "McLaren 720S GT3";
            if (isLmp2) return "ORECA 07 Gibson";
            return "McLaren 720S GT3";
        }

        // 17, 18, 19 & 23. DKR Engineering
        if (name.Contains("DKR", IgnoreCase))
        {
            // Precedence is the Ginetta markers, then the LMP3 and LMP2 classes, then "#4". That
            // last test is a substring test, so "#40" or "#45" also give the Ginetta.
            if (name.Contains("Ginetta", IgnoreCase) || name.Contains("G61", IgnoreCase)) return "Ginetta G61-LT-P325 EVO";
            if (isLmp3) return "Ginetta G61-LT-P325 EVO";
            if (isLmp2) return "ORECA 07 Gibson";
            if (name.Contains("#4", IgnoreCase)) return "Ginetta G61-LT-P325 EVO";
            return "ORECA 07 Gibson";
        }

        // A Hypercar class gives the Isotta; any other class gives the ORECA.
        if (name.Contains("Vector Sport", IgnoreCase))
        {
            if (isHypercar) return "Isotta Fraschini Tipo 6";
            return "ORECA 07 Gibson";
        }

        if (name.Contains("Isotta", IgnoreCase) || name.Contains("Tipo6", IgnoreCase) || name.Contains("Tipo 6", IgnoreCase))
            return "Isotta Fraschini Tipo 6";

        // Ginetta standalone
        if (name.Contains("Ginetta", IgnoreCase) || name.Contains("G61", IgnoreCase))
            return "Ginetta G61-LT-P325 EVO";

        // Duqueine
        if (name.Contains("D09", IgnoreCase) || (name.Contains("Duqueine", IgnoreCase) && isLmp3))
            return "Duqueine D09";

        // Special catch-alls (array-driven match)
        foreach (var (teamSubstring, carModel) in _specialMappings)
        {
            // Uses the first team substring found in table order.
            if (name.Contains(teamSubstring, IgnoreCase))
                return carModel;
        }

        // Fallback substring check for any standard car models
        foreach (var model in _carModels)
        {
            // Matches against the accent-stripped copy, so accented spellings in the raw name
            // still find an unaccented model entry.
            if (normalized.Contains(model, IgnoreCase))
                return model;
        }

        // Clean up custom car names: keep the text before the car number
        var beforeHashMatch = BeforeHashPattern().Match(name);
        // For example, "Rebellion R13 #1" gives "Rebellion R13", which is 13 characters with no
        // generic words, so it is returned.
        if (beforeHashMatch.Success)
        {
            var extracted = beforeHashMatch.Groups[1].Value.Trim();
            // A capture of five characters or fewer, or one containing a generic word such as
            // "Custom" or "Racing", is rejected. Such names move on to the custom/team check
            // below.
            if (extracted.Length > 5 && !GenericTeamWordsPattern().IsMatch(extracted))
                return extracted;
        }

        // Catch-all customized team cars if no match so far
        if (CustomOrTeamPattern().IsMatch(name))
        {
            // Brands are checked in this order, so a name that mentions two brands gets the first
            // one listed. The tests are plain substring tests.
            if (name.Contains("McLaren", IgnoreCase)) return "McLaren 720S GT3";
            if (name.Contains("Mercedes", IgnoreCase)) return "Mercedes-AMG GT3";
            if (name.Contains("Ferrari", IgnoreCase)) return "Ferrari 296 GT3";
            if (name.Contains("Porsche", IgnoreCase)) return "Porsche 911 GT3 R";
            if (name.Contains("BMW", IgnoreCase)) return "BMW M4 GT3";
            if (name.Contains("Aston", IgnoreCase)) return "Aston Martin Vantage GT3";
            if (name.Contains("Lamborghini", IgnoreCase)) return "Lamborghini Huracan GT3";
            if (name.Contains("Lexus", IgnoreCase)) return "Lexus RC F GT3";
            if (name.Contains("Ford", IgnoreCase)) return "Ford Mustang GT3";
            if (name.Contains("Chevrolet", IgnoreCase) || name.Contains("Corvette", IgnoreCase)) return "Chevrolet Corvette Z06 GT3.R";
            if (name.Contains("Audi", IgnoreCase)) return "Audi R8 LMS GT3";
            if (name.Contains("Nissan", IgnoreCase)) return "Nissan GT-R NISMO GT3";

            // Safe car code fallback
            if (Porsche911Gt3RCodePattern().IsMatch(name)) return "Porsche 911 GT3 R";
            if (Mclaren720SCodePattern().IsMatch(name)) return "McLaren 720S GT3";
            if (BmwM4Gt3CodePattern().IsMatch(name)) return "BMW M4 GT3";
            if (Ferrari296Gt3CodePattern().IsMatch(name)) return "Ferrari 296 GT3";
            if (HuracanCodePattern().IsMatch(name)) return "Lamborghini Huracan GT3";
            if (AmgGt3CodePattern().IsMatch(name)) return "Mercedes-AMG GT3";
            if (VantageGt3CodePattern().IsMatch(name)) return "Aston Martin Vantage GT3";
            if (AmrGt3CodePattern().IsMatch(name)) return "Aston Martin Vantage GT3";
            // These last code tests are broad: any "R8", "Z06" or "GTR" anywhere in a custom/team
            // name is enough to match.
            if (AudiR8CodePattern().IsMatch(name)) return "Audi R8 LMS GT3";
            if (CorvetteCodePattern().IsMatch(name)) return "Chevrolet Corvette Z06 GT3.R";
            if (MustangCodePattern().IsMatch(name)) return "Ford Mustang GT3";
            if (LexusRcFCodePattern().IsMatch(name)) return "Lexus RC F GT3";
            if (NissanGtrCodePattern().IsMatch(name)) return "Nissan GT-R NISMO GT3";
        }

        // When nothing matched, this returns the trimmed raw name, which keeps its accents.
        return name;
    }

    /// <summary>
    /// Any character above 127 counts, so any non-ASCII character returns true, not only an
    /// accented letter.
    /// </summary>
    private static bool HasAccent(string input)
    {
        foreach (var c in input)
        {
            if (c > 127)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Decomposes the text and drops the combining marks, so "Huracán" gives "Huracan"; plain ASCII
    /// comes back unchanged.
    /// </summary>
    private static string StripAccents(string input)
    {
        // Pure ASCII skips both Unicode normalizations and returns the same string instance.
        if (!HasAccent(input))
            return input;
        var sb = new System.Text.StringBuilder(input.Length);
        // FormD splits a letter such as "á" into "a" followed by a combining mark. Dropping the
        // non-spacing marks leaves the base letter.
        foreach (var c in input.Normalize(System.Text.NormalizationForm.FormD))
        {
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                sb.Append(c);
        }
        // Recomposes whatever remains, so non-ASCII characters that have no decomposition are kept
        // as they were.
        return sb.ToString().Normalize(System.Text.NormalizationForm.FormC);
    }
}

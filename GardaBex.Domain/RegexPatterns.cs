/*
 * Build-time generated regular expressions for matching fixed tokens, car model text, hint words
 * and a hash-plus-digits suffix in strings. Every pattern except the suffix one ignores case.
 */
using System.Text.RegularExpressions;

namespace GardaBex.Domain;

public static partial class RegexPatterns
{
    [GeneratedRegex(@"Z06", RegexOptions.IgnoreCase)]
    public static partial Regex Z06SteamPrefix();

    /// <summary>
    /// The optional any-character slot lets GMR001, GMR-001 and GMR 001 all match.
    /// </summary>
    [GeneratedRegex(@"Genesis|GMR.?001", RegexOptions.IgnoreCase)]
    public static partial Regex Gmr001PlayerName();

    /// <summary>
    /// Word boundaries mean "Team WRT" matches but "WRTX" does not.
    /// </summary>
    [GeneratedRegex(@"\bWRT\b", RegexOptions.IgnoreCase)]
    public static partial Regex WrtWord();

    [GeneratedRegex(@"\bBMW\b", RegexOptions.IgnoreCase)]
    public static partial Regex BmwWord();

    /// <summary>Steam ID in a name (# + digits); group 1 holds the digits.</summary>
    [GeneratedRegex(@"#(\d+)")]
    public static partial Regex SteamIdSuffix();

    /// <summary>Text from the start of the line up to the first Steam ID.</summary>
    [GeneratedRegex(@"^(.+?)\s*#\d+", RegexOptions.IgnoreCase)]
    public static partial Regex LabelBeforeSteamHash();

    /// <summary>
    /// Unanchored, so words like "teammate" also match through "team".
    /// </summary>
    [GeneratedRegex(@"custom|team|racing|motorsport|corse", RegexOptions.IgnoreCase)]
    public static partial Regex NonIndividualHint();

    [GeneratedRegex(@"custom|team", RegexOptions.IgnoreCase)]
    public static partial Regex SolidTeamHint();

    /// <summary>
    /// Whitespace between tokens is optional, so "911GT3R" and "911 GT3 R" both match.
    /// </summary>
    [GeneratedRegex(@"911\s*GT3\s*R", RegexOptions.IgnoreCase)]
    public static partial Regex CarModel911Gt3R();

    [GeneratedRegex(@"720\s*S", RegexOptions.IgnoreCase)]
    public static partial Regex CarModel720S();

    [GeneratedRegex(@"M4\s*GT3", RegexOptions.IgnoreCase)]
    public static partial Regex CarModelM4Gt3();
}

/*
 * Table-driven checks of the name normalizers and the class corrector. Each row gives raw game
 * text, the class where needed, and the exact string expected, with the trailing comment naming
 * the rule being exercised.
 */
using GardaBex.Domain.Normalization;
using Xunit;

namespace GardaBex.Tests;

public class DomainTests
{
    /// <summary>
    /// Rows cover team names, car numbers and free text. The same raw team name maps to different
    /// models depending on the class given with it, as do LMP2 entries with and without a model
    /// number.
    /// </summary>
    [Theory]
    [InlineData("Hertz Team Jota #12", "Hypercar", "Cadillac V-Series.R")]       // team list
    [InlineData("Iron Dames #85", "GTE", "Porsche 911 RSR-19")]                   // car number, GTE
    [InlineData("Iron Dames #85", "GT3", "Lamborghini Huracan GT3 EVO2")]         // car number, other class
    [InlineData("Team WRT #46", "GT3", "BMW M4 GT3")]                             // WRT word
    [InlineData("Oreca Gibson #3", "LMP3", "Ginetta G61-LT-P325 EVO")]            // no ORECA in LMP3
    [InlineData("Lamborghini Huracán GT3", " gt3 ", "Lamborghini Huracan GT3")]   // accents stripped, class trimmed
    [InlineData("Zeta Prototype #7", "Hypercar", "Zeta Prototype")]               // text before the number
    [InlineData("Custom Livery 911 GT3 R #12", "GT3", "Porsche 911 GT3 R")]       // custom catch-all, car code
    [InlineData("  Unknown Car  ", "GT3", "Unknown Car")]                         // nothing matches
    [InlineData("Proton Competition #99", "LMP2", "ORECA 07 Gibson")]            // team block, LMP2 class
    [InlineData("AF Corse #83", "LMP2", "ORECA 07 Gibson")]                      // no model number, LMP2 class
    public void CarNameNormalizer_maps_raw_names(string raw, string carClass, string expected)
        => Assert.Equal(expected, new CarNameNormalizer().Normalize(raw, carClass));

    /// <summary>
    /// Class text is trimmed and matched regardless of case; whitespace-only input yields an empty
    /// string.
    /// </summary>
    [Theory]
    [InlineData(" lmdh ", "Hypercar")]
    [InlineData("LMP2_ELMS Pro", "LMP2_ELMS")]
    [InlineData("Safety_Car", "Safety_Car")]
    [InlineData("   ", "")]
    public void CarClassNormalizer_maps_raw_classes(string raw, string expected)
        => Assert.Equal(expected, new CarClassNormalizer().Normalize(raw));

    /// <summary>
    /// The car name can move a car into another class in either direction, for example a name
    /// ending in LMGT3 turns a reported GTE into GT3.
    /// </summary>
    [Theory]
    [InlineData("BMW M Hybrid V8", "GT3", "Hypercar")]
    [InlineData("Aston Martin Vantage AMR", "GT3", "GTE")]
    [InlineData("Aston Martin Vantage AMR LMGT3", "GTE", "GT3")]
    [InlineData("Chevrolet Corvette C8.R", "GT3", "GTE")]
    [InlineData("Corvette C8.R Z06", "GTE", "GT3")]
    [InlineData("Genesis GMR-001", "LMP2", "Hypercar")]
    [InlineData("Ferrari 296 GT3", "GT3", "GT3")]
    public void CarClassCorrector_overrides_the_reported_class(string carName, string carClass, string expected)
        => Assert.Equal(expected, new CarClassCorrector().Correct(carName, carClass));
}

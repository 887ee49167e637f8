using System.Windows.Media;

namespace GardaBex.Overlays;

/// <summary>
/// Brand + category-class palette. Single source of truth every overlay
/// references.
/// </summary>
public static class OverlayTheme
{
    public static readonly Color DorrovikRed = Color.FromRgb(0xFF, 0x1D, 0x43);
    public static readonly Color DorrovikGreen = Color.FromRgb(0x4A, 0xDE, 0x80);
    public static readonly Color DorrovikYellow = Color.FromRgb(0xFF, 0xBB, 0x24);
    public static readonly Color DorrovikWhite = Colors.White;
    public static readonly Color DorrovikGray = Color.FromRgb(0x9C, 0xA3, 0xAF);
    public static readonly Color DorrovikDark = Color.FromRgb(0x1A, 0x1A, 0x1E);

    // Car-class palette.
    public static readonly Color CatHypercar = Color.FromRgb(0xE1, 0x1D, 0x48);
    public static readonly Color CatLmp2 = Color.FromRgb(0x00, 0x66, 0xCC);
    public static readonly Color CatLmp3 = Color.FromRgb(0x93, 0x33, 0xEA);
    public static readonly Color CatGt3 = Color.FromRgb(0x22, 0xC5, 0x5E);
    public static readonly Color CatGte = Color.FromRgb(0xFF, 0x8C, 0x00);

    /// <summary>
    /// Resolves a category-class color from the plugin's
    /// <c>vehClass</c> string (LMP2 / LMP2_ELMS / LMP3 / GT3 / GTE
    /// / HYPERCAR). Unknown / empty → white so the row still reads as
    /// "a valid session" rather than "broken".
    /// </summary>
    public static Color GetCategoryColor(string? carClass)
    {
        // Null and empty return early because the switch would throw on Trim for null;
        // whitespace-only falls through to the default arm.
        if (string.IsNullOrEmpty(carClass))
        {
            return DorrovikWhite;
        }
        // Trim plus upper-casing lets " gt3" and "Gt3" match; spellings not listed, such as "LMP2
        // ELMS" with a space, get white.
        return carClass.Trim().ToUpperInvariant() switch
        {
            "HYPERCAR" or "LMH" or "LMDH" => CatHypercar,
            // "LMP2_ELMS" / "LMP2-ELMS" share the LMP2 palette.
            "LMP2" or "LMP2_ELMS" or "LMP2-ELMS" => CatLmp2,
            "LMP3" or "P3" => CatLmp3,
            "GT3" or "GTD" or "LMGT3" => CatGt3,
            "GTE" or "LMGTE" => CatGte,
            _ => DorrovikWhite,
        };
    }
}

namespace GardaBex.App;

/// <summary>
/// Visual constants for the WinForms control panel.
/// One source of truth so the window body and tray glance card stay visually
/// identical: same background, card surface, accent, typography, status colors.
/// </summary>
internal static class DorrovikTheme
{
    // ── Surfaces ──────────────────────────────────────────────────────────
    public static readonly Color Background = Color.FromArgb(26, 26, 30);
    /// <summary>
    /// Surface is lighter than Background so cards stand out; SurfaceBorder and Divider sit between
    /// them.
    /// </summary>
    public static readonly Color Surface = Color.FromArgb(38, 38, 43);
    public static readonly Color SurfaceBorder = Color.FromArgb(55, 55, 62);
    public static readonly Color Divider = Color.FromArgb(48, 48, 54);

    // ── Text ──────────────────────────────────────────────────────────────
    public static readonly Color TextPrimary = Color.White;
    /// <summary>
    /// Muted and caption greys are the secondary text tones; the popup message body uses TextMuted.
    /// </summary>
    public static readonly Color TextMuted = Color.FromArgb(156, 163, 175);
    public static readonly Color TextCaption = Color.FromArgb(120, 125, 135);

    // ── Accent / status ───────────────────────────────────────────────────
    public static readonly Color Accent = Color.FromArgb(248, 34, 64);
    /// <summary>
    /// Status colors double as popup accents; Warning and Error here set the stripe and OK button
    /// color.
    /// </summary>
    public static readonly Color Success = Color.FromArgb(34, 197, 94);
    public static readonly Color Warning = Color.FromArgb(245, 158, 11);
    public static readonly Color Error = Color.FromArgb(239, 68, 68);

    // ── Typography (Segoe UI everywhere) ──
    public static readonly Font TitleFont = new Font("Segoe UI", 14f, FontStyle.Bold);
    public static readonly Font SubtitleFont = new Font("Segoe UI", 9f);
    public static readonly Font CardCaptionFont = new Font("Segoe UI", 8f, FontStyle.Bold);
    public static readonly Font CardValueFont = new Font("Segoe UI", 13f, FontStyle.Bold);
    public static readonly Font CardMetaFont = new Font("Segoe UI", 9f);
    /// <summary>
    /// BodyFont, SubtitleFont and CardMetaFont share one size but are separate instances, so each
    /// can be changed alone.
    /// </summary>
    public static readonly Font BodyFont = new Font("Segoe UI", 9f);
    public static readonly Font VersionFont = new Font("Segoe UI", 8f);
}

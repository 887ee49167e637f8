namespace GardaBex.App;

/// <summary>
/// Visual constants for the WinForms control panel.
/// One source of truth so the window body and tray glance card stay visually
/// identical: same background, card surface, accent, typography, status colors.
/// </summary>
internal static class DorrovikTheme
{
    // ── Surfaces ──────────────────────────────────────────────────────────
    public static readonly System.Drawing.Color Background = System.Drawing.Color.FromArgb(26, 26, 30);
    /// <summary>
    /// Surface is lighter than Background so cards stand out; SurfaceBorder and Divider sit between
    /// them.
    /// </summary>
    public static readonly System.Drawing.Color Surface = System.Drawing.Color.FromArgb(38, 38, 43);
    public static readonly System.Drawing.Color SurfaceBorder = System.Drawing.Color.FromArgb(55, 55, 62);
    public static readonly System.Drawing.Color Divider = System.Drawing.Color.FromArgb(48, 48, 54);

    // ── Text ──────────────────────────────────────────────────────────────
    public static readonly System.Drawing.Color TextPrimary = System.Drawing.Color.White;
    /// <summary>
    /// Muted and caption greys are the secondary text tones; the popup message body uses TextMuted.
    /// </summary>
    public static readonly System.Drawing.Color TextMuted = System.Drawing.Color.FromArgb(156, 163, 175);
    public static readonly System.Drawing.Color TextCaption = System.Drawing.Color.FromArgb(120, 125, 135);

    // ── Accent / status ───────────────────────────────────────────────────
    public static readonly System.Drawing.Color Accent = System.Drawing.Color.FromArgb(248, 34, 64);
    /// <summary>
    /// Status colors double as popup accents; Warning and Error here set the stripe and OK button
    /// color.
    /// </summary>
    public static readonly System.Drawing.Color Success = System.Drawing.Color.FromArgb(34, 197, 94);
    public static readonly System.Drawing.Color Warning = System.Drawing.Color.FromArgb(245, 158, 11);
    public static readonly System.Drawing.Color Error = System.Drawing.Color.FromArgb(239, 68, 68);

    // ── Typography (Segoe UI everywhere) ──
    public static readonly System.Drawing.Font TitleFont = new System.Drawing.Font("Segoe UI", 14f, System.Drawing.FontStyle.Bold);
    public static readonly System.Drawing.Font SubtitleFont = new System.Drawing.Font("Segoe UI", 9f);
    public static readonly System.Drawing.Font CardCaptionFont = new System.Drawing.Font("Segoe UI", 8f, System.Drawing.FontStyle.Bold);
    public static readonly System.Drawing.Font CardValueFont = new System.Drawing.Font("Segoe UI", 13f, System.Drawing.FontStyle.Bold);
    public static readonly System.Drawing.Font CardMetaFont = new System.Drawing.Font("Segoe UI", 9f);
    /// <summary>
    /// BodyFont, SubtitleFont and CardMetaFont share one size but are separate instances, so each
    /// can be changed alone.
    /// </summary>
    public static readonly System.Drawing.Font BodyFont = new System.Drawing.Font("Segoe UI", 9f);
    public static readonly System.Drawing.Font VersionFont = new System.Drawing.Font("Segoe UI", 8f);
}

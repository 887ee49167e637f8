using Guna.UI2.WinForms;

namespace GardaBex.App;

/// <summary>
/// Themed message popup in the same visual vocabulary as the app cards
/// (near-black bg, colored accent stripe on top, plain-text body,
/// OK button in the accent color of the popup kind).
/// </summary>
internal static class DorrovikPopup
{
    /// <summary>
    /// Adding a kind means adding an arm to both AccentFor and HoverFor, otherwise it silently gets
    /// the Info colors.
    /// </summary>
    public enum Kind { Info, Warning, Error }

    /// <summary>Shows a modal popup parented to <paramref name="owner"/> and blocks until dismissed.</summary>
    public static void Show(IWin32Window owner, string title, string message, Kind kind = Kind.Info)
    {
        // Disposed once ShowDialog returns, since a modal form is hidden, not disposed, on close.
        using var f = Build(title, message, kind);
        // Only a Form can be passed as ShowDialog owner here; other windows fall back to an
        // unowned dialog, so CenterParent has no parent to center on.
        if (owner is Form form)
            f.ShowDialog(form);
        else
            f.ShowDialog();
    }

    private static Form Build(string title, string message, Kind kind)
    {
        // Auto-size height: count expected wrapped lines roughly based on
        // newline breaks + average chars-per-line. The form grows up to a max
        // so a multi-issue warning doesn't scroll, and a single line stays
        // compact. Long entries are wrapped by the label's own wrap mode.
        int newlines = message.Split('\n').Length;
        int wrappedEstimate = message.Length / 60;
        // Row estimate is newline count plus one extra row per 60 chars, clamped to 1..8. Example:
        // a 130-char message with one break gives 2 + 2 = 4 rows.
        int wantRows = Math.Min(8, Math.Max(1, newlines + wrappedEstimate));

        // Base height = accent stripe + title + content, plus a band for the button.
        int contentH = 108 + (wantRows * 22);
        // With 4 rows, contentH = 108 + 88 = 196 and totalH = 256; at the 8-row cap the form is
        // 344 tall, so longer text is clipped rather than scrolled.
        int buttonBand = 60;
        int totalH = contentH + buttonBand;

        var form = new Form
        {
            Text = title,
            ClientSize = new Size(440, totalH),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false,
            MaximizeBox = false,
            BackColor = DorrovikTheme.Background,
            ForeColor = DorrovikTheme.TextPrimary,
            Icon = AppIcon.Instance,
            ShowInTaskbar = false,
        };

        // Accent stripe on top, color by kind (Accent / Warning / Error).
        var accent = new Guna2Panel
        {
            Location = new Point(0, 0),
            Size = new Size(form.ClientSize.Width, 3),
            FillColor = AccentFor(kind),
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
        };
        form.Controls.Add(accent);

        // Title.
        var lblTitle = new Label
        {
            Text = title,
            Font = new Font("Segoe UI", 11f, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            TextAlign = ContentAlignment.MiddleLeft,
            Location = new Point(20, 16),
            Size = new Size(form.ClientSize.Width - 40, 24),
        };
        form.Controls.Add(lblTitle);

        // Message — plain Label with wrapping. Auto-height via the area we
        // reserved above so the text doesn't get clipped.
        var lblMessage = new Label
        {
            Text = message,
            Font = new Font("Segoe UI", 9.5f),
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            TextAlign = ContentAlignment.TopLeft,
            Location = new Point(20, 50),
            Size = new Size(form.ClientSize.Width - 40, totalH - 110),
        };
        // Message height is totalH - 110, starting at y=50, so it ends 60px above the bottom and
        // never overlaps the button band.
        form.Controls.Add(lblMessage);

        // OK button — right-aligned in the lower band.
        var btnOk = new Guna2Button
        {
            Text = "OK",
            Size = new Size(110, 36),
            Location = new Point(form.ClientSize.Width - 130, totalH - 50),
            FillColor = AccentFor(kind),
            ForeColor = Color.White,
            BorderRadius = 8,
            Font = new Font("Segoe UI", 9f, FontStyle.Bold),
            Cursor = Cursors.Hand,
        };
        btnOk.HoverState.FillColor = HoverFor(kind);
        btnOk.HoverState.ForeColor = Color.White;
        btnOk.Click += (_, _) =>
        {
            // Setting DialogResult on a modal form already closes it; Close is kept so the click
            // path does not depend on that.
            form.DialogResult = DialogResult.OK;
            form.Close();
        };
        form.Controls.Add(btnOk);

        form.AcceptButton = btnOk;
        // Same button for Enter and Escape, so both keys close the popup with the same OK result.
        form.CancelButton = btnOk;

        return form;
    }

    /// <summary>
    /// Any kind not matched, including Info, uses the app Accent.
    /// </summary>
    private static Color AccentFor(Kind k) => k switch
    {
        Kind.Warning => DorrovikTheme.Warning,
        Kind.Error => DorrovikTheme.Error,
        _ => DorrovikTheme.Accent,
    };

    /// <summary>
    /// Must list the same kinds as AccentFor; an unlisted kind falls to the Accent hover shade.
    /// </summary>
    private static Color HoverFor(Kind k) => k switch
    {
        // Slightly deeper shades for the hover state — same family as the
        // accent so the button still reads as the same kind.
        Kind.Warning => Color.FromArgb(217, 138, 9),
        Kind.Error => Color.FromArgb(217, 49, 49),
        _ => Color.FromArgb(220, 25, 58),
    };
}

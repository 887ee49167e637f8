/*
 * Builds a round popup whose flag pictures sit evenly on a ring, each one a clickable box tagged
 * with its language code. The constructor lays out the boxes and starts one background download
 * per flag. LoadFlagAsync posts each finished image back to the UI thread. A click stores the code
 * in ChosenLanguage and closes with OK, while Escape or losing focus closes with ChosenLanguage
 * null.
 */
using System.Drawing.Drawing2D;

namespace GardaBex.App;

/// <summary>
/// Circular frameless form showing a ring of flag icons for language selection.
/// Downloads each flag image from flagcdn.com.
/// Returns the chosen ISO 639-1 language code, or <c>null</c> on Escape/deactivate.
/// </summary>
internal sealed class LanguagePopupForm : Form
{
    // (isoCode, flagcdnCountry, tooltip)
    private static readonly (string Lang, string Country, string Label)[] _languages =
    [
        ("fr", "fr", "Français"),
        ("en", "gb", "English"),
        ("es", "es", "Español"),
        ("it", "it", "Italiano"),
        ("de", "de", "Deutsch"),
        ("nl", "nl", "Nederlands"),
        ("pt", "pt", "Português"),
        ("pl", "pl", "Polski"),
        ("sk", "sk", "Slovenčina"),
        ("da", "dk", "Dansk"),
    ];

    public string? ChosenLanguage { get; private set; }

    public LanguagePopupForm(string activeLanguage)
    {
        FormBorderStyle = FormBorderStyle.None;
        StartPosition   = FormStartPosition.CenterParent;
        Size            = new Size(240, 240);
        BackColor       = DorrovikTheme.Surface;
        ShowInTaskbar   = false;
        TopMost         = true;
        DoubleBuffered  = true;
        KeyPreview      = true;

        // Circular clip region
        var gp = new GraphicsPath();
        gp.AddEllipse(0, 0, 240, 240);
        Region = new Region(gp);

        KeyDown += (_, ev) => { if (ev.KeyCode == Keys.Escape) { ChosenLanguage = null; Close(); } };
        // Unless a flag click has already set ChosenLanguage, closing on deactivate leaves it
        // null, which is the same outcome as Escape.
        Deactivate += (_, _) => Close();
        Paint += OnPaint;

        const int cx = 120, cy = 120;
        const int orbitR = 87;

        for (int i = 0; i < _languages.Length; i++)
        {
            var (lang, country, label) = _languages[i];
            // The ten entries are spaced 36° apart, starting at the top (-π/2) and running
            // clockwise because screen y grows downward. For i = 0: x = 120 + 0 − 15 = 105 and y =
            // 120 − 87 − 10 = 23. Subtracting 15 and 10 centres the 30×20 box on its orbit point.
            var angle = -Math.PI / 2 + i * (2 * Math.PI / _languages.Length);
            int x = (int)(cx + orbitR * Math.Cos(angle) - 15);
            int y = (int)(cy + orbitR * Math.Sin(angle) - 10);

            var pb = new PictureBox
            {
                Size      = new Size(30, 20),
                Location  = new Point(x, y),
                SizeMode  = PictureBoxSizeMode.Zoom,
                BackColor = Color.Transparent,
                Cursor    = Cursors.Hand,
                Tag       = lang,
                BorderStyle = BorderStyle.None,
            };

            var tt = new ToolTip();
            tt.SetToolTip(pb, label);
            Disposed += (_, _) => tt.Dispose();
            // Each handler captures its own loop's lang. DialogResult is set before Close so that
            // a ShowDialog caller sees OK.
            pb.Click += (_, _) => { ChosenLanguage = lang; DialogResult = DialogResult.OK; Close(); };

            Controls.Add(pb);
            _ = LoadFlagAsync(pb, country);
        }
    }

    private void OnPaint(object? sender, PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;

        // The 1.5-pixel inset keeps the 1.5-pixel stroke inside the circular region so the ring is
        // not clipped.
        var ringRect = new RectangleF(1.5f, 1.5f, Width - 3f, Height - 3f);
        using var ringPen = new Pen(DorrovikTheme.Accent, 1.5f);
        g.DrawEllipse(ringPen, ringRect);
    }

    private static async Task LoadFlagAsync(PictureBox target, string countryCode)
    {
        try
        {
            // A new client is created for each flag, with a 5-second limit. A timeout, HTTP error
            // or unreadable image falls into the empty catch and leaves that box blank.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            var bytes = await http.GetByteArrayAsync(
                $"https://flagcdn.com/w40/{countryCode}.png").ConfigureAwait(false);
            // GDI+ reads an image from its stream for as long as it lives, so a Bitmap copy is kept.
            using var ms  = new MemoryStream(bytes);
            using var src = Image.FromStream(ms);
            var img = new Bitmap(src);

            // After ConfigureAwait(false) this code runs off the UI thread. BeginInvoke needs a
            // live handle, so a box that is closed or not yet shown simply drops its image.
            if (target.IsDisposed || !target.IsHandleCreated)
            {
                return;
            }

            target.BeginInvoke(
                new Action(() =>
                {
                    // This is checked again on the UI thread because the form may close between
                    // posting the action and running it.
                    if (!target.IsDisposed)
                    {
                        target.Image = img;
                    }
                }));
        }
        catch { }
    }
}

/*
 * Shows the result of a plugin install diagnostic as four pass/fail rows and offers to install the
 * plugin, re-check, open the LMU folder or skip. The state is the `_current` diagnostic. It is set
 * once by the constructor and replaced on each re-check. `RenderStatus` redraws every row, the
 * hint and the install button from it. A successful install re-checks, and once the diagnostic
 * reports full configuration the form closes itself with `DialogResult.OK`. The "Ignorer" button
 * returns `DialogResult.Ignore` instead.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Guna.UI2.WinForms;
using Serilog;
using static GardaBex.App.LmuInstallDetector;

namespace GardaBex.App;

/// <summary>Guide + auto-fix for the LMU SharedMemory plugin prerequisite.</summary>
internal sealed class PluginDiagnosticForm : Form
{
    /// <summary>
    /// Latest diagnostic result. The install, open-folder and render code all read it, and only
    /// `Recheck` replaces it after construction.
    /// </summary>
    private DiagnosticResult _current;
    private readonly Panel _checksPanel;
    private readonly Label _hint;
    private readonly Guna2Button _installBtn;

    public PluginDiagnosticForm(DiagnosticResult diag)
    {
        _current = diag;

        Text = "GardaBex — Plugin LMU";
        Size = new Size(580, 460);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Icon = AppIcon.Instance;
        BackColor = DorrovikTheme.Background;
        ForeColor = DorrovikTheme.TextPrimary;
        Font = DorrovikTheme.BodyFont;

        // `BuildAccentStripe` reads `Width`, so it must run after `Size` is set above; the stripe
        // then spans the full 580 px form width.
        BuildAccentStripe();
        BuildHeader();

        // The 220 px height holds the four check rows drawn at 50 px steps: the last row starts at
        // 150 and its detail line ends at 188.
        _checksPanel = new Panel
        {
            Location = new Point(20, 110), Size = new Size(540, 220),
            BackColor = DorrovikTheme.Background
        };
        Controls.Add(_checksPanel);

        _hint = new Label
        {
            Location = new Point(20, 340),
            Size = new Size(540, 22),
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            Font = DorrovikTheme.SubtitleFont,
            TextAlign = ContentAlignment.MiddleLeft
        };
        Controls.Add(_hint);

        // Its enabled state is not set here; `RenderStatus` sets it from the diagnostic at the end
        // of the constructor and after each re-check.
        _installBtn = MakePrimaryButton("Installer le plugin", 20, 380, 200);
        _installBtn.Click += OnInstall;
        Controls.Add(_installBtn);

        var recheckBtn = MakeSecondaryButton("Re-vérifier", 230, 380, 130);
        recheckBtn.Click += (_, _) => Recheck();
        Controls.Add(recheckBtn);

        var openBtn = MakeSecondaryButton("Ouvrir le dossier LMU", 370, 380, 150);
        // Enabled from the initial diagnostic, then again after each re-check; the click handler
        // re-checks the current path.
        openBtn.Enabled = diag.LmuPath != null;
        // Click handlers run in the order they were added, so the `Recheck` handler attached above
        // has already replaced `_current` when this one reads it.
        recheckBtn.Click += (_, _) => openBtn.Enabled = _current.LmuPath != null;
        openBtn.Click += (_, _) =>
        {
            if (_current.LmuPath == null) return;
            // Shell execution opens the folder with its default handler. If the path is gone or
            // cannot be opened, the listed exceptions are swallowed and the click does nothing.
            try { Process.Start(new ProcessStartInfo(_current.LmuPath) { UseShellExecute = true }); }
            catch (System.ComponentModel.Win32Exception) { }
            catch (FileNotFoundException) { }
        };
        Controls.Add(openBtn);

        var closeBtn = MakeSecondaryButton("Ignorer", 468, 28, 60);
        closeBtn.Size = new Size(60, 26);
        closeBtn.Font = new Font("Segoe UI", 8F);
        // A button with a `DialogResult` closes a modally shown form when clicked and hands
        // `Ignore` back to the caller.
        closeBtn.DialogResult = DialogResult.Ignore;
        Controls.Add(closeBtn);

        // Draws the rows for the diagnostic passed in, before the form is first shown.
        RenderStatus();
    }

    private void BuildAccentStripe()
    {
        Controls.Add(new Guna2Panel
        {
            Location = new Point(0, 0),
            Size = new Size(Width, 3),
            FillColor = DorrovikTheme.Accent
        });
    }

    private void BuildHeader()
    {
        // If `AppIcon.Instance` is null, the null-conditional leaves the picture box with no image
        // instead of throwing.
        Controls.Add(new Guna2CirclePictureBox
        {
            Size = new Size(48, 48), Location = new Point(20, 24),
            SizeMode = PictureBoxSizeMode.Zoom,
            Image = AppIcon.Instance?.ToBitmap()
        });
        Controls.Add(new Label
        {
            Text = "PLUGIN LMU",
            Font = new Font("Segoe UI", 14F, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(80, 26)
        });
        Controls.Add(new Label
        {
            Text = "Vérification du plugin rF2 Shared Memory",
            Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(82, 54)
        });
        Controls.Add(new Guna2Panel
        {
            Location = new Point(20, 92), Size = new Size(540, 1),
            FillColor = DorrovikTheme.Divider
        });
    }

    /// <summary>
    /// The disabled colours matter here because `RenderStatus` disables this button whenever there
    /// is nothing to install or no folder to install into.
    /// </summary>
    private static Guna2Button MakePrimaryButton(string text, int x, int y, int width)
    {
        return new Guna2Button
        {
            Text = text, Location = new Point(x, y), Size = new Size(width, 36),
            Font = new Font("Segoe UI", 9F, FontStyle.Bold),
            ForeColor = Color.White,
            FillColor = DorrovikTheme.Accent,
            BorderRadius = 8, Animated = true, Cursor = Cursors.Hand,
            HoverState = { FillColor = Color.FromArgb(220, 25, 58), ForeColor = Color.White },
            PressedColor = Color.FromArgb(190, 20, 50),
            DisabledState = { FillColor = DorrovikTheme.Surface, ForeColor = DorrovikTheme.TextMuted, BorderColor = DorrovikTheme.SurfaceBorder }
        };
    }

    private static Guna2Button MakeSecondaryButton(string text, int x, int y, int width)
    {
        return new Guna2Button
        {
            Text = text, Location = new Point(x, y), Size = new Size(width, 36),
            Font = new Font("Segoe UI", 9F),
            ForeColor = DorrovikTheme.TextPrimary,
            FillColor = DorrovikTheme.Surface,
            BorderRadius = 8, BorderThickness = 1,
            BorderColor = DorrovikTheme.SurfaceBorder,
            Animated = true, Cursor = Cursors.Hand,
            HoverState = { FillColor = Color.FromArgb(48, 48, 54), ForeColor = DorrovikTheme.TextPrimary, BorderColor = DorrovikTheme.TextMuted }
        };
    }

    /// <summary>
    /// Rebuilds the four check rows from scratch; disposing the old rows first keeps repeated
    /// re-checks from stacking duplicate rows or window handles.
    /// </summary>
    private void RenderStatus()
    {
        while (_checksPanel.Controls.Count > 0) _checksPanel.Controls[0].Dispose();
        // Top of the current row inside `_checksPanel`. Each row uses a 28 px badge beside a title
        // at `y` and a detail line at `y + 20`, so a 50 px step leaves a gap between rows.
        int y = 0;

        AddCheckRow(y, _current.LmuPath != null,
            _current.LmuPath != null ? "LMU détecté" : "LMU introuvable",
            _current.LmuPath ?? "Recherche dans les chemins Steam classiques échouée.");
        y += 50;

        AddCheckRow(y, _current.DllExists,
            PluginDllName,
            _current.DllExists ? "Présent dans LMU\\Plugins\\" : "Manquant dans LMU\\Plugins\\");
        y += 50;

        AddCheckRow(y, _current.JsonExists,
            CustomPluginVarsFile,
            _current.JsonExists ? "Fichier de configuration présent" : "Fichier manquant");
        y += 50;

        // Only the flag from the diagnostic is tested here; the detail text just states the
        // expected mask value.
        AddCheckRow(y, _current.JsonValid,
            "Buffers Scoring + Telemetry",
            _current.JsonValid ? "UnsubscribedBuffersMask = 160 (correct)" : "UnsubscribedBuffersMask doit être 160");

        // The hint's text and colour both follow `IsFullyConfigured`, so a fully passing
        // diagnostic shows the success message in green-state colour and anything else prompts for
        // the install.
        _hint.Text = _current.IsFullyConfigured
            ? "Configuration OK — vous pouvez fermer cette fenêtre."
            : "Cliquez « Installer le plugin » pour corriger automatiquement.";
        _hint.ForeColor = _current.IsFullyConfigured ? DorrovikTheme.Success : DorrovikTheme.Warning;

        // Install needs a detected LMU path to write into, and there is nothing to do once fully
        // configured. For example, a found path with a missing DLL enables it, while no path at
        // all disables it.
        _installBtn.Enabled = _current.LmuPath != null && !_current.IsFullyConfigured;
    }

    /// <summary>
    /// Adds one row at vertical offset `y`: a coloured round badge holding a check or cross, a bold
    /// title, and a muted detail line underneath, all placed absolutely inside `_checksPanel`.
    /// </summary>
    private void AddCheckRow(int y, bool ok, string title, string detail)
    {
        // A corner radius of 14 is half the 28 px side, which makes the badge render as a circle.
        var badge = new Guna2Panel
        {
            Location = new Point(0, y), Size = new Size(28, 28),
            FillColor = ok ? DorrovikTheme.Success : DorrovikTheme.Error,
            BorderRadius = 14, BorderThickness = 0
        };
        var icon = new Label
        {
            Text = ok ? "✓" : "✗",
            Font = new Font("Segoe UI", 12F, FontStyle.Bold),
            ForeColor = Color.White, BackColor = Color.Transparent,
            AutoSize = false, TextAlign = ContentAlignment.MiddleCenter,
            Dock = DockStyle.Fill
        };
        badge.Controls.Add(icon);
        _checksPanel.Controls.Add(badge);

        var titleLabel = new Label
        {
            Text = title,
            Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(490, 18), Location = new Point(40, y)
        };
        _checksPanel.Controls.Add(titleLabel);

        var detailLabel = new Label
        {
            Text = detail,
            Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(490, 18), Location = new Point(40, y + 20),
            TextAlign = ContentAlignment.TopLeft
        };
        _checksPanel.Controls.Add(detailLabel);
    }

    /// <summary>
    /// Installs into the current LMU path, reports the outcome in a message box, and on success
    /// re-checks. Only the three listed exception types are handled here.
    /// </summary>
    private void OnInstall(object? sender, EventArgs e)
    {
        if (_current.LmuPath == null) return;
        try
        {
            InstallPlugin(_current.LmuPath);
            MessageBox.Show(this, "Plugin installé avec succès.\nRedémarrez LMU si le jeu est ouvert.",
                "Installation terminée", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // The re-check can close this form with `DialogResult.OK` if the install left
            // everything configured.
            Recheck();
        }
        catch (UnauthorizedAccessException)
        {
            // Permission failures are only shown to the user, not logged, unlike the two cases
            // below.
            MessageBox.Show(this, "Permission refusée.\nLancez le connecteur en mode administrateur ou copiez le plugin manuellement.",
                "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (IOException ex)
        {
            Log.Error(ex, "Plugin install IO failed.");
            MessageBox.Show(this, $"Échec d'écriture: {ex.Message}", "Erreur",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (InvalidOperationException ex)
        {
            Log.Error(ex, "Plugin install logic failed.");
            MessageBox.Show(this, $"Erreur interne: {ex.Message}", "Erreur",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void Recheck()
    {
        // Runs a fresh diagnostic rather than reusing the old path, so rows reflect the disk as it
        // is now.
        _current = LmuInstallDetector.RunDiagnostic();
        RenderStatus();
        if (_current.IsFullyConfigured)
        {
            // Setting `DialogResult` before `Close` tells the caller that configuration succeeded
            // rather than being ignored.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

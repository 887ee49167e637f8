using System.Diagnostics;
using Guna.UI2.WinForms;
using Serilog;

namespace GardaBex.App;

/// <summary>
/// Result window of <see cref="DeepDiagnostic"/>: one row per check, a verdict, the repair that
/// verdict calls for, and Re-check / Send report / Close. Send report closes with
/// <see cref="DialogResult.Yes"/> (the caller then asks for a description and posts the report);
/// Close gives <see cref="DialogResult.No"/>.
/// </summary>
internal sealed class DeepDiagnosticForm : Form
{
    private const int RowHeight = 44;

    private LmuInstallDetector.DiagnosticResult _install;
    private DeepDiagnostic.Result _deep;
    private bool _gameRunning;
    private bool _mmfPresent;
    private DeepDiagnostic.Verdict _verdict;

    private readonly Panel _rows;
    private readonly Label _verdictLabel;
    private readonly Guna2Button _actionBtn;

    public DeepDiagnosticForm(LmuInstallDetector.DiagnosticResult install, DeepDiagnostic.Result deep, bool gameRunning, bool mmfPresent)
    {
        _install = install;
        _deep = deep;
        _gameRunning = gameRunning;
        _mmfPresent = mmfPresent;

        Text = "GardaBex — " + Lang.Get("deepdiag_title");
        ClientSize = new Size(640, 690);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        Icon = AppIcon.Instance;
        BackColor = DorrovikTheme.Background;
        ForeColor = DorrovikTheme.TextPrimary;
        Font = DorrovikTheme.BodyFont;

        Controls.Add(new Guna2Panel { Location = new Point(0, 0), Size = new Size(ClientSize.Width, 3), FillColor = DorrovikTheme.Accent });
        Controls.Add(new Guna2CirclePictureBox
        {
            Size = new Size(48, 48), Location = new Point(20, 20),
            SizeMode = PictureBoxSizeMode.Zoom, Image = AppIcon.Instance?.ToBitmap(),
        });
        Controls.Add(new Label
        {
            Text = Lang.Get("deepdiag_title"), Font = DorrovikTheme.TitleFont,
            ForeColor = DorrovikTheme.TextPrimary, BackColor = DorrovikTheme.Background,
            AutoSize = true, Location = new Point(80, 22),
        });
        Controls.Add(new Label
        {
            Text = Lang.Get("deepdiag_subtitle"), Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted, BackColor = DorrovikTheme.Background,
            AutoSize = true, Location = new Point(82, 50),
        });
        Controls.Add(new Guna2Panel { Location = new Point(20, 80), Size = new Size(600, 1), FillColor = DorrovikTheme.Divider });

        _rows = new Panel { Location = new Point(20, 92), Size = new Size(600, RowHeight * 10), BackColor = DorrovikTheme.Background };
        Controls.Add(_rows);

        _verdictLabel = new Label
        {
            Location = new Point(20, 92 + RowHeight * 10 + 6), Size = new Size(600, 86),
            Font = new Font("Segoe UI", 9.5F, FontStyle.Bold), BackColor = DorrovikTheme.Surface,
            Padding = new Padding(8), TextAlign = ContentAlignment.MiddleLeft,
        };
        Controls.Add(_verdictLabel);

        var y = ClientSize.Height - 52;
        _actionBtn = MakeButton(string.Empty, 20, y, 180, primary: true);
        _actionBtn.Click += OnAction;
        Controls.Add(_actionBtn);

        var recheck = MakeButton(Lang.Get("deepdiag_btn_recheck"), 210, y, 120, primary: false);
        recheck.Click += (_, _) => Recheck();
        Controls.Add(recheck);

        var send = MakeButton(Lang.Get("deepdiag_btn_send"), 340, y, 150, primary: false);
        send.DialogResult = DialogResult.Yes;
        Controls.Add(send);

        var close = MakeButton(Lang.Get("deepdiag_btn_close"), 500, y, 120, primary: false);
        close.DialogResult = DialogResult.No;
        Controls.Add(close);
        CancelButton = close;

        Render();
    }

    private static Guna2Button MakeButton(string text, int x, int y, int width, bool primary)
    {
        var btn = new Guna2Button
        {
            Text = text, Location = new Point(x, y), Size = new Size(width, 36),
            Font = new Font("Segoe UI", 9F, primary ? FontStyle.Bold : FontStyle.Regular),
            ForeColor = primary ? Color.White : DorrovikTheme.TextPrimary,
            FillColor = primary ? DorrovikTheme.Accent : DorrovikTheme.Surface,
            BorderRadius = 8, BorderThickness = primary ? 0 : 1, BorderColor = DorrovikTheme.SurfaceBorder,
            Animated = true, Cursor = Cursors.Hand,
        };
        btn.HoverState.FillColor = primary ? Color.FromArgb(220, 25, 58) : Color.FromArgb(48, 48, 54);
        btn.HoverState.ForeColor = primary ? Color.White : DorrovikTheme.TextPrimary;
        return btn;
    }

    /// <summary>Rows and verdict from the current readings; the action button follows the verdict.</summary>
    private void Render()
    {
        _rows.Controls.Clear();
        var d = _deep;
        int y = 0;
        void Row(bool? ok, string title, string detail)
        {
            AddRow(y, ok, title, detail);
            y += RowHeight;
        }

        Row(d.LmuPath is not null, Lang.Get("deepdiag_row_path"), d.LmuPath ?? Lang.Get("deepdiag_row_path_missing"));
        Row(d.DllExists && !d.DllBlocked, LmuInstallDetector.PluginDllName,
            !d.DllExists ? Lang.Get("deepdiag_row_dll_missing") : d.DllBlocked ? Lang.Get("deepdiag_row_dll_blocked") : d.DllPath!);
        bool jsonOk = _install.JsonValid && d.JsonEncodingProblem is null;
        Row(jsonOk, "CustomPluginVariables.JSON", Lang.Get(jsonOk ? "deepdiag_row_json_ok" : "deepdiag_row_json_bad")
            + (d.JsonEncodingProblem is null ? string.Empty : " (" + d.JsonEncodingProblem + ")"));
        Row(_gameRunning, Lang.Get("deepdiag_row_running"),
            !_gameRunning ? Lang.Get("deepdiag_row_running_no") : d.RunningExeDir ?? Lang.Get("deepdiag_row_running_unknown"));
        if (d.RunningExeDir is not null && d.LmuPath is not null)
            Row(d.SameDir, Lang.Get("deepdiag_row_samedir"), d.SameDir
                ? Lang.Get("deepdiag_row_samedir_ok")
                : Lang.Get("deepdiag_row_samedir_bad", d.RunningExeDir, d.LmuPath));
        if (_gameRunning)
            Row(d.PluginModuleLoaded || _mmfPresent ? true : d.ModulesInspected > 0 ? false : null, Lang.Get("deepdiag_row_mods"),
                d.PluginModuleLoaded ? LmuInstallDetector.PluginDllName
                : _mmfPresent ? Lang.Get("deepdiag_row_mods_via_mmf")
                : d.ModulesInspected > 0 ? Lang.Get("deepdiag_row_mods_none", d.ModulesInspected)
                : Lang.Get("deepdiag_row_mods_unknown"));
        Row(_mmfPresent, Lang.Get("deepdiag_row_mmf"), Lang.Get(_mmfPresent ? "deepdiag_row_mmf_ok" : "deepdiag_row_mmf_no"));
        if (d.Duplicates.Count > 0)
            Row(false, Lang.Get("deepdiag_row_dupes"), string.Join(", ", d.Duplicates.Select(Path.GetFileName)));
        Row(d.VcRuntimePresent, Lang.Get("deepdiag_row_vcrt"),
            Lang.Get(d.VcRuntimePresent ? "deepdiag_row_vcrt_ok" : "deepdiag_row_vcrt_missing"));

        _verdict = DeepDiagnostic.Decide(_install, d, _gameRunning, _mmfPresent);
        (_verdictLabel.Text, var action) = _verdict switch
        {
            DeepDiagnostic.Verdict.AllGood => (Lang.Get("deepdiag_verdict_allgood"), null),
            DeepDiagnostic.Verdict.Install => (Lang.Get("deepdiag_verdict_install"), "deepdiag_btn_install"),
            DeepDiagnostic.Verdict.Blocked => (Lang.Get("deepdiag_verdict_blocked"), "deepdiag_btn_unblock"),
            DeepDiagnostic.Verdict.Json => (Lang.Get("deepdiag_verdict_json", d.JsonEncodingProblem ?? "?"), "deepdiag_btn_fixjson"),
            DeepDiagnostic.Verdict.Double => (Lang.Get("deepdiag_verdict_double", d.RunningExeDir ?? "?", d.LmuPath ?? "?"), "deepdiag_btn_repair"),
            DeepDiagnostic.Verdict.Vcrt => (Lang.Get("deepdiag_verdict_vcrt"), "deepdiag_btn_vcrt"),
            DeepDiagnostic.Verdict.Dupes => (Lang.Get("deepdiag_verdict_dupes"), "deepdiag_btn_dupes"),
            DeepDiagnostic.Verdict.Launch => (Lang.Get("deepdiag_verdict_launch"), null),
            DeepDiagnostic.Verdict.NoPlugins => (Lang.Get("deepdiag_verdict_noplugins", d.ModulesInspected), null),
            _ => (Lang.Get("deepdiag_verdict_ontrack"), (string?)null),
        };
        _verdictLabel.ForeColor = _verdict == DeepDiagnostic.Verdict.AllGood ? DorrovikTheme.Success
            : _verdict is DeepDiagnostic.Verdict.Launch or DeepDiagnostic.Verdict.OnTrack ? DorrovikTheme.TextPrimary
            : DorrovikTheme.Warning;
        _actionBtn.Visible = action is not null;
        if (action is not null) _actionBtn.Text = Lang.Get(action);
    }

    /// <summary>Row mark: true ✓ (green), false ✗ (red), null ? (amber, not verifiable).</summary>
    private void AddRow(int y, bool? ok, string title, string detail)
    {
        var badge = new Guna2Panel
        {
            Location = new Point(0, y + 2), Size = new Size(26, 26), BorderRadius = 13,
            FillColor = ok is true ? DorrovikTheme.Success : ok is false ? DorrovikTheme.Error : DorrovikTheme.Warning,
        };
        badge.Controls.Add(new Label
        {
            Text = ok is true ? "✓" : ok is false ? "✗" : "?",
            Font = new Font("Segoe UI", 11F, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.Transparent,
            AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill,
        });
        _rows.Controls.Add(badge);
        _rows.Controls.Add(new Label
        {
            Text = title, Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary, BackColor = DorrovikTheme.Background,
            AutoSize = false, AutoEllipsis = true, Size = new Size(560, 18), Location = new Point(38, y),
        });
        _rows.Controls.Add(new Label
        {
            Text = detail, Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted, BackColor = DorrovikTheme.Background,
            AutoSize = false, AutoEllipsis = true, Size = new Size(560, 18), Location = new Point(38, y + 19),
        });
    }

    private void OnAction(object? sender, EventArgs e)
    {
        try
        {
            switch (_verdict)
            {
                case DeepDiagnostic.Verdict.Install when _install.LmuPath is not null:
                    LmuInstallDetector.InstallPlugin(_install.LmuPath);
                    break;
                case DeepDiagnostic.Verdict.Blocked:
                    DeepDiagnostic.Unblock(_deep);
                    break;
                case DeepDiagnostic.Verdict.Json:
                    DeepDiagnostic.FixJsonEncoding(_deep);
                    break;
                case DeepDiagnostic.Verdict.Double:
                    DeepDiagnostic.RepairDoubleInstall(_deep);
                    break;
                case DeepDiagnostic.Verdict.Dupes:
                    DeepDiagnostic.RemoveDuplicates(_deep);
                    break;
                case DeepDiagnostic.Verdict.Vcrt:
                    if (!DeepDiagnostic.InstallVcRuntime(_deep.LmuPath))
                    {
                        try { Process.Start(new ProcessStartInfo(DeepDiagnostic.VcRedistDownloadPage) { UseShellExecute = true }); }
                        catch (System.ComponentModel.Win32Exception) { }
                        DorrovikPopup.Show(this, Lang.Get("deepdiag_repair_fail_title"), Lang.Get("deepdiag_vcrt_manual"), DorrovikPopup.Kind.Warning);
                        Recheck();
                        return;
                    }
                    break;
                default:
                    return;
            }
            DorrovikPopup.Show(this, Lang.Get("deepdiag_repair_done_title"), Lang.Get("deepdiag_repair_done_body"), DorrovikPopup.Kind.Info);
        }
        catch (UnauthorizedAccessException ex)
        {
            Log.Warning(ex, "Diagnostic : réparation {Verdict} refusée.", _verdict);
            DorrovikPopup.Show(this, Lang.Get("deepdiag_repair_fail_title"), Lang.Get("deepdiag_repair_fail_admin"), DorrovikPopup.Kind.Error);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException)
        {
            Log.Warning(ex, "Diagnostic : réparation {Verdict} en échec.", _verdict);
            DorrovikPopup.Show(this, Lang.Get("deepdiag_repair_fail_title"), ex.Message, DorrovikPopup.Kind.Error);
        }
        Recheck();
    }

    /// <summary>Runs every check again, the same way the main window does before opening this.</summary>
    private void Recheck()
    {
        _install = LmuInstallDetector.RunDiagnostic();
        _deep = DeepDiagnostic.Run(_install.LmuPath);
        _gameRunning = _deep.GameRunning || DiagnosticReportBuilder.IsLmuProcessRunning();
        _mmfPresent = DiagnosticReportBuilder.MmfExists("$rFactor2SMMP_Scoring$");
        Render();
    }
}

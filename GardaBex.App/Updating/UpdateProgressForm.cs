/*
 * Fixed-size modal-style window showing a version heading, a byte-count label and a 0–100 progress
 * bar. Callers push UpdateDownloadProgress values through UpdateProgress, which may come from any
 * thread.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace GardaBex.App.Updating;

/// <summary>
/// Bare-bones progress dialog shown while <see cref="UpdateFlow"/> downloads the
/// installer. Closing is disabled — the user can't dismiss it mid-download.
/// </summary>
internal sealed class UpdateProgressForm : Form
{
    private readonly Label _label;
    private readonly ProgressBar _bar;

    public UpdateProgressForm(string version)
    {
        Text = "GardaBex — Update";
        Size = new Size(460, 140);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        // Removing the control box hides the close button, so the window only closes from code.
        ControlBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Icon = AppIcon.Instance;

        Controls.Add(new Label
        {
            Text = "Downloading version " + version + "…",
            Left = 20,
            Top = 16,
            Width = 400,
            Font = new Font("Segoe UI", 10F, FontStyle.Bold),
        });

        _label = new Label { Text = "Starting…", Left = 20, Top = 50, Width = 400 };
        Controls.Add(_label);

        _bar = new ProgressBar
        {
            Left = 20,
            Top = 75,
            Width = 400,
            Height = 20,
            Minimum = 0,
            Maximum = 100,
        };
        Controls.Add(_bar);
    }

    public void UpdateProgress(UpdateDownloadProgress p)
    {
        // Before the handle exists or after disposal, BeginInvoke would throw, so those updates
        // are dropped.
        if (!IsHandleCreated || IsDisposed)
        {
            return;
        }

        // Marshals onto the UI thread, because progress reports may arrive from the download's
        // thread and controls must only be touched on their own thread.
        BeginInvoke(new Action(() =>
        {
            _bar.Value = p.Percentage;
            // Integer division truncates to whole mebibytes, e.g. 5,500,000 of 12,000,000 bytes
            // shows "5 MB / 11 MB (45%)".
            _label.Text = FormattableString.Invariant(
                $"{p.BytesReceived / 1024 / 1024} MB / {p.TotalBytes / 1024 / 1024} MB ({p.Percentage}%)");
        }));
    }
}

using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using GardaBex.App.Branding;

namespace GardaBex.App.Updating;

/// <summary>
/// Modal progress dialog shown while the launcher is downloading a pending
/// update from the DORROVIK server. Pure UX — the launcher streams bytes and
/// updates the progress bar via <see cref="UpdateProgress"/> calls dispatched
/// onto the WinForms thread.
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
        // With no control box the user cannot close the dialog mid-download; closing it is left to
        // the caller.
        ControlBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Icon = AppIcon.Instance;

        var heading = new Label
        {
            Text = $"Downloading version {version}…",
            Left = 20, Top = 16, Width = 400,
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
        };
        Controls.Add(heading);

        _label = new Label { Text = "Starting…", Left = 20, Top = 50, Width = 400 };
        Controls.Add(_label);

        _bar = new ProgressBar { Left = 20, Top = 75, Width = 400, Height = 20, Minimum = 0, Maximum = 100 };
        Controls.Add(_bar);
    }

    /// <summary>Push progress to the UI. Safe to call from any thread —
    /// BeginInvoke schedules onto the WinForms message loop.</summary>
    public void UpdateProgress(UpdateDownloadProgress p)
    {
        // Without a window handle BeginInvoke would throw, so progress reported before the form is
        // shown or after it closes is dropped rather than queued.
        if (!IsHandleCreated || IsDisposed) return;
        BeginInvoke(() =>
        {
            // ProgressBar.Value throws outside Minimum..Maximum, so Percentage must stay within
            // 0–100.
            _bar.Value = p.Percentage;
            // Integer division floors to whole megabytes, e.g. 5,767,168 bytes shows as 5 MB, and
            // anything under 1 MiB shows as 0 MB.
            _label.Text = string.Create(CultureInfo.InvariantCulture, $"{p.BytesReceived / 1024 / 1024} MB / {p.TotalBytes / 1024 / 1024} MB ({p.Percentage}%)");
        });
    }
}

/*
 * Shows a modal dialog that captures a single steering-wheel button as the push-to-talk binding.
 * The constructor subscribes to the input service's ButtonPressed event and removes that
 * subscription when the form closes. Presses that arrive off the UI thread are re-posted to it
 * before any state changes. A _captured flag decides whether a press is taken: it starts true when
 * a binding already exists, and only Re-binder clears it. ResultTalk returns _talkBinding as it
 * stands, whichever button closed the dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GardaBex.App.Input;

/// <summary>
/// Fenêtre modale de capture du bouton volant pour Direction de Course.
/// PTT uniquement : l'utilisateur MAINTIENT le bouton pour parler,
/// relâche pour envoyer.
/// </summary>
internal sealed class DcBindingWizardForm : Form
{
    private readonly WheelInputService _input;
    private readonly Label _instructionLbl;
    private readonly Label _capturedTalkLbl;
    private readonly Button _okBtn;
    private readonly Button _cancelBtn;
    private readonly Button _retryTalkBtn;

    /// <summary>
    /// Starts as the binding passed in and is replaced only by a press accepted in OnButtonPressed.
    /// </summary>
    private WheelInputService.DeviceButton? _talkBinding;

    /// <summary>
    /// While true, presses are ignored. It is written only on the UI thread, because
    /// OnButtonPressed marshals itself there first.
    /// </summary>
    private bool _captured;

    public WheelInputService.DeviceButton? ResultTalk => _talkBinding;

    public DcBindingWizardForm(
        WheelInputService input,
        WheelInputService.DeviceButton? currentTalk)
    {
        _input = input;
        _talkBinding = currentTalk;
        // An existing binding counts as captured, so a stray press while the dialog opens cannot
        // overwrite it until the user clicks Re-binder.
        _captured = currentTalk != null;

        Text = "Configurer le bouton volant — Radio Voix (Push-To-Talk)";
        Size = new Size(580, 320);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        BackColor = Color.FromArgb(20, 20, 24);
        ForeColor = Color.White;
        Font = new Font("Segoe UI", 9f);

        _instructionLbl = new Label
        {
            Location = new Point(20, 20),
            Size = new Size(530, 65),
            Text = _captured
                ? "✓ Bouton déjà bindé. Tu peux le re-binder ou cliquer OK pour conserver."
                : "▶ Pressez le bouton de votre volant qui servira à PARLER À LA DIRECTION DE COURSE (maintenu = enregistre, relâché = envoie).",
            ForeColor = _captured
                ? Color.FromArgb(250, 204, 21)
                : Color.FromArgb(248, 34, 64),
            Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
        };
        Controls.Add(_instructionLbl);

        // Ligne TALK
        var talkLbl = new Label
        {
            Location = new Point(20, 105),
            Size = new Size(110, 26),
            Text = "🎤 TALK :",
            Font = new Font("Segoe UI", 11f, FontStyle.Bold),
            ForeColor = Color.FromArgb(248, 34, 64),
        };
        Controls.Add(talkLbl);

        _capturedTalkLbl = new Label
        {
            Location = new Point(140, 105),
            Size = new Size(310, 26),
            Text = FormatBinding(currentTalk, null) ?? "(aucun)",
            Font = new Font("Consolas", 10.5f),
        };
        Controls.Add(_capturedTalkLbl);

        var retryTalk = new Button
        {
            Location = new Point(455, 103),
            Size = new Size(95, 28),
            Text = "Re-binder",
            FlatStyle = FlatStyle.Flat,
        };
        retryTalk.FlatAppearance.BorderColor = Color.FromArgb(80, 80, 90);
        retryTalk.Click += (_, _) =>
        {
            // Only the flag is cleared: _talkBinding and its label keep the old value, so clicking
            // OK before pressing a button keeps the previous binding.
            _captured = false;
            _instructionLbl.Text = "▶ Pressez le bouton de votre volant maintenant…";
            _instructionLbl.ForeColor = Color.FromArgb(248, 34, 64);
        };
        _retryTalkBtn = retryTalk;
        Controls.Add(retryTalk);

        // Aide
        var helpLbl = new Label
        {
            Location = new Point(20, 150),
            Size = new Size(530, 80),
            Text = "Astuce : choisis un bouton accessible sans lâcher le volant et que tu n'utilises pas en course.\n\n" +
                   "Comment ça marche en course :\n" +
                   "1) Tu MAINTIENS le bouton → le micro s'allume, ta voix est capturée\n" +
                   "2) Tu PARLES (max 10 secondes)\n" +
                   "3) Tu RELÂCHES → ton message est envoyé direct à la direction de course",
            ForeColor = Color.FromArgb(150, 150, 160),
            Font = new Font("Segoe UI", 8.5f),
        };
        Controls.Add(helpLbl);

        var ok = new Button
        {
            Location = new Point(340, 240),
            Size = new Size(100, 32),
            Text = "OK",
            DialogResult = DialogResult.OK,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(248, 34, 64),
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
        };
        _okBtn = ok;
        Controls.Add(ok);

        var cancel = new Button
        {
            Location = new Point(450, 240),
            Size = new Size(100, 32),
            Text = "Annuler",
            DialogResult = DialogResult.Cancel,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(60, 60, 70),
            ForeColor = Color.White,
        };
        _cancelBtn = cancel;
        Controls.Add(cancel);

        // Enter and Escape trigger OK and Cancel, and each closes the dialog through its
        // DialogResult.
        AcceptButton = _okBtn;
        CancelButton = _cancelBtn;

        _input.ButtonPressed += OnButtonPressed;
        // Unsubscribing on close stops later wheel presses from reaching a closed form through the
        // service's event.
        FormClosed += (_, _) => _input.ButtonPressed -= OnButtonPressed;
    }

    /// <summary>
    /// Capture automatique du premier bouton pressé après l'ouverture du screen.
    /// On s'assure de rester sur le thread UI via BeginInvoke.
    /// </summary>
    private void OnButtonPressed(object? sender, (WheelInputService.DeviceButton Binding, string DeviceName) e)
    {
        // WheelInputService raises ButtonPressed from its polling thread. BeginInvoke queues the
        // same call on the UI thread and returns at once, so the flag test and the label writes
        // never race across threads.
        if (InvokeRequired) { BeginInvoke(() => OnButtonPressed(sender, e)); return; }
        if (_captured) return; // 1er bouton gagne, on ignore les suivants

        _talkBinding = e.Binding;
        _capturedTalkLbl.Text = FormatBinding(e.Binding, e.DeviceName) ?? "?";
        _captured = true;
        _instructionLbl.Text = "✓ Bouton enregistré. Clique OK pour valider, ou Re-binder pour changer.";
        _instructionLbl.ForeColor = Color.FromArgb(34, 197, 94);
    }

    /// <summary>
    /// Returns null for no binding so each caller picks its own placeholder. With no device name,
    /// the "N" format gives 32 hex digits without hyphens and the first 8 are kept. The zero-based
    /// ButtonIndex is shown one-based, so index 0 reads "Bouton #1".
    /// </summary>
    private static string? FormatBinding(WheelInputService.DeviceButton? b, string? deviceName)
    {
        if (b == null) return null;
        string name = string.IsNullOrEmpty(deviceName)
            ? b.DeviceGuid.ToString("N")[..8]
            : deviceName;
        return $"{name} — Bouton #{b.ButtonIndex + 1}";
    }
}

/*
 * Shows a sign-in dialog that first runs a startup version check, then lets the user pick a
 * language and log in against one fixed API address. The constructor builds every control at
 * absolute positions, disables the login button and defers the version check to the Shown event. A
 * mandatory update hides the form and, if resolved, closes it with Cancel. Both the language flags
 * and the login handler replace UpdatedConfig through record with-expressions and save it through
 * ProtectedConfigStore, so a language choice persists even when login is cancelled. A successful
 * login stores the encrypted API key and pilot identity, sets DialogResult.OK and closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Guna.UI2.WinForms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GardaBex.Api;
using GardaBex.App.Updating;

namespace GardaBex.App;

/// <summary>
/// First-launch dialog + sign-in form. Flat dark-red design — the same tokens
/// the dashboard uses (<see cref="DorrovikTheme" />) so the app feels like one product.
/// The caller runs it with Application.Run (it hides itself during a mandatory update) and
/// reads <see cref="DialogResult.OK"/> once it closes.
/// On success <see cref="UpdatedConfig"/> holds the new encrypted config.
/// </summary>
internal sealed class LoginForm : Form
{
    /// <summary>
    /// Each entry pairs the language tag stored in the config with the country code used to fetch
    /// its flag image and the name shown in the tooltip and hint. English uses "gb" because the
    /// flag is fetched by country code, not by language tag. Array order is the left-to-right order
    /// of the flag row.
    /// </summary>
    private static readonly (string Tag, string CountryCode, string DisplayName)[] _languages =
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

    /// <summary>
    /// One base address serves the version check, the update flow and the login client, and it is
    /// written into the config on a successful login.
    /// </summary>
    private const string ApiUrlConstant = "https://www.racehub.example/api";

    private readonly Guna2TextBox _pilotName;
    private readonly Guna2TextBox _password;
    private readonly Guna2Button _login;
    private readonly Label _error;
    /// <summary>
    /// Assigned in BuildLanguageRow, which the constructor calls; ApplyLanguageHighlight still
    /// null-checks it before use.
    /// </summary>
    private Label _languageHint = null!;

    /// <summary>
    /// Starts as the config passed in and is only ever replaced by with-expressions, on a language
    /// click or a successful login; the caller reads it after the dialog closes.
    /// </summary>
    public PersistedConfig UpdatedConfig { get; private set; }
    /// <summary>
    /// Filled by BuildLanguageRow so that ApplyLanguageHighlight can restyle every flag without
    /// searching Controls.
    /// </summary>
    private readonly List<PictureBox> _languageFlags = [];

    public LoginForm(PersistedConfig initial)
    {
        ArgumentNullException.ThrowIfNull(initial);
        // Must be set before BuildLanguageRow runs, because that method reads
        // UpdatedConfig.Language for the initial highlight.
        UpdatedConfig = initial;

        Text = "GardaBex — Login";
        Size = new Size(540, 410);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        // Brand icon on the title bar + taskbar entry while the login
        // dialog is up.
        Icon = AppIcon.Instance;
        BackColor = DorrovikTheme.Background;
        ForeColor = DorrovikTheme.TextPrimary;
        Font = DorrovikTheme.BodyFont;

        // Size is set above this call because the stripe copies the form's Width at creation time,
        // which is 540 here.
        BuildAccentStripe();
        BuildHeader();

        // The pilot name is prefilled from the saved config, while the password always starts
        // empty. The boxes sit at y 160 and 220, and each caption is placed 18 pixels above its
        // box.
        _pilotName = BuildInput(Lang.Get("pilot_name_label"), x: 20, y: 160, initialValue: initial.PilotName, password: false);
        _password = BuildInput(Lang.Get("password_label"), x: 20, y: 220, initialValue: string.Empty, password: true);

        _error = new Label
        {
            Location = new Point(20, 272),
            Size = new Size(500, 20),
            ForeColor = DorrovikTheme.Error,
            BackColor = DorrovikTheme.Background,
            Font = DorrovikTheme.BodyFont,
            TextAlign = ContentAlignment.MiddleLeft,
            Text = string.Empty,
        };
        Controls.Add(_error);

        _login = new Guna2Button
        {
            Text = Lang.Get("login_button"),
            Location = new Point(340, 298),
            Size = new Size(180, 38),
            Font = new Font("Segoe UI", 9F, FontStyle.Bold),
            ForeColor = Color.White,
            FillColor = DorrovikTheme.Accent,
            BorderRadius = 8,
            Animated = true,
            Cursor = Cursors.Hand,
        };
        _login.HoverState.FillColor = Color.FromArgb(220, 25, 58);
        _login.HoverState.ForeColor = Color.White;
        _login.PressedColor = Color.FromArgb(190, 20, 50);
        _login.Click += OnLoginAsync;
        Controls.Add(_login);

        // Pressing Enter anywhere on the form clicks the login button, which still honours its
        // Enabled state.
        AcceptButton = _login;

        BuildLanguageRow();

        // Mandatory startup version check: before the user can log in we
        // verify this build is still supported. Grey out the form until
        // the check resolves so login cannot race a forced-logout.
        _login.Enabled = false;
        _login.Text = Lang.Get("version_check");
        // Running the check on Shown lets the form appear with the disabled button first, and Hide
        // and Close act on a window that already exists. ConfigureAwait(true) keeps every
        // continuation on the UI thread.
        Shown += async (_, _) => await RunStartupVersionCheckAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Only a Mandatory outcome changes the flow. Any other outcome, or any exception from the
    /// checker, falls through to the finally block, which re-enables the login button.
    /// </summary>
    private async Task RunStartupVersionCheckAsync()
    {
        try
        {
            var checker = new UpdateChecker(new Uri(ApiUrlConstant), GetVersion(), UpdateChannel.Stable);
            var outcome = await checker.CheckAsync(CancellationToken.None).ConfigureAwait(true);
            if (outcome is UpdateCheckResult.Mandatory)
            {
                // The form is hidden while the update flow runs and is shown again only if the
                // update does not resolve.
                Hide();
                var resolved = await UpdateFlow.RunAsync(new Uri(ApiUrlConstant), GetVersion()).ConfigureAwait(true);
                if (resolved)
                {
                    // Cancel rather than OK tells the caller that no login took place, and
                    // UpdatedConfig stays as passed in.
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
                else
                {
                    _error.Text = Lang.Get("version_unsupported");
                    // The form reappears with the error text. The return below still runs the
                    // finally block, so the login button becomes usable again.
                    Show();
                }
                return;
            }
        }
        catch
        {
            // best-effort — never block login on a check failure
        }
        finally
        {
            _login.Enabled = true;
            _login.Text = Lang.Get("login_button");
        }
    }

    private void BuildLanguageRow()
    {
        Controls.Add(new Label
        {
            Text = Lang.Get("language_section"),
            Font = DorrovikTheme.CardCaptionFont,
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(20, 304),
        });

        // Each flag advances offsetX by 30 pixels. The ten flags start at x 20, 50 and so on up to
        // 290, so the last one ends at 316, left of the login button at 340.
        const int flagWidth = 26;
        const int flagHeight = 18;
        const int spacing = 4;
        int offsetX = 20;
        foreach (var (tag, countryCode, displayName) in _languages)
        {
            var flag = new PictureBox
            {
                Size = new Size(flagWidth, flagHeight),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = DorrovikTheme.Background,
                Location = new Point(offsetX, 322),
                Cursor = Cursors.Hand,
                Tag = tag,
                BorderStyle = BorderStyle.FixedSingle,
            };
            new ToolTip().SetToolTip(flag, displayName);
            flag.Click += OnLanguageClick;
            Controls.Add(flag);
            _languageFlags.Add(flag);
            // The discarded task lets the form build without waiting for downloads; LoadFlagAsync
            // catches its own failures, so the task cannot end faulted.
            _ = LoadFlagAsync(flag, countryCode);
            offsetX += flagWidth + spacing;
        }

        _languageHint = new Label
        {
            Text = string.Empty,
            Font = DorrovikTheme.VersionFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(20, 346),
        };
        Controls.Add(_languageHint);

        // Highlights the saved language only after the hint label exists, so the hint text is
        // filled on first display.
        ApplyLanguageHighlight(UpdatedConfig.Language);
    }

    private void OnLanguageClick(object? sender, EventArgs e)
    {
        // Ignores any sender other than a flag whose Tag holds the language string set in
        // BuildLanguageRow.
        if (sender is not PictureBox flag || flag.Tag is not string tag) return;

        UpdatedConfig = UpdatedConfig with { Language = tag };

        // Persist immediately so the next launch (even if the user cancels login) uses it.
        try { ProtectedConfigStore.Save(UpdatedConfig); } catch { /* DPAPI may be unavailable */ }

        ApplyLanguageHighlight(tag);
    }

    /// <summary>
    /// The active flag gets 2 pixels of padding and the accent back colour, so the accent shows as
    /// a frame around the zoomed image. The comparison ignores case, so a saved "FR" still matches
    /// "fr".
    /// </summary>
    private void ApplyLanguageHighlight(string activeLang)
    {
        foreach (var flag in _languageFlags)
        {
            bool active = string.Equals(flag.Tag as string, activeLang, StringComparison.OrdinalIgnoreCase);
            flag.BorderStyle = BorderStyle.FixedSingle;
            flag.Padding = new Padding(active ? 2 : 0);
            flag.BackColor = active ? DorrovikTheme.Accent : DorrovikTheme.Background;
        }

        if (_languageHint is not null)
        {
            // Array.Find returns the default tuple when nothing matches. An unknown saved tag such
            // as "sv" therefore yields a null displayName and an empty hint rather than an
            // exception.
            var (_, _, displayName) = Array.Find(_languages, l => string.Equals(l.Tag, activeLang, StringComparison.OrdinalIgnoreCase));
            _languageHint.Text = string.IsNullOrEmpty(displayName) ? string.Empty : Lang.Get("language_active", displayName);
        }
    }

    /// <summary>
    /// Each call uses its own HttpClient with a 5-second timeout. Any failure leaves the flag as an
    /// empty box with a border and background.
    /// </summary>
    private static async Task LoadFlagAsync(PictureBox target, string countryCode)
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            var url = $"https://flagcdn.com/w40/{countryCode}.png";
            // With ConfigureAwait(false), the rest of the method may run on a pool thread, which
            // is why the image is handed to the control through BeginInvoke.
            var bytes = await http.GetByteArrayAsync(url).ConfigureAwait(false);
            // GDI+ reads an image from its stream for as long as it lives, so a Bitmap copy is kept.
            using var ms = new MemoryStream(bytes);
            using var src = Image.FromStream(ms);
            var img = new Bitmap(src);

            // BeginInvoke needs a window handle, so a flag that is already disposed, or has no
            // handle yet when the download ends, simply gets no image.
            if (target.IsDisposed || !target.IsHandleCreated) return;
            target.BeginInvoke(() =>
            {
                // Disposal is checked again here because the form can close between queuing this
                // delegate and running it.
                if (!target.IsDisposed) target.Image = img;
            });
        }
        catch
        {
            // CDN unreachable — flag stays as a plain colored border. No need to surface this to the user.
        }
    }

    private void BuildAccentStripe()
    {
        var stripe = new Guna2Panel
        {
            Location = new Point(0, 0),
            Size = new Size(Width, 3),
            FillColor = DorrovikTheme.Accent,
        };
        Controls.Add(stripe);
    }

    private void BuildHeader()
    {
        var logo = new Guna2CirclePictureBox
        {
            Size = new Size(56, 56),
            Location = new Point(20, 24),
            SizeMode = PictureBoxSizeMode.Zoom,
            Image = AppIcon.Instance?.ToBitmap(),
        };
        Controls.Add(logo);

        Controls.Add(new Label
        {
            Text = "GARDABEX",
            Font = new Font("Segoe UI", 16F, FontStyle.Bold),
            ForeColor = DorrovikTheme.TextPrimary,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(88, 28),
        });
        Controls.Add(new Label
        {
            Text = Lang.Get("sign_in_subtitle"),
            Font = DorrovikTheme.SubtitleFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(90, 58),
        });

        var divider = new Guna2Panel
        {
            Location = new Point(20, 104),
            Size = new Size(500, 1),
            FillColor = DorrovikTheme.Divider,
        };
        Controls.Add(divider);

        // The 80-pixel right-aligned box ends at x 520, which lines the version up with the right
        // edge of the inputs (20 + 500).
        Controls.Add(new Label
        {
            Text = $"v{GetVersion()}",
            Font = DorrovikTheme.VersionFont,
            ForeColor = DorrovikTheme.TextMuted,
            BackColor = DorrovikTheme.Background,
            AutoSize = false,
            Size = new Size(80, 20),
            Location = new Point(440, 40),
            TextAlign = ContentAlignment.MiddleRight,
        });
    }

    /// <summary>
    /// Adds an uppercase caption 18 pixels above the input and returns the input so the constructor
    /// can keep it in a field. Both controls are added straight to the form.
    /// </summary>
    private Guna2TextBox BuildInput(string label, int x, int y, string initialValue, bool password)
    {
        Controls.Add(new Label
        {
            Text = label.ToUpperInvariant(),
            Font = DorrovikTheme.CardCaptionFont,
            ForeColor = DorrovikTheme.TextCaption,
            BackColor = DorrovikTheme.Background,
            AutoSize = true,
            Location = new Point(x, y - 18),
        });

        var input = new Guna2TextBox
        {
            Location = new Point(x, y),
            Size = new Size(500, 36),
            BorderRadius = 8,
            BorderThickness = 1,
            BorderColor = DorrovikTheme.SurfaceBorder,
            FillColor = DorrovikTheme.Surface,
            ForeColor = DorrovikTheme.TextPrimary,
            Font = DorrovikTheme.BodyFont,
            PlaceholderForeColor = DorrovikTheme.TextMuted,
            Text = initialValue,
            UseSystemPasswordChar = password,
        };
        input.FocusedState.BorderColor = DorrovikTheme.Accent;
        input.HoverState.BorderColor = DorrovikTheme.TextMuted;
        Controls.Add(input);
        return input;
    }

    /// <summary>
    /// Validates first, then disables the button for the whole call so another click or Enter
    /// cannot start a parallel login. The finally block restores the button's state and text.
    /// </summary>
    private async void OnLoginAsync(object? sender, EventArgs e)
    {
        _error.Text = string.Empty;
        var url = new Uri(ApiUrlConstant);

        // Whitespace-only text counts as missing for both fields.
        if (string.IsNullOrWhiteSpace(_pilotName.Text) || string.IsNullOrWhiteSpace(_password.Text))
        {
            _error.Text = "Pilot name and password are required.";
            return;
        }

        _login.Enabled = false;
        _login.Text = "Logging in…";

        try
        {
            // A new provider is built for each attempt and disposed when the try block ends, which
            // also disposes the login client it created.
            await using var provider = BuildLoginProvider(url);
            var client = provider.GetRequiredService<IDorrovikLoginClient>();
            // The pilot name is trimmed, but the password is sent exactly as typed.
            var result = await client.LoginAsync(_pilotName.Text.Trim(), _password.Text, CancellationToken.None)
                .ConfigureAwait(true);

            // Each LoginResult case sets its own message. Only Success saves the config and closes
            // the dialog; every other case leaves the form open for another attempt.
            switch (result)
            {
                case LoginResult.Success success:
                    PersistSuccess(url, success);
                    DialogResult = DialogResult.OK;
                    Close();
                    break;

                case LoginResult.BadCredentials:
                    _error.Text = "Invalid pilot name or password.";
                    break;

                case LoginResult.AccountPending:
                    _error.Text = "Your account is pending admin approval.";
                    break;

                case LoginResult.AccountRejected:
                    _error.Text = "Your registration has been rejected.";
                    break;

                case LoginResult.AccountSuspended suspended:
                    // The server's reason is appended only when it is non-empty, for example "Your
                    // account is suspended: spam".
                    _error.Text = string.IsNullOrEmpty(suspended.Reason)
                        ? "Your account is suspended."
                        : $"Your account is suspended: {suspended.Reason}";
                    break;

                case LoginResult.TransientFailure transient:
                    _error.Text = $"Login failed: {transient.Reason}";
                    break;

                // Covers any LoginResult subtype not matched above.
                default:
                    _error.Text = "Unexpected response.";
                    break;
            }
        }
        catch (Exception ex)
        {
            // An async void handler must not let a failure escape: it would end the program.
            _error.Text = $"Login failed: {ex.Message}";
        }
        finally
        {
            _login.Enabled = true;
            _login.Text = Lang.Get("login_button");
        }
    }

    /// <summary>
    /// Encrypts the key first. The with-expression then keeps Language and any other fields while
    /// overwriting the API URL, key and pilot identity. If encryption or Save throws, the caller's
    /// catch shows the message and the dialog stays open, because DialogResult is set only after
    /// this method returns.
    /// </summary>
    private void PersistSuccess(Uri apiUrl, LoginResult.Success success)
    {
        var encrypted = ProtectedConfigStore.EncryptApiKey(success.ApiKey);
        UpdatedConfig = UpdatedConfig with
        {
            ApiUrl = apiUrl.ToString(),
            EncryptedApiKey = encrypted,
            PilotId = success.PilotId,
            PilotName = success.PilotName,
        };
        ProtectedConfigStore.Save(UpdatedConfig);
        // The password box is cleared only after the config has been saved.
        _password.Text = string.Empty;
    }

    /// <summary>
    /// Tiny throwaway DI container holding only the login client — so the login
    /// dialog doesn't pull in the full host (no ASP.NET, no workers).
    /// </summary>
    private static ServiceProvider BuildLoginProvider(Uri apiUrl)
    {
        var services = new ServiceCollection();
        // This open generic registration makes any ILogger<T> that the login client requests
        // resolve to a no-op logger.
        services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
        services.AddDorrovikLoginClient(apiUrl, GetVersion());
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Read this build's semver from the executing assembly's InformationalVersion
    /// attribute; falls back to the assembly version, then to 3.0.0.
    /// </summary>
    private static string GetVersion()
    {
        var asm = Assembly.GetExecutingAssembly();
        var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        return info ?? asm.GetName().Version?.ToString(3) ?? "3.0.0";
    }
}

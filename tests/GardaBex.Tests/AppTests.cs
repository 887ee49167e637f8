/*
 * Exercises the desktop app's services on the test machine: protected config, translations,
 * updates and installer signatures, plugin install, diagnostics, overlay data, the game's local
 * API cut rules, auto-start, sound, wheel input, race control and position relay. Classes that
 * build their own HttpClient talk to a LoopbackServer on 127.0.0.1. Classes that accept a handler
 * get a FakeHandler that answers in memory. The static constructor sends the data folder and the
 * per-user registry store to a temporary folder before any App type reads them. Background jobs
 * are checked by polling their observable results with Until.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using GardaBex.Api.Models;
using GardaBex.App;
using GardaBex.App.Mercure;
using GardaBex.App.Updating;
using GardaBex.Overlays;
using GardaBex.Overlays.Windows;
using GardaBex.SharedMemory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;
using Xunit;

namespace GardaBex.Tests;

// All GardaBex.App jobs in one class: xunit runs a class's tests one after another, and these share
// static state (Lang.CurrentLanguage, AppPaths under a temporary data folder). The position relay
// test reads the process-wide scoring map, hence the collection.
[Collection("scoring map")]
public class AppTests
{
    /// <summary>
    /// Runs once, before the first test touches the class, so every test in it shares one temporary
    /// data folder for the whole run; nothing deletes that folder.
    /// </summary>
    static AppTests()
    {
        // AppPaths reads the user's data folder once; point it at a temporary one (Mono reads
        // XDG_DATA_HOME, Windows LOCALAPPDATA) before any App type touches it.
        var data = Path.Combine(Path.GetTempPath(), "gardabex-apptests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", data);
        // Mono keeps HKCU in files under the home folder it read at start-up (HOME set now comes too
        // late, MONO_REGISTRY_PATH moves only HKLM): its store is pointed at the data folder here.
        typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler")?
            .GetField("user_store", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, Path.Combine(data, "registry"));
    }

    /// <summary>
    /// Each call makes a new, uniquely named folder under the system temp path, so file-based tests
    /// never see each other's files; the folders are left behind.
    /// </summary>
    private static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "gardabex-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Polls a background job's result for up to 5 s.</summary>
    private static async Task Until(Func<bool> done)
    {
        // Polls every 100 ms and stops after 50 polls without failing. A job that never finishes
        // is caught by the assert that follows the wait, not here.
        for (var i = 0; i < 50 && !done(); i++) await Task.Delay(100);
    }

    // ---------- Config (ProtectedConfigStore) ----------

    [Fact]
    public void Config_is_saved_with_the_api_key_protected_and_reads_back()
    {
        // The key is protected before it goes into the config, so only the protected form is
        // saved.
        var config = new PersistedConfig
        {
            PilotName = "Ana Silva",
            EncryptedApiKey = ProtectedConfigStore.EncryptApiKey("key-7f3a"),
            WindowWidth = 900,
        };
        ProtectedConfigStore.Save(config);

        var back = ProtectedConfigStore.Load();

        // The clear-text key must not appear anywhere in the saved file.
        Assert.DoesNotContain("key-7f3a", File.ReadAllText(AppPaths.ConfigFile));
        Assert.Equal(("Ana Silva", 900), (back.PilotName, back.WindowWidth));
        // Decrypting the saved value gives back the original key, so the protection round-trips
        // through the file.
        Assert.Equal("key-7f3a", ProtectedConfigStore.DecryptApiKey(back.EncryptedApiKey));
    }

    [Fact]
    public void A_damaged_protected_key_reads_as_signed_out()
    {
        // Base64 that does not decrypt and text that is not Base64 at all both give null without
        // throwing, which the app reads as signed out.
        Assert.Null(ProtectedConfigStore.DecryptApiKey(Convert.ToBase64String(Encoding.UTF8.GetBytes("not protected"))));
        Assert.Null(ProtectedConfigStore.DecryptApiKey("%%% not base64"));
    }

    // ---------- Lang ----------

    [Fact]
    public void Language_switch_changes_texts_and_an_unknown_code_is_ignored()
    {
        // SetLanguage changes process-wide state, so the finally puts French back for the tests
        // that follow.
        try
        {
            Lang.SetLanguage("en");
            Assert.Equal("DRIVER NAME", Lang.Get("pilot_name_label"));
            // After EN and then the unknown xx, the current language must still be en: xx is
            // ignored rather than clearing or replacing the setting.
            Lang.SetLanguage("EN");
            Lang.SetLanguage("xx");
            Assert.Equal("en", Lang.CurrentLanguage);
            // The English text is returned with its symbol intact, so texts are taken as stored.
            Assert.Equal("Cuts: unreadable ⚠", Lang.Get("ctx_cuts_unknown"));
        }
        finally { Lang.SetLanguage("fr"); }
    }

    [Fact]
    public void Missing_translation_falls_back_to_french_then_to_the_key()
    {
        try
        {
            Lang.SetLanguage("de");
            // diag_dialog_title exists only in French and English.
            Assert.Equal(Lang.Translations["diag_dialog_title"]["fr"], Lang.Get("diag_dialog_title"));
            // A key with no entry in any language comes back as the key itself.
            Assert.Equal("no_such_key", Lang.Get("no_such_key"));
        }
        finally { Lang.SetLanguage("fr"); }
    }

    // ---------- Update check (UpdateChecker against a loopback server) ----------

    [Theory]
    [InlineData("3.1.0", null, "https://dl.example/GardaBex-3.1.0.exe", "UpToDate")]
    [InlineData("3.2.0", "3.0.0", "https://dl.example/GardaBex-3.2.0.exe", "UpdateAvailable")]
    [InlineData("3.2.0", "3.2.0", "https://dl.example/GardaBex-3.2.0.exe", "Mandatory")]
    [InlineData("3.2.0", null, "http://dl.example/GardaBex-3.2.0.exe", "CheckFailed")]
    public async Task Update_check_reads_the_manifest(string version, string? minRequired, string downloadUrl, string expected)
    {
        // The running version is 3.1.0. The same version gives UpToDate. 3.2.0 with a minimum of
        // 3.0.0 gives UpdateAvailable. 3.2.0 with a minimum of 3.2.0 gives Mandatory, because the
        // running version is below the minimum. A plain http download link gives CheckFailed
        // whatever the versions.
        var manifest = new JsonObject
        {
            ["success"] = true, ["enabled"] = true, ["version"] = version,
            ["download_url"] = downloadUrl, ["min_required_version"] = minRequired, ["changelog"] = "fixes",
        };
        // Only the v3 version endpoint answers with the manifest; any other path gets 404, so a
        // checker asking elsewhere would not see it.
        using var server = new LoopbackServer(path => path.EndsWith("/api/v3/version.php") ? (200, manifest.ToJsonString()) : (404, "{}"));

        // The base given is the loopback root with api appended, and the checker adds its own v3
        // path after that.
        var result = await new UpdateChecker(new Uri(server.Base, "api"), "3.1.0", UpdateChannel.Stable)
            .CheckAsync(CancellationToken.None);

        // Results are compared by type name so the InlineData rows can name the expected case as a
        // string.
        Assert.Equal(expected, result.GetType().Name);
        if (result is UpdateCheckResult.Mandatory m) Assert.Equal(("3.2.0", downloadUrl), (m.Version, m.DownloadUri.AbsoluteUri));
        // The https rule is checked on the manifest's link and gives this exact reason.
        if (result is UpdateCheckResult.CheckFailed f) Assert.Equal("Download URL must be https", f.Reason);
    }

    [Fact]
    public void Installer_signed_by_an_untrusted_key_is_refused()
    {
        var file = Path.Combine(TempDir(), "setup.exe");
        File.WriteAllBytes(file, Encoding.ASCII.GetBytes("MZ fake installer"));
        // The signed message is built from the version and the file's SHA-256, just as the updater
        // builds it for the real check.
        var message = Encoding.UTF8.GetBytes(UpdateSignature.BuildMessage("3.2.0", UpdateSignature.ComputeSha256Hex(file)));

        // A new P-256 key pair is made on every run, so the signature is well formed but comes
        // from a key the updater does not accept.
        var gen = new Org.BouncyCastle.Crypto.Generators.ECKeyPairGenerator();
        gen.Init(new Org.BouncyCastle.Crypto.Parameters.ECKeyGenerationParameters(
            Org.BouncyCastle.Asn1.Sec.SecObjectIdentifiers.SecP256r1, new Org.BouncyCastle.Security.SecureRandom()));
        var signer = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA-256withECDSA");
        signer.Init(true, gen.GenerateKeyPair().Private);
        signer.BlockUpdate(message, 0, message.Length);
        var signature = Convert.ToBase64String(signer.GenerateSignature());

        // A valid signature from the wrong key fails with the French reason for an invalid
        // signature.
        Assert.False(UpdateSignature.IsValid("3.2.0", file, signature, out var reason));
        Assert.Equal("signature invalide", reason);
        // Text that is not Base64 is refused before any key check, with a different reason meaning
        // the signature cannot be read.
        Assert.False(UpdateSignature.IsValid("3.2.0", file, "@@", out reason));
        Assert.Equal("signature illisible", reason);
    }

    [Fact]
    public void Update_attempts_keep_counting_while_an_older_beta_runs_and_clear_once_the_target_runs()
    {
        // The count is not assumed to start at one; only the increment after the ignored clear is
        // checked.
        var first = UpdateAttemptTracker.RecordAttempt("3.0.70b");
        UpdateAttemptTracker.ClearIfUpgraded("3.0.9b");   // older: 9 < 70, though "3.0.9b" sorts after "3.0.70b"
        Assert.Equal(first + 1, UpdateAttemptTracker.RecordAttempt("3.0.70b"));
        // Once the running version equals the target, the count is cleared, so the next attempt
        // for it is number 1 again.
        UpdateAttemptTracker.ClearIfUpgraded("3.0.70b");
        Assert.Equal(1, UpdateAttemptTracker.RecordAttempt("3.0.70b"));
    }

    // ---------- Plugin install (LmuInstallDetector) ----------

    [Fact]
    public void Plugin_install_copies_the_dll_and_patches_the_json_keeping_other_plugins()
    {
        var lmu = TempDir();
        var player = Directory.CreateDirectory(Path.Combine(lmu, "UserData", "player")).FullName;
        var json = Path.Combine(player, "CustomPluginVariables.json");
        // The existing file starts with a UTF-8 byte order mark. It also has a key with a leading
        // space, a line comment and a trailing comma. The install must read all of that and keep
        // the other plugin's entry as written.
        File.WriteAllText(json, "{ \"Other.dll\": { \" Enabled\": 1 }, // comment\n }", new UTF8Encoding(true));

        LmuInstallDetector.InstallPlugin(lmu);

        // The plugin DLL must be copied into the game's Plugins folder and must not be empty.
        Assert.True(new FileInfo(Path.Combine(lmu, "Plugins", "rFactor2SharedMemoryMapPlugin64.dll")).Length > 0);
        var bytes = File.ReadAllBytes(json);
        // The rewritten file must not start with 0xEF, the first byte of a UTF-8 byte order mark,
        // so it is saved without one.
        Assert.NotEqual(0xEF, bytes[0]);
        var root = JsonNode.Parse(bytes)!.AsObject();
        // The other plugin's odd key with its leading space survives unchanged, as does its value.
        Assert.Equal(1, (int)root["Other.dll"]![" Enabled"]!);
        Assert.Equal(160, (int)root["rFactor2SharedMemoryMapPlugin64.dll"]!["UnsubscribedBuffersMask"]!);
    }

    [Fact]
    public void Plugin_install_backs_up_an_unreadable_json_and_writes_a_new_one()
    {
        var lmu = TempDir();
        var player = Directory.CreateDirectory(Path.Combine(lmu, "UserData", "player")).FullName;
        File.WriteAllText(Path.Combine(player, "CustomPluginVariables.json"), "{ broken");

        LmuInstallDetector.InstallPlugin(lmu);

        // The unreadable file is kept as exactly one backup beside it, named with .broken- and
        // ending in .bak.
        Assert.Single(Directory.GetFiles(player, "CustomPluginVariables.json.broken-*.bak"));
        var root = JsonNode.Parse(File.ReadAllText(Path.Combine(player, "CustomPluginVariables.json")))!.AsObject();
        // Nothing could be carried over, so the new file holds only the plugin's own entry.
        Assert.Equal(new[] { "rFactor2SharedMemoryMapPlugin64.dll" }, root.Select(p => p.Key));
    }

    // ---------- Diagnostic report (DiagnosticReportBuilder) ----------

    [Fact]
    public void Diagnostic_report_carries_the_pilot_note_binding_and_log_tail()
    {
        AppPaths.EnsureDirectories();
        // The report's LogTail must include this log file's last line.
        File.WriteAllText(Path.Combine(AppPaths.LogsDirectory, "gardabex-20250101.log"), "line one\nTour soumis: 1:42.311\n");
        ProtectedConfigStore.Save(ProtectedConfigStore.Load() with { DcButtonTalk = "6a3f0c1e-5b2d-4e8f-9a71-0d2c4b6e8f10#4" });

        var report = DiagnosticReportBuilder.Build("overlay invisible", "Ana Silva", 42);
        var json = DiagnosticReportBuilder.Serialize(report);
        // A note of spaces only and no pilot build the anonymous report that the last asserts
        // check.
        var anonymous = DiagnosticReportBuilder.Serialize(DiagnosticReportBuilder.Build("  ", null, null));

        Assert.Equal(("overlay invisible", "Ana Silva", 42), (report.UserMessage, report.PilotName, report.PilotId));
        Assert.Equal("6a3f0c1e-5b2d-4e8f-9a71-0d2c4b6e8f10#4", report.WheelTalkBinding);
        Assert.Contains("Tour soumis: 1:42.311", report.LogTail);
        // The expected text shows the property name kept as declared and a space after the colon.
        Assert.Contains("\"PilotId\": 42", json);
        // Blank notes and a missing pilot leave their keys out of the JSON.
        Assert.DoesNotContain("UserMessage", anonymous);
        Assert.DoesNotContain("PilotName", anonymous);
    }

    // ---------- Overlay data (OverlayDataSource's ranking window) ----------

    [Fact]
    public async Task Best_times_table_shows_the_top_three_and_the_rows_around_the_player()
    {
        var ranking = new JsonArray();
        // Thirty ranked rows, with is_player true only on row 20, matching player_position 20 in
        // the answer.
        for (var i = 1; i <= 30; i++)
            ranking.Add(new JsonObject { ["position"] = i, ["pilot_name"] = "P" + i, ["nationality"] = "fr", ["time_formatted"] = "1:50." + i, ["is_player"] = i == 20 });
        // tracks.php lists one track with id 7, and best_times_ranking.php returns the ranking.
        // Every other endpoint answers success false.
        using var server = new LoopbackServer(path =>
            path.Contains("tracks.php") ? (200, "{\"tracks\":[{\"id\":7,\"track_name\":\"Circuit de la Sarthe\"}]}")
            : path.Contains("best_times_ranking.php") ? (200, new JsonObject { ["success"] = true, ["player_position"] = 20, ["ranking"] = ranking }.ToJsonString())
            : (200, "{\"success\":false}"));
        var log = new CapturingLogger();
        // The manager logs the rows it renders, so the test reads the BestTimes line from the
        // capturing logger instead of looking at a window.
        var manager = new OverlayManager(new OverlaySettings(), log);
        manager.Show(OverlayKind.BestTimes);
        using var source = new OverlayDataSource(manager, new Uri(server.Base, "api"), "key", pilotId: 20);

        // The track string passed carries a prefix that the server's only track name lacks.
        await source.RefreshAsync("Le Mans - Circuit de la Sarthe", "Hypercar", null, CancellationToken.None);

        // 20/30 in the logged line is the player's position out of the 30 rows.
        var line = Assert.Single(log.Lines, l => l.Contains("BestTimes 20/30:"));
        // Rows after the colon are separated by |, and the first word of each row is its position.
        var positions = line.Substring(line.IndexOf(':') + 1).Split('|').Select(r => int.Parse(r.Trim().Split(' ')[0]));
        // The window keeps the top three, 1 to 3, then shows 15 to 23: five rows above the player
        // at 20 and three below. The two groups do not overlap.
        Assert.Equal(new[] { 1, 2, 3, 15, 16, 17, 18, 19, 20, 21, 22, 23 }, positions);
        // The player's row reads position, nationality, name and time, and ends with an asterisk.
        Assert.Contains("20 fr P20 1:50.20 *", line);
    }

    // ---------- LMU local API (cut rules) ----------

    [Fact]
    public async Task Lax_cut_rules_at_the_menu_are_put_back_to_default()
    {
        // The fake game starts with lax rules. A POST stands for the client resetting them, and
        // after it the fake reports Default with value 2.
        var label = "Lenient";
        string? posted = null;
        var handler = new FakeHandler(req =>
        {
            if (req.Method == HttpMethod.Post)
            {
                posted = req.Content!.ReadAsStringAsync().Result;
                label = "Default";
                return (200, "{}");
            }
            // /rest/sessions serves the cut settings, and any other GET answers with the session
            // name.
            return req.RequestUri!.AbsolutePath == "/rest/sessions"
                ? (200, "{\"SESSSET_Cut_Rules\":{\"currentValue\":" + (label == "Default" ? 2 : 1) + ",\"stringValue\":\"" + label + "\"},\"SESSSET_Cuts_Allowed\":{\"currentValue\":3}}")
                : (200, "{\"session\":\"PRACTICE1\"}");
        });
        var api = new LmuLocalApi(new Uri("http://localhost:6397/"), handler);
        var enforced = 0;
        // The counter shows how many times the client announced that it had reset the rules.
        api.CutRulesEnforced += (_, _) => enforced++;

        // A null session key stands for being at the menu, where the client may change lax rules.
        api.NoteSession(null, -1);
        await api.TickAsync();

        // One tick read Lenient, posted Default once and raised the event once.
        Assert.Equal(1, enforced);
        Assert.Contains("\"stringValue\":\"Default\"", posted);
        // After posting, the client holds the rules as read back (value 2, Default) rather than
        // the lax pair it first saw.
        Assert.Equal((2, "Default"), api.CutRules);
        // The allowed cut count and the session name come from the same tick, and LastReadOk
        // records that the read succeeded.
        Assert.Equal((3, "PRACTICE1", true), (api.CutsAllowed, api.SessionName, api.LastReadOk));
    }

    [Fact]
    public async Task Unreachable_game_api_leaves_the_rules_unknown_and_a_new_session_drops_old_rules()
    {
        // Setting up to false makes the fake throw as the game's API would if nothing were
        // listening.
        var up = true;
        var api = new LmuLocalApi(new Uri("http://localhost:6397/"), new FakeHandler(req =>
        {
            if (!up) throw new HttpRequestException("connection refused");
            return req.RequestUri!.AbsolutePath == "/rest/sessions"
                ? (200, "{\"SESSSET_Cut_Rules\":{\"currentValue\":1,\"stringValue\":\"Lenient\"}}")
                : (200, "{\"session\":\"RACE1\"}");
        }));
        // A non-null session key puts the client in a session before the read.
        api.NoteSession("Sarthe|Race|", 0);
        await api.RefreshAsync(CancellationToken.None);
        // In a session a lax rule is only reported (laps are held back), never changed.
        Assert.Equal((1, "Lenient"), api.CutRules);
        Assert.False(LmuLocalApi.IsCutRulesAcceptable(api.CutRules!.Value.Label));

        // After these two calls for the same key, the rules read earlier are gone, so rules from
        // one session are never shown for the next.
        api.NoteSession("Sarthe|Race|", 3);
        api.NoteSession("Sarthe|Race|", 0);
        Assert.Null(api.CutRules);

        up = false;
        // While unreachable, the tick does not throw: the failure shows only as unknown rules and
        // LastReadOk false.
        await api.TickAsync();
        Assert.Null(api.CutRules);
        Assert.False(api.LastReadOk);
    }

    // ---------- Deep diagnostic verdicts and LMU display mode ----------

    [Fact]
    public void Deep_diagnostic_verdict_follows_the_check_order()
    {
        // An install where every check passes, so its own verdict appears only when JsonValid is
        // turned off at the end.
        var install = new LmuInstallDetector.DiagnosticResult(@"C:\Games\LMU", true, true, true);
        // The deep result starts with several problems at once: a blocked DLL, a JSON encoding
        // problem, and a running game folder different from the install folder. Each later assert
        // clears one problem to reach the next verdict.
        var deep = new DeepDiagnostic.Result(@"C:\Games\LMU", @"C:\Games\LMU\Plugins\x.dll", true, DllBlocked: true, null, "UTF-8 BOM",
            true, @"D:\Steam\LMU", 120, false, [], true);

        // With mmfPresent true the verdict is AllGood even though every problem above is still
        // set.
        Assert.Equal(DeepDiagnostic.Verdict.AllGood, DeepDiagnostic.Decide(install, deep, true, mmfPresent: true));
        // Without the map, the blocked DLL is reported first.
        Assert.Equal(DeepDiagnostic.Verdict.Blocked, DeepDiagnostic.Decide(install, deep, true, false));
        // With the DLL and encoding problems cleared, the different running folder gives Double.
        Assert.Equal(DeepDiagnostic.Verdict.Double, DeepDiagnostic.Decide(install, deep with { DllBlocked = false, JsonEncodingProblem = null }, true, false));
        // With the running folder equal to the install folder as well, only NoPlugins is left.
        Assert.Equal(DeepDiagnostic.Verdict.NoPlugins, DeepDiagnostic.Decide(install,
            deep with { DllBlocked = false, JsonEncodingProblem = null, RunningExeDir = @"C:\Games\LMU" }, true, false));
        // An invalid JSON in the install check gives Install while the deep problems are all still
        // set, so the install check comes before them.
        Assert.Equal(DeepDiagnostic.Verdict.Install, DeepDiagnostic.Decide(install with { JsonValid = false }, deep, true, false));
    }

    [Theory]
    [InlineData("[Graphics]\nBorderless=1 // 0=off\nWindowed=0", "Borderless")]
    [InlineData("Windowed=1\nBorderless=0", "Windowed")]
    [InlineData("Windowed=0\nBorderless=0", "ExclusiveFullscreen")]
    [InlineData("Resolution=1920x1080", "Unknown")]
    public void Display_mode_is_read_from_the_game_graphics_settings(string ini, string expected)
    {
        // ParseConfig takes the settings lines. Borderless=1 counts even with a trailing //
        // comment. Windowed=1 gives Windowed, both at 0 give exclusive fullscreen, and neither key
        // gives Unknown.
        Assert.Equal(expected, LmuDisplayModeDetector.ParseConfig(ini.Split('\n')).ToString());
    }

    // ---------- Pilot profile (PilotProfileClient against a loopback server) ----------

    [Fact]
    public async Task Pilot_profile_is_read_for_the_key_and_a_refused_key_gives_none()
    {
        var me = new JsonObject
        {
            ["success"] = true, ["pilot_id"] = 42, ["pilot_name"] = "Ana Silva", ["is_tester"] = false, ["is_admin"] = true,
            ["nationality"] = "pt", ["team_name"] = "Iberia Racing", ["team_logo"] = "https://cdn.example/iberia.png",
        };
        // Only me.php called with the expected key in the X-API-Key header gets the profile; any
        // other request, a revoked key included, gets 401.
        using var server = new LoopbackServer((HttpListenerRequest req) => req.Url!.AbsolutePath == "/api/v3/me.php" && req.Headers["X-API-Key"] == "key-7f3a"
            ? (200, me.ToJsonString()) : (401, "{\"success\":false,\"error\":\"invalid api key\"}"));
        var apiBase = new Uri(server.Base, "api");

        var profile = await PilotProfileClient.FetchAsync(apiBase, "key-7f3a", CancellationToken.None);

        // Program copies every field into the saved config.
        Assert.Equal(new PilotProfileClient.Profile(42, "Ana Silva", IsTester: false, IsAdmin: true, "pt", "Iberia Racing", "https://cdn.example/iberia.png"), profile);
        // A refused key gives null, not an exception.
        Assert.Null(await PilotProfileClient.FetchAsync(apiBase, "revoked", CancellationToken.None));
    }

    // ---------- Auto-start (WindowsAutoStart, HKCU Run key) ----------

    [Fact]
    public void Auto_start_writes_the_run_entry_with_the_tray_argument_and_removes_it()
    {
        const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        // Enable and Disable write to HKCU, which the static constructor moved to the temporary
        // data folder on Mono.
        WindowsAutoStart.Enable();
        var enabled = WindowsAutoStart.IsEnabled();
        string? command;
        // The value is read straight from the Run key, separately from IsEnabled, to check what
        // Enable wrote.
        using (var key = Registry.CurrentUser.OpenSubKey(run)) command = key?.GetValue("GardaBex") as string;
        WindowsAutoStart.Disable();

        Assert.True(enabled);
        // The command ends with the quoted program path followed by --autostart.
        Assert.EndsWith("\" --autostart", command);
        // After Disable the GardaBex value is gone from the Run key.
        using (var key = Registry.CurrentUser.OpenSubKey(run)) Assert.Null(key?.GetValue("GardaBex"));
    }

    // ---------- Record beep (SoundService) ----------

    [Fact]
    public void Record_beep_is_a_1200_hz_tone_of_110_ms_scaled_by_the_volume()
    {
        // Reads a canonical 44-byte WAV header: the sample rate is at byte 24, the data size in
        // bytes is at byte 40, and 16-bit samples start at byte 44.
        static (int Rate, short[] Samples) Read(byte[] wav) =>
            (BitConverter.ToInt32(wav, 24), Enumerable.Range(0, BitConverter.ToInt32(wav, 40) / 2).Select(i => BitConverter.ToInt16(wav, 44 + 2 * i)).ToArray());
        // PlayRecordBeeps(1) plays this one tone at Volume / 100.
        var (rate, full) = Read(SoundService.BuildWav([(1200, 110)], 1.0));
        var (_, half) = Read(SoundService.BuildWav([(1200, 110)], 0.5));

        // Zero samples are dropped before counting sign changes, so a sample landing exactly on
        // zero neither adds nor hides a crossing.
        var nonZero = full.Where(s => s != 0).ToArray();
        // Each sample is compared with the one before it. 1200 Hz for 0.110 s is 132 cycles, so
        // about 264 sign changes, and the range allows 4 either way.
        var crossings = nonZero.Skip(1).Where((s, i) => s > 0 != nonZero[i] > 0).Count();
        int Peak(short[] samples) => samples.Max(s => Math.Abs((int)s));

        // The length is rate times 110 divided by 1000, as integer division; for example, 4851
        // samples at a rate of 44100.
        Assert.Equal(rate * 110 / 1000, full.Length);
        Assert.InRange(crossings, 2 * 1200 * 0.110 - 4, 2 * 1200 * 0.110 + 4);
        // At full volume the peak reaches at least 70 % of the 16-bit maximum.
        Assert.InRange(Peak(full), 0.7 * short.MaxValue, short.MaxValue);
        // Volume 0.5 halves the peak to within one step of rounding.
        Assert.InRange(Peak(half), Peak(full) / 2 - 1, Peak(full) / 2 + 1);
    }

    // ---------- Wheel push-to-talk (WheelInputService over the stand-in wheel) ----------

    [Fact]
    public async Task Wheel_button_press_and_release_reach_the_handlers_even_when_a_handler_throws()
    {
        var buttons = Path.Combine(TempDir(), "wheel");
        File.WriteAllText(buttons, "4");
        Environment.SetEnvironmentVariable(SharpDX.DirectInput.DirectInput.ButtonsFileVariable, buttons);
        var events = new List<string>();
        try
        {
            using var wheel = new GardaBex.App.Input.WheelInputService();
            wheel.ButtonPressed += (_, e) => { lock (events) events.Add("down " + e.Binding.ButtonIndex); };
            // The second press handler always throws. The release must still arrive, which shows
            // that one failing handler does not stop the polling.
            wheel.ButtonPressed += (_, _) => throw new FormatException("a faulty handler");
            wheel.ButtonReleased += (_, e) => { lock (events) events.Add("up " + e.Binding.ButtonIndex); };
            wheel.Start();
            await Until(() => { lock (events) return events.Count == 1; });
            // An empty file means no button is held, so the service sees button 4 go up.
            File.WriteAllText(buttons, string.Empty);
            await Until(() => { lock (events) return events.Count == 2; });
        }
        finally
        {
            Environment.SetEnvironmentVariable(SharpDX.DirectInput.DirectInput.ButtonsFileVariable, null);
        }

        // Exactly one press and one release reach the handlers, with no repeated press while the
        // button stays down.
        Assert.Equal(new[] { "down 4", "up 4" }, events);
    }

    // ---------- Race control (MercureRaceControlService against a loopback hub) ----------

    [Fact]
    public async Task Race_control_flags_from_the_hub_reach_the_overlay_with_their_severity()
    {
        // The subscribe endpoint returns the topic race/7 and a JWT. The stream URL carries that
        // topic, encoded, and the JWT. The stream sends a red flag, a keep-alive comment, a
        // weather event and a debris flag.
        using var hub = new LoopbackServer(path =>
            path == "/api/mercure_subscribe.php?api_key=key-7f3a" ? (200, "{\"success\":true,\"topics\":[\"race/7\"],\"jwt\":\"jwt-1\"}")
            : path == "/.well-known/mercure?topic=race%2F7&authorization=jwt-1" ? (200,
                "id: 1\nevent: flag\ndata: {\"event_type\":\"red\",\"label\":\"Accident T3\"}\n\n" +
                ": keep-alive\n\nid: 2\nevent: weather\ndata: {\"rain\":true}\n\n" +
                "id: 3\nevent: flag\ndata: {\"event_type\":\"debris\",\"label\":\"Debris on track\"}\n\n")
            : (200, string.Empty));   // a resumed stream (lastEventID=3): nothing new
        var overlays = new RaceControlSpy();
        // The copy is taken under the same lock the spy writes with, because updates arrive from
        // the service's own thread.
        RaceControlStatus[] Shown() { lock (overlays.Statuses) return overlays.Statuses.ToArray(); }
        using var raceControl = new MercureRaceControlService(new Uri(hub.Base, "api"), hub.Base, "key-7f3a", overlays,
            NullLogger<MercureRaceControlService>.Instance);

        raceControl.Start();
        // Two banners are awaited because only the two flag events produce a status.
        await Until(() => Shown().Length >= 2);

        // An unknown event type is skipped; an unknown flag shows as an Info banner titled with its label.
        Assert.Equal(new[] { (RaceControlSeverity.Red, "DRAPEAU ROUGE", "Accident T3"), (RaceControlSeverity.Info, "Debris on track", "") },
            Shown().Select(s => (s.Severity, s.Title, s.Subtitle)));
    }

    // ---------- Position relay (PositionRelayService over the scoring map) ----------

    [Fact]
    public async Task Relay_posts_positions_for_its_race_and_reports_check_in_on_the_first_answer_and_on_a_change()
    {
        var relayOn = true;
        // The status endpoint reports relay for race 7 while relayOn is true and no relay after it
        // is turned off; any other path gets 404.
        using var statusHttp = new HttpClient(new FakeHandler(req => req.RequestUri!.AbsolutePath == "/api/race-positions/relay-status"
            ? (200, relayOn ? "{\"success\":true,\"is_relay\":true,\"race_id\":7}" : "{\"success\":true,\"is_relay\":false,\"race_id\":null}")
            : (404, "{}"))) { BaseAddress = new Uri("http://relay.test/") };
        using var map = new ScoringMap();
        // The session's elapsed time is 1000 s, with two cars in the map.
        map.Session("Spa", 10, vehicles: 2, currentEt: 1000);
        map.Vehicle(0, "Ana", "Porsche 963 #6", "Hypercar", player: true, laps: 4, lastLap: 140);
        map.Vehicle(1, "Bo", "Ferrari 296 GT3 #21", "GT3", player: false, laps: 3, lastLap: 150);
        // The reader opens the map that ScoringMap has just written in this process.
        using var reader = new SharedMemoryReader(NullLogger<SharedMemoryReader>.Instance, TimeProvider.System);
        // The fake API collects every posted position request in Positions, which the test reads
        // under its lock.
        var api = new ApplicationTests.FakeApi();
        var checkins = new List<bool>();
        using var relay = new PositionRelayService(reader, api, statusHttp, NullLogger<PositionRelayService>.Instance);
        relay.CheckinChanged += (_, on) => { lock (checkins) checkins.Add(on); };

        relay.Start();
        await Until(() => { lock (api.Positions) return api.Positions.Count > 0; });
        RacePositionsRequest posted;
        lock (api.Positions) posted = api.Positions[0];
        // The race id, 7, comes from the status answer, and the elapsed time, 1000 s, comes from
        // the map.
        Assert.Equal((7, 1000.0), (posted.RaceId, posted.SessionTimeElapsedSec));
        // Cars are posted in map order, slot 0 first.
        Assert.Equal(new[] { "Ana", "Bo" }, posted.Positions.Select(p => p.PilotName));

        // The clock going back from 1000 s to 5 s is a new session: the status is asked at once, not in 30 s.
        relayOn = false;
        // The status answer is switched before the clock goes back, so the immediate re-check sees
        // relay off.
        map.Session("Spa", 10, vehicles: 2, currentEt: 5);
        await Until(() => { lock (checkins) return checkins.Count == 2; });

        // The first answer reports true and the change reports false, with no event for the
        // unchanged answers in between.
        lock (checkins) Assert.Equal(new[] { true, false }, checkins);
    }

    // ---------- Fakes ----------

    private sealed class FakeHandler(Func<HttpRequestMessage, (int Status, string Body)> answer) : HttpMessageHandler
    {
        /// <summary>
        /// The answer runs synchronously, so an exception it throws leaves SendAsync directly; the
        /// unreachable-game test uses this to stand for a refused connection.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var (status, body) = answer(request);
            return Task.FromResult(new HttpResponseMessage((HttpStatusCode)status)
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json"),
            });
        }
    }

    /// <summary>HTTP server on 127.0.0.1 for the App classes that make their own HttpClient.</summary>
    private sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new();

        /// <summary>
        /// Answers on this overload see only the path and query, for example a path ending in
        /// /api/v3/version.php.
        /// </summary>
        public LoopbackServer(Func<string, (int Status, string Body)> answer) : this((HttpListenerRequest req) => answer(req.Url!.PathAndQuery)) { }

        public LoopbackServer(Func<HttpListenerRequest, (int Status, string Body)> answer)
        {
            // Port 0 makes the system pick a free port, which is read and then released so
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Base = new Uri($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(Base.AbsoluteUri);
            _listener.Start();
            // Requests are served one at a time on a background task, so the answer function is
            // never called for two requests at once.
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Closing the listener in Dispose makes GetContextAsync throw, which ends the
                    // loop.
                    try { ctx = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    var (status, body) = answer(ctx.Request);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.ContentLength64 = bytes.Length;
                    // ContentLength64 is set before writing, so an empty body is sent as a
                    // complete zero-length response.
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
        }

        public Uri Base { get; }

        public void Dispose() => _listener.Close();
    }

    /// <summary>The main window's overlays as race control sees them: only the race-control banner is recorded.</summary>
    private sealed class RaceControlSpy : IOverlayManager
    {
        /// <summary>
        /// Statuses are appended under their own lock, since race control calls in from its worker
        /// thread.
        /// </summary>
        public List<RaceControlStatus> Statuses { get; } = [];
        public void UpdateRaceControl(RaceControlStatus status) { lock (Statuses) Statuses.Add(status); }
        /// <summary>
        /// Subscriptions are accepted and dropped, so these events never fire.
        /// </summary>
        public event EventHandler? SettingsChanged { add { } remove { } }
        public event EventHandler? RaceEnded { add { } remove { } }
        public OverlaySettings Settings { get; } = new();
        /// <summary>
        /// Every overlay is reported open, and all the other calls do nothing.
        /// </summary>
        public bool IsOpen(OverlayKind kind) => true;
        public void Toggle(OverlayKind kind) { }
        public void Show(OverlayKind kind) { }
        public void Hide(OverlayKind kind) { }
        public void HideAll() { }
        public void SetOpacity(OverlayKind kind, double opacity) { }
        public double GetOpacity(OverlayKind kind) => 1;
        public void UpdateLiveData(OverlayLiveData data) { }
        public void UpdateBestTimes(IReadOnlyList<BestTimeEntry> entries, int playerPosition, int totalPlayers) { }
        public void UpdateCareer(IReadOnlyList<CareerEntry> entries) { }
        public void UpdateConnection(OverlayConnectionStatus status) { }
        public void SetEditMode(bool enabled) { }
        public void SetVolume(OverlayKind kind, double volume) { }
        public double GetVolume(OverlayKind kind) => 1;
        public void RunTestSequence() { }
        public void Dispose() { }
    }

    private sealed class CapturingLogger : ILogger<OverlayManager>
    {
        public List<string> Lines { get; } = new();
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // Every level is captured, since IsEnabled is always true, and each message is stored
            // already formatted.
            lock (Lines) Lines.Add(formatter(state, exception));
        }
    }
}

using System.Diagnostics;
using Serilog;

namespace GardaBex.App.Updating;

/// <summary>
/// Replaces the running connector with the version the server requires: check the stable
/// manifest, download the installer over https with <see cref="UpdateProgressForm"/>, verify it
/// against the detached signature published next to it (<c>&lt;installer url&gt;.sig</c>, Base64)
/// with <see cref="UpdateSignature"/>, then start it. <see cref="UpdateAttemptTracker"/> stops
/// the loop where an installer keeps failing and the old version comes back every start.
/// </summary>
internal static class UpdateFlow
{
    /// <summary>Attempts at one target version (within the tracker's hour) before giving up.</summary>
    private const int MaxAttempts = 3;
    private static readonly TimeSpan _downloadTimeout = TimeSpan.FromMinutes(10);

    /// <summary>
    /// True when the installer was started (the caller then closes the app); false when nothing
    /// was installed (no update offered, too many attempts, download or signature failure).
    /// </summary>
    public static async Task<bool> RunAsync(Uri apiBase, string currentVersion)
    {
        UpdateAttemptTracker.ClearIfUpgraded(currentVersion);
        var outcome = await new UpdateChecker(apiBase, currentVersion, UpdateChannel.Stable)
            .CheckAsync(CancellationToken.None).ConfigureAwait(true);
        var (version, downloadUri) = outcome switch
        {
            UpdateCheckResult.Mandatory m => (m.Version, m.DownloadUri),
            UpdateCheckResult.UpdateAvailable a => (a.Version, a.DownloadUri),
            _ => (null, null),
        };
        if (version is null || downloadUri is null)
        {
            Log.Information("Mise à jour : rien à installer ({Outcome}).", outcome);
            return false;
        }

        var attempt = UpdateAttemptTracker.RecordAttempt(version);
        if (attempt > MaxAttempts)
        {
            Log.Warning("Mise à jour {Version} : {Attempt} tentatives en une heure, abandon.", version, attempt);
            return false;
        }

        var installer = Path.Combine(Path.GetTempPath(), "GardaBex-Setup-" + SafeName(version) + ".exe");
        try
        {
            string signature;
            using (var progress = new UpdateProgressForm(version))
            {
                progress.Show();
                try
                {
                    using var http = new HttpClient { Timeout = _downloadTimeout };
                    http.DefaultRequestHeaders.UserAgent.ParseAdd("GardaBex/" + currentVersion);
                    await DownloadAsync(http, downloadUri, installer, progress.UpdateProgress).ConfigureAwait(true);
                    signature = await http.GetStringAsync(new Uri(downloadUri.AbsoluteUri + ".sig")).ConfigureAwait(true);
                }
                finally
                {
                    progress.Close();
                }
            }

            if (!UpdateSignature.IsValid(version, installer, signature, out var reason))
            {
                Log.Error("Mise à jour {Version} refusée : {Reason}.", version, reason);
                TryDelete(installer);
                return false;
            }

            Log.Information("Mise à jour {Version} vérifiée, lancement de l'installeur (tentative {Attempt}).", version, attempt);
            Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException
                                   or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
        {
            Log.Error(ex, "Mise à jour {Version} en échec.", version);
            TryDelete(installer);
            return false;
        }
    }

    /// <summary>Streams the installer to disk, reporting progress after each buffer.</summary>
    internal static async Task DownloadAsync(HttpClient http, Uri uri, string destination, Action<UpdateDownloadProgress> report)
    {
        using var resp = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
        var total = resp.Content.Headers.ContentLength ?? -1;
        using var src = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false);
        using var dst = File.Create(destination);
        var buffer = new byte[81920];
        long received = 0;
        int n;
        while ((n = await src.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
        {
            await dst.WriteAsync(buffer, 0, n).ConfigureAwait(false);
            received += n;
            report(new UpdateDownloadProgress(received, total));
        }
    }

    private static string SafeName(string version) =>
        new(version.Select(c => char.IsLetterOrDigit(c) || c is '.' or '-' ? c : '_').ToArray());

    private static void TryDelete(string file)
    {
        try { File.Delete(file); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}

/*
 * Runs a second copy of the current executable as a VR host, links to it over a named pipe, and
 * streams mirror placements and captured PNG frames to it. Start launches two things: a supervisor
 * loop and a 100 ms capture timer. The supervisor creates the pipe, starts the child, waits for it
 * to connect, replays every registered mirror's placement, and reads Status messages until the
 * link drops. The timer pushes changed frames while a host is connected. Registration calls update
 * the shared mirror dictionary at any time but write to the pipe only while connected. Failed runs
 * are retried after a delay until three crashes disable VR; Dispose stops everything.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.Pipes;
using System.Text.Json;
using GardaBex.Overlays;
using Serilog;

namespace GardaBex.App.Vr;

/// <summary>
/// Côté connecteur de la passerelle VR : lance l'hôte
/// <c>vrhost</c> (même exe, <c>--vr-host</c>), l'annonce par pipe nommé, lui
/// pousse les enregistrements des miroirs et les images rendues, relance dans les 5 s en
/// cas de plantage, coupe-circuit après 3 plantages (échec non silencieux :
/// « VR désactivée » visible dans le point du statut, le bureau n'est jamais affecté).
/// </summary>
internal sealed class VrHostClient : IVrMirrorRegistry, IDisposable
{
    /// <summary>
    /// Per-mirror state shared between the registration methods, the reconnect replay and the
    /// capture loop; the timestamps drive the adaptive capture rate.
    /// </summary>
    private sealed class Entry
    {
        /// <summary>Source de capture ; mutable (overlay nommé reconstruit).</summary>
        public required IVrMirrorSource Source { get; set; }
        /// <summary>Repère monde/tête ; mutable (édité en direct depuis Overlays).</summary>
        public required VrMirrorPlacement Placement { get; set; }
        public byte[]? LastSent;            // dédoublonnage : dernier PNG poussé
        public DateTime LastCaptureUtc;     // cadence de capture adaptée (perf)
        public DateTime LastChangeUtc;      // fenêtre d'animation = 3 s
    }

    /// <summary>
    /// Delay before relaunching, indexed by crash count minus one: the first crash waits 5 s and
    /// the second waits 30 s.
    /// </summary>
    private static readonly TimeSpan[] Backoff =
        [TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(120)];
    private const int MaxCrashes = 3;
    /// <summary>
    /// The timer ticks every 100 ms and starts after 500 ms. A mirror changed within the last 3 s
    /// is captured on every tick; otherwise it is captured at most every 500 ms. A capture that
    /// takes longer than 1.5 s is abandoned.
    /// </summary>
    private static readonly TimeSpan CaptureTimeout = TimeSpan.FromMilliseconds(1500);
    private static readonly TimeSpan CaptureTick = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan IdleCaptureInterval = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan AnimationWindow = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Ordinal keys, so "Map" and "map" are two distinct mirrors.
    /// </summary>
    private readonly ConcurrentDictionary<string, Entry> _mirrors =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Passed to every protocol write so that frames from the capture timer and messages from other
    /// callers share the same gate.
    /// </summary>
    private readonly object _writeGate = new();
    private readonly CancellationTokenSource _stop = new();
    private Timer? _captureTimer;
    private NamedPipeServerStream? _pipe;
    /// <summary>
    /// Set to 1 while a capture pass runs, so overlapping timer callbacks return immediately
    /// instead of capturing twice.
    /// </summary>
    private int _captureBusy;
    private volatile bool _connected;
    /// <summary>
    /// Incremented only by the supervisor loop and never reset, so the count spans the whole
    /// session.
    /// </summary>
    private int _crashes;

    /// <summary>Un hôte vivant (pour le filtre à la source global).</summary>
    public bool IsActive => _connected;
    /// <summary>Événement organe partagé.</summary>
    public event EventHandler? ActiveChanged;

    /// <summary>Texte du point de diagnostic (« hôte actif », « VR désactivée », …).</summary>
    public string StatusText { get; private set; } = "démarrage";
    /// <summary>Coupe-circuit : VR désactivée pour la session (DORROVIK_VR_DISABLE=1 ou 3 plantages).</summary>
    public bool Disabled { get; private set; }

    public void Start()
    {
        // The environment switch is checked before anything starts, so neither the supervisor nor
        // the timer exists when it is set.
        if (string.Equals(
            Environment.GetEnvironmentVariable("DORROVIK_VR_DISABLE"), "1",
            StringComparison.Ordinal))
        {
            Disabled = true;
            StatusText = "désactivée (DORROVIK_VR_DISABLE=1)";
            Log.Warning("VR : désactivée par DORROVIK_VR_DISABLE=1.");
            return;
        }
        // The supervisor runs detached; its lifetime is governed by _stop, which Dispose cancels.
        _ = Task.Run(SuperviseAsync);
        _captureTimer = new Timer(
            _ => _ = CaptureTickAsync(), null, IdleCaptureInterval, CaptureTick);
    }

    // --------------------------- alimentation ---------------------------

    public void Register(string key, IVrMirrorSource source, VrMirrorPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(placement);
        // Updating an existing entry keeps its capture timestamps but replaces source and
        // placement.
        _mirrors.AddOrUpdate(key, _ => new Entry { Source = source, Placement = placement },
            (_, e) =>
            {
                e.Source = source;
                e.Placement = placement;
                e.LastSent = null; // overlay nommé reconstruit : pousser la première image
                return e;
            });
        // Sent immediately if a host is connected; otherwise the reconnect replay delivers it
        // later.
        SendPlacement(key, placement);
        Log.Information("VR : overlay « {Key} » enregistré pour le casque.", key);
    }

    public void Unregister(string key)
    {
        // An unknown key sends nothing to the host.
        if (!_mirrors.TryRemove(key, out _))
        {
            return;
        }
        Send(VrHostProtocol.MsgType.Remove, new VrHostProtocol.RemoveMsg(key));
    }

    public void UpdatePlacement(string key, VrMirrorPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);
        // The stored placement is what the replay after a reconnect sends, so it must be kept
        // current even while disconnected.
        if (_mirrors.TryGetValue(key, out var entry))
        {
            entry.Placement = placement;
        }
        SendPlacement(key, placement);
    }

    public void Recenter() => SendRaw(VrHostProtocol.MsgType.Recenter, ReadOnlySpan<byte>.Empty);

    // --------------------------- superviseur ---------------------------

    private async Task SuperviseAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            // RunHostOnceAsync returns true only when shutdown was requested. Any other ending,
            // including a normal host exit, counts as a crash.
            var ranOk = await RunHostOnceAsync().ConfigureAwait(false);
            if (_stop.IsCancellationRequested)
            {
                return;
            }
            if (!ranOk)
            {
                _crashes++;
            }
            // coupe-circuit : N plantages ⇒ VR désactivée pour la session
            if (_crashes >= MaxCrashes)
            {
                Disabled = true;
                StatusText = $"désactivée après {MaxCrashes} plantages de l'hôte VR (relancer le connecteur pour réessayer)";
                Log.Error("VR : coupe-circuit — {N} plantages de l'hôte, VR désactivée pour cette session.", _crashes);
                return;
            }
            // The clamp keeps the index inside the array. For example, _crashes = 2 gives
            // Backoff[1], which is 30 s.
            var delay = Backoff[Math.Clamp(_crashes - 1, 0, Backoff.Length - 1)];
            StatusText = $"hôte VR relancé dans {(int)delay.TotalSeconds} s";
            try
            {
                // Waiting on _stop lets Dispose interrupt the backoff instead of relaunching a
                // host after shutdown.
                await Task.Delay(delay, _stop.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    /// <summary>Un cycle hôte : retourne true seulement si l'arrêt a été demandé (pas un plantage).</summary>
    private async Task<bool> RunHostOnceAsync()
    {
        // Combines the process id with 8 hex characters of a new GUID, so each run gets a fresh
        // pipe name.
        var pipeName = $"dorrovik-vrhost-{Environment.ProcessId}-{Guid.NewGuid().ToString("N").Substring(0, 8)}";
        Process? child = null;
        try
        {
            // With one server instance, a single client can connect (net48 has no CurrentUserOnly;
            // the random name is only given to the host it launches).
            _pipe = new NamedPipeServerStream(
                pipeName, PipeDirection.InOut, maxNumberOfServerInstances: 1,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var exePath = Environment.ProcessPath ?? throw new InvalidOperationException("ProcessPath introuvable");
            child = Process.Start(new ProcessStartInfo
            {
                FileName = exePath,
                ArgumentList = { VrHostProtocol.HostArg, "--pipe", pipeName, "--parent",
                    Environment.ProcessId.ToString(CultureInfo.InvariantCulture) },
                UseShellExecute = false,
                CreateNoWindow = true,
            });
            // Process.Start can return null without throwing; that is treated as a crash.
            if (child is null)
            {
                return false;
            }
            Log.Information("VR : hôte lancé (pid {Pid}).", child.Id);

            // Connexion avec garde-fou : l'hôte doit se connecter dans 15 s, sinon terminé.
            using (var connectTimeout = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token))
            {
                // The linked source fires on either shutdown or the 15 s limit. The catch block
                // below tells them apart through _stop.
                connectTimeout.CancelAfter(TimeSpan.FromSeconds(15));
                await _pipe.WaitForConnectionAsync(connectTimeout.Token).ConfigureAwait(false);
            }
            SetConnected(true);
            // Rejeu de l'état poussé à un hôte précédent (plantage / relance).
            foreach (var (key, entry) in _mirrors)
            {
                // Clearing LastSent forces the next capture pass to push every mirror's image to
                // the new host, even if it matches what the previous host received.
                entry.LastSent = null;
                SendPlacement(key, entry.Placement);
            }

            // Lecture des accusés (Status) jusqu'à la déconnexion.
            var pipe = _pipe;
            await Task.Run(() =>
            {
                // Loops until Read returns null. Only Status messages are acted on; other message
                // types are read and discarded.
                while (VrHostProtocol.Read(pipe) is { } msg)
                {
                    if (msg.Type == VrHostProtocol.MsgType.Status)
                    {
                        var st = JsonSerializer.Deserialize<VrHostProtocol.HostStatus>(msg.Payload);
                        if (st is not null)
                        {
                            // The host state "actif" is shown alone; any other state is shown with
                            // its detail. Logging happens only when the text changes, to avoid
                            // repeating the same status.
                            var text = st.State == "actif" ? "actif" : $"{st.State} : {st.Detail}";
                            if (text != StatusText)
                            {
                                Log.Information("VR : {Status}", text);
                            }
                            StatusText = text;
                        }
                    }
                }
            }).ConfigureAwait(false);

            // Connexion tombée : attendre la fin du processus (sinon on le tue).
            using (var exitTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
            {
                try
                {
                    // The host gets 2 s to exit after the link drops; after that it is killed.
                    await child.WaitForExitAsync(exitTimeout.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    child.Kill();
                }
            }
            // A host that is still running after Kill is treated as a crash.
            if (!child.HasExited)
            {
                return false;
            }
            Log.Warning("VR : hôte terminé (code {Code}).", child.ExitCode);
            return _stop.IsCancellationRequested; // arrêt demandé ⇒ pas un plantage
        }
        catch (OperationCanceledException)
        {
            // Cancellation here comes from either the connect timeout or shutdown. Only the
            // timeout is logged and counted as a crash.
            if (!_stop.IsCancellationRequested)
            {
                Log.Warning("VR : l'hôte ne s'est pas connecté à temps.");
            }
            return _stop.IsCancellationRequested;
        }
        catch (IOException ex)
        {
            Log.Warning(ex, "VR : liaison avec l'hôte perdue.");
            return _stop.IsCancellationRequested;
        }
        catch (InvalidDataException ex)
        {
            Log.Warning(ex, "VR : message invalide de l'hôte.");
            return false;
        }
        catch (Win32Exception ex)
        {
            Log.Error(ex, "VR : impossible de lancer l'hôte.");
            return false;
        }
        finally
        {
            // Runs on every exit path so IsActive and ActiveChanged always reflect the lost link.
            SetConnected(false);
            var pipe = _pipe;
            if (pipe is not null)
            {
                // _pipe is cleared before disposal so that SendRaw and the capture loop stop using
                // it.
                _pipe = null;
                try
                {
                    await pipe.DisposeAsync().ConfigureAwait(false);
                }
                catch (IOException)
                {
                    // déjà cassé
                }
            }
            if (child is not null)
            {
                try
                {
                    // HasExited can throw for a process that has already gone, hence the
                    // InvalidOperationException catch.
                    if (!child.HasExited)
                    {
                        child.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    // déjà sorti
                }
                child.Dispose();
            }
        }
    }

    private void SetConnected(bool value)
    {
        // ActiveChanged fires only on an actual transition, so repeated true or false calls raise
        // no event.
        if (_connected == value)
        {
            return;
        }
        _connected = value;
        ActiveChanged?.Invoke(this, EventArgs.Empty);
    }

    // --------------------------- capture & envoi ---------------------------

    private async Task CaptureTickAsync()
    {
        // Exchange returns the previous value. A result of 1 means another pass is still running.
        if (!_connected || Interlocked.Exchange(ref _captureBusy, 1) == 1)
        {
            return;
        }
        try
        {
            // Frames are captured and sent one mirror at a time, so a slow source delays the
            // mirrors after it in the same pass.
            foreach (var (key, entry) in _mirrors)
            {
                var now = DateTime.UtcNow;
                // 10 fps quand un miroir change (fenêtre 3 s), 2 fps au repos.
                if (now - entry.LastChangeUtc > AnimationWindow && now - entry.LastCaptureUtc < IdleCaptureInterval)
                {
                    continue;
                }
                entry.LastCaptureUtc = now;
                // The token asks the source to stop, and the separate Task.Delay bounds the wait
                // even if the source ignores the token.
                using var cts = new CancellationTokenSource(CaptureTimeout);
                var capture = entry.Source.CaptureFrameAsync(cts.Token);
                if (await Task.WhenAny(capture, Task.Delay(CaptureTimeout)).ConfigureAwait(false) != capture)
                {
                    // Source muette (module absent, etc.) : on ignore, l'overlay reste
                    // transparent. Observer l'exception de la tâche abandonnée.
                    _ = capture.ContinueWith(
                        t => t.Exception,
                        TaskScheduler.Default);
                    continue;
                }
                var png = await capture.ConfigureAwait(false);
                if (png is null || png.Length == 0)
                {
                    continue;
                }
                var last = entry.LastSent;
                // The full byte comparison skips unchanged images. An unchanged mirror also stops
                // refreshing LastChangeUtc, which lets it fall back to the idle rate.
                if (last is not null && last.AsSpan().SequenceEqual(png))
                {
                    continue; // image inchangée : pas d'envoi
                }
                // The link may have dropped during the await; stopping the whole pass avoids
                // writing to a pipe being torn down.
                if (!_connected || _pipe is not { } pipe)
                {
                    return;
                }
                VrHostProtocol.WriteFrame(pipe, _writeGate, key, png);
                entry.LastSent = png;
                // Marking the change keeps this mirror at 10 fps for the next 3 s.
                entry.LastChangeUtc = DateTime.UtcNow;
            }
        }
        catch (Exception ex)
        {
            // Any failure ends the current pass quietly; the next tick starts over.
            Log.Debug(ex, "VR : capture ignorée.");
        }
        finally
        {
            Interlocked.Exchange(ref _captureBusy, 0);
        }
    }

    private void SendPlacement(string key, VrMirrorPlacement p) =>
        Send(VrHostProtocol.MsgType.Placement, new VrHostProtocol.PlacementMsg(
            key, p.WorldAnchored, p.RightX, p.UpY, p.ForwardZ, p.WidthMeters, 1f));

    private void Send<T>(VrHostProtocol.MsgType type, T value) =>
        SendRaw(type, JsonSerializer.SerializeToUtf8Bytes(value));

    private void SendRaw(VrHostProtocol.MsgType type, ReadOnlySpan<byte> payload)
    {
        // Calls made while no host is connected are dropped, not queued.
        if (!_connected || _pipe is not { } pipe)
        {
            return; // pas d'hôte : l'état enregistré sera rejoué au prochain lancement
        }
        try
        {
            VrHostProtocol.Write(pipe, _writeGate, type, payload);
        }
        catch (IOException ex)
        {
            Log.Debug(ex, "VR : envoi à l'hôte impossible.");
        }
        catch (ObjectDisposedException)
        {
        }
    }

    public void Dispose()
    {
        // A cancelled _stop marks the client as already disposed, so a second call does nothing.
        if (_stop.IsCancellationRequested)
        {
            return;
        }
        // Cancelling first makes the supervisor treat the host's exit as requested rather than as
        // a crash.
        _stop.Cancel();
        _captureTimer?.Dispose();
        // Quit is sent before the pipe is closed, while a connected host can still receive it.
        SendRaw(VrHostProtocol.MsgType.Quit, ReadOnlySpan<byte>.Empty); // arrêt propre de l'hôte
        try
        {
            // Closing the pipe also ends the supervisor's read loop.
            _pipe?.Dispose();
        }
        catch (IOException)
        {
        }
    }
}

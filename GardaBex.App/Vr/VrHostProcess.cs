/*
 * Runs a helper process that drives the OpenVR runtime for a parent process: it receives messages
 * over a named pipe and shows them as SteamVR overlays. Run reads --pipe and --parent, sets up
 * file logging, preloads the local openvr_api.dll, connects the pipe and hands off to Loop. In
 * Loop, a background thread fills a queue from the pipe. The main thread wakes every 30 ms to
 * retry OpenVR initialisation, apply queued messages to a dictionary of Mirror objects, watch for
 * SteamVR quitting and send a status message each second. Frames and placements that arrive before
 * the runtime is connected are stored and replayed once it connects.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using Serilog;
using Valve.VR;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Bitmap = System.Drawing.Bitmap;
using Imaging = System.Drawing.Imaging;
using Rectangle = System.Drawing.Rectangle;

namespace GardaBex.App.Vr;

/// <summary>
/// Hôte VR (<c>--vr-host</c>) : héberge le runtime OpenVR dans son propre processus,
/// pour que le plantage natif envisageable du monitor ne tue jamais l'appli utilisateur.
/// Son parent est le connecteur : si le connecteur meurt, le parent devient invalide
/// et l'hôte s'arrête de lui-même.
/// </summary>
internal static class VrHostProcess
{
    /// <summary>
    /// Each mirror key is appended to this prefix to form the overlay key given to CreateOverlay,
    /// so each key gets its own overlay.
    /// </summary>
    private const string OverlayKeyPrefix = "com.dorlerio.connector.";

    /// <summary>
    /// Returns the process exit code: 2 for a missing pipe name or non-positive parent id, 1 for
    /// any exception that reaches this method, otherwise the value returned by Loop.
    /// </summary>
    public static int Run(string[] args)
    {
        var pipeName = ArgValue(args, "--pipe");
        // A missing or non-numeric --parent value becomes -1, which the check below rejects.
        var parentPid = int.TryParse(ArgValue(args, "--parent"), out var p) ? p : -1;

        // Logs go to a daily rolling file kept for seven days. Shared mode allows concurrent
        // writers, and unbuffered writes put each line on disk as soon as it is logged.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(Path.Combine(AppPaths.Root, "logs", "vrhost-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 7,
                shared: true, buffered: false,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                formatProvider: System.Globalization.CultureInfo.InvariantCulture)
            .CreateLogger();

        try
        {
            if (string.IsNullOrEmpty(pipeName) || parentPid <= 0)
            {
                Log.Error("Hôte VR : arguments invalides.");
                return 2;
            }
            Log.Information("Hôte VR démarré (pid {Pid}, parent {Parent}).",
                Environment.ProcessId, parentPid);

            // Résout le P/Invoke « openvr_api » vers la dll locale
            // (net48 has no DllImport resolver: the local dll is loaded up front, and the P/Invoke then finds it loaded)
            ResolveOpenVr("openvr_api", typeof(OpenVR).Assembly, null);

            // Connect waits up to 5000 ms and throws if no server pipe appears; the catch below
            // turns that into exit code 1.
            using var pipe = new NamedPipeClientStream(".", pipeName,
                PipeDirection.InOut, PipeOptions.Asynchronous);
            pipe.Connect(5000);
            // GetProcessById throws if the parent has already exited, which also ends the host
            // with code 1.
            using var parent = Process.GetProcessById(parentPid);
            return Loop(pipe, parent);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Hôte VR : arrêt sur erreur.");
            return 1;
        }
        finally
        {
            // Runs on every exit path, including the early return of 2, so queued log events are
            // written.
            Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// Only "openvr_api" is handled; any other name yields IntPtr.Zero. Here it is called directly,
    /// so the DLL under vr/openvr in the base directory is loaded before any OpenVR call.
    /// </summary>
    private static IntPtr ResolveOpenVr(string libraryName, Assembly assembly,
        DllImportSearchPath? searchPath)
    {
        if (!string.Equals(libraryName, "openvr_api",
                StringComparison.OrdinalIgnoreCase))
        {
            return IntPtr.Zero;
        }
        var local = Path.Combine(AppContext.BaseDirectory, "vr", "openvr", "openvr_api.dll");
        // Throws if the local dll is missing; it is loaded when the host starts.
        var handle = LoadLibrary(local);
        // A failed load throws DllNotFoundException carrying the path. Because Run calls this
        // inside its try, the host then ends with code 1.
        return handle != IntPtr.Zero ? handle : throw new DllNotFoundException(local);
    }

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibrary(string path);

    /// <summary>
    /// Returns 0 on each normal end: a Quit message, the pipe closing, the parent exiting, or an
    /// IOException while writing. Any other exception propagates to Run.
    /// </summary>
    private static int Loop(NamedPipeClientStream pipe, Process parent)
    {
        // Every WriteJson call takes this lock so writes to the pipe do not interleave; the reader
        // thread only reads.
        var writeLock = new object();

        // ---- Lecture du pipe, sur un thread dédié (les lectures bloquantes du
        // pipe ne doivent pas compromettre le poll de SteamVR) ----------------
        var inbox = new ConcurrentQueue<(VrHostProtocol.MsgType Type, byte[] Payload)>();
        // Written only by the reader thread when its loop ends, and checked by the main loop on
        // each pass.
        var pipeClosed = false;
        var reader = new Thread(() =>
        {
            try
            {
                // Read returns null at end of stream, which ends the loop normally. Each message
                // is queued for the main thread.
                while (VrHostProtocol.Read(pipe) is { } msg)
                {
                    inbox.Enqueue(msg);
                }
            }
            catch (IOException)
            {
            }
            catch (InvalidDataException ex)
            {
                Log.Error(ex, "Hôte VR : trame invalide.");
            }
            catch (ObjectDisposedException)
            {
            }
            // Reached after end of stream or any of the caught exceptions, so the main loop stops
            // on its next check.
            pipeClosed = true;
        }) { IsBackground = true, Name = "vrhost-pipe" };
        reader.Start();

        // ---- État local de l'hôte -------------------------------
        var mirrors = new Dictionary<string, Mirror>(StringComparer.Ordinal);
        // Holds the last PNG for each key and is not cleared after connecting, so images are
        // replayed on every reconnection, including after SteamVR quits.
        var pendingFrames = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        Device? d3d = null;
        var init = false;
        // MinValue makes the first pass attempt initialisation at once; nextStatus likewise sends
        // a status immediately.
        var nextAttempt = DateTime.MinValue;
        var nextStatus = DateTime.MinValue;
        string state = "attente";
        string detail = "démarrage";
        // Resetting nextStatus makes the status check fire on this same pass, so a state change
        // reaches the connector without waiting for the one-second tick.
        void SetStatus(string s, string d) { state = s; detail = d; nextStatus = DateTime.MinValue; }

        try
        {
            // HasExited is checked on every 30 ms pass, so the host stops shortly after the parent
            // process ends.
            while (!pipeClosed && !parent.HasExited)
            {
                // ---- Connexion du runtime (toutes les 5 s, uniquement quand
                // SteamVR semble prêt)
                if (!init && DateTime.UtcNow >= nextAttempt)
                {
                    // Scheduled before the attempt, so a refusal from CanInit or a failed Init is
                    // retried 5 s later. After SteamVR quits, the delay is pushed to 10 s instead.
                    nextAttempt = DateTime.UtcNow.AddSeconds(5);
                    var blocked = CanInit();
                    if (blocked is not null)
                    {
                        SetStatus("attente", blocked);
                    }
                    else
                    {
                        var err = EVRInitError.None;
                        // The Background application type attaches only to a SteamVR that is
                        // already running; it does not start one.
                        OpenVR.Init(ref err, EVRApplicationType.VRApplication_Background, "");
                        if (err != EVRInitError.None)
                        {
                            SetStatus("attente", $"SteamVR pas prêt ({err})");
                        }
                        else
                        {
                            // The device is created after Init because CreateDeviceForHmd asks
                            // OpenVR.System which adapter drives the headset.
                            d3d = CreateDeviceForHmd();
                            init = true;
                            Log.Information("Hôte VR : connecté à SteamVR (mode Background).");
                            SetStatus("actif", "SteamVR connecté");

                            // Réaffiche les images reçues tant que SteamVR n'était pas connecté
                            foreach (var (k, png) in pendingFrames)
                            {
                                // If GetOrCreate returns null, that frame is skipped but stays in
                                // pendingFrames for the next connection.
                                var m = GetOrCreate(mirrors, k);
                                if (m is not null) PushFrame(d3d, m, png);
                            }
                            // Applies placements received while disconnected; mirrors still
                            // without a handle are skipped inside ApplyPlacement.
                            foreach (var m in mirrors.Values) ApplyPlacement(m);
                        }
                    }
                }

                // ---- Messages du connecteur ----
                while (inbox.TryDequeue(out var msg))
                {
                    switch (msg.Type)
                    {
                        case VrHostProtocol.MsgType.Quit:
                            Log.Information("Hôte VR : arrêt demandé par le connecteur.");
                            // Returning here still runs the finally below, which destroys the
                            // overlays and shuts down OpenVR.
                            return 0;

                        case VrHostProtocol.MsgType.Frame:
                            {
                                var (key, bytes) = VrHostProtocol.ParseFrame(msg.Payload);
                                // Copies the frame into its own array, since it is kept in
                                // pendingFrames after this message is handled.
                                var png = bytes.ToArray();
                                pendingFrames[key] = png;
                                // continue moves on to the next queued message; the frame waits in
                                // pendingFrames until a connection exists.
                                if (!init || d3d is null) continue;
                                var m = GetOrCreate(mirrors, key);
                                if (m is not null) PushFrame(d3d, m, png);
                                break;
                            }
                        case VrHostProtocol.MsgType.Placement:
                            {
                                // A null result skips the message. Malformed JSON throws
                                // JsonException, which Loop does not catch, so the host ends
                                // through Run.
                                var pm = System.Text.Json.JsonSerializer.Deserialize<VrHostProtocol.PlacementMsg>(msg.Payload);
                                if (pm is null) continue;
                                // A mirror may be created here without an overlay, so a placement
                                // can arrive before any frame. GetOrCreate later creates the
                                // overlay and applies the stored placement.
                                if (!mirrors.TryGetValue(pm.Key, out var m))
                                {
                                    m = new Mirror();
                                    mirrors[pm.Key] = m;
                                }
                                m.Placement = pm;
                                if (!init) continue;
                                ApplyPlacement(m);
                                break;
                            }
                        case VrHostProtocol.MsgType.Remove:
                            {
                                var rm = System.Text.Json.JsonSerializer.Deserialize<VrHostProtocol.RemoveMsg>(msg.Payload);
                                if (rm is null) continue;
                                // Dropping the pending frame keeps a removed mirror from being
                                // recreated by the replay on the next connection.
                                pendingFrames.Remove(rm.Key);
                                if (mirrors.Remove(rm.Key, out var m))
                                {
                                    // With init false, no runtime call is made and only local
                                    // state and the texture are released.
                                    DestroyMirror(m, init);
                                }
                                break;
                            }
                        case VrHostProtocol.MsgType.Recenter:
                            if (init)
                            {
                                // Resets the seated zero pose, the same origin that fixed overlays
                                // use in ApplyPlacement.
                                OpenVR.Chaperone?.ResetZeroPose(ETrackingUniverseOrigin.TrackingUniverseSeated);
                                Log.Information("Hôte VR : recentrage (ResetZeroPose Seated).");
                            }
                            break;
                    }
                }

                // ---- SteamVR : événements (fermeture propre) ----
                if (init && OpenVR.System is { } sys)
                {
                    var ev = new VREvent_t();
                    var sz = (uint)Marshal.SizeOf<VREvent_t>();
                    // Drains every queued event on each pass; only VREvent_Quit is acted on.
                    while (sys.PollNextEvent(ref ev, sz))
                    {
                        if (ev.eventType == (uint)EVREventType.VREvent_Quit)
                        {
                            sys.AcknowledgeQuit_Exiting();
                            Log.Information("Hôte VR : SteamVR se ferme — détachement.");
                            // Mirrors stay in the dictionary with their Placement, and
                            // pendingFrames is kept, so reconnection rebuilds the overlays. The
                            // device is disposed because the textures belong to it.
                            foreach (var m in mirrors.Values) DestroyMirror(m, vrUp: true);
                            OpenVR.Shutdown();
                            d3d?.Dispose();
                            d3d = null;
                            init = false;
                            nextAttempt = DateTime.UtcNow.AddSeconds(10);
                            SetStatus("attente", "SteamVR fermé");
                            // Leaves the event loop, because sys must not be used after Shutdown.
                            break;
                        }
                    }
                }

                // ---- État hôte → connecteur (toutes les secondes) ----
                if (DateTime.UtcNow >= nextStatus)
                {
                    nextStatus = DateTime.UtcNow.AddSeconds(1);
                    // If the connector has closed its end, the write throws IOException, which
                    // lands in the catch below and returns 0.
                    VrHostProtocol.WriteJson(pipe, writeLock,
                        VrHostProtocol.MsgType.Status,
                        new VrHostProtocol.HostStatus(state, detail));
                }

                // Sets the pace of the loop: queued messages, SteamVR events and the parent check
                // are each handled at most about 30 ms late.
                Thread.Sleep(30);
            }

            Log.Information("Hôte VR : connecteur parti — fin.");
            return 0;
        }
        catch (IOException)
        {
            return 0; // tombée du pipe : le connecteur n'existe plus.
        }
        finally
        {
            if (init)
            {
                foreach (var m in mirrors.Values) DestroyMirror(m, vrUp: true);
                OpenVR.Shutdown();
            }
            d3d?.Dispose();
        }
    }

    /// <summary>
    /// Raison pour ne pas lancer <c>OpenVR.Init</c>, ou null si on peut essayer.
    /// SteamVR doit être lancé (runtime installé non suffisant), et un OpenComposite
    /// installé au niveau système se ferait passer pour le runtime : on regarde
    /// le fichier openvrpaths.vrpath pour savoir quel runtime est déclaré.
    /// </summary>
    private static string? CanInit()
    {
        // Both the server and compositor processes must be running; an installed but idle SteamVR
        // yields a reason instead of an Init attempt.
        if (!IsRunning("vrserver") || !IsRunning("vrcompositor"))
        {
            return "SteamVR non lancé";
        }
        try
        {
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "openvr", "openvrpaths.vrpath");
            if (File.Exists(path))
            {
                // Only the first element of the "runtime" array is checked, upper-cased so the
                // substring match ignores case.
                using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.TryGetProperty("runtime", out var rt) &&
                    rt.ValueKind == System.Text.Json.JsonValueKind.Array &&
                    rt.GetArrayLength() > 0 &&
                    rt[0].ValueKind == System.Text.Json.JsonValueKind.String)
                {
                    var runtime = (rt[0].GetString() ?? string.Empty).ToUpperInvariant();
                    if (runtime.Contains("OPENCOMPOSITE", StringComparison.Ordinal) ||
                        runtime.Contains("OPENOVR", StringComparison.Ordinal))
                    {
                        return "OpenComposite installé au niveau système : " +
                               "overlays VR désactivés";
                    }
                }
            }
        }
        catch (IOException)
        {
        }
        catch (System.Text.Json.JsonException)
        {
        }
        catch (InvalidOperationException)
        {
        }
        // A missing, unreadable or malformed file counts as no obstacle, so Init is attempted.
        return null;
    }

    /// <summary>
    /// Device D3D11 sur l'adaptateur (GPU) effectivement affiché par le casque.
    /// Sur un PC hybride, le device par défaut (souvent l'iGPU) produirait des
    /// textures refusées par le compositor OpenVR (rendu noir).
    /// </summary>
    private static Device CreateDeviceForHmd()
    {
        ulong luid = 0;
        // luid stays 0 if OpenVR.System is null or no output device is reported, which leads to
        // the default hardware device below.
        OpenVR.System?.GetOutputDevice(ref luid, ETextureType.DirectX, IntPtr.Zero);
        if (luid != 0)
        {
            using var factory = new Factory1();
            for (var i = 0; i < factory.GetAdapterCount1(); i++)
            {
                using var adapter = factory.GetAdapter1(i);
                // SharpDX exposes the LUID as a long, so the unsigned value is cast to compare the
                // same 64 bits.
                if (adapter.Description1.Luid == (long)luid)
                {
                    Log.Information("Hôte VR : GPU du casque = {Gpu}.",
                        adapter.Description1.Description.Trim());
                    return new Device(adapter, DeviceCreationFlags.BgraSupport);
                }
            }
        }
        return new Device(SharpDX.Direct3D.DriverType.Hardware,
            DeviceCreationFlags.BgraSupport);
    }

    /// <summary>
    /// Returns the mirror once it has a live overlay, creating the dictionary entry and the overlay
    /// as needed. Returns null if the overlay interface is missing or creation fails; the entry
    /// then keeps Handle 0, so a later call retries.
    /// </summary>
    private static Mirror? GetOrCreate(Dictionary<string, Mirror> mirrors, string key)
    {
        if (!mirrors.TryGetValue(key, out var m))
        {
            m = new Mirror();
            mirrors[key] = m;
        }
        if (m.Handle != 0)
        {
            return m;
        }
        var overlay = OpenVR.Overlay;
        if (overlay is null)
        {
            return null;
        }
        ulong handle = 0;
        var err = overlay.CreateOverlay(OverlayKeyPrefix + key, "DORROVIK " + key, ref handle);
        if (err != EVROverlayError.None)
        {
            Log.Warning("Hôte VR : CreateOverlay({Key}) = {Err}.", key, err);
            return null;
        }
        m.Handle = handle;
        // Flags the overlay as premultiplied, matching the Format32bppPArgb pixels that PushFrame
        // uploads.
        overlay.SetOverlayFlag(handle, VROverlayFlags.IsPremultiplied, true);
        // Applies any placement that was stored before the overlay existed.
        ApplyPlacement(m);
        Log.Information("Hôte VR : overlay « {Key} » créé.", key);
        return m;
    }

    /// <summary>
    /// PNG → texture D3D11 → overlay. Recrée la texture si la taille de
    /// l'image a changé.
    /// </summary>
    private static void PushFrame(Device device, Mirror m, byte[] png)
    {
        var overlay = OpenVR.Overlay;
        if (overlay is null || m.Handle == 0)
        {
            return;
        }
        using var ms = new MemoryStream(png);
        // If the payload is not a decodable image, the Bitmap constructor throws
        // ArgumentException, which propagates out of Loop.
        using var bmp = new Bitmap(ms);
        var w = bmp.Width;
        var h = bmp.Height;
        if (w <= 0 || h <= 0)
        {
            return;
        }
        // For example, an 800x600 frame arriving after 640x480 ones disposes the old texture and
        // allocates a new one; same-size frames reuse the existing texture.
        if (m.Texture is null || m.Width != w || m.Height != h)
        {
            m.Texture?.Dispose();
            m.Texture = new Texture2D(device, new Texture2DDescription
            {
                Width = w,
                Height = h,
                MipLevels = 1,
                ArraySize = 1,
                Format = Format.B8G8R8A8_UNorm,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
            });
            m.Width = w;
            m.Height = h;
        }
        // LockBits converts the image to 32bpp premultiplied ARGB, stored in memory as B,G,R,A
        // bytes, which matches B8G8R8A8_UNorm. Its Stride is passed as the row pitch.
        var bitmapData = bmp.LockBits(new Rectangle(0, 0, w, h),
            Imaging.ImageLockMode.ReadOnly,
            Imaging.PixelFormat.Format32bppPArgb);
        try
        {
            device.ImmediateContext.UpdateSubresource(
                new SharpDX.DataBox(bitmapData.Scan0, bitmapData.Stride, 0),
                m.Texture,
                0);
        }
        finally
        {
            bmp.UnlockBits(bitmapData);
        }
        // Flush submits the copy before the texture pointer is handed to the compositor.
        device.ImmediateContext.Flush();

        var texture = new Texture_t
        {
            handle = m.Texture.NativePointer,
            eType = ETextureType.DirectX,
            eColorSpace = EColorSpace.Auto,
        };
        // On failure, an overlay not yet shown stays hidden, and the next frame tries again.
        var err = overlay.SetOverlayTexture(m.Handle, ref texture);
        if (err != EVROverlayError.None)
        {
            Log.Warning("Hôte VR : SetOverlayTexture = {Err} ({W}x{H}).", err, w, h);
            return;
        }
        if (!m.Shown)
        {
            overlay.ShowOverlay(m.Handle);
            m.Shown = true;
        }
    }

    private static void ApplyPlacement(Mirror m)
    {
        var overlay = OpenVR.Overlay;
        if (overlay is null || m.Handle == 0 || m.Placement is not { } pl)
        {
            return;
        }
        // Clamping means, for example, a width of 5 m becomes 3 m and an opacity of 0 becomes 0.1,
        // so the overlay never becomes fully transparent.
        overlay.SetOverlayWidthInMeters(m.Handle, Math.Clamp(pl.WidthMeters, 0.05f, 3f));
        overlay.SetOverlayAlpha(m.Handle, Math.Clamp(pl.Opacity, 0.1f, 1f));
        // Identity rotation; the last column offsets the overlay by RightX, UpY and ForwardZ in
        // the chosen reference space.
        var tf = new HmdMatrix34_t
        {
            m0 = 1, m1 = 0, m2 = 0, m3 = pl.RightX,
            m4 = 0, m5 = 1, m6 = 0, m7 = pl.UpY,
            m8 = 0, m9 = 0, m10 = 1, m11 = pl.ForwardZ,
        };
        // Fixed overlays are placed in seated space, so a Recenter moves them. Others are attached
        // to tracked device 0, the headset, and follow the head.
        if (pl.Fixed)
        {
            overlay.SetOverlayTransformAbsolute(
                m.Handle, ETrackingUniverseOrigin.TrackingUniverseSeated, ref tf);
        }
        else
        {
            overlay.SetOverlayTransformTrackedDeviceRelative(m.Handle, 0, ref tf);
        }
    }

    /// <summary>
    /// With vrUp false, the runtime call is skipped. Local state is always reset, so the next
    /// GetOrCreate creates a new overlay, PushFrame allocates a new texture and calls ShowOverlay
    /// again.
    /// </summary>
    private static void DestroyMirror(Mirror m, bool vrUp)
    {
        if (vrUp && m.Handle != 0)
        {
            OpenVR.Overlay?.DestroyOverlay(m.Handle);
        }
        m.Handle = 0;
        m.Shown = false;
        m.Texture?.Dispose();
        m.Texture = null;
    }

    private static bool IsRunning(string name)
    {
        // Each returned Process holds a handle, so all of them are disposed in finally whatever
        // the result.
        var ps = Process.GetProcessesByName(name);
        try
        {
            return ps.Length > 0;
        }
        finally
        {
            foreach (var p in ps)
            {
                p.Dispose();
            }
        }
    }

    private static string? ArgValue(string[] args, string name)
    {
        // Matches the flag case-insensitively and returns the next argument. For example,
        // ["--pipe","x","--parent","42"] gives "42" for --parent; a flag in last position gives
        // null.
        var i = Array.FindIndex(args, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }

    /// <summary>
    /// Copie hôte du miroir dessiné par le connecteur : un overlay SteamVR +
    /// sa texture D3D11.
    /// </summary>
    private sealed class Mirror
    {
        /// <summary>
        /// 0 means no overlay exists; GetOrCreate, PushFrame, ApplyPlacement and DestroyMirror all
        /// test it.
        /// </summary>
        public ulong Handle;
        public Texture2D? Texture;
        /// <summary>
        /// Width and Height record the current texture size and are compared with each decoded
        /// image to decide whether to reallocate.
        /// </summary>
        public int Width;
        public int Height;
        /// <summary>
        /// Set after the first successful SetOverlayTexture, so ShowOverlay is called once per
        /// overlay.
        /// </summary>
        public bool Shown;
        /// <summary>
        /// Survives DestroyMirror, so the same placement is applied again when the overlay is
        /// recreated.
        /// </summary>
        public VrHostProtocol.PlacementMsg? Placement;
    }
}

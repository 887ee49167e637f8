using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using GardaBex.Overlays;
using Serilog;
using Valve.VR;

namespace GardaBex.App.Vr;

/// <summary>
/// Owns the single OpenVR session used to mirror desktop overlays into a SteamVR headset.
/// </summary>
/// <remarks>
/// Mirror lifecycle:
/// <list type="number">
/// <item>Started explicitly via <see cref="Start"/>; <see cref="Register"/> is a no-op until then.</item>
/// <item>A timer pumps <c>CaptureFrameAsync</c> for each mirror, uploads the pixels to its
/// overlay handle via <c>SetOverlayRaw</c>, and repeats every tick.</item>
/// <item>A manifest (see <c>gardabex.vrmanifest</c>) is registered non-temporarily at
/// OpenVR init so SteamVR recognises the application.</item>
/// <item>Unregistering destroys the overlay handle; disposing stops the service.</item>
/// </list>
/// </remarks>
internal sealed class VrOverlayService : IVrMirrorRegistry, IDisposable
{
    private readonly ConcurrentDictionary<string, MirrorEntry> _mirrors = new();

    // Serialize OpenVR calls for SetOverlayRaw / SetOverlayTransform / ShowOverlay on the same handle.
    // The capture loop is async; OpenVR calls are synchronous and must be sequentialized.
    private static readonly object OvrLock = new();
    private const string AppKey = "com.dorlerio.connector";

    private System.Threading.Timer? _captureTimer;
    private bool _started;
    private bool _captureInFlight;

    // World-anchored "Fixe" mode: HMD pose captured at recentre. Used as the
    // base transform — every Fixe overlay is composed of this anchor pose plus its
    // offset in the HMD's local coordinate system. Null until the first capture.
    private HmdMatrix34_t? _fixeAnchorPose;

    /// <summary>Last OpenVR init error code. Useful for host diagnostics if Start() returns false.</summary>
    public EVRInitError LastInitError { get; private set; } = EVRInitError.None;

    /// <summary>Is the backend running and capturing mirrors?</summary>
    public bool IsActive => _started;

    /// <summary>
    /// Start the OpenVR session and the background capture loop. No-op if the service is already
    /// active. Returns true if SteamVR is reachable and the loop is running; false if init failed
    /// (runtime not running, hardware absent, OpenVR DLL missing) — in that case Register() calls
    /// are ignored gracefully and callers can skip wiring mirrors.
    /// </summary>
    public bool Start()
    {
        if (_started)
        {
            return true;
        }

        // OpenVR init as an overlay application.
        EVRInitError err = EVRInitError.None;
        try
        {
            var system = OpenVR.Init(ref err, EVRApplicationType.VRApplication_Overlay);
            if (err != EVRInitError.None || system is null)
            {
                // LastInitError is only set on this path. A missing DLL or an exception leaves the
                // previous value in place.
                LastInitError = err;
                Log.Warning("VR: OpenVR.Init failed ({Err}).", err);
                return false;
            }
        }
        catch (DllNotFoundException ex)
        {
            // Treat a missing native library as "SteamVR not available".
            Log.Warning(ex, "VR: openvr_api.dll missing next to the exe.");
            return false;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "VR: unexpected init failure.");
            return false;
        }

        // Register the app key + manifest so SteamVR labels the process "DORROVIK — Connector"
        // instead of "steamvr_room_view.exe" and shows its icon in Steam's VR dashboard.
        TryRegisterManifest();

        // _started is set before the timer exists, so a tick never sees the service as stopped
        // while it is running.
        _started = true;

        // Tick at ~3 Hz.
        _captureTimer = new System.Threading.Timer(
            _ => CaptureTick(),
            null,
            dueTime: TimeSpan.FromMilliseconds(333),
            period: TimeSpan.FromMilliseconds(333));

        Log.Information("VR: backend started — ready to mirror overlays.");
        return true;
    }

    /// <summary>Stop capturing, destroy overlays, shut down OpenVR. Safe to call multiple times.</summary>
    public void Stop()
    {
        if (!_started)
        {
            return;
        }

        // The timer is disposed first so no new tick begins while handles are destroyed. A tick
        // already running is waited for (each capture gives up after CaptureTimeout), so it
        // cannot push pixels through the handles destroyed below.
        _captureTimer?.Dispose();
        _captureTimer = null;
        SpinWait.SpinUntil(() => !_captureInFlight, CaptureTimeout + CaptureTimeout);

        try
        {
            foreach (var entry in _mirrors.Values)
            {
                if (entry.Handle != OpenVR.k_ulOverlayHandleInvalid)
                {
                    OpenVR.Overlay?.HideOverlay(entry.Handle);
                    OpenVR.Overlay?.DestroyOverlay(entry.Handle);
                }
            }
            _mirrors.Clear();
            // Overlays are destroyed before Shutdown because OpenVR.Overlay is not usable
            // afterwards.
            OpenVR.Shutdown();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "VR: shutdown error (non-fatal).");
        }
        finally
        {
            // This is cleared even when shutdown throws, so a later Start() tries a full init
            // again.
            _started = false;
        }
    }

    public void Dispose() => Stop();

    /// <summary>
    /// Register (or update) an overlay mirror keyed by <paramref name="key"/>. The first call for a
    /// given key creates an OpenVR overlay handle — subsequent calls just replace the source.
    /// </summary>
    public void Register(string key, IVrMirrorSource source, VrMirrorPlacement placement)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(placement);

        // Before Start(), or after a failed Start, mirrors are not queued. Callers must register
        // again once Start succeeds.
        if (!_started)
        {
            return; // SteamVR not running — no-op; callers can treat VR as optional.
        }

        // Updating an existing mirror keeps its handle and its failure and fallback state; only
        // the source and placement change.
        if (_mirrors.TryGetValue(key, out var existing))
        {
            existing.Source = source;
            existing.LastPlacement = placement;
            ApplyPlacement(existing.Handle, placement);
            return;
        }

        var ovr = OpenVR.Overlay;
        if (ovr is null) return;

        ulong handle = 0;
        // Serialize everything going through OpenVR.Overlay (creation, placement, show/hide,
        // SetOverlayRaw in CaptureTick).
        EVROverlayError ovErr;
        lock (OvrLock)
        {
            // The overlay key includes the mirror key, so each key needs its own OpenVR overlay.
            // Creating the same key twice would fail in OpenVR.
            ovErr = ovr.CreateOverlay($"com.dorlerio.connector.{key}", $"DORROVIK — {key}", ref handle);
            if (ovErr == EVROverlayError.None)
            {
                ovr.SetOverlayInputMethod(handle, VROverlayInputMethod.None);
            }
        }
        if (ovErr != EVROverlayError.None)
        {
            Log.Warning("VR: CreateOverlay({Key}) failed ({Err}).", key, ovErr);
            return;
        }

        // Placement is set before ShowOverlay, so the overlay never appears at a default position.
        ApplyPlacement(handle, placement);
        lock (OvrLock)
        {
            ovr.ShowOverlay(handle);
        }

        // This is stored only after successful creation, so every entry holds a valid handle. Two
        // concurrent Register calls for a new key could both create overlays, and the last one
        // written would win.
        _mirrors[key] = new MirrorEntry(key, handle, source) { LastPlacement = placement };
        Log.Information("VR: mirror '{Key}' registered.", key);
    }

    /// <summary>Replace placement (size / offsets) for an already-registered mirror. No-op if unknown.</summary>
    public void UpdatePlacement(string key, VrMirrorPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);
        if (!_mirrors.TryGetValue(key, out var entry))
        {
            return;
        }

        entry.LastPlacement = placement;
        ApplyPlacement(entry.Handle, placement);
    }

    /// <summary>Dispose the overlay handle for a given mirror key. No-op if unknown.</summary>
    public void Unregister(string key)
    {
        if (!_mirrors.TryRemove(key, out var entry))
        {
            return;
        }
        try
        {
            if (entry.Handle != OpenVR.k_ulOverlayHandleInvalid)
            {
                OpenVR.Overlay?.HideOverlay(entry.Handle);
                OpenVR.Overlay?.DestroyOverlay(entry.Handle);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "VR: unregister '{Key}' error.", key);
        }
        Log.Information("VR: mirror '{Key}' unregistered.", key);
    }

    /// <summary>
    /// Background tick: polls every registered mirror's <c>CaptureFrameAsync</c> and pushes the
    /// pixels into its OpenVR overlay. Mirrors are captured concurrently; a tick is skipped while
    /// the previous one is still running.
    /// </summary>
    private async void CaptureTick()
    {
        // The flag is a plain bool, not an atomic exchange. It only guards against overlap between
        // timer ticks, which cannot begin before this check has run.
        if (_captureInFlight || !_started) return;
        _captureInFlight = true;
        try
        {
            var ovr = OpenVR.Overlay;
            // The early return still goes through finally, so _captureInFlight is always cleared.
            if (ovr is null) return;

            // ToArray starts every capture before any await, so mirrors are captured in parallel.
            // Each CaptureOneAsync catches its own exceptions, so one bad mirror does not fault
            // WhenAll.
            var tasks = _mirrors.Values.Select(entry => CaptureOneAsync(ovr, entry)).ToArray();
            if (tasks.Length == 0) return;
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "VR: capture tick fatal error.");
        }
        finally
        {
            _captureInFlight = false;
        }
    }

    /// <summary>
    /// Captures one mirror's PNG and pushes it into its OpenVR overlay handle.
    ///
    /// Transport note: <c>SetOverlayRaw</c> with a CPU-side 4-byte/pixel buffer is used for the
    /// per-tick push; the <c>SetOverlayFromFile</c> path is only used after 3 consecutive
    /// SetOverlayRaw failures.
    /// </summary>
    private async Task CaptureOneAsync(CVROverlay ovr, MirrorEntry entry)
    {
        try
        {
            using var cts = new CancellationTokenSource(CaptureTimeout);
            var captureTask = entry.Source.CaptureFrameAsync(cts.Token);
            // The token is also passed to the capture, but the parallel Task.Delay means the
            // timeout is enforced even if the source ignores cancellation.
            var completed = await Task.WhenAny(captureTask, Task.Delay(CaptureTimeout)).ConfigureAwait(false);
            if (completed != captureTask)
            {
                // Cancel the capture so the abandoned task doesn't pile up.
                // The next tick starts a fresh attempt.
                await cts.CancelAsync().ConfigureAwait(false);
                if (!entry.LoggedTimeout)
                {
                    Log.Warning("VR: capture for {Key} timed out (>{Ms}ms) — overlay will retry next tick.",
                        entry.Key, (int)CaptureTimeout.TotalMilliseconds);
                    entry.LoggedTimeout = true;
                }
                // Observe the captureTask exception so the threadpool does not flag UnobservedTaskException.
                _ = captureTask.ContinueWith(static t => { _ = t.Exception; },
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.Default);
                return;
            }
            // This is reset only after a capture completes in time, so the timeout warning is
            // logged once per streak of timeouts, not once per tick.
            entry.LoggedTimeout = false;
            var png = await captureTask.ConfigureAwait(false);
            if (png is null || png.Length == 0)
            {
                if (!entry.LoggedEmptyCapture)
                {
                    Log.Warning("VR: capture for {Key} returned empty — WebView2 not yet rendering?", entry.Key);
                    entry.LoggedEmptyCapture = true;
                }
                return;
            }
            if (!entry.LoggedFirstCapture)
            {
                Log.Information("VR: first capture for {Key} — {Bytes} bytes.", entry.Key, png.Length);
                entry.LoggedFirstCapture = true;
            }

            if (!entry.UseFileFallback)
            {
                var ok = TryPushRaw(ovr, entry.Handle, png);
                if (ok)
                {
                    entry.RawFailureStreak = 0;
                    return;
                }

                entry.RawFailureStreak++;
                // Three failures in a row switch the mirror to the file path for good. The flag is
                // never cleared, so later raw successes are not tried.
                if (entry.RawFailureStreak >= 3)
                {
                    entry.UseFileFallback = true;
                    Log.Warning("VR: switching {Key} to file-based texture path after {N} consecutive SetOverlayRaw failures.",
                        entry.Key, entry.RawFailureStreak);
                }
            }

            // This is checked again on purpose: on the tick that reaches the third failure, the
            // same frame is pushed through the file path at once.
            if (entry.UseFileFallback)
            {
                var prev = entry.LastPushedBytes;
                // The comparison is against the last bytes pushed through the file path only. The
                // first fallback push always writes, because LastPushedBytes starts null.
                if (prev is not null && BytesEqual(prev, png)) return; // only write the file when pixels actually changed
                entry.LastPushedBytes = png;
                PushFromTempFile(ovr, entry, png);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "VR: capture for {Key} threw — skipping this tick.", entry.Key);
        }
    }

    /// <summary>
    /// Decodes PNG → RGBA → <c>SetOverlayRaw</c>. Returns false on any OpenVR error so the caller
    /// can track consecutive failures and switch transports.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static bool TryPushRaw(CVROverlay ovr, ulong handle, byte[] pngBytes)
    {
        try
        {
            using var ms = new MemoryStream(pngBytes);
            using var bitmap = new System.Drawing.Bitmap(ms);
            int w = bitmap.Width;
            int h = bitmap.Height;
            if (w <= 0 || h <= 0) return false;

            // Lock into system memory as 32bpp ARGB (byte order B,G,R,A).
            var rect = new System.Drawing.Rectangle(0, 0, w, h);
            var data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly,
                                       System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            byte[] buffer;
            try
            {
                // The copy goes row by row because data.Stride can include padding. The
                // destination rows are packed tightly at w * 4 bytes. For a 100×50 image that is a
                // 400-byte stride and a 20 000-byte buffer.
                var stride = w * 4;
                // checked() turns an oversized image into an OverflowException, which the outer
                // catch turns into false, rather than letting the size wrap around.
                buffer = new byte[checked(stride * h)];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, buffer, y * stride, stride);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            // Swap B and R so the buffer is RGBA for SetOverlayRaw.
            for (int i = 0; i + 3 < buffer.Length; i += 4)
            {
                (buffer[i], buffer[i + 2]) = (buffer[i + 2], buffer[i]);
            }

            // The buffer is pinned so the GC cannot move it while native OpenVR reads from the raw
            // pointer.
            var handleBuf = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                EVROverlayError err;
                lock (OvrLock)
                {
                    // The last argument is bytes per pixel, which matches the 4-byte RGBA layout
                    // built above.
                    err = ovr.SetOverlayRaw(handle, handleBuf.AddrOfPinnedObject(), (uint)w, (uint)h, 4);
                }
                if (err != EVROverlayError.None)
                {
                    Log.Warning("VR: SetOverlayRaw failed ({Err}) {W}x{H}.", err, w, h);
                    return false;
                }
                return true;
            }
            finally
            {
                handleBuf.Free();
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "VR: TryPushRaw failed.");
            return false;
        }
    }

    /// <summary>
    /// Atomic PNG write + <c>SetOverlayFromFile</c>. Only used after SetOverlayRaw has failed
    /// N times in a row. Per-mirror temp path so multiple mirrors don't contend.
    /// </summary>
    private void PushFromTempFile(CVROverlay ovr, MirrorEntry entry, byte[] pngBytes)
    {
        try
        {
            // The key is put straight into the file name, so every mirror gets its own file. Two
            // services sharing a key would write to the same path.
            var finalPath = Path.Combine(Path.GetTempPath(), $"dorrovik_vr_{entry.Key}.png");
            var tmp = finalPath + ".tmp";
            // The bytes are written to a .tmp file and then moved into place, so
            // SetOverlayFromFile never reads a half-written PNG.
            File.WriteAllBytes(tmp, pngBytes);
            File.Move(tmp, finalPath, overwrite: true);

            EVROverlayError err;
            lock (OvrLock)
            {
                err = ovr.SetOverlayFromFile(entry.Handle, finalPath);

                // Re-apply width and transform under the same lock after each
                // SetOverlayFromFile call.
                if (err == EVROverlayError.None && entry.LastPlacement is { } placement)
                {
                    ovr.SetOverlayWidthInMeters(entry.Handle, placement.WidthMeters);
                    if (placement.WorldAnchored)
                    {
                        // With no anchor captured yet, BuildTransform's offset is used as an
                        // absolute standing-space position.
                        var t = _fixeAnchorPose is { } anchor
                            ? ComposeFixeWorldTransform(anchor, placement)
                            : BuildTransform(placement);
                        ovr.SetOverlayTransformAbsolute(entry.Handle, ETrackingUniverseOrigin.TrackingUniverseStanding, ref t);
                    }
                    else
                    {
                        var t = BuildTransform(placement);
                        ovr.SetOverlayTransformTrackedDeviceRelative(entry.Handle, OpenVR.k_unTrackedDeviceIndex_Hmd, ref t);
                    }
                }
            }
            if (err != EVROverlayError.None)
            {
                Log.Warning("VR: SetOverlayFromFile fallback failed ({Err}) for {Key}.", err, entry.Key);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "VR: PushFromTempFile failed for {Key}.", entry.Key);
        }
    }

    /// <summary>
    /// Applies the cockpit placement to the OpenVR overlay: width (physical size) and 3×4 transform
    /// (position offset). HMD-relative overlays use an identity-rotation matrix at offset (x, y, z);
    /// world-anchored overlays are composed with the captured anchor pose.
    /// </summary>
    private void ApplyPlacement(ulong handle, VrMirrorPlacement p)
    {
        var ovr = OpenVR.Overlay;
        if (ovr is null || handle == OpenVR.k_ulOverlayHandleInvalid) return;

        lock (OvrLock)
        {
            ovr.SetOverlayWidthInMeters(handle, p.WidthMeters);
            if (p.WorldAnchored)
            {
                // Fixe mode: absolute transform = anchor HMD pose + placement offset in HMD-local
                // frame. The anchor is captured on first use if none exists yet.
                if (_fixeAnchorPose is null)
                {
                    // This runs while OvrLock is held. TryCaptureHmdPose only uses OpenVR.System
                    // and takes no lock, so there is no re-entry.
                    TryCaptureHmdPose();
                }
                // If TryCaptureHmdPose failed (no tracked HMD), the placement offset is used
                // directly in standing space. The overlay then sits near the tracking origin until
                // the next recentre.
                var t = _fixeAnchorPose is { } anchor
                    ? ComposeFixeWorldTransform(anchor, p)
                    : BuildTransform(p);
                ovr.SetOverlayTransformAbsolute(handle, ETrackingUniverseOrigin.TrackingUniverseStanding, ref t);
            }
            else
            {
                var t = BuildTransform(p);
                ovr.SetOverlayTransformTrackedDeviceRelative(handle, OpenVR.k_unTrackedDeviceIndex_Hmd, ref t);
            }
        }
    }

    /// <summary>
    /// Captures the current HMD pose as the anchor for every "Fixe" overlay. No-op when not active.
    /// </summary>
    public void RecenterFixeAnchorOnHmd()
    {
        if (!_started) return;
        if (!TryCaptureHmdPose()) return;

        // Re-apply placement on every Fixe mirror so they snap to the new anchor immediately.
        foreach (var entry in _mirrors.Values)
        {
            if (entry.LastPlacement is { WorldAnchored: true })
            {
                ApplyPlacement(entry.Handle, entry.LastPlacement);
            }
        }
    }

    /// <summary>
    /// Reads the HMD pose into <see cref="_fixeAnchorPose"/>. Returns false if no HMD is tracked,
    /// leaving the previous anchor untouched.
    /// </summary>
    private bool TryCaptureHmdPose()
    {
        var sys = OpenVR.System;
        if (sys is null) return false;
        var poses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
        sys.GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin.TrackingUniverseStanding, 0f, poses);
        var hmd = poses[OpenVR.k_unTrackedDeviceIndex_Hmd];
        if (!hmd.bPoseIsValid)
        {
            Log.Warning("VR: cannot recentre Fixe — HMD pose invalid (headset on desk?).");
            return false;
        }
        _fixeAnchorPose = hmd.mDeviceToAbsoluteTracking;
        return true;
    }

    /// <summary>
    /// Composes the anchor HMD pose with the placement Right/Up/Forward offsets in the HMD's
    /// local frame. Returns a new absolute-tracking matrix: rotation = HMD rotation, translation =
    /// anchor translation + offset × HMD basis vectors. Rotation columns are read as
    /// <c>m0,m4,m8</c> (right), <c>m1,m5,m9</c> (up), <c>m2,m6,m10</c> (fwd).
    /// </summary>
    private static HmdMatrix34_t ComposeFixeWorldTransform(HmdMatrix34_t anchor, VrMirrorPlacement p)
    {
        // Rotation columns (already unit-length, no need to normalize).
        var rx = anchor.m0; var ry = anchor.m4; var rz = anchor.m8;   // HMD +X (right)
        // The 3×4 matrix is row-major, so each basis vector is read down a column, not across a
        // row.
        var ux = anchor.m1; var uy = anchor.m5; var uz = anchor.m9;   // HMD +Y (up)
        var fx = anchor.m2; var fy = anchor.m6; var fz = anchor.m10;  // HMD +Z

        // Translation = anchor.translation + p.Right * rightCol + p.Up * upCol + p.Forward * fwdCol.
        var tx = anchor.m3 + (rx * p.RightX) + (ux * p.UpY) + (fx * p.ForwardZ);
        var ty = anchor.m7 + (ry * p.RightX) + (uy * p.UpY) + (fy * p.ForwardZ);
        var tz = anchor.m11 + (rz * p.RightX) + (uz * p.UpY) + (fz * p.ForwardZ);

        // Rotation is copied unchanged from the anchor, so a Fixe overlay faces wherever the
        // headset faced at recentre; only its position is offset.
        return new HmdMatrix34_t
        {
            m0 = rx, m1 = ux, m2 = fx, m3 = tx,
            m4 = ry, m5 = uy, m6 = fy, m7 = ty,
            m8 = rz, m9 = uz, m10 = fz, m11 = tz,
        };
    }

    private static HmdMatrix34_t BuildTransform(VrMirrorPlacement p)
    {
        // Identity rotation; translation = (right, up, forward).
        return new HmdMatrix34_t
        {
            m0 = 1f, m1 = 0f, m2 = 0f, m3 = p.RightX,
            m4 = 0f, m5 = 1f, m6 = 0f, m7 = p.UpY,
            m8 = 0f, m9 = 0f, m10 = 1f, m11 = p.ForwardZ,
        };
    }

    /// <summary>Tells SteamVR this process uses our app key so overlays group under "DORROVIK — Connector".</summary>
    private static void TryRegisterManifest()
    {
        try
        {
            var manifestPath = ResolveManifestPath();
            if (manifestPath is null)
            {
                Log.Warning("VR: gardabex.vrmanifest not found next to the exe. SteamVR dashboard popup will appear on connect.");
                return;
            }

            var apps = OpenVR.Applications;
            if (apps is null)
            {
                Log.Warning("VR: OpenVR Applications interface unavailable — cannot register manifest.");
                return;
            }

            // false means the manifest is registered permanently, so it stays after the process
            // exits.
            var addErr = apps.AddApplicationManifest(manifestPath, false);
            // A failed registration is logged; IdentifyApplication is attempted either way.
            if (addErr != EVRApplicationError.None && addErr != EVRApplicationError.UnknownApplication
                && addErr.ToString() != "ApplicationAlreadyExists")
            {
                Log.Warning("VR: AddApplicationManifest failed ({Err}) for {Path}.", addErr, manifestPath);
            }
            else
            {
                Log.Information("VR: manifest registered ({Path}).", manifestPath);
            }

            // Identification uses the manifest's app key and runs even when adding the manifest
            // failed.
            var idErr = apps.IdentifyApplication((uint)Environment.ProcessId, AppKey);
            if (idErr != EVRApplicationError.None)
            {
                Log.Warning("VR: IdentifyApplication({Key}) failed ({Err}) — SteamVR will keep showing the dashboard popup.",
                    AppKey, idErr);
            }
            else
            {
                Log.Information("VR: identified as '{Key}'.", AppKey);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "VR: manifest registration threw.");
        }
    }

    private static string? ResolveManifestPath()
    {
        // AppContext.BaseDirectory is tried first. The main module path is a second guess, for
        // cases where the two directories differ.
        var baseDir = AppContext.BaseDirectory;
        if (!string.IsNullOrEmpty(baseDir))
        {
            var direct = Path.Combine(baseDir, "gardabex.vrmanifest");
            if (File.Exists(direct)) return direct;
        }
        // Fallback: look next to the running executable.
        var exeDir = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName is { Length: > 0 } exePath
            ? Path.GetDirectoryName(exePath)
            : null;
        if (!string.IsNullOrEmpty(exeDir))
        {
            var alt = Path.Combine(exeDir, "gardabex.vrmanifest");
            if (File.Exists(alt)) return alt;
        }
        return null;
    }

    /// <summary>Byte-wise equality without allocating — fast path for the capture loop.</summary>
    private static bool BytesEqual(byte[] a, byte[] b)
    {
        if (a.Length != b.Length) return false;
        // Equal lengths are required before SequenceEqual. A PNG of a different size always counts
        // as changed.
        return a.AsSpan().SequenceEqual(b);
    }

    private static readonly TimeSpan CaptureTimeout = TimeSpan.FromMilliseconds(1500);

    private sealed class MirrorEntry(string key, ulong handle, IVrMirrorSource source)
    {
        /// <summary>
        /// Handle cannot change, so re-registering a key reuses the overlay. The Logged* flags keep
        /// each kind of warning to one log line per mirror.
        /// </summary>
        public string Key { get; } = key;
        public ulong Handle { get; } = handle;
        public IVrMirrorSource Source { get; set; } = source;
        public bool LoggedFirstCapture { get; set; } = false;
        public bool LoggedEmptyCapture { get; set; } = false;
        public bool LoggedTimeout { get; set; } = false;
        public bool UseFileFallback { get; set; } = false;
        public int RawFailureStreak { get; set; } = 0;
        public VrMirrorPlacement? LastPlacement { get; set; }
        public byte[]? LastPushedBytes { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SharpDX.DirectInput;

namespace GardaBex.App.Input;

/// <summary>
/// Service de capture des boutons du volant via DirectInput, pour le module
/// Direction de Course.
///
/// Architecture :
///   - 1 thread dédié en background qui poll DirectInput à 10Hz
///   - Détecte tous les joysticks/wheels branchés
///   - Émet ButtonPressed et ButtonReleased (bouton + nom du périphérique)
///
/// Robuste aux périphériques déconnectés : on tente à nouveau l'enumération
/// toutes les 5 secondes pour capter un volant branché plus tard.
/// </summary>
public sealed class WheelInputService : IDisposable
{
    /// <summary>
    /// Both events are raised on the polling thread, not the UI thread; handlers must marshal
    /// themselves.
    /// </summary>
    public event EventHandler<(DeviceButton Binding, string DeviceName)>? ButtonPressed;
    public event EventHandler<(DeviceButton Binding, string DeviceName)>? ButtonReleased;

    private readonly DirectInput _di = new();
    private readonly List<TrackedDevice> _devices = new();
    private readonly object _lock = new();
    private CancellationTokenSource? _cts;
    private Thread? _thread;
    private DateTime _lastEnumerationUtc = DateTime.MinValue;

    /// <summary>Identifiant d'un bouton de périphérique. Le GUID est
    /// celui du joystick, l'index est l'offset dans JoystickState.Buttons[].</summary>
    public sealed record DeviceButton(Guid DeviceGuid, int ButtonIndex)
    {
        /// <summary>
        /// Round-trips with Parse, e.g. a GUID followed by "#3" parses back to index 3.
        /// </summary>
        public override string ToString() => $"{DeviceGuid:D}#{ButtonIndex}";

        public static DeviceButton? Parse(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            // LastIndexOf, because the GUID part never contains '#'; hash <= 0 rejects a missing
            // separator or an empty GUID part.
            int hash = s.LastIndexOf('#');
            if (hash <= 0) return null;
            if (!Guid.TryParse(s[..hash], out var g)) return null;
            // A negative index parses without error; nothing here range-checks it.
            if (!int.TryParse(s[(hash + 1)..], out var i)) return null;
            return new DeviceButton(g, i);
        }
    }

    private sealed class TrackedDevice
    {
        public required Guid InstanceGuid { get; init; }
        public required string ProductName { get; init; }
        public required Joystick Joystick { get; init; }
        /// <summary>
        /// Starts empty and is resized on the first poll, so buttons already held at connection
        /// fire ButtonPressed once.
        /// </summary>
        public bool[] LastState { get; set; } = Array.Empty<bool>();
    }

    public void Start()
    {
        // A second Start is a no-op while a thread exists; Stop clears _thread so Start can run
        // again.
        if (_thread != null) return;
        _cts = new CancellationTokenSource();
        _thread = new Thread(() => Loop(_cts.Token))
        {
            IsBackground = true,
            Name = "DORROVIK.WheelInputService",
            Priority = ThreadPriority.BelowNormal, // pas de besoin temps réel
        };
        _thread.Start();
    }

    public void Stop()
    {
        try { _cts?.Cancel(); } catch (ObjectDisposedException) { }
        // Waits at most 250 ms (over two 100 ms sleeps) and then disposes devices even if the loop
        // is still running.
        _thread?.Join(250);
        _thread = null;
        DisposeDevices();
    }

    public void Dispose()
    {
        Stop();
        _cts?.Dispose();
        try { _di.Dispose(); } catch (SharpDX.SharpDXException) { }
    }

    /// <summary>Liste des joysticks actuellement connectés (pour UI de binding).</summary>
    public IReadOnlyList<(Guid Guid, string Name)> ListDevices()
    {
        lock (_lock)
            return _devices.Select(d => (d.InstanceGuid, d.ProductName)).ToList();
    }

    // ---------- Loop principale ----------

    private void Loop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                // Enumeration runs on the polling thread, so _lastEnumerationUtc needs no lock.
                EnumerateIfDue(token);
                PollOnce();
            }
            catch (SharpDX.SharpDXException) { /* device unplugged.. skip */ }
            catch (ObjectDisposedException) { break; }
            catch (InvalidOperationException) { /* event handler error */ }
            catch (AccessViolationException) { /* DirectInput parfois */ }

            try
            {
                Thread.Sleep(100); // 10 Hz
            }
            catch (ThreadInterruptedException) { break; }
        }
    }

    private void EnumerateIfDue(CancellationToken token)
    {
        var now = DateTime.UtcNow;
        // MinValue as the initial stamp makes the first call enumerate immediately.
        if ((now - _lastEnumerationUtc).TotalSeconds < 5) return;
        _lastEnumerationUtc = now;

        // Enumerated outside the lock so ListDevices is not blocked during a slow device scan.
        var instances = _di.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
        lock (_lock)
        {
            // A Stop during the scan has already disposed the devices: nothing is added after it.
            if (token.IsCancellationRequested) return;
            // Déconnexions
            for (int i = _devices.Count - 1; i >= 0; i--)
            {
                var existing = _devices[i];
                if (!instances.Any(inst => inst.InstanceGuid == existing.InstanceGuid))
                {
                    try { existing.Joystick.Unacquire(); } catch { }
                    try { existing.Joystick.Dispose(); } catch { }
                    _devices.RemoveAt(i);
                }
            }

            // Connexions nouvelles
            foreach (var inst in instances)
            {
                if (_devices.Any(d => d.InstanceGuid == inst.InstanceGuid)) continue;
                Joystick? joy = null;
                try
                {
                    joy = new Joystick(_di, inst.InstanceGuid);
                    joy.Properties.BufferSize = 64;
                    joy.Acquire();
                    _devices.Add(new TrackedDevice
                    {
                        InstanceGuid = inst.InstanceGuid,
                        ProductName = string.IsNullOrWhiteSpace(inst.ProductName)
                            ? inst.InstanceName ?? "Device"
                            : inst.ProductName,
                        Joystick = joy,
                    });
                }
                catch (SharpDX.SharpDXException)
                {
                    // Unable to acquire, retry later with a new handle; this one is released.
                    try { joy?.Dispose(); } catch (SharpDX.SharpDXException) { }
                }
            }
        }
    }

    private void PollOnce()
    {
        TrackedDevice[] snapshot;
        // Works on a copy so events are raised outside the lock and a handler can call ListDevices
        // without deadlock.
        lock (_lock) snapshot = _devices.ToArray();

        foreach (var dev in snapshot)
        {
            try
            {
                dev.Joystick.Poll();
                var state = dev.Joystick.GetCurrentState();
                if (state == null) continue;

                var buttons = state.Buttons; // bool[]
                // A length change resets all history, so any button held at that moment fires a
                // fresh press.
                if (dev.LastState.Length != buttons.Length)
                    dev.LastState = new bool[buttons.Length];

                for (int i = 0; i < buttons.Length; i++)
                {
                    bool now = buttons[i];
                    bool prev = dev.LastState[i];
                    if (now && !prev)
                    {
                        try
                        {
                            ButtonPressed?.Invoke(this, (new DeviceButton(dev.InstanceGuid, i), dev.ProductName));
                        }
                        catch (Exception) { /* handler threw — keep loop alive */ }
                    }
                    else if (!now && prev)
                    {
                        try
                        {
                            ButtonReleased?.Invoke(this, (new DeviceButton(dev.InstanceGuid, i), dev.ProductName));
                        }
                        catch (Exception) { }
                    }
                    // Updated even if a handler threw, so one failing handler does not make the
                    // same press repeat every cycle.
                    dev.LastState[i] = now;
                }
            }
            catch (SharpDX.SharpDXException)
            {
                // Device momentanément inaccessible — on tente de le ré-acquérir
                try { dev.Joystick.Acquire(); } catch (SharpDX.SharpDXException) { }
            }
        }
    }

    private void DisposeDevices()
    {
        lock (_lock)
        {
            foreach (var dev in _devices)
            {
                try { dev.Joystick.Unacquire(); } catch (SharpDX.SharpDXException) { }
                try { dev.Joystick.Dispose(); } catch (SharpDX.SharpDXException) { }
            }
            _devices.Clear();
        }
    }
}

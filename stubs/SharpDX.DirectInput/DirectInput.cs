// Stand-in for SharpDX.DirectInput: one virtual wheel whose pressed buttons are read from the text file named by GARDABEX_WHEEL_BUTTONS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SharpDX.DirectInput;

public enum DeviceClass { All = 0, Device = 1, Pointer = 2, Keyboard = 3, GameControl = 4 }

[Flags]
public enum DeviceEnumerationFlags { AllDevices = 0, AttachedOnly = 1 }

public class DeviceInstance
{
    public Guid InstanceGuid { get; set; }
    public string InstanceName { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
}

/// <summary>
/// Lists the virtual wheel while GARDABEX_WHEEL_BUTTONS names a file; the file holds the numbers
/// of the buttons held down (0-based, separated by spaces, commas or new lines).
/// </summary>
public class DirectInput : IDisposable
{
    public const string ButtonsFileVariable = "GARDABEX_WHEEL_BUTTONS";
    public static readonly Guid VirtualWheelGuid = new("6a3f0c1e-5b2d-4e8f-9a71-0d2c4b6e8f10");

    internal static string? ButtonsFile => Environment.GetEnvironmentVariable(ButtonsFileVariable) is { Length: > 0 } f ? f : null;

    public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
    {
        // The flags are ignored and only the one virtual wheel is ever listed; SharpDX asks
        // DirectInput for every matching device.
        if (ButtonsFile == null || (deviceClass != DeviceClass.GameControl && deviceClass != DeviceClass.All))
            return new List<DeviceInstance>();
        return new List<DeviceInstance>
        {
            new() { InstanceGuid = VirtualWheelGuid, InstanceName = "Virtual Wheel", ProductName = "GardaBex Virtual Wheel" },
        };
    }

    public void Dispose() { }
}

public class DeviceProperties
{
    public int BufferSize { get; set; }
}

public class JoystickState
{
    public bool[] Buttons { get; } = new bool[128];
}

public class Joystick : IDisposable
{
    private bool _acquired;

    public Joystick(DirectInput directInput, Guid deviceGuid)
    {
        if (deviceGuid != DirectInput.VirtualWheelGuid)
            throw new SharpDXException(unchecked((int)0x80040154), "Device not found");
    }

    public DeviceProperties Properties { get; } = new();

    public void Acquire() => _acquired = true;
    public void Unacquire() => _acquired = false;
    public void Poll() { if (!_acquired) throw new SharpDXException(unchecked((int)0x8007000C), "Not acquired"); }

    /// <summary>
    /// Works whether or not Acquire was called, while SharpDX throws a SharpDXException for a
    /// device that is not acquired.
    /// </summary>
    public JoystickState GetCurrentState()
    {
        var state = new JoystickState();
        var file = DirectInput.ButtonsFile;
        if (file == null || !File.Exists(file)) return state;
        string text;
        try { text = File.ReadAllText(file); }
        catch (IOException) { return state; }
        foreach (var part in text.Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            if (int.TryParse(part, out var i) && i >= 0 && i < state.Buttons.Length) state.Buttons[i] = true;
        return state;
    }

    public void Dispose() => _acquired = false;
}

// Stand-in for Valve's OpenVR C# binding (Valve.VR): OpenVR.Init always reports that no VR runtime is installed.
using System;
using System.Runtime.InteropServices;

namespace Valve.VR;

public enum EVRInitError { None = 0, Unknown = 1, Init_InstallationNotFound = 100, Init_NotInitialized = 109 }
public enum EVRApplicationType { VRApplication_Other = 0, VRApplication_Scene = 1, VRApplication_Overlay = 2, VRApplication_Background = 3 }
public enum ETrackingUniverseOrigin { TrackingUniverseSeated = 0, TrackingUniverseStanding = 1, TrackingUniverseRawAndUncalibrated = 2 }
public enum EVREventType { VREvent_None = 0, VREvent_Quit = 700 }
public enum ETextureType { Invalid = -1, DirectX = 0, OpenGL = 1, Vulkan = 2 }
public enum EColorSpace { Auto = 0, Gamma = 1, Linear = 2 }
public enum EVROverlayError { None = 0, UnknownOverlay = 10, InvalidHandle = 11 }
public enum VROverlayFlags { IsPremultiplied = 21 }

[StructLayout(LayoutKind.Sequential)]
public struct VREvent_t
{
    public uint eventType;
    public uint trackedDeviceIndex;
    public float eventAgeSeconds;
}

[StructLayout(LayoutKind.Sequential)]
public struct Texture_t
{
    public IntPtr handle;
    public ETextureType eType;
    public EColorSpace eColorSpace;
}

[StructLayout(LayoutKind.Sequential)]
public struct HmdMatrix34_t
{
    public float m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11;
}

public class CVRSystem
{
    /// <summary>
    /// Always returns false and leaves the event as given, so no event ever arrives, a quit
    /// included; the real binding returns true while runtime events are queued.
    /// </summary>
    public bool PollNextEvent(ref VREvent_t pEvent, uint uncbVREvent) => false;
    public void AcknowledgeQuit_Exiting() { }
    public void GetOutputDevice(ref ulong pnDevice, ETextureType textureType, IntPtr pInstance) { }
}

public class CVRChaperone
{
    public void ResetZeroPose(ETrackingUniverseOrigin eTrackingUniverseOrigin) { }
}

public class CVROverlay
{
    /// <summary>
    /// Always fails with InvalidHandle and leaves the handle unchanged, whereas the real runtime
    /// creates the overlay and writes its handle.
    /// </summary>
    public EVROverlayError CreateOverlay(string pchOverlayKey, string pchOverlayName, ref ulong pOverlayHandle) => EVROverlayError.InvalidHandle;
    public EVROverlayError DestroyOverlay(ulong ulOverlayHandle) => EVROverlayError.None;
    public EVROverlayError SetOverlayFlag(ulong ulOverlayHandle, VROverlayFlags eOverlayFlag, bool bEnabled) => EVROverlayError.None;
    public EVROverlayError SetOverlayTexture(ulong ulOverlayHandle, ref Texture_t pTexture) => EVROverlayError.InvalidHandle;
    public EVROverlayError ShowOverlay(ulong ulOverlayHandle) => EVROverlayError.None;
    public EVROverlayError SetOverlayWidthInMeters(ulong ulOverlayHandle, float fWidthInMeters) => EVROverlayError.None;
    public EVROverlayError SetOverlayAlpha(ulong ulOverlayHandle, float fAlpha) => EVROverlayError.None;
    public EVROverlayError SetOverlayTransformAbsolute(ulong ulOverlayHandle, ETrackingUniverseOrigin eTrackingOrigin, ref HmdMatrix34_t pmatTrackingOriginToOverlayTransform) => EVROverlayError.None;
    public EVROverlayError SetOverlayTransformTrackedDeviceRelative(ulong ulOverlayHandle, uint unTrackedDevice, ref HmdMatrix34_t pmatTrackedDeviceToOverlayTransform) => EVROverlayError.None;
}

public class OpenVR
{
    /// <summary>No runtime here: every Init fails with Init_InstallationNotFound and no interface is handed out.</summary>
    public static CVRSystem? Init(ref EVRInitError peError, EVRApplicationType eApplicationType = EVRApplicationType.VRApplication_Scene, string pchStartupInfo = "")
    {
        peError = EVRInitError.Init_InstallationNotFound;
        return null;
    }

    public static void Shutdown() { }

    public static CVRSystem? System => null;
    public static CVRChaperone? Chaperone => null;
    public static CVROverlay? Overlay => null;
}

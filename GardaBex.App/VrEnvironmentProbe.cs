using System.Diagnostics;
using System.Text.Json;
using Microsoft.Win32;

namespace GardaBex.App;

/// <summary>
/// Reads the PC's VR setup for the logs and the status line. The DORROVIK VR overlays live in
/// SteamVR, but LMU renders through whichever OpenXR runtime is active (Khronos registry key, or
/// the XR_RUNTIME_JSON variable that overrides it): with another runtime (Oculus, WMR, Virtual
/// Desktop…) the overlays exist but never show in the headset.
/// </summary>
internal static class VrEnvironmentProbe
{
    private const string KhronosKey = @"SOFTWARE\Khronos\OpenXR\1";

    /// <summary>
    /// Name of the OpenXR runtime LMU will use (the manifest's runtime.name, else the manifest's
    /// file name), or null when none is declared.
    /// </summary>
    public static string? EffectiveRuntimeName()
    {
        var manifest = Environment.GetEnvironmentVariable("XR_RUNTIME_JSON");
        if (string.IsNullOrWhiteSpace(manifest))
        {
            using var key = Registry.LocalMachine.OpenSubKey(KhronosKey);
            manifest = key?.GetValue("ActiveRuntime") as string;
        }
        if (string.IsNullOrWhiteSpace(manifest)) return null;
        try
        {
            if (File.Exists(manifest))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(manifest));
                if (doc.RootElement.TryGetProperty("runtime", out var rt) && rt.ValueKind == JsonValueKind.Object
                    && rt.TryGetProperty("name", out var name) && name.ValueKind == JsonValueKind.String
                    && !string.IsNullOrWhiteSpace(name.GetString()))
                    return name.GetString();
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        catch (JsonException) { }
        return Path.GetFileNameWithoutExtension(manifest);
    }

    /// <summary>SteamVR's manifest is steamxr_win64.json and names itself "SteamVR".</summary>
    public static bool IsSteamVrRuntime(string runtimeName) =>
        runtimeName.Contains("SteamVR", StringComparison.OrdinalIgnoreCase)
        || runtimeName.Contains("steamxr", StringComparison.OrdinalIgnoreCase);

    /// <summary>Logs one line describing the VR environment; never throws (runs on the pool).</summary>
    public static void Run(string reason)
    {
        try
        {
            string? runtime = null;
            try { runtime = EffectiveRuntimeName(); }
            catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException) { }
            var steamVr = IsRunning("vrserver") && IsRunning("vrcompositor");
            var headsetApps = string.Join(", ", new[] { "OVRServer_x64", "VirtualDesktop.Streamer", "MixedRealityPortal", "PimaxClient" }
                .Where(IsRunning));
            Serilog.Log.Information(
                "Sonde VR ({Reason}) : runtime OpenXR = {Runtime}{Foreign}, SteamVR lancé = {SteamVr}, autres logiciels casque = {Apps}.",
                reason, runtime ?? "aucun",
                runtime is not null && !IsSteamVrRuntime(runtime) ? " (pas SteamVR : overlays invisibles en jeu)" : string.Empty,
                steamVr, headsetApps.Length == 0 ? "aucun" : headsetApps);
        }
        catch (Exception ex)
        {
            Serilog.Log.Debug(ex, "Sonde VR ({Reason}) en échec.", reason);
        }
    }

    private static bool IsRunning(string name)
    {
        var ps = Process.GetProcessesByName(name);
        try { return ps.Length > 0; }
        finally { foreach (var p in ps) p.Dispose(); }
    }
}

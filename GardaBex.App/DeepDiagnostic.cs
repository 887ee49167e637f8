using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Serilog;

namespace GardaBex.App;

/// <summary>
/// In-depth LMU ↔ connector check behind the Diagnostic button: goes past
/// <see cref="LmuInstallDetector.RunDiagnostic"/> to the causes seen in support (the game run
/// from another folder than the one holding the plugin, a DLL blocked by Windows after a
/// download, a BOM-encoded CustomPluginVariables.json that makes LMU drop every plugin, stray
/// "… (1).dll" copies, the missing Visual C++ 2013 runtime the plugin depends on), and the
/// repairs offered for each.
/// </summary>
internal static class DeepDiagnostic
{
    private const string ZoneStream = ":Zone.Identifier";
    public const string VcRedistDownloadPage = "https://www.microsoft.com/en-us/download/details.aspx?id=40784";

    /// <summary>What the in-depth check found. Paths are null when unknown.</summary>
    public sealed record Result(
        string? LmuPath,
        string? DllPath,
        bool DllExists,
        bool DllBlocked,
        string? JsonPath,
        string? JsonEncodingProblem,
        bool GameRunning,
        string? RunningExeDir,
        int ModulesInspected,
        bool PluginModuleLoaded,
        IReadOnlyList<string> Duplicates,
        bool VcRuntimePresent)
    {
        /// <summary>Game folder and plugin folder agree (or one of them is unknown).</summary>
        public bool SameDir => RunningExeDir is null || LmuPath is null || PathsEqual(RunningExeDir, LmuPath);
    }

    /// <summary>What the window proposes, in the order the checks decide it.</summary>
    public enum Verdict { AllGood, Install, Blocked, Json, Double, Vcrt, Dupes, Launch, NoPlugins, OnTrack }

    public static Result Run(string? lmuPath)
    {
        string? dllPath = null, jsonPath = null, encoding = null;
        bool dllExists = false, blocked = false;
        var dupes = new List<string>();
        if (lmuPath is not null)
        {
            dllPath = Path.Combine(lmuPath, "Plugins", LmuInstallDetector.PluginDllName);
            dllExists = File.Exists(dllPath);
            blocked = dllExists && IsBlocked(dllPath);
            jsonPath = Path.Combine(lmuPath, "UserData", "player", LmuInstallDetector.CustomPluginVarsFile);
            encoding = ReadEncodingProblem(jsonPath);
            dupes.AddRange(FindDuplicates(Path.Combine(lmuPath, "Plugins")));
        }

        var (running, exeDir, modules, loaded) = InspectGameProcess();
        return new Result(lmuPath, dllPath, dllExists, blocked, jsonPath, encoding,
            running, exeDir, modules, loaded, dupes, VcRuntimePresent());
    }

    /// <summary>
    /// Active shared memory proves everything works; otherwise the first problem in install,
    /// blocked, encoding, two installs, runtime, stray copies order decides, then the game's state.
    /// </summary>
    public static Verdict Decide(LmuInstallDetector.DiagnosticResult install, Result deep, bool gameRunning, bool mmfPresent)
    {
        if (mmfPresent) return Verdict.AllGood;
        if (install.LmuPath is not null && (!install.DllExists || !install.JsonValid)) return Verdict.Install;
        if (deep.DllBlocked) return Verdict.Blocked;
        if (deep.JsonEncodingProblem is not null) return Verdict.Json;
        if (!deep.SameDir) return Verdict.Double;
        if (!deep.VcRuntimePresent) return Verdict.Vcrt;
        if (deep.Duplicates.Count > 0) return Verdict.Dupes;
        if (!gameRunning) return Verdict.Launch;
        if (deep.ModulesInspected > 0 && !deep.PluginModuleLoaded) return Verdict.NoPlugins;
        return Verdict.OnTrack;
    }

    /// <summary>Downloaded files carry a Zone.Identifier stream; Windows may then refuse to load the DLL.</summary>
    private static bool IsBlocked(string file)
    {
        try { return GetFileAttributesW(file + ZoneStream) != INVALID_FILE_ATTRIBUTES; }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException) { return false; }
    }

    /// <summary>The game reads this file as plain UTF-8 only; a BOM or UTF-16 makes it ignore all plugins.</summary>
    internal static string? ReadEncodingProblem(string jsonPath)
    {
        try
        {
            if (!File.Exists(jsonPath)) return null;
            var head = new byte[3];
            int n;
            using (var fs = File.OpenRead(jsonPath)) n = fs.Read(head, 0, 3);
            if (n >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF) return "UTF-8 BOM";
            if (n >= 2 && head[0] == 0xFF && head[1] == 0xFE) return "UTF-16 LE";
            if (n >= 2 && head[0] == 0xFE && head[1] == 0xFF) return "UTF-16 BE";
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        return null;
    }

    /// <summary>Copies such as "rFactor2SharedMemoryMapPlugin64 (1).dll" left by manual downloads.</summary>
    private static IEnumerable<string> FindDuplicates(string pluginsDir)
    {
        try
        {
            if (!Directory.Exists(pluginsDir)) return [];
            return Directory.GetFiles(pluginsDir, Path.GetFileNameWithoutExtension(LmuInstallDetector.PluginDllName) + "*.dll")
                .Where(f => !string.Equals(Path.GetFileName(f), LmuInstallDetector.PluginDllName, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }
        catch (IOException) { return []; }
        catch (UnauthorizedAccessException) { return []; }
    }

    private static (bool Running, string? ExeDir, int Modules, bool Loaded) InspectGameProcess()
    {
        foreach (var name in LmuProcessWatcher.ProcessNames)
        {
            var procs = Process.GetProcessesByName(name);
            try
            {
                if (procs.Length == 0) continue;
                var p = procs[0];
                string? dir = null;
                int modules = -1;
                bool loaded = false;
                try { dir = Path.GetDirectoryName(p.MainModule?.FileName); }
                catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or NotSupportedException) { }
                try
                {
                    var mods = p.Modules.Cast<ProcessModule>().ToList();
                    modules = mods.Count;
                    loaded = mods.Any(m => string.Equals(m.ModuleName, LmuInstallDetector.PluginDllName, StringComparison.OrdinalIgnoreCase));
                }
                catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or NotSupportedException) { }
                return (true, dir, modules, loaded);
            }
            finally
            {
                foreach (var p in procs) p.Dispose();
            }
        }
        return (false, null, -1, false);
    }

    private static bool VcRuntimePresent()
    {
        try { return File.Exists(Path.Combine(Environment.SystemDirectory, "msvcr120.dll")); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return true; }
    }

    // ---------- Repairs (each throws UnauthorizedAccessException / IOException on failure) ----------

    /// <summary>Installs the plugin into the folder the game actually runs from.</summary>
    public static void RepairDoubleInstall(Result deep)
    {
        if (deep.RunningExeDir is null) throw new InvalidOperationException("Running game folder unknown.");
        LmuInstallDetector.InstallPlugin(deep.RunningExeDir);
    }

    public static void Unblock(Result deep)
    {
        if (deep.DllPath is null) return;
        if (!DeleteFileW(deep.DllPath + ZoneStream) && Marshal.GetLastWin32Error() is var err && err != ERROR_FILE_NOT_FOUND)
        {
            if (err == ERROR_ACCESS_DENIED) throw new UnauthorizedAccessException(deep.DllPath);
            throw new IOException(new Win32Exception(err).Message);
        }
        Log.Information("Plugin débloqué : {Path}", deep.DllPath);
    }

    /// <summary>Rewrites the file as UTF-8 without BOM, content unchanged.</summary>
    public static void FixJsonEncoding(Result deep)
    {
        if (deep.JsonPath is null || !File.Exists(deep.JsonPath)) return;
        var text = File.ReadAllText(deep.JsonPath, Encoding.UTF8); // detects the BOM / UTF-16 marks
        File.WriteAllText(deep.JsonPath, text.TrimStart('\uFEFF'), new UTF8Encoding(false));
        Log.Information("CustomPluginVariables.json réencodé en UTF-8 sans BOM ({Old}).", deep.JsonEncodingProblem);
    }

    public static void RemoveDuplicates(Result deep)
    {
        foreach (var f in deep.Duplicates)
        {
            File.Delete(f);
            Log.Information("Copie parasite du plugin supprimée : {Path}", f);
        }
    }

    /// <summary>
    /// Runs the Microsoft installer shipped in the game folder (Windows asks for confirmation)
    /// and waits for it. False when it is missing, refused or did not put the runtime in place.
    /// </summary>
    public static bool InstallVcRuntime(string? lmuPath)
    {
        var installer = lmuPath is null ? null : Path.Combine(lmuPath, "_CommonRedist", "vcredist", "2013", "vcredist_x64.exe");
        if (installer is null || !File.Exists(installer)) return false;
        try
        {
            using var p = Process.Start(new ProcessStartInfo(installer, "/install /passive /norestart") { UseShellExecute = true, Verb = "runas" });
            p?.WaitForExit();
        }
        catch (Win32Exception ex)
        {
            // 1223: the pilot declined the Windows prompt.
            Log.Warning(ex, "Installation du runtime VC++ 2013 non lancée.");
            return false;
        }
        return VcRuntimePresent();
    }

    private static bool PathsEqual(string a, string b) =>
        string.Equals(Path.GetFullPath(a).TrimEnd('\\', '/'), Path.GetFullPath(b).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);

    private const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;
    private const int ERROR_FILE_NOT_FOUND = 2;
    private const int ERROR_ACCESS_DENIED = 5;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint GetFileAttributesW(string lpFileName);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool DeleteFileW(string lpFileName);
}

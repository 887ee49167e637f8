/*
 * Locates the game's install folder and reports on or writes the setup of the bundled
 * shared-memory plugin. DetectLmuPath tries fixed drive paths first, then library paths listed in
 * a library-folders file. RunDiagnostic starts from that path and checks the DLL under Plugins and
 * the JSON file under UserData/player. The JSON counts as valid only when the DLL's entry carries
 * RequiredBuffersMask. InstallPlugin writes the embedded DLL and sets that JSON entry, producing
 * text that the diagnostic's pattern matches.
 */
using System.Reflection;
using Serilog;

namespace GardaBex.App;

/// <summary>
/// Detects the installed Le Mans Ultimate directory and verifies whether
/// the bundled rFactor2 rF2SharedMemoryMapPlugin is correctly installed.
/// </summary>
internal static class LmuInstallDetector
{
    internal const string PluginDllName     = "rFactor2SharedMemoryMapPlugin64.dll";
    private const string EmbeddedDllResource = "GardaBex.App.Resources.rFactor2SharedMemoryMapPlugin64.dll";
    internal const string CustomPluginVarsFile = "CustomPluginVariables.json";
    private const int    RequiredBuffersMask  = 160;

    /// <summary>
    /// Attempts to find the LMU installation root folder.
    /// Returns null when LMU cannot be located.
    /// </summary>
    public static string? DetectLmuPath()
    {
        // Paths are tried in array order. The first existing folder that holds either executable
        // name wins.
        foreach (var candidate in CommonSteamPaths)
        {
            if (Directory.Exists(candidate) &&
                (File.Exists(Path.Combine(candidate, "Le Mans Ultimate.exe")) ||
                 File.Exists(Path.Combine(candidate, "LMU.exe"))))
            {
                return candidate;
            }
        }

        // Parse Steam's libraryfolders.vdf for additional library paths
        try
        {
            var vdfCandidates = new[]
            {
                @"C:\Program Files (x86)\Steam\steamapps\libraryfolders.vdf",
            };
            foreach (var vdf in vdfCandidates)
            {
                if (!File.Exists(vdf))
                {
                    continue;
                }

                var vdfText = File.ReadAllText(vdf);
                var matches = System.Text.RegularExpressions.Regex.Matches(vdfText, @"""path""\s*""([^""]+)""");
                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    var lib = m.Groups[1].Value.Replace(@"\\", @"\");
                    var lmu = Path.Combine(lib, "steamapps", "common", "Le Mans Ultimate");
                    if (Directory.Exists(lmu) &&
                        (File.Exists(Path.Combine(lmu, "Le Mans Ultimate.exe")) ||
                         File.Exists(Path.Combine(lmu, "LMU.exe"))))
                    {
                        return lmu;
                    }
                }
            }
        }
        catch (IOException ex) { Log.Debug(ex, "Steam vdf parse failed."); }
        catch (UnauthorizedAccessException) { }

        return null;
    }

    /// <summary>
    /// Returns a diagnostic summary about the LMU plugin installation.
    /// </summary>
    public sealed record DiagnosticResult(
        string? LmuPath,
        bool     DllExists,
        bool     JsonExists,
        bool     JsonValid)
    {
        /// <summary>
        /// JsonValid can only be true when JsonExists is also true, because it is set only inside
        /// that branch.
        /// </summary>
        public bool IsFullyConfigured => LmuPath != null && DllExists && JsonExists && JsonValid;
    }

    public static DiagnosticResult RunDiagnostic()
    {
        var lmuPath = DetectLmuPath();
        if (lmuPath is null)
        {
            return new DiagnosticResult(null, false, false, false);
        }

        var dllPath  = Path.Combine(lmuPath, "Plugins", PluginDllName);
        var jsonPath = Path.Combine(lmuPath, "UserData", "player", CustomPluginVarsFile);

        var dllExists  = File.Exists(dllPath);
        var jsonExists = File.Exists(jsonPath);
        var jsonValid  = false;

        if (jsonExists)
        {
            try
            {
                var content = File.ReadAllText(jsonPath);
                // This ordinal substring test skips the regex when the DLL name is absent.
                if (content.Contains(PluginDllName, StringComparison.Ordinal))
                {
                    // After the DLL name, [^}]* cannot cross a closing brace. The mask is
                    // therefore read only from the same object as the name, and never from a later
                    // plugin's entry.
                    var m = System.Text.RegularExpressions.Regex.Match(
                        content,
                        System.Text.RegularExpressions.Regex.Escape(PluginDllName) +
                            @"[^}]*""UnsubscribedBuffersMask""\s*:\s*(\d+)",
                        System.Text.RegularExpressions.RegexOptions.Singleline);
                    // The value must equal RequiredBuffersMask exactly. Any other number, or a key
                    // that is absent, leaves jsonValid false.
                    if (m.Success && int.TryParse(m.Groups[1].Value, out var mask)
                        && mask == RequiredBuffersMask)
                    {
                        jsonValid = true;
                    }
                }
            }
            catch (IOException ex) { Log.Debug(ex, "CustomPluginVariables.json read failed."); }
        }

        return new DiagnosticResult(lmuPath, dllExists, jsonExists, jsonValid);
    }

    /// <summary>
    /// Copies the bundled plugin DLL into <c>{lmu}/Plugins/</c> and writes the
    /// required <c>CustomPluginVariables.json</c> entry.
    /// Throws on permission / IO failures.
    /// </summary>
    public static void InstallPlugin(string lmuPath)
    {
        // A null, empty or whitespace path throws ArgumentException before anything is written.
        ArgumentException.ThrowIfNullOrWhiteSpace(lmuPath);

        var pluginsDir  = Path.Combine(lmuPath, "Plugins");
        var playerDir   = Path.Combine(lmuPath, "UserData", "player");

        Directory.CreateDirectory(pluginsDir);
        Directory.CreateDirectory(playerDir);

        // Extract embedded DLL
        var dllDest = Path.Combine(pluginsDir, PluginDllName);
        // If the resource is missing, the exception is thrown before File.Create runs, so an
        // existing DLL stays untouched. Otherwise File.Create truncates and overwrites it.
        using (var src = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream(EmbeddedDllResource)
            ?? throw new InvalidOperationException("Embedded plugin DLL missing from app bundle."))
        using (var dst = File.Create(dllDest))
        {
            src.CopyTo(dst);
        }

        Log.Information("Installed plugin DLL to {Path}", dllDest);

        // Patch CustomPluginVariables.json.
        // The file may be missing, contain plain JSON, or sport a UTF-8 BOM —
        // strip BOM before parsing and tolerate syntax errors by falling back
        // to an empty object.
        var jsonPath = Path.Combine(playerDir, CustomPluginVarsFile);
        // A missing file starts from an empty object. Stripping the BOM keeps the parser from
        // rejecting a UTF-8 file that begins with one.
        var raw      = File.Exists(jsonPath) ? File.ReadAllText(jsonPath).TrimStart('\uFEFF') : "{}";
        System.Text.Json.Nodes.JsonNode? node = null;

        try
        {
            // Comments and trailing commas are accepted, and any other syntax error goes to the
            // catch.
            node = System.Text.Json.Nodes.JsonNode.Parse(raw, documentOptions: new System.Text.Json.JsonDocumentOptions
            {
                AllowTrailingCommas = true,
                CommentHandling     = System.Text.Json.JsonCommentHandling.Skip,
            });
        }
        catch (System.Text.Json.JsonException ex)
        {
            // The backup name carries Unix seconds. Because overwrite is false, an existing backup
            // with that name makes File.Copy throw, the copy is skipped, and the warning still
            // logs the name.
            var backup = jsonPath + ".broken-" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ".bak";
            try { File.Copy(jsonPath, backup, overwrite: false); } catch (IOException) { }
            Log.Warning(ex, "CustomPluginVariables.json was corrupted — backed up to {Backup} and recreating.", backup);
        }

        // If the parse failed, or the root is an array, a plain value or null, the root is
        // replaced with a fresh object and the earlier content is dropped.
        var root = node as System.Text.Json.Nodes.JsonObject
                   ?? new  System.Text.Json.Nodes.JsonObject();

        var entry = new System.Text.Json.Nodes.JsonObject
        {
            [" Enabled"] = 1,
            ["UnsubscribedBuffersMask"] = RequiredBuffersMask,
        };
        // The DLL's whole entry is replaced, while other top-level keys keep their values.
        root[PluginDllName] = entry;
        var formatted = root.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true });

        // The file is written without a BOM and replaces the previous contents.
        File.WriteAllText(jsonPath, formatted);
        Log.Information("Patched {Path} (UnsubscribedBuffersMask={Mask})", jsonPath, RequiredBuffersMask);
    }

    // Well-known LMU default install paths
    private static readonly string[] CommonSteamPaths =
    [
        @"C:\Program Files (x86)\Steam\steamapps\common\Le Mans Ultimate",
        @"C:\Program Files\Steam\steamapps\common\Le Mans Ultimate",
        @"D:\Steam\steamapps\common\Le Mans Ultimate",
        @"D:\SteamLibrary\steamapps\common\Le Mans Ultimate",
        @"E:\Steam\steamapps\common\Le Mans Ultimate",
        @"E:\SteamLibrary\steamapps\common\Le Mans Ultimate",
        @"F:\Steam\steamapps\common\Le Mans Ultimate",
        @"F:\SteamLibrary\steamapps\common\Le Mans Ultimate",
    ];
}

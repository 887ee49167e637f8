/*
 * Assembles a support report by probing the local install, running processes, named shared-memory
 * mappings, the newest log file and the saved config, then serializes it to indented JSON. Build
 * calls each probe once and copies the results into an init-only Report. Several probes turn read
 * failures into marker strings or false instead of throwing, so one unreadable source still leaves
 * a report.
 */
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reflection;

namespace GardaBex.App;

/// <summary>
/// Gathers environment and diagnostic data into a serializable report.
/// </summary>
internal static class DiagnosticReportBuilder
{
    /// <summary>Builds a fresh diagnostic report by scanning the local environment.</summary>
    /// <param name="userMessage">Optional note from the user describing the issue.</param>
    /// <param name="pilotName">Logged-in pilot name, if any.</param>
    /// <param name="pilotId">Logged-in pilot id, if any.</param>
    public static Report Build(
        string? userMessage,
        string? pilotName,
        int? pilotId)
    {
        // The detector result supplies the install path and the plugin file checks; the plugin
        // JSON is read only when a path was found.
        LmuInstallDetector.DiagnosticResult install = LmuInstallDetector.RunDiagnostic();

        string pluginJsonRaw = string.Empty;
        if (install.LmuPath is not null)
        {
            // Caps the copied JSON in characters, not bytes; e.g. a 20,000-character file keeps
            // its first 16,384 characters plus the truncation marker.
            const int MaxJsonCapacity = 16 * 1024;

            string jsonPath = Path.Combine(
                install.LmuPath, "UserData", "player", "CustomPluginVariables.JSON");
            try
            {
                if (File.Exists(jsonPath))
                {
                    string content = File.ReadAllText(jsonPath);
                    pluginJsonRaw = content.Length > MaxJsonCapacity
                        ? content[..MaxJsonCapacity] + "…[truncated]"
                        : content;
                }
            }
            catch (IOException ex)
            {
                // Read and permission failures are written into the report text; other exception
                // types still propagate out of Build.
                pluginJsonRaw = $"[read error: {ex.Message}]";
            }
            catch (UnauthorizedAccessException ex)
            {
                pluginJsonRaw = $"[access denied: {ex.Message}]";
            }
        }

        // A missing install path becomes a placeholder because LmuPath is required and
        // non-nullable, and a blank user message becomes null so the serializer drops it.
        return new Report
        {
            ConnectorVersion = GetVersion(),
            OsVersion = RuntimeInformation.OSDescription,
            MachineName = Environment.MachineName,
            Username = Environment.UserName,
            CapturedAt = DateTimeOffset.UtcNow,
            PilotName = pilotName,
            PilotId = pilotId,
            LmuPath = install.LmuPath ?? "(not detected)",
            LmuProcessRunning = IsLmuProcessRunning(),
            PluginDllExists = install.DllExists,
            PluginJsonExists = install.JsonExists,
            PluginJsonValid = install.JsonValid,
            PluginJsonRaw = pluginJsonRaw,
            ScoringMmfExists = MmfExists("$rFactor2SMMP_Scoring$"),
            TelemetryMmfExists = MmfExists("$rFactor2SMMP_Telemetry$"),
            LogTail = ReadLogTail(),
            UserMessage = string.IsNullOrWhiteSpace(userMessage) ? null : userMessage,
            WheelTalkBinding = ReadWheelTalkBinding(),
        };
    }

    private static string ReadWheelTalkBinding()
    {
        try
        {
            // Only IO and permission errors become markers; an empty or whitespace binding is
            // reported as (none).
            PersistedConfig persisted = ProtectedConfigStore.Load();
            return string.IsNullOrWhiteSpace(persisted.DcButtonTalk) ? "(none)" : persisted.DcButtonTalk;
        }
        catch (IOException) { return "(read error)"; }
        catch (UnauthorizedAccessException) { return "(access denied)"; }
    }

    /// <summary>
    /// Null properties are skipped, so absent pilot data and user messages do not appear in the
    /// JSON.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>Serializes a diagnostic report to indented JSON.</summary>
    public static string Serialize(Report report) =>
        JsonSerializer.Serialize(report, _jsonOptions);

    private static string GetVersion()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        string? informational = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        return informational ?? assembly.GetName().Version?.ToString(3) ?? "?";
    }

    /// <summary>
    /// Checks three process-name variants in order; the first with any match ends the check.
    /// </summary>
    internal static bool IsLmuProcessRunning() =>
        Process.GetProcessesByName("Le Mans Ultimate").Length > 0
        || Process.GetProcessesByName("LMU").Length > 0
        || Process.GetProcessesByName("LeMansUltimate").Length > 0;

    [SupportedOSPlatform("windows")]
    internal static bool MmfExists(string name)
    {
        // Opening the mapping read-only only tests that it exists, and the handle is disposed at
        // once; not found or other IO errors count as absent.
        try
        {
            using MemoryMappedFile _ = MemoryMappedFile.OpenExisting(
                name, MemoryMappedFileRights.Read);
            return true;
        }
        catch (FileNotFoundException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            // File exists but cannot be opened with Read rights; still counts as present.
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    private static string ReadLogTail()
    {
        // Only the last 64 KiB is read; e.g. a 100,000-byte log is read from offset 34,464.
        const long MaxBytes = 64 * 1024;

        try
        {
            string logDir = AppPaths.LogsDirectory;
            if (!Directory.Exists(logDir)) return "[log directory missing]";

            // The .log file with the latest write time is chosen.
            FileInfo? latest = new DirectoryInfo(logDir)
                .GetFiles("*.log")
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            if (latest is null) return "[no log files]";

            using FileStream fs = new(
                latest.FullName,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite);

            // The file was opened with ReadWrite sharing so a logger still holding it open does
            // not block the read; a longer file is read starting MaxBytes before its end.
            if (fs.Length > MaxBytes)
            {
                fs.Seek(-MaxBytes, SeekOrigin.End);
            }

            using StreamReader reader = new(fs, Encoding.UTF8);
            string contents = reader.ReadToEnd();
            // The header gives the full file length, not just the part read, formatted with
            // invariant culture.
            return FormattableString.Invariant(
                $"[{latest.Name}, {fs.Length} bytes total]\n{contents}");
        }
        catch (Exception ex)
        {
            // Any failure here, including sharing or permission errors, becomes a marker string.
            return $"[log read error: {ex.Message}]";
        }
    }

    /// <summary>Snapshot of environment and configuration data for support requests.</summary>
    public sealed class Report
    {
        /// <summary>
        /// Required init-only members must all be set in the object initializer, which Build does.
        /// </summary>
        public required string ConnectorVersion { get; init; }
        public required string OsVersion { get; init; }
        public required string MachineName { get; init; }
        public required string Username { get; init; }
        public required DateTimeOffset CapturedAt { get; init; }

        public string? PilotName { get; init; }
        public int? PilotId { get; init; }

        public required string LmuPath { get; init; }
        public required bool LmuProcessRunning { get; init; }

        public required bool PluginDllExists { get; init; }
        public required bool PluginJsonExists { get; init; }
        public required bool PluginJsonValid { get; init; }
        public required string PluginJsonRaw { get; init; }

        public required bool ScoringMmfExists { get; init; }
        public required bool TelemetryMmfExists { get; init; }

        public required string LogTail { get; init; }

        public string? UserMessage { get; init; }

        public string? WheelTalkBinding { get; init; }
    }
}

/*
 * Fixes per-user paths under the local application data folder for logs, configuration and the
 * pending laps database, and creates the folders they need.
 */
using System;
using System.IO;

namespace GardaBex.App;

internal static class AppPaths
{
    public static string Root { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "GardaBex");

    public static string LogsDirectory { get; } = Path.Combine(Root, "logs");
    public static string ConfigFile { get; } = Path.Combine(Root, "config.json");
    public static string PendingLapsDatabase { get; } = Path.Combine(Root, "pending_laps.db");

    /// <summary>
    /// Only Root and the logs folder are made, since both files sit directly in Root; existing
    /// folders are left as they are.
    /// </summary>
    public static void EnsureDirectories()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(LogsDirectory);
    }
}

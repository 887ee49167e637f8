/*
 * Per-user paths under local application data, computed once when the type is first initialized.
 */
namespace GardaBex.App;

internal static class AppPaths
{
    public static string Root { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "GardaBex");

    public static string LogsDirectory { get; } = Path.Combine(Root, "logs");

    public static string ConfigFile { get; } = Path.Combine(Root, "config.json");

    public static string PendingLapsDatabase { get; } = Path.Combine(Root, "pending_laps.db");

    public static void EnsureDirectories()
    {
        // Only folders are created, and existing ones are left alone; the config and database
        // files are not made here.
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(LogsDirectory);
    }
}

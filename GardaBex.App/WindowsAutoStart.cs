using Microsoft.Win32;

namespace GardaBex.App;

/// <summary>
/// Starts the connector with Windows through the current user's Run key, so it can wait for LMU
/// in the tray. The entry passes <see cref="Argument"/>, which starts the window hidden.
/// </summary>
internal static class WindowsAutoStart
{
    public const string Argument = "--autostart";
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "GardaBex";

    private static string Command => "\"" + System.Windows.Forms.Application.ExecutablePath + "\" " + Argument;

    /// <summary>True when the Run entry exists and points at this executable.</summary>
    public static bool IsEnabled()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: false);
            return key?.GetValue(ValueName) is string value
                && string.Equals(value, Command, StringComparison.OrdinalIgnoreCase);
        }
        catch (System.Security.SecurityException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }

    public static void Enable()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
            key.SetValue(ValueName, Command, RegistryValueKind.String);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            Serilog.Log.Warning(ex, "Auto-start Windows : écriture de la clé Run impossible.");
        }
    }

    public static void Disable()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true);
            key?.DeleteValue(ValueName, throwOnMissingValue: false);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            Serilog.Log.Warning(ex, "Auto-start Windows : suppression de la clé Run impossible.");
        }
    }
}

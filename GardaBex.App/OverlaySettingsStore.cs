/*
 * Reads and writes the overlay settings as indented JSON in overlays.json under AppPaths.Root.
 * Load returns fresh defaults when the file is missing, holds the literal null, or is malformed
 * JSON, but a file read error is not caught and reaches the caller. Save creates the directories
 * first so the write has a target folder.
 */
using System.Text.Json;
using GardaBex.Overlays;

namespace GardaBex.App;

/// <summary>
/// Per-user persistence for the overlay settings, kept in a small
/// JSON file under the application data root.
/// </summary>
internal static class OverlaySettingsStore
{
    private static string FilePath => Path.Combine(AppPaths.Root, "overlays.json");

    public static OverlaySettings Load()
    {
        if (!File.Exists(FilePath)) return new OverlaySettings();
        try
        {
            var json = File.ReadAllText(FilePath);
            // A file whose content is just null deserializes to null, so the ?? swaps in defaults
            // rather than returning null.
            return JsonSerializer.Deserialize<OverlaySettings>(json, _json) ?? new OverlaySettings();
        }
        catch (JsonException)
        {
            return new OverlaySettings();
        }
    }

    public static void Save(OverlaySettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        AppPaths.EnsureDirectories();
        File.WriteAllText(FilePath, JsonSerializer.Serialize(settings, _json));
    }

    /// <summary>
    /// Web defaults read property names case-insensitively and write them camelCase; Load and Save
    /// share this instance so a saved file reads back the same.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };
}

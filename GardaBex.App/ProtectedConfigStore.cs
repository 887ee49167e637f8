using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GardaBex.App;

/// <summary>
/// Per-user persistence for <see cref="PersistedConfig"/> in config.json under the application
/// data root. The API key is stored only in its DPAPI-protected form (current-user scope), so the
/// file alone does not reveal it on another account or machine.
/// </summary>
internal static class ProtectedConfigStore
{
    public static PersistedConfig Load()
    {
        // A missing file yields defaults, so the first run needs no setup step. Read and access
        // errors reach the caller.
        if (!File.Exists(AppPaths.ConfigFile)) return new PersistedConfig();
        try
        {
            var json = File.ReadAllText(AppPaths.ConfigFile);
            return JsonSerializer.Deserialize<PersistedConfig>(json, _json) ?? new PersistedConfig();
        }
        catch (JsonException)
        {
            return new PersistedConfig();
        }
    }

    public static void Save(PersistedConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);
        // The data root may not exist yet on first save.
        AppPaths.EnsureDirectories();
        File.WriteAllText(AppPaths.ConfigFile, JsonSerializer.Serialize(config, _json));
    }

    /// <summary>Protects the key for the current Windows user and returns it as Base64.</summary>
    public static string EncryptApiKey(string apiKey)
    {
        var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(apiKey), null, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(protectedBytes);
    }

    /// <summary>
    /// Returns the clear key, or null when none is stored or it cannot be unprotected (another
    /// user, another machine, damaged text); callers then treat the pilot as signed out.
    /// </summary>
    public static string? DecryptApiKey(string? encrypted)
    {
        if (string.IsNullOrWhiteSpace(encrypted)) return null;
        try
        {
            var clear = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(clear);
        }
        catch (FormatException)
        {
            return null;
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    private static readonly JsonSerializerOptions _json = new() { WriteIndented = true };
}

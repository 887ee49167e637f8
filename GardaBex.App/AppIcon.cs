using System;
using System.Drawing;
using System.Reflection;

namespace GardaBex.App;

/// <summary>
/// Single source of truth for the GardaBex application icon.
/// Usage: AppIcon.Instance  (returns null if the embedded resource cannot be loaded)
/// </summary>
internal static class AppIcon
{
    /// <summary>
    /// Embedded resource names take the form default namespace plus file name.
    /// </summary>
    private const string ResourceName = "GardaBex.App.dorrovik_logo.ico";

    private static Icon? _icon;

    public static Icon? Instance
    {
        get
        {
            // Only a successful load is cached; a missing or unreadable resource gives null every
            // time and is retried on each access.
            if (_icon is not null) return _icon;
            try
            {
                using var stream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(ResourceName);
                if (stream is null) return null;
                _icon = new Icon(stream);
                return _icon;
            }
            catch
            {
                return null;
            }
        }
    }
}

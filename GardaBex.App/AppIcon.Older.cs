/*
 * Lazily loads an embedded icon resource once and caches it in a static field for later reads.
 */
using System.Reflection;

namespace GardaBex.App;

internal static class AppIcon
{
    private static Icon? _icon;

    /// <summary>The DORROVIK logo icon embedded in the assembly.</summary>
    public static Icon? Instance
    {
        get
        {
            if (_icon is not null) return _icon;

            try
            {
                using var stream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("GardaBex.App.dorrovik_logo.ico");
                // A missing resource or any exception returns null without caching, so a later
                // read tries the load again.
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

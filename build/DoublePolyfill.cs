// net48 has no double.IsFinite (the Polyfill package lacks it); this keeps the calls as written.
// Linked into every project by Directory.Build.props.
namespace Polyfills;

internal static class DoublePolyfill
{
    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }
}

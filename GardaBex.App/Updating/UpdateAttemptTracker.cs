using System.Globalization;

namespace GardaBex.App.Updating;

// Durable failed-attempt counter for the app-update flow. Because it lives
// on disk, the retry count survives a process restart.
//
// Only attempt metadata is stored (version string, count, last-attempt time).
// It is cleared once a version at or above the target is running
// (ClearIfUpgraded), and goes stale after an hour so a later re-try still
// starts from one.
internal static class UpdateAttemptTracker
{
    private static readonly string _file = Path.Combine(AppPaths.Root, "update_attempts.txt");
    private static readonly TimeSpan _staleAfter = TimeSpan.FromHours(1);

    // Records one attempt at installing targetVersion and returns the
    // consecutive-attempt count for it (1 = first attempt). The count is
    // persisted immediately so it carries into the next run.
    public static int RecordAttempt(string targetVersion)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(targetVersion);
        var (version, count, at) = ReadState();
        var now = DateTimeOffset.UtcNow;
        // The count only grows for the same target within the hour; a different version or a stale
        // record restarts at 1. Example: three attempts at 3.1.0 within 40 minutes return 1, 2, 3;
        // a fourth two hours later returns 1.
        var next = version == targetVersion && now - at < _staleAfter
            ? count + 1
            : 1;
        // Written before returning so a crash during the install still counts this attempt on the
        // next run.
        WriteState(targetVersion, next, now);
        return next;
    }

    // Once a version at or above the recorded target is actually running,
    // the ledger has served its purpose and is deleted.
    public static void ClearIfUpgraded(string runningVersion)
    {
        var (version, _, _) = ReadState();
        // An empty version means no file, a malformed file or an unreadable one; there is nothing
        // to clear.
        if (string.IsNullOrEmpty(version))
        {
            return;
        }
        // Compared as the update check compares, so a beta "b" suffix reads the same here.
        if (UpdateChecker.CompareVersions(runningVersion, version) >= 0)
        {
            try
            {
                // A failed delete is ignored; the ledger then simply stays until a later call
                // removes it or it goes stale.
                File.Delete(_file);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    private static (string Version, int Count, DateTimeOffset At) ReadState()
    {
        if (!File.Exists(_file))
        {
            return (string.Empty, 0, DateTimeOffset.MinValue);
        }
        try
        {
            // Expected format is "version|count|timestamp"; any other field count is treated as no
            // state rather than an error.
            var parts = File.ReadAllText(_file).Trim().Split('|');
            if (parts.Length != 3)
            {
                return (string.Empty, 0, DateTimeOffset.MinValue);
            }
            var count = int.Parse(parts[1], CultureInfo.InvariantCulture);
            // Parses the round-trip "O" format written by WriteState, so the offset is preserved.
            var at = DateTimeOffset.Parse(parts[2], CultureInfo.InvariantCulture);
            return (parts[0], count, at);
        }
        catch (IOException)
        {
            return (string.Empty, 0, DateTimeOffset.MinValue);
        }
        catch (FormatException)
        {
            return (string.Empty, 0, DateTimeOffset.MinValue);
        }
        catch (UnauthorizedAccessException)
        {
            return (string.Empty, 0, DateTimeOffset.MinValue);
        }
    }

    private static void WriteState(string version, int count, DateTimeOffset at)
    {
        try
        {
            // Invariant formatting keeps the count and timestamp readable by ReadState regardless
            // of the user's culture.
            File.WriteAllText(_file, FormattableString.Invariant($"{version}|{count}|{at:O}"));
        }
        catch (IOException ex)
        {
            Serilog.Log.Warning(ex, "Could not persist update attempt counter.");
        }
        catch (UnauthorizedAccessException ex)
        {
            Serilog.Log.Warning(ex, "Could not persist update attempt counter.");
        }
    }
}

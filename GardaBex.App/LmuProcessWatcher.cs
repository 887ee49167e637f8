namespace GardaBex.App;

/// <summary>
/// Polls for LMU process presence and raises events when it starts/stops.
/// Polls on a Windows Forms timer, so events are raised on the UI thread.
/// </summary>
internal sealed class LmuProcessWatcher : IDisposable
{
    internal static readonly string[] ProcessNames = ["LMU", "Le Mans Ultimate", "LeMansUltimate", "rFactor2"];

    private readonly System.Windows.Forms.Timer _timer;
    private bool _isRunning;

    /// <summary>Raised when the game process appears.</summary>
    public event EventHandler? LmuLaunched;

    /// <summary>Raised when the game process is gone.</summary>
    public event EventHandler? LmuExited;

    public bool IsLmuRunning => _isRunning;

    /// <summary>
    /// The Windows Forms timer rejects an interval below 1 ms.
    /// </summary>
    public LmuProcessWatcher(int intervalMs = 3000)
    {
        _timer = new System.Windows.Forms.Timer { Interval = intervalMs };
        _timer.Tick += (_, _) => Poll();
    }

    public void Start()
    {
        // Polling at once sets the state before the first tick. If the game is already running,
        // LmuLaunched fires synchronously inside Start.
        Poll();
        _timer.Start();
    }

    public void Stop() => _timer.Stop();

    private void Poll()
    {
        var running = IsAnyProcessRunning();
        // Events fire only on a state change, so repeated ticks with the game still running raise
        // nothing.
        if (running == _isRunning)
        {
            return;
        }

        _isRunning = running;
        if (running)
        {
            LmuLaunched?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            LmuExited?.Invoke(this, EventArgs.Empty);
        }
    }

    private static bool IsAnyProcessRunning()
    {
        foreach (var name in ProcessNames)
        {
            try
            {
                // Names are matched without the .exe extension. Any hit among the listed names
                // counts as running.
                var found = System.Diagnostics.Process.GetProcessesByName(name);
                foreach (var process in found) process.Dispose();
                if (found.Length > 0)
                {
                    return true;
                }
            }
            catch (InvalidOperationException) { }
            catch (System.ComponentModel.Win32Exception) { }
        }

        return false;
    }

    /// <summary>
    /// Handlers are not detached. Stopping the timer first keeps a queued tick from raising events.
    /// </summary>
    public void Dispose()
    {
        _timer.Stop();
        _timer.Dispose();
    }
}

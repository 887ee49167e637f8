// Stand-in for the game Le Mans Ultimate: publishes a simulated session in the rFactor2 shared-memory maps and the game's
// local HTTP API, then runs the connector (GardaBex.exe) in this same process, because Mono's named maps are process-local.
using System.Globalization;

namespace Lmu;

internal static class Program
{
    private const string Usage =
        "usage: mono LMU.exe [--session <file.json>] [--time-scale <x>] [--connector <GardaBex.exe>] [-- <connector args>]";

    [STAThread]
    private static int Main(string[] args)
    {
        var sessionPath = Path.Combine(AppContext.BaseDirectory, "session.sample.json");
        var connector = Path.Combine(AppContext.BaseDirectory, "GardaBex.exe");
        double? timeScale = null;
        var connectorArgs = new List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--session" when i + 1 < args.Length: sessionPath = args[++i]; break;
                case "--connector" when i + 1 < args.Length: connector = args[++i]; break;
                case "--time-scale" when i + 1 < args.Length: timeScale = double.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--": connectorArgs.AddRange(args.Skip(i + 1)); i = args.Length; break;
                default: Console.Error.WriteLine(Usage); return 2;
            }
        }

        var file = SessionFile.Load(sessionPath);
        var maps = new GameMaps();
        var driver = new SessionDriver(file, maps, timeScale ?? file.TimeScale ?? 1.0);
        new Thread(driver.Run) { IsBackground = true, Name = "LMU session" }.Start();
        new LocalApiServer(file, driver).Start();
        Log($"Shared memory maps created; session file {sessionPath}, time scale {timeScale ?? file.TimeScale ?? 1.0}.");

        Log($"Starting the connector {connector} in this process.");
        var rc = AppDomain.CurrentDomain.ExecuteAssembly(connector, connectorArgs.ToArray());
        Log($"Connector exited ({rc}).");
        return rc;
    }

    public static void Log(string message) =>
        Console.WriteLine($"[LMU {DateTime.Now:HH:mm:ss}] {message}");
}

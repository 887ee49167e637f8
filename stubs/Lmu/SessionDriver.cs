// Stand-in for Le Mans Ultimate: drives the sessions of the input file into the shared-memory maps as the game clock runs.
namespace Lmu;

internal sealed class SessionDriver
{
    private const double TickSec = 0.1;
    private const double PitStaySec = 10;   // after the last lap, before the session closes
    private const double LoadingSec = 5;    // between two sessions: no cars in the scoring

    private readonly SessionFile _file;
    private readonly GameMaps _maps;
    private readonly double _timeScale;

    public SessionDriver(SessionFile file, GameMaps maps, double timeScale)
    {
        _file = file;
        _maps = maps;
        _timeScale = timeScale;
        CutRule = file.CutRules;
    }

    /// <summary>The session now running, null in menus and while a session loads; read by the local API.</summary>
    public volatile SessionPhase? Current;

    /// <summary>The cut rule in force: the menu setting, or the rule of the running session.</summary>
    public volatile CutRule? CutRule;

    public int? CutsAllowed;

    public void Run()
    {
        _maps.WriteExtended(_file.Tc ?? 3, _file.Abs ?? 2, 0, 0, 0);
        Idle(_file.StartDelaySec ?? 5);
        do
        {
            foreach (var phase in _file.Sessions)
            {
                RunPhase(phase);
                Idle(LoadingSec);
            }
        }
        while (_file.Loop == true);
        Program.Log("All sessions done; the game stays in its menu.");
        Idle(double.PositiveInfinity);
    }

    private void Idle(double wallSec)
    {
        Current = null;
        _maps.Write(_file, null, 0, 0, []);
        Thread.Sleep(double.IsPositiveInfinity(wallSec) ? Timeout.Infinite : (int)(wallSec * 1000));
    }

    private void RunPhase(SessionPhase phase)
    {
        var outLap = _file.OutLapSec ?? 30;
        var endEt = outLap + phase.Laps.Sum(l => l.Time) + PitStaySec;
        var length = _file.TrackLengthM ?? 13626.0;
        CutRule = phase.CutRules ?? CutRule;
        CutsAllowed = phase.CutsAllowed ?? CutsAllowed;
        Current = phase;
        Program.Log($"Session {phase.Name} ({phase.Type}) at {_file.Track}: {phase.Laps.Count} laps, cut rules {CutRule?.Label ?? "(none)"}.");

        var player = new CarState
        {
            Id = 1, IsPlayer = true, Driver = _file.Driver, Vehicle = _file.Vehicle,
            CarModel = _file.CarModel ?? "", CarClass = _file.CarClass,
            FuelCapacity = _file.FuelCapacity ?? 100, TireCompound = _file.TireCompound ?? "Medium",
        };
        var others = (_file.Opponents ?? []).Select((o, i) => (o, car: new CarState
        {
            Id = i + 2, Driver = o.Driver, Vehicle = o.Vehicle, CarModel = o.CarModel ?? "", CarClass = o.CarClass,
            FuelCapacity = 100, Fuel = 80, TireCompound = "Medium",
        })).ToList();

        var reported = 0;
        for (double et = 0; et <= endEt; et += TickSec * _timeScale)
        {
            var progress = MovePlayer(player, phase, outLap, et, length);
            // The out lap counts as the first completed lap; each timed lap after it is reported once.
            while (reported < player.TotalLaps)
            {
                reported++;
                var lap = reported >= 2 ? phase.Laps[reported - 2] : null;
                Program.Log(lap is null
                    ? "Out lap done (no lap time)."
                    : $"Lap {reported - 1} done: {Format(lap.Time)} (S1 {lap.Sectors[0]:0.000} S2 {lap.Sectors[1]:0.000} S3 {lap.Sectors[2]:0.000})"
                      + (lap.Invalid == true ? " INVALID (last lap time -1)" : "") + (lap.Note is null ? "" : " - " + lap.Note));
            }

            var cars = new List<(double Progress, CarState Car)> { (progress, player) };
            foreach (var (o, car) in others)
            {
                var p = et / o.LapSec;
                car.TotalLaps = (short)Math.Floor(p);
                car.LastLapTime = car.TotalLaps > 0 ? o.LapSec : -1;
                car.LapStartET = car.TotalLaps * o.LapSec;
                car.SpeedMps = length / o.LapSec;
                Place(car, p - car.TotalLaps, length);
                cars.Add((p, car));
            }

            // Places by distance covered, leader first.
            var order = cars.OrderByDescending(c => c.Progress).Select(c => c.Car).ToList();
            for (var i = 0; i < order.Count; i++) order[i].Place = (byte)(i + 1);

            _maps.Write(_file, phase, et, endEt, cars.Select(c => c.Car).ToList());
            Thread.Sleep((int)(TickSec * 1000));
        }

        Program.Log($"Session {phase.Name} ended.");
    }

    /// <summary>Sets the player's scoring for game time <paramref name="et"/>; returns the laps covered.</summary>
    private double MovePlayer(CarState c, SessionPhase phase, double outLap, double et, double length)
    {
        // Find the lap running at et: lap 0 is the out lap, lap k >= 1 is phase.Laps[k - 1].
        var start = 0.0;
        var k = 0;
        var duration = outLap;
        while (k <= phase.Laps.Count && et >= start + duration)
        {
            start += duration;
            k++;
            if (k <= phase.Laps.Count)
            {
                FinishLap(c, k >= 2 ? phase.Laps[k - 2] : null, start);
                duration = phase.Laps[k - 1].Time;
            }
        }

        if (k > phase.Laps.Count)
        {
            // Last lap done: a slow lap into the pit lane, then standing in the pits.
            FinishLap(c, phase.Laps.Count > 0 ? phase.Laps[phase.Laps.Count - 1] : null, start);
            c.TotalLaps = (short)(phase.Laps.Count + 1);
            c.InPits = et - start >= PitStaySec / 2;
            c.SpeedMps = c.InPits ? 0 : 30;
            c.Sector = 1;
            c.CurSector1 = c.CurSector2 = -1;
            Place(c, c.InPits ? 0 : (et - start) * 30 / length, length);
            return c.TotalLaps;
        }

        var into = et - start;
        var fraction = into / duration;
        c.TotalLaps = (short)k;
        c.LapStartET = start;
        c.InPits = k == 0 && into < Math.Min(5, outLap / 3);
        c.SpeedMps = c.InPits ? 16.7 : length / duration;
        if (k == 0)
        {
            // The out lap is driven at the pace of the first timed lap and covers only the last
            // part of the track when it is shorter than that.
            c.SpeedMps = Math.Min(c.SpeedMps, phase.Laps.Count > 0 ? length / phase.Laps[0].Time : c.SpeedMps);
            fraction = Math.Max(0, 1 - (outLap - into) * c.SpeedMps / length);
        }
        c.Fuel = Math.Max(0, c.FuelCapacity * 0.8 - (_file.FuelPerLap ?? 3.5) * (k + fraction));
        c.TireWear = Math.Max(0, 1.0 - 0.012 * (k + fraction));
        c.CurSector1 = c.CurSector2 = -1;
        c.Sector = 1;
        if (k >= 1)
        {
            var s = phase.Laps[k - 1].Sectors;
            if (into >= s[0]) { c.CurSector1 = s[0]; c.Sector = 2; }
            if (into >= s[0] + s[1]) { c.CurSector2 = s[0] + s[1]; c.Sector = 0; }
        }

        Place(c, fraction, length);
        return k + fraction;
    }

    private static void FinishLap(CarState c, Lap? lap, double startEt)
    {
        c.LapStartET = startEt;
        if (lap is null)
        {
            // The out lap from the pits has no lap time.
            c.LastSector1 = c.LastSector2 = c.LastLapTime = -1;
            return;
        }

        c.LastSector1 = lap.Sectors[0];
        c.LastSector2 = lap.Sectors[0] + lap.Sectors[1];
        c.LastLapTime = lap.Invalid == true ? -1 : lap.Time;
        if (lap.Invalid != true && (c.BestLapTime < 0 || lap.Time < c.BestLapTime))
        {
            c.BestLapTime = lap.Time;
            c.BestSector1 = c.LastSector1;
            c.BestSector2 = c.LastSector2;
        }
    }

    // The track is drawn as a circle of the lap length.
    private static void Place(CarState c, double fraction, double length)
    {
        var r = length / (2 * Math.PI);
        c.LapDist = fraction * length;
        c.X = r * Math.Cos(2 * Math.PI * fraction);
        c.Z = r * Math.Sin(2 * Math.PI * fraction);
    }

    private static string Format(double sec) => TimeSpan.FromSeconds(sec).ToString(@"m\:ss\.fff");
}

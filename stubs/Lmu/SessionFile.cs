// Stand-in for Le Mans Ultimate: the input file that describes the simulated session (see session.sample.json).
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Lmu;

[DataContract]
internal sealed class SessionFile
{
    [DataMember(Name = "track")] public string Track { get; set; } = "";
    [DataMember(Name = "trackLengthM")] public double? TrackLengthM { get; set; }
    [DataMember(Name = "driver")] public string Driver { get; set; } = "";
    // Scoring mVehicleName: the entry (team / livery) name, e.g. "Manthey EMA 2024 #92".
    [DataMember(Name = "vehicle")] public string Vehicle { get; set; } = "";
    // Telemetry car model, e.g. "Porsche 911 GT3 R LMGT3".
    [DataMember(Name = "carModel")] public string? CarModel { get; set; }
    [DataMember(Name = "carClass")] public string CarClass { get; set; } = "";
    // Empty for a local session; an online session has a name and an "a.b.c.d:port" address.
    [DataMember(Name = "serverName")] public string? ServerName { get; set; }
    [DataMember(Name = "serverAddress")] public string? ServerAddress { get; set; }
    [DataMember(Name = "ambientTemp")] public double? AmbientTemp { get; set; }
    [DataMember(Name = "trackTemp")] public double? TrackTemp { get; set; }
    [DataMember(Name = "fuelCapacity")] public double? FuelCapacity { get; set; }
    [DataMember(Name = "fuelPerLap")] public double? FuelPerLap { get; set; }
    [DataMember(Name = "tireCompound")] public string? TireCompound { get; set; }
    [DataMember(Name = "tc")] public byte? Tc { get; set; }
    [DataMember(Name = "abs")] public byte? Abs { get; set; }
    // Game seconds per wall second (the connector does not use wall time for laps).
    [DataMember(Name = "timeScale")] public double? TimeScale { get; set; }
    // Seconds before the first session starts (gives the connector time to start).
    [DataMember(Name = "startDelaySec")] public double? StartDelaySec { get; set; }
    // Out lap from the pit lane before the first timed lap of each session.
    [DataMember(Name = "outLapSec")] public double? OutLapSec { get; set; }
    // The cut rule set in the game's menu before the first session.
    [DataMember(Name = "cutRules")] public CutRule? CutRules { get; set; }
    // After the last session, start again with the first one.
    [DataMember(Name = "loop")] public bool? Loop { get; set; }
    [DataMember(Name = "sessions")] public List<SessionPhase> Sessions { get; set; } = new();
    [DataMember(Name = "opponents")] public List<Opponent>? Opponents { get; set; }

    public static SessionFile Load(string path)
    {
        using var stream = File.OpenRead(path);
        return (SessionFile)new DataContractJsonSerializer(typeof(SessionFile)).ReadObject(stream);
    }
}

[DataContract]
internal sealed class SessionPhase
{
    // Practice, Qualifying, Warmup, Race or TestDay.
    [DataMember(Name = "type")] public string Type { get; set; } = "Practice";
    // The name the game's local API reports, e.g. "PRACTICE1", "QUALIFY1", "RACE1".
    [DataMember(Name = "name")] public string Name { get; set; } = "";
    // The track-limits (cut) rule this session runs under (set by the server or in the session's
    // settings); without it the session keeps the setting in force (which the local API may change at the menu).
    [DataMember(Name = "cutRules")] public CutRule? CutRules { get; set; }
    [DataMember(Name = "cutsAllowed")] public int? CutsAllowed { get; set; }
    [DataMember(Name = "laps")] public List<Lap> Laps { get; set; } = new();
}

[DataContract]
internal sealed class CutRule
{
    [DataMember(Name = "value")] public int Value { get; set; }
    [DataMember(Name = "label")] public string Label { get; set; } = "";
}

[DataContract]
internal sealed class Lap
{
    // Sector 1, 2 and 3 times in seconds; the lap time is their sum.
    [DataMember(Name = "sectors")] public double[] Sectors { get; set; } = [];
    // An invalidated lap (track limits): the game reports a last lap time of -1.
    [DataMember(Name = "invalid")] public bool? Invalid { get; set; }
    [DataMember(Name = "note")] public string? Note { get; set; }

    public double Time => Sectors.Sum();
}

[DataContract]
internal sealed class Opponent
{
    [DataMember(Name = "driver")] public string Driver { get; set; } = "";
    [DataMember(Name = "vehicle")] public string Vehicle { get; set; } = "";
    [DataMember(Name = "carModel")] public string? CarModel { get; set; }
    [DataMember(Name = "carClass")] public string CarClass { get; set; } = "";
    [DataMember(Name = "lapSec")] public double LapSec { get; set; }
}

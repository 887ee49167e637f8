// Stand-in for Le Mans Ultimate: the rFactor2 shared-memory maps as the rF2SharedMemoryMapPlugin lays them out
// (offsets as GardaBex.SharedMemory.SharedMemoryReader reads them).
using System.IO.MemoryMappedFiles;
using System.Text;

namespace Lmu;

/// <summary>One car as the game publishes it in one update.</summary>
internal sealed class CarState
{
    public int Id;
    public string Driver = "";
    public string Vehicle = "";
    public string CarModel = "";
    public string CarClass = "";
    public bool IsPlayer;
    public short TotalLaps;
    public sbyte Sector = 1;         // rF2: 1, 2, then 0 for sector 3
    public double LapDist;
    public double BestSector1 = -1, BestSector2 = -1, BestLapTime = -1;
    public double LastSector1 = -1, LastSector2 = -1, LastLapTime = -1; // LastSector2 is cumulative (S1+S2)
    public double CurSector1 = -1, CurSector2 = -1;
    public bool InPits;
    public byte Place;
    public double LapStartET;
    public double X, Z, SpeedMps;
    public double Fuel, FuelCapacity;
    public string TireCompound = "";
    public double TireWear = 1.0;    // fraction of tread left, 1 = new
}

internal sealed class GameMaps : IDisposable
{
    // rF2Scoring: 12-byte header (mVersionUpdateBegin, mVersionUpdateEnd, mBytesUpdatedHint),
    // rF2ScoringInfo (548 bytes, Pack=4), then rF2VehicleScoring[128] of 584 bytes at offset 560.
    private const int Header = 12;
    private const int MaxVehicles = 128;
    private const int VehicleScoringSize = 584;
    private const int ScoringSize = Header + 548 + MaxVehicles * VehicleScoringSize;
    // rF2Telemetry: header, mNumVehicles (int), then rF2VehicleTelemetry[128] of 1888 bytes at offset 16.
    private const int VehicleTelemetrySize = 1888;
    private const int TelemetrySize = 16 + MaxVehicles * VehicleTelemetrySize;
    private const int ExtendedSize = 16384;

    private readonly MemoryMappedFile _scoring, _telemetry, _extended;
    private readonly MemoryMappedViewAccessor _s, _t, _e;
    private uint _version;

    public GameMaps()
    {
        _scoring = MemoryMappedFile.CreateNew("$rFactor2SMMP_Scoring$", ScoringSize);
        _telemetry = MemoryMappedFile.CreateNew("$rFactor2SMMP_Telemetry$", TelemetrySize);
        _extended = MemoryMappedFile.CreateNew("$rFactor2SMMP_Extended$", ExtendedSize);
        _s = _scoring.CreateViewAccessor();
        _t = _telemetry.CreateViewAccessor();
        _e = _extended.CreateViewAccessor();
    }

    public void WriteExtended(byte tc, byte abs, byte stability, byte autoShift, byte autoClutch)
    {
        _e.Write(0, ++_version);
        // Driver aids at the offsets the reader reads.
        _e.Write(41, tc);
        _e.Write(42, abs);
        _e.Write(43, stability);
        _e.Write(44, autoShift);
        _e.Write(45, autoClutch);
        _e.Write(4, _version);
    }

    /// <summary>Writes one scoring and telemetry update. <paramref name="cars"/> empty = no session loaded.</summary>
    public void Write(SessionFile file, SessionPhase? phase, double currentEt, double endEt, IReadOnlyList<CarState> cars)
    {
        var v = ++_version;
        _s.Write(0, v);
        _t.Write(0, v);

        // rF2ScoringInfo, counted from the start of the map (info starts at 12).
        WriteString(_s, Header + 0, 64, phase is null ? "" : file.Track);
        _s.Write(Header + 64, phase is null ? 0 : SessionNumber(phase.Type));
        _s.Write(Header + 68, currentEt);
        _s.Write(Header + 76, endEt);
        _s.Write(Header + 84, int.MaxValue);                        // mMaxLaps
        _s.Write(Header + 88, file.TrackLengthM ?? 13626.0);        // mLapDist
        _s.Write(Header + 104, cars.Count);                         // mNumVehicles
        _s.Write(Header + 108, (byte)(phase is null ? 0 : 5));      // mGamePhase: 5 = green flag
        _s.Write(Header + 115, (byte)1);                            // mInRealtime
        WriteString(_s, Header + 116, 32, phase is null ? "" : file.Driver); // mPlayerName
        WriteString(_s, Header + 148, 64, file.Driver);             // mPlrFileName
        _s.Write(Header + 228, file.AmbientTemp ?? 22.0);
        _s.Write(Header + 236, file.TrackTemp ?? 30.0);
        WriteServer(file.ServerAddress);
        WriteString(_s, Header + 296, 32, file.ServerName ?? "");   // mServerName
        _s.Write(Header + 328, 0f);                                 // mStartET

        _t.Write(12, cars.Count);
        for (var i = 0; i < MaxVehicles; i++)
        {
            long vs = 560 + (long)i * VehicleScoringSize;
            long vt = 16 + (long)i * VehicleTelemetrySize;
            if (i >= cars.Count)
            {
                // An empty name ends the reader's telemetry scan.
                _s.Write(vs + 4, (byte)0);
                _s.Write(vs + 36, (byte)0);
                _t.Write(vt + 32, (byte)0);
                continue;
            }

            var c = cars[i];
            _s.Write(vs + 0, c.Id);
            WriteString(_s, vs + 4, 32, c.Driver);
            WriteString(_s, vs + 36, 64, c.Vehicle);
            _s.Write(vs + 100, c.TotalLaps);
            _s.Write(vs + 102, c.Sector);
            _s.Write(vs + 104, c.LapDist);
            _s.Write(vs + 128, c.BestSector1);
            _s.Write(vs + 136, c.BestSector2);
            _s.Write(vs + 144, c.BestLapTime);
            _s.Write(vs + 152, c.LastSector1);
            _s.Write(vs + 160, c.LastSector2);
            _s.Write(vs + 168, c.LastLapTime);
            _s.Write(vs + 176, c.CurSector1);
            _s.Write(vs + 184, c.CurSector2);
            _s.Write(vs + 196, (byte)(c.IsPlayer ? 1 : 0));
            _s.Write(vs + 197, (sbyte)(c.IsPlayer ? 0 : 1));       // mControl: 0 local player, 1 AI
            _s.Write(vs + 198, (byte)(c.InPits ? 1 : 0));
            _s.Write(vs + 199, c.Place);
            WriteString(_s, vs + 200, 32, c.CarClass);
            _s.Write(vs + 256, c.LapStartET);
            _s.Write(vs + 264, c.X);
            _s.Write(vs + 280, c.Z);
            // mLocalVel: the reader takes the speed from this vector (forward is -z).
            _s.Write(vs + 288, 0.0);
            _s.Write(vs + 296, 0.0);
            _s.Write(vs + 304, -c.SpeedMps);

            // rF2VehicleTelemetry: matched to the scoring row by the vehicle name at +32.
            _t.Write(vt + 0, c.Id);
            _t.Write(vt + 20, (int)c.TotalLaps);
            _t.Write(vt + 24, c.LapStartET);
            WriteString(_t, vt + 32, 64, c.Vehicle);
            WriteString(_t, vt + 96, 64, file.Track);
            _t.Write(vt + 604, (byte)(c.InPits ? 1 : 0));             // speed limiter on in the pit lane
            _t.Write(vt + 704, c.Fuel);
            _t.Write(vt + 776, c.FuelCapacity);
            WriteString(_t, vt + 796, 40, c.CarModel);
            WriteString(_t, vt + 1045, 18, c.TireCompound);
            for (var w = 0; w < 4; w++)
            {
                _t.Write(vt + 1480 + w * 152 + 144, c.TireWear);
            }
        }

        _s.Write(4, v);
        _t.Write(4, v);
    }

    private void WriteServer(string? address)
    {
        // mServerPort (ushort) at map offset 298, mServerPublicIP at 300 as the four address bytes.
        byte[] ip = [0, 0, 0, 0];
        ushort port = 0;
        if (!string.IsNullOrEmpty(address))
        {
            var parts = address!.Split(':');
            ip = parts[0].Split('.').Select(byte.Parse).ToArray();
            if (parts.Length > 1) port = ushort.Parse(parts[1]);
        }

        _s.Write(298, port);
        _s.WriteArray(300, ip, 0, 4);
    }

    // mSession as the reader maps it: 0 test day, 1-4 practice, 5 qualifying, 6 warmup, 7-14 race.
    private static int SessionNumber(string type) => type.ToLowerInvariant() switch
    {
        "testday" => 0,
        "qualifying" => 5,
        "warmup" => 6,
        "race" => 10,
        _ => 1,
    };

    private static void WriteString(MemoryMappedViewAccessor view, long offset, int size, string value)
    {
        // NUL-padded, cut to size - 1 bytes so the field always ends with a NUL.
        var bytes = new byte[size];
        var text = Encoding.UTF8.GetBytes(value);
        Array.Copy(text, bytes, Math.Min(text.Length, size - 1));
        view.WriteArray(offset, bytes, 0, size);
    }

    public void Dispose()
    {
        _s.Dispose(); _t.Dispose(); _e.Dispose();
        _scoring.Dispose(); _telemetry.Dispose(); _extended.Dispose();
    }
}

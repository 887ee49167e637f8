/*
 * Tests the shared-memory reader and lap detector against a scoring map this process creates
 * itself. ScoringMap writes session and vehicle fields at fixed byte offsets, SharedMemoryReader
 * reads them back as a snapshot or as vehicle positions, and LapDetector turns consecutive
 * snapshots into finished laps or discards. Each test builds the map before reading and disposes
 * it afterwards, so the fixed map name is free again for the next test.
 */
using System.IO.MemoryMappedFiles;
using System.Text;
using GardaBex.Domain;
using GardaBex.SharedMemory;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace GardaBex.Tests;

/// <summary>
/// Stands in for the game's <c>$rFactor2SMMP_Scoring$</c> map, created in this process (Mono shares
/// named maps only inside one process), with the layout SharedMemoryReader reads: a 12-byte
/// header, rF2ScoringInfo at 12 and the vehicle rows at 560 + i * 584.
/// </summary>
internal sealed class ScoringMap : IDisposable
{
    public const int Row = 560, RowSize = 584;
    /// <summary>
    /// Sized for the header block plus 128 vehicle rows: 560 + 128 * 584 = 75312 bytes, so slots 0
    /// to 127 fit.
    /// </summary>
    private readonly MemoryMappedFile _mmf = MemoryMappedFile.CreateNew("$rFactor2SMMP_Scoring$", Row + 128 * RowSize);
    private readonly MemoryMappedViewAccessor _view;

    public ScoringMap() => _view = _mmf.CreateViewAccessor();

    public void Write<T>(long offset, T value) where T : struct => _view.Write(offset, ref value);

    /// <summary>
    /// The trailing zero byte ends the string where the reader scans for a terminator, so a name is
    /// never read on into the next field.
    /// </summary>
    public void Text(long offset, string text) => _view.WriteArray(offset, Encoding.UTF8.GetBytes(text + "\0"), 0, text.Length + 1);

    /// <summary>rF2ScoringInfo: mTrackName +0, mSession +64, mCurrentET +68, mNumVehicles +104, server IP +288, port +286.</summary>
    public void Session(string track, int session, int vehicles, double currentEt = 0)
    {
        Text(12, track);
        Write(12 + 64, session);
        Write(12 + 68, currentEt);
        Write(12 + 104, vehicles);
    }

    /// <summary>Vehicle row: mDriverName +4, mVehicleName +36, mTotalLaps +100, mLastSector1/2 +152/+160, mLastLapTime +168, mIsPlayer +196, mPlace +199, mVehicleClass +200.</summary>
    public void Vehicle(int slot, string driver, string car, string carClass, bool player, short laps, double lastLap, double s1 = -1, double s2 = -1)
    {
        var row = Row + slot * RowSize;
        Text(row + 4, driver);
        Text(row + 36, car);
        Write(row + 100, laps);
        Write(row + 152, s1);
        Write(row + 160, s2);
        Write(row + 168, lastLap);
        Write(row + 196, (byte)(player ? 1 : 0));
        // mPlace is set to slot + 1, which is why slot 1 reads back as position 2 in the tests
        // below.
        Write(row + 199, (byte)(slot + 1));
        Text(row + 200, carClass);
    }

    /// <summary>
    /// The view is released before the map that backs it.
    /// </summary>
    public void Dispose()
    {
        _view.Dispose();
        _mmf.Dispose();
    }
}

/// <summary>
/// Every test uses the same fixed map name, and creating a second map under that name fails while
/// one is open. Running serially also keeps the missing-map test from seeing another test's map.
/// </summary>
[CollectionDefinition("scoring map", DisableParallelization = true)]
public class ScoringMapCollection;

[Collection("scoring map")]
public class SharedMemoryTests
{
    private static SharedMemoryReader Reader() => new(NullLogger<SharedMemoryReader>.Instance, TimeProvider.System);

    [Fact]
    public void Completed_lap_is_detected_from_the_scoring_map()
    {
        using var map = new ScoringMap();
        using var reader = Reader();
        var detector = new LapDetector();
        map.Session("Sebring", 5, vehicles: 2);
        // Written little-endian, the uint lands as bytes 0A 00 00 07.
        map.Write(12 + 288, 0x0700000Au);       // server address bytes 10.0.0.7
        map.Write(12 + 286, (ushort)64297);
        map.Vehicle(0, "Other", "Ferrari 499P #51", "Hypercar", player: false, laps: 3, lastLap: 110);
        map.Vehicle(1, "Ana", "Porsche 963 #6", "Hypercar", player: true, laps: 0, lastLap: -1);

        // The null-forgiving operator relies on the map existing, so TryRead returns a snapshot
        // here.
        Assert.Null(detector.Observe(reader.TryRead()!));   // lap 0: nothing finished yet

        map.Vehicle(1, "Ana", "Porsche 963 #6", "Hypercar", player: true, laps: 1, lastLap: 125.432, s1: 40.1, s2: 85.25);
        var lap = detector.Observe(reader.TryRead()!);

        Assert.NotNull(lap);
        Assert.Equal(("Sebring", "Porsche 963 #6", "Hypercar", "Ana"), (lap.TrackRaw, lap.CarRaw, lap.CarClassRaw, lap.LmuPilotName));
        // Sectors come from cumulative marks: S1 40.1 s gives 40100, S2 85.25 − 40.1 gives 45150,
        // and S3 125.432 − 85.25 gives 40182 ms.
        Assert.Equal((125432, 40100, 45150, 40182), (lap.LapTimeMs, lap.Sector1Ms, lap.Sector2Ms, lap.Sector3Ms));
        Assert.Equal((40.1, 85.25), (lap.RawLastSector1, lap.RawLastSector2));
        // Session value 5 maps to Qualifying, and the address plus port form the server name.
        Assert.Equal((SessionType.Qualifying, "10.0.0.7:64297", true, 2), (lap.SessionType, lap.ServerName, lap.IsOnline, lap.RacePosition));
    }

    [Fact]
    public void Lap_with_a_stale_time_is_discarded_after_the_retry_window()
    {
        using var map = new ScoringMap();
        using var reader = Reader();
        var detector = new LapDetector();
        map.Session("Monza", 1, vehicles: 1);
        map.Vehicle(0, "Ana", "BMW M4 GT3", "GT3", player: true, laps: 1, lastLap: 109.5);
        // The first snapshot already shows lap 1 finished with a valid time, so it is reported and
        // sets the baseline.
        Assert.NotNull(detector.Observe(reader.TryRead()!));   // primed on a finished lap

        // The counter moves on but the game never writes the new lap time.
        map.Vehicle(0, "Ana", "BMW M4 GT3", "GT3", player: true, laps: 2, lastLap: 109.5);
        // Each of the eight reads sees lap 2 with the old 109.5 s time, so no lap is reported
        // while the detector waits for a new time.
        for (var tick = 0; tick < 8; tick++)
            Assert.Null(detector.Observe(reader.TryRead()!));

        var discard = detector.TakeDiscard();
        Assert.Equal(("stale_time", (short)2, 109500, SessionType.Practice), (discard!.Kind, discard.TotalLaps, discard.ObservedLapMs, discard.SessionType));
        // TakeDiscard hands the discard out only once.
        Assert.Null(detector.TakeDiscard());
    }

    [Fact]
    public void Vehicle_positions_and_session_clock_are_read_for_the_relay()
    {
        using var map = new ScoringMap();
        using var reader = Reader();
        map.Session("Spa", 10, vehicles: 2, currentEt: 1234.5);
        map.Vehicle(0, "Ana", "Porsche 963 #6", "Hypercar", player: true, laps: 4, lastLap: 140);
        map.Vehicle(1, "Bo", "Ferrari 296 GT3 #21", "GT3", player: false, laps: 3, lastLap: 150);
        map.Write(ScoringMap.Row + 264, 100.0);                       // mPos.x
        map.Write(ScoringMap.Row + 280, -20.0);                       // mPos.z
        map.Write(ScoringMap.Row + 456, 50.0);                        // speed
        // Vehicle 1 has no speed field set, so its speed is taken from the velocity magnitude:
        // sqrt(3² + 4²) = 5.
        map.Write(ScoringMap.Row + ScoringMap.RowSize + 288, 3.0);    // no speed: velocity (3, 0, 4)
        map.Write(ScoringMap.Row + ScoringMap.RowSize + 304, 4.0);

        var cars = reader.ReadAllVehiclePositions();

        Assert.Equal(1234.5, reader.ReadSessionTimeElapsedSec());
        Assert.Equal((1, "Ana", 100.0, -20.0, 50.0, true, (short)4), (cars[0].CarId, cars[0].DriverName, cars[0].X, cars[0].Z, cars[0].SpeedMps, cars[0].IsPlayer, cars[0].TotalLaps));
        // CarId and Place both follow slot + 1, so the second row reads as 2 for each.
        Assert.Equal((2, "GT3", 5.0, false, (byte)2), (cars[1].CarId, cars[1].VehicleClass, cars[1].SpeedMps, cars[1].IsPlayer, cars[1].Place));
    }

    [Fact]
    public void Missing_map_reads_as_no_game()
    {
        using var reader = Reader();
        // No map exists under the name, so the reader reports no game and returns no vehicles
        // instead of throwing.
        Assert.Null(reader.TryRead());
        Assert.Empty(reader.ReadAllVehiclePositions());
    }
}

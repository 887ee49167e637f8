using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using GardaBex.SharedMemory.Structs;

namespace GardaBex.SharedMemory;

public sealed partial class SharedMemoryReader
{
    /// <summary>
    /// Builds the player's snapshot from one view of the scoring buffer: session data from
    /// rF2ScoringInfo, the player's row (isPlayer == 1) from the vehicle rows at 560 + i * 584,
    /// then fuel, tyres and car model from the telemetry buffer and driver aids from the extended
    /// buffer. rF2 times are seconds; mLastSector2 is cumulative (S1 + S2).
    /// </summary>
    private unsafe ScoringSnapshot ExtractSnapshot(MemoryMappedViewAccessor accessor)
    {
        byte* basePtr = null;
        accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
        try
        {
            var info = (Rf2ScoringInfo*)(basePtr + MmfHeaderBytes);
            var trackName = ReadFixedString(info->TrackName, 64);
            var sessionType = MapSession(info->Session);
            var serverName = BuildServerName(basePtr);
            var player = FindPlayerVehicle(basePtr, Math.Min(Math.Max(info->NumVehicles, 0), MaxVehicles));
            if (player is null)
            {
                return new ScoringSnapshot
                {
                    CapturedAt = _clock.GetUtcNow(),
                    TrackName = trackName,
                    SessionType = sessionType,
                    ServerName = serverName,
                    PlayerFound = false,
                };
            }

            var vehicleName = ReadFixedString(player + 36, 64);
            var lastSector1 = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(player + 152, 8));
            var lastSector2 = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(player + 160, 8));
            var lastLap = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(player + 168, 8));
            var telemetry = ReadPlayerTelemetry(vehicleName);
            var aids = ReadDriverAids();

            // Unset rF2 times are -1; a sector is only derived when both of its bounds are set.
            return new ScoringSnapshot
            {
                CapturedAt = _clock.GetUtcNow(),
                TrackName = trackName,
                SessionType = sessionType,
                ServerName = serverName,
                PlayerFound = true,
                PlayerVehicleName = vehicleName,
                PlayerDriverName = ReadFixedString(player + 4, 32),
                PlayerVehicleClass = ReadFixedString(player + 200, 32),
                PlayerTotalLaps = MemoryMarshal.Read<short>(new ReadOnlySpan<byte>(player + 100, 2)),
                PlayerLastLapMs = ToMs(lastLap),
                PlayerSector1Ms = lastSector1 > 0 ? ToMs(lastSector1) : 0,
                PlayerSector2Ms = lastSector1 > 0 && lastSector2 > lastSector1 ? ToMs(lastSector2 - lastSector1) : 0,
                PlayerSector3Ms = lastSector2 > 0 && lastLap > lastSector2 ? ToMs(lastLap - lastSector2) : 0,
                PlayerRawLastSector1 = lastSector1,
                PlayerRawLastSector2 = lastSector2,
                PlayerInPits = player[198] != 0,
                PlayerPlace = player[199],
                PlayerCarModel = telemetry.CarModel ?? string.Empty,
                PlayerFuelLiters = telemetry.Fuel,
                PlayerFuelCapacity = telemetry.FuelCapacity,
                PlayerTireCompound = telemetry.TireCompound ?? string.Empty,
                PlayerTireWearFl = telemetry.WearFl,
                PlayerTireWearFr = telemetry.WearFr,
                PlayerTireWearRl = telemetry.WearRl,
                PlayerTireWearRr = telemetry.WearRr,
                AmbientTemp = info->AmbientTemp,
                TrackTemp = info->TrackTemp,
                TcLevel = aids.TcLevel,
                AbsLevel = aids.AbsLevel,
                StabilityControl = aids.StabilityControl,
                AutoShift = aids.AutoShift,
                AutoClutch = aids.AutoClutch,
            };
        }
        finally
        {
            accessor.SafeMemoryMappedViewHandle.ReleasePointer();
        }
    }

    // Seconds to whole milliseconds; NaN, infinities and absurd values give 0.
    private static int ToMs(double seconds) =>
        double.IsFinite(seconds) && Math.Abs(seconds) < 1e6 ? (int)Math.Round(seconds * 1000) : 0;
}

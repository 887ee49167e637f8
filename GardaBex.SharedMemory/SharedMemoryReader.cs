/*
 * Reads racing-simulator state from three named shared-memory mappings, all opened read-only: a
 * scoring buffer, a telemetry buffer and an extended buffer. Each mapping is opened lazily through
 * OpenCached and kept in its field, so later calls reuse it. In most readers an IOException
 * disposes that mapping and clears the field, so the next call tries to open it again. Each read
 * maps the whole buffer, pins a raw pointer, copies values at fixed byte offsets into managed
 * records, and releases the pointer in a finally block. Scoring positions are then matched by
 * vehicle name against telemetry slots to add car model and speed-limiter state.
 */
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Logging;
using GardaBex.Domain;
using GardaBex.SharedMemory.Structs;

namespace GardaBex.SharedMemory;

public sealed partial class SharedMemoryReader : ISharedMemoryReader, IDisposable
{
    /// <summary>
    /// Upper bound on the vehicle count read from the scoring header, so a corrupt or oversized
    /// NumVehicles cannot drive the loop past this many records.
    /// </summary>
    private const int MaxVehicles = 128;
    /// <summary>
    /// The scoring info struct is read at this offset from the start of the mapped view.
    /// </summary>
    private const int MmfHeaderBytes = 12; // 3 × int32 header

    private readonly ILogger<SharedMemoryReader> _logger;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Cached mapping handles; null means not yet opened or dropped after an IO failure, and
    /// OpenCached fills them on demand.
    /// </summary>
    private MemoryMappedFile? _scoringMmf;
    private MemoryMappedFile? _telemetryMmf;
    private MemoryMappedFile? _extendedMmf;
    /// <summary>
    /// Set by Dispose; the public read methods check it first and throw ObjectDisposedException
    /// once it is true.
    /// </summary>
    private bool _disposed;

    public SharedMemoryReader(ILogger<SharedMemoryReader> logger, TimeProvider clock)
    {
        _logger = logger;
        _clock = clock;
    }

    public ScoringSnapshot? TryRead()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Returns null while the scoring mapping does not exist yet, which callers see as no
        // snapshot rather than an error.
        var mmf = OpenScoring();
        if (mmf is null)
        {
            return null;
        }

        try
        {
            // An offset and size of 0 map the whole buffer from its start.
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            return ExtractSnapshot(accessor);
        }
        catch (IOException ex)
        {
            _logger.LogDebug(ex, "Scoring buffer IO error; treating as unavailable.");
            // Dropping the cached handle forces the next call to reopen the mapping by name
            // instead of reusing one that just failed.
            _scoringMmf?.Dispose();
            _scoringMmf = null;
            return null;
        }
    }

    private MemoryMappedFile? OpenScoring()
    {
        return OpenCached("$rFactor2SMMP_Scoring$", ref _scoringMmf);
    }

    private MemoryMappedFile? OpenTelemetry()
    {
        return OpenCached("$rFactor2SMMP_Telemetry$", ref _telemetryMmf);
    }

    private MemoryMappedFile? OpenExtended()
    {
        return OpenCached("$rFactor2SMMP_Extended$", ref _extendedMmf);
    }

    /// <summary>
    /// The field is passed by ref so this shared helper can both read and fill whichever cache it
    /// was given. Only FileNotFoundException is turned into null; any other exception from
    /// OpenExisting reaches the caller. While the mapping is absent, every call retries the open.
    /// </summary>
    private static MemoryMappedFile? OpenCached(string name, ref MemoryMappedFile? field)
    {
        if (field is not null)
        {
            return field;
        }

        try
        {
            var mmf = MemoryMappedFile.OpenExisting(name, MemoryMappedFileRights.Read);
            field = mmf;
            return mmf;
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }

    /// <summary>
    /// An empty player entry or a missing telemetry mapping both yield a default record, whose
    /// strings are null and numbers zero.
    /// </summary>
    private PlayerTelemetry ReadPlayerTelemetry(string playerEntry)
    {
        if (string.IsNullOrEmpty(playerEntry))
        {
            return default;
        }

        var mmf = OpenTelemetry();
        if (mmf is null)
        {
            return default;
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            return ExtractPlayerTelemetry(accessor, playerEntry);
        }
        catch (IOException)
        {
            _telemetryMmf?.Dispose();
            _telemetryMmf = null;
            return default;
        }
    }

    private static unsafe PlayerTelemetry ExtractPlayerTelemetry(
        MemoryMappedViewAccessor accessor,
        string playerEntry)
    {
        byte* basePtr = null;
        // Pins the view and yields its base address; the matching ReleasePointer in the finally
        // block must run even if a read throws, or the handle stays referenced.
        accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
        try
        {
            var capacity = accessor.Capacity;
            // Scans at most 64 fixed-size slots of 1888 bytes each starting 16 bytes in. For
            // example slot 2 starts at 16 + 2 × 1888 = 3792 and is read only if 3792 + 1888 does
            // not exceed the view capacity; a shorter view ends the scan early.
            for (var i = 0; i < 64; i++)
            {
                var offset = 16 + i * 1888;
                if (offset + 1888 > capacity)
                {
                    break;
                }

                var vehicleName = ReadFixedString(basePtr + offset + 32, 64);
                // The first slot with an empty vehicle name ends the scan, and no later slot is
                // examined.
                if (string.IsNullOrEmpty(vehicleName))
                {
                    break;
                }

                // Names must match exactly, including case; the first matching slot wins.
                if (!string.Equals(vehicleName, playerEntry, StringComparison.Ordinal))
                {
                    continue;
                }

                var carModel = ReadPrintableString(basePtr + offset + 796, 40);
                var fuel = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(basePtr + offset + 704, 8));
                var fuelCap = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(basePtr + offset + 776, 8));
                var tireCompound = ReadFixedString(basePtr + offset + 1045, 18);

                var wearFl = ReadWheelWear(basePtr + offset + 1480);
                var wearFr = ReadWheelWear(basePtr + offset + 1480 + 152);
                var wearRl = ReadWheelWear(basePtr + offset + 1480 + 304);
                var wearRr = ReadWheelWear(basePtr + offset + 1480 + 456);

                return new PlayerTelemetry(
                    carModel,
                    fuel >= 0 ? fuel : 0,
                    fuelCap >= 0 ? fuelCap : 0,
                    tireCompound,
                    wearFl,
                    wearFr,
                    wearRl,
                    wearRr);
            }
        }
        finally
        {
            accessor.SafeMemoryMappedViewHandle.ReleasePointer();
        }

        // Reached when no slot matched or the scan stopped on an empty name or the capacity limit.
        return default;
    }

    /// <summary>
    /// The wheel pointer is the start of one wheel block; wheel blocks sit 152 bytes apart, and the
    /// value read is 144 bytes into the block.
    /// </summary>
    private static unsafe double ReadWheelWear(byte* wheelPtr)
    {
        var wear = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(wheelPtr + 144, 8));
        // Only values in 0 to 1 inclusive are accepted and scaled to a percentage, e.g. 0.37 gives
        // 37; NaN, negatives and anything above 1 give 0.
        if (double.IsNaN(wear) || wear < 0 || wear > 1.0)
        {
            return 0;
        }

        return wear * 100;
    }

    private unsafe DriverAids ReadDriverAids()
    {
        var mmf = OpenExtended();
        if (mmf is null)
        {
            return default;
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* basePtr = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            try
            {
                // Five single-byte aid settings are copied as raw bytes without range checks.
                var tc = basePtr[41];
                var abs = basePtr[42];
                var sc = basePtr[43];
                var autoShift = basePtr[44];
                var autoClutch = basePtr[45];
                return new DriverAids(tc, abs, sc, autoShift, autoClutch);
            }
            finally
            {
                accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }
        catch (IOException)
        {
            _extendedMmf?.Dispose();
            _extendedMmf = null;
            return default;
        }
    }

    public IReadOnlyList<VehiclePosition> ReadAllVehiclePositions()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        var mmf = OpenScoring();
        if (mmf is null)
        {
            // An empty array rather than null, so callers can always enumerate the result.
            return Array.Empty<VehiclePosition>();
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            var result = ExtractAllVehiclePositions(accessor);
            // Enrichment runs after the scoring pointer is released and uses its own telemetry
            // view; a telemetry failure there is caught inside it and leaves the positions as
            // extracted.
            EnrichWithCarModels(result);
            return result;
        }
        catch (IOException)
        {
            _scoringMmf?.Dispose();
            _scoringMmf = null;
            return Array.Empty<VehiclePosition>();
        }
    }

    public unsafe double ReadSessionTimeElapsedSec()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        var mmf = OpenScoring();
        if (mmf is null)
        {
            return 0;
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* basePtr = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            try
            {
                var info = (Rf2ScoringInfo*)(basePtr + MmfHeaderBytes);
                var t = info->CurrentET;
                // NaN and infinities give 0, and so do zero and negative times, so the result is
                // always a finite value of at least 0.
                if (!double.IsFinite(t))
                {
                    return 0;
                }
                return t > 0 ? t : 0;
            }
            finally
            {
                accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }
        catch (IOException)
        {
            _scoringMmf?.Dispose();
            _scoringMmf = null;
            return 0;
        }
    }

    // Diagnostic: reads the three raw time fields rF2 publishes in the scoring
    // buffer — currentET, mStartET and mEndET.
    public unsafe (double CurrentET, double StartET, double EndET) ReadDebugEtFields()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        var mmf = OpenScoring();
        if (mmf is null)
        {
            return (0, 0, 0);
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* basePtr = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            try
            {
                var info = (Rf2ScoringInfo*)(basePtr + MmfHeaderBytes);
                // The raw values are returned without validation, unlike
                // ReadSessionTimeElapsedSec.
                return (info->CurrentET, info->StartET, info->EndET);
            }
            finally
            {
                accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }
        catch (IOException)
        {
            // Unlike the other readers, an IO failure here returns zeros but keeps the cached
            // scoring mapping.
            return (0, 0, 0);
        }
    }

    private unsafe void EnrichWithCarModels(List<VehiclePosition> positions)
    {
        if (positions.Count == 0)
        {
            return;
        }

        var mmf = OpenTelemetry();
        if (mmf is null)
        {
            return;
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* basePtr = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            try
            {
                var capacity = accessor.Capacity;
                // Both lookups use ordinal keys, so name matching is exact and case-sensitive, the
                // same as ExtractPlayerTelemetry.
                var models = new Dictionary<string, string>(StringComparer.Ordinal);
                var limiters = new Dictionary<string, bool>(StringComparer.Ordinal);
                for (var i = 0; i < 64; i++)
                {
                    // Offsets are computed as long here so the sum compared against the long
                    // capacity cannot overflow int.
                    var offset = 16L + i * 1888L;
                    if (offset + 1888L > capacity)
                    {
                        break;
                    }

                    var vehicleName = ReadFixedString(basePtr + offset + 32, 64);
                    if (string.IsNullOrEmpty(vehicleName))
                    {
                        break;
                    }

                    var carModel = ReadPrintableString(basePtr + offset + 796, 40);
                    // An empty model string is not stored, so a vehicle with no readable model
                    // keeps whatever CarModel the position already had.
                    if (!string.IsNullOrEmpty(carModel))
                    {
                        // If two slots share a vehicle name, the later slot overwrites the earlier
                        // one in both dictionaries.
                        models[vehicleName] = carModel;
                    }

                    // mSpeedLimiter is a raw rF2 byte flag (0 = off, non-zero =
                    // engaged); normalised to a bool here.
                    var speedLimiterRaw = basePtr[offset + 604];
                    limiters[vehicleName] = speedLimiterRaw != 0;
                }

                for (var p = 0; p < positions.Count; p++)
                {
                    var pos = positions[p];
                    var matched = false;
                    var model = pos.CarModel;
                    var limiterOn = pos.SpeedLimiterOn;
                    // The scoring VehicleName is matched ordinally against the telemetry vehicle
                    // name. A position with no match in either dictionary is left untouched, and a
                    // match in only one of them keeps the other field's existing value.
                    if (models.TryGetValue(pos.VehicleName, out var m))
                    {
                        model = m;
                        matched = true;
                    }

                    if (limiters.TryGetValue(pos.VehicleName, out var l))
                    {
                        limiterOn = l;
                        matched = true;
                    }

                    if (matched)
                    {
                        // The record is replaced with a copy through a with-expression, and a null
                        // existing model becomes an empty string only when a match occurred.
                        positions[p] = pos with { CarModel = model ?? string.Empty, SpeedLimiterOn = limiterOn };
                    }
                }
            }
            finally
            {
                accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }
        catch (IOException)
        {
            _telemetryMmf?.Dispose();
            _telemetryMmf = null;
        }
    }

    private unsafe List<VehiclePosition> ExtractAllVehiclePositions(MemoryMappedViewAccessor accessor)
    {
        byte* basePtr = null;
        accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
        try
        {
            var info = (Rf2ScoringInfo*)(basePtr + MmfHeaderBytes);
            // Clamps the header count to the range 0 to MaxVehicles; for example -3 gives 0 and
            // 200 gives 128.
            var vehicleCount = Math.Min(Math.Max(info->NumVehicles, 0), MaxVehicles);
            var positions = new List<VehiclePosition>(vehicleCount);

            for (var v = 0; v < vehicleCount; v++)
            {
                // Vehicle records are 584 bytes each, starting 560 bytes from the view base;
                // record 3 starts at 560 + 3 × 584 = 2312.
                var vehiclePtr = basePtr + 560 + v * 584;
                var driverName = ReadFixedString(vehiclePtr + 4, 32);
                var vehicleName = ReadFixedString(vehiclePtr + 36, 64);
                var vehicleClass = ReadFixedString(vehiclePtr + 200, 32);
                var totalLaps = MemoryMarshal.Read<short>(new ReadOnlySpan<byte>(vehiclePtr + 100, 2));
                var isPlayer = vehiclePtr[196];
                var inPits = vehiclePtr[198];
                var place = vehiclePtr[199];
                var x = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(vehiclePtr + 264, 8));
                var z = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(vehiclePtr + 280, 8));
                var speed = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(vehiclePtr + 456, 8));
                // When the stored speed is 0.01 or less, speed is recomputed as the length of the
                // three-component vector at offsets 288, 296 and 304; for example 3, 0 and 4 give
                // 5.
                if (speed <= 0.01)
                {
                    var vx = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(vehiclePtr + 288, 8));
                    var vy = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(vehiclePtr + 296, 8));
                    var vz = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(vehiclePtr + 304, 8));
                    speed = Math.Sqrt((vx * vx) + (vy * vy) + (vz * vz));
                }

                positions.Add(new VehiclePosition
                {
                    CarId = v + 1,
                    DriverName = driverName,
                    VehicleName = vehicleName,
                    VehicleClass = vehicleClass,
                    X = x,
                    Z = z,
                    SpeedMps = speed,
                    Place = place,
                    TotalLaps = totalLaps,
                    InPits = inPits != 0,
                    IsPlayer = isPlayer != 0
                });
            }

            return positions;
        }
        finally
        {
            accessor.SafeMemoryMappedViewHandle.ReleasePointer();
        }
    }

    /// <summary>
    /// Returns the first record whose flag byte equals exactly 1, or null if none of the first
    /// numVehicles records has it; the count is not clamped here, so the caller must pass a bounded
    /// value.
    /// </summary>
    private static unsafe byte* FindPlayerVehicle(byte* basePtr, int numVehicles)
    {
        for (var i = 0; i < numVehicles; i++)
        {
            var vehiclePtr = basePtr + 560 + (i * 584);
            if (vehiclePtr[196] == 1)
            {
                return vehiclePtr;
            }
        }

        return null;
    }

    private static unsafe string BuildServerName(byte* basePtr)
    {
        var a = basePtr[300];
        var b = basePtr[301];
        var c = basePtr[302];
        var d = basePtr[303];
        var port = MemoryMarshal.Read<ushort>(new ReadOnlySpan<byte>(basePtr + 298, 2));
        // All four bytes zero means no server, giving an empty string; otherwise the bytes are
        // formatted in the invariant culture as four dotted decimal numbers followed by a colon
        // and the port.
        if ((a | b | c | d) == 0)
        {
            return string.Empty;
        }

        return FormattableString.Invariant($"{a}.{b}.{c}.{d}:{port}");
    }

    /// <summary>
    /// Reads up to maxLength bytes, stopping at the first zero byte, decodes them as UTF-8 and
    /// trims surrounding whitespace. A leading zero byte gives an empty string, and a field with no
    /// terminator is cut at maxLength.
    /// </summary>
    private static unsafe string ReadFixedString(byte* buffer, int maxLength)
    {
        var length = 0;
        while (length < maxLength && buffer[length] != 0)
        {
            length++;
        }

        if (length == 0)
        {
            return string.Empty;
        }

        return Encoding.UTF8.GetString(new ReadOnlySpan<byte>(buffer, length)).Trim();
    }

    /// <summary>
    /// Like ReadFixedString, but it also stops at any control byte below 0x20, so stray bytes after
    /// the text are not included. Bytes of 0x80 and above still pass, so multi-byte UTF-8 text is
    /// kept.
    /// </summary>
    private static unsafe string ReadPrintableString(byte* buffer, int maxLength)
    {
        var length = 0;
        while (length < maxLength && buffer[length] != 0 && buffer[length] >= 0x20)
        {
            length++;
        }

        if (length == 0)
        {
            return string.Empty;
        }

        return Encoding.UTF8.GetString(new ReadOnlySpan<byte>(buffer, length)).Trim();
    }

    private static SessionType MapSession(int session)
    {
        // Maps raw session numbers by range: 0 is a test day, 1 to 4 practice, 5 qualifying, 6
        // warmup and 7 to 14 race; for example 3 maps to Practice, 10 to Race, and 15 or any
        // negative value to Unknown.
        return session switch
        {
            0 => SessionType.TestDay,
            >= 1 and <= 4 => SessionType.Practice,
            5 => SessionType.Qualifying,
            6 => SessionType.Warmup,
            >= 7 and <= 14 => SessionType.Race,
            _ => SessionType.Unknown
        };
    }

    public void Dispose()
    {
        // Repeated calls return at once, so disposing twice is harmless.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        _scoringMmf?.Dispose();
        _scoringMmf = null;
        _telemetryMmf?.Dispose();
        _telemetryMmf = null;
        _extendedMmf?.Dispose();
        _extendedMmf = null;
    }

    /// <summary>
    /// Per-player values copied from the matching telemetry slot; the wear fields hold percentages
    /// from 0 to 100.
    /// </summary>
    private readonly record struct PlayerTelemetry(
        string CarModel,
        double Fuel,
        double FuelCapacity,
        string TireCompound,
        double WearFl,
        double WearFr,
        double WearRl,
        double WearRr);

    private readonly record struct DriverAids(
        byte TcLevel,
        byte AbsLevel,
        byte StabilityControl,
        byte AutoShift,
        byte AutoClutch);
}

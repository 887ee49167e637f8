/*
 * Reads live session data from three named memory-mapped buffers that rFactor2 publishes: scoring,
 * telemetry and extended. Each buffer is opened lazily through OpenCached, and its handle is kept
 * in a field so later calls reuse it. A missing buffer makes the readers return null, an empty
 * list or zeros instead of throwing, and most readers react to an IOException by disposing the
 * cached handle so the next call reopens it. Every read maps the whole buffer, holds a raw pointer
 * for the duration, and pulls fields from fixed byte offsets inside fixed-size rows. Vehicle
 * positions come from scoring rows and are then joined by name with telemetry rows to add the car
 * model and speed-limiter state.
 */
using System.IO.MemoryMappedFiles;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using GardaBex.Domain;
using GardaBex.SharedMemory.Structs;

namespace GardaBex.SharedMemory;

/// <summary>
/// Reads the rFactor2 shared-memory buffers through memory-mapped files.
/// </summary>
public sealed partial class SharedMemoryReader : ISharedMemoryReader, IDisposable
{
    /// <summary>
    /// Upper bound on scoring rows read and on telemetry rows scanned in EnrichWithCarModels; a
    /// NumVehicles above it is clamped to it.
    /// </summary>
    private const int MaxVehicles = 128;

    // Each buffer starts with a 12-byte header that precedes the scoring structure.
    private const int MmfHeaderBytes = 12;

    private readonly ILogger<SharedMemoryReader> _logger;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Lazily opened handles, one per buffer. Each stays null until OpenCached finds its buffer,
    /// and is reset to null by Dispose or after an IOException so the next read reopens it.
    /// </summary>
    private MemoryMappedFile? _scoringMmf;
    private MemoryMappedFile? _telemetryMmf;
    private MemoryMappedFile? _extendedMmf;
    /// <summary>
    /// Set once by Dispose; every public reader checks it before touching a buffer.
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

        // A null mapping means the scoring buffer does not exist yet, which is reported as no
        // snapshot rather than as an error.
        var mmf = OpenScoring();
        if (mmf is null)
        {
            return null;
        }

        try
        {
            // Offset 0 with size 0 maps the whole buffer; the using disposes the view as soon as
            // ExtractSnapshot returns.
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            return ExtractSnapshot(accessor);
        }
        catch (IOException ex)
        {
            _logger.LogDebug(ex, "Scoring buffer IO error; treating as unavailable.");
            // Dropping the cached handle makes the next TryRead call OpenExisting again instead of
            // reusing a mapping that failed.
            _scoringMmf?.Dispose();
            _scoringMmf = null;
            return null;
        }
    }

    /// <summary>
    /// Each helper passes its own cache field by ref, so OpenCached can fill that field on first
    /// success.
    /// </summary>
    private MemoryMappedFile? OpenScoring() => OpenCached("$rFactor2SMMP_Scoring$", ref _scoringMmf);
    private MemoryMappedFile? OpenTelemetry() => OpenCached("$rFactor2SMMP_Telemetry$", ref _telemetryMmf);
    private MemoryMappedFile? OpenExtended() => OpenCached("$rFactor2SMMP_Extended$", ref _extendedMmf);

    /// <summary>
    /// Returns the cached mapping when the field already holds one; otherwise it opens the named
    /// buffer read-only and stores it through the ref. Only FileNotFoundException is caught: the
    /// field stays null and the open is retried on the next call, while any other exception reaches
    /// the caller.
    /// </summary>
    private static MemoryMappedFile? OpenCached(string name, ref MemoryMappedFile? field)
    {
        if (field is not null)
        {
            return field;
        }
        try
        {
            var opened = MemoryMappedFile.OpenExisting(name, MemoryMappedFileRights.Read);
            field = opened;
            return opened;
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }

    /// <summary>
    /// Result of the player telemetry lookup; default, with null strings and zero numbers, stands
    /// for no match, no buffer or a read failure.
    /// </summary>
    private readonly record struct PlayerTelemetry(
        string? CarModel,
        double  Fuel,
        double  FuelCapacity,
        string? TireCompound,
        double  WearFl,
        double  WearFr,
        double  WearRl,
        double  WearRr);

    /// <summary>
    /// Extracts setup advisory fields from the telemetry buffer by matching the player's entry name.
    /// </summary>
    private PlayerTelemetry ReadPlayerTelemetry(string playerEntry)
    {
        // Without a name there is nothing to match, so the buffer is not even opened.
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
            // A telemetry read failure yields default just like a missing buffer, and the cleared
            // handle is reopened on the next lookup.
            _telemetryMmf?.Dispose();
            _telemetryMmf = null;
            return default;
        }
    }

    /// <summary>
    /// Scans telemetry rows in order and returns the first whose name equals playerEntry by ordinal
    /// string equality. Row i starts at 16 + i * 1888; for i = 2 that is 3792, and the row is read
    /// only if 3792 + 1888 = 5680 fits within the view capacity. An empty name ends the scan, since
    /// later rows are treated as unused, and no match gives default.
    /// </summary>
    private static unsafe PlayerTelemetry ExtractPlayerTelemetry(MemoryMappedViewAccessor accessor, string playerEntry)
    {
        byte* handle = null;
        // The pointer stays valid until ReleasePointer in the finally block, which also runs when
        // the loop returns early.
        accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref handle);
        try
        {
            // Rows start at offset 16 (12-byte header + 4-byte vehicle count); up to 64 rows of 1888 bytes.
            long capacity = accessor.Capacity;
            for (int i = 0; i < 64; i++)
            {
                int base_ = 16 + i * 1888;
                if (base_ + 1888 > capacity)
                {
                    break;
                }

                byte* slot = handle + base_;
                // Name at offset 32
                string driver = ReadFixedString(slot + 32, 64);
                if (string.IsNullOrEmpty(driver))
                {
                    break;
                }
                if (driver != playerEntry)
                {
                    continue;
                }

                // Car model at offset 796 (0x31C)
                string carModel = ReadPrintableString(slot + 796, 40);

                // mFuel at offset 704 (0x2C0), mFuelCapacity at offset 776 (0x308)
                double fuel = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(slot + 704, 8));
                double fuelCapacity = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(slot + 776, 8));

                // mCurrentCompoundName[18] at offset 1045 (0x415)
                string tireCompound = ReadFixedString(slot + 1045, 18);

                // mWheels[4] at offset 1480 (0x5C8), stride 152 bytes, wear (WheelWear) at offset 144 within each WheelScalar
                double wearFl = ReadWheelWear(slot + 1480);
                // With these offsets the wear doubles sit at 1624, 1776, 1928 and 2080 bytes into
                // the row.
                double wearFr = ReadWheelWear(slot + 1480 + 152);
                double wearRl = ReadWheelWear(slot + 1480 + 304);
                double wearRr = ReadWheelWear(slot + 1480 + 456);

                // Negative fuel values become 0, and so do NaN values, because NaN >= 0.0 is
                // false.
                return new PlayerTelemetry(
                    CarModel:     carModel,
                    Fuel:         fuel >= 0.0 ? fuel : 0.0,
                    FuelCapacity: fuelCapacity >= 0.0 ? fuelCapacity : 0.0,
                    TireCompound: tireCompound,
                    WearFl:       wearFl,
                    WearFr:       wearFr,
                    WearRl:       wearRl,
                    WearRr:       wearRr);
            }

            return default;
        }
        finally
        {
            accessor.SafeMemoryMappedViewHandle.ReleasePointer();
        }
    }

    /// <summary>
    /// Turns the wear double at offset 144 of one wheel entry into a percentage, so 0.37 becomes
    /// 37.0. NaN and anything outside 0 to 1 give 0.0, so both 1.2 and -0.1 read as 0.
    /// </summary>
    private static unsafe double ReadWheelWear(byte* wheelPtr)
    {
        double raw = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(wheelPtr + 144, 8));
        if (double.IsNaN(raw) || raw < 0.0 || raw > 1.0)
        {
            return 0.0;
        }
        return raw * 100.0;
    }

    /// <summary>
    /// Reads TC/ABS/StabilityControl from the extended buffer at fixed byte offsets:
    /// mTractionControl=41, mAntiLockBrakeSystem=42, mStabilityControl=43,
    /// mAutoShift=44, mAutoClutch=45.
    /// </summary>
    private DriverAids ReadDriverAids()
    {
        var mmf = OpenExtended();
        if (mmf is null)
        {
            return default;
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            // These locals are declared outside the unsafe block so that the bytes copied while
            // the pointer is held can still be used after it is released.
            byte tc = 0, abs = 0, sc = 0, autoShift = 0, autoClutch = 0;

            unsafe
            {
                byte* handle = null;
                // Offsets here count from the start of the mapping with no header skip, unlike the
                // scoring reads, which add MmfHeaderBytes.
                accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref handle);
                try
                {
                    // mTractionControl=41, mAntiLockBrakeSystem=42,
                    // mStabilityControl=43, mAutoShift=44, mAutoClutch=45.
                    tc            = handle[41];
                    abs           = handle[42];
                    sc            = handle[43];
                    autoShift     = handle[44];
                    autoClutch    = handle[45];
                }
                finally
                {
                    accessor.SafeMemoryMappedViewHandle.ReleasePointer();
                }
            }

            return new DriverAids(tc, abs, sc, autoShift, autoClutch);
        }
        catch (IOException)
        {
            _extendedMmf?.Dispose();
            _extendedMmf = null;
            return default;
        }
    }

    /// <summary>
    /// Each level is the raw byte copied from the extended buffer; default, with all fields zero,
    /// is returned when the buffer is missing or fails.
    /// </summary>
    private readonly record struct DriverAids(
        byte TcLevel,
        byte AbsLevel,
        byte StabilityControl,
        byte AutoShift,
        byte AutoClutch);

    /// <summary>
    /// Legge tutti i veicoli dal buffer scoring.
    /// </summary>
    public IReadOnlyList<VehiclePosition> ReadAllVehiclePositions()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        var mmf = OpenScoring();
        if (mmf is null)
        {
            return Array.Empty<VehiclePosition>();
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            // Positions come from scoring first, and the telemetry join then updates car model and
            // limiter in place; if telemetry is missing, the list is returned exactly as read from
            // scoring.
            var positions = ExtractAllVehiclePositions(accessor);
            EnrichWithCarModels(positions);
            return positions;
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
            return 0.0;
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* handle = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref handle);
            try
            {
                // Rf2ScoringInfo starts right after the 12-byte header, and the cast reads
                // CurrentET straight from mapped memory.
                var scoring = (Rf2ScoringInfo*)(handle + MmfHeaderBytes);
                double et = scoring->CurrentET;
                // NaN or infinite values become 0, and so does any value at or below zero, so
                // callers always get a finite, non-negative number of seconds.
                if (!double.IsFinite(et))
                {
                    return 0.0;
                }
                return et > 0.0 ? et : 0.0;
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
            return 0.0;
        }
    }

    /// <summary>
    /// Debug: returns (CurrentET, StartET, EndET) from Rf2ScoringInfo for diagnostics.
    /// </summary>
    public unsafe (double CurrentET, double StartET, double EndET) ReadDebugEtFields()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        var mmf = OpenScoring();
        if (mmf is null)
        {
            return (0.0, 0.0, 0.0);
        }

        try
        {
            using var accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* handle = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref handle);
            try
            {
                var scoring = (Rf2ScoringInfo*)(handle + MmfHeaderBytes);
                // StartET and EndET are cast to double, and all three values are returned without
                // the filtering applied in ReadSessionTimeElapsedSec.
                return (scoring->CurrentET, (double)scoring->StartET, (double)scoring->EndET);
            }
            finally
            {
                accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }
        catch (IOException)
        {
            return (0.0, 0.0, 0.0);
        }
    }

    /// <summary>
    /// Builds two lookups from telemetry rows, keyed by driver name with ordinal comparison, then
    /// rewrites each scoring position whose VehicleName matches a key. If a name occurs in more
    /// than one row, the last row wins. Positions with no match stay untouched, while matched ones
    /// get CarModel and SpeedLimiterOn replaced through a with copy.
    /// </summary>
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
            byte* handle = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref handle);
            try
            {
                long capacity = accessor.Capacity;
                var driverToModel = new Dictionary<string, string>(StringComparer.Ordinal);
                var driverToLimiter = new Dictionary<string, bool>(StringComparer.Ordinal);
                for (int i = 0; i < MaxVehicles; i++)
                {
                    // Uses the same row layout as ExtractPlayerTelemetry, computed in long
                    // arithmetic; the scan stops at the first row past capacity or at the first
                    // row with an empty name.
                    long base_ = 16L + i * 1888L;
                    if (base_ + 1888L > capacity)
                    {
                        break;
                    }
                    var driver = ReadFixedString(handle + base_ + 32, 64);
                    if (string.IsNullOrEmpty(driver))
                    {
                        break;
                    }
                    var model = ReadPrintableString(handle + base_ + 796, 40);
                    if (!string.IsNullOrEmpty(model))
                    {
                        // A blank model is not stored, so a matching position keeps its existing
                        // CarModel.
                        driverToModel[driver] = model!;
                    }
                    // mSpeedLimiter at offset 604
                    var limiter = handle[base_ + 604];
                    // Any nonzero byte counts as limiter on, and every named row gets an entry, so
                    // a position whose name matches always has its limiter value overwritten.
                    driverToLimiter[driver] = (limiter != 0);
                }

                for (int i = 0; i < positions.Count; i++)
                {
                    var pos = positions[i];
                    bool found = false;
                    var newCar = pos.CarModel;
                    var newLimiter = pos.SpeedLimiterOn;
                    if (driverToModel.TryGetValue(pos.VehicleName, out var carModel))
                    {
                        newCar = carModel;
                        found = true;
                    }
                    if (driverToLimiter.TryGetValue(pos.VehicleName, out var limiterOn))
                    {
                        newLimiter = limiterOn;
                        found = true;
                    }
                    if (found)
                    {
                        // A null CarModel becomes an empty string only on rows that matched at
                        // least one lookup.
                        positions[i] = pos with { CarModel = newCar ?? string.Empty, SpeedLimiterOn = newLimiter };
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

    /// <summary>
    /// Copies one VehiclePosition per scoring row into a new list. The row count is NumVehicles
    /// clamped to 0 through 128, so -3 gives an empty list and 200 reads 128 rows. Rows use the
    /// layout noted at FindPlayerVehicle: row 3 starts at 560 + 3 * 584 = 2312 bytes into the
    /// mapping. CarId is the 1-based row index.
    /// </summary>
    private unsafe List<VehiclePosition> ExtractAllVehiclePositions(MemoryMappedViewAccessor accessor)
    {
        byte* handle = null;
        accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref handle);
        try
        {
            var scoring = (Rf2ScoringInfo*)(handle + MmfHeaderBytes);
            var vehicleCount = Math.Min(Math.Max(scoring->NumVehicles, 0), MaxVehicles);

            var list = new List<VehiclePosition>(vehicleCount);

            for (var i = 0; i < vehicleCount; i++)
            {
                byte* slot = (handle + 560) + i * 584;

                var driverName = ReadFixedString(slot + 4, 32);
                var vehName = ReadFixedString(slot + 36, 64);
                var vehClass = ReadFixedString(slot + 200, 32);

                var lapDist = MemoryMarshal.Read<short>(new ReadOnlySpan<byte>(slot + 100, 2));
                // These single-byte flags become true below for any nonzero value, and place is
                // kept as the raw byte.
                var isPlayer = slot[196];
                var inPits = slot[198];
                var place = slot[199];

                var worldX = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(slot + 264, 8));
                var worldZ = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(slot + 280, 8));
                var speed = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(slot + 456, 8));

                // When the stored speed is at or below 0.01, it is replaced by the length of the
                // three doubles at 288, 296 and 304, so values 3, 0 and 4 give 5. A NaN speed
                // fails this test and is kept.
                if (speed <= 0.01)
                {
                    var vX = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(slot + 288, 8));
                    var vY = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(slot + 296, 8));
                    var vZ = MemoryMarshal.Read<double>(new ReadOnlySpan<byte>(slot + 304, 8));
                    speed = Math.Sqrt(vX * vX + vY * vY + vZ * vZ);
                }

                list.Add(new VehiclePosition
                {
                    CarId = i + 1,
                    DriverName = driverName,
                    VehicleName = vehName,
                    VehicleClass = vehClass,
                    X = worldX,
                    Z = worldZ,
                    SpeedMps = speed,
                    Place = place,
                    TotalLaps = lapDist,
                    InPits = inPits != 0,
                    IsPlayer = isPlayer != 0
                });
            }

            return list;
        }
        finally
        {
            accessor.SafeMemoryMappedViewHandle.ReleasePointer();
        }
    }

    // Locates the row whose isPlayer byte (offset 196) equals 1.
    // The row stride is 584; the Vehicles[128] base is at +560.
    private static unsafe byte* FindPlayerVehicle(byte* basePtr, int numVehicles)
    {
        // Rows are checked in order, so the first row flagged 1 wins; a flag byte other than 1
        // does not count, and null means no row matched.
        for (var i = 0; i < numVehicles; i++)
        {
            byte* slot = (basePtr + 560) + i * 584;
            if (slot[196] == 1)
            {
                return slot;
            }
        }

        return null;
    }

    // Formats "IP.IP.IP.IP:Port" from the four address bytes at offset 300
    // and the 16-bit port at offset 298. Returns an empty string when the address is all zero.
    private static unsafe string BuildServerName(byte* basePtr)
    {
        byte ip0 = basePtr[300];
        byte ip1 = (basePtr + 300)[1];
        byte ip2 = (basePtr + 300)[2];
        byte ip3 = (basePtr + 300)[3];

        if ((ip0 | ip1 | ip2 | ip3) == 0)
        {
            return string.Empty;
        }

        // The port is read in the machine's byte order and printed as an unsigned number, and the
        // invariant culture keeps the digits independent of the current locale.
        ushort portRaw = MemoryMarshal.Read<ushort>(new ReadOnlySpan<byte>(basePtr + 298, 2));
        return string.Create(
            CultureInfo.InvariantCulture,
            $"{ip0}.{ip1}.{ip2}.{ip3}:{portRaw}");
    }

    /// <summary>
    /// Reads a NUL-terminated char buffer and trims whitespace.
    /// </summary>
    private static unsafe string ReadFixedString(byte* buffer, int maxLength)
    {
        // Counts bytes up to the first NUL or up to maxLength, so a buffer with no NUL yields all
        // maxLength bytes. For example, the bytes of "Abc  " followed by NUL give length 5 and
        // "Abc" after Trim; byte sequences that are not valid UTF-8 decode to replacement
        // characters.
        var length = 0;
        for (; length < maxLength && buffer[length] != 0; length++)
        {
        }

        if (length == 0)
        {
            return string.Empty;
        }

        var span = new ReadOnlySpan<byte>(buffer, length);
        return System.Text.Encoding.UTF8.GetString(span).Trim();
    }

    /// <summary>
    /// Reads a NUL-terminated printable-ASCII buffer and trims whitespace.
    /// Stops at the first control byte.
    /// </summary>
    private static unsafe string ReadPrintableString(byte* buffer, int maxLength)
    {
        var length = 0;
        // Unlike ReadFixedString, any byte below 0x20 also ends the string, so "ABC" followed by
        // byte 0x01 gives "ABC"; bytes from 0x80 up still pass and are decoded as UTF-8.
        for (; length < maxLength && buffer[length] != 0 && buffer[length] >= 0x20; length++)
        {
        }

        if (length == 0)
        {
            return string.Empty;
        }

        var span = new ReadOnlySpan<byte>(buffer, length);
        return System.Text.Encoding.UTF8.GetString(span).Trim();
    }

    /// <summary>
    /// Maps rF2 ScoringInfo.mSession to SessionType.
    /// </summary>
    private static SessionType MapSession(int session) => session switch
    {
        0 => SessionType.Testing,
        >= 1 and <= 4 => SessionType.Practice,
        5 => SessionType.Quali,
        6 => SessionType.Warmup,
        >= 7 and <= 14 => SessionType.Race,
        _ => SessionType.Unknown
    };

    public void Dispose()
    {
        // Repeated calls return here and do nothing.
        if (_disposed)
        {
            return;
        }

        // The flag is set before the handles are released, so public readers called afterwards
        // throw ObjectDisposedException instead of reopening the buffers.
        _disposed = true;
        _scoringMmf?.Dispose();
        _scoringMmf = null;
        _telemetryMmf?.Dispose();
        _telemetryMmf = null;
        _extendedMmf?.Dispose();
        _extendedMmf = null;
    }
}

using System.Runtime.InteropServices;

namespace GardaBex.SharedMemory.Structs;

/// <summary>
/// rF2ScoringInfo of the rFactor2 shared-memory map plugin (rF2State.h, packed to 4 bytes), as it
/// follows the 12-byte buffer header of <c>$rFactor2SMMP_Scoring$</c>; the vehicle rows start right
/// after it, at 12 + 548 = 560. Only the fields the reader uses are declared.
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 4, Size = 548)]
public unsafe struct Rf2ScoringInfo
{
    /// <summary>mTrackName, NUL-terminated.</summary>
    [FieldOffset(0)] public fixed byte TrackName[64];
    /// <summary>mSession, translated by SharedMemoryReader.MapSession.</summary>
    [FieldOffset(64)] public int Session;
    [FieldOffset(68)] public double CurrentET;
    [FieldOffset(76)] public double EndET;
    [FieldOffset(104)] public int NumVehicles;
    [FieldOffset(228)] public double AmbientTemp;
    [FieldOffset(236)] public double TrackTemp;
    [FieldOffset(328)] public float StartET;
}

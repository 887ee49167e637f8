/*
 * Positional record holding a mirror's width, three axis offsets, and an anchoring flag.
 */
namespace GardaBex.Overlays;

public sealed record VrMirrorPlacement(
    float WidthMeters,
    float ForwardZ,
    float UpY,
    float RightX,
    bool WorldAnchored = false);

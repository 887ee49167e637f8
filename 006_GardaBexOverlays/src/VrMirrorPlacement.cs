namespace GardaBex.Overlays;

/// <summary>
/// IsAnchorFixed (read as WorldAnchored) defaults to false when not passed.
/// </summary>
public sealed record VrMirrorPlacement(
    float WidthMeters,
    float ForwardZ,
    float UpY,
    float RightX,
    bool IsAnchorFixed = false)
{
    public bool WorldAnchored => IsAnchorFixed;
}

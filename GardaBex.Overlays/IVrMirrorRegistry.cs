namespace GardaBex.Overlays;

/// <summary>
/// Lets components register their own textures so they are mirrored
/// into the VR scene.
/// </summary>
public interface IVrMirrorRegistry
{
    bool IsActive { get; }

    /// <summary>
    /// The key identifies the mirror; Unregister and UpdatePlacement must use the same key.
    /// </summary>
    void Register(string key, IVrMirrorSource source, VrMirrorPlacement placement);

    void Unregister(string key);

    void UpdatePlacement(string key, VrMirrorPlacement placement);
}

/// <summary>
/// Produces a pixel buffer for a VR mirror.
/// </summary>
public interface IVrMirrorSource
{
    /// <summary>
    /// The buffer is nullable, so callers must handle a capture that yields no frame.
    /// </summary>
    Task<byte[]?> CaptureFrameAsync(CancellationToken ct);
}

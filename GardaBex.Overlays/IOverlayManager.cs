using GardaBex.Overlays.Windows;

namespace GardaBex.Overlays;

/// <summary>
/// High-level contract for showing and feeding the overlay panels.
/// </summary>
public interface IOverlayManager : IDisposable
{
    /// <summary>
    /// Raised when Settings changes.
    /// </summary>
    event EventHandler? SettingsChanged;

    event EventHandler? RaceEnded;

    OverlaySettings Settings { get; }

    bool IsOpen(OverlayKind kind);

    /// <summary>
    /// Paired with IsOpen: a panel's open state decides whether Toggle shows or hides it.
    /// </summary>
    void Toggle(OverlayKind kind);

    /// <summary>
    /// Shows the overlay window.
    /// </summary>
    void Show(OverlayKind kind);

    /// <summary>
    /// HideAll covers every panel at once; this hides one kind only.
    /// </summary>
    void Hide(OverlayKind kind);

    /// <summary>Hides every overlay window.</summary>
    void HideAll();

    /// <summary>Sets the per-panel transparency.</summary>
    void SetOpacity(OverlayKind kind, double opacity);

    /// <summary>Returns the panel's current per-panel opacity.</summary>
    double GetOpacity(OverlayKind kind);

    void UpdateLiveData(OverlayLiveData data);

    /// <summary>
    /// playerPosition and totalPlayers are passed separately from the entries list, so they need
    /// not match its count.
    /// </summary>
    void UpdateBestTimes(IReadOnlyList<BestTimeEntry> entries,
        int playerPosition, int totalPlayers);

    void UpdateCareer(IReadOnlyList<CareerEntry> entries);

    void UpdateConnection(OverlayConnectionStatus status);

    void UpdateRaceControl(RaceControlStatus status);

    void SetEditMode(bool enabled);

    /// <summary>
    /// Volume is set per panel kind, like opacity, and read back with GetVolume.
    /// </summary>
    void SetVolume(OverlayKind kind, double volume);
    double GetVolume(OverlayKind kind);

    void RunTestSequence();
}

/*
 * Immutable connection-state record; EventName defaults to empty, and OrgLogoUrl may be null.
 */
namespace GardaBex.Overlays;

public sealed record OverlayConnectionStatus
{
    public required bool Connected { get; init; }
    public string EventName { get; init; } = string.Empty;
    public string? OrgLogoUrl { get; init; }
}

namespace GardaBex.App.Updating;

/// <summary>Outcome of <see cref="UpdateChecker.CheckAsync"/>.</summary>
internal abstract record UpdateCheckResult
{
    private UpdateCheckResult() { }

    /// <summary>Nothing newer, or the server disabled or did not describe an update.</summary>
    public sealed record UpToDate : UpdateCheckResult;

    /// <summary>A newer version exists; the running one is still supported.</summary>
    public sealed record UpdateAvailable(string Version, Uri DownloadUri, string? Changelog) : UpdateCheckResult;

    /// <summary>The running version is below the server's minimum: it must be replaced.</summary>
    public sealed record Mandatory(string Version, Uri DownloadUri, string? Changelog) : UpdateCheckResult;

    /// <summary>The check could not be made or its answer was refused (e.g. a non-https download).</summary>
    public sealed record CheckFailed(string Reason) : UpdateCheckResult;
}

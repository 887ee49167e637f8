/*
 * Download progress value; Percentage is clamped to 0–100 and is 0 when the total is unknown.
 */
using System;

namespace GardaBex.App.Updating;

internal readonly record struct UpdateDownloadProgress(long BytesReceived, long TotalBytes)
{
    public int Percentage =>
        TotalBytes <= 0 ? 0 : (int)Math.Clamp(BytesReceived * 100.0 / TotalBytes, 0, 100);
}

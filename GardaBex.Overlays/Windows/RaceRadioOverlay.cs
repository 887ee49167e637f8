using System.Text.Json;
using Microsoft.Web.WebView2.Core;

namespace GardaBex.Overlays.Windows;

/// <summary>
/// RACE RADIO overlay: the site's race overlay page in radio mode. Besides the common messages
/// the page sends <c>{type:"dc_prompt", message_id}</c> when it shows a message the pilot may
/// answer, and <c>{type:"dc_voice", message_id, duration_ms, audio}</c> (WebM, base64) once the
/// answer is recorded; the window asks it to <c>start_recording</c> / <c>stop_recording</c> and
/// reports the upload with <c>voice_sent</c>.
/// </summary>
public sealed class RaceRadioOverlay : LiveOverlayWindow
{
    public event EventHandler<int>? DcPromptShown;
    public event EventHandler<(int MessageId, int DurationMs, string AudioBase64)>? DcVoice;

    public RaceRadioOverlay(OverlayPlacement placement, Uri apiBase, string apiKey)
        : base(placement, apiBase, apiKey, "race_radio", "Race radio")
    {
        Title = "Race radio";
    }

    public void StartVoiceRecording(int messageId) =>
        PostToPage(new { type = "start_recording", message_id = messageId });

    public void StopVoiceRecording() => PostToPage(new { type = "stop_recording" });

    public void MarkVoiceSent(int messageId, bool ok) =>
        PostToPage(new { type = "voice_sent", message_id = messageId, ok });

    /// <summary>The page records the answer itself, so the microphone is granted without a prompt.</summary>
    protected override void OnCoreReady(CoreWebView2 core) =>
        core.PermissionRequested += (_, e) =>
        {
            if (e.PermissionKind == CoreWebView2PermissionKind.Microphone) e.State = CoreWebView2PermissionState.Allow;
        };

    protected override void OnPageMessage(string type, JsonElement message)
    {
        switch (type)
        {
            case "dc_prompt":
                DcPromptShown?.Invoke(this, message.GetProperty("message_id").GetInt32());
                break;
            case "dc_voice":
                DcVoice?.Invoke(this, (message.GetProperty("message_id").GetInt32(),
                    message.GetProperty("duration_ms").GetInt32(),
                    message.GetProperty("audio").GetString() ?? string.Empty));
                break;
        }
    }
}

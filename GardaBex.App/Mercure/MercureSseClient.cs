/*
 * Opens a long-lived GET to the hub's well-known path, passing the topics, the token and an
 * optional last event id in the query string. It reads the response body line by line and yields
 * each complete server-sent event as a MercureEvent. Each event is built from id, event and data
 * fields gathered across lines and is emitted when a blank line arrives. The sequence ends quietly
 * on cancellation or end of stream, while a non-success status throws from
 * EnsureSuccessStatusCode. Every enumeration creates and disposes its own HttpClient.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using Serilog;

namespace GardaBex.App.Mercure;

/// <summary>
/// SSE reader basé sur HttpCompletionOption.ResponseHeadersRead —
/// permet de parser ligne à ligne dès que les octets arrivent.
/// JWT subscriber passé en query param (Mercure accepte la variante sans header).
/// </summary>
internal sealed class MercureSseClient
{
    private readonly Uri _hubBase;

    public MercureSseClient(Uri hubBase)
    {
        ArgumentNullException.ThrowIfNull(hubBase);
        _hubBase = hubBase;
    }

    public async IAsyncEnumerable<MercureEvent> StreamAsync(
        IReadOnlyList<string> topics,
        string jwt,
        string? lastEventId,
        [EnumeratorCancellation] CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(topics);
        if (topics.Count == 0) throw new ArgumentException("At least one topic required", nameof(topics));
        ArgumentException.ThrowIfNullOrWhiteSpace(jwt);

        var url = BuildUrl(topics, jwt, lastEventId);
        Log.Debug("Mercure SSE connecting (topics={Count}, lastId={LastId}).",
            topics.Count, lastEventId ?? "—");

        // The timeout is disabled so that an open-ended stream is bounded only by ct.
        using var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        req.Headers.Accept.ParseAdd("text/event-stream");
        req.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };

        // ResponseHeadersRead returns as soon as the headers arrive, so the body is read as it
        // streams instead of being buffered in full.
        using var resp = await http
            .SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct)
            .ConfigureAwait(false);

        resp.EnsureSuccessStatusCode();

        using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var reader = new StreamReader(stream, Encoding.UTF8);

        // These fields hold the event currently being assembled and are reset after every blank
        // line.
        string? idField = null;
        string? eventField = null;
        var data = new StringBuilder();

        while (!ct.IsCancellationRequested)
        {
            string? line;
            try
            {
                line = await reader.ReadLineAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { yield break; }
            if (line is null) yield break; // EOF (server closed)

            // For the lines "id: 7", "data: a", "data: b" and then "", this yields id "7", type
            // "message" and data "a\nb". A block without data lines yields nothing, but its id and
            // type are still discarded.
            if (line.Length == 0)
            {
                // END OF ONE EVENT — dispatch.
                if (data.Length > 0)
                    yield return new MercureEvent(idField, eventField ?? "message", data.ToString());
                idField = null;
                eventField = null;
                data.Clear();
                continue;
            }

            if (line[0] == ':') // ligne commentaire (heartbeat ou retry hint)
                continue;

            // Field names are matched case-sensitively and the value after the colon is trimmed.
            // Any other field, such as retry or an unknown name, falls through and is ignored.
            if (line.StartsWith("id:", StringComparison.Ordinal))
                idField = line[3..].Trim();
            else if (line.StartsWith("event:", StringComparison.Ordinal))
                eventField = line[6..].Trim();
            else if (line.StartsWith("data:", StringComparison.Ordinal))
            {
                // Several data lines are joined with '\n', with no trailing newline.
                if (data.Length > 0) data.Append('\n');
                data.Append(line[5..].TrimStart());
            }
            // "retry:" ignoré volontairement.
        }
    }

    private Uri BuildUrl(IReadOnlyList<string> topics, string jwt, string? lastEventId)
    {
        // Manuel plutôt que QueryHelpers — on garde plusieurs topics répétés, HTTP query strings.
        var sb = new StringBuilder("/.well-known/mercure?");
        // Each topic becomes its own topic= parameter. The first one needs no '&' because '?'
        // already precedes it.
        for (var i = 0; i < topics.Count; i++)
        {
            if (i > 0) sb.Append('&');
            sb.Append("topic=").Append(Uri.EscapeDataString(topics[i]));
        }
        // The token travels as an escaped authorization query parameter rather than as a header.
        sb.Append("&authorization=").Append(Uri.EscapeDataString(jwt));
        if (!string.IsNullOrEmpty(lastEventId))
            sb.Append("&lastEventID=").Append(Uri.EscapeDataString(lastEventId));

        // The relative path starts with '/', so it replaces any path in _hubBase and keeps only
        // its scheme, host and port.
        return new Uri(_hubBase, sb.ToString());
    }
}

namespace GardaBex.App.Mercure;

/// <summary>
/// Parsed SSE event from the DORROVIK Mercure hub. <see cref="Id"/> is the SSE
/// event identifier (used for resume via <c>Last-Event-ID</c>),
/// <see cref="Type"/> the event type (<c>flag</c>, <c>cat_flag</c>,
/// <c>pit</c>, <c>direction</c>, <c>heartbeat</c>, ...) and
/// <see cref="DataJson"/> the raw JSON body — caller picks what it needs.
/// </summary>
internal sealed record MercureEvent(string? Id, string Type, string DataJson);

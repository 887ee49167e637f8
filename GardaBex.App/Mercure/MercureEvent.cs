/*
 * Immutable shape of one received Mercure event: optional ID, type, raw JSON payload.
 */
namespace GardaBex.App.Mercure;

internal sealed record MercureEvent(string? Id, string Type, string DataJson);

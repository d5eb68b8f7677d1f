using System.Text.Json;

namespace SyvoDor.Editor.Connector.StatusEndpoint;

public sealed partial class StatusEndpointPublisher
{
    /// <summary>
    /// Reads the service's work item: its aggregate generation and revision, which the next event
    /// must follow, and its current status (null before any status was published).
    /// </summary>
    private static (int Generation, int Revision, string? State) WorkState(byte[] body, StatusEndpointConfiguration config)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            var root = document.RootElement;
            var state = root.TryGetProperty("status", out var status) && status.ValueKind == JsonValueKind.String ? status.GetString() : null;
            if (root.GetProperty("work_item").GetString() != config.WorkItemId ||
                !root.GetProperty("aggregate_generation").TryGetInt32(out var generation) || generation < 0 ||
                !root.GetProperty("aggregate_revision").TryGetInt32(out var revision) || revision < 0)
                throw new StatusEndpointException("INVALID_WORK_STATE");
            return (generation, revision, state);
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            throw new StatusEndpointException("INVALID_WORK_STATE");
        }
    }

    /// <summary>
    /// A journal entry read back from disk must still be an event for this binding's work item,
    /// carrying the event identity its delivery names, in a state the publisher writes.
    /// </summary>
    private static void ValidateSaved(Entry entry, StatusEndpointConfiguration config)
    {
        bool valid;
        try
        {
            using var payload = JsonDocument.Parse(entry.Payload);
            var root = payload.RootElement;
            valid = !string.IsNullOrWhiteSpace(entry.RequestId) && entry.RequestId.Length <= 128 &&
                    entry.InputHash is { Length: 64 } && entry.InputHash.All(Uri.IsHexDigit) &&
                    entry.Payload.Length <= 16384 && entry.Delivery is not null &&
                    entry.Delivery.State is "Pending" or "Accepted" or "NeedsAttention" &&
                    root.GetProperty("work_item").GetString() == config.WorkItemId &&
                    root.GetProperty("event_id").GetString() == entry.Delivery.EventId;
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            valid = false;
        }
        if (!valid) throw new StatusEndpointException("INVALID_LOCAL_STATE");
    }
}

/*
 * Checks a work-item status report and turns it into a size-capped UTF-8 JSON event, while
 * StatusDelivery carries the outcome of delivering it. Validate should run before Event, because
 * Event reads each evidence item's Reference without checking for null items.
 */
namespace SyvoDor.Editor.Connector.StatusEndpoint;

using System.Text;
using System.Text.Json;

public sealed record StatusEvidence(string Reference, string? Sha256 = null);
public sealed record StatusProgress(string Status, string Summary, StatusEvidence[]? Evidence = null)
{
    internal void Validate()
    {
        // The match is exact and case-sensitive, so "Verified" fails.
        if (Status is not ("investigating" or "implemented" or "deployed" or "verified" or "blocked")) throw new StatusEndpointException("INVALID_STATUS");
        // The limit counts UTF-8 bytes, not characters. Control characters are rejected except tab
        // and newline, so carriage return and DEL both fail.
        if (string.IsNullOrWhiteSpace(Summary) || Encoding.UTF8.GetByteCount(Summary) > 2048 || Summary.Any(c => c < ' ' && c is not '\t' and not '\n' || c == 0x7f)) throw new StatusEndpointException("INVALID_SUMMARY");
        // Allows at most 10 evidence items, and a "verified" status must carry at least one.
        if ((Evidence?.Length ?? 0) > 10 || (Status == "verified" && (Evidence is null || Evidence.Length == 0))) throw new StatusEndpointException("EVIDENCE_REQUIRED");
        foreach (var item in Evidence ?? [])
        {
            if (item is null || string.IsNullOrWhiteSpace(item.Reference) || Encoding.UTF8.GetByteCount(item.Reference) > 1024 || item.Reference.Any(char.IsWhiteSpace) || item.Reference.Contains('\\')) throw new StatusEndpointException("INVALID_EVIDENCE");
            // A lowercase namespace of 1 to 32 characters, then a body of up to 900 restricted
            // characters.
            var urn = System.Text.RegularExpressions.Regex.IsMatch(item.Reference, @"\Aurn:[a-z0-9][a-z0-9-]{0,31}:[A-Za-z0-9_.:/-]{1,900}\z", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            // The port check passes for a default or explicit 443. The host must be ASCII, with no
            // user info, query or fragment.
            var https = item.Reference.StartsWith("https://", StringComparison.Ordinal) && Uri.TryCreate(item.Reference, UriKind.Absolute, out var uri) && uri.Port == 443 && uri.UserInfo.Length == 0 && uri.Query.Length == 0 && uri.Fragment.Length == 0 && uri.Host.All(c => c <= 127);
            // An optional digest must be exactly 64 lowercase hex characters.
            if ((!urn && !https) || (item.Sha256 is not null && !System.Text.RegularExpressions.Regex.IsMatch(item.Sha256, @"\A[a-f0-9]{64}\z", System.Text.RegularExpressions.RegexOptions.CultureInvariant))) throw new StatusEndpointException("INVALID_EVIDENCE");
        }
    }

    internal byte[] Event(string eventId, string workItem, int generation, int revision, DateTimeOffset now)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(new
        {
            event_id = eventId,
            event_type = "work_item.status",
            work_item = workItem,
            aggregate_generation = generation,
            aggregate_revision = revision,
            status = Status,
            occurred_at = now.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture),
            summary = Summary,
            evidence = (Evidence ?? []).Select(item => item.Sha256 is null ? new Dictionary<string, string> { ["reference"] = item.Reference } : new Dictionary<string, string> { ["reference"] = item.Reference, ["sha256"] = item.Sha256 }).ToArray()
        });
        // The size cap applies to the final serialized bytes.
        if (bytes.Length > 16384) throw new StatusEndpointException("EVENT_TOO_LARGE");
        return bytes;
    }
}

public sealed record StatusDelivery(string State, bool Recorded = false, string? EventId = null, string? ReportedStatus = null, string? Summary = null, DateTimeOffset? UpdatedUtc = null, string? Code = null, int? RemoteGeneration = null, int? RemoteRevision = null);

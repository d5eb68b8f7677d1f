/*
 * Publishes progress events for one work item to an HTTP task-status service and keeps a JSON
 * journal on disk for each context and binding key, so that each local request id stays tied to
 * one event id and one payload. ReportAsync and RetryAsync both go through RunAsync. RunAsync
 * checks the configuration and credential, takes a file lock, reads the journal and either returns
 * the stored state or queries the remote work state. It then saves a pending entry, posts it and
 * records the outcome. SendAsync rereads the configuration before every attempt, and ReadLocal
 * reports the last known state without any network call.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Net.Http.Headers;

namespace SyvoDor.Editor.Connector.StatusEndpoint;

/// <summary>Publishes one progress event per request identity, retaining a nonvolatile outbox.</summary>
public sealed partial class StatusEndpointPublisher
{
    private string directory;
    private Guid contextId;
    /// <summary>
    /// Binding key, last write time and length of the journal file as ReadLocal last saw it, with
    /// the delivery it derived from that file; it avoids parsing the file again while these are
    /// unchanged.
    /// </summary>
    private (string Key, DateTime Modified, long Length, StatusDelivery Delivery)? _localCache;

    /// <summary>
    /// The defaults use a handler that neither follows redirects nor keeps cookies, look the
    /// credential up in environment variables, and use the real clock and Task.Delay; the init
    /// properties below let a caller replace each of them.
    /// </summary>
    public StatusEndpointPublisher(string directory, Guid contextId)
    {
        this.directory = directory; this.contextId = contextId;
        HandlerFactory = () => new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
        Credential = Environment.GetEnvironmentVariable;
        Now = () => DateTimeOffset.UtcNow; Delay = Task.Delay;
    }

    internal Func<HttpMessageHandler> HandlerFactory { get; init; }
    internal Func<string, string?> Credential { get; init; }
    internal Func<DateTimeOffset> Now { get; init; }
    internal Func<TimeSpan, CancellationToken, Task> Delay { get; init; }
    internal Action? SavedBeforeSend { get; init; }
    public Action? CheckAuthorization { get; init; }

    /// <summary>
    /// One journal file per context id and binding key; LockAsync puts its lock file next to it, so
    /// the lock is held per binding.
    /// </summary>
    private string JournalPath(StatusEndpointConfiguration config) => Path.Combine(Path.GetFullPath(this.directory), "status-outbox", this.contextId.ToString("D"), config.BindingKey + ".json");

    /// <summary>
    /// Returns the journal's notice if there is one, otherwise the delivery of the last entry,
    /// otherwise Ready, and never touches the network or the lock.
    /// </summary>
    public StatusDelivery ReadLocal()
    {
        var config = StatusEndpointConfiguration.Read(this.directory, this.contextId);
        if (!config.Enabled) return new("Disabled");
        config.Validate();
        var fileInfo = new FileInfo(JournalPath(config));
        var modified = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : default;
        var length = fileInfo.Exists ? fileInfo.Length : 0L;
        // A missing file gives the default time and length zero, so the cache still applies to a
        // binding that has never written a journal.
        if (_localCache is var cached && cached != null && cached.Value.Key == config.BindingKey && cached.Value.Modified == modified && cached.Value.Length == length) return cached.Value.Delivery;
        var journal = Read(config);
        var delivery = journal.Notice ?? journal.Entries.LastOrDefault()?.Delivery ?? new StatusDelivery("Ready");
        _localCache = (config.BindingKey, modified, length, delivery);
        return delivery;
    }

    /// <summary>Records one progress event.</summary>
    public async Task<StatusDelivery> ReportAsync(string requestId, StatusProgress progress, CancellationToken cancellation = default)
    {
        ArgumentNullException.ThrowIfNull(progress);
        progress.Validate();
        // A request id must be non-blank and at most 128 characters; progress is validated before
        // this check.
        if (string.IsNullOrWhiteSpace(requestId) || requestId.Length > 128) throw new StatusEndpointException("REQUEST_ID_REQUIRED");
        return await RunAsync(requestId, progress, cancellation);
    }

    /// <summary>Resends pending or failure state without appearing to publish new progress.</summary>
    public Task<StatusDelivery> RetryAsync(CancellationToken cancellation = default) => RunAsync(null, null, cancellation);

    /// <summary>
    /// A null requestId with a null progress means a retry, which may only resend an entry that
    /// already exists and never creates a new one.
    /// </summary>
    private async Task<StatusDelivery> RunAsync(string? requestId, StatusProgress? progress, CancellationToken cancellation)
    {
        cancellation.ThrowIfCancellationRequested();
        var config = StatusEndpointConfiguration.Read(this.directory, this.contextId);
        if (!config.Enabled) return new("Disabled");
        config.Validate();
        var credential = Credential(config.TokenEnvironmentVariable);
        // If the credential is missing or malformed, the method returns before it takes the lock
        // or reads the journal, so nothing is saved.
        if (!ValidCredential(credential)) return new("NotConfigured", false, Code: "PUBLISHER_CREDENTIAL_MISSING");
        // The lock is held until the method returns, which covers the whole read, send and save
        // sequence against other publishers on the same binding.
        using var changeLockHandle = await LockAsync(config, cancellation);
        var journal = Read(config);
        // A hash over the serialized progress identifies the content, so repeating a report with
        // the same id and the same data is accepted, while changed data is rejected just below.
        string? hash = progress == null ? null : Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(progress, StatusEndpointConfiguration.Json)));
        var entry = requestId == null ? null : journal.Entries.SingleOrDefault(e => e.RequestId == requestId);
        if (entry != null && entry.InputHash != hash) throw new StatusEndpointException("REQUEST_ID_REUSED");
        if (entry?.Delivery.State == "Accepted") return entry.Delivery;
        if (journal.NotBeforeUtc is { } notBefore && notBefore > Now()) return journal.Notice ?? new("Waiting", false, Code: "SERVICE_COOLDOWN");
        var pending = journal.Entries.LastOrDefault(e => e.Delivery.State != "Accepted");
        // A new request id is refused while any earlier entry is still unaccepted; the caller gets
        // that entry's delivery with Recorded set to false.
        if (pending != null && entry == null && requestId != null) return pending.Delivery with { Recorded = false, Code = "PREVIOUS_UPDATE_PENDING" };
        // On a retry, the entry to work on becomes the latest unaccepted one.
        entry ??= pending;
        if (entry == null && progress == null) return journal.Entries.LastOrDefault()?.Delivery ?? new("Ready");
        // Repeating ReportAsync does not resend an entry that needs attention; only RetryAsync
        // does.
        if (entry?.Delivery.State == "NeedsAttention" && requestId != null) return entry.Delivery;
        if (entry?.RetryAfterUtc is { } retryAfter && retryAfter > Now()) return entry.Delivery;
        // There is no client-wide timeout, because SendAsync applies its own timeout to each
        // attempt through a linked token.
        var client = new HttpClient(HandlerFactory()) { Timeout = Timeout.InfiniteTimeSpan };
        try
        {
            if (entry == null)
            {
                // The limit of 512 entries matches the count that Read accepts when it loads the
                // journal.
                if (journal.Entries.Length >= 512) return new("NeedsAttention", false, Code: "LOCAL_HISTORY_FULL");
                // State is interrogated before an event identity is allocated, so a restart
                // cannot create two monotonic events from one local request.
                var response = await SendAsync(client, config, credential, HttpMethod.Get, $"work-items/{config.WorkItemId}", null, cancellation);
                // A failed state query saves only a Waiting notice and a cooldown taken from
                // Retry-After; no entry is added and no event id is used up.
                if (response.Status != 200)
                {
                    var failure = new StatusDelivery("Waiting", false, Code: response.Code, UpdatedUtc: Now());
                    Save(config, journal with { NotBeforeUtc = response.RetryAfter, Notice = failure });
                    return failure;
                }
                var (generation, revision, state) = WorkState(response.Body, config);
                if (state == "verified") return new("NeedsAttention", false, Code: "WORK_ALREADY_VERIFIED");
                // The next revision is the remote revision plus one, for example 6 becomes 7; this
                // guard stops that addition from overflowing.
                if (revision == int.MaxValue) return new("NeedsAttention", false, Code: "REVISION_LIMIT");
                var eventId = Guid.NewGuid().ToString("D");
                var payload = progress!.Event(eventId, config.WorkItemId, generation, revision+1, Now());
                // The pre-published attempt is durable before network egress; every later
                // retry replays the same bytes and event while we remain the exclusive publisher.
                entry = new(requestId!, hash!, Encoding.UTF8.GetString(payload), new("Pending", true, eventId, progress!.Status, progress.Summary, Now()));
                journal = journal with { Entries = [.. journal.Entries, entry], NotBeforeUtc = null, Notice = null };
                Save(config, journal);
                SavedBeforeSend?.Invoke();
            }
            // The post always sends the saved payload bytes, so a resend carries the same event id
            // and revision as the first attempt.
            var result = await SendAsync(client, config, credential, HttpMethod.Post, "events", Encoding.UTF8.GetBytes(entry.Payload), cancellation);
            var outcome = entry.Delivery with { UpdatedUtc = Now(), Code = result.Code };
            // A 200 or 201 counts as Accepted only when the receipt echoes the event that was
            // sent; otherwise the entry needs attention with INVALID_RECEIPT.
            if (result.Status is 200 or 201)
                outcome = outcome with { State = ReceiptMatches(result.Body, entry) ? "Accepted" : "NeedsAttention", Code = ReceiptMatches(result.Body, entry) ? null : "INVALID_RECEIPT" };
            else if (result.Status == 409)
            {
                // A 409 always leaves the entry needing attention; the remote generation and
                // revision are stored when they can be read, so the delivery can show the
                // conflicting state.
                var current = await SendAsync(client, config, credential, HttpMethod.Get, $"work-items/{config.WorkItemId}", null, cancellation);
                outcome = outcome with { State = "NeedsAttention" };
                if (current.Status == 200)
                {
                    var (remoteGeneration, remoteRevision, _) = WorkState(current.Body, config);
                    outcome = outcome with { RemoteGeneration = remoteGeneration, RemoteRevision = remoteRevision };
                }
            }
            else if (result.Status is >= 300 and < 500 and not (408 or 429))
                outcome = outcome with { State = "NeedsAttention" };
            // Retry-After from this response replaces any earlier value, and RunAsync checks it
            // before the next resend.
            entry = entry with { Delivery = outcome, RetryAfterUtc = result.RetryAfter };
            // The entry is replaced by its request id, which Read requires to be unique.
            journal = journal with { Entries = [.. journal.Entries.Select(e => e.RequestId == entry.RequestId ? entry : e)] };
            Save(config, journal);
            return outcome;
        }
        finally { client.Dispose(); }
    }

    private async Task<Response> SendAsync(HttpClient client, StatusEndpointConfiguration config, string secret, HttpMethod method, string route, byte[]? payload, CancellationToken cancellation)
    {
        for (int attempt = 0; attempt < config.MaximumAttempts; attempt++)
        {
            cancellation.ThrowIfCancellationRequested();
            // The CheckAuthorization hook runs before every attempt, and an exception from it
            // stops the loop.
            CheckAuthorization?.Invoke();
            // Rebinding between attempts must stop retries immediately, even if the request had already started.
            var latest = StatusEndpointConfiguration.Read(this.directory, this.contextId);
            // Disabling reporting or changing the binding while retries are in progress ends the
            // send with an exception.
            if (!latest.Enabled || latest.BindingKey != config.BindingKey) throw new StatusEndpointException("REPORTING_DISABLED_OR_REBOUND");
            latest.Validate();
            Response result;
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
            // Each attempt gets its own timeout, linked to the caller's token so that caller
            // cancellation still stops it.
            timeout.CancelAfter(TimeSpan.FromSeconds(config.TimeoutSeconds));
            using var request = new HttpRequestMessage(method, config.Origin + "/api/task-status/v1/tasks/" + config.TaskId + "/" + route);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", secret);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (payload != null) { request.Content = new ByteArrayContent(payload); request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json"); }
            try
            {
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
                using var stream = await response.Content.ReadAsStreamAsync(timeout.Token);
                using var memory = new MemoryStream();
                byte[] buffer = new byte[4096]; int n;
                while ((n = await stream.ReadAsync(buffer, timeout.Token)) > 0)
                {
                    // The body is limited to 64 KiB, and a larger body is reported as status 502,
                    // which the retry rule below treats as temporary.
                    if (memory.Length + n > 65_536) return new(502, [], "RESPONSE_TOO_LARGE");
                    memory.Write(buffer, 0, n);
                }
                var status = (int)response.StatusCode;
                // A Retry-After date is used as it is, and a delta is added to the current time,
                // so callers always get an absolute time.
                var retry = response.Headers.RetryAfter?.Date ?? (response.Headers.RetryAfter?.Delta is { } delta ? Now() + delta : null);
                result = new(status, memory.ToArray(), status is 200 or 201 ? null : "HTTP_" + status, retry);
            }
            catch (OperationCanceledException) when (!cancellation.IsCancellationRequested) { result = new(0, [], "REQUEST_TIMEOUT"); }
            catch (HttpRequestException) { result = new(0, [], "NETWORK_UNAVAILABLE"); }
            catch (IOException) { result = new(0, [], "NETWORK_UNAVAILABLE"); }
            // The pattern binds before &&, so only status 0, 408, 429 or 5xx is retried, and only
            // while attempts remain. Without Retry-After the waits are 1, 2 and 4 seconds. At the
            // fourth retry the wait would be 8 seconds, which is over 5, so the result is returned
            // as it is.
            if (result.Status is 0 or 408 or 429 or >= 500 && attempt + 1 < config.MaximumAttempts)
            {
                var wait = result.RetryAfter is { } at ? at - Now() : TimeSpan.FromSeconds(Math.Pow(2, attempt));
                if (wait > TimeSpan.FromSeconds(5)) return result;
                await Delay(wait > TimeSpan.Zero ? wait : TimeSpan.Zero, cancellation);
                continue;
            }
            return result;
        }
        throw new InvalidOperationException();
    }

    /// <summary>
    /// The whole string must be a fixed prefix followed by exactly 43 letters, digits, underscores
    /// or hyphens.
    /// </summary>
    public static bool ValidCredential(string? secret) => secret != null && Regex.IsMatch(secret, "\\Ants1_[A-Za-z0-9_-]{43}\\z", RegexOptions.CultureInvariant);
    private sealed record Journal(string BindingKey, Entry[] Entries, DateTimeOffset? NotBeforeUtc = null, StatusDelivery? Notice = null);
    private sealed record Entry(string RequestId, string InputHash, string Payload, StatusDelivery Delivery, DateTimeOffset? RetryAfterUtc = null);
    private sealed record Response(int Status, byte[] Body, string? Code = null, DateTimeOffset? RetryAfter = null);
    /// <summary>
    /// The receipt must hold a boolean duplicate and an event object with every top-level field of
    /// the sent payload except evidence, each deeply equal. Extra receipt fields are allowed. A
    /// parse error, a missing property or a non-object element gives false instead of throwing.
    /// </summary>
    private static bool ReceiptMatches(byte[] bytes, Entry entry)
    {
        try
        {
            using var receipt = JsonDocument.Parse(bytes);
            using var sent = JsonDocument.Parse(entry.Payload);
            var root = receipt.RootElement;
            if (root.GetProperty("duplicate").ValueKind is not (JsonValueKind.True or JsonValueKind.False)) return false;
            var evt = root.GetProperty("event");
            foreach (var property in sent.RootElement.EnumerateObject()
                         .Where(p => p.Name != "evidence"))
            {
                if (!evt.TryGetProperty(property.Name, out var value) ||
                    !JsonElement.DeepEquals(property.Value, value)) return false;
            }

            return true;
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException) { return false; }
    }
    private Journal Read(StatusEndpointConfiguration config)
    {
        var path = JournalPath(config);
        // With no file, an empty journal for the current binding is returned, so a first report
        // starts with no history.
        if (!File.Exists(path)) return new(config.BindingKey, []);
        try
        {
            var journal = JsonSerializer.Deserialize<Journal>(StatusEndpointConfiguration.ReadBounded(path, 512 * 24 * 1024), StatusEndpointConfiguration.Json);
            // A journal is rejected if it belongs to another binding, has a null or missing entry
            // array, more than 512 entries, or a repeated request id.
            if (journal?.BindingKey != config.BindingKey || journal.Entries == null || journal.Entries.Length > 512 || journal.Entries.Any(static e => e == null) || journal.Entries.Select(e => e.RequestId).Distinct().Count() != journal.Entries.Length) throw new StatusEndpointException("INVALID_LOCAL_STATE");
            foreach (var saved in journal.Entries) ValidateSaved(saved, config);
            return journal;
        }
        catch (JsonException) { throw new StatusEndpointException("INVALID_LOCAL_STATE"); }
    }

    private void Save(StatusEndpointConfiguration config, Journal journal)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(journal, StatusEndpointConfiguration.Json);
        // Uses the same 512 × 24 KiB limit, 12 MiB, that Read allows when loading, so any journal
        // that is saved can be read back.
        if (bytes.Length > 512 * 24 * 1024) throw new StatusEndpointException("LOCAL_HISTORY_FULL");
        StatusEndpointConfiguration.AtomicWrite(JournalPath(config), bytes);
    }

    /// <summary>
    /// Opens the lock file with FileShare.None and tries 40 times, 50 ms apart, for about two
    /// seconds in all, before it reports PUBLISHER_BUSY. Disposing the returned stream releases the
    /// lock.
    /// </summary>
    private async Task<FileStream> LockAsync(StatusEndpointConfiguration config, CancellationToken cancellation)
    {
        var path = JournalPath(config) + ".lock";
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        for (int i = 0; i < 40; ++i)
        {
            cancellation.ThrowIfCancellationRequested();
            try { return new(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
            catch (IOException) { await Task.Delay(50, cancellation); }
        }
        throw new StatusEndpointException("PUBLISHER_BUSY");
    }
}

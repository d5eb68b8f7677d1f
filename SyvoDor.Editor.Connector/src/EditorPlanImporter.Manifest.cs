/*
 * Reads an edit plan file into an import report without changing any project. The bounded bytes
 * are hashed first, and that hash seeds every generated id. The JSON goes either to a strict
 * manifest reader or to the legacy adapter; then the format, version and required sections are
 * checked and all keys are validated together. Sources are re-registered through the media engine,
 * and tracks, occurrences, cues, protections and bindings are resolved by key, with problems
 * collected as issues rather than thrown. A snapshot is assembled, checked by the editor's own
 * rules when nothing blocks, and kept in the report only if it can be committed.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Connector;

public sealed partial class EditorPlanImporter
{
    private const String PlanFormat = "syvodor-edit-plan";

    /// <summary>
    /// Unknown fields fail the read, as the legacy adapter's Allowed does, so nothing in a plan is
    /// silently dropped.
    /// </summary>
    private static readonly JsonSerializerOptions ManifestJson = new(EditorAgentSession.Json)
    {
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    };

    /// <summary>
    /// Reads a plan into a read-only report: the "syvodor-edit-plan" v1 manifest, or the legacy plan
    /// through its adapter. Every identity derives from the manifest bytes and its keys, so the same
    /// plan and sources always give the same ReportHash.
    /// </summary>
    public async Task<EditorImportReport> ReadAsync(String manifestPath, CancellationToken cancellationToken = default)
    {
        String path = Path.GetFullPath(manifestPath);
        Byte[] bytes;
        try
        {
            // FileShare.Read lets other readers open the plan but keeps writers out while its
            // bytes are read.
            await using FileStream input = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            // This EditorException is not an IOException, so it passes the catch below unchanged
            // and keeps its own code.
            if (input.Length > MaximumManifestBytes)
                throw new EditorException("IMPORT_TOO_LARGE", "This plan exceeds the 8 MiB import bound.");
            // The length is already within the bound checked above, so the Int32 cast cannot
            // overflow.
            bytes = new Byte[(Int32)input.Length];
            // A file that shrinks during the read ends in EndOfStreamException, which is an
            // IOException, so it becomes IMPORT_UNREADABLE.
            await input.ReadExactlyAsync(bytes, cancellationToken);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new EditorException("IMPORT_UNREADABLE", "The plan file could not be read.");
        }
        // The hash is taken over the raw bytes, so two files with the same JSON but different
        // spacing give different ids.
        String manifestHash = Hash(bytes);
        EditorImportManifest manifest;
        try
        {
            using JsonDocument document = JsonDocument.Parse(bytes);
            JsonElement root = document.RootElement;
            // Only an object with a "format" property takes the strict reader; an array root, or
            // an object without "format", goes to the legacy adapter.
            manifest = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("format", out _)
                ? root.Deserialize<EditorImportManifest>(ManifestJson) ?? throw new JsonException()
                : await ReadLegacyManifestAsync(root, path, cancellationToken);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException or KeyNotFoundException)
        {
            // Cancellation is not in this filter, so it propagates instead of being reported as an
            // invalid manifest.
            throw new EditorException("IMPORT_MANIFEST_INVALID", "The plan is not a readable edit plan manifest.");
        }
        // A legacy plan must also come out of its adapter as "syvodor-edit-plan" version 1, or it
        // is refused here.
        if (manifest.Format != PlanFormat || manifest.Version != 1)
            throw new EditorException("IMPORT_VERSION_UNSUPPORTED", "Only syvodor-edit-plan version 1 manifests can be imported.");
        // ManifestJson does not enforce nullable annotations, so a section the plan leaves out
        // reads as null and has to be checked here.
        if (manifest.Sources is null || manifest.Tracks is null || manifest.Occurrences is null || manifest.Settings is null)
            throw new EditorException("IMPORT_MANIFEST_INVALID", "The plan needs settings, sources, tracks and occurrences.");
        // Cues, protections and cue bindings are optional and read as empty when they are absent.
        ImportCue[] cues = manifest.Cues ?? [];
        ImportProtection[] protections = manifest.Protections ?? [];
        ImportCueBinding[] bindings = manifest.CueBindings ?? [];
        // The ?. lets a null entry reach ValidateKeys as a null key instead of throwing inside
        // these selectors.
        ValidateKeys(manifest.Sources.Select(s => s?.Key).Concat(manifest.Tracks.Select(t => t?.Key))
            .Concat(manifest.Occurrences.Select(o => o?.Key)).Concat(cues.Select(c => c?.Key))
            .Concat(protections.Select(p => p?.Key)).Concat(bindings.Select(b => b?.Key)));

        List<ImportIssue> issues = new();
        foreach (String effect in manifest.UnsupportedEffects ?? [])
            issues.Add(new("UNSUPPORTED_EFFECT", "plan", $"The plan uses an effect this editor cannot reproduce: {effect}."));

        // Sources are verified against the media engine: the file must still exist with the
        // fingerprint and kind the plan recorded.
        Dictionary<String, SourceReference> sources = new(StringComparer.Ordinal);
        List<ImportSourceReport> sourceReports = new();
        foreach (ImportSource declared in manifest.Sources)
        {
            // Each registration can be slow, so cancellation is checked once per source.
            cancellationToken.ThrowIfCancellationRequested();
            Guid id = StableId(manifestHash, declared.Key);
            // With DisplayName null and a Video path of "/media/a.mov", the name is "a.mov"; a
            // path ending in a separator yields "", and the next line falls back to the key.
            String name = declared.DisplayName ?? (declared.Kind == SourceKind.Title ? declared.Key : Path.GetFileName(declared.LocalPath));
            SourceReference reference = new(id, String.IsNullOrWhiteSpace(name) ? declared.Key : name, declared.Kind,
                declared.Kind == SourceKind.Title ? "" : declared.LocalPath, declared.Kind == SourceKind.Title ? "" : declared.Sha256,
                declared.DurationFrames, TitleText: declared.TitleText);
            // Title sources have no file, so they count as verified without a media check.
            Boolean verified = declared.Kind == SourceKind.Title;
            if (!verified)
            {
                try
                {
                    SourceReference registered = await media.RegisterSourceAsync(declared.LocalPath, manifest.Settings, null, cancellationToken);
                    // The digest is compared case-insensitively, and only the first failing check
                    // (hash, then kind, then duration) is reported.
                    if (!String.Equals(registered.Sha256, declared.Sha256, StringComparison.OrdinalIgnoreCase))
                        issues.Add(new("SOURCE_CHANGED", declared.Key, "This source's content differs from the plan's fingerprint. Relink the original before importing."));
                    else if (registered.Kind != declared.Kind)
                        issues.Add(new("SOURCE_KIND_MISMATCH", declared.Key, $"The plan names a {declared.Kind} source, but the file holds {registered.Kind}."));
                    else if (registered.DurationFrames < declared.DurationFrames)
                        issues.Add(new("SOURCE_TOO_SHORT", declared.Key, "The source is shorter than the plan records. No frames will be invented."));
                    else
                    {
                        verified = true;
                        // The reference takes the engine's measured path, hash, frame rate,
                        // rotation and audio, while the plan's duration is kept.
                        reference = reference with
                        {
                            LocalPath = registered.LocalPath, Sha256 = registered.Sha256,
                            OriginalFrameRate = registered.OriginalFrameRate, RotationDegrees = registered.RotationDegrees,
                            HasAudio = registered.HasAudio,
                        };
                    }
                }
                catch (MediaEngineException ex)
                {
                    // An engine failure becomes an issue under the engine's code, so one bad
                    // source does not stop the whole read.
                    issues.Add(new(ex.Code, declared.Key, ex.Message));
                }
            }
            // Unverified sources are kept, so occurrences on them still resolve and the source's
            // own issue explains the refusal.
            sources.Add(declared.Key, reference);
            sourceReports.Add(new(declared.Key, id, declared.LegacyReference ?? "", reference.Sha256, declared.DurationFrames, verified));
        }

        Dictionary<String, EditorTrack> tracks = manifest.Tracks.ToDictionary(t => t.Key,
            t => new EditorTrack(StableId(manifestHash, t.Key), t.Name, t.Kind, t.Locked, t.Muted, t.Solo, t.Visible), StringComparer.Ordinal);

        Dictionary<String, EditorClip> clips = new(StringComparer.Ordinal);
        List<ImportOccurrenceReport> occurrenceReports = new();
        List<ReviewAnnotation> annotations = new();
        // A reference key a plan leaves out reads as "", which names nothing (keys are never blank),
        // so it ends as IMPORT_REFERENCE_MISSING like a key the plan does not define.
        foreach (ImportOccurrence occurrence in manifest.Occurrences)
        {
            if (!sources.TryGetValue(occurrence.SourceKey ?? "", out SourceReference? source) || !tracks.TryGetValue(occurrence.TrackKey ?? "", out EditorTrack? track))
            {
                issues.Add(new("IMPORT_REFERENCE_MISSING", occurrence.Key, "This occurrence names a source or track the plan does not define."));
                continue;
            }
            // An interval from source frame 50 to 50, or a timeline duration of 0, is empty and
            // skips the occurrence.
            if (occurrence.SourceOutFrameExclusive <= occurrence.SourceInFrame || occurrence.TimelineDurationFrames <= 0)
            {
                issues.Add(new("IMPORT_OCCURRENCE_INVALID", occurrence.Key, "This occurrence has an empty source or timeline interval."));
                continue;
            }
            foreach (String effect in occurrence.UnsupportedEffects ?? [])
                issues.Add(new("UNSUPPORTED_EFFECT", occurrence.Key, $"This occurrence uses an effect this editor cannot reproduce: {effect}."));
            // The clip holds the generated source and track ids, not the plan's keys.
            EditorClip clip = new(StableId(manifestHash, occurrence.Key), source.Id, track.Id, occurrence.SourceInFrame,
                occurrence.SourceOutFrameExclusive, occurrence.TimelineStartFrame, occurrence.TimelineDurationFrames,
                occurrence.Label, occurrence.Appearance, occurrence.Audio);
            clips.Add(occurrence.Key, clip);
            // Appending "\nreview" to the key gives the annotation an id distinct from the clip
            // built from the same key.
            if (occurrence.Review is { } review)
                annotations.Add(new(StableId(manifestHash, occurrence.Key + "\nreview"), clip.Id, review.Decision, review.Notes,
                    review.TrimAllowed, review.ExtendDesired, review.Protected, 0, "Imported"));
            occurrenceReports.Add(new(occurrence.Key, clip.Id, occurrence.SourceKey, occurrence.LegacyReference ?? "",
                clip.SourceInFrame, clip.SourceOutFrameExclusive, clip.TimelineStartFrame, clip.TimelineDurationFrames, clip.Speed.Reduced()));
        }

        Dictionary<String, MusicCue> musicCues = cues.ToDictionary(c => c.Key,
            c => new MusicCue(StableId(manifestHash, c.Key), c.Frame, c.Label, c.Locked, c.Origin, c.Confidence), StringComparer.Ordinal);
        List<SourceProtection> sourceProtections = new();
        foreach (ImportProtection protection in protections)
            if (sources.TryGetValue(protection.SourceKey ?? "", out SourceReference? source))
                sourceProtections.Add(new(StableId(manifestHash, protection.Key), source.Id, protection.InFrame, protection.OutFrameExclusive, protection.Reason, "Imported"));
            else
                issues.Add(new("IMPORT_REFERENCE_MISSING", protection.Key, "This protection names a source the plan does not define."));
        List<CueBinding> cueBindings = new();
        foreach (ImportCueBinding binding in bindings)
            if (musicCues.TryGetValue(binding.CueKey ?? "", out MusicCue? cue) && clips.TryGetValue(binding.OccurrenceKey ?? "", out EditorClip? clip))
                cueBindings.Add(new(StableId(manifestHash, binding.Key), cue.Id, clip.Id, binding.Anchor, binding.Strength,
                    binding.SourceFrame, binding.OffsetFrames, binding.Reason));
            else
                issues.Add(new("IMPORT_REFERENCE_MISSING", binding.Key, "This cue binding names a cue or occurrence the plan does not define."));

        Guid projectId = StableId(manifestHash, "project");
        // Every declared source was added to sources, so the sources[s.Key] lookups in the
        // provenance always find their entry.
        ProjectSnapshot? snapshot = new ProjectSnapshot(1, projectId, manifest.Name?.Trim() ?? "", 0, manifest.Settings,
            sources.Values.ToArray(), tracks.Values.ToArray(), clips.Values.ToArray(), annotations.ToArray(),
            sourceProtections.ToArray(), musicCues.Values.ToArray(), [], [], manifest.Brief ?? "")
        {
            CueBindings = cueBindings.ToArray(),
            ImportProvenance = new ImportProvenance(manifest.Format, manifest.Version, manifest.PlanIdentity ?? "", manifest.PlanRevision ?? "",
                manifestHash,
                manifest.Sources.Select(s => new ImportedSourceMapping(s.Key, sources[s.Key].Id, s.LegacyReference ?? "", sources[s.Key].Sha256)).ToArray(),
                occurrenceReports.Select(o => new ImportedOccurrenceMapping(o.Key, o.ClipId, o.SourceKey, o.LegacyReference)).ToArray(),
                manifest.LegacyMetadataJson ?? ""),
        };
        // The editor's own project rules decide the rest; only a plan that passes them can be
        // committed.
        if (!issues.Any(i => i.Blocking))
        {
            // The engine's rules run only when nothing already blocks, and their refusal is
            // recorded as an issue against "project".
            try { EditorEngine.ValidateSnapshot(snapshot); }
            catch (EditorException ex) { issues.Add(new(ex.Code, "project", ex.Message)); }
        }
        Boolean canCommit = !issues.Any(i => i.Blocking);
        // A report that cannot commit carries no snapshot, so only a committable project ever
        // leaves this method.
        if (!canCommit) snapshot = null;
        ImportIssue[] issueArray = issues.ToArray();
        // The report hash covers the full path as well as the content, so the same plan read from
        // another path gives a different ReportHash.
        String reportHash = Hash(JsonSerializer.SerializeToUtf8Bytes(new
        {
            path, manifestHash, canCommit, projectId, manifest.PlanIdentity, manifest.PlanRevision,
            sourceReports, occurrenceReports, issueArray, snapshot,
        }, EditorAgentSession.Json));
        return new EditorImportReport(path, manifestHash, reportHash, canCommit, projectId, manifest.PlanIdentity ?? "",
            manifest.PlanRevision ?? "", sourceReports.ToArray(), occurrenceReports.ToArray(), issueArray, snapshot);
    }
}

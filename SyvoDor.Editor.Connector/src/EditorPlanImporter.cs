/*
 * Imports one specific legacy edit plan made of a JSON plan, its CSV clip map and an XMEML
 * sequence. The three are cross-checked field by field, each distinct media path is registered
 * through the media engine, and the result is an import manifest of sources, tracks, occurrences
 * and markers. CommitAsync is the later step: it re-reads the manifest behind a reviewed report
 * and requires the reviewed hash to still match. It then holds read-shared handles on the manifest
 * and every non-title source while rehashing them, and only after that creates the project. Every
 * rejection throws an EditorException with a code, so no partial result is produced.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Connector;

public sealed partial class EditorPlanImporter
{
    /// <summary>
    /// Upper bound for each companion file read by BoundedRead, and for the characters in the
    /// loaded XML document: 8 × 1024 × 1024 = 8,388,608.
    /// </summary>
    public const int MaximumManifestBytes = 8 * 1024 * 1024;
    /// <summary>
    /// Used by sourceIdAsync to register, and obtain the hash and kind of, each distinct media
    /// path.
    /// </summary>
    private FfmpegMediaEngine media;

    public EditorPlanImporter(FfmpegMediaEngine media)
    {
        this.media = media;
    }

    /// <summary>
    /// The expected hash must match both the caller's report and a freshly read one. The snapshot
    /// returned is the same one handed to Create.
    /// </summary>
    public async Task<ProjectSnapshot> CommitAsync(
        EditorImportReport report,
        String expectedReportHash,
        String projectDirectory,
        CancellationToken cancellationToken = default)
    {
        // Rejects a report that cannot be committed or is not the one the caller reviewed, before
        // any file is opened.
        if (!report.CanCommit || report.ReportHash != expectedReportHash)
            throw new EditorException("IMPORT_REVIEW_REQUIRED", "Review a compatible import report before creating the new project.");

        // Revalidate and freeze the reviewed plan before a single project byte
        // is written. A report is a read-only preview and may become stale.
        EditorImportReport current = await ReadAsync(report.ManifestPath, cancellationToken);
        if (!current.CanCommit || current.ReportHash != expectedReportHash)
            throw new EditorException(
                "IMPORT_REVIEW_STALE",
                "The plan, source files, or mappings changed. Review a fresh report; no project was created.");

        // Checked here because the file opens and synchronous hashing below do not observe the
        // token.
        cancellationToken.ThrowIfCancellationRequested();
        // Every stream stays open until the finally block. With FileShare.Read, the files can
        // still be read but not opened for writing while hashes are compared and the project is
        // created.
        List<FileStream> frozenFiles = new();
        try
        {
            FileStream manifestFile = new(current.ManifestPath, FileMode.Open,
                FileAccess.Read, FileShare.Read);
            frozenFiles.Add(manifestFile);
            // Compared with ordinal, case-sensitive equality, unlike the source hashes below.
            String frozenManifestHash = Convert.ToHexString(
                SHA256.HashData(manifestFile));
            if (frozenManifestHash != current.ManifestSha256)
                throw new EditorException("IMPORT_REVIEW_STALE",
                    "The plan changed before the new project could be saved.");

            foreach (SourceReference source in current.Snapshot.Sources)
            {
                // Title sources are neither opened nor hashed.
                if (source.Kind is SourceKind.Title) continue;
                FileStream frozen = new(source.LocalPath, FileMode.Open,
                    FileAccess.Read, FileShare.Read);
                frozenFiles.Add(frozen);
                String actualHash = Convert.ToHexString(SHA256.HashData(frozen));
                // Ignoring case lets upper- and lower-case hex digests of the same bytes compare
                // equal.
                if (!String.Equals(actualHash, source.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new EditorException("IMPORT_REVIEW_STALE",
                        "A source changed before the new project could be saved.");
            }

            // Reached only after every hash check has passed. The store path combines
            // projectDirectory with the report's project id.
            new EditorEngine(new EditorProjectStore(
                EditorConnectionAccess.ProjectPath(
                    projectDirectory,
                    current.ProjectId))).Create(current.Snapshot);
            return current.Snapshot;
        }
        finally
        {
            // Releases the share locks whether Create succeeded or threw.
            foreach (FileStream stream in frozenFiles) stream.Dispose();
        }
    }

    /// <summary>
    /// Ordinal comparison makes "Shot" and "shot" distinct keys. Null or whitespace keys fail, a
    /// 301-character key fails, and the second "a" in ["a","a"] fails because Add returns false.
    /// </summary>
    private static void ValidateKeys(IEnumerable<String?> keys)
    {
        HashSet<String> seen = new(StringComparer.Ordinal);
        foreach (String? key in keys)
            if (String.IsNullOrWhiteSpace(key) || key.Length > 300 || !seen.Add(key))
                throw new EditorException("IMPORT_KEY_INVALID",
                    "Source, track, occurrence, cue and protection keys must each be nonempty, unique and at most 300 characters.");
    }

    /// <summary>
    /// Uppercase hex SHA-256 of the whole byte array.
    /// </summary>
    private static String Hash(Byte[] bytes) =>
        Convert.ToHexString(SHA256.HashData(bytes));

    /// <summary>
    /// Deterministic GUID from the first 16 bytes of SHA-256 over hash, a newline and key, so the
    /// same pair always yields the same id. The separator keeps ("ab","c") apart from ("a","bc").
    /// </summary>
    private static Guid StableId(String hash, String key) => new(
        SHA256.HashData(Encoding.UTF8.GetBytes(hash + "\n" + key)).AsSpan()[..16]);

    /// <summary>
    /// Accepts exactly one plan shape and fails on the first disagreement. The order is: plan
    /// header, companion file names, CSV against JSON, XML layout, per-shot XML matching and media
    /// registration, soundtrack, markers, and finally the manifest.
    /// </summary>
    private async Task<EditorImportManifest> ReadLegacyManifestAsync(
        JsonElement plan,
        String path,
        CancellationToken token)
    {
        // The plan must carry the exact title prefix, frame rate text "30000/1001", 10,257
        // duration frames and 70 shots.
        if (plan.ValueKind != JsonValueKind.Object ||
            !plan.TryGetProperty("title", out JsonElement title) ||
            !title.GetString()!.StartsWith("Vanishing Moments V58", StringComparison.Ordinal) ||
            plan.GetProperty("fps").GetString() != "30000/1001" ||
            plan.GetProperty("duration_frames").GetInt64() != 10_257 ||
            plan.GetProperty("shots").GetArrayLength() != 70)
            throw new EditorException(
                "IMPORT_LEGACY_UNSUPPORTED",
                "This legacy adapter recognizes the supplied Vanishing Moments V58 70-event, 30000/1001 plan only. Other plans need explicit versioned conversion.");
        // Any top-level property outside this list rejects the plan.
        Allowed(plan, ["title", "fps", "duration_frames", "audio", "shots", "revision"]);
        const String suffix = "_Edit_Plan.json";
        if (!path.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            throw Legacy("Keep the original V58 Edit_Plan.json filename with its matching Clip_Map.csv and Editable.xml companions.");
        String fileName = Path.GetFileName(path);
        // Example: "Show_Edit_Plan.json" gives stem "Show". The CSV is then "Show_Clip_Map.csv" in
        // the same folder, and the XML is "Show_Editable.xml" one folder up.
        String stem = fileName[..^suffix.Length];
        String planDirectory = Path.GetDirectoryName(path)!;
        String csvPath = Path.Combine(planDirectory, stem + "_Clip_Map.csv");
        String xmlPath = Path.Combine(Path.GetDirectoryName(planDirectory)!, stem + "_Editable.xml");
        if (!File.Exists(csvPath) || !File.Exists(xmlPath))
            throw Legacy("The matching V58 Clip_Map.csv and parent-folder Editable.xml are required. No flattened movie reconstruction is attempted.");
        // Both files are held in memory. These exact bytes are also hashed into revisionJson, so
        // the recorded hashes describe the content that was compared.
        byte[] csvBytes = await BoundedRead(csvPath, token), xmlBytes = await BoundedRead(xmlPath, token);
        // Stripping a leading byte-order mark lets the first header cell equal "shot".
        List<String[]> csvRows = ParseCsv(Encoding.UTF8.GetString(csvBytes).TrimStart('\uFEFF'));
        JsonElement[] shots = plan.GetProperty("shots").EnumerateArray().ToArray();
        // The CSV header must equal this array in order, element by element. JSON shots may omit
        // any of these fields.
        String[] fields = ["shot", "id", "source_path", "full_edit_media", "source_in",
            "source_in_frame", "start_frame", "end_frame", "duration_frames", "timeline_in",
            "timeline_out", "note", "capture_evidence", "search_asset_id", "video_track",
            "render_start_frame", "render_end_frame", "render_source_in_frame",
            "opacity_keyframes", "new_cut_label", "v35_clip", "v36_clip", "v37_clip",
            "v38_clip", "v39_clip", "v40_clip", "v41_clip", "v42_clip", "v43_clip",
            "v44_clip", "v45_clip", "v52_clip"];
        foreach (JsonElement shot in shots) Allowed(shot, fields);
        // 71 rows means the header plus one row per shot.
        if (csvRows.Count != 71 || csvRows[0].Length != fields.Length ||
            !csvRows[0].SequenceEqual(fields))
            throw Legacy("The V58 CSV headers/count differ from the supported plan schema.");
        // CSV row i + 1 pairs with shot i.
        for (Int32 i = 0; i < shots.Length; i++)
        {
            if (csvRows[i + 1].Length != fields.Length)
                throw Legacy("A CSV event has an incomplete mapping.");
            for (Int32 j = 0; j < fields.Length; j++)
                if (!shots[i].TryGetProperty(fields[j], out JsonElement value))
                {
                    // A field absent from the JSON must be an empty CSV cell.
                    if (csvRows[i + 1][j] != "")
                        throw Legacy("CSV and JSON have different legacy lineage fields.");
                    continue;
                }
                else
                {
                    String actual = csvRows[i + 1][j];
                    // Objects and arrays are compared by parsing the cell as JSON. JSON null
                    // matches "", "None" or "null". Anything else compares ToString text: the
                    // number 12 matches "12" but not "12.0", and the string x matches the cell x.
                    Boolean equal = value.ValueKind is JsonValueKind.Object or JsonValueKind.Array
                        ? JsonEquivalent(value, actual)
                        : value.ValueKind == JsonValueKind.Null
                            ? actual is "" or "None" or "null"
                            : value.ToString() == actual;
                    if (!equal)
                        throw Legacy($"CSV and JSON differ in event {i + 1}, field {fields[j]}. Nothing was imported.");
                }
        }
        XDocument xml;
        // DTDs are prohibited and there is no resolver, so no external content is fetched. The
        // character cap reuses the byte bound.
        using (MemoryStream stream = new(xmlBytes))
        using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = MaximumManifestBytes
        }))
            xml = XDocument.Load(reader, LoadOptions.None);
        // A missing root or sequence element throws.
        XElement sequence = xml.Root?.Element("sequence") ??
            throw Legacy("Expected an XMEML sequence.");
        // Timebase 30 with ntsc TRUE is the XMEML form of the 30000/1001 rate used in settings.
        // The duration must equal the plan's 10,257 frames.
        if (xml.Root.Name != "xmeml" || Long(sequence, "duration") != 10_257 ||
            Long(sequence.Element("rate")!, "timebase") != 30 ||
            sequence.Element("rate")!.Element("ntsc")?.Value != "TRUE")
            throw Legacy("XML sequence timing differs from the V58 plan.");
        XElement video = sequence.Element("media")?.Element("video") ??
            throw Legacy("XML picture tracks are missing.");
        XElement format = video.Element("format")?.Element("samplecharacteristics") ??
            throw Legacy("XML canvas settings are missing.");
        if (Long(format, "width") != 1920 || Long(format, "height") != 1080 ||
            format.Element("anamorphic")?.Value != "FALSE" ||
            format.Element("pixelaspectratio")?.Value != "square" ||
            format.Element("fielddominance")?.Value != "none")
            throw Legacy("Only the supplied 1920×1080 square-pixel progressive V58 sequence is supported.");
        XElement[] pictureTracks = video.Elements("track").ToArray();
        // Requires exactly two enabled tracks holding 70 clipitems in total. The only children
        // allowed are clipitem, enabled and locked, so transitions and other items are rejected.
        if (pictureTracks.Length != 2 || pictureTracks.Sum(t => t.Elements("clipitem").Count()) != 70 ||
            pictureTracks.Any(t => t.Elements().Any(e => e.Name != "clipitem" &&
                e.Name != "enabled" && e.Name != "locked") ||
                t.Element("enabled")?.Value != "TRUE"))
            throw Legacy("XML picture track/event layout differs from the V58 plan or contains unsupported transitions/disabled tracks.");
        // Indexes file elements that carry a pathurl by their id attribute, with a missing id
        // grouped under "". This resolves clip references that give only an id.
        Dictionary<String, XElement[]> fileDefinitions = xml
            .Descendants("file").Where(f => f.Element("pathurl") is not null)
            .GroupBy(f => f.Attribute("id")?.Value ?? "").ToDictionary(g => g.Key, g => g.ToArray());
        // Uses the clip's inline pathurl, or else looks up definitions with the same id, which
        // must all agree on one pathurl. Only file URIs with an empty or localhost host are
        // accepted.
        String XmlFilePath(XElement clip)
        {
            XElement fileRef = clip.Element("file") ??
                throw Legacy("An XML event has no source mapping.");
            if (fileRef.Element("pathurl") is null)
            {
                if (!fileDefinitions.TryGetValue(fileRef.Attribute("id")?.Value ?? "", out XElement[]? defs) ||
                    defs.Select(f => f.Element("pathurl")!.Value).Distinct().Count() != 1)
                    throw Legacy("An XML file reference is ambiguous or missing.");
                fileRef = defs[0];
            }
            string raw = fileRef.Element("pathurl")!.Value;
            if (!Uri.TryCreate(raw, UriKind.Absolute, out Uri? uri) ||
                !uri.IsFile || uri.Host is not ("" or "localhost"))
                throw Legacy("Only local, explicitly mapped V58 sources are supported.");
            // For localhost, the fixed prefix is removed and percent escapes are unescaped;
            // otherwise Uri.LocalPath is used. Either way, GetFullPath normalizes the result.
            return Path.GetFullPath(uri.Host == "localhost"
                ? Uri.UnescapeDataString(raw["file://localhost/".Length..])
                : uri.LocalPath);
        }
        // Used both when registering sources and as the manifest's sequence settings.
        SequenceSettings settings = new(1920, 1080, new Rational(30000, 1001), 48_000);
        List<ImportSource> sources = new();
        List<ImportOccurrence> rows = new();
        // Paths are keyed case-insensitively, so spellings that differ only in case share one
        // source.
        Dictionary<String, String> sourceByPath = new(StringComparer.OrdinalIgnoreCase);
        // Ensures each XML clip is claimed by at most one shot.
        HashSet<XElement> usedClips = new();
        // Returns the existing key for a known path, or registers the path and numbers the new key
        // by registration order ("source-0", "source-1", and so on). The legacy label from the
        // first registration is the one kept.
        async Task<String> sourceIdAsync(String local, String? legacy)
        {
            local = Path.GetFullPath(local);
            if (sourceByPath.TryGetValue(local, out String? existing))
                return existing;
            SourceReference reference = await media.RegisterSourceAsync(local, settings, null, token);
            String key = "source-" + sources.Count.ToString(CultureInfo.InvariantCulture);
            sources.Add(new ImportSource(key, local, reference.Sha256, reference.Kind,
                reference.DurationFrames, legacy, null, null));
            sourceByPath.Add(local, key);
            return key;
        }
        foreach (JsonElement shot in shots)
        {
            // Checked once per shot, in addition to the token passed to registration.
            token.ThrowIfCancellationRequested();
            Int32 number = shot.GetProperty("shot").GetInt32();
            Int32 videoTrack = shot.GetProperty("video_track").GetInt32();
            Int64 start = shot.GetProperty("render_start_frame").GetInt64();
            Int64 end = shot.GetProperty("render_end_frame").GetInt64();
            Int64 sourceIn = shot.GetProperty("render_source_in_frame").GetInt64();
            // Shots must be numbered 1 to 70 in array order and sit on track 1 or 2. Each render
            // interval must be non-empty and lie within 0 to 10,257.
            if (number != rows.Count + 1 || videoTrack is < 1 or > 2 ||
                start < 0 || end <= start || end > 10_257)
                throw Legacy("V58 event numbering or render intervals are invalid.");
            // Example: start 100, end 160 and sourceIn 500 require a clipitem with start 100, end
            // 160, in 500 and out 560. Equal source and timeline lengths mean no retiming.
            XElement[] matches = pictureTracks[videoTrack - 1].Elements("clipitem")
                .Where(c => Long(c, "start") == start && Long(c, "end") == end &&
                    Long(c, "in") == sourceIn && Long(c, "out") == sourceIn + end - start)
                .ToArray();
            // Zero or several matches throw, and so does a clip already claimed by an earlier
            // shot, for which Add returns false.
            if (matches.Length != 1 || !usedClips.Add(matches[0]))
                throw Legacy("V58 XML/JSON occurrence timing is missing, duplicated or contradictory.");
            XElement clip = matches[0];
            String conformedMedia = Path.GetFullPath(shot.GetProperty("full_edit_media").GetString()!);
            String[] pictureFields = ["name", "duration", "rate", "start", "end", "in", "out",
                "file", "enabled", "sourcetrack", "filter"];
            // Allow-list of child elements; any other child rejects the clip.
            if (clip.Elements().Any(e => !pictureFields.Contains(e.Name.LocalName)))
                throw Legacy("An XML picture occurrence has an unknown render-affecting field.");
            if (Long(clip.Element("rate")!, "timebase") != 30 ||
                clip.Element("rate")?.Element("ntsc")?.Value != "TRUE" ||
                clip.Element("sourcetrack")?.Element("mediatype")?.Value != "video" ||
                Long(clip.Element("sourcetrack")!, "trackindex") != 1)
                throw Legacy("An XML occurrence uses an unsupported source track or time base; conformed media must not be retimed again.");
            // Both paths are fully normalized and compared ignoring case.
            if (!String.Equals(conformedMedia, XmlFilePath(clip), StringComparison.OrdinalIgnoreCase) ||
                clip.Element("enabled")?.Value != "TRUE")
                throw Legacy("A V58 XML occurrence is disabled or points to different conformed media.");
            // Every filter must be an opacity effect before any parameter is read.
            foreach (XElement filter in clip.Elements("filter"))
                if (filter.Element("effect")?.Element("effectid")?.Value != "opacity")
                    throw Legacy("An unsupported XML effect cannot be discarded.");
            List<OpacityKeyframe> keyframes = new();
            // XML values are divided by 100, so 50 becomes 0.5, while "when" frames are kept as
            // given.
            foreach (XElement parameter in clip.Elements("filter").Elements("effect").Elements("parameter"))
            {
                if (parameter.Element("parameterid")?.Value != "opacity")
                    throw Legacy("An unsupported XML effect parameter cannot be discarded.");
                foreach (XElement keyframe in parameter.Elements("keyframe"))
                {
                    if (keyframe.Elements().Any(e => e.Name != "when" && e.Name != "value"))
                        throw Legacy("Nonlinear XML opacity interpolation requires explicit preparation.");
                    keyframes.Add(new OpacityKeyframe(Long(keyframe, "when"),
                        Double.Parse(keyframe.Element("value")!.Value, CultureInfo.InvariantCulture) / 100));
                }
                // keyframes collects across all parameters of the clip, so this test applies only
                // while none has been collected yet. A keyframe-less parameter then needs its
                // static value absent or exactly 100.
                if (keyframes.Count == 0 &&
                    Double.Parse(parameter.Element("value")?.Value ?? "100", CultureInfo.InvariantCulture) != 100)
                    throw Legacy("Static XML opacity requires explicit conversion.");
            }
            // The JSON curve is compared only when it is a non-empty array; otherwise the XML
            // keyframes stand alone. Both sides divide by 100 the same way, so equal inputs give
            // equal doubles.
            JsonElement jsonKeyframes = shot.GetProperty("opacity_keyframes");
            if (jsonKeyframes.ValueKind == JsonValueKind.Array && jsonKeyframes.GetArrayLength() > 0)
            {
                OpacityKeyframe[] expected = jsonKeyframes.EnumerateArray()
                    .Select(k => new OpacityKeyframe(k[0].GetInt64(), k[1].GetDouble() / 100))
                    .ToArray();
                if (!keyframes.SequenceEqual(expected))
                    throw Legacy("JSON/XML source-clock opacity curves disagree.");
            }
            String sourceKey = await sourceIdAsync(conformedMedia, shot.GetProperty("source_path").GetString());
            // Every shot receives the same fixed appearance values; only the opacity curve varies.
            ClipAppearance appearance = new(FitMode.Fit, 1.0, 0.0, 0.0, 0.0, 1.0, 0, 0, 0)
            {
                OpacityKeyframes = keyframes.ToArray()
            };
            // The whole JSON shot is kept as lineage text.
            String lineage = JsonSerializer.Serialize(shot);
            // Example: shot 7 on track 2 with render 100..160 and source in 500 gives key
            // "shot-7", track "video-2", source 500..560, timeline start 100 and duration 60.
            rows.Add(new ImportOccurrence(
                "shot-" + number,
                sourceKey,
                "video-" + videoTrack,
                sourceIn,
                sourceIn + end - start,
                start,
                end - start,
                lineage,
                "Shot " + number,
                appearance,
                new ClipAudio(false, 1.0, 0, 0),
                new ImportReview(ReviewDecision.Unreviewed, shot.GetProperty("note").GetString() ?? "", true, false, false),
                null));
        }
        // A missing audio element yields an empty array, which then fails the count check below.
        XElement[] audioTracks = sequence.Element("media")?.Element("audio")?.Elements("track")
            .ToArray() ?? Array.Empty<XElement>();
        XElement[] audioClips = audioTracks.SelectMany(t => t.Elements("clipitem")).ToArray();
        String[] audioFields = ["name", "duration", "rate", "start", "end", "in", "out",
            "file", "enabled", "sourcetrack"];
        // The audio allow-list omits filter, so a clip carrying one fails here.
        if (audioClips.Any(c => c.Elements().Any(e => !audioFields.Contains(e.Name.LocalName))))
            throw Legacy("An XML audio occurrence has an unsupported gain, fade, retiming or other field.");
        // Requires exactly two enabled tracks and two clips without filters. A clip with no
        // enabled element passes; only a present one whose value is not TRUE fails.
        if (audioTracks.Length != 2 ||
            audioClips.Length != 2 || audioClips.Any(c => c.Elements("filter").Any() ||
            c.Element("enabled") is { Value: not "TRUE" }) ||
            audioTracks.Any(t =>
                t.Element("enabled")?.Value != "TRUE" || t.Elements().Any(e => e.Name != "clipitem" &&
                    e.Name != "enabled" && e.Name != "locked")))
            throw Legacy("V58 soundtrack channel layout/effects require explicit conversion.");
        // Both clips must point at the plan's audio path and share identical start, end, in and
        // out values.
        String song = Path.GetFullPath(plan.GetProperty("audio").GetString()!);
        if (audioClips.Any(c => !String.Equals(XmlFilePath(c), song,
            StringComparison.OrdinalIgnoreCase)) || audioClips.Any(c =>
                Long(c, "start") != Long(audioClips[0], "start") || Long(c, "end") !=
                Long(audioClips[0], "end") || Long(c, "in") != Long(audioClips[0], "in") ||
                Long(c, "out") != Long(audioClips[0], "out")))
            throw Legacy("V58 soundtrack references or channel bounds disagree.");
        // The first clip in track order must use source track index 1 and the second index 2.
        if (audioClips[0].Element("sourcetrack")?.Element("mediatype")?.Value != "audio" ||
            Long(audioClips[0].Element("sourcetrack")!, "trackindex") != 1 ||
            audioClips[1].Element("sourcetrack")?.Element("mediatype")?.Value != "audio" ||
            Long(audioClips[1].Element("sourcetrack")!, "trackindex") != 2)
            throw Legacy("The XML soundtrack must be the unchanged left/right channels of the same stereo source, without gain/fades/retiming.");
        // If the song path matches a picture source path, its existing key is reused.
        String songId = await sourceIdAsync(song, "V58 master soundtrack (two XMEML channel references, one stereo source)");
        XElement xmlSong = audioClips[0];
        // The first clip's timing stands for both channels in the single music occurrence.
        rows.Add(new ImportOccurrence(
            "master-music",
            songId,
            "music",
            Long(xmlSong, "in"),
            Long(xmlSong, "out"),
            Long(xmlSong, "start"),
            Long(xmlSong, "end") - Long(xmlSong, "start"),
            "V58 XML stereo soundtrack",
            "Master music",
            null,
            new ClipAudio(true, 1.0, 0, 0),
            null,
            null));
        // Markers are keyed from "marker-0" in document order and positioned by their "in" value.
        // A missing name becomes "Imported marker".
        ImportCue[] cues = sequence.Elements("marker").Select((m, i) => new ImportCue(
            "marker-" + i, Long(m, "in"), m.Element("name")?.Value ?? "Imported marker", false,
            "Imported V58 XML — alignment unverified", 0.0)).ToArray();
        // Records the plan's revision and the hashes of the exact companion bytes that were
        // compared.
        String revisionJson = JsonSerializer.Serialize(new
        {
            revision = plan.GetProperty("revision"),
            csvSha256 = Convert.ToHexString(SHA256.HashData(csvBytes)),
            xmlSha256 = Convert.ToHexString(SHA256.HashData(xmlBytes)),
            interpretation = "full_edit_media conformed source; render_source_in_frame; render bounds; XML source-clock opacity; no second slowdown"
        });
        // The music track is locked if either channel track is locked. The source audio track is
        // always created unlocked.
        return new EditorImportManifest(
            PlanFormat, 1, "Vanishing Moments", "V58",
            title.GetString(), settings,
            sources.ToArray(),
            [
                new ImportTrack("video-1", "Video 1", TrackKind.Video,
                    Locked(pictureTracks[0]), false, false, true),
                new ImportTrack("video-2", "Video 2", TrackKind.Video,
                    Locked(pictureTracks[1]), false, false, true),
                new ImportTrack("music", "Master music", TrackKind.Music,
                    Locked(audioTracks[0]) || Locked(audioTracks[1]), false, false, true),
                new ImportTrack("camera", "Source audio", TrackKind.SourceAudio, false, false, false, true)
            ],
            rows.ToArray(), cues, null,
            "Imported V58 from its explicit JSON/CSV/XML edit decisions. Conformed full-source coordinates; no second slowdown.",
            null, null, revisionJson);
    }

    /// <summary>
    /// A missing element passes null to TryParse and throws. Invariant integer style rejects values
    /// such as "1,000" or "1.5".
    /// </summary>
    private static Int64 Long(XElement element, String field)
    {
        if (!Int64.TryParse(element.Element(field)?.Value, NumberStyles.Integer,
            CultureInfo.InvariantCulture, out Int64 value))
            throw Legacy("An XML timing field is missing or invalid.");
        return value;
    }

    /// <summary>
    /// A missing element means unlocked. Matching is case-sensitive, so any value other than "TRUE"
    /// or "FALSE" throws.
    /// </summary>
    private static Boolean Locked(XElement track) => track.Element("locked")?.Value switch
    {
        "TRUE" => true,
        "FALSE" or null => false,
        _ => throw Legacy("An XML track lock has an unknown value.")
    };

    /// <summary>
    /// Also rejects any item that is not a JSON object.
    /// </summary>
    private static void Allowed(JsonElement item, String[] fields)
    {
        if (item.ValueKind != JsonValueKind.Object ||
            item.EnumerateObject().Any(p => !fields.Contains(p.Name)))
            throw Legacy("The legacy plan has unknown fields; explicit adapter review is required.");
    }

    /// <summary>
    /// A cell that does not parse as JSON returns false instead of throwing. Structural comparison
    /// ignores formatting, so [1,2] equals the cell text "[1, 2]".
    /// </summary>
    private static Boolean JsonEquivalent(JsonElement value, String text)
    {
        try
        {
            using JsonDocument parsed = JsonDocument.Parse(text);
            return JsonElement.DeepEquals(value, parsed.RootElement);
        }
        catch (JsonException) { return false; }
    }

    /// <summary>
    /// The length is checked before allocation. ReadExactlyAsync throws if fewer bytes than the
    /// reported length arrive.
    /// </summary>
    private static async Task<Byte[]> BoundedRead(String path, CancellationToken token)
    {
        await using FileStream input = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        if (input.Length > MaximumManifestBytes)
            throw Legacy("A legacy companion exceeds the 8 MiB safety bound.");
        Byte[] bytes = new Byte[(Int32)input.Length];
        await input.ReadExactlyAsync(bytes, token);
        return bytes;
    }

    /// <summary>
    /// A doubled quote inside quotes yields one quote; any other quote toggles quoting, even
    /// mid-field. Example: a,"b,""c""" followed by CRLF gives the row a and b,"c". A trailing
    /// newline adds no empty row.
    /// </summary>
    private static List<String[]> ParseCsv(String text)
    {
        List<String[]> rows = new();
        List<String> row = new();
        StringBuilder field = new();
        Boolean quoted = false;
        for (Int32 i = 0; i < text.Length; i++)
        {
            Char c = text[i];
            if (c == '"')
            {
                if (quoted && i + 1 < text.Length && text[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else quoted = !quoted;
                continue;
            }
            if (!quoted && c == ',')
            {
                row.Add(field.ToString());
                field.Clear();
                continue;
            }
            // CRLF counts as one break. A blank line yields a row with one empty field.
            if (!quoted && c is '\n' or '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                row.Add(field.ToString());
                field.Clear();
                rows.Add(row.ToArray());
                row.Clear();
                continue;
            }
            field.Append(c);
        }
        // An odd number of unpaired quotes leaves quoted set at the end.
        if (quoted) throw Legacy("The CSV contains an unterminated quoted field.");
        if (field.Length != 0 || row.Count != 0)
        {
            row.Add(field.ToString());
            rows.Add(row.ToArray());
        }
        return rows;
    }

    /// <summary>
    /// Every legacy mismatch shares this one error code; only the message differs.
    /// </summary>
    private static EditorException Legacy(String message) =>
        new("IMPORT_LEGACY_MISMATCH", message);
}

/*
 * Applies an ordered batch of editing operations to an immutable project snapshot and returns the
 * checked result. Apply passes each operation to a step method that builds a new snapshot with
 * `with` expressions, then runs Validate once on the final state, so intermediate states may
 * briefly break whole-project rules such as track overlap. Every step also receives the pre-batch
 * snapshot, so user exclusions and removal revisions are judged against that state. The assistant
 * flag blocks operations that only the user may perform or relax, and every refusal is thrown as
 * an EditorException carrying a code and a message.
 */
using System.Text.Json;
using System.Security.Cryptography;

namespace SyvoDor.Editor.Core;

internal static class EditorReducer
{
    /// <summary>
    /// Steps run in list order, and each one sees the result of the previous one. For example, a
    /// Split followed by a Trim of its LeftId works within one batch. SetBrief is matched only when
    /// assistant is false; from an assistant it falls to the default arm and throws
    /// UNSUPPORTED_OPERATION.
    /// </summary>
    internal static ProjectSnapshot Apply(ProjectSnapshot original, IReadOnlyList<EditorOperation> operations, bool assistant)
    {
        // An empty batch is refused as firmly as one with more than 1,000 operations.
        if (operations.Count is < 1 or > 1000) Fail("INVALID_BATCH", "An edit batch must contain 1–1,000 operations.");
        var state = original;
        foreach (var operation in operations)
            state = operation switch
            {
                AddSource x => AddSourceTo(state, x.Source, assistant),
                AddClip x => AddClipTo(state, x.Clip, original, assistant),
                TrimClip x => Trim(state, original, x, assistant),
                MoveClip x => Move(state, original, x, assistant),
                SplitClip x => Split(state, original, x, assistant),
                RemoveClip x => Remove(state, original, x),
                RestoreClip x => Restore(state, original, x, assistant),
                SetReview x => Review(state, x.Annotation, assistant),
                SetTrack x => Track(state, x.Track, assistant),
                SetClipStyle x => Style(state, x),
                AddProtection x => Protect(state, x.Protection),
                RemoveProtection x => Unprotect(state, x.ProtectionId, assistant),
                SetCue x => Cue(state, x.Cue, assistant),
                SetCueBinding x => BindCue(state, x.Binding, assistant),
                RemoveCueBinding x => UnbindCue(state, x.BindingId, assistant),
                SetBrief x when !assistant => state with { Brief = x.Brief },
                RelinkSource x => Relink(state, x, assistant),
                _ => throw new EditorException("UNSUPPORTED_OPERATION", "This operation requires a separate user decision or is unsupported.")
            };
        // Whole-project rules are checked only here, after every step, so a batch that passes
        // through an invalid middle state still succeeds if it ends valid.
        Validate(state);
        return state;
    }

    /// <summary>
    /// Checks every whole-project invariant on a snapshot and throws on the first violation it
    /// meets; it returns nothing when the snapshot is valid.
    /// </summary>
    internal static void Validate(ProjectSnapshot state)
    {
        if (state is null) Fail("INVALID_PROJECT", "The saved project is incomplete.");
        // The null checks come before any enumeration, so the later loops can dereference these
        // collections without further guards.
        if (state.Settings is null || state.Sources is null || state.Tracks is null || state.Clips is null || state.Annotations is null || state.Protections is null || state.Cues is null || state.RemovedMoments is null || state.AnnotationHistory is null || state.Brief is null)
            Fail("INVALID_PROJECT", "The project is missing required collections or settings.");
        if (state.SchemaVersion != 1) Fail("UNSUPPORTED_SCHEMA", "This project version is not supported.");
        Id(state.Id);
        // A revision of zero is accepted, and names may be up to 300 characters long.
        if (string.IsNullOrWhiteSpace(state.Name) || state.Name.Length > 300 || state.Revision < 0) Fail("INVALID_PROJECT", "The project name or revision is invalid.");
        var settings = state.Settings;
        // The result is discarded, so this call matters only through what Reduced does with an
        // invalid rate.
        _ = settings.FrameRate.Reduced();
        if (settings.Width is < 16 or > 16384 || settings.Height is < 16 or > 16384 || settings.AudioSampleRate is < 8000 or > 192000)
            Fail("INVALID_SETTINGS", "Choose valid sequence dimensions and audio sample rate.");
        // Unique also rejects Guid.Empty through Id, so every identity below is both present and
        // distinct.
        Unique(state.Sources.Select(s => s.Id));
        Unique(state.Tracks.Select(t => t.Id));
        Unique(state.Clips.Select(c => c.Id));
        Unique(state.Annotations.Select(a => a.Id));
        Unique(state.Protections.Select(p => p.Id));
        Unique(state.Cues.Select(c => c.Id));
        Unique(state.RemovedMoments.Select(r => r.Id));
        // A project must keep between 1 and 16 tracks, inclusive.
        if (state.Tracks.Length is < 1 or > 16) Fail("INVALID_TRACK_COUNT", "This editor supports 1–16 tracks. Additional tracks are not supported in this version.");
        foreach (var source in state.Sources) ValidateSource(source);
        foreach (var track in state.Tracks)
            if (string.IsNullOrWhiteSpace(track.Name) || !Enum.IsDefined(track.Kind)) Fail("INVALID_TRACK", "A track needs a name and valid kind.");
        foreach (var clip in state.Clips)
        {
            Id(clip.Id);
            // Identities were just proven unique, so SingleOrDefault here returns either null or
            // the one match and never throws for duplicates.
            var source = state.Sources.SingleOrDefault(s => s.Id == clip.SourceId) ?? throw new EditorException("SOURCE_MISSING", "The clip source is not registered.");
            var track = state.Tracks.SingleOrDefault(t => t.Id == clip.TrackId) ?? throw new EditorException("TRACK_MISSING", "The clip track does not exist.");
            // The source range is half-open and must lie within [0, DurationFrames]. The timeline
            // end must stay at or below 1,000,000,000, and the test is written as a subtraction so
            // it cannot overflow. For example, a duration of 10 allows a start of at most
            // 999,999,990.
            if (clip.SourceInFrame < 0 || clip.SourceOutFrameExclusive <= clip.SourceInFrame || clip.SourceOutFrameExclusive > source.DurationFrames ||
                clip.TimelineStartFrame < 0 || clip.TimelineDurationFrames is < 1 or > 1_000_000_000 || clip.TimelineStartFrame > 1_000_000_000 - clip.TimelineDurationFrames)
                Fail("INVALID_RANGE", "The excerpt extends outside its source or sequence range.");
            // Audio sources may not sit on Video tracks. Music tracks take only Audio sources.
            // SourceAudio tracks take Audio sources, or Video sources with HasAudio; any other
            // source kind is refused there.
            if ((source.Kind == SourceKind.Audio && track.Kind == TrackKind.Video) || (track.Kind == TrackKind.Music && source.Kind != SourceKind.Audio) ||
                (track.Kind == TrackKind.SourceAudio && source.Kind != SourceKind.Audio && (source.Kind != SourceKind.Video || !source.HasAudio)))
                Fail("INCOMPATIBLE_TRACK", "Place picture on a video layer and audio on an audio track.");
            // A null appearance is checked as the same default appearance that Split substitutes.
            var appearance = clip.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0);
            if (!Enum.IsDefined(appearance.Fit) || !Finite(appearance.Scale, .01, 100) || !Finite(appearance.PositionX, -100, 100) ||
                !Finite(appearance.PositionY, -100, 100) || !Finite(appearance.RotationDegrees, -36000, 36000) || !Finite(appearance.Opacity, 0, 1) ||
                appearance.FadeInFrames < 0 || appearance.FadeOutFrames < 0 || appearance.DissolveInFrames < 0 ||
                appearance.FadeInFrames > clip.TimelineDurationFrames || appearance.FadeOutFrames > clip.TimelineDurationFrames || appearance.DissolveInFrames >= clip.TimelineDurationFrames)
                Fail("INVALID_STYLE", "The picture settings or fade lengths are invalid.");
            var keys = appearance.OpacityKeyframes;
            // Keyframe positions are source frames and may equal DurationFrames. In the ordering
            // test, index counts from the skipped sequence, so keys[index] is the key just before
            // the one being tested. For example, frames 0, 5, 5 fail because 5 <= 5.
            if (keys is null || keys.Length > 128 || keys.Any(k => k is null || k.Frame < 0 || k.Frame > source.DurationFrames || !Finite(k.Opacity, 0, 1)) ||
                keys.Skip(1).Where((key, index) => key.Frame <= keys[index].Frame).Any())
                Fail("INVALID_OPACITY_CURVE", "Opacity keys must contain at most 128 strictly ordered source-frame positions and opacity values from 0 to 1.");
            // An explicit curve and automatic fades are mutually exclusive; a clip with any key
            // must keep both fade lengths at zero.
            if (keys.Length > 0 && (appearance.FadeInFrames != 0 || appearance.FadeOutFrames != 0)) Fail("OPACITY_FADE_CONFLICT", "This clip has an explicit opacity curve. Edit the curve or remove it before adding automatic fades; they will not be combined invisibly.");
            var audio = clip.Audio ?? new ClipAudio(false, 1, 0, 0);
            if (!Finite(audio.Gain, 0, 8) || audio.FadeInFrames < 0 || audio.FadeOutFrames < 0 || audio.FadeInFrames > clip.TimelineDurationFrames || audio.FadeOutFrames > clip.TimelineDurationFrames)
                Fail("INVALID_AUDIO", "The audio gain or fades are invalid.");
        }
        // Within a track, clips are ordered by start and then by Id, so ties order the same way on
        // every run. Each clip's overlap with its predecessor must equal its own DissolveInFrames.
        // For example, if the previous clip ends at 100 and this one starts at 90, its dissolve
        // must be 10; a gap or an exact butt needs 0. The first clip on a track therefore needs a
        // zero dissolve.
        foreach (var group in state.Clips.GroupBy(c => c.TrackId))
        {
            var ordered = group.OrderBy(c => c.TimelineStartFrame).ThenBy(c => c.Id).ToArray();
            for (var index = 0; index < ordered.Length; index++)
            {
                var expectedOverlap = ordered[index].Appearance?.DissolveInFrames ?? 0;
                var actual = index == 0 ? 0 : Math.Max(0, ordered[index - 1].TimelineEndFrame - ordered[index].TimelineStartFrame);
                // The index - 2 test rejects a clip that still overlaps the clip two places
                // earlier, so at most two clips cover any frame.
                if (actual != expectedOverlap || (index > 1 && ordered[index - 2].TimelineEndFrame > ordered[index].TimelineStartFrame))
                    Fail("TRACK_OVERLAP", "Overlapping clips need an explicit matching dissolve; triple overlaps are not supported.");
                // Single cannot miss here, because every clip's track was already shown to exist.
                if (expectedOverlap > 0 && state.Tracks.Single(t => t.Id == group.Key).Kind != TrackKind.Video) Fail("AUDIO_OVERLAP_UNSUPPORTED", "Audio crossfades are not supported in this editing slice.");
            }
        }
        // A protection must name a registered source, and its half-open interval must lie inside
        // that source.
        foreach (var protection in state.Protections)
        {
            var source = state.Sources.SingleOrDefault(s => s.Id == protection.SourceId);
            if (source is null || protection.InFrame < 0 || protection.OutFrameExclusive <= protection.InFrame ||
                protection.OutFrameExclusive > source.DurationFrames) Fail("INVALID_PROTECTION", "The protected source interval is invalid.");
        }
        foreach (var annotation in state.Annotations)
        {
            if (!Enum.IsDefined(annotation.Decision) || annotation.Notes.Length > 100_000) Fail("INVALID_REVIEW", "The review decision or note size is invalid.");
            // A split retains the user's original assessment by linking that history to either child.
            if (!state.Clips.Any(c => c.Id == annotation.ClipId) && !state.RemovedMoments.Any(r => r.Clip.Id == annotation.ClipId))
                Fail("ANNOTATION_TARGET_MISSING", "The review target is unavailable.");
        }
        // The brief may hold up to 1,000,000 characters.
        if (state.Brief.Length > 1_000_000) Fail("BRIEF_TOO_LARGE", "The project brief exceeds the supported size.");
        foreach (var cue in state.Cues)
            if (cue.Frame < 0 || !Finite(cue.Confidence, 0, 1)) Fail("INVALID_CUE", "The music cue position or confidence is invalid.");
        // These run last, so they see a state that already meets every check above.
        CueConstraints.Validate(state);
        CueConstraints.ValidateImport(state);
    }

    /// <summary>
    /// Title sources need only text. Every other kind needs a fully qualified local path and a
    /// 64-character hexadecimal SHA-256, which may be in either letter case.
    /// </summary>
    private static void ValidateSource(SourceReference source)
    {
        Id(source.Id);
        if (string.IsNullOrWhiteSpace(source.DisplayName) || source.DurationFrames < 1 || !Enum.IsDefined(source.Kind)) Fail("INVALID_SOURCE", "A source needs an identity, display name, supported kind, and duration.");
        if (source.Kind == SourceKind.Title)
        {
            if (string.IsNullOrWhiteSpace(source.TitleText)) Fail("INVALID_TITLE", "A title needs text.");
        }
        else if (string.IsNullOrWhiteSpace(source.LocalPath) || !Path.IsPathFullyQualified(source.LocalPath) || source.Sha256 is null || source.Sha256.Length != 64 || !source.Sha256.All(Uri.IsHexDigit))
            Fail("INVALID_SOURCE", "Register an absolute local source path and its SHA-256 fingerprint.");
        // The original frame rate is optional and is checked only when present.
        _ = source.OriginalFrameRate?.Reduced();
        // Any multiple of 90, including zero and negative values, passes.
        if (source.RotationDegrees % 90 != 0) Fail("INVALID_ORIENTATION", "Source orientation must be a quarter turn.");
    }

    /// <summary>
    /// Only the user may register media. The source is validated before the duplicate checks, so a
    /// malformed source fails with INVALID_SOURCE rather than a duplicate error.
    /// </summary>
    private static ProjectSnapshot AddSourceTo(ProjectSnapshot state, SourceReference source, bool assistant)
    {
        if (assistant) Fail("USER_REGISTRATION_REQUIRED", "The user must register media before an assistant may use it.");
        ValidateSource(source);
        if (state.Sources.Any(s => s.Id == source.Id)) Fail("DUPLICATE_ID", "That source is already registered.");
        // Re-registering physically identical bytes would make every downstream
        // lookup, relink check, and renderer ambiguous about which local file
        // a timeline range refers to. Reject the new identity loudly instead of
        // selecting one of the duplicates.
        if (source.Kind != SourceKind.Title && state.Sources.Any(s => s.Kind == source.Kind && string.Equals(s.Sha256, source.Sha256, StringComparison.OrdinalIgnoreCase)))
            Fail("SOURCE_ALREADY_REGISTERED", "That source content is already registered. Add another clip occurrence using its existing source identity.");
        return state with { Sources = [..state.Sources, source] };
    }

    /// <summary>
    /// The checks run from cheapest to costliest: user-only, registered, not a title, expected
    /// hash, absolute path, and only then a full read and hash of the file.
    /// </summary>
    private static ProjectSnapshot Relink(ProjectSnapshot state, RelinkSource operation, bool assistant)
    {
        // Waiving the fingerprint for a renamed file is deliberately outside
        // assistant authority; only an explicit user command can accept
        // responsibility for byte-identical replacement media.
        if (assistant) Fail("USER_RELINK_REQUIRED", "Only the user can select and verify a replacement source location.");
        var source = state.Sources.SingleOrDefault(s => s.Id == operation.SourceId) ?? throw new EditorException("SOURCE_MISSING", "That source is not registered with this project.");
        if (source.Kind == SourceKind.Title) Fail("RELINK_UNSUPPORTED", "Generated title sources do not need a media location.");
        // The expected hash must match the registered one before any file is opened, so a
        // mismatched request never touches the disk.
        if (!string.Equals(operation.ExpectedSha256, source.Sha256, StringComparison.OrdinalIgnoreCase)) Fail("SOURCE_IDENTITY_MISMATCH", "The replacement does not match the registered source identity. Choose the same original file.");
        if (string.IsNullOrWhiteSpace(operation.LocalPath) || !Path.IsPathFullyQualified(operation.LocalPath)) Fail("INVALID_SOURCE_PATH", "Choose an absolute location for the original media file.");
        // The caller supplies an availability-checked hash from the same
        // operation; reject the replacement before it enters the project if the
        // selected path is not the declared immutable source. A read failure
        // becomes a project error rather than escaping to the assistant layer.
        try
        {
            // FileShare.Read lets other readers open the file while it is hashed.
            // Convert.ToHexString yields uppercase text, which is why the comparison ignores case
            // against a possibly lowercase stored hash.
            using var stream = new FileStream(operation.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (!string.Equals(Convert.ToHexString(SHA256.HashData(stream)), source.Sha256, StringComparison.OrdinalIgnoreCase))
                Fail("SOURCE_CHANGED", "The selected file has different content. It cannot replace this source without changing its identity.");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The SOURCE_CHANGED failure thrown inside the try is an EditorException, not an IO
            // error, so it passes through this filter unchanged.
            throw new EditorException("SOURCE_UNAVAILABLE", "The selected original could not be read. Reconnect its drive or choose an accessible copy.");
        }
        // Only LocalPath changes, and it is stored as a normalized full path; the source's
        // identity and hash stay as they were.
        return state with { Sources = [.. state.Sources.Select(s => s.Id == source.Id ? s with { LocalPath = Path.GetFullPath(operation.LocalPath) } : s)] };
    }

    /// <summary>
    /// Ranges and track compatibility are not checked here but by Validate at the end of the batch.
    /// The identity must be unused even by removed moments, so a later Restore cannot collide with
    /// it.
    /// </summary>
    private static ProjectSnapshot AddClipTo(ProjectSnapshot state, EditorClip clip, ProjectSnapshot original, bool assistant)
    {
        Unlocked(state, clip.TrackId);
        LinkedAudioUnlocked(state, clip, clip.Audio?.Enabled == true);
        if (state.Clips.Any(c => c.Id == clip.Id) || state.RemovedMoments.Any(r => r.Clip.Id == clip.Id)) Fail("DUPLICATE_ID", "Use a new clip-instance identity.");
        CheckExcluded(original, clip, assistant);
        return state with { Clips = [.. state.Clips, clip] };
    }

    /// <summary>
    /// Without an explicit duration, the playback speed is kept. For example, source 0–100 on 50
    /// timeline frames, trimmed to 10–40, gives 30 × 50 / 100 = 15 frames; 25 source frames would
    /// give 12.5, which rounds away from zero to 13. Decimal keeps the product of two longs from
    /// overflowing.
    /// </summary>
    private static ProjectSnapshot Trim(ProjectSnapshot state, ProjectSnapshot original, TrimClip operation, bool assistant)
    {
        var clip = Editable(state, operation.ClipId);
        // A review that is Protected, or that forbids trimming, blocks any trim of this clip.
        if (state.Annotations.Any(a => a.ClipId == clip.Id && (!a.TrimAllowed || a.Protected))) Fail("PROTECTED_MOMENT", "This moment is protected from trimming.");
        var selectedSourceLength = operation.OutFrameExclusive - operation.InFrame;
        var originalSourceLength = clip.SourceOutFrameExclusive - clip.SourceInFrame;
        var duration = operation.DurationFrames ?? (long)decimal.Round((decimal)selectedSourceLength * clip.TimelineDurationFrames / originalSourceLength, 0, MidpointRounding.AwayFromZero);
        var updated = clip with { SourceInFrame = operation.InFrame, SourceOutFrameExclusive = operation.OutFrameExclusive, TimelineDurationFrames = duration,
            TimelineStartFrame = operation.StartFrame ?? clip.TimelineStartFrame };
        // This step refuses a trim that drops or retimes protected frames before the exclusion
        // check runs.
        PreserveProtections(state, clip, updated);
        CheckExcluded(original, updated, assistant);
        return Replace(state, updated);
    }

    private static ProjectSnapshot Move(ProjectSnapshot state, ProjectSnapshot original, MoveClip operation, bool assistant)
    {
        var clip = Editable(state, operation.ClipId);
        // Editable has already checked the clip's current track; this line checks the destination
        // track, which may be the same one.
        Unlocked(state, operation.TrackId); // both tracks must accept a cross-track move
        var updated = clip with { TrackId = operation.TrackId, TimelineStartFrame = operation.StartFrame };
        // A later appearance correction can re-exclude a moment whose source
        // falls inside a clip already on the timeline. Revalidate both cross-track
        // and within-track (pure delay) moves rather than relying on an earlier
        // trim or import-time refusal.
        CheckExcluded(original, updated, assistant);
        return Replace(state, updated);
    }

    private static ProjectSnapshot Split(ProjectSnapshot state, ProjectSnapshot original, SplitClip operation, bool assistant)
    {
        // For an assistant, the clip being split must not already overlap a user exclusion.
        var clip = Editable(state, operation.ClipId); CheckExcluded(original, clip, assistant);
        if (state.Annotations.Any(a => a.ClipId == clip.Id && a.Protected)) Fail("PROTECTED_MOMENT", "This moment is protected from splitting.");
        var leftDuration = operation.AtTimelineFrame - clip.TimelineStartFrame;
        // The cut must fall strictly inside the clip, so both children get at least one frame.
        if (leftDuration <= 0 || leftDuration >= clip.TimelineDurationFrames) Fail("INVALID_SPLIT", "Split inside the selected clip.");
        if (operation.LeftId == operation.RightId || state.Clips.Any(c => c.Id == operation.LeftId || c.Id == operation.RightId) ||
            state.RemovedMoments.Any(r => r.Clip.Id == operation.LeftId || r.Clip.Id == operation.RightId)) Fail("DUPLICATE_ID", "Split children need new identities.");
        // Duration ratio can map a timeline millisecond cut to a non-integer
        // source frame under a slow/fast clip. Refuse such a cut rather than
        // silently assigning the ambiguous frame, and reject cuts inside a
        // protected source interval so a child is never left as a standalone
        // unprotected excerpt that trim/remove checks would not see.
        var leftSourceFrames = (decimal)(clip.SourceOutFrameExclusive - clip.SourceInFrame) * leftDuration / clip.TimelineDurationFrames;
        if (leftSourceFrames != decimal.Truncate(leftSourceFrames)) Fail("SUBFRAME_SPLIT", "This speed maps that cut between source frames. Choose another frame.");
        // The truncation changes nothing here, because the count has just been shown to be whole.
        var boundary = clip.SourceInFrame + (long)leftSourceFrames;
        // A cut exactly at a protection's edge is allowed; only a boundary strictly inside the
        // interval fails.
        if (state.Protections.Any(p => p.SourceId == clip.SourceId && p.InFrame < boundary && p.OutFrameExclusive > boundary))
            Fail("PROTECTED_MOMENT", "Do not split inside a protected source interval.");
        // The left child loses its fade-out and the right child loses its fade-in and dissolve, so
        // no fade or dissolve sits at the cut. The outer fades and the left child's dissolve
        // survive, and opacity keys are copied to both children because they use source-frame
        // positions.
        var left = clip with { Id = operation.LeftId, SourceOutFrameExclusive = boundary, TimelineDurationFrames = leftDuration,
            ParentClipId = clip.Id, Appearance = (clip.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0)) with { FadeOutFrames = 0 },
            Audio = (clip.Audio ?? new ClipAudio(false, 1, 0, 0)) with { FadeOutFrames = 0 } };
        var right = clip with { Id = operation.RightId, SourceInFrame = boundary, TimelineStartFrame = operation.AtTimelineFrame, TimelineDurationFrames = clip.TimelineDurationFrames - leftDuration,
            ParentClipId = clip.Id, Appearance = (clip.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0)) with { FadeInFrames = 0, DissolveInFrames = 0 },
            Audio = (clip.Audio ?? new ClipAudio(false, 1, 0, 0)) with { FadeInFrames = 0 } };
        // The source review is still about exactly the same material if the user
        // separates the edit. Linking both halves to that assessment preserves the
        // quality decision and lets an existing source protection follow either half.
        var displayedAnnotations = state.Annotations.Where(a => a.ClipId != clip.Id).ToList();
        // Each review of the parent is copied to both children under fresh identities, and the
        // parent's own reviews are dropped.
        foreach (var annotation in state.Annotations.Where(a => a.ClipId == clip.Id)) { displayedAnnotations.Add(annotation with { Id = Guid.NewGuid(), ClipId = left.Id }); displayedAnnotations.Add(annotation with { Id = Guid.NewGuid(), ClipId = right.Id }); }
        // ClipEnd bindings move to the right child. A SourceAction at or after the boundary also
        // goes right: with a boundary of 150, frame 150 goes right and frame 149 goes left. Every
        // other binding goes to the left child.
        var cueBindings = state.CueBindings.Select(binding => binding.ClipId != clip.Id ? binding : binding with { ClipId = binding.Anchor switch { CueAnchor.ClipEnd => right.Id, CueAnchor.SourceAction when binding.SourceFrame >= boundary => right.Id, _ => left.Id } }).ToArray();
        // The parent is kept as a removed moment stamped original.Revision + 1; every removal in
        // the batch gets that same number.
        return state with { Clips = [.. state.Clips.Where(c => c.Id != clip.Id), left, right], Annotations = displayedAnnotations.ToArray(), CueBindings = cueBindings,
            RemovedMoments = [..state.RemovedMoments, new RemovedMoment(Guid.NewGuid(), clip, original.Revision + 1, "Split into linked children", DateTimeOffset.UtcNow)] };
    }

    /// <summary>
    /// Removal is refused when the clip carries a protected review or when any protection overlaps
    /// its source range, even partly.
    /// </summary>
    private static ProjectSnapshot Remove(ProjectSnapshot state, ProjectSnapshot original, RemoveClip operation)
    {
        var clip = Editable(state, operation.ClipId);
        if (state.Annotations.Any(a => a.ClipId == clip.Id && a.Protected) || state.Protections.Any(p => p.SourceId == clip.SourceId && Overlap(p.InFrame, p.OutFrameExclusive, clip.SourceInFrame, clip.SourceOutFrameExclusive)))
            Fail("PROTECTED_MOMENT", "This moment contains a protected interval and cannot be removed.");
        // Keep its exclusion history in the main candidate timeline. Extracting it into a second
        // audit timeline creates hidden splits and fragments the accepted cut. RestoreClip restores
        // the same identity; the ignored-moments panel remains a durable recovery queue.
        return state with { Clips = [.. state.Clips.Where(c => c.Id != clip.Id)],
            RemovedMoments = [..state.RemovedMoments, new RemovedMoment(Guid.NewGuid(), clip, original.Revision + 1, operation.Reason, DateTimeOffset.UtcNow)] };
    }

    /// <summary>
    /// The removed moment is found by its own Id, not by the clip's. The clip may return at a new
    /// start or on a new track, and both still go through the lock and exclusion checks.
    /// </summary>
    private static ProjectSnapshot Restore(ProjectSnapshot state, ProjectSnapshot original, RestoreClip operation, bool assistant)
    {
        var removed = state.RemovedMoments.SingleOrDefault(r => r.Id == operation.RemovedMomentId) ?? throw new EditorException("REMOVED_MOMENT_MISSING", "That removed moment does not exist.");
        var clip = removed.Clip with { TimelineStartFrame = operation.StartFrame ?? removed.Clip.TimelineStartFrame, TrackId = operation.TrackId ?? removed.Clip.TrackId };
        Unlocked(state, clip.TrackId);
        LinkedAudioUnlocked(state, clip, clip.Audio?.Enabled == true);
        CheckExcluded(original, clip, assistant);
        // This check follows the exclusion check, so an assistant restoring excluded material gets
        // EXCLUDED_RANGE first.
        if (state.Clips.Any(c => c.Id == clip.Id)) Fail("ALREADY_RESTORED", "That occurrence is already on the timeline.");
        return state with { Clips = [.. state.Clips, clip], RemovedMoments = [.. state.RemovedMoments.Where(r => r.Id != removed.Id)] };
    }

    /// <summary>
    /// Writes a review by its Id, replacing any existing one with that Id, and appends a history
    /// entry. A new review from an assistant is not restricted. For an existing review, the
    /// assistant may only tighten it: add Protected, clear TrimAllowed, or set Exclude, never
    /// reverse these.
    /// </summary>
    private static ProjectSnapshot Review(ProjectSnapshot state, ReviewAnnotation annotation, bool assistant)
    {
        var current = state.Annotations.SingleOrDefault(a => a.Id == annotation.Id);
        if (current is not null && current.ClipId != annotation.ClipId) Fail("ANNOTATION_IDENTITY", "A review identity cannot be moved to a different moment.");
        if (assistant && current is not null && ((current.Protected && !annotation.Protected) || (!current.TrimAllowed && annotation.TrimAllowed) || (current.Decision == ReviewDecision.Exclude && annotation.Decision != ReviewDecision.Exclude)))
            Fail("USER_OVERRIDE_REQUIRED", "An assistant cannot relax a protection or exclusion.");
        // No step changes Revision, so within a batch this always equals original.Revision + 1.
        var stored = annotation with { RevisionContext = state.Revision + 1 };
        return state with { Annotations = [.. state.Annotations.Where(a => a.Id != annotation.Id), stored],
            AnnotationHistory = [.. state.AnnotationHistory, new AnnotationChange(stored, state.Revision + 1, DateTimeOffset.UtcNow)] };
    }

    private static ProjectSnapshot Track(ProjectSnapshot state, EditorTrack track, bool assistant)
    {
        var original = state.Tracks.SingleOrDefault(t => t.Id == track.Id) ?? throw new EditorException("TRACK_MISSING", "That track does not exist.");
        // The whole track record is replaced. Record equality lets an assistant resend a locked
        // track unchanged, but it cannot alter or unlock that track.
        if (assistant && original.Locked && original != track) Fail("TRACK_LOCKED", "The assistant cannot modify a locked track.");
        return state with { Tracks = [.. state.Tracks.Select(t => t.Id == track.Id ? track : t)] };
    }

    /// <summary>
    /// Style is open to assistants. The linked-audio check uses the requested Enabled value, while
    /// the protection check uses the clip's current source range.
    /// </summary>
    private static ProjectSnapshot Style(ProjectSnapshot state, SetClipStyle operation)
    {
        var clip = Editable(state, operation.ClipId);
        LinkedAudioUnlocked(state, clip, operation.Audio.Enabled);
        if (state.Annotations.Any(a => a.ClipId == clip.Id && a.Protected) || state.Protections.Any(p => p.SourceId == clip.SourceId && Overlap(p.InFrame, p.OutFrameExclusive, clip.SourceInFrame, clip.SourceOutFrameExclusive)))
            Fail("PROTECTED_MOMENT", "This moment is protected. Changing its appearance or sound requires an explicit protection change first.");
        return Replace(state, clip with { Appearance = operation.Appearance, Audio = operation.Audio });
    }

    /// <summary>
    /// Anyone, including an assistant, may add a protection; its interval is checked by Validate at
    /// the end of the batch.
    /// </summary>
    private static ProjectSnapshot Protect(ProjectSnapshot state, SourceProtection protection)
    {
        if (state.Protections.Any(p => p.Id == protection.Id)) Fail("DUPLICATE_ID", "That protection identity already exists.");
        return state with { Protections = [..state.Protections, protection] };
    }

    private static ProjectSnapshot Unprotect(ProjectSnapshot state, Guid id, bool assistant)
    {
        if (assistant) Fail("USER_OVERRIDE_REQUIRED", "Only the user can remove a hard protection.");
        if (!state.Protections.Any(p => p.Id == id)) Fail("PROTECTION_MISSING", "That protection does not exist.");
        return state with { Protections = [.. state.Protections.Where(p => p.Id != id)] };
    }

    /// <summary>
    /// Writes a cue by its Id, replacing any existing one. A new cue is unrestricted. An assistant
    /// may resend a locked cue unchanged, and may move an unlocked cue only when no Hard binding
    /// uses it.
    /// </summary>
    private static ProjectSnapshot Cue(ProjectSnapshot state, MusicCue cue, bool assistant)
    {
        var current = state.Cues.SingleOrDefault(c => c.Id == cue.Id);
        if (assistant && current is not null && current.Locked && current != cue) Fail("CUE_LOCKED", "Only the user can change a locked cue.");
        if (assistant && current is not null && current.Frame != cue.Frame && state.CueBindings.Any(b => b.CueId == cue.Id && b.Strength == CueStrength.Hard))
            Fail("USER_OVERRIDE_REQUIRED", "Only the user can move a cue used by a hard binding, even when its marker is not locked. Preserve the entrance instead.");
        return state with { Cues = [.. state.Cues.Where(c => c.Id != cue.Id), cue] };
    }

    /// <summary>
    /// Writes a binding by its Id, replacing any existing one. An assistant may only leave an
    /// existing Hard binding exactly as it is.
    /// </summary>
    private static ProjectSnapshot BindCue(ProjectSnapshot state, CueBinding binding, bool assistant)
    {
        var current = state.CueBindings.SingleOrDefault(b => b.Id == binding.Id);
        if (assistant && current is not null && current.Strength == CueStrength.Hard && current != binding) Fail("USER_OVERRIDE_REQUIRED", "Only the user can change an existing hard cue binding. Propose edits that preserve it.");
        return state with { CueBindings = [..state.CueBindings.Where(b => b.Id != binding.Id), binding] };
    }

    private static ProjectSnapshot UnbindCue(ProjectSnapshot state, Guid id, bool assistant)
    {
        var binding = state.CueBindings.SingleOrDefault(b => b.Id == id) ?? throw new EditorException("CUE_BINDING_MISSING", "That cue binding does not exist.");
        if (assistant && binding.Strength == CueStrength.Hard) Fail("USER_OVERRIDE_REQUIRED", "Only the user can remove a hard cue binding.");
        return state with { CueBindings = [.. state.CueBindings.Where(b => b.Id != id)] };
    }

    /// <summary>
    /// Exclusions come only from the pre-batch snapshot, so an Exclude review added earlier in the
    /// same batch does not block later steps here. An excluded clip is looked up both on the
    /// timeline and among removed moments, and any source-range overlap on the same source fails.
    /// </summary>
    private static void CheckExcluded(ProjectSnapshot original, EditorClip clip, bool assistant)
    {
        if (!assistant) return;
        foreach (var annotation in original.Annotations.Where(a => a.Decision == ReviewDecision.Exclude))
        {
            var old = original.Clips.FirstOrDefault(c => c.Id == annotation.ClipId) ?? original.RemovedMoments.FirstOrDefault(r => r.Clip.Id == annotation.ClipId)?.Clip;
            if (old is not null && old.SourceId == clip.SourceId && Overlap(clip.SourceInFrame, clip.SourceOutFrameExclusive, old.SourceInFrame, old.SourceOutFrameExclusive))
                Fail("EXCLUDED_RANGE", "This source interval was excluded by the user.");
        }
    }

    /// <summary>
    /// The part of each protection that falls inside the old range must stay inside the new range,
    /// and the speed must stay unchanged. For example, source 0–100 moving from 100 to 50 timeline
    /// frames gives 100 × 100 ≠ 100 × 50, so it fails.
    /// </summary>
    private static void PreserveProtections(ProjectSnapshot state, EditorClip before, EditorClip after)
    {
        foreach (var p in state.Protections.Where(p => p.SourceId == before.SourceId))
        {
            var start = Math.Max(p.InFrame, before.SourceInFrame);
            var end = Math.Min(p.OutFrameExclusive, before.SourceOutFrameExclusive);
            if (start < end && (after.SourceInFrame > start || after.SourceOutFrameExclusive < end)) Fail("PROTECTED_MOMENT", "The trim would lose protected source frames.");
            // A retime preserves containment while stretching its source. The
            // protected interval then plays at a different speed; require an
            // explicit protection change first.
            if (start < end && ((decimal)(after.SourceOutFrameExclusive - after.SourceInFrame) * before.TimelineDurationFrames) != (decimal)(before.SourceOutFrameExclusive - before.SourceInFrame) * after.TimelineDurationFrames)
                Fail("PROTECTED_MOMENT", "Retiming this protected gesture requires an explicit protection change first.");
        }
    }

    /// <summary>
    /// Half-open ranges: [0, 10) and [10, 20) do not overlap.
    /// </summary>
    private static bool Overlap(long a, long b, long c, long d) => a < d && c < b;
    private static ProjectSnapshot Replace(ProjectSnapshot state, EditorClip clip) => state with { Clips = [.. state.Clips.Select(c => c.Id == clip.Id ? clip : c)] };
    /// <summary>
    /// Finds the clip, then applies the lock checks for its own track and for linked audio using
    /// its current Enabled value.
    /// </summary>
    private static EditorClip Editable(ProjectSnapshot state, Guid id) { var clip = state.Clips.SingleOrDefault(c => c.Id == id) ?? throw new EditorException("CLIP_MISSING", "That clip occurrence no longer exists."); Unlocked(state, clip.TrackId); LinkedAudioUnlocked(state, clip, clip.Audio?.Enabled == true); return clip; }

    /// <summary>
    /// Only the first SourceAudio track found is consulted. The check applies only to Video sources
    /// with audio enabled.
    /// </summary>
    private static void LinkedAudioUnlocked(ProjectSnapshot state, EditorClip clip, bool enabled)
    {
        // Source picture and source sound travel together. Linked-audio intent
        // must not mutate a track the user has protected with its source clip.
        if (enabled && state.Sources.FirstOrDefault(source => source.Id == clip.SourceId)?.Kind == SourceKind.Video && state.Tracks.FirstOrDefault(track => track.Kind == TrackKind.SourceAudio)?.Locked == true)
            Fail("TRACK_LOCKED", "Unlock linked source audio before editing this moment.");
    }
    private static void Unlocked(ProjectSnapshot state, Guid id) { var track = state.Tracks.SingleOrDefault(t => t.Id == id) ?? throw new EditorException("TRACK_MISSING", "That track does not exist."); if (track.Locked) Fail("TRACK_LOCKED", $"The {track.Name} track is locked. Unlock it explicitly before editing."); }
    /// <summary>
    /// NaN and infinities fail, and both bounds are inclusive.
    /// </summary>
    private static bool Finite(double value, double low, double high) => double.IsFinite(value) && value >= low && value <= high;
    private static void Unique(IEnumerable<Guid> ids) { var set = new HashSet<Guid>(); foreach (var id in ids) { Id(id); if (!set.Add(id)) Fail("DUPLICATE_ID", "Stable identities must be unique."); } }
    private static void Id(Guid id) { if (id == Guid.Empty) Fail("INVALID_ID", "An identity cannot be empty."); }
    /// <summary>
    /// DoesNotReturn lets the compiler's flow analysis treat each call as the end of its path.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn] private static void Fail(string code, string message) => throw new EditorException(code, message);
}

/*
 * Plans how to lengthen one picture clip by a set number of frames without moving a later hard
 * clip-start cue entrance on the same track. The extra time is funded by trimming the tails of
 * chosen donor clips that lie between the two. Plan validates the request and the span, measures
 * each donor's safe whole-frame tail, and splits the extension across donors, first greedily and
 * then by a bounded exact search. It then builds trim and move operations and reports cue
 * constraints the result would break. Rejections come back as unavailable plans carrying a code
 * instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyvoDor.Editor.Core;

public static class CueTrimPlanner
{
    /// <summary>
    /// Returns a plan either way: an available one with operations, or an unavailable one with a
    /// code and reason, including for EditorException and OverflowException thrown while planning.
    /// </summary>
    public static CueTrimPlan Plan(ProjectSnapshot project, CueTrimPlanRequest request)
    {
        var warnings = new List<string>();
        var funded = 0L;
        var impacts = new List<DonorTrimImpact>();
        var moves = new List<PlannedClipMove>();

        // Reads funded, impacts, moves and warnings as they stand at the moment of return, so a
        // late rejection still reports partial progress. The unfunded figure is clamped at zero.
        CueTrimPlan Unavailable(string code, string reason) => new(project.Id, project.Revision, request, false, Math.Max(0, request.ExtraFrames), funded, Math.Max(0, request.ExtraFrames - funded), impacts.ToArray(), moves.ToArray(), Array.Empty<EditorOperation>(), warnings.Concat([reason]).ToArray(), code);

        try
        {
            EditorReducer.Validate(project);
            // Limits both frame counts to 1..1,000,000,000 and the donor list to 1..1000 entries
            // with no duplicate ids.
            if (request.ExtraFrames is < 1 or > 1_000_000_000 || request.MinimumDonorFrames is < 1 or > 1_000_000_000 || request.DonorClipIds is null || request.DonorClipIds.Length is < 1 or > 1000 || request.DonorClipIds.Distinct().Count() != request.DonorClipIds.Length)
            {
                return Unavailable("INVALID_DONOR_REQUEST", "Choose a positive extension and explicit unique donor occurrences with a positive minimum duration.");
            }

            var target = project.Clips.SingleOrDefault(c => c.Id == request.ClipId) ?? throw new EditorException("CLIP_MISSING", "The clip to extend is no longer on the timeline.");
            var binding = project.CueBindings.SingleOrDefault(b => b.Id == request.BoundaryBindingId) ?? throw new EditorException("CUE_BINDING_MISSING", "Choose the hard entrance binding that must remain fixed.");
            if (binding.Strength != CueStrength.Hard || binding.Anchor != CueAnchor.ClipStart)
            {
                return Unavailable("UNSUPPORTED_DONOR_BOUNDARY", "This planner funds extensions before a hard clip-start entrance. Other anchor types remain enforced but require an explicit plan.");
            }

            var boundary = project.Clips.Single(c => c.Id == binding.ClipId);
            // The boundary must start strictly after the target on the same track, and that track
            // must be a video track.
            if (project.Tracks.Single(t => t.Id == target.TrackId).Kind != TrackKind.Video || boundary.TrackId != target.TrackId || boundary.TimelineStartFrame <= target.TimelineStartFrame)
            {
                return Unavailable("UNSUPPORTED_DONOR_SPAN", "The extension and later fixed entrance must be on the same picture track.");
            }

            // Collects every clip on the track whose start lies from the target's start through
            // the boundary's start, inclusive. It always contains the target, but another clip
            // starting on the same frame would make the first-element check below fail.
            var chain = project.Clips
                .Where(c => c.TrackId == target.TrackId && c.TimelineStartFrame >= target.TimelineStartFrame && c.TimelineStartFrame <= boundary.TimelineStartFrame)
                .OrderBy(c => c.TimelineStartFrame)
                .ToArray();
            // In the Skip(1) sequence, index i points at the previous chain element, so this
            // rejects any gap or overlap between neighbours.
            if (chain.Length > 999 || chain[0].Id != target.Id || chain[^1].Id != boundary.Id || chain.Any(c => (c.Appearance?.DissolveInFrames ?? 0) != 0) || chain.Skip(1).Where((c, i) => chain[i].TimelineEndFrame != c.TimelineStartFrame).Any())
            {
                return Unavailable("UNSUPPORTED_DONOR_SPAN", "This safe planner needs contiguous cuts without gaps or dissolves. It will not silently rebuild transitions or more than 999 occurrences.");
            }
            var donorIds = request.DonorClipIds.ToHashSet();
            // Only the clips strictly between target and boundary can donate. They keep timeline
            // order, which fixes both greedy priority and move order.
            var candidates = chain.Skip(1).SkipLast(1).ToArray();
            if (donorIds.Contains(target.Id) || donorIds.Contains(boundary.Id) || donorIds.Any(id => candidates.All(c => c.Id != id)))
            {
                return Unavailable("INVALID_DONOR_SELECTION", "Donors must be explicit occurrences between the extension and fixed entrance, excluding those two clips.");
            }

            var source = project.Sources.Single(s => s.Id == target.SourceId);
            // Throws SUBFRAME_DONOR_TRIM when the extension does not map to whole source frames.
            // That is caught below and reported as unavailable.
            var sourceFrames = SourceFramesForDuration(target, request.ExtraFrames, source.Kind);
            // Written as a subtraction so that out + needed > duration is tested without adding to
            // a possibly large value.
            if (target.SourceOutFrameExclusive > source.DurationFrames - sourceFrames)
            {
                return Unavailable("SOURCE_HANDLE_UNAVAILABLE", "The requested extension runs past the actual source. No padding, retiming or substitution will be invented.");
            }

            var capacities = new List<(EditorClip Clip, long Frames, long Grain)>();
            foreach (var donor in candidates.Where(c => donorIds.Contains(c.Id)))
            {
                // A donor is skipped if any of its annotations forbids trimming, protects it or
                // excludes it, or if any hard cue binding sits on it.
                if (project.Annotations.Where(a => a.ClipId == donor.Id).Any(a => !a.TrimAllowed || a.Protected || a.Decision == ReviewDecision.Exclude) || project.CueBindings.Any(b => b.ClipId == donor.Id && b.Strength == CueStrength.Hard))
                {
                    warnings.Add("Skipped ‘" + donor.Label + "’: protected, excluded, trimming disabled, or hard cue bound.");
                    continue;
                }
                // Any locked source-audio track blocks a donor whose audio is enabled, whichever
                // track that is.
                if (donor.Audio?.Enabled == true && project.Tracks.Any(t => t.Kind == TrackKind.SourceAudio && t.Locked))
                {
                    warnings.Add("Skipped ‘" + donor.Label + "’: linked source audio is locked.");
                    continue;
                }

                var sourceReference = project.Sources.Single(s => s.Id == donor.SourceId);
                // The tail may not cut below the minimum duration or into the longest picture or
                // audio fade.
                var removable = donor.TimelineDurationFrames - request.MinimumDonorFrames;
                var appearance = donor.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0);
                var donorAudio = donor.Audio ?? new ClipAudio(false, 1.0, 0, 0);
                var longestFade = Math.Max(Math.Max(appearance.FadeInFrames, appearance.FadeOutFrames), Math.Max(donorAudio.FadeInFrames, donorAudio.FadeOutFrames));
                removable = Math.Min(removable, donor.TimelineDurationFrames - longestFade);
                var sourceDuration = donor.SourceOutFrameExclusive - donor.SourceInFrame;
                // Grain is the smallest timeline step that maps to whole source frames. For
                // example, 10 timeline frames over 15 source frames gives gcd 5 and grain 2,
                // because 2 timeline frames equal 3 source frames. Images and titles use grain 1.
                var grain = sourceReference.Kind is SourceKind.Image or SourceKind.Title ? 1 : donor.TimelineDurationFrames / Gcd(sourceDuration, donor.TimelineDurationFrames);
                foreach (var protection in project.Protections.Where(p => p.SourceId == donor.SourceId && p.InFrame < donor.SourceOutFrameExclusive && p.OutFrameExclusive > donor.SourceInFrame))
                {
                    // Takes the source frames after the end of an overlapping protection, within
                    // the donor's range, scaled to timeline frames as a cap. Source 100–200 over
                    // 100 frames with protection 150–170 caps removal at 30. A protection reaching
                    // the out point caps it at 0.
                    var unavailableSource = donor.SourceOutFrameExclusive - Math.Min(protection.OutFrameExclusive, donor.SourceOutFrameExclusive);
                    removable = Math.Min(removable, (long)((decimal)unavailableSource * donor.TimelineDurationFrames / sourceDuration));
                }
                removable = Math.Max(0, Math.Min(removable, request.ExtraFrames));
                // Rounds down to a multiple of the grain. With grain 3, a capacity of 7 becomes 6.
                removable -= removable % grain;
                if (removable == 0)
                {
                    warnings.Add("‘" + donor.Label + "’ has no safe whole-frame tail available at its current speed.");
                    continue;
                }
                capacities.Add((donor, removable, grain));
            }

            var donations = new Dictionary<Guid, long>();
            foreach (var donor in capacities)
            {
                // Greedy pass in timeline order: each donor gives as much of the remainder as its
                // capacity and grain allow.
                var amount = Math.Min(donor.Frames, request.ExtraFrames - funded);
                amount -= amount % donor.Grain;
                if (amount > 0) { donations.Add(donor.Clip.Id, amount); funded += amount; }
            }

            // The greedy pass can stop short when grains leave awkward remainders, e.g. capacities
            // 4 (grain 2) and 3 (grain 3) for 5 frames: greedy takes 4 and cannot fund 1, while 2
            // and 3 succeed; the exact search retries all splits.
            if (funded != request.ExtraFrames && capacities.Count > 0)
            {
                // Suffix tables give the total capacity and the gcd of grains from each index
                // onward. The extra slot is 0, and Gcd(g, 0) is g, so the last entry seeds
                // correctly.
                var suffixCapacity = new long[capacities.Count + 1];
                var suffixGcd = new long[capacities.Count + 1];
                for (var index = capacities.Count - 1; index >= 0; index--)
                {
                    suffixCapacity[index] = checked(suffixCapacity[index + 1] + capacities[index].Frames);
                    suffixGcd[index] = Gcd(capacities[index].Grain, suffixGcd[index + 1]);
                }

                var allocation = new long[capacities.Count];
                // Memoises failed (index, remaining) states, since a state's outcome does not
                // depend on how it was reached.
                var visited = new HashSet<(int Index, long Remaining)>();
                var attempts = 0;
                var bounded = false;

                // Depth-first search over allocations. It tries the largest grain-aligned amount
                // first and steps down by grain, while the remaining donors must still be able to
                // cover what is left.
                bool Search(int index, long remaining)
                {
                    // Caps total calls at 100,000. Reaching the cap marks the search as bounded
                    // rather than proving that no split exists.
                    if (++attempts > 100_000) { bounded = true; return false; }
                    if (remaining == 0)
                    {
                        // Zeroes later slots that an earlier failed branch may have left filled,
                        // so the allocation read below is exact.
                        Array.Clear(allocation, index, allocation.Length - index);
                        return true;
                    }
                    // Prunes when donors are exhausted, when the rest cannot supply enough, or
                    // when the remainder is not a multiple of the gcd of the remaining grains.
                    if (index == capacities.Count || remaining > suffixCapacity[index] || remaining % suffixGcd[index] != 0 || !visited.Add((index, remaining))) return false;
                    var donor = capacities[index];
                    var maximum = Math.Min(donor.Frames, remaining);
                    maximum -= maximum % donor.Grain;
                    // The last donor must take the whole remainder exactly.
                    if (index == capacities.Count - 1)
                    {
                        if (remaining > maximum || remaining % donor.Grain != 0) return false;
                        allocation[index] = remaining;
                        return true;
                    }
                    // Anything above what later donors can hold must come from this donor. This is
                    // the lower bound of the loop.
                    var minimum = Math.Max(0, remaining - suffixCapacity[index + 1]);
                    for (var candidate = maximum; candidate >= minimum; candidate -= donor.Grain)
                    {
                        allocation[index] = candidate;
                        if (Search(index + 1, remaining - candidate)) return true;
                        if (bounded) return false; // An exhausted branch is not a proof of absence.
                    }
                    return false;
                }

                // A success replaces the greedy split entirely. A plain failure keeps the greedy
                // result and falls through to the shortfall check.
                if (Search(0, request.ExtraFrames))
                {
                    donations.Clear();
                    for (var index = 0; index < capacities.Count; index++) if (allocation[index] > 0) donations.Add(capacities[index].Clip.Id, allocation[index]);
                    funded = request.ExtraFrames;
                }
                else if (bounded)
                {
                    return Unavailable("DONOR_SEARCH_LIMIT", "The bounded whole-frame donor search reached its safety limit. Choose fewer donors or a smaller extension; no edit was generated.");
                }
            }

            // Impacts are recorded before the shortfall check, so an insufficient plan still lists
            // the donors it found. The removed source range is null for images and titles, which
            // consume no source frames.
            foreach (var donor in candidates.Where(c => donations.ContainsKey(c.Id)))
            {
                var removed = donations[donor.Id];
                var donorSource = project.Sources.Single(s => s.Id == donor.SourceId);
                var removedSourceFrames = SourceFramesForDuration(donor, removed, donorSource.Kind);
                impacts.Add(new(donor.Id, donor.SourceId, donor.Label, removed, donor.SourceInFrame, donor.SourceOutFrameExclusive, donor.SourceInFrame, donor.SourceOutFrameExclusive - removedSourceFrames, removedSourceFrames == 0 ? null : donor.SourceOutFrameExclusive - removedSourceFrames, removedSourceFrames == 0 ? null : donor.SourceOutFrameExclusive));
            }
            if (funded != request.ExtraFrames) return Unavailable("INSUFFICIENT_SAFE_DONORS", $"The extension needs {request.ExtraFrames} frames; selected safe donor tails supply {funded}. {request.ExtraFrames - funded} frames remain unfunded. Nothing will change.");

            // Extends the target by moving its source out point and duration together, leaving its
            // start unchanged.
            var operations = new List<EditorOperation> { new TrimClip(target.Id, target.SourceInFrame, target.SourceOutFrameExclusive + sourceFrames, target.TimelineDurationFrames + request.ExtraFrames, null) };
            // Clips after the target start shifted by the whole extension. Each donor absorbs its
            // own donation from its tail, so the shift falls to zero by the last donor. Example:
            // extension 5, A gives 2, B does not donate, C gives 3. A starts +5 and ends +3, B
            // moves +3, C starts +3 and ends where it did, and later clips stay put.
            var shift = request.ExtraFrames;
            foreach (var clip in candidates)
            {
                var newStart = checked(clip.TimelineStartFrame + shift);
                // A move is listed only when the start really changes. Donors carry their new
                // start inside the trim rather than as a separate move.
                if (newStart != clip.TimelineStartFrame) moves.Add(new(clip.Id, clip.Label, clip.TimelineStartFrame, newStart));
                if (donations.TryGetValue(clip.Id, out var removed))
                {
                    var donorSource = project.Sources.Single(s => s.Id == clip.SourceId);
                    operations.Add(new TrimClip(clip.Id, clip.SourceInFrame, clip.SourceOutFrameExclusive - SourceFramesForDuration(clip, removed, donorSource.Kind), clip.TimelineDurationFrames - removed, newStart));
                    shift -= removed;
                }
                else if (shift != 0) operations.Add(new MoveClip(clip.Id, clip.TrackId, newStart));
            }
            // Applies the operations to the snapshot and turns every unsatisfied cue constraint
            // into a warning without blocking the plan.
            foreach (var status in CueConstraints.Evaluate(EditorReducer.Apply(project, operations, true)).Where(s => !s.Satisfied)) warnings.Add(status.Message);
            return new(project.Id, project.Revision, request, true, request.ExtraFrames, funded, 0, impacts.ToArray(), moves.ToArray(), operations.ToArray(), warnings.ToArray(), null);
        }
        catch (EditorException exception) { return Unavailable(exception.Code, exception.Message); }
        catch (OverflowException) { return Unavailable("INVALID_DONOR_RANGE", "The requested extension exceeds the supported exact frame range."); }
    }

    /// <summary>
    /// Converts a timeline duration to source frames at the clip's current speed. Images and titles
    /// map to 0.
    /// </summary>
    private static long SourceFramesForDuration(EditorClip clip, long duration, SourceKind kind)
    {
        if (kind is SourceKind.Image or SourceKind.Title) return 0;
        // With 15 source frames over 10 timeline frames, 4 timeline frames map to 6 source frames.
        // 3 timeline frames map to 4.5, which throws.
        var mapped = (decimal)(clip.SourceOutFrameExclusive - clip.SourceInFrame) * duration / clip.TimelineDurationFrames;
        if (mapped != Decimal.Truncate(mapped)) throw new EditorException("SUBFRAME_DONOR_TRIM", "The requested duration maps between source frames at the current speed. Choose a whole-source-frame extension.");
        return (long)mapped;
    }

    /// <summary>
    /// Euclid's algorithm. Gcd(x, 0) returns x, which the suffix table relies on.
    /// </summary>
    private static long Gcd(long a, long b) { while (b != 0) (a, b) = (b, a % b); return a; }
}

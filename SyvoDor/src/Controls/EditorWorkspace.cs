/*
 * Turns proposed editor operations into readable sentences, renders before and after previews of
 * the selected proposal, and applies or rejects it. It also starts and cancels automatic previews.
 * The comparison handlers share `_comparisonGeneration`, the `_beforeComparisons` and
 * `_afterComparisons` hash sets and the `_comparisonWindows` cache, and a scope change resets all
 * of them. A proposal can be applied only after both its before and after previews have rendered
 * under the current generation.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.Storage.Pickers;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using Windows.Storage;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace
{
    /// <summary>
    /// Picks a sentence by operation type with a pattern switch, and any type not listed falls
    /// through to a generic line naming the type.
    /// </summary>
    private string DescribeOperation(EditorOperation operation)
    {
        // Looks up the clip label in the current project, and returns "Selected moment" when there
        // is no project, no clip with that id, or the label is null or empty.
        string Clip(Guid id) => _project?.Clips.FirstOrDefault(clip => clip.Id == id)?.Label is { Length: > 0 } label
            ? label
            : "Selected moment";
        return operation switch
        {
            AddClip clip => $"Add “{clip.Clip.Label}” at {Time(clip.Clip.TimelineStartFrame)}, length {Time(clip.Clip.TimelineDurationFrames)}.",
            TrimClip trim => $"Adjust “{Clip(trim.ClipId)}” to source frames {trim.InFrame}–{trim.OutFrameExclusive}; timeline length {(trim.DurationFrames.HasValue ? Time(trim.DurationFrames.Value) : "keeps its current speed")}.",
            MoveClip move => $"Move “{Clip(move.ClipId)}” to {_project?.Tracks.FirstOrDefault(track => track.Id == move.TrackId)?.Name} at {Time(move.StartFrame)}.",
            RemoveClip remove => "Remove “" + Clip(remove.ClipId) + "” from the edit; retain it in Removed moments. Reason: " + remove.Reason,
            SplitClip split => $"Split “{Clip(split.ClipId)}” at {Time(split.AtTimelineFrame)}; preserve source identity and review history.",
            SetClipStyle style => $"Change “{Clip(style.ClipId)}”: {style.Appearance.Fit}, scale {style.Appearance.Scale:0.###}×, position {style.Appearance.PositionX:0.###}/{style.Appearance.PositionY:0.###}, rotation {style.Appearance.RotationDegrees:0.###}°, opacity {style.Appearance.Opacity:P0}; picture fades {style.Appearance.FadeInFrames}/{style.Appearance.FadeOutFrames} frames, dissolve {style.Appearance.DissolveInFrames} frames. Source audio {(style.Audio.Enabled ? "ON" : "OFF")}, gain {style.Audio.Gain:P0}, audio fades {style.Audio.FadeInFrames}/{style.Audio.FadeOutFrames} frames. " + DescribeCurveChange(style),
            SetTrack track => $"Track “{track.Track.Name}”: {(track.Track.Locked ? "locked" : "unlocked")}, {(track.Track.Visible ? "visible" : "hidden")}, {(track.Track.Muted ? "muted" : "unmuted")}, solo {(track.Track.Solo ? "ON" : "OFF")}.",
            SetReview review => $"Review “{Clip(review.Annotation.ClipId)}”: {review.Annotation.Decision}; trim allowed {review.Annotation.TrimAllowed}; extend desired {review.Annotation.ExtendDesired}; protected {review.Annotation.Protected}. Note: {review.Annotation.Notes}",
            SetCue cue => $"Cue “{cue.Cue.Label}” at {Time(cue.Cue.Frame)}, {(cue.Cue.Locked ? "locked" : "unlocked")}; origin {cue.Cue.Origin}, reported confidence {cue.Cue.Confidence:P0}.",
            SetCueBinding binding => $"Anchor “{Clip(binding.Binding.ClipId)}” to cue “{_project?.Cues.FirstOrDefault(cue => cue.Id == binding.Binding.CueId)?.Label ?? binding.Binding.CueId.ToString()}”: {binding.Binding.Anchor}, {binding.Binding.Strength}, offset {binding.Binding.OffsetFrames} frames, source action frame {binding.Binding.SourceFrame?.ToString() ?? "not used"}. Reason: {binding.Binding.Reason}",
            RemoveCueBinding => "Explicitly remove a cue binding; subsequent edits may change that alignment.",
            AddProtection protection => $"Protect source frames {protection.Protection.InFrame}–{protection.Protection.OutFrameExclusive}: {protection.Protection.Reason}",
            RestoreClip => "Restore a previously removed editing occurrence with its original source mapping.",
            _ => "Apply " + operation.GetType().Name + " (exact scope available in technical details)."
        };
    }

    /// <summary>
    /// Compares the clip's current opacity keys with the proposed ones, element by element. A
    /// missing project, clip or appearance counts as an empty curve.
    /// </summary>
    private string DescribeCurveChange(SetClipStyle operation)
    {
        OpacityKeyframe[] previous = _project?.Clips.FirstOrDefault(c => c.Id == operation.ClipId)?.Appearance?.OpacityKeyframes
            ?? [];
        OpacityKeyframe[] next = operation.Appearance.OpacityKeyframes;
        if (previous.SequenceEqual(next))
        {
            // When both curves are empty this returns an empty string, so nothing is appended to
            // the style sentence.
            return next.Length == 0 ? "" : $"Retains all {next.Length} source-frame opacity keys.";
        }

        // For example, 3 existing keys and none proposed gives "Removes the existing 3-key source
        // opacity curve."
        return next.Length == 0
            ? $"Removes the existing {previous.Length}-key source opacity curve."
            : "Replaces the source-frame opacity curve with: " +
              string.Join("; ", next.Select(key => $"frame {key.Frame}: {key.Opacity:P0}")) + ".";
    }

    private async void CompareBeforeClicked(object sender, RoutedEventArgs args) => await CompareProposalAsync(false);
    private async void CompareAfterClicked(object sender, RoutedEventArgs args) => await CompareProposalAsync(true);

    /// <summary>
    /// Returns early while `ComparisonRangeLabel` is still unset. Bumping the generation makes
    /// in-flight comparisons discard their results. Clearing both hash sets forces fresh before and
    /// after previews before apply.
    /// </summary>
    private void ComparisonScopeChanged(object sender, SelectionChangedEventArgs args)
    {
        if (ComparisonRangeLabel is null) return;
        _comparisonGeneration++;
        _beforeComparisons.Clear();
        _afterComparisons.Clear();
        _comparisonWindows.Clear();
        ComparisonRangeLabel.Text = "Both versions use the same pinned project-time window and music position. Whole project remains available for changes outside this passage.";
        UpdateProposalDetails();
    }

    /// <summary>
    /// Windows are cached per proposal hash and scope index, so the before and after previews of
    /// one proposal use the same frames.
    /// </summary>
    private ProjectFrameRange ComparisonWindow(ProposalPreview preview)
    {
        string key = preview.Proposal.Hash + ":" + ComparisonScope.SelectedIndex;
        if (_comparisonWindows.TryGetValue(key, out ProjectFrameRange? cached)) return cached;
        Rational rate = preview.Before.Settings.FrameRate;
        long projectSpan = Math.Max(preview.Before.DurationFrames, preview.After.DurationFrames);
        long baseSpan = Math.Max(1, rate.SecondsToFrames(4m));
        // Scope 1 centres a window of twice `baseSpan` on the playhead. If `SecondsToFrames(4)` is
        // 120, the playhead is at 50 and the project is 1000 frames, then start = 0 and end = 240.
        if (ComparisonScope.SelectedIndex == 1)
        {
            long start = Math.Max(0, Timeline.PlayheadFrame - baseSpan);
            long end = Math.Min(projectSpan, start + baseSpan * 2);
            // The clamps keep the range inside the project and at least one frame long. A
            // zero-length project yields 0–1.
            start = Math.Clamp(start, 0, Math.Max(0, projectSpan - 1));
            end = Math.Clamp(end, start + 1, Math.Max(start + 1, projectSpan));
            return _comparisonWindows[key] = new ProjectFrameRange(start, end);
        }

        // Focuses on the impact for the selected clip, otherwise on the impact whose start is
        // nearest the playhead.
        ProposalImpact? change = preview.Proposal.Impact.FirstOrDefault(item => item.ClipId == _selectedClip)
            ?? preview.Proposal.Impact.OrderBy(item => Math.Abs((item.BeforeStart ?? item.AfterStart ?? 0) - Timeline.PlayheadFrame)).FirstOrDefault();
        long first = change?.BeforeStart ?? change?.AfterStart ?? Timeline.PlayheadFrame;
        long second = change?.AfterStart ?? change?.BeforeStart ?? first;
        SetClipStyle? styled = preview.Proposal.Operations.OfType<SetClipStyle>()
            .LastOrDefault(operation => operation.ClipId == change?.ClipId);
        EditorClip? styledClip = preview.Before.Clips.FirstOrDefault(clip => clip.Id == change?.ClipId);
        // When the proposal changes the clip's opacity curve, focus moves to the earliest
        // non-opaque key inside the clip's source range.
        if (styled is not null && styledClip is not null)
        {
            OpacityKeyframe[] before = styledClip.Appearance?.OpacityKeyframes ?? [];
            OpacityKeyframe[] after = styled.Appearance.OpacityKeyframes;
            if (!before.SequenceEqual(after))
            {
                OpacityKeyframe? point = before.Concat(after)
                    .Where(point => point.Opacity != 1 && point.Frame >= styledClip.SourceInFrame && point.Frame < styledClip.SourceOutFrameExclusive)
                    .OrderBy(point => point.Frame)
                    .FirstOrDefault();
                if (point is not null)
                {
                    // Maps a source frame to timeline time proportionally. With source 100–300,
                    // timeline start 500 and duration 100, a key at frame 150 lands at 500 +
                    // round(50 × 100 / 200) = 525.
                    first = second = styledClip.TimelineStartFrame + (long)decimal.Round(
                        (decimal)(point.Frame - styledClip.SourceInFrame) * styledClip.TimelineDurationFrames /
                        (styledClip.SourceOutFrameExclusive - styledClip.SourceInFrame), 0, MidpointRounding.AwayFromZero);
                }
            }
        }
        // If the start is unchanged but the length differs, the window spans the two end points.
        // Start 200 with durations 100 and 60 gives 260 to 300.
        if (change is not null
            && change.BeforeStart == change.AfterStart
            && change.BeforeDuration != change.AfterDuration)
        {
            first = (change.BeforeStart ?? change.AfterStart ?? 0) +
                    Math.Min(change.BeforeDuration ?? 0, change.AfterDuration ?? 0);
            second = (change.BeforeStart ?? change.AfterStart ?? 0) +
                     Math.Max(change.BeforeDuration ?? 0, change.AfterDuration ?? 0);
        }
        // The span is ordered, capped at twice `baseSpan`, widened to at least one second, padded
        // by two seconds on each side, then clamped like the scope-1 case.
        if (second < first) (first, second) = (second, first);
        if (second - first > baseSpan * 2) second = first + baseSpan * 2;
        if (second == first) second = first + Math.Max(1, rate.SecondsToFrames(1m));
        long margin = rate.SecondsToFrames(2m);
        first = Math.Max(0, first - margin);
        second = Math.Min(projectSpan, second + margin);
        first = Math.Clamp(first, 0, Math.Max(0, projectSpan - 1));
        second = Math.Clamp(second, first + 1, Math.Max(first + 1, projectSpan));
        return _comparisonWindows[key] = new ProjectFrameRange(first, second);
    }

    private async Task CompareProposalAsync(bool after)
    {
        if (_engine is null || _proposalId is not { } id) return;
        try
        {
            // Captures the engine and generation, because the preview is computed off the UI
            // thread and either may change meanwhile.
            EditorEngine engine = _engine;
            long generation = _comparisonGeneration;
            ProposalPreview preview = await Task.Run(() => engine.PreviewProposal(id));
            // Drops the result if the engine was replaced or the scope changed during the await.
            if (!ReferenceEquals(engine, _engine) || generation != _comparisonGeneration) return;
            // Scope 2 means the whole project, so no window is passed to the renderer.
            ProjectFrameRange? window = ComparisonScope.SelectedIndex == 2 ? null : ComparisonWindow(preview);
            ComparisonRangeLabel.Text = window is not null
                ? $"Passage {Time(window.StartFrame)} – {Time(window.EndFrameExclusive)} · same music position in both versions. Other proposed changes remain listed above."
                : "Whole-project comparison · both complete versions.";
            // The checks are repeated after rendering, since that await can also outlast a scope
            // change. Only a successful, still-current render records the hash.
            if (await RenderPreviewAsync(false, after ? "PROPOSED EDIT · Not applied" : "BEFORE THE PROPOSAL",
                    after ? preview.After : preview.Before, window)
                && ReferenceEquals(engine, _engine) && generation == _comparisonGeneration)
            {
                (after ? _afterComparisons : _beforeComparisons).Add(preview.Proposal.Hash);
                ShowPlayerAndPlay();
            }
            // Runs whether or not the render succeeded, so the details reflect the current
            // comparison state.
            UpdateProposalDetails();
        }
        catch (Exception exception) { ShowFailure(exception); }
    }

    private async void ApplyProposalClicked(object sender, RoutedEventArgs args) => await ApplySelectedProposalAsync();

    /// <summary>
    /// Apply requires the selected proposal's hash in both comparison sets. Approval is tied to
    /// that same hash, and each apply gets a fresh unique id.
    /// </summary>
    private Task ApplySelectedProposalAsync() => RunAsync(async () =>
    {
        if (_engine is null || ProposalList.SelectedItem is not EditorProposalChoice choice) return;
        EditProposal proposal = choice.Status.Proposal;
        if (!_beforeComparisons.Contains(proposal.Hash) || !_afterComparisons.Contains(proposal.Hash))
        {
            Notice("Prepare both comparisons first so you can review exactly what will be applied.");
            return;
        }
        EditorEngine engine = _engine;
        await Task.Run(() =>
        {
            engine.ApproveProposal(proposal.Id, proposal.Hash, "User in SyvoDor");
            engine.ApplyProposal(proposal.Id, "native-apply-" + Guid.NewGuid().ToString("N"));
        });
        // The project is reloaded after apply so the view shows the engine's new state.
        await ReloadProjectAsync();
        Notice("Approved edit applied · One undo restores the previous cut.");
    });

    /// <summary>
    /// Rejection needs an engine and a current proposal id, then reloads the project to drop the
    /// suggestion.
    /// </summary>
    private async void RejectProposalClicked(object sender, RoutedEventArgs args)
    {
        if (_engine is null || _proposalId is not { } id) return;
        await RunAsync(async () =>
        {
            await Task.Run(() => _engine.RejectProposal(id, "Not wanted from this preview"));
            await ReloadProjectAsync();
            Notice("Suggestion rejected.");
        });
    }

    private async void ConnectAgentClicked(object sender, RoutedEventArgs args) => await EnsureAgentDisclosureAsync();

    /// <summary>
    /// Cancels a pending automatic preview. The render token is cancelled only when the current
    /// render is automatic and no export is running, so exports continue.
    /// </summary>
    private void CancelAutomaticPreview()
    {
        _automaticPreview?.Cancel();
        if (_automaticRender && !_exporting)
        {
            _renderCancellation?.Cancel();
        }
        _automaticRender = false;
    }

    /// <summary>
    /// Does nothing while verification suppresses previews, the workspace is inactive, no project
    /// is loaded, or an export runs. Otherwise it replaces any earlier preview with one linked to
    /// the editor lifetime.
    /// </summary>
    private void QueueAutomaticPreview()
    {
        if (_suppressAutomaticPreviewForVerification || !_active || _project is null || _exporting) return;
        CancelAutomaticPreview();
        CancellationTokenSource preview = CancellationTokenSource.CreateLinkedTokenSource(_editorLifetime.Token);
        _automaticPreview = preview;
        _automaticPreviewTask = PrepareAutomaticPreviewAsync(_project, preview);
    }

    /// <summary>
    /// Returns the only clip when the project can be played directly, and null otherwise. This
    /// requires one clip at frame 0 on a visible video track, and a video or image source with no
    /// rotation. The clip must have default appearance, no audio fades and gain of at most 1. A
    /// video's speed must be between 0.25 and 4, and no track may be soloed.
    /// </summary>
    private EditorClip? NativePreviewClip(ProjectSnapshot project)
    {
        if (project.Clips.Length != 1 || project.Tracks.Any(t => t.Solo)) return null;
        EditorClip clip = project.Clips[0];
        SourceReference source = project.Sources.First(s => s.Id == clip.SourceId);
        EditorTrack track = project.Tracks.First(t => t.Id == clip.TrackId);
        // A missing appearance or audio setting counts as the default, which lets the equality
        // check below pass.
        ClipAppearance appearance = clip.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0);
        ClipAudio audio = clip.Audio ?? new ClipAudio(false, 1, 0, 0);
        if (clip.TimelineStartFrame != 0 || track.Kind != TrackKind.Video || !track.Visible
            || source.Kind is not (SourceKind.Video or SourceKind.Image)
            || source.RotationDegrees != 0
            || appearance != new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0)
            || audio.FadeInFrames != 0 || audio.FadeOutFrames != 0 || audio.Gain > 1
            || source.Kind == SourceKind.Video && (clip.Speed.Value < 0.25 || clip.Speed.Value > 4))
        {
            return null;
        }
        return clip;
    }
}

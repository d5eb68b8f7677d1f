/*
 * Adds a title clip from a dialog, and defines display wrappers that turn project items into list
 * text. The title handler builds a text source and a clip at the playhead, then commits both in
 * one call. Each choice record keeps the wrapped project item and returns a built label from
 * ToString, so a list that shows items by ToString shows that label. Labels fall back from the
 * clip's own label to the source's display name to "Moment". The review row gathers a clip's
 * source and annotation into formatted fields and a media item.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SyvoDor.Editor;
using SyvoDor.Editor.Core;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace
{
    /// <summary>
    /// Does nothing without an open project, and adds nothing when the dialog is cancelled or the
    /// text is blank.
    /// </summary>
    private async void AddTitleButton_Click(object sender, RoutedEventArgs e)
    {
        if (_project is null) return;
        var box = new TextBox { Header = "Title text", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MaxLength = 1000, MinWidth = 260 };
        var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = "Add a title", Content = box, PrimaryButtonText = "Add to Video 2", CloseButtonText = "Cancel" };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || string.IsNullOrWhiteSpace(box.Text)) return;
        // The display name uses only the first line of the text, so "Hello\r\nWorld" is named
        // "Title · Hello", while the full text is kept in the source.
        var source = new SourceReference(Guid.NewGuid(), "Title · " + box.Text.Split('\r', '\n')[0], SourceKind.Title, "", "", 1, null, null, 0, box.Text, false);
        // Last() throws if the project has no video track; the clip goes on the last one, above
        // the picture.
        var track = _project.Tracks.Where(item => item.Kind is TrackKind.Video).Last();
        // The source is added before the clip because the clip refers to it by source.Id; both go
        // in one commit. The clip starts at the playhead and runs three seconds, converted to
        // frames at the project's frame rate.
        await CommitAsync(new EditorOperation[] { new AddSource(source), new AddClip(new EditorClip(Guid.NewGuid(), source.Id, track.Id, 0, 1, Timeline.PlayheadFrame, _project.Settings.FrameRate.SecondsToFrames(3m), "Title", null, new ClipAudio(false, 1, 0, 0), null)) }, null);
    }
}

public sealed record EditorProposalChoice(ProposalStatus Status)
{
    /// <summary>
    /// Rationales longer than 90 characters are cut to their first 90 and get "…"; one of exactly
    /// 90 is shown whole.
    /// </summary>
    public string Summary => Status.Status + " · " + (Status.Proposal.Rationale.Length > 90 ? Status.Proposal.Rationale[..90] + "…" : Status.Proposal.Rationale);
}

public sealed record EditorRemovedChoice(RemovedMoment Moment, string Label)
{
    /// <summary>
    /// The label is the clip's label if non-empty, else the matching source's display name, else
    /// "Moment", followed by the removed clip's duration and the reason.
    /// </summary>
    public EditorRemovedChoice(RemovedMoment moment, ProjectSnapshot project)
        : this(moment, (moment.Clip.Label is { Length: > 0 } label ? label : project.Sources.FirstOrDefault(source => source.Id == moment.Clip.SourceId)?.DisplayName ?? "Moment")
            + " · " + EditorWorkspace.Clock(project.Settings.FrameRate, moment.Clip.TimelineDurationFrames) + " · " + moment.Reason) { }

    public override string ToString() => Label;
}

public sealed record EditorCueChoice(MusicCue Cue, string Label)
{
    /// <summary>
    /// " · locked" is appended only for locked cues; the clock shows the cue's frame.
    /// </summary>
    public EditorCueChoice(MusicCue cue, ProjectSnapshot project)
        : this(cue, cue.Label + " · " + EditorWorkspace.Clock(project.Settings.FrameRate, cue.Frame) + (cue.Locked ? " · locked" : "")) { }

    public override string ToString() => Label;
}

public sealed record EditorBindingChoice(CueBinding Binding, string Label)
{
    /// <summary>
    /// Names the moment and the cue it is held to, with how it is held.
    /// </summary>
    public EditorBindingChoice(CueBinding binding, ProjectSnapshot project)
        : this(binding, (project.Clips.FirstOrDefault(clip => clip.Id == binding.ClipId)?.Label is { Length: > 0 } label ? label : "Moment")
            + " → " + (project.Cues.FirstOrDefault(cue => cue.Id == binding.CueId)?.Label ?? "missing cue")
            + " · " + binding.Anchor + " · " + binding.Strength) { }

    public override string ToString() => Label;
}

public sealed record EditorDonorChoice(EditorClip Clip, string Label)
{
    /// <summary>
    /// Unlike the removed-moment label, this one shows where the clip starts on the timeline rather
    /// than how long it runs.
    /// </summary>
    public EditorDonorChoice(EditorClip clip, ProjectSnapshot project)
        : this(clip, (clip.Label is { Length: > 0 } label ? label : project.Sources.FirstOrDefault(source => source.Id == clip.SourceId)?.DisplayName ?? "Moment")
            + " · " + EditorWorkspace.Clock(project.Settings.FrameRate, clip.TimelineStartFrame)) { }

    public override string ToString() => Label;
}

public sealed record EditorCheckpointChoice(NamedCheckpoint Checkpoint)
{
    /// <summary>
    /// The creation time is shown in local time with the current culture's short "g" date and time
    /// pattern.
    /// </summary>
    public override string ToString() => Checkpoint.Name + " · Revision " + Checkpoint.Revision + " · " + Checkpoint.CreatedAt.LocalDateTime.ToString("g");
}

public sealed record EditorRecentProject(string Path, string Name)
{
    /// <summary>
    /// Only the name is shown; the path is kept for opening the project.
    /// </summary>
    public override string ToString() => Name;
}

public sealed class EditorReviewRow
{
    public Guid Id { get; }
    public SyvoDor.Models.MediaItem Media { get; }
    public string Label { get; }
    public string Position { get; }
    public string Length { get; }
    public int DecisionIndex { get; }
    public string Notes { get; }

    /// <summary>
    /// One clip as the Review list shows it: its label (the source's name when it has none), where
    /// it sits and how long it runs, and its review decision and notes (unreviewed and empty
    /// until the user sets them).
    /// </summary>
    public EditorReviewRow(ProjectSnapshot project, EditorClip clip)
    {
        var source = project.Sources.FirstOrDefault(item => item.Id == clip.SourceId);
        var annotation = project.Annotations.FirstOrDefault(item => item.ClipId == clip.Id);
        Id = clip.Id;
        Label = clip.Label is { Length: > 0 } label ? label : source?.DisplayName ?? "Moment";
        Position = EditorWorkspace.Clock(project.Settings.FrameRate, clip.TimelineStartFrame);
        Length = EditorWorkspace.Clock(project.Settings.FrameRate, clip.TimelineDurationFrames);
        // The decision enum's numeric value becomes the index, so it depends on the order of
        // ReviewDecision's values.
        DecisionIndex = (int)(annotation?.Decision ?? ReviewDecision.Unreviewed);
        Notes = annotation?.Notes ?? "";
        // With no matching source, the hash and path are empty and Paths is an empty list. Any
        // kind other than Video, including titles, is reported as "Photo".
        Media = new SyvoDor.Models.MediaItem
        {
            Key = clip.SourceId.ToString(), Hash = source?.Sha256 ?? "", Name = Label, Path = source?.LocalPath ?? "",
            Paths = source is null ? [] : [source.LocalPath],
            MediaType = source?.Kind == SourceKind.Video ? "Video" : "Photo"
        };
    }
}

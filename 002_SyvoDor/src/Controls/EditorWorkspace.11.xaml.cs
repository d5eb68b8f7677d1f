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
    /// Opens a dialog for title text and, on confirm, adds a title source and a three-second clip
    /// at the playhead as one commit.
    /// </summary>
    private async void AddTitleButton_Click(object sender, RoutedEventArgs e)
    {
        if (_project is null) return;
        var box = new TextBox { Header = "Title text", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MaxLength = 1000, MinWidth = 260 };
        var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = "Add a title", Content = box, PrimaryButtonText = "Add to Video 2", CloseButtonText = "Cancel" };
        // Cancel, or text that is empty or only whitespace, adds nothing.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || string.IsNullOrWhiteSpace(box.Text)) return;
        // The display name uses only the first line of the text, so a multi-line title stays on
        // one line in lists.
        var source = new SourceReference(Guid.NewGuid(), "Title · " + box.Text.Split('\r', '\n')[0], SourceKind.Title, "", "", 1, null, null, 0, box.Text, false);
        // Last() throws if the project has no highlight video track; the clip goes on the last
        // such track.
        var track = _project.Tracks.Where(item => item.Kind is TrackKind.HighlightVideo).Last();
        // Source and clip are committed together so the clip never refers to a source that was not
        // added.
        await CommitAsync(new EditorOperation[] { new AddSource(source), new AddClip(new EditorClip(Guid.NewGuid(), source.Id, track.Id, 0, 1, Timeline.PlayheadFrame, _project.Settings.FrameRate.SecondsToFrames((decimal)3), "Title", null, new ClipAudio(false, 1, 0, 0), null)) }, null);
    }
}

public sealed record EditorProposalChoice(ProposalStatus Status)
{
    /// <summary>
    /// Rationales longer than 90 characters are cut to 90 and end in an ellipsis.
    /// </summary>
    public string Summary => Status.Status + " · " + (Status.Proposal.Rationale.Length > 90 ? Status.Proposal.Rationale[..90] + "…" : Status.Proposal.Rationale);
}

public sealed record EditorRemovedChoice(RemovedMoment Moment, string Label)
{
    public override string ToString() => Label;
}

public sealed record EditorCueChoice(MusicCue Cue, string Label)
{
    public override string ToString() => Label;
}

public sealed record EditorBindingChoice(CueBinding Binding, string Label)
{
    public override string ToString() => Label;
}

public sealed record EditorDonorChoice(EditorClip Clip, string Label)
{
    public override string ToString() => Label;
}

public sealed record EditorCheckpointChoice(NamedCheckpoint Checkpoint)
{
    public override string ToString() => Checkpoint.Name + " · Revision " + Checkpoint.Revision + " · " + Checkpoint.CreatedAt.LocalDateTime.ToString("g");
}

public sealed record EditorRecentProject(string Path, string Name)
{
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
}

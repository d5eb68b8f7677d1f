using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Connector.StatusEndpoint;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using SyvoDor.Services;
using Windows.Media.Playback;
using Windows.Storage;

namespace SyvoDor.Controls;

/// <summary>
/// What the preview player is doing, as the editor announces it.
/// </summary>
public enum PreviewState
{
    Empty,
    Ready,
    Buffering,
    Playing
}

/// <summary>
/// The members the workspace's handlers call beside those of its other files: proposal and progress
/// refresh, checkpoint restore, recovery, relink, removed moments, and the small preview helpers.
/// Each does its work through the editor libraries.
/// </summary>
public sealed partial class EditorWorkspace
{
    private PreviewState _renderedState;

    /// <summary>
    /// The media player raises its session events off the UI thread, so the state is taken on the
    /// UI thread: it is announced to screen readers on the player element, and the seek bar,
    /// timecode, timeline playhead and Play/Pause follow the player (UpdatePlaybackState).
    /// </summary>
    private void SetPreviewState(PreviewState state) => MarshalToUiThread(() =>
    {
        _renderedState = state;
        AutomationProperties.SetItemStatus(ProjectPlayer, state switch
        {
            PreviewState.Playing => "Playing",
            PreviewState.Buffering => "Loading",
            PreviewState.Ready => "Paused",
            _ => "No preview"
        });
        UpdatePlaybackState();
    });

    private void MarshalToUiThread(Action action)
    {
        if (DispatcherQueue.HasThreadAccess) action();
        else DispatcherQueue.TryEnqueue(() => action());
    }

    /// <summary>
    /// Follows the player: while it plays, the playback clock moves the playhead; once it pauses
    /// or ends, the clock stops and the position is read one last time.
    /// </summary>
    private void UpdatePlaybackState()
    {
        if (_player is null) return;
        if (_player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
        {
            CancelPausedFrame();
            EnsurePlaybackClock();
            _playbackClock!.Start();
        }
        else _playbackClock?.Stop();
        UpdatePlaybackPosition();
    }

    private void ReportPlaybackProblem(string message)
    {
        _nativePlaybackFailures++;
        PreviewLabel.Text = "Preview unavailable";
        Notice("This media couldn’t play in the preview: " + message, InfoBarSeverity.Warning);
    }

    private SourceReference SourceOf(EditorClip clip) => _project!.Sources.First(source => source.Id == clip.SourceId);

    private string CutDisplayName(EditorClip clip) => "TIMELINE · " + (clip.Label is { Length: > 0 } label ? label : SourceOf(clip).DisplayName);

    private static Uri ToUri(string path) => new(Path.GetFullPath(path));

    /// <summary>
    /// A new playback drops the loop of the previous one; the timeline shows no loop either.
    /// </summary>
    private void ResetLoopRange()
    {
        _loopStart = _loopEnd = -1;
        Timeline.SetLoopRange(0, 0);
    }

    /// <summary>
    /// After an edit that may move the selected clip, the inspector is filled from the new
    /// snapshot and the timeline scrolls to where the clip now is.
    /// </summary>
    private void UpdateSelectedClipPlacement()
    {
        SelectClip(_selectedClip);
        if (_selectedClip is { } id && _project?.Clips.Any(clip => clip.Id == id) == true) Timeline.RevealClip(id);
    }

    /// <summary>
    /// The frame of a binding's cue; -1 when the cue is gone, so no clip end lies before it.
    /// </summary>
    private static long CueFrame(ProjectSnapshot project, CueBinding binding) =>
        project.Cues.FirstOrDefault(cue => cue.Id == binding.CueId)?.Frame ?? -1;

    /// <summary>
    /// Shows the agent's proposals, newest first. The list is rebuilt only when a proposal or its
    /// status changed, so polling keeps the selection and what was already compared.
    /// </summary>
    private async Task RefreshProposalsAsync()
    {
        if (_engine is not { } engine) return;
        var statuses = await Task.Run(engine.ReadProposals);
        if (!ReferenceEquals(engine, _engine)) return;
        var signature = string.Join("|", statuses.Select(status => status.Proposal.Hash + ":" + status.Status));
        if (signature != _proposalSignature)
        {
            _proposalSignature = signature;
            var selected = _proposalId;
            var choices = statuses.OrderByDescending(status => status.Proposal.CreatedAt).Select(status => new EditorProposalChoice(status)).ToArray();
            ProposalList.ItemsSource = choices;
            ProposalList.SelectedItem = choices.FirstOrDefault(choice => choice.Status.Proposal.Id == selected);
        }
        UpdateProposalDetails();
        await RefreshAgentProgressAsync();
    }

    /// <summary>
    /// Shows the last progress the assigned agent reported through Status Endpoint for this
    /// project, read from the local outbox; nothing is fetched from the service.
    /// </summary>
    private async Task RefreshAgentProgressAsync()
    {
        if (!ManagedProgressProject) { AgentProgressText.Text = ""; return; }
        var id = _project!.Id;
        if (_progressReader is null || _progressReaderId != id)
        {
            _progressReader = new StatusEndpointPublisher(ProjectDirectory, id);
            _progressReaderId = id;
        }
        var reader = _progressReader;
        try
        {
            var delivery = await Task.Run(reader.ReadLocal);
            if (_project?.Id != id) return;
            AgentProgressText.Text = delivery.State == "Disabled"
                ? "Task progress reporting is off."
                : "Task progress · " + delivery.State
                  + (delivery.Summary is { Length: > 0 } summary ? " · " + summary : "")
                  + (delivery.UpdatedUtc is { } updated ? " · " + updated.LocalDateTime.ToString("g") : "");
        }
        catch (Exception exception)
        {
            InternalDiagnostics.Record("editor.agent-progress", exception);
            AgentProgressText.Text = "Task progress settings need attention.";
        }
    }

    /// <summary>
    /// Restores a named checkpoint as one new revision, so one Undo reverses it.
    /// </summary>
    private async Task RestoreCheckpointRevisionAsync(long baseRevision, EditorCheckpointChoice choice)
    {
        if (_engine is not { } engine) return;
        await Task.Run(() => engine.RestoreCheckpoint(baseRevision, choice.Checkpoint.Id, Guid.NewGuid().ToString("N")));
        await ReloadProjectAsync(true);
    }

    /// <summary>
    /// Runs inside RunAsync. The store restores only a verified backup and throws otherwise, so a
    /// failed recovery leaves the project file as it was.
    /// </summary>
    private async Task RecoverProjectFromBackupAsync(StorageFile file)
    {
        var store = new EditorProjectStore(file.Path);
        await Task.Run(store.RecoverBackup);
        await OpenProjectCoreAsync(file.Path);
        Notice("Project recovered from its verified backup.", InfoBarSeverity.Success);
    }

    /// <summary>
    /// Points a source at a moved original. The file must have the content recorded for the
    /// source, so a relink never swaps in different footage.
    /// </summary>
    private async void RelinkClicked(object sender, RoutedEventArgs args)
    {
        if (_project is null || SelectedClip is not { } clip) { Notice("Select a moment whose original has moved."); return; }
        var source = SourceOf(clip);
        var picker = new Windows.Storage.Pickers.FileOpenPicker();
        InitializePicker(picker);
        picker.FileTypeFilter.Add("*");
        var file = await picker.PickSingleFileAsync();
        if (file is null) return;
        await RunAsync(async () =>
        {
            var probe = await Media.ProbeAsync(file.Path, _editorLifetime.Token);
            if (!probe.Sha256.Equals(source.Sha256, StringComparison.OrdinalIgnoreCase))
                throw new EditorException("SOURCE_CHANGED", "This file is not the same original. Choose the file with identical content.");
            await CommitCoreAsync([new RelinkSource(source.Id, file.Path, source.Sha256)]);
            Notice("Original relinked. The edit is unchanged.");
        });
    }

    /// <summary>
    /// Removed moments stay in the project; restoring one puts it back with its original source
    /// mapping, as one undoable edit.
    /// </summary>
    private async void RemovedMomentsClicked(object sender, RoutedEventArgs args)
    {
        if (_project is not { } project) return;
        if (project.RemovedMoments.Length == 0)
        {
            Notice("No removed moments. A moment removed from the edit is kept here, ready to restore.");
            return;
        }
        var list = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single, MaxHeight = 300,
            ItemsSource = project.RemovedMoments.OrderByDescending(moment => moment.RemovedAt)
                .Select(moment => new EditorRemovedChoice(moment, project)).ToArray()
        };
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot, Title = "Removed moments", Content = list,
            PrimaryButtonText = "Restore selected", CloseButtonText = "Close"
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || list.SelectedItem is not EditorRemovedChoice choice) return;
        await CommitAsync([new RestoreClip(choice.Moment.Id)], project.Revision);
    }

    /// <summary>
    /// Saves the chosen FFmpeg folder as the project folder's media-engine.json, the file
    /// MediaEngineConfiguration.ReadOptions reads; the folder must hold both ffmpeg and ffprobe.
    /// </summary>
    private void SaveMediaEngineChoice(string folder) => MediaEngineConfiguration.Save(ProjectDirectory, folder);

    /// <summary>
    /// A project position as the lists show it, hh:mm:ss.fff.
    /// </summary>
    internal static string Clock(Rational rate, long frame) => FrameTime(rate, frame).ToString(@"hh\:mm\:ss\.fff");
}

/*
 * Tracks which assistant proposal is selected in the proposal list and refreshes the proposal
 * details pane from it. A change of selected proposal bumps a comparison counter and may cancel a
 * running preview render, then UpdateProposalDetails rebuilds the heading, impact summary and
 * operations JSON from the selection and the loaded project. Button availability depends on shared
 * state: the project revision, the proposal status, whether a preview is rendering, and whether
 * both before and after comparisons were recorded for the proposal hash.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Threading;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Connector.StatusEndpoint;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using System.Runtime.CompilerServices;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    Guid? _proposalId;
    /// <summary>
    /// Incremented each time the selected proposal id changes in ProposalSelectionChanged.
    /// </summary>
    long _comparisonGeneration;
    CancellationTokenSource? _automaticPreview;

    bool _suppressAutomaticPreviewForVerification;
    bool _automaticRender;

    private EditorClip? _directClip;
    private bool _directStill;
    private bool _stillPlaying;
    private bool _nativeMediaOpened;
    private long _stillStartFrame;

    private int _previewRenderCount;
    private int _nativePlaybackFailures;
    private long _contextVersion;
    private DispatcherTimer? _contextDelay;

    private CancellationTokenSource? _mediaPreparation;

    PaneLayout? _dragPaneOrigin;
    double _previewDragStart;
    double _previewDragAvailable;
    double _previewDragDelta;

    SourceReference? _frameSource;
    CancellationTokenSource? _pausedFrameCancellation;
    private MediaPlayer? _player;
    private MediaSource? _playerSource;
    private DispatcherTimer? _playbackClock;
    private CancellationTokenSource? _renderCancellation;
    private bool _sourcePlayback;
    private bool _seeking;
    private bool _exporting;
    private bool _previewRendering;
    private long _seekAfterOpen;
    private long _previewStartFrame;
    private long _previewEndFrame;
    private int _playbackVersion;
    private StatusEndpointPublisher? _progressReader;
    private Guid? _progressReaderId;
    private EditorEngine? _engine;
    private ProjectSnapshot? _project;
    private FfmpegMediaEngine? _media;
    private string? _projectPath;
    private Guid? _selectedClip;
    private bool _updating;
    private bool _active;
    private bool _working;
    private bool _polling;
    private string? _rootForVerification;

    private void ProposalSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Null when nothing is selected or the item is not an EditorProposalChoice, so clearing
        // the selection also counts as a change.
        var id = (ProposalList.SelectedItem as EditorProposalChoice)?.Status.Proposal.Id;
        if (_proposalId != id)
        {
            _comparisonGeneration++;

            // An export and the automatic timeline preview are left running on a selection change;
            // only a preview render for the old proposal is cancelled.
            if (_previewRendering && !_exporting && !_automaticRender)
            {
                _renderCancellation?.Cancel();
            }
        }

        // Stored and the details refreshed even when the id is unchanged.
        _proposalId = id;
        UpdateProposalDetails();
    }

    private void UpdateProposalDetails()
    {
        // With no selection or no loaded project, all five proposal buttons are disabled and the
        // text fields keep their previous content.
        if (ProposalList.SelectedItem is not EditorProposalChoice selected || _project is null)
        {
            ApplyProposalButton.IsEnabled = AdjustProposalButton.IsEnabled = RejectProposalButton.IsEnabled =
                CompareBeforeButton.IsEnabled =
                CompareAfterButton.IsEnabled = false;
            return;
        }
        var proposal = selected.Status.Proposal;
        // A proposal built on revision 4 while the project is at 6 is stale, and the heading reads
        // "Assistant used revision 4; project is now 6."
        var stale = proposal.BaseRevision != _project.Revision;
        // Only Pending and Approved proposals may be compared, applied or adjusted.
        var active = selected.Status.Status is "Pending" or "Approved";
        ProposalHeading.Text = stale
            ? $"Assistant used revision {proposal.BaseRevision}; project is now {_project.Revision}."
            : $"{selected.Status.Status} · Revision {proposal.BaseRevision}";
        ProposalRationale.Text = proposal.Rationale;
        var builder = new StringBuilder();
        foreach (var impact in proposal.Impact)
        {
            builder.AppendLine(impact.SourceName + " · " + impact.Label);
            // A null frame renders as "Removed / not present", so clips the proposal deletes or
            // adds still show a line.
            builder.AppendLine($"Position: {DisplayFrame(impact.BeforeStart)} → {DisplayFrame(impact.AfterStart)} · Length: {DisplayFrame(impact.BeforeDuration)} → {DisplayFrame(impact.AfterDuration)}");
            builder.AppendLine($"Source: [{impact.BeforeIn}, {impact.BeforeOut}) → [{impact.AfterIn}, {impact.AfterOut})");
            builder.AppendLine();
        }
        builder.AppendLine("Proposed actions:");
        foreach (var operation in proposal.Operations)
            builder.AppendLine("• " + DescribeOperation(operation));
        // Copies the shared options so indenting does not alter EditorAgentSession.Json; this JSON
        // goes to its own field, not the impact text.
        ProposalOperations.Text = JsonSerializer.Serialize(proposal.Operations, new JsonSerializerOptions(EditorAgentSession.Json) { WriteIndented = true });
        // The stale message wins over the comparison reminder, which appears only if either
        // comparison for this hash is missing.
        if (stale)
            builder.AppendLine("Nothing has been applied. Ask the assistant to read the current project and prepare a fresh proposal.");
        else if (!_beforeComparisons.Contains(proposal.Hash) || !_afterComparisons.Contains(proposal.Hash))
            builder.AppendLine("Prepare both playable comparisons before applying. Preparing a comparison does not alter your project.");
        ProposalImpact.Text = builder.ToString();
        // Comparisons stay disabled while a preview render runs, so a second one cannot start.
        var comparisonEnabled = !stale && active && !_previewRendering;

        CompareAfterButton.IsEnabled = CompareBeforeButton.IsEnabled = comparisonEnabled;


        // Applying requires both comparisons recorded under the proposal's hash, not just its id.
        ApplyProposalButton.IsEnabled = !stale && active && _beforeComparisons.Contains(proposal.Hash) && _afterComparisons.Contains(proposal.Hash);
        AdjustProposalButton.IsEnabled = !stale && active;
        // Reject stays available for stale proposals and every status except Applied.
        RejectProposalButton.IsEnabled = selected.Status.Status != "Applied";
    }

    /// <summary>
    /// For 48 this gives Time(48) followed by "(48f)".
    /// </summary>
    private string DisplayFrame(long? frame) =>
        frame is { } value ? $"{Time(value)} ({value}f)" : "Removed / not present";
}

/*
 * Binds the elements of the EditorWorkspace markup to this control by numeric connection id.
 * Connect receives one id and its element at a time, casts the element with the WinRT As<T>
 * projection, and either stores it in a named field, subscribes one of the page's event handlers,
 * or both. Two helpers keep repeated wiring in one place: OnClick attaches a click handler to any
 * ButtonBase, and WireDivider gives each of the three EditorDivider instances shared drag-start,
 * drag-complete and key handlers plus its own drag-delta handler. Several handlers are attached at
 * more than one id, so one action can be reached from more than one button. GetBindingConnector
 * returns null.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using WinRT;

namespace SyvoDor.Controls;

// Hand-copied XAML compiler output. A Windows build leaves this file out (SyvoDor.csproj): there the
// XAML compiler writes Connect from EditorWorkspace.xaml, whose event attributes and x:Names wire the
// page. The Linux build keeps it; its ids are not relied on.
public sealed partial class EditorWorkspace : UserControl, IComponentConnector
{
    /// <summary>
    /// Each call handles exactly one element, and the XAML runtime calls Connect repeatedly while
    /// the markup loads. Fields assigned here stay null until their id has been connected, so code
    /// that reads them must run after loading. Connecting the same id twice would subscribe its
    /// handlers twice, and one click would then run the handler twice.
    /// </summary>
    public void Connect(int connectionId, object target)
    {
        // Ids are not contiguous: 1, then 20 to 43, then 50 to 145. An id with no case does
        // nothing here, but the flag after the switch is still set.
        switch (connectionId)
        {
            case 1:
                // Id 1 is the UserControl itself. PreviewKeyDown is a tunnelling event, so
                // EditorKeyDown sees key presses before the focused child control can handle them.
                UserControl root = target.As<UserControl>();
                root.PreviewKeyDown += EditorKeyDown;
                // SizeChanged also fires on the first layout pass, so EditorResized runs once at
                // startup as well as on later resizes.
                root.SizeChanged += EditorResized;
                break;
            // As<T> requires the element at this id to have the named type. A different element
            // type makes the cast fail during loading.
            case 20: Landing = target.As<Grid>(); break;
            case 21: ProjectView = target.As<Grid>(); break;
            case 22: PreviewRow = target.As<RowDefinition>(); break;
            case 23: TimelineRow = target.As<RowDefinition>(); break;
            case 24: EditorNotice = target.As<InfoBar>(); break;
            case 25: InspectorSplit = target.As<SplitView>(); break;
            case 26:
                PreviewTimelineDivider = target.As<EditorDivider>();
                // The divider gets the shared start, complete and key handlers from WireDivider,
                // plus PreviewDividerDragged for its own drag deltas.
                WireDivider(PreviewTimelineDivider, PreviewDividerDragged);
                break;
            case 27:
                WorkingViews = target.As<Pivot>();
                WorkingViews.SelectionChanged += WorkingViewChanged;
                break;
            case 28:
                ProposalList = target.As<ListView>();
                ProposalList.SelectionChanged += ProposalSelectionChanged;
                break;
            case 29: ProposalHeading = target.As<TextBlock>(); break;
            case 30: ProposalRationale = target.As<TextBlock>(); break;
            case 31: AgentProgressText = target.As<TextBlock>(); break;
            // Only the click is wired here. The button is not kept in a field, so the rest of the
            // control cannot reach it by name.
            case 32: OnClick(target, EditTaskProgress_Click); break;
            case 33: ProposalImpact = target.As<TextBlock>(); break;
            case 34:
                ComparisonScope = target.As<ComboBox>();
                ComparisonScope.SelectionChanged += ComparisonScopeChanged;
                break;
            case 35: ComparisonRangeLabel = target.As<TextBlock>(); break;
            case 36:
                ApplyProposalButton = target.As<Button>();
                ApplyProposalButton.Click += ApplyProposalClicked;
                break;
            case 37:
                AdjustProposalButton = target.As<Button>();
                AdjustProposalButton.Click += AdjustProposal_Click;
                break;
            case 38:
                RejectProposalButton = target.As<Button>();
                RejectProposalButton.Click += RejectProposalClicked;
                break;
            // ConnectAgentClicked is attached here and again at id 132, so both buttons run the
            // same handler.
            case 39: OnClick(target, ConnectAgentClicked); break;
            case 40:
                CompareBeforeButton = target.As<Button>();
                CompareBeforeButton.Click += CompareBeforeClicked;
                break;
            case 41:
                CompareAfterButton = target.As<Button>();
                CompareAfterButton.Click += CompareAfterClicked;
                break;
            case 42: ProposalOperations = target.As<TextBox>(); break;
            case 43:
                ReviewList = target.As<ListView>();
                ReviewList.SelectionChanged += ReviewSelectionChanged;
                break;
            // Ids 50 and 51 subscribe without keeping a field, so their handlers reach the element
            // only through the sender argument.
            case 50: target.As<ComboBox>().SelectionChanged += DecisionChanged; break;
            // LostFocus fires once, when the box loses focus, not on each keystroke.
            case 51: target.As<TextBox>().LostFocus += NotesLostFocus; break;
            case 52: Timeline = target.As<EditorTimeline>(); break;
            case 53:
                InspectorDivider = target.As<EditorDivider>();
                WireDivider(InspectorDivider, InspectorDividerDragged);
                break;
            case 54: SelectionLabel = target.As<TextBlock>(); break;
            case 55: ClipProperties = target.As<StackPanel>(); break;
            case 56: SourceRangeLabel = target.As<TextBlock>(); break;
            case 57: OnClick(target, TrimClicked); break;
            case 58: DurationFrame = target.As<NumberBox>(); break;
            case 59: OnClick(target, DurationClicked); break;
            case 60: PositionFrame = target.As<NumberBox>(); break;
            case 61: TrackPicker = target.As<ComboBox>(); break;
            case 62: OnClick(target, MoveClicked); break;
            case 63: SpeedPicker = target.As<ComboBox>(); break;
            case 64: OnClick(target, SpeedClicked); break;
            case 65: FitPicker = target.As<ComboBox>(); break;
            // PreviewClicked is attached here and again at id 113, where the button is also kept
            // as BuildPreviewButton.
            case 66: SourceAudioCheck = target.As<CheckBox>(); break;
            case 67: GainValue = target.As<NumberBox>(); break;
            case 68: OnClick(target, StyleClicked); break;
            case 69: DissolveValue = target.As<NumberBox>(); break;
            case 70:
                DissolveButton = target.As<Button>();
                DissolveButton.Click += DissolveMoments_Click;
                break;
            case 71: OpacityCurveSummary = target.As<TextBlock>(); break;
            case 72: OnClick(target, ProtectClip_Click); break;
            case 73:
                BindCueButton = target.As<Button>();
                // AddFromLibraryClicked is attached at ids 109, 117, 120 and 141. Only id 120
                // keeps its button in a field.
                BindCueButton.Click += AnchorToCue_Click;
                break;
            case 74:
                PlanCueExtensionButton = target.As<Button>();
                PlanCueExtensionButton.Click += TrimWithCue_Click;
                // Checked and Unchecked share InspectorToggled, so the one handler runs on both
                // transitions. The routed event arguments alone do not say which transition
                // occurred.
                break;
            // ListView raises ItemClick only when IsItemClickEnabled is true, while
            // SelectionChanged follows selection. This list gets a handler for each.
            case 75: CueBindingSummary = target.As<TextBlock>(); break;
            // ImportMedia_Click is attached here and again at id 121.
            case 76: OnClick(target, ImportMedia_Click); break;
            case 77: OnClick(target, RemoveClicked); break;
            case 78: OnClick(target, RelinkClicked); break;
            case 79: FadeInValue = target.As<NumberBox>(); break;
            case 80: FadeOutValue = target.As<NumberBox>(); break;
            case 81: AudioFadeInValue = target.As<NumberBox>(); break;
            case 82: AudioFadeOutValue = target.As<NumberBox>(); break;
            case 83: ScaleValue = target.As<NumberBox>(); break;
            case 84: RotationValue = target.As<NumberBox>(); break;
            case 85: OpacityValue = target.As<NumberBox>(); break;
            case 86: OffsetXValue = target.As<NumberBox>(); break;
            case 87: OffsetYValue = target.As<NumberBox>(); break;
            case 88: InFrame = target.As<NumberBox>(); break;
            case 89: OutFrame = target.As<NumberBox>(); break;
            case 90: MediaColumn = target.As<ColumnDefinition>(); break;
            case 91: MediaRail = target.As<Grid>(); break;
            case 92:
                MediaDivider = target.As<EditorDivider>();
                WireDivider(MediaDivider, MediaDividerDragged);
                break;
            case 93:
                PreviewFrame = target.As<Grid>();
                PreviewFrame.SizeChanged += PreviewFrameResized;
                // Only ItemClick is wired, so selection changes in this list reach no handler;
                // only clicks reach RecentProjectClicked.
                break;
            case 94:
                SeekBar = target.As<Slider>();
                SeekBar.ValueChanged += SeekChanged;
                break;
            // Of ids 140 to 145, only this button is kept in a field. The others are wired through
            // OnClick.
            case 95: PreviewTransport = target.As<Grid>(); break;
            case 96: Timecode = target.As<TextBlock>(); break;
            case 97: OnClick(target, PreviewClicked); break;
            case 98: OnClick(target, PreviousFrameClicked); break;
            case 99:
                PlayButton = target.As<AppBarButton>();
                PlayButton.Click += PlayClicked;
                break;
            case 100: OnClick(target, NextFrameClicked); break;
            case 101: MediaPresentation = target.As<Grid>(); break;
            case 102: PreviewEmpty = target.As<StackPanel>(); break;
            case 103: RenderOverlay = target.As<StackPanel>(); break;
            case 104: RenderStatus = target.As<TextBlock>(); break;
            case 105: RenderProgressBar = target.As<ProgressBar>(); break;
            case 106: OnClick(target, CancelRenderClicked); break;
            case 107: PreviewEmptyTitle = target.As<TextBlock>(); break;
            case 108: PreviewEmptyHint = target.As<TextBlock>(); break;
            case 109: OnClick(target, AddFromLibraryClicked); break;
            case 110: ProjectPlayer = target.As<MediaPlayerElement>(); break;
            case 111: SourceImage = target.As<Image>(); break;
            case 112: PreviewLabel = target.As<TextBlock>(); break;
            case 113:
                BuildPreviewButton = target.As<Button>();
                BuildPreviewButton.Click += PreviewClicked;
                break;
            case 114:
                InspectorToggle = target.As<ToggleButton>();
                InspectorToggle.Checked += InspectorToggled;
                InspectorToggle.Unchecked += InspectorToggled;
                break;
            case 115:
                SourceList = target.As<ListView>();
                SourceList.SelectionChanged += SourceSelectionChanged;
                SourceList.ItemClick += SourceItemClicked;
                break;
            case 116: OnClick(target, AddSourceClipClicked); break;
            case 117: OnClick(target, AddFromLibraryClicked); break;
            case 118: EditorHeaderActions = target.As<CommandBar>(); break;
            case 119:
                FindClipsButton = target.As<AppBarButton>();
                FindClipsButton.Click += FindClipsClicked;
                break;
            case 120:
                AddFromLibraryButton = target.As<AppBarButton>();
                AddFromLibraryButton.Click += AddFromLibraryClicked;
                break;
            case 121: OnClick(target, ImportMedia_Click); break;
            case 122:
                UndoButton = target.As<AppBarButton>();
                UndoButton.Click += UndoClicked;
                break;
            case 123:
                RedoButton = target.As<AppBarButton>();
                RedoButton.Click += RedoClicked;
                break;
            case 124:
                ExportButton = target.As<AppBarButton>();
                ExportButton.Click += Export_Click;
                break;
            // NewProject_Click, OpenProject_Click, RecoverProject_Click, ImportPlan_Click and
            // FindClipsClicked each also serve a landing-page button further down.
            case 125: OnClick(target, NewProject_Click); break;
            case 126: OnClick(target, OpenProject_Click); break;
            case 127: OnClick(target, CheckpointClicked); break;
            // RemovedMomentsClicked and RemoveClicked at id 77 are separate handlers.
            case 128: OnClick(target, RemovedMomentsClicked); break;
            case 129: OnClick(target, RestoreCheckpoint_Click); break;
            case 130: OnClick(target, RecoverProject_Click); break;
            case 131: OnClick(target, ImportPlan_Click); break;
            case 132: OnClick(target, ConnectAgentClicked); break;
            case 133: OnClick(target, EditBrief_Click); break;
            case 134: OnClick(target, AddTitleButton_Click); break;
            case 135: OnClick(target, AddCue); break;
            case 136: OnClick(target, ConfigureLocalMedia_Click); break;
            case 137: ProjectName = target.As<TextBlock>(); break;
            case 138: SaveState = target.As<TextBlock>(); break;
            case 139:
                RecentProjects = target.As<ListView>();
                RecentProjects.ItemClick += RecentProjectClicked;
                break;
            case 140: OnClick(target, NewProject_Click); break;
            case 141: OnClick(target, AddFromLibraryClicked); break;
            case 142: OnClick(target, FindClipsClicked); break;
            case 143: OnClick(target, OpenProject_Click); break;
            case 144:
                ImportPlanLandingButton = target.As<Button>();
                ImportPlanLandingButton.Click += ImportPlan_Click;
                break;
            case 145: OnClick(target, RecoverProject_Click); break;
        }
        // The flag is set after the switch on every call, whatever the id. It turns true at the
        // first connected element, not after the last one.
        _contentLoaded = true;
    }

    /// <summary>
    /// The markup uses no x:Bind, so no element needs a binding connector; this is what the XAML
    /// compiler itself returns for such a page.
    /// </summary>
    public IComponentConnector? GetBindingConnector(int connectionId, object target) => null;

    /// <summary>
    /// Casting to ButtonBase rather than Button lets one helper serve any ButtonBase subclass, such
    /// as Button or AppBarButton. The method is static because it stores no field.
    /// </summary>
    private static void OnClick(object target, RoutedEventHandler handler) => target.As<ButtonBase>().Click += handler;

    /// <summary>
    /// Called for the three dividers at ids 26, 53 and 92. Only the DragDelta handler differs per
    /// divider. PaneResizeStarted, PaneResizeCompleted and PaneDividerKeyDown serve all three and
    /// receive the divider as the sender.
    /// </summary>
    private void WireDivider(EditorDivider divider, DragDeltaEventHandler dragged)
    {
        divider.DragStarted += PaneResizeStarted;
        divider.DragDelta += dragged;
        divider.DragCompleted += PaneResizeCompleted;
        // KeyDown bubbles, and it follows the root's tunnelling PreviewKeyDown. EditorKeyDown
        // therefore runs first for the same key press. If it marks the event handled, this handler
        // is not called.
        divider.KeyDown += PaneDividerKeyDown;
    }
}

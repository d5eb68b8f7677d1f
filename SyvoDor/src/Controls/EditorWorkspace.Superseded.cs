// Left out of the build (SyvoDor.csproj removes it from Compile): the earlier generation of
// EditorWorkspace handlers and helpers, kept unchanged. Each was written against members no
// library of this repository has (EditorEngine.AddTextBlock/SetReviewAnnotation/DetectMediaEngineAsync,
// AgentPathway, SettingsPage, EditorImportCoordinator/EditorImportJournal, ReviewMarkToolService,
// ProjectSnapshot.HarvestAsync/EnsureQualityPreviewAsync ...). The workspace wires, in their place,
// the version of the same job that works against 004/003/001; the comment above each member names it.
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace
{

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by AddTitleButton_Click (EditorWorkspace.ListItems.xaml.cs): a title is a SourceKind.Title source plus its clip.
    private async void TitleClicked(object sender, RoutedEventArgs args)
    {
        if (_project is null) return;
        try
        {
            // The dialog body is built in code: a hint listing the catalogued fonts and weights, a
            // font picker, and a multiline text box, stacked 8 pixels apart.
            var fields = new StackPanel { Spacing = 8 };
            fields.Children.Add(new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "Text is stored locally. Use first-party fonts only: " + string.Join(", ", TypographyCatalog.FirstPartyFonts) + ". Weights: " + string.Join(", ", TypographyCatalog.Weights) });
            // The picker starts on the first catalogued font, so the cast of SelectedItem to
            // string after the dialog closes reads a catalogued name.
            var familyPicker = new ComboBox { ItemsSource = TypographyCatalog.FirstPartyFonts, SelectedItem = TypographyCatalog.FirstPartyFonts[0], MinWidth = 260 };
            fields.Children.Add(familyPicker);
            var textEditor = new TextBox { AcceptsReturn = true, MinHeight = 110, TextWrapping = TextWrapping.Wrap };
            CorrectiveTyping.Attach(textEditor);
            fields.Children.Add(textEditor);
            var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = "Add title", Content = fields, PrimaryButtonText = "Add", CloseButtonText = "Cancel", DefaultButton = ContentDialogButton.Primary };
            // Cancel or dismissing the dialog returns before anything is validated or committed.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            // Text that is empty or only whitespace is refused after the dialog has closed, so the
            // typed text is not kept for another try.
            string text = textEditor.Text; if (string.IsNullOrWhiteSpace(text)) { Notice("Title text is required."); return; }
            // The title is appended after the latest clip end on any track. For clips ending at
            // 120 and 300 it starts at 300. In a project with no clips, DefaultIfEmpty supplies 0.
            long position = _project.Clips.Select(c => c.TimelineEndFrame).DefaultIfEmpty(0).Max();
            string family = (string)familyPicker.SelectedItem;
            // The anonymous object's property names become the keys of the JSON style node.
            // SerializeToNode is typed as nullable, so the result is marked non-null before
            // AsObject.
            var style = JsonSerializer.SerializeToNode(new { text, fontFamily = family, color = "#F4F0EA", background = DisplayPreview.ChannelBlack, alignment = "center" })!.AsObject();
            // The clip lasts three seconds, expressed in frames at the project rate. RequestKind
            // "title" keeps this clip out of the "subtitle" clips that BindCueClicked searches for
            // markers.
            var request = new AddTextBlockRequest(Guid.NewGuid(), text, TypographyCatalog.WithLine(TypographyCatalog.WithCharacter(TypographyCatalog.DefaultCue(), family), 2), position, _project.Settings.FrameRate.SecondsToFrames(3), TrackKind.Text, style, RequestKind: "title");
            var result = await RunAsync(async () =>
            {
                // The revision is read inside the RunAsync body as the base the engine checks the
                // edit against. A new key is made for each attempt.
                long revision = _project.Revision;
                string key = Guid.NewGuid().ToString("N");
                // The engine call runs on the thread pool. The reload that follows refreshes
                // _project so the selection below can find the new clip.
                var receipt = await Task.Run(() => _engine!.AddTextBlock(revision, request, key));
                await ReloadProjectAsync();
                return receipt;
            });
            // The clip id was created before the request, so an accepted title can be selected and
            // revealed without searching the changeset. A rejection shows only the first problem.
            if (result.Accepted) { SelectClip(request.ClipId); Timeline.RevealClip(request.ClipId); QueueAutomaticPreview(); }
            else Notice(result.Problems[0].Message);
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by AddCue (EditorWorkspace.AgentAccess.xaml.cs): a music cue is SetCue.
    private async void CueClicked(object sender, RoutedEventArgs args)
    {
        if (SelectedClip is null || _project is null) return;
        try
        {
            // First throws when the project has no text track. The catch below hands that to
            // ShowFailure.
            var display = _project.Tracks.First(t => t.Kind == TrackKind.Text);
            // Only clips on that text track count. With text clips ending at 90 and 210, the cue
            // starts at 210; an empty track gives 0.
            long position = _project.Clips.Where(c => c.TrackId == display.Id).Select(c => c.TimelineEndFrame).DefaultIfEmpty(0).Max();
            var result = await RunAsync(async () =>
            {
                long revision = _project.Revision;
                string key = Guid.NewGuid().ToString("N");
                // The engine receives a four-second placeholder subtitle with no style.
                // RequestKind "subtitle" is what makes it a marker for BindCueClicked.
                var receipt = await Task.Run(() => _engine!.AddTextBlock(revision, new AddTextBlockRequest(Guid.NewGuid(), "Spoken text from speech cue", TypographyCatalog.DefaultCue(), position, _project.Settings.FrameRate.SecondsToFrames(4), TrackKind.Text, null, RequestKind: "subtitle"), key));
                await ReloadProjectAsync();
                return receipt;
            });
            // The request and its Guid are created inline and not kept, so the new clip id is read
            // back from the AddTextBlock operation in the accepted changeset.
            if (result.Accepted) { SelectClip(result.Changeset.Operations.OfType<AddTextBlock>().First().ClipId); QueueAutomaticPreview(); }
            else Notice(result.Problems[0].Message);
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by ProtectClip_Click (EditorWorkspace.MediaPreparation.xaml.cs): AddProtection/RemoveProtection.
    private async void ProtectClicked(object sender, RoutedEventArgs args)
    {
        var clip = SelectedClip; if (clip is null || _project is null) return;
        try
        {
            // Protection state comes from the first annotation for the clip. A clip with no
            // annotation counts as unprotected, so the first click protects it.
            var annotation = _project.Annotations.FirstOrDefault(a => a.ClipId == clip.Id);
            bool protectedNow = annotation?.RetentionProtected ?? false;
            // The request flips the current state. It carries the clip's timeline span, start and
            // exclusive end, with a reason worded for the direction of the change.
            var request = new ReviewMarkToolService.ProtectClipRequest(clip.Id, !protectedNow, clip.TimelineStartFrame, clip.TimelineEndFrameExclusive, protectedNow ? "Released by user" : "User protection", clip.SourceId, Whole(OutFrame));
            var receipt = await RunAsync(() => Task.Run(() => _reviewMarkTools!.Protect(_project.Revision, request, Guid.NewGuid().ToString("N"))));
            if (!receipt.Outcome.Accepted) Notice(receipt.Outcome.Problems[0].Message);
            // The project is reloaded even after a rejection, so the view and the inspector match
            // what is stored.
            await ReloadProjectAsync();
            UpdateSelectedClipPlacement();
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by ConfigureLocalMedia (EditorWorkspace.Export.xaml.cs).
    private async void MediaEngineClicked(object sender, RoutedEventArgs args)
    {
        try
        {
            // Detection is awaited before its diagnostics are shown and the preview graph is
            // ensured. A failure is written into Diagnostics rather than raised as a failure
            // dialog.
            await _engine!.DetectMediaEngineAsync();
            Diagnostics.Text = _engine.MediaEngine.Diagnostics;
            _preview.EnsureGraph();
        }
        catch (Exception ex) { Diagnostics.Text = "FFmpeg detection failed: " + ex.Message; }
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by DissolveSelectedMoments (EditorWorkspace.Export.xaml.cs): SetClipStyle DissolveInFrames with the outgoing handle.
    private async void DissolveClicked(object sender, RoutedEventArgs args)
    {
        if (SelectedClip is null || _project is null) return;
        try
        {
            // A quarter second, at most a quarter of the clip, and at least 1 frame.
            long duration = Math.Min(_project.Settings.FrameRate.SecondsToFrames(.25m), Math.Max(SelectedClip.TimelineDurationFrames / 4, 1));
            await CommitAsync([new AddDissolve(Guid.NewGuid(), SelectedClip.Id, SelectedClip.Id, duration)]);
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by CheckpointClicked of EditorWorkspace.AgentAccess.xaml.cs (EditorEngine.SaveCheckpoint).
    private async void CheckpointClicked(object sender, RoutedEventArgs args)
    {
        if (_project is null || _revisions is null) return;
        // An unusable connection reads "Optional" whatever its phase. A usable one maps Ready,
        // Starting and NotStarted to their labels, and any other phase reads "Paused".
        string connector = _connection.IsUsable ? _connection.Phase switch { ConnectorConnectionPhase.Ready => "Connected", ConnectorConnectionPhase.Starting => "Starting", ConnectorConnectionPhase.NotStarted => "Ready when opened", _ => "Paused" } : "Optional";
        // "Bundled" appears only when an engine exists and is usable for preview. A missing engine
        // reads "Checking".
        string mediaEngine = _engine?.MediaEngine.IsUsableForPreview == true ? "Bundled" : "Checking";
        var input = new SaveCheckpointInput(_project.Name, "Editor decision", "Saved current timeline.", CompletionState.InProgress, connector, mediaEngine, true);
        var checkpoint = await RunAsync(() => Task.Run(() => _revisions.SaveCheckpoint(_project, input)));
        RecordProtectedSaveOutcome("checkpoint", checkpoint.SourceChecks);
        // The notice follows the location state the save reports. A moved folder and a
        // disconnected startup root each get their own explanation; every other state reads
        // "Saved.".
        string location = checkpoint.LocationState == ProjectLocationState.Moved ? "Saved. Its recorded folder has moved, so a new compatible copy was written at the current folder." : (checkpoint.LocationState == ProjectLocationState.DisconnectedStartupRoot ? "Saved to No Startup Mount. Move the closed or discardable project to normal local storage before working seriously." : "Saved.");
        // The reload comes before the notice, so the timeline already reflects the checkpoint when
        // the message appears.
        await ReloadProjectAsync();
        Notice(location);
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by EditBrief_Click (EditorWorkspace.Dialogs.xaml.cs): SetBrief.
    private async void BriefClicked(object sender, RoutedEventArgs args)
    {
        if (_project is null || _motionBrief is null) return;
        // The brief is saved from the current snapshot on the thread pool. Its outcome is recorded
        // under the "motion-brief" label before the project is reloaded and the selection
        // reapplied.
        var receipt = await RunAsync(() => Task.Run(() => _motionBrief.Save(_project)));
        RecordSaveOutcome("motion-brief", receipt.Outcome);
        await ReloadProjectAsync();
        UpdateSelectedClipPlacement();
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by RemovedMomentsClicked (EditorWorkspace.Support.cs): RestoreClip of a removed moment. (No library operation empties removed moments.)
    private async void RemovedClicked(object sender, RoutedEventArgs args)
    {
        if (_project is null || _removedClips is null) return;
        // Close is the default button, so pressing Enter cancels this destructive action rather
        // than confirming it.
        var confirmation = new ContentDialog { XamlRoot = XamlRoot, Title = "Empty removed clips?", Content = "Removed clips are reviewable records, not active timeline work. Emptying them is clearly destructive and requires confirmation.", PrimaryButtonText = "Empty removed clips", CloseButtonText = "Cancel", DefaultButton = ContentDialogButton.Close };
        if (await confirmation.ShowAsync() != ContentDialogResult.Primary) return;
        var receipt = await RunAsync(() => Task.Run(() => _removedClips.Empty(_project.Revision, true)));
        if (!receipt.Accepted) Notice(receipt.Problems[0].Message);
        // The reload runs after both acceptance and rejection. A rejection also shows its first
        // problem.
        await ReloadProjectAsync();
        UpdateSelectedClipPlacement();
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by AnchorToCue_Click (EditorWorkspace.Dialogs.xaml.cs): SetCueBinding/RemoveCueBinding.
    private async void BindCueClicked(object sender, RoutedEventArgs args)
    {
        if (SelectedClip is not { } clip || _project is null) return;
        try
        {
            // Subtitle markers are clips whose display style has RequestKind "subtitle", ordered
            // by start. Clips with no style are skipped.
            var subtitles = _project.Clips.Where(item => item.DisplayStyle?.RequestKind == "subtitle").OrderBy(item => item.TimelineStartFrame).ToArray();
            // The marker is the first subtitle whose span holds the clip's start, counting both
            // ends, so a start on the exclusive end still matches. Failing that, the earliest
            // subtitle is used. Example: marker 100–160 and clip start 160 picks that marker.
            var marker = subtitles.FirstOrDefault(item => clip.TimelineStartFrame >= item.TimelineStartFrame && clip.TimelineStartFrame <= item.TimelineEndFrameExclusive) ?? subtitles.FirstOrDefault();
            if (marker is null) { Notice("Add a subtitle/timing cue before pairing a purpose-built sound."); return; }
            // Edge is the distance to the nearer marker boundary. For marker 100–160 and start
            // 110, min(10, 50) = 10. With the fallback marker and a start of 90, min(-10, 70) =
            // -10, so its absolute value is used below.
            long edge = Math.Min(clip.TimelineStartFrame - marker.TimelineStartFrame, marker.TimelineEndFrameExclusive - clip.TimelineStartFrame);
            // Half a second uses integer division: if one second is 30 frames, the limit is 15. A
            // distance of 0 is Strong, 1 to 15 frames is MustPlayWithin500Ms, and anything farther
            // is StartWithin1s.
            var strength = Math.Abs(edge) <= _project.Settings.FrameRate.SecondsToFrames(1) / 2
                ? (edge == 0 ? CueBindingStrength.Strong : CueBindingStrength.MustPlayWithin500Ms)
                : CueBindingStrength.StartWithin1s;
            string reason = $"Sound starts {Math.Abs(edge)} frames from cue '{marker.DisplayStyle?.Text ?? "subtitle"}'.";
            var request = new CueBindRequest(Guid.NewGuid(), clip.Id, marker.Id, marker.Id, strength, reason);
            var receipt = await RunAsync(() => Task.Run(() => _cues!.Bind(_project.Revision, request, Guid.NewGuid().ToString("N"))));
            // A rejected pairing is a warning, not a failure. The reload and summary refresh still
            // run.
            if (!receipt.Outcome.Accepted) Notice(receipt.Outcome.Problems[0].Message, InfoBarSeverity.Warning);
            await ReloadProjectAsync();
            UpdateCueBindingSummary();
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by ShowTrimWithCueDialog (EditorWorkspace.DirectPlayback.xaml.cs): EditorEngine.PlanCueTrim.
    private async void PlanCueExtensionClicked(object sender, RoutedEventArgs args)
    {
        // Only the first checked cue binding is planned. With none checked, the handler returns
        // without a message.
        if (_project is null || CheckedCueBindIds().FirstOrDefault() is not { } cueId) return;
        try
        {
            // The stepper turns the current plan length into a longer delta in seconds. It is
            // converted to frames at the project rate for the request.
            decimal delta = MotionDurationStepper.LongerDelta(_cuePlanSeconds);
            var requestValue = new CueTrimPlanRequest(Guid.NewGuid(), cueId, _project.Settings.FrameRate.SecondsToFrames(delta));
            // The plan is only computed, on the thread pool and outside RunAsync. It is then
            // described in the info bar, and nothing is committed or reloaded.
            var receipt = await Task.Run(() => _cues!.PlanTrim(_project.Revision, requestValue, Guid.NewGuid().ToString("N")));
            CuePlanMessage.Text = DescribeCuePlan(receipt.Plan) + "\nProtection did not change.";
            CuePlanMessage.IsOpen = true;
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    // From EditorWorkspace.ClipEditing.xaml.cs: replaced by ImportPlan (EditorWorkspace.Export.xaml.cs): EditorPlanImporter.ReadAsync/CommitAsync.
    private async void ImportPlanClicked(object sender, RoutedEventArgs args)
    {
        if (_paths is null) return;
        // The picker is configured for the window before it is shown, and only .json files are
        // offered.
        var picker = new Microsoft.Windows.Storage.Pickers.FileOpenPicker();
        picker.FileTypeFilter.Add(".json");
        await ConfigureWindowFilePickerAsync(picker);
        var file = await picker.PickSingleFileAsync();
        if (file is null) return;
        try
        {
            // The file is loaded strictly and submitted through the project's journal, labelled
            // with the button and the user as actor. All of it runs on the thread pool, so loading
            // errors reach the catch below.
            var result = await Task.Run(() => new EditorImportJournal(ProjectDirectory).SubmitExactPlan(new EditorImportCoordinator(_paths).LoadStrict(file.Path), "Editor import button", "user", ProjectDirectory));
            var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = "Import reviewed patch plan", Content = BuildImportReport(result.Report), CloseButtonText = "Close", DefaultButton = ContentDialogButton.Close };
            await dialog.ShowAsync();
            // Only a report whose preview holds a patch changes the view. The project is reloaded
            // and the proposal of the patch's first operation is shown.
            if (result.Report.Preview.Patch is not null) { ReviewWorkFirst(); await ReloadProjectAsync(); ShowRecentProposal(result.Report.Preview.Patch.Operations[0].ProposalId); }
        }
        catch (Exception ex) { ShowFailure(ex); }
    }

    // From EditorWorkspace.cs: replaced by AdjustProposal_Click (EditorWorkspace.Dialogs.xaml.cs).
    private async void AdjustProposalClicked(object sender, RoutedEventArgs args)
    {
        // Nothing is offered until the agent disclosure is accepted and the control has a XamlRoot
        // to host dialogs.
        bool disclosed = await EnsureAgentDisclosureAsync();
        if (!disclosed || RootElement.XamlRoot is not { } root) return;
        // The text box is created before the dialog, so its text can still be read after the
        // dialog closes.
        TextBox instruction = new()
        {
            AcceptsReturn = true, MinHeight = 96, TextWrapping = TextWrapping.Wrap,
            PlaceholderText = "First see the quote. Then: “Make the Decode card quieter and try a shorter hit.”",
            Header = "Plain-language feedback"
        };
        while (true)
        {
            ContentDialog dialog = new()
            {
                XamlRoot = root, Title = "Adjust this recommendation",
                Content = instruction, PrimaryButtonText = "Prepare new option", CloseButtonText = "Keep current option",
                DefaultButton = ContentDialogButton.Primary
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            string? note = instruction.Text;
            EditorEngine? engine = _engine;
            // A missing engine, no selected proposal, a blank note or an engine without a project
            // path ends the handler silently.
            if (engine is null || _proposalId is not { } id ||
                string.IsNullOrWhiteSpace(note) || string.IsNullOrWhiteSpace(engine.ProjectPath)) return;
            try
            {
                string projectPath = engine.ProjectPath!;
                // On the worker thread, a second engine is opened on the same project under a
                // unique session name. The using block holds it open while StartRevision runs, for
                // up to 900,000 ms (fifteen minutes), and disposes it once the call returns.
                string result = await Task.Run(() =>
                {
                    using EditorEngine reservation = EditorEngine.Open(projectPath, engine.AutosaveDatabasePath,
                        $"native-reservation-{Guid.NewGuid():N}");
                    return AgentPathway.StartRevision(projectPath, id, note!, AgentSettings.LoadEffective(),
                        timeoutMilliseconds: 900_000);
                });
                // Success is judged from the returned text. It only queues a preview, since the
                // revision itself is produced by the pathway.
                if (NonInteractiveProcess.Succeeded(result))
                {
                    QueueAutomaticPreview();
                    return;
                }
                // Because the dialog is awaited again, the failure is shown only while the control
                // still belongs to the XamlRoot captured at the start.
                if (root is null || RootElement.XamlRoot != root) return;
                ContentDialog failure = new()
                {
                    XamlRoot = root, Title = "The AI pathway is not ready", Content = result,
                    PrimaryButtonText = "Open AI Setup", CloseButtonText = "Close",
                    DefaultButton = ContentDialogButton.Primary
                };
                if (await failure.ShowAsync() != ContentDialogResult.Primary) return;
                // The settings page gets its host window first. The window content is then
                // replaced through the dispatcher, off the current dialog callback.
                SettingsPage.Host = Microsoft.UI.Xaml.Window.Current;
                _ = DispatcherQueue.TryEnqueue(() =>
                    Microsoft.UI.Xaml.Window.Current.Content = new SettingsPage());
            }
            catch (Exception exception)
            {
                ShowFailure(exception);
            }
            return;
        }
    }

    // From EditorWorkspace.Playback.cs: replaced by PrepareSourceMediaAsync (EditorWorkspace.MediaPreparation.xaml.cs): thumbnails and ReadWaveformAsync.
    private async Task PrepareProjectMediaAsync(ProjectSnapshot snapshot)
    {
        try
        {
            // The harvested snapshot is stored only when harvesting succeeds. Any exception from
            // either step is caught and discarded, so the caller never sees it.
            await _project!.HarvestAsync(snapshot, MediaAnalysisOptions.DefaultForThisRuntime());
            await _project.StoreProjectAsync(snapshot);
        }
        catch
        {
        }
    }

    // From EditorWorkspace.Playback.cs: replaced by RefreshStillPreviewAsync (EditorWorkspace.DirectPlayback.xaml.cs): FfmpegMediaEngine.InspectSourceAsync.
    private async Task PreparePausedFrameAsync(
        SourceReference source,
        ProjectSnapshot project,
        long frame,
        int version,
        bool immediate,
        CancellationTokenSource cancellation)
    {
        // The activity stays open until the method leaves by any path, including the early
        // returns.
        using var activity = ActivityMonitor.Instance.Begin("Preview frame");
        try
        {
            // The request waits 120 ms when immediate and 240 ms otherwise, so a quick run of
            // seeks keeps only the last. Cancelling during the wait throws
            // OperationCanceledException, which is caught silently.
            await Task.Delay(immediate ? 120 : 240, cancellation.Token);
            // The same staleness test follows every await: a cancellation, a different displayed
            // source, a newer playback version or a playing player ends the work quietly.
            if (cancellation.IsCancellationRequested || source != _frameSource ||
                version != _playbackVersion || _player?.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                return;
            // Only a project-local motion source backed by a StorageFile can be decoded. Anything
            // else becomes an exception that is recorded in diagnostics, not shown to the user.
            if (source.Kind != SourceKind.ProjectLocalMotion || source.File is not StorageFile file)
                throw new InvalidDataException("The displayed media is not a project-local video frame source.");
            activity.Report("Video and frame reconstruction", 0);
            using var stream = await file.OpenAsync(FileAccessMode.Read);
            // The requested frame is decoded with the project's settings, and the token allows
            // cancellation mid-decode.
            var image = await _video.DecodeFrameAsync(
                stream, project.Settings, frame, cancellation.Token);
            if (cancellation.IsCancellationRequested || source != _frameSource ||
                version != _playbackVersion || _player?.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                return;
            SourceImage.Source = new SoftwareBitmapSource();
            await ((SoftwareBitmapSource)SourceImage.Source).SetBitmapAsync(image.Preview);
            if (cancellation.IsCancellationRequested || source != _frameSource ||
                version != _playbackVersion || _player?.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                return;
            // A non-immediate request holds the decoded image for 250 ms more before the still is
            // committed and the player is torn down.
            await Task.Delay(immediate ? 0 : 250, cancellation.Token);
            if (cancellation.IsCancellationRequested || source != _frameSource ||
                version != _playbackVersion || _player?.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                return;
            activity.Report("Frame reconstruction", 1);
            // From here the still replaces playback: the revision and frame are recorded, and the
            // player and its source are disposed and cleared.
            _renderedRevision = project.Revision;
            _displayedStillFrame = frame;
            _sourcePlayback = false;
            _playerSource?.Dispose();
            _playerSource = null;
            _player?.Dispose();
            _player = null;
            ((UIElement)ProjectPlayer).Visibility = Visibility.Collapsed;
            ((UIElement)SourceImage).Visibility = Visibility.Visible;
            _seeking = true;
            SeekBar.Minimum = 0;
            // The maximum is the last frame index. A 300-frame project gives 0 to 299, and an
            // empty project is held at 0.
            SeekBar.Maximum = Math.Max(0, project.DurationFrames - 1);
            SeekBar.Value = frame;
            Timecode.Text = Time(frame) + " frame";
            PlayButton.Icon = new SymbolIcon(Symbol.Play);
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            // Failures are recorded for diagnostics only, so the previous image stays on screen.
            InternalDiagnostics.Record("editor.paused-frame", exception, 0);
        }
    }

    // From EditorWorkspace.Playback.cs: replaced by the RenderPreviewAsync of EditorWorkspace.PreviewRender.xaml.cs: FfmpegMediaEngine.RenderPreviewAsync/RenderPassageAsync.
    private async Task<bool> RenderPreviewAsync(
        ProjectSnapshot snapshot, string label,
        ProjectFrameRange? passage = null, bool automatic = false)
    {
        // Raising the playback version makes any pending paused-frame work fail its version check,
        // beside the cancellation that follows.
        Interlocked.Increment(ref _playbackVersion);
        CancelPausedFrame();
        ((UIElement)SourceImage).Visibility = Visibility.Collapsed;
        using var activity = ActivityMonitor.Instance.Begin(label);
        // Each render takes a new generation number. After each await, a newer render or a
        // revision that no longer matches _saveGeneration makes this one return false without
        // changing the status.
        int render = ++_renderGeneration;
        RenderStatus.Text = label;
        ResizeMediaPresentation();
        ((UIElement)ProjectPlayer).Visibility = Visibility.Visible;
        try
        {
            string path = await _project!.EnsureQualityPreviewAsync(
                snapshot, ms => activity.Report("Rendering preview", 0, new(ms)));
            // The rendered file is played only while this is still the latest render and its
            // snapshot is the latest saved revision.
            if (render != _renderGeneration || snapshot.Revision != _saveGeneration) return false;
            _renderedRevision = snapshot.Revision;
            await PlayFileAsync(path, 0, cancellationToken: _editorLifetime.Token);
            if (render != _renderGeneration || snapshot.Revision != _saveGeneration) return false;
            RenderStatus.Text = passage is null
                ? "Project preview stream"
                : "Playing the changed passage";
            activity.Report("Project preview", 1);
            return true;
        }
        catch (Exception exception) when (render == _renderGeneration)
        {
            // The exception filter catches only failures of the current render. A failure from an
            // older render propagates to its caller. Automatic renders fall back quietly, while
            // requested ones get a message.
            if (automatic)
            {
                RenderStatus.Text = "Using timeline material while preview builds.";
                return false;
            }
            RenderStatus.Text = "Preview unavailable";
            var diagnostic = ExceptionMessages.Describe(exception);
            // The diagnostic is paired with a fixed explanation that the video and the project
            // were left unchanged.
            var content = ExceptionMessages.Diagnostic(
                diagnostic,
                "The video stayed in its last valid state. No project change was committed; the timeline remains selected.");
            await PresentMessageAsync(
                "Quality preview could not be completed",
                content.Message,
                diagnostic: content.Diagnostic,
                repairAction: content.Action);
            return false;
        }
    }

    // From EditorWorkspace.Playback.cs: replaced by ImportMedia_Click (EditorWorkspace.Dialogs.xaml.cs): FfmpegMediaEngine.RegisterSourceAsync.
    private async void SourceClicked(object sender, RoutedEventArgs args)
    {
        var picker = new FileOpenPicker();
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.Window));
        // Four extensions are offered: two video containers and two project file kinds.
        picker.FileTypeFilter.Add(".mp4"); picker.FileTypeFilter.Add(".m4v"); picker.FileTypeFilter.Add(".nmproj"); picker.FileTypeFilter.Add(".nmmov");
        if (await picker.PickSingleFileAsync() is { } source)
        {
            // The extension is compared case-insensitively, so ".NMMOV" also takes the overlay
            // import path and restarts the editor at the reported root.
            if (string.Equals(System.IO.Path.GetExtension(source.Path), ".nmmov",
                StringComparison.OrdinalIgnoreCase))
            {
                using var stream = await source.OpenStreamForReadAsync();
                var report = await _project!.ImportIxberexOverlayAsync(
                    stream, source.DisplayName, MediaAnalysisOptions.DefaultForThisRuntime());
                RestartWithRoot(report.RootId);
                return;
            }
            // Every other picked file is played directly from position 0.
            PlayFileAsync(source.Path, 0);
        }
    }
}

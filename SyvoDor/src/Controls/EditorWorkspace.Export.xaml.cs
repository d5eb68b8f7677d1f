/*
 * Runs the workspace's dissolve, export, edit-plan import and media-engine folder commands. Each
 * click handler forwards to an async method that checks project state or the busy flags (_working,
 * _exporting, _previewRendering). It then asks the user through a ContentDialog or picker before
 * changing anything. Failures go to ShowFailure and outcomes to Notice. The dissolve sends its
 * edits to CommitAsync with the revision read at the start, and export renders a ProjectSnapshot
 * read from the engine while _exporting holds the cancellation source in _renderCancellation.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    private void DissolveMoments_Click(object sender, RoutedEventArgs e) => DissolveSelectedMoments();
    private void Export_Click(object sender, RoutedEventArgs e) => ShowExportDialog();
    private void ImportPlan_Click(object sender, RoutedEventArgs e) => ImportPlan();
    private void ConfigureLocalMedia_Click(object sender, RoutedEventArgs e) => ConfigureLocalMedia();

    /// <summary>
    /// Because this is async void, its exceptions must be caught here, so the try covers every step
    /// after the guard. The dissolve lengthens the outgoing clip's tail under the incoming clip
    /// rather than moving the incoming clip.
    /// </summary>
    private async void DissolveSelectedMoments()
    {
        // With no open project or no selected clip the command does nothing and shows no notice.
        if (_project is not { } project || SelectedClip is not { } incoming) return;
        try
        {
            long frames = Whole(DissolveValue);
            // The outgoing clip is on the same track and ends exactly where the incoming one starts.
            // SingleOrDefault throws if two clips on that track end at that frame, and the exception
            // goes to ShowFailure.
            var outgoing = project.Clips.Where(clip => clip.TrackId == incoming.TrackId && clip.TimelineStartFrame + clip.TimelineDurationFrames == incoming.TimelineStartFrame).SingleOrDefault();
            // First throws if no track has the clip's TrackId, and that exception reaches
            // ShowFailure. Only clips on video tracks can take a dissolve.
            if (outgoing is null || project.Tracks.First(track => track.Id == incoming.TrackId).Kind != TrackKind.Video) { Notice("Select a video-layer moment immediately after another moment. A dissolve needs an adjacent outgoing moment.", InfoBarSeverity.Informational); return; }
            var source = project.Sources.First(item => item.Id == outgoing.SourceId);
            // Timeline frames are converted to source frames through the speed ratio, in decimal
            // so the whole-number test is exact. For example, 12 frames at speed 3/2 give 18
            // source frames, while 12 at 2/5 give 4.8 and are refused.
            decimal sourceFrames = (decimal)frames * outgoing.Speed.Numerator / outgoing.Speed.Denominator;
            if (source.Kind is not SourceKind.Image and not SourceKind.Title && sourceFrames != decimal.Truncate(sourceFrames)) { Notice("Choose a transition length that maps to whole source frames at this playback speed. No speed change will be invented.", InfoBarSeverity.Informational); return; }
            // Image and title sources skip the whole-frame test and need no extra source frames,
            // so their out point is not moved.
            long outgoingExtension = source.Kind is SourceKind.Image or SourceKind.Title ? 0 : (long)sourceFrames;
            // Two limits apply. The source must hold the extra frames past the current out point:
            // a 100-frame source cut at 90 cannot take an 18-frame extension, since 108 > 100. The
            // transition must also be shorter than the incoming clip.
            if (outgoing.SourceOutFrameExclusive + outgoingExtension > source.DurationFrames || frames >= incoming.TimelineDurationFrames) { Notice("There are not enough source handles for that dissolve. Choose a shorter transition or trim different source material; no frames will be frozen or invented.", InfoBarSeverity.Informational); return; }
            var confirm = new ContentDialog
            {
                XamlRoot = XamlRoot, Title = "Add this dissolve?", CloseButtonText = "Cancel", PrimaryButtonText = "Add dissolve",
                Content = $"Use {frames} extra timeline frames from the outgoing moment ({outgoingExtension} additional source frames). The incoming moment stays at {Time(incoming.TimelineStartFrame)}; the sequence and master music do not move. This is one undoable edit."
            };
            // Cancel or dismissing the dialog leaves the project untouched.
            if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;
            // Both edits go in one CommitAsync call with the revision read before the dialog
            // opened. The trim keeps SourceInFrame and adds the same frame count to the timeline
            // duration. When the incoming clip has no appearance or audio, defaults are built so
            // DissolveInFrames can be set.
            await CommitAsync([
                new TrimClip(outgoing.Id, outgoing.SourceInFrame, outgoing.SourceOutFrameExclusive + outgoingExtension, outgoing.TimelineDurationFrames + frames),
                new SetClipStyle(incoming.Id, (incoming.Appearance ?? new ClipAppearance(FitMode.Fit, 1, 0, 0, 0, 1, 0, 0, 0)) with { DissolveInFrames = frames },
                    incoming.Audio ?? new ClipAudio(false, 1, 0, 0))
            ], project.Revision);
        }
        catch (Exception exception) { ShowFailure(exception); }
    }

    /// <summary>
    /// An automatic preview is cancelled and awaited before the busy checks, so they see its final
    /// state.
    /// </summary>
    private async void ShowExportDialog()
    {
        if (_automaticRender)
        {
            CancelAutomaticPreview();
            await _automaticPreviewTask;
        }
        if (_project is null || _exporting || _previewRendering || _working) { Notice("Finish the current save or render first.", InfoBarSeverity.Informational); return; }
        ProjectSnapshot snapshot;
        // Read runs on a thread-pool thread. This snapshot, not any later edit, is what gets
        // rendered.
        try { snapshot = await Task.Run(_engine!.Read); } catch (Exception exception) { ShowFailure(exception); return; }
        var preset = new ComboBox { Header = "Output", HorizontalAlignment = HorizontalAlignment.Stretch, SelectedIndex = 0, ItemsSource = new[] { "High-quality MP4 · H.264 / AAC", "Smaller review MP4 · H.264 / AAC" } };
        // Invalid filename characters become '_' and the revision is appended. For example, name
        // "Trip: day 1" at revision 7 gives "Trip_ day 1-r7.mp4".
        var nameBox = new TextBox { Header = "Filename", Text = string.Concat(snapshot.Name.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch)) + "-r" + snapshot.Revision + ".mp4", MaxLength = 160 };
        var content = new StackPanel { Spacing = 14 }; content.Children.Add(nameBox); content.Children.Add(preset);
        content.Children.Add(new TextBlock { Text = "Choose a destination folder next. Exports create new files; existing deliveries and originals are never replaced.", TextWrapping = TextWrapping.Wrap, FontSize = 12 });
        var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = "Export your video", Content = content, PrimaryButtonText = "Choose folder…", CloseButtonText = "Cancel" };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        // The text is checked again after the dialog because the user may have edited it freely.
        if (string.IsNullOrWhiteSpace(nameBox.Text) || nameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !nameBox.Text.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase)) { Notice("Choose a valid filename ending in .mp4.", InfoBarSeverity.Informational); return; }
        // FolderPicker needs at least one FileTypeFilter entry before it can be shown.
        var folderPicker = new Windows.Storage.Pickers.FolderPicker { FileTypeFilter = { "*" } }; InitializePicker(folderPicker);
        var folder = await folderPicker.PickSingleFolderAsync(); if (folder is null) return;
        // The project may have been closed or switched while the picker was open; a closed project
        // gives a null Id and also stops the export.
        if (_project?.Id != snapshot.Id) { Notice("The active project changed. Please start this export again.", InfoBarSeverity.Informational); return; }
        string path = Path.Combine(folder.Path, nameBox.Text);
        // Index 1 selects Review; any other index, including the default 0, selects HighQuality.
        await ExportProjectAsync(snapshot, path, preset.SelectedIndex == 1 ? ExportPreset.Review : ExportPreset.HighQuality);
    }

    // The snapshot and path are fixed inputs. A later editor revision
    // cannot change the delivered file.
    private async Task ExportProjectAsync(ProjectSnapshot snapshot, string path, ExportPreset preset)
    {
        var exportCancellation = new CancellationTokenSource();
        // The source is stored in _renderCancellation so it can be reached outside this method
        // while the export runs; the finally block clears it.
        _renderCancellation = exportCancellation; _exporting = true;
        ExportButton.IsEnabled = false;
        RenderOverlay.Visibility = Visibility.Visible;
        // The engine reports a fraction and a named stage, not frame counts.
        var overlayProgress = new Progress<SyvoDor.Editor.Media.RenderProgress>(p => { RenderProgressBar.IsIndeterminate = false; RenderProgressBar.Value = p.Fraction * 100; RenderStatus.Text = $"{p.Stage} · {p.Fraction:P0}"; });
        try
        {
            var result = await Media.ExportAsync(snapshot, path, preset, overlayProgress, exportCancellation.Token);
            Notice($"Export complete · Revision {result.Revision} · {Path.GetFileName(result.Path)}. Your newer edits, if any, were not included in this pinned render.", InfoBarSeverity.Informational);
        }
        catch (OperationCanceledException)
        {
            Notice("Export cancelled. Your project and originals are unchanged.", InfoBarSeverity.Informational);
        }
        catch (Exception exception)
        {
            ShowFailure(exception);
        }
        finally
        {
            _exporting = false; _renderCancellation = null;
            exportCancellation.Dispose();
            RenderOverlay.Visibility = Visibility.Collapsed;
            // Export is offered again only if a project with at least one clip is open.
            ExportButton.IsEnabled = _project is { Clips.Length: > 0 };
        }
    }

    private async void ImportPlan()
    {
        // The import is refused while any save, export or preview render is in progress.
        if (_working || _exporting || _previewRendering) { Notice("Finish the current operation before importing an edit plan.", InfoBarSeverity.Informational); return; }
        var picker = new Windows.Storage.Pickers.FileOpenPicker();
        InitializePicker(picker);
        picker.FileTypeFilter.Add(".json");
        var file = await picker.PickSingleFileAsync();
        if (file is null) return;
        // The importer reads the plan and every source into a report first; nothing is written
        // until the user confirms that exact report, and CommitAsync checks its hash again. The
        // importer is made inside the try: with no FFmpeg found, Media refuses (ENGINE_UNAVAILABLE)
        // and the notice says so.
        EditorPlanImporter importer;
        EditorImportReport report;
        // Reading uses the editor's lifetime token, so the read stops with the editor.
        try { importer = new EditorPlanImporter(Media); report = await importer.ReadAsync(file.Path, _editorLifetime.Token); }
        catch (Exception exception) { ShowFailure(exception); return; }
        // When the report cannot be committed, the primary button is disabled and only Cancel
        // remains.
        var review = new ContentDialog
        {
            XamlRoot = XamlRoot, Title = "Import an edit plan", Content = BuildImportReport(report),
            PrimaryButtonText = "Create the new project", IsPrimaryButtonEnabled = report.CanCommit, CloseButtonText = "Cancel"
        };
        if (await review.ShowAsync() != ContentDialogResult.Primary) return;
        ProjectSnapshot? created = null;
        // created is set only when CommitAsync returns, so the new project is opened only after a
        // successful commit.
        await RunAsync(async () => created = await importer.CommitAsync(report, report.ReportHash, ProjectDirectory, _editorLifetime.Token));
        // The new project is opened by the path built from ProjectDirectory and the report's
        // ProjectId.
        if (created is not null) { await OpenProjectAsync(EditorConnectionAccess.ProjectPath(ProjectDirectory, report.ProjectId)); Notice("Imported as a new project. The original plan, footage and exports are unchanged.", InfoBarSeverity.Informational); }
    }

    private async void ConfigureLocalMedia()
    {
        var picker = new Windows.Storage.Pickers.FolderPicker { FileTypeFilter = { "*" } };
        InitializePicker(picker);
        var folder = await picker.PickSingleFolderAsync();
        if (folder is null) return;
        try
        {
            // The choice is saved off the UI thread. _media is cleared only after the save
            // succeeds, so a failed save keeps the current value.
            await Task.Run(() => SaveMediaEngineChoice(folder.Path));
            _media = null;
            Notice("Local media engine selected. Native editing and the agent connector use the same configuration. Nothing was downloaded.", InfoBarSeverity.Informational);
        }
        catch (Exception exception) { ShowFailure(exception); }
    }
}

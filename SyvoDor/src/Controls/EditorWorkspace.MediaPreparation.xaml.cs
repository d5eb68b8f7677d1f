/*
 * Builds timeline thumbnails and waveforms for a project snapshot's sources in the background, and
 * handles three editor commands: task progress settings, protecting a clip's source interval, and
 * recovering a project from a backup. PrepareSourceMediaAsync cancels any earlier run through the
 * shared _mediaPreparation token source. After each await it checks cancellation and the open
 * project's id again, so results for a replaced run or a different project are dropped. The sets
 * of prepared source ids make it skip sources that already have a thumbnail or waveform. Each
 * click handler checks editor state first, shows a ContentDialog, and acts only when the primary
 * button is chosen.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Markup;
using SyvoDor.Editor.Connector;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation.Metadata;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using WinRT.Interop;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    private async System.Threading.Tasks.Task PrepareSourceMediaAsync(ProjectSnapshot snapshot)
    {
        // Cancelling the previous token stops the older run at its next check. Storing the new
        // source lets a later call cancel this run in turn.
        _mediaPreparation?.Cancel();
        var cancellation = new CancellationTokenSource();
        _mediaPreparation = cancellation;
        try
        {
            // At most the first 512 sources are prepared in one run.
            foreach (var source in snapshot.Sources.Take(512))
            {
                // A new run or a project switch ends this loop without touching the timeline.
                if (cancellation.IsCancellationRequested || _project?.Id != snapshot.Id) return;
                if ((source.Kind == SourceKind.Video || source.Kind == SourceKind.Image) &&
                    !_preparedSourceThumbnails.Contains(source.Id))
                {
                    var item = new MediaItem
                    {
                        Key = source.Id.ToString(),
                        Hash = source.Sha256,
                        Name = source.DisplayName,
                        Path = source.LocalPath,
                        Paths = new[] { source.LocalPath },
                        MediaType = source.Kind == SourceKind.Video ? "Video" : "Photo"
                    };
                    // ConfigureAwait(true) keeps the continuation on the UI context, which the
                    // BitmapImage and the Timeline calls below need.
                    var bytes = await ThumbnailService.Shared.LoadAsync(item, 256, cancellation.Token).ConfigureAwait(true);
                    if (bytes is { Length: > 0 } && !cancellation.IsCancellationRequested && _project?.Id == snapshot.Id)
                    {
                        // The thumbnail bytes are copied into an in-memory stream, because
                        // BitmapImage decodes from a random-access stream rather than an array.
                        using var stream = new InMemoryRandomAccessStream();
                        using (var writer = new DataWriter(stream))
                        {
                            writer.WriteBytes(bytes);
                            await writer.StoreAsync();
                            // Detaching keeps the stream open when the writer is disposed at the
                            // end of this block.
                            writer.DetachStream();
                        }
                        // The stream position must be rewound after writing, or decoding would
                        // start at the end.
                        stream.Seek(0);
                        var image = new BitmapImage { DecodePixelWidth = 192 };
                        await image.SetSourceAsync(stream);
                        // The decode is awaited, so the run may have been superseded meanwhile.
                        if (cancellation.IsCancellationRequested || _project?.Id != snapshot.Id) return;
                        Timeline.SetThumbnail(source.Id, image);
                        _preparedSourceThumbnails.Add(source.Id);
                    }
                }
                // Waveforms are built for audio sources, and for sources with audio that at least
                // one clip uses with its audio enabled.
                if ((source.Kind == SourceKind.Audio ||
                     source.HasAudio && snapshot.Clips.Any(clip => clip.SourceId == source.Id && clip.Audio?.Enabled == true)) &&
                    !_preparedSourceWaveforms.Contains(source.Id))
                {
                    // Waveform reading waits for any running automatic preview task. WaitAsync
                    // with the token lets cancellation end the wait by throwing
                    // OperationCanceledException, which the catch below ignores.
                    var previous = _automaticPreviewTask;
                    if (previous is not null && !previous.IsCompleted)
                        await previous.WaitAsync(cancellation.Token).ConfigureAwait(true);
                    var waveform = await Media.ReadWaveformAsync(
                        source, snapshot.Settings, 2048, cancellation.Token).ConfigureAwait(true);
                    // Expected sample count for the source: duration in seconds times the
                    // waveform's sample rate. For example, 10 s at 48000 Hz gives 480000 samples,
                    // so each of the 2048 buckets covers about 234.4 samples.
                    var sourceSamples = snapshot.Settings.FrameRate
                        .FramesToSeconds(source.DurationFrames) * waveform.SampleRate;
                    var buckets = new float[2048];
                    for (var i = 0; i < buckets.Length; i++)
                    {
                        var start = sourceSamples * i / buckets.Length;
                        // Buckets past the samples actually read stay at zero.
                        if (start >= waveform.TotalSamples) continue;
                        var end = Math.Min(waveform.TotalSamples,
                            sourceSamples * (i + 1) / buckets.Length);
                        // Each sample range maps to a range of peaks: floor of start and ceiling
                        // of end, both divided by SamplesPerPeak. With SamplesPerPeak 100, start
                        // 234.375 and end 468.75 give peaks 2 to 4. Clamping keeps both indexes
                        // inside Peaks, and keeps last at or above first.
                        var first = Math.Clamp(
                            (int)(start / waveform.SamplesPerPeak), 0, waveform.Peaks.Length);
                        var last = Math.Clamp(
                            (int)Math.Ceiling(end / waveform.SamplesPerPeak),
                            first, waveform.Peaks.Length);
                        for (var p = first; p < last; p++)
                            buckets[i] = Math.Max(buckets[i], waveform.Peaks[p]);
                    }
                    if (cancellation.IsCancellationRequested || _project?.Id != snapshot.Id) return;
                    Timeline.SetWaveform(source.Id, buckets);
                    _preparedSourceWaveforms.Add(source.Id);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // Other failures are recorded and not rethrown, so a preparation error does not reach
            // the caller.
            InternalDiagnostics.Record("editor.media-preview", exception);
        }
        finally
        {
            // A newer run may already have replaced the field, so only this run's own token source
            // is cleared.
            if (ReferenceEquals(cancellation, _mediaPreparation)) _mediaPreparation = null;
            cancellation.Dispose();
        }
    }
    private async void EditTaskProgress_Click(object sender, RoutedEventArgs e)
    {
        // Progress settings exist only for managed projects.
        if (!ManagedProgressProject)
        {
            Notice("Open a managed project to configure task progress reporting.", InfoBarSeverity.Informational);
            return;
        }
        // Id and directory are captured before the awaits so that the read and the save both
        // target the same project.
        var id = _project!.Id;
        var directory = ProjectDirectory;
        try
        {
            // The configuration is read on a thread-pool thread to keep the UI responsive.
            var settings = await Task.Run(() =>
                SyvoDor.Editor.Connector.StatusEndpoint.StatusEndpointConfiguration.Read(directory, id));
            var form = new ProgressSettingsForm(settings);
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = "Task progress reporting",
                Content = new ScrollViewer { Content = form.Content, MaxHeight = 460 },
                PrimaryButtonText = "Save settings",
                CloseButtonText = "Cancel"
            };
            // Committing in the primary-button handler copies the form's input into form.Value
            // before the dialog closes.
            dialog.PrimaryButtonClick += (_, _) => form.Commit();
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            var replacement = form.Value;
            await Task.Run(() => SyvoDor.Editor.Connector.StatusEndpoint.StatusEndpointConfiguration.Save(directory, id, replacement));
            // Progress display is refreshed after saving, so it reflects the new settings.
            await RefreshAgentProgressAsync();
            Notice(form.Value.Enabled
                ? "Task progress configured. Allow progress reporting when connecting the assigned agent."
                : "Settings saved. Task progress reporting is off.",
                InfoBarSeverity.Informational);
        }
        catch (Exception exception) { ShowFailure(exception); }
    }

    private async void ProtectClip_Click(object sender, RoutedEventArgs e)
    {
        var clip = SelectedClip;
        if (clip is null || _project is null) return;
        // A protection matches only when its source id and both interval bounds equal the clip's
        // exactly. Any other overlap counts as unprotected, so the dialog offers to add a
        // protection.
        var protection = _project.Protections.FirstOrDefault(candidate =>
            candidate.SourceId == clip.SourceId &&
            candidate.InFrame == clip.SourceInFrame &&
            candidate.OutFrameExclusive == clip.SourceOutFrameExclusive);
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = protection is null ? "Protect this moment?" : "Remove this source protection?",
            CloseButtonText = "Cancel",
            Content = protection is null
                ? "This exact source interval will be protected across all editing occurrences. An assistant cannot trim it away, hide it, or remove the protection."
                : protection.Reason + "\nRemoving this rule explicitly allows the assistant to propose changes to this source interval again.",
            PrimaryButtonText = protection is null ? "Protect interval" : "Remove protection"
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        // One commit either adds a protection with a new id, marked as set by the user, or removes
        // the matched one by its id.
        await CommitAsync(protection is null
            ? new EditorOperation[]
            {
                new AddProtection(new SourceProtection(
                    Guid.NewGuid(), clip.SourceId, clip.SourceInFrame, clip.SourceOutFrameExclusive,
                    "Protected by user", "User"))
            }
            : new EditorOperation[] { new RemoveProtection(protection.Id) });
    }

    private async void RecoverProject_Click(object sender, RoutedEventArgs e)
    {
        // Recovery is refused while an export is running.
        if (_exporting)
        {
            Notice("Finish or cancel your export before recovering a project.", InfoBarSeverity.Informational);
            return;
        }
        try
        {
            var picker = new FileOpenPicker();
            InitializePicker(picker);
            picker.FileTypeFilter.Add(".nmproject");
            var file = await picker.PickSingleFileAsync();
            // A cancelled picker returns null and nothing happens.
            if (file is null) return;
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = "Recover this project from its backup?",
                Content = "Only a verified saved backup will be restored. The current project file is preserved separately, and your original media is never changed. Recent edits that are not present in the backup will not be included.",
                PrimaryButtonText = "Verify and recover",
                CloseButtonText = "Cancel"
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            // Recovery of the chosen file runs only after the user confirms in the dialog.
            await RunAsync(() => RecoverProjectFromBackupAsync(file));
        }
        catch (Exception exception) { ShowFailure(exception); }
    }
}

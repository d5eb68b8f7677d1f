using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Controls;
using SyvoDor.Models;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

namespace SyvoDor.Services;

/// <summary>
/// What MainWindow and MainPage hand the processing windows, the screenshot workspace and the
/// screenshot capture, built from the page's LibraryBridge, so the host's part stays a line each.
/// (MainPage hosts the people pane itself.)
/// </summary>
internal static class LibraryHosting
{
    /// <summary>
    /// Opens the failed-media review with reads, retries and exclusions going to the library back
    /// end. "Include unconfirmed results" starts as the review's own default has it. After a retry,
    /// <paramref name="libraryChanged"/> reads the gallery again.
    /// </summary>
    internal static ProcessingStatusWindow OpenProcessingStatus(Window owner, ElementTheme theme, LibraryBridge bridge,
        bool excludeVideos, ProcessingSnapshot? snapshot, bool processing, Func<Task> libraryChanged)
    {
        ProcessingStatusWindow? window = null;
        window = new ProcessingStatusWindow(owner, theme, excludeVideos,
            (offset, cancellation) => LibraryProcessing.ReadFailedAsync(bridge, offset, cancellation),
            async (items, includeUnconfirmed, withoutVideos) =>
            {
                await LibraryProcessing.RetryAsync(bridge, items, includeUnconfirmed, withoutVideos, CancellationToken.None);
                await libraryChanged();
                // The list is read again so it shows what is still left after the retry.
                if (window is not null) await window.LoadAsync($"Retried {items.Length:N0} files. Any that still need attention are listed below.");
            },
            items => LibraryProcessing.ExcludeAsync(bridge, items, CancellationToken.None));
        window.Present(snapshot, processing);
        return window;
    }

    /// <summary>
    /// Opens the processing window, fed from the back end's processing state. Its "Read new files"
    /// runs only the file-metadata steps (nothing billed); its "Review issues" opens the failed-media
    /// review, which then follows whether processing runs while both are open. Once files were read,
    /// <paramref name="libraryChanged"/> reads the gallery again.
    /// </summary>
    internal static ProcessingWindow OpenProcessingWindow(Window owner, ElementTheme theme, LibraryBridge bridge,
        Func<Task> libraryChanged, bool excludeVideos = false)
    {
        var window = new ProcessingWindow(owner, theme, cancellation => LibraryProcessing.ReadStatusAsync(bridge, cancellation))
        {
            ProcessPending = async cancellation =>
            {
                try
                {
                    var steps = await LibraryProcessing.ReadNewFilesAsync(bridge, cancellation);
                    if (steps > 0) await libraryChanged();
                    return steps;
                }
                catch (InvalidOperationException)
                {
                    // The other sources' steps ran, so what they read shows with the failure.
                    await libraryChanged();
                    throw;
                }
            }
        };
        ProcessingStatusWindow? review = null;
        window.ReviewRequested += status =>
        {
            if (review is not null) { review.Present(status.Snapshot, status.Running); return; }
            review = OpenProcessingStatus(owner, theme, bridge, excludeVideos, status.Snapshot, status.Running, libraryChanged);
            review.Closed += (_, _) => review = null;
        };
        window.StatusRead += status => review?.SetProcessing(status.Running);
        // The review reads through the same bridge, so it goes with the processing window (which
        // the page closes when its window closes) rather than outliving the app.
        window.Closed += (_, _) => review?.Close();
        window.Show();
        return window;
    }

    /// <summary>
    /// Takes one screenshot as <paramref name="options"/> say (Region: the user drags an area;
    /// Window: the window in front; Desktop: every screen), saves it in the screenshot folder and
    /// records it in the capture inbox. Returns the saved file, or null when the user cancelled or
    /// a capture was already under way.
    /// <paramref name="hide"/> (the app's window, when the capture started from it) is hidden
    /// meanwhile so it doesn't cover what is being captured.
    /// </summary>
    internal static async Task<string?> CaptureAsync(Window? hide, ScreenshotOptions options, CaptureInbox inbox, CancellationToken cancellation)
    {
        // One capture at a time: the shortcut pressed again while an area is being chosen, or the
        // button clicked meanwhile, starts nothing.
        if (_capturing) return null;
        _capturing = true;
        try { return await CaptureOnceAsync(hide, options, inbox, cancellation); }
        finally { _capturing = false; }
    }

    private static bool _capturing;

    private static async Task<string?> CaptureOnceAsync(Window? hide, ScreenshotOptions options, CaptureInbox inbox, CancellationToken cancellation)
    {
        var restore = hide is not null && hide.AppWindow.IsVisible;
        if (restore)
        {
            hide!.AppWindow.Hide();
            // The desktop composes the frame without the window only after a moment.
            await Task.Delay(250, cancellation);
        }
        try
        {
            var active = options.Mode == "Window" ? ScreenshotCapture.GetForegroundWindow() : 0;
            var frame = ScreenshotCapture.Desktop(active);
            CaptureRegion? region = options.Mode == "Desktop"
                ? new CaptureRegion(0, 0, frame.Width, frame.Height)
                : await new ScreenshotSelectionWindow(frame, windowCapture: active != 0).SelectAsync(cancellation);
            if (region is not { } chosen) return null;
            var path = await ScreenshotCapture.SaveAsync(frame, chosen, CaptureInbox.PrepareFolder(options.Folder));
            await inbox.RecordAsync(path);
            return path;
        }
        finally
        {
            if (restore) hide!.AppWindow.Show();
        }
    }

    /// <summary>The screenshot settings, as the viewer's paste reads them.</summary>
    internal static ScreenshotOptions ScreenshotSettings => ScreenshotOptions.Parse(UserPreferences.Text("screenshots"));

    /// <summary>
    /// Gives the screenshot workspace its host: the folder it lists, capture (with
    /// <paramref name="window"/> out of the way), paste and copy, and adding captures to the library.
    /// A capture or paste is recorded in the inbox and opened in the workspace (an image pasted into
    /// its viewer the workspace records itself). Captures added, <paramref name="libraryChanged"/>
    /// reads the gallery again.
    /// </summary>
    internal static void ConnectScreenshots(ScreenshotWorkspace workspace, Window window, Func<Task> libraryChanged)
    {
        var inbox = new CaptureInbox();
        workspace.CaptureFolders = () => [ScreenshotSettings.Folder];
        workspace.AddRequested = AddCaptures(inbox, libraryChanged);
        workspace.CaptureRequested = () => GuardAsync(workspace, "capture", async () =>
            await ShowCaptureAsync(workspace, await CaptureAsync(window, ScreenshotSettings, inbox, CancellationToken.None)));
        workspace.PasteRequested = () => GuardAsync(workspace, "paste", async () =>
        {
            var path = await PhotoClipboardService.PasteAsync(Clipboard.GetContent(), CaptureInbox.PrepareFolder(ScreenshotSettings.Folder));
            await inbox.RecordAsync(path);
            await ShowCaptureAsync(workspace, path);
        });
        workspace.CopyRequested = media => GuardAsync(workspace, "copy", async () =>
        {
            using var png = await PhotoClipboardService.EncodeAsync(await StorageFile.GetFileFromPathAsync(media.Path));
            await ImageClipboardWriter.WriteAsync(png, media.Name, () => true);
        });
    }

    /// <summary>Lists the workspace again and opens <paramref name="path"/> in it, when there is one.</summary>
    internal static async Task ShowCaptureAsync(ScreenshotWorkspace workspace, string? path)
    {
        await workspace.RefreshAsync();
        if (path is not null) await workspace.OpenAsync(path);
    }

    // The buttons and menu items that start these don't catch, so a failure is reported here
    // instead of ending the app.
    private static async Task GuardAsync(ScreenshotWorkspace workspace, string step, Func<Task> run)
    {
        try { await run(); }
        catch (Exception exception)
        {
            InternalDiagnostics.Record("screenshots." + step, exception);
            if (workspace.XamlRoot is null) return;
            await new ContentDialog
            {
                XamlRoot = workspace.XamlRoot,
                Title = step switch { "capture" => "Couldn’t take the screenshot", "paste" => "Couldn’t paste the image", _ => "Couldn’t copy the image" },
                Content = exception is InvalidOperationException or IOException ? exception.Message : "Please try again.",
                CloseButtonText = "OK"
            }.ShowAsync();
        }
    }

    /// <summary>Where captures added to the library are copied; the library lists this folder.</summary>
    internal static string LibraryScreenshotsFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "SyvoDor", "Library screenshots");

    /// <summary>The screenshot workspace's AddRequested: copies into the library folder, then adds it.</summary>
    internal static Func<IReadOnlyList<CaptureEntry>, Task<int>> AddCaptures(CaptureInbox inbox, Func<Task> libraryChanged) =>
        async captures =>
        {
            var added = await inbox.AddToLibraryAsync(captures, LibraryScreenshotsFolder, ScreenshotLibraryImport.AddLocalFolderAsync, CancellationToken.None);
            if (added > 0) await libraryChanged();
            return added;
        };
}

/*
 * Shows one requested photo, or a pasted image, in the Photo control in photo-only form without
 * building the library page, and can hand the current photo over to the full window. PageLoaded
 * opens the photo once. The folder is read only on the first arrow move: PrepareNavigationAsync
 * then loads the sibling photos and rebases the viewer's index. An optional info pane reads file
 * details in the background, and each read has its own linked cancellation source so stale results
 * are dropped. The _leaving flag and the _lifetime source stop pending work after Expand or
 * Shutdown. When an environment variable names a directory, a scripted UI check runs instead and
 * writes its results as JSON.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using SyvoDor.Controls;
using SyvoDor.Models;
using SyvoDor.Services;
using System.Diagnostics;
using System.Text.Json;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;

namespace SyvoDor;

public sealed partial class QuickViewPage : Page
{
    /// <summary>
    /// Cancellation source of the info read in flight. Each refresh replaces it and the read that
    /// owns it clears it, so reference equality with this field marks the current request.
    /// </summary>
    private CancellationTokenSource? _photoInfoRequest;
    /// <summary>
    /// Most recently started info read. It starts completed so awaiting it before any read returns
    /// at once.
    /// </summary>
    private Task _photoInfoTask = Task.CompletedTask;
    /// <summary>
    /// Cancelled only by Shutdown. Every info read links to it, and the folder load and the hint
    /// delay observe its token.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// When set, ReadPhotoInfoAsync calls this delegate instead of
    /// PhotoFileDetailsReader.ReadAsync. The photo-info check sets it to hold back one photo's
    /// response and resets it to null afterwards.
    /// </summary>
    private Func<MediaItem, CancellationToken, Task<PhotoFileDetails>>? _photoInfoReaderForVerification;
    /// <summary>
    /// Navigation parameter supplying the path, the capture-crop flag and the error text that
    /// PageLoaded reads.
    /// </summary>
    private PhotoOpenRequest? _request;
    /// <summary>
    /// Photo set for the opened file. It stays null until a path opens and is replaced when an
    /// image is pasted.
    /// </summary>
    private LocalPhotoSet? _photos;
    /// <summary>
    /// Shared folder load, created on the first move. A paste resets it to null so the next arrow
    /// reads the new file's folder.
    /// </summary>
    private Task? _navigationSetup;
    /// <summary>
    /// Guards PageLoaded so its opening sequence runs only once even if Loaded fires again.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Set by Expand or Shutdown and never cleared. Async paths check it after each await so
    /// nothing drives the viewer after hand-off.
    /// </summary>
    private bool _leaving;
    /// <summary>
    /// Records that a pasted image replaced the set, so Expand marks the hand-off state as a
    /// capture.
    /// </summary>
    private bool _pastedCapture;
    /// <summary>
    /// Window given by AttachWindow. When it is null, title updates and expansion fall back to
    /// App.MainWindowInstance.
    /// </summary>
    private MainWindow? _hostWindow;

    public QuickViewPage()
    {
        InitializeComponent();
        // Puts the viewer into its photo-only presentation before any photo opens.
        Photo.SetMinimal(true);
        InitializePhotoInfo();
        // The expand hint hides while crop mode is active and shows again when crop ends.
        Photo.CropModeChanged += active => ExpandHint.Visibility =
            active ? Visibility.Collapsed : Visibility.Visible;
        // The viewer looks items up by index. The lookup is synchronous and wrapped in a completed
        // task, and it yields null while no photo set exists.
        Photo.ItemAt = index => Task.FromResult(_photos?.ItemAt(index));
        Photo.ImagePasted = OpenPastedImageAsync;
        Photo.ItemChanged += item =>
        {
            Window shellWindow = _hostWindow ?? App.MainWindowInstance;
            if (shellWindow is not null)
            {
                // For a photo named beach.jpg the title reads "beach.jpg — SyvoDor · Esc for full
                // app", reminding the user that Escape expands.
                shellWindow.Title = item.Name + " — SyvoDor · Esc for full app";
            }

            // Keeps an open info pane in step with navigation. RefreshPhotoInfo returns at once
            // when the pane is closed.
            RefreshPhotoInfo();
        };
    }

    /// <summary>
    /// Wires the info toggle, the panel's close button and its folder link to the split view. The
    /// pane's open state becomes the single value that drives both the viewer's toggle and whether
    /// details are read.
    /// </summary>
    private void InitializePhotoInfo()
    {
        // The viewer's Info toggle only sets the pane state; the property callback below does the
        // rest.
        Photo.InfoRequested += open => QuickInfoSplit.IsPaneOpen = open;
        PhotoInformation.CloseRequested += () =>
        {
            QuickInfoSplit.IsPaneOpen = false;
            // Focus returns to the viewer so arrow keys and Escape keep working after the pane
            // closes.
            Photo.Focus(FocusState.Programmatic);
        };
        PhotoInformation.FolderRequested += RevealInfoFile;
        // Reacting to the dependency property means opening by the toggle and closing by the panel
        // or by Escape all take this one path.
        QuickInfoSplit.RegisterPropertyChangedCallback(SplitView.IsPaneOpenProperty, (_, _) =>
        {
            Photo.SetInfoOpen(QuickInfoSplit.IsPaneOpen);
            if (QuickInfoSplit.IsPaneOpen)
            {
                RefreshPhotoInfo();
            }
            else
            {
                // Closing cancels the pending read. Its result is then rejected by
                // IsCurrentInfoRequest, and its source is disposed in ReadPhotoInfoAsync's finally
                // block.
                _photoInfoRequest?.Cancel();
            }
        });
    }

    /// <summary>
    /// Starts a fresh details read for the viewer's current item. It first cancels any earlier read
    /// so only the newest request may fill the panel.
    /// </summary>
    private void RefreshPhotoInfo()
    {
        // Cancelled before the early return, so closing the pane or leaving also stops an older
        // read.
        _photoInfoRequest?.Cancel();
        if (_leaving || !QuickInfoSplit.IsPaneOpen || Photo.CurrentInfoItem is not { } item)
        {
            return;
        }

        // Linking to _lifetime lets Shutdown cancel this read as well.
        CancellationTokenSource cancellation =
            CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _photoInfoRequest = cancellation;
        // A loading message appears at once. The details replace it only if this request is still
        // current when the read finishes.
        PhotoInformation.Present(item, null, "Loading photo info…", Photo.IsOpen);
        // Not awaited here. The task is kept so the check routine can await the latest read.
        _photoInfoTask = ReadPhotoInfoAsync(item, cancellation);
    }

    /// <summary>
    /// Reads the file details for one item and presents them, or an error message, only while the
    /// request is still current. Cancellation is swallowed silently, and the method always disposes
    /// the source it was given.
    /// </summary>
    private async Task ReadPhotoInfoAsync(MediaItem item, CancellationTokenSource cancellation)
    {
        try
        {
            // Uses the delegate when one is set; otherwise it reads the file directly.
            PhotoFileDetails details = _photoInfoReaderForVerification is null
                ? await PhotoFileDetailsReader.ReadAsync(item, cancellation.Token)
                : await _photoInfoReaderForVerification(item, cancellation.Token);
            // Example: the pane shows photo A and the user moves to B. A's source is cancelled and
            // replaced, so when A's read returns this check fails and B's panel is left alone.
            if (IsCurrentInfoRequest(item, cancellation))
            {
                PhotoInformation.Present(item, null, "", Photo.IsOpen, details);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            // Failures other than cancellation are recorded. A message is shown only if the
            // request is still current.
            InternalDiagnostics.Record("photo-info.quick", error);
            if (IsCurrentInfoRequest(item, cancellation))
            {
                PhotoInformation.Present(
                    item,
                    null,
                    "File details are unavailable. Check that the file’s drive is connected.",
                    Photo.IsOpen);
            }
        }
        finally
        {
            // Clears the field only if no newer refresh has replaced it, so a late finish cannot
            // erase the newer request.
            if (ReferenceEquals(cancellation, _photoInfoRequest))
            {
                _photoInfoRequest = null;
            }
            // Disposed here in every outcome, because this task, not RefreshPhotoInfo, owns the
            // source.
            cancellation.Dispose();
        }
    }

    /// <summary>
    /// All five conditions must hold: the page is not leaving, the source is not cancelled, the
    /// pane is open, this source is still the current one, and the viewer's current item has the
    /// requested item's key. The key test also catches a move that has not yet started a new
    /// refresh.
    /// </summary>
    private bool IsCurrentInfoRequest(
        MediaItem item,
        CancellationTokenSource cancellation)
        => !_leaving
            && !cancellation.IsCancellationRequested
            && QuickInfoSplit.IsPaneOpen
            && ReferenceEquals(cancellation, _photoInfoRequest)
            && Photo.CurrentInfoItem?.Key == item.Key;

    private void InfoHostResized(object sender, SizeChangedEventArgs args)
    {
        // Below 1000 units wide the pane overlays the photo instead of narrowing it.
        QuickInfoSplit.DisplayMode = args.NewSize.Width < 1000
            ? SplitViewDisplayMode.Overlay
            : SplitViewDisplayMode.Inline;
        // The pane is 340 units wide but shrinks to leave a 32-unit margin and never goes below
        // zero. For example, a width of 300 gives 268, and a width of 20 gives 0.
        QuickInfoSplit.OpenPaneLength = Math.Min(340, Math.Max(0, args.NewSize.Width - 32));
    }

    /// <summary>
    /// Opens Explorer with the current item's file selected. Nothing happens when the item has no
    /// path.
    /// </summary>
    private void RevealInfoFile()
    {
        string? path = Photo.CurrentInfoItem?.Path;
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        try
        {
            // The "/select," switch and the path are passed as separate list entries. The returned
            // process object is disposed at once, and a null result is tolerated.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                UseShellExecute = true,
                ArgumentList = { "/select,", path }
            })?.Dispose();
        }
        catch (Exception error)
        {
            // Errors starting Explorer are recorded and not rethrown, so the panel stays usable.
            InternalDiagnostics.Record("photo-info.reveal", error);
        }
    }

    /// <summary>
    /// Drives the info toggle through its automation pattern and checks that the panel opens with
    /// the file's name, pixel size and path without loading the folder. It captures light and dark
    /// screenshots, then checks that a delayed response for the previous photo cannot overwrite the
    /// next photo's details.
    /// </summary>
    private async Task VerifyPhotoInfoAsync(string output, Action<bool, string> check)
    {
        // Verify the native photo-only action: the visible expanded Info
        // ToggleButton owns open/close state and opens the native panel in this
        // same window.
        ToggleButton button = (ToggleButton)Photo.FindName("MinimalInfoButton");
        // Toggling through the automation peer follows the same route as a click.
        IToggleProvider? toggle = FrameworkElementAutomationPeer.CreatePeerForElement(button)?
            .GetPattern(PatternInterface.Toggle) as IToggleProvider;
        if (toggle is null)
        {
            throw new InvalidOperationException("Photo info is missing its native toggle pattern.");
        }
        // Recorded before any move so the later checks can tell the two photos apart.
        string first = Photo.CurrentOriginalPath!;
        MediaItem item = Photo.CurrentInfoItem!;
        toggle.Toggle();
        // Awaits the read that opening the pane started, so the panel is filled before its text is
        // inspected.
        await _photoInfoTask;
        UpdateLayout();
        check(button.IsEnabled && button.ActualWidth >= 32
            && button.ActualHeight >= 32 && QuickInfoSplit.IsPaneOpen
            && button.IsChecked == true,
            "The visible photo-only Info icon opens a native details panel without leaving quick view");
        check(((TextBlock)PhotoInformation.FindName("DetailName")).Text == item.Name
            && ((TextBlock)PhotoInformation.FindName("DetailFile")).Text.Contains("px")
            && ((TextBlock)PhotoInformation.FindName("DetailSource")).Text.Contains(first),
            "Quick-view info reads the actual file name, dimensions, size and path without library access");
        check(_photos?.FolderLoaded == false, "Opening photo info does not enumerate the folder");
        FrameworkElement shell = (FrameworkElement)App.MainWindowInstance.Content;
        foreach (ElementTheme theme in new[] { ElementTheme.Light, ElementTheme.Dark })
        {
            shell.RequestedTheme = theme;
            await Task.Delay(150);
            await MainPage.CaptureAssetShellAsync(shell, output, $"quick-info-{theme.ToString().ToLowerInvariant()}.png");
        }
        // These details are read now and released later as the late response for the first photo.
        PhotoFileDetails info = await PhotoFileDetailsReader.ReadAsync(item, _lifetime.Token);
        var late = new TaskCompletionSource<PhotoFileDetails>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // A read for the first photo now waits on the completion source, while other photos read
        // normally.
        _photoInfoReaderForVerification = (media, token) =>
            media.Path == first ? late.Task : PhotoFileDetailsReader.ReadAsync(media, token);
        // Starts a first-photo read that cannot finish until late is completed.
        RefreshPhotoInfo();
        // Kept so it can be awaited after its result is released.
        Task staleRequest = _photoInfoTask;
        // The move raises ItemChanged, which refreshes the pane and cancels the pending
        // first-photo request.
        await MoveAsync(1);
        await _photoInfoTask;
        check(QuickInfoSplit.IsPaneOpen && ((TextBlock)PhotoInformation.FindName("DetailName")).Text
            == Photo.CurrentInfoItem!.Name, "The open quick-view info panel follows next-photo navigation");
        // Releases the stale result. IsCurrentInfoRequest must reject it, because its source was
        // cancelled and replaced.
        late.SetResult(info);
        await staleRequest;
        check(((TextBlock)PhotoInformation.FindName("DetailSource")).Text.Contains(Photo.CurrentOriginalPath!)
            && Photo.CurrentOriginalPath != first, "A delayed previous-photo metadata response cannot replace the current photo info");
        // Restores direct reads before the pane is closed.
        _photoInfoReaderForVerification = null;
        toggle.Toggle();
        check(!QuickInfoSplit.IsPaneOpen && button.IsChecked == false,
            "The Info icon toggles closed and stays synchronized with the pane");
        // Returns to the starting photo so the later zoom and crop checks see it.
        await MoveAsync(-1);
    }

    /// <summary>
    /// Runs the whole quick-view check sequence, recording each check's text and every failure. It
    /// writes a JSON summary into the output directory even when an exception stops the sequence
    /// partway.
    /// </summary>
    private async Task VerifyQuickViewAsync(string output)
    {
        // A relative path is rejected before the try block, so in that case no JSON is written.
        if (!Path.IsPathFullyQualified(output))
        {
            throw new ArgumentException("Quick-view output must be absolute.");
        }
        Directory.CreateDirectory(output);
        List<string> checks = [], errors = [];
        // When the variable is unset the scenario is "valid". Any other value runs only the
        // error-display checks.
        string scenario = Environment.GetEnvironmentVariable("SYVODOR_QUICKVIEW_SCENARIO")
            ?? "valid";
        // Every check is listed, and failures are also added to errors, so Success is true only
        // when errors stays empty.
        void check(bool condition, string text)
        {
            checks.Add(text);
            if (!condition) errors.Add(text);
        }

        MainWindow window = (MainWindow)App.MainWindowInstance;
        var shell = (FrameworkElement)window.Content;
        // Captured first so later checks can confirm quick view left the saved preference
        // unchanged.
        bool savedUpscale = UserPreferences.Flag("allowUpscale");
        // Size at start, later compared with the policy's initial bounds.
        SizeInt32 initial = window.AppWindow.Size;
        // Falls back to 1 when the shell has no XamlRoot yet.
        double mainRasterization = shell.XamlRoot?.RasterizationScale ?? 1;

        // Exercises inline crop on one photo. It covers starting crop from the button, overlay
        // alignment, preset editing, cropped-only preview pixels, round trips to the platform
        // banner mode, arrows, Escape, reopening and Cancel, and finally confirms the folder and
        // the original bytes are unchanged. The finally block closes the layout editor, cancels
        // crop and restores the recipe store.
        async Task VerifyInlineCropAsync(Button button, string path, string label)
        {
            Image displayedImage = (Image)Photo.FindName("Picture");
            byte[] originalBytes = await File.ReadAllBytesAsync(path);
            string photoDirectory = Path.GetDirectoryName(path)!;

            // Sorted case-insensitively so the listings before and after can be compared element
            // by element.
            string[] folderFiles() => Directory.EnumerateFiles(photoDirectory)
                .Order(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            // Snapshot of viewer and button state that is appended to every failure message.
            string describeCropState() =>
                $"IsCropping={Photo.IsCropping}; CropReady={Photo.CropReady}; IsOpen={Photo.IsOpen}; HasPhoto={Photo.HasPhoto}; "
                + $"CropButton.Enabled={button.IsEnabled}; CropButton.Loaded={button.IsLoaded}; CropButton.Visibility={button.Visibility}; "
                + $"CropButton.Size={button.ActualWidth}x{button.ActualHeight}; LoadingIndicator.Active={((ProgressRing)Photo.FindName("LoadingIndicator")).IsActive}; "
                + $"CropNotice={((InfoBar)Photo.FindName("CropNotice")).Severity}: {((InfoBar)Photo.FindName("CropNotice")).Message}; Source={Photo.CurrentOriginalPath}";

            string[] filesBefore = folderFiles();
            // Native window handles present before cropping. Later SetEquals comparisons prove no
            // window was added or removed.
            HashSet<nint> windows = MainPage.CropVerificationWindowHandles();
            PlatformLayoutEditor layout = Photo.PlatformEditorForVerification;
            PlatformLayoutRecipes savedRecipes = layout.RecipesForVerification;
            // Recipes go to a uniquely named folder under the output directory; the previous store
            // is restored in finally.
            layout.RecipesForVerification = new PlatformLayoutRecipes(
                Path.Combine(output, "quick-layout-recipes-" + Guid.NewGuid().ToString("N")));

            // Polls every 25 ms for up to 5 seconds, runs a layout pass, then throws with the
            // state snapshot if the condition still fails.
            async Task waitFor(Func<bool> ready, string description)
            {
                DateTime until = DateTime.UtcNow.AddSeconds(5);
                while (!ready() && DateTime.UtcNow < until)
                {
                    await Task.Delay(25);
                }
                shell.UpdateLayout();
                if (!ready())
                {
                    throw new InvalidOperationException(label + ": " + description + "; " + describeCropState());
                }
            }

            try
            {
                // Waits until the crop button is loaded, enabled, visible, sized and on screen,
                // then invokes it through its automation pattern. A new peer each pass reflects
                // the current layout.
                DateTime cropDeadline = DateTime.UtcNow.AddSeconds(5);
                while (true)
                {
                    shell.UpdateLayout();
                    var peer = new ButtonAutomationPeer(button);
                    if (!Photo.IsCropping && button.IsLoaded && button.IsEnabled
                        && button.Visibility == Visibility.Visible
                        && button.ActualWidth > 0 && button.ActualHeight > 0
                        && !peer.IsOffscreen())
                    {
                        ((IInvokeProvider)peer.GetPattern(PatternInterface.Invoke)).Invoke();
                        break;
                    }
                    if (DateTime.UtcNow >= cropDeadline)
                    {
                        throw new InvalidOperationException(
                            label + ": Crop button did not become available after layout. " + describeCropState());
                    }
                    await Task.Delay(25);
                }

                cropDeadline = DateTime.UtcNow.AddSeconds(5);
                // Crop starts asynchronously, so this polls until both the cropping and ready
                // flags are set.
                while ((!Photo.IsCropping || !Photo.CropReady) && DateTime.UtcNow < cropDeadline)
                {
                    await Task.Delay(25);
                }
                if (!Photo.IsCropping || !Photo.CropReady)
                {
                    throw new InvalidOperationException(
                        label + ": inline crop did not become ready. " + describeCropState());
                }
                check(Photo.IsCropping && Photo.CropReady && Photo.CurrentOriginalPath == path,
                    label + ": Crop starts inline editing for the displayed original");
                shell.UpdateLayout();
                check(window.Content == shell
                    && ReferenceEquals(Photo.FindName("Picture"), displayedImage)
                    && windows.SetEquals(MainPage.CropVerificationWindowHandles()),
                    label + ": cropping uses the existing image and native window");
                check(((Button)Photo.FindName("CropSaveButton")).IsEnabled
                    && Photo.IsMinimal
                    && !VisualDescendants(shell).OfType<MainPage>().Any(),
                    label + ": inline Save copy is ready while the library remains unloaded");
                check(Photo.FindName("BannerButton") is null
                    && Photo.FindName("MinimalBannerButton") is null
                    && ((RadioButtons)Photo.FindName("CropMode")).SelectedIndex == 0,
                    label + ": photo-only viewing has one Crop action whose inspector offers both creation modes");
                ((Expander)Photo.FindName("CropExactBounds")).IsExpanded = true;
                shell.UpdateLayout();
                // The exact-bounds expander is opened first so its fields are laid out. Each named
                // element must have a size and lie inside the viewer, allowing one unit of slack
                // on every edge for rounding.
                check(new[] { "CropSaveButton", "CropCancelButton", "CropInspector" }.All(name =>
                    {
                        var element = (FrameworkElement)Photo.FindName(name);
                        Point origin = element.TransformToVisual(Photo).TransformPoint(default);
                        return element.ActualWidth > 0 && element.ActualHeight > 0
                            && origin.X >= -1 && origin.Y >= -1
                            && origin.X + element.ActualWidth <= Photo.ActualWidth + 1
                            && origin.Y + element.ActualHeight <= Photo.ActualHeight + 1;
                    })
                    && ((NumberBox)Photo.FindName("CropHeight")).IsEnabled
                    && ((CheckBox)Photo.FindName("CropPreviewCheck")).IsEnabled,
                    label + ": crop actions remain visible and exact dimensions and preview are accessible in the native inspector");

                // Taken before any edit. It serves later as the full-photo selection and as the
                // size for the sample capture.
                PhotoCropRegion fullRegion = Photo.CropRegionForVerification;
                StorageFile file = await StorageFile.GetFileFromPathAsync(path);
                using (IRandomAccessStreamWithContentType stream = await file.OpenReadAsync())
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                    // The checked casts throw rather than wrap if the decoder reports a size above
                    // int.MaxValue.
                    check(Photo.CropRegionForVerification == PhotoCropRegion.Full(
                            checked((int)decoder.OrientedPixelWidth),
                            checked((int)decoder.OrientedPixelHeight)),
                        label + ": the crop starts with the current photo's exact oriented dimensions");
                }

                Canvas canvas = (Canvas)Photo.FindName("CropSelectionCanvas");
                // The selection canvas extends 16 units beyond the fitted image on each side,
                // which the checks below subtract twice.
                double padding = 16;
                FrameworkElement cropViewport = (FrameworkElement)Photo.FindName("Viewport");

                string describeLayout()
                {
                    Point canvasOrigin = canvas.TransformToVisual(Photo).TransformPoint(default);
                    Point innerOrigin = canvas.TransformToVisual(Photo).TransformPoint(new Point(padding, padding));
                    Point imageOrigin = displayedImage.TransformToVisual(Photo).TransformPoint(default);
                    Point viewportOrigin = cropViewport.TransformToVisual(Photo).TransformPoint(default);
                    return $"CurrentFit={Photo.CurrentFit.Width:R}x{Photo.CurrentFit.Height:R}, scale={Photo.CurrentFit.Scale:R}; "
                        + $"CanvasActual={canvas.ActualWidth:R}x{canvas.ActualHeight:R}, CanvasRequested={canvas.Width:R}x{canvas.Height:R}, "
                        + $"CanvasOrigin={canvasOrigin.X:R},{canvasOrigin.Y:R}, InnerOrigin={innerOrigin.X:R},{innerOrigin.Y:R}; "
                        + $"ImageActual={displayedImage.ActualWidth:R}x{displayedImage.ActualHeight:R}, ImageRequested={displayedImage.Width:R}x{displayedImage.Height:R}, "
                        + $"ImageOrigin={imageOrigin.X:R},{imageOrigin.Y:R}; Viewport={cropViewport.ActualWidth:R}x{cropViewport.ActualHeight:R}, "
                        + $"ViewportOrigin={viewportOrigin.X:R},{viewportOrigin.Y:R}, Viewer={Photo.ActualWidth:R}x{Photo.ActualHeight:R}, "
                        + $"RasterizationScale={shell.XamlRoot?.RasterizationScale:R}";
                }

                // Requested sizes must match the fit within 0.01, and actual sizes must match the
                // requested ones within 1. For example, a fit of 800x600 needs a canvas of 832x632
                // and an image of 800x600.
                bool overlayMatchesFit()
                {
                    shell.UpdateLayout();
                    return canvas.ActualWidth > 0 && canvas.ActualHeight > 0
                        && Math.Abs(canvas.Width - 2 * padding - Photo.CurrentFit.Width) <= 0.01
                        && Math.Abs(canvas.Height - 2 * padding - Photo.CurrentFit.Height) <= 0.01
                        && Math.Abs(displayedImage.Width - Photo.CurrentFit.Width) <= 0.01
                        && Math.Abs(displayedImage.Height - Photo.CurrentFit.Height) <= 0.01
                        && Math.Abs(canvas.ActualWidth - canvas.Width) <= 1
                        && Math.Abs(canvas.ActualHeight - canvas.Height) <= 1
                        && Math.Abs(displayedImage.ActualWidth - displayedImage.Width) <= 1
                        && Math.Abs(displayedImage.ActualHeight - displayedImage.Height) <= 1;
                }

                string layoutBefore = describeLayout();
                bool layoutReady = overlayMatchesFit();
                // Recorded for the message, to show whether the first measurement had already
                // matched.
                bool waitedForLayout = !layoutReady;
                DateTime layoutDeadline = DateTime.UtcNow.AddSeconds(5);
                while (!layoutReady && DateTime.UtcNow < layoutDeadline)
                {
                    await Task.Delay(25);
                    layoutReady = overlayMatchesFit();
                }
                // The canvas's inner corner, inside the padding, must sit on the image's top-left
                // corner within one unit.
                Point overlayOrigin = canvas.TransformToVisual(Photo).TransformPoint(new Point(padding, padding));
                Point pictureOrigin = displayedImage.TransformToVisual(Photo).TransformPoint(default);
                check(layoutReady
                    && Math.Abs(canvas.ActualWidth - 2 * padding - Photo.CurrentFit.Width) <= 1
                    && Math.Abs(canvas.ActualHeight - 2 * padding - Photo.CurrentFit.Height) <= 1
                    && Math.Abs(overlayOrigin.X - pictureOrigin.X) <= 1
                    && Math.Abs(overlayOrigin.Y - pictureOrigin.Y) <= 1,
                    label + ": the inline overlay remains aligned to the fitted photo; "
                    + $"WaitedForLayout={waitedForLayout}, LayoutReady={layoutReady}; Before: {layoutBefore}; After: {describeLayout()}");

                ComboBox aspect = (ComboBox)Photo.FindName("CropAspect");
                // Selects a preset ratio. Editing one dimension afterwards must switch back to
                // index 0 and leave the other dimension as the preset set it.
                aspect.SelectedIndex = 2;
                PhotoCropRegion presetRegion = Photo.CropRegionForVerification;
                // Half the preset width, never below 1. For example, a preset width of 1201 gives
                // 600.
                int halfWidth = Math.Max(1, presetRegion.Width / 2);
                ((NumberBox)Photo.FindName("CropWidth")).Value = halfWidth;
                check(Photo.CropRegionForVerification.Width == halfWidth
                    && Photo.CropRegionForVerification.Height == presetRegion.Height
                    && aspect.SelectedIndex == 0,
                    label + ": a preset can be edited freely without changing the other dimension");

                PhotoCropRegion editedRegion = Photo.CropRegionForVerification;
                // Beginning crop again while already cropping must keep the current selection.
                await Photo.BeginCropAsync();
                check(Photo.CropRegionForVerification == editedRegion
                    && windows.SetEquals(MainPage.CropVerificationWindowHandles()),
                    label + ": entering crop again preserves the current selection and existing window");
                await MainPage.CaptureAssetShellAsync(
                    shell,
                    output,
                    "quick-crop-" + label.ToLowerInvariant().Replace(' ', '-') + ".png");

                CheckBox previewCheck = (CheckBox)Photo.FindName("CropPreviewCheck");
                // Sample points in photo pixels: one at 90% across and half-way down, and one at
                // the centre of the edited selection. The checks compare each sample in a
                // capture's second item, with a tolerance of 3, against the capture's first item
                // or against the full-photo samples.
                Point[] samples =
                [
                    new(fullRegion.Width * 0.9, fullRegion.Height * 0.5),
                    new(editedRegion.X + editedRegion.Width / 2d, editedRegion.Y + editedRegion.Height / 2d)
                ];
                // With preview off and the full region selected, fullSamples records the uncropped
                // photo at both points.
                previewCheck.IsChecked = false;
                Photo.SetCropRegionForVerification(fullRegion);
                var fullSamples = await MainPage.CaptureCropPreviewSamplesAsync(
                    Photo, fullRegion.Width, fullRegion.Height, samples);
                Photo.SetCropRegionForVerification(editedRegion);
                // Kept to prove the preview clips the existing source rather than swapping it.
                ImageSource originalSource = displayedImage.Source;
                ((IToggleProvider)new CheckBoxAutomationPeer(previewCheck)
                    .GetPattern(PatternInterface.Toggle)).Toggle();
                var previewSamples = await MainPage.CaptureCropPreviewSamplesAsync(
                    Photo, fullRegion.Width, fullRegion.Height, samples);
                check(previewCheck.IsChecked == true
                    && Photo.CropRegionForVerification == editedRegion
                    && displayedImage.Source == originalSource
                    && displayedImage.Clip is not null
                    && MainPage.CropPreviewMasksHidden(Photo)
                    && MainPage.CropPreviewHandlesVisible(Photo),
                    label + ": cropped-only preview preserves the original and selection with all resize handles available");
                check(MainPage.CropPreviewPixelsMatch(previewSamples.Item2[0], previewSamples.Item1, 3)
                    && MainPage.CropPreviewPixelsMatch(previewSamples.Item2[1], fullSamples.Item2[1], 3),
                    label + ": photo-only preview renders excluded pixels as the background and keeps the selected image visible");
                await MainPage.CaptureAssetShellAsync(
                    shell,
                    output,
                    "quick-crop-preview-" + label.ToLowerInvariant().Replace(' ', '-') + ".png");

                ((RadioButtons)Photo.FindName("CropMode")).SelectedIndex = 1;
                // Choosing mode 1 should close free crop and open the platform layout editor
                // inside the same viewer.
                await waitFor(
                    () => layout.IsActive && layout.IsReady && layout.CanSwitchMode && !Photo.IsCropping,
                    "Platform banner did not open from Crop");
                check(Photo.IsMinimal
                    && Photo.CurrentOriginalPath == path
                    && displayedImage.Clip is null
                    && windows.SetEquals(MainPage.CropVerificationWindowHandles())
                    && !VisualDescendants(shell).OfType<MainPage>().Any(),
                    label + ": Platform banner opens from the same Crop editor without a new window, stale clip or library page");
                await layout.SelectPresetForVerificationAsync("x-header");
                // A fit followed by a small pan gives a distinctive placement that the later round
                // trip must preserve exactly.
                PlatformComposition placed = layout.CompositionForVerification.Fit().Pan(11, -7);
                layout.SetCompositionForVerification(placed);
                await MainPage.CaptureAssetShellAsync(
                    shell,
                    output,
                    "quick-platform-" + label.ToLowerInvariant().Replace(' ', '-') + ".png");
                // The mode switch is only used once the editor reports it can switch, so this
                // waits before choosing Free.
                await waitFor(
                    () => layout.CanSwitchMode,
                    "The saved layout did not finish loading before the Free crop switch");
                ((RadioButtons)layout.FindName("LayoutMode")).SelectedIndex = 0;
                await waitFor(
                    () => Photo.IsCropping && Photo.CropReady && !layout.IsActive,
                    "Free crop did not resume");
                var resumedSamples = await MainPage.CaptureCropPreviewSamplesAsync(
                    Photo, fullRegion.Width, fullRegion.Height, samples);
                check(Photo.CropRegionForVerification == editedRegion
                    && previewCheck.IsChecked == true
                    && displayedImage.Clip is not null
                    && MainPage.CropPreviewPixelsMatch(resumedSamples.Item2[0], resumedSamples.Item1, 3)
                    && MainPage.CropPreviewPixelsMatch(resumedSamples.Item2[1], fullSamples.Item2[1], 3),
                    label + ": switching modes restores the unsaved free-crop selection and its exact cropped-only preview");

                ((RadioButtons)Photo.FindName("CropMode")).SelectedIndex = 1;
                await waitFor(
                    () => layout.IsActive && layout.IsReady && layout.CanSwitchMode,
                    "Platform banner did not resume");
                check(layout.CompositionForVerification == placed
                    && ((ComboBox)layout.FindName("PresetPicker")).SelectedItem is PlatformPreset { Id: "x-header" }
                    && displayedImage.Clip is null,
                    label + ": another mode round trip preserves the unsaved banner placement and its last preset");
                ((RadioButtons)layout.FindName("LayoutMode")).SelectedIndex = 0;
                await waitFor(
                    () => Photo.IsCropping && Photo.CropReady && !layout.IsActive,
                    "Free crop did not resume for navigation checks");

                // Index and folder state are captured to show that arrows change nothing while
                // crop is active.
                int index = Photo.CurrentIndex;
                bool? folderLoaded = _photos?.FolderLoaded;
                // MoveAsync returns early while the viewer is editing, so this call should leave
                // everything unchanged.
                await MoveAsync(1);
                check(Photo.IsCropping
                    && Photo.CropReady
                    && Photo.CurrentOriginalPath == path
                    && Photo.CurrentIndex == index
                    && Photo.CropRegionForVerification == editedRegion
                    && _photos?.FolderLoaded == folderLoaded,
                    label + ": quick-view arrow navigation preserves the crop without enumerating or changing photos");

                // Expand passes Escape to the crop first. When HandleCropEscape returns true the
                // page stays in quick view.
                Expand();
                shell.UpdateLayout();
                check(!Photo.IsCropping
                    && Photo.IsOpen
                    && Photo.HasPhoto
                    && Photo.IsMinimal
                    && Photo.CurrentOriginalPath == path
                    && displayedImage.Clip is null
                    && !_leaving
                    && VisualDescendants(shell).OfType<QuickViewPage>().Any(page => page == this)
                    && !VisualDescendants(shell).OfType<MainPage>().Any()
                    && windows.SetEquals(MainPage.CropVerificationWindowHandles()),
                    label + ": the Escape route cancels crop and stays in the same quick-view window");
                if (_leaving)
                {
                    throw new InvalidOperationException(label + ": Escape unexpectedly left quick view during cropping.");
                }

                // After Escape, cropping restarts from the whole photo, which the next check
                // confirms.
                await Photo.BeginCropAsync();
                if (!Photo.IsCropping || !Photo.CropReady)
                {
                    throw new InvalidOperationException(
                        label + ": crop did not reopen after Escape. " + describeCropState());
                }
                var reopenedSamples = await MainPage.CaptureCropPreviewSamplesAsync(
                    Photo, fullRegion.Width, fullRegion.Height, samples);
                check(Photo.CropRegionForVerification == fullRegion
                    && previewCheck.IsChecked == true
                    && MainPage.CropPreviewPixelsMatch(reopenedSamples.Item2[0], fullSamples.Item2[0], 3),
                    label + ": reopening crop retains the preview choice and reveals the whole photo without the previous clip");

                // Re-applies an edit so that Cancel has something to discard.
                Photo.SetCropRegionForVerification(editedRegion);
                shell.UpdateLayout();
                ((IInvokeProvider)new ButtonAutomationPeer((Button)Photo.FindName("CropCancelButton"))
                    .GetPattern(PatternInterface.Invoke)).Invoke();
                check(!Photo.IsCropping
                    && Photo.IsOpen
                    && Photo.HasPhoto
                    && Photo.IsMinimal
                    && Photo.CurrentOriginalPath == path
                    && button.IsEnabled
                    && displayedImage.Clip is null,
                    label + ": Cancel restores photo-only viewing of the same original");

                // The folder listing and the file's bytes must both match the snapshots taken
                // before cropping.
                bool untouched = filesBefore.AsSpan().SequenceEqual(folderFiles())
                    && Enumerable.SequenceEqual(originalBytes, await File.ReadAllBytesAsync(path));
                check(untouched,
                    label + ": canceling inline edits writes no files and leaves original bytes untouched");
                check(!Photo.AllowUpscale && UserPreferences.Flag("allowUpscale") == savedUpscale,
                    label + ": inline cropping preserves the saved full-viewer scaling preference");
                check(!VisualDescendants(shell).OfType<MainPage>().Any(),
                    label + ": canceling crop keeps the library unloaded");
            }
            finally
            {
                // Runs on success or on a throw, so the next call starts with no editor open, no
                // crop and the original recipe store.
                layout.Close();
                Photo.CancelCrop(true);
                layout.RecipesForVerification = savedRecipes;
            }
        }

        try
        {
            // The real process command line owns startup suppression: because this
            // checker launches the executable with the photo path, the app promotes
            // that same window into photo-only mode without creating the library grid.
            check(App.IsFileLaunchSession,
                "The real command-line file launch suppresses automatic processing for this session");
            check(Photo.IsMinimal, "The existing viewer starts in photo-only mode");
            check(!VisualDescendants(shell).OfType<MainPage>().Any(),
                "Quick view does not construct the library page");
            check(_photos is null || !_photos.FolderLoaded,
                "Initial opening does not enumerate the folder");
            // The valid scenario checks viewing, info, zoom, crop in both themes, resizing,
            // navigation and expansion. Any other scenario checks only the error display.
            if (scenario == "valid")
            {
                shell.UpdateLayout();
                check(Photo.HasPhoto && Photo.IsOpen,
                    "Quoted Unicode/spaced path opens the original photo");
                check(string.Equals(Photo.CurrentOriginalPath, _request?.Path,
                    StringComparison.OrdinalIgnoreCase),
                    "The selected file is displayed, not a catalog substitute");
                check(Photo.CurrentFit is { Width: > 0, Height: > 0 },
                    "The selected photo has a nonzero fitted viewport");
                RectInt32 workArea = DisplayArea.GetFromWindowId(window.AppWindow.Id,
                        DisplayAreaFallback.Nearest).WorkArea;
                // The expected size comes from the same policy applied to the nearest display's
                // work area. It is compared in physical pixels with the size captured at start.
                QuickViewWindowBounds expectedBounds = QuickViewWindowPolicy.InitialBounds(
                    workArea.X,
                    workArea.Y,
                    workArea.Width,
                    workArea.Height);
                check(initial.Width == expectedBounds.Width
                    && initial.Height == expectedBounds.Height,
                    "Initial quick-view window uses ninety percent of the monitor work area in physical pixels");
                // The scale must not exceed 1. It must equal 1, or the fitted image must fill the
                // viewer's width or height within one unit. For example, a 4000-pixel-wide photo
                // in a 1600-wide viewer fits to the width.
                check(Photo.CurrentFit.Scale <= 1
                    && (Math.Abs(Photo.CurrentFit.Scale - 1) <= 0.001
                        || Math.Abs(Photo.CurrentFit.Width - Photo.ActualWidth) <= 1
                        || Math.Abs(Photo.CurrentFit.Height - Photo.ActualHeight) <= 1),
                    "Photos open at original pixel size, fitting down only when the viewport is smaller");
                check(!Photo.AllowUpscale
                    && UserPreferences.Flag("allowUpscale") == savedUpscale,
                    "Quick view caps automatic enlargement without changing the full viewer's saved preference");
                await VerifyPhotoInfoAsync(output, check);

                var viewport = (FrameworkElement)Photo.FindName("Viewport");
                Point center = new(viewport.ActualWidth / 2, viewport.ActualHeight / 2);
                // A positive wheel delta at the viewport centre must zoom in. After that, arrows
                // pan the zoomed photo instead of moving to another photo.
                check(Photo.ZoomPhoto(480, center) && Photo.PhotoZoom > 1,
                    "Quick view supports wheel zoom");
                string? zoomed = Photo.CurrentOriginalPath;
                check(Photo.TryPanPhoto(VirtualKey.Right)
                    && Photo.CurrentOriginalPath == zoomed,
                    "Quick-view arrows pan without changing the zoomed photo");
                // A large negative delta returns to the fitted view. Panning then reports false,
                // so arrows navigate again.
                check(Photo.ZoomPhoto(-2_400, center)
                    && Photo.PhotoZoom == 1
                    && !Photo.TryPanPhoto(VirtualKey.Right),
                    "Zooming back to fit restores quick-view photo navigation");

                foreach (ElementTheme theme in new[] { ElementTheme.Light, ElementTheme.Dark })
                {
                    shell.RequestedTheme = theme;
                    // The delay lets theme resources apply before the button and its artwork are
                    // inspected.
                    await Task.Delay(250);
                    shell.UpdateLayout();
                    var cropButton = (Button)Photo.FindName("MinimalCropButton");
                    Point cropLocation = cropButton.TransformToVisual(Photo)
                        .TransformPoint(default);
                    check(cropButton.Visibility == Visibility.Visible && cropButton.IsEnabled
                        && cropButton.ActualWidth >= 80 && cropLocation.X >= 0
                        && cropLocation.X + cropButton.ActualWidth <= Photo.ActualWidth + 1,
                        $"{theme}: the labeled Crop button is visible inside the photo-only viewport");
                    // The artwork's source path must contain the folder for the active theme.
                    check(VisualDescendants(cropButton).OfType<Image>().Any(image =>
                        image.Source is SvgImageSource svg
                        && svg.UriSource.AbsolutePath.Contains(theme == ElementTheme.Dark ? "/dark/" : "/light/",
                            StringComparison.Ordinal)),
                        $"{theme}: photo-only Crop uses the matching theme artwork");
                    await MainPage.CaptureAssetShellAsync(
                        shell,
                        output,
                        $"quick-{theme.ToString().ToLowerInvariant()}.png");
                    await VerifyInlineCropAsync(
                        cropButton,
                        Photo.CurrentOriginalPath!,
                        theme.ToString());
                }
                // A small window exercises the overlay pane mode and the crop button's
                // reachability at narrow widths.
                window.AppWindow.Resize(new SizeInt32(720, 600));
                await Task.Delay(300);
                shell.UpdateLayout();
                SizeInt32 narrow = window.AppWindow.Size;
                check(Photo.CurrentFit.Width <= Photo.ActualWidth + 1
                    && Photo.CurrentFit.Height <= Photo.ActualHeight + 1,
                    "Resizing quick view keeps the photo inside the viewport without stretching");
                var narrowCropButton = (Button)Photo.FindName("MinimalCropButton");
                Point narrowCropLocation = narrowCropButton.TransformToVisual(Photo)
                    .TransformPoint(default);
                check(narrowCropButton.IsEnabled
                    && narrowCropLocation.X >= 0
                    && narrowCropLocation.X + narrowCropButton.ActualWidth
                    <= Photo.ActualWidth + 1,
                    "Narrow photo-only windows retain the visible Crop action");
                await MainPage.CaptureAssetShellAsync(shell, output, "quick-narrow.png");

                string? first = Photo.CurrentOriginalPath;
                await MoveAsync(1);
                // The first arrow triggers the folder load. The check expects the folder to hold
                // exactly two supported photos.
                check(_photos?.FolderLoaded == true && _photos.Paths.Count == 2,
                    "An explicit arrow reads only the current directory's supported photos");
                check(Photo.HasPhoto && Photo.CurrentOriginalPath != first,
                    "Right displays the next photo in filename order");
                check(((Image)Photo.FindName("Picture")).Clip is null,
                    "Navigating after cropped-only preview does not clip the next photo");
                await VerifyInlineCropAsync(
                    narrowCropButton,
                    Photo.CurrentOriginalPath!,
                    "After next-photo navigation");
                await MoveAsync(-1);
                check(Photo.HasPhoto && Photo.CurrentOriginalPath == first,
                    "Left returns to the selected photo");
                check(((Image)Photo.FindName("Picture")).Clip is null,
                    "Returning to the selected photo restores its full unclipped image");
                check(window.AppWindow.Size.Width == narrow.Width
                    && window.AppWindow.Size.Height == narrow.Height,
                    "Photo navigation preserves a manually resized window");

                // Expand a normal restored quick-view session to a resized full window.
                window.AppWindow.Resize(new SizeInt32(1480, 960));
                // With crop already cancelled, Expand now leaves quick view instead of being
                // consumed by the crop.
                Expand();

                MainPage? main = null;
                // Polls every 100 ms for up to 10 seconds until the main page shows the external
                // photo.
                DateTime deadline = DateTime.UtcNow.AddSeconds(10);
                do
                {
                    await Task.Delay(100);
                    main = VisualDescendants(shell).OfType<MainPage>().FirstOrDefault();
                }
                while (main?.ExternalPhotoIsDisplayed != true && DateTime.UtcNow < deadline);
                check(main?.ExternalPhotoIsDisplayed ?? false,
                    "Leaving minimal mode displays the same external photo in the full app");
                check(main?.AutomaticProcessingIsDisabled ?? false,
                    "Leaving minimal mode cannot start automatic metadata or paid AI work");
                check(!VisualDescendants(shell).OfType<QuickViewPage>().Any(),
                    "The lightweight page is released on expansion");
                if (main is not null)
                {
                    check(await main.VerifyExternalPhotoInfoAsync(),
                        "The full-view Info button opens file details for an Explorer photo without a library connection");
                }
                await MainPage.CaptureAssetShellAsync(shell, output, "quick-expanded.png");
                // Runs only when the folder yielded a second path, which becomes the library photo
                // for the transition check.
                if (main is not null && _photos?.Paths?.Count > 1)
                {
                    check(await main.VerifyExternalGalleryTransitionAsync(_photos.Paths[1]),
                        "Switching to a library photo clears the external-file sequence and displays the exact new target");
                }
            }
            else
            {
                // Passes when no photo is shown and either the open error is visible or the viewer
                // has an unavailable message.
                check(!Photo.HasPhoto && (OpenError.Visibility == Visibility.Visible
                    || Photo.UnavailableMessage is not null),
                    "Missing, corrupt or unsupported files show an explicit error instead of opening unrelated media");
                check(ExpandHint.Visibility == Visibility.Visible,
                    "The full-app escape action remains visible after an error");
                check(!((Button)Photo.FindName("MinimalCropButton")).IsEnabled,
                    "Unavailable photos cannot enter inline crop for a stale file");
                check(!Photo.IsCropping,
                    "An unavailable photo cannot retain a stale crop selection");
                await MainPage.CaptureAssetShellAsync(shell, output, "quick-error.png");
            }
        }
        catch (Exception error)
        {
            // An exception becomes an error entry, so the JSON below is still written, with
            // Success false.
            errors.Add(error.ToString());
        }

        // Indented summary saved as quick-view.json. Version is null when the assembly carries no
        // version.
        string json = JsonSerializer.Serialize(new
        {
            Success = errors.Count == 0,
            Checks = checks,
            Errors = errors,
            Scenario = scenario,
            NativeStartupOnly = false,
            LibraryConstructed = false,
            ExternalViewerUsed = false,
            MainRasterizationScale = mainRasterization,
            InitialSize = new { initial.Width, initial.Height },
            Version = typeof(App).Assembly.GetName().Version?.ToString()
        }, new JsonSerializerOptions { WriteIndented = true });
        await File.WriteAllTextAsync(Path.Combine(output, "quick-view.json"), json);
    }

    /// <summary>
    /// Gives the window direct access to the viewer so it can close it.
    /// </summary>
    internal CanvasViewer PhotoViewerForWindowClose => Photo;

    internal void AttachWindow(MainWindow window) => _hostWindow = window;
    
    /// <summary>
    /// Replaces the photo set with the pasted file, opens it and starts the capture crop. It then
    /// records the file in the capture inbox and notifies the window. Resetting the folder load
    /// makes the next arrow read the pasted file's folder.
    /// </summary>
    internal async Task OpenPastedImageAsync(string path)
    {
        if (_leaving)
        {
            return;
        }

        _pastedCapture = true;
        _photos = new LocalPhotoSet(path);
        _navigationSetup = null;
        Photo.Visibility = Visibility.Visible;
        OpenError.Visibility = Visibility.Collapsed;
        await Photo.OpenAsync();
        // Checked after opening, because Expand or Shutdown may run during the await.
        if (_leaving)
        {
            return;
        }

        await Photo.BeginCaptureCropAsync();
        Photo.Focus(FocusState.Programmatic);
        // A failure to record the file is logged and does not stop the window notification below.
        try
        {
            await new CaptureInbox().RecordAsync(path);
        }
        catch (Exception error)
        {
            InternalDiagnostics.Record("screenshots.paste.record", error);
        }
        _hostWindow?.QuickPhotoImagePasted?.Invoke(path);
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Null when the parameter is not a PhotoOpenRequest, which makes PageLoaded show the error
        // text.
        _request = e.Parameter as PhotoOpenRequest;
    }

    /// <summary>
    /// Runs once. It opens the requested photo or shows an error, then either runs the check
    /// sequence or waits 4.5 seconds to hide the expand hint.
    /// </summary>
    private async void PageLoaded(object sender, RoutedEventArgs e)
    {
        if (_loaded)
        {
            return;
        }

        _loaded = true;
        // Yielding lets Loaded finish before the photo opens. The following check covers Expand or
        // Shutdown running in the meantime.
        await Task.Yield();
        if (_leaving)
        {
            return;
        }

        string? path = _request?.Path;
        if (path is not null)
        {
            _photos = new LocalPhotoSet(path);
            await Photo.OpenAsync();
            // Capture crop starts only when the request asked for it and the photo actually
            // opened.
            if (_request!.CaptureCrop && Photo.HasPhoto && !_leaving)
            {
                await Photo.BeginCaptureCropAsync();
            }
            Photo.UpdateLayout();
            if (Photo.HasPhoto)
            {
                // The window's ready callback runs only when a photo is shown and the page is not
                // leaving; focus then goes to the viewer.
                Action? quickPhotoReady = _hostWindow?.QuickPhotoReady;
                if (quickPhotoReady is not null && !_leaving)
                {
                    quickPhotoReady();
                    Photo.Focus(FocusState.Programmatic);
                }
            }
        }
        else
        {
            Photo.Visibility = Visibility.Collapsed;
            OpenError.Visibility = Visibility.Visible;
            // Fallback text for a request that carried no error of its own, or no request at all.
            OpenError.Text = _request?.Error
                ?? "Choose a photo with Open with → SyvoDor.";
            ExpandHint.Focus(FocusState.Programmatic);
        }

        string? verificationDirectory = Environment.GetEnvironmentVariable(
            "SYVODOR_QUICKVIEW_CHECK_DIR");
        // When the variable holds a path, the check sequence replaces the hint timer.
        if (!string.IsNullOrWhiteSpace(verificationDirectory))
        {
            await VerifyQuickViewAsync(verificationDirectory);
            return;
        }

        try
        {
            // Cancelled through _lifetime by Shutdown. The hint stays visible when no photo
            // opened.
            await Task.Delay(TimeSpan.FromMilliseconds(4500), _lifetime.Token);
            if (Photo.HasPhoto && !_leaving)
            {
                ExpandHint.Visibility = Visibility.Collapsed;
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Loads the folder for the current set and moves the viewer's index to where the shown photo
    /// sits in the loaded list.
    /// </summary>
    private async Task PrepareNavigationAsync()
    {
        // Local copy so that a paste replacing _photos during the load can be detected afterwards.
        LocalPhotoSet? photos = _photos;
        if (photos is null)
        {
            return;
        }

        // Prefers the viewer's current path and falls back to the set's selected path.
        string selected = Photo.CurrentOriginalPath ?? photos.SelectedPath;
        await photos.LoadFolderAsync(_lifetime.Token);
        // Rebases only if the page is not leaving, the same set is still active and the viewer is
        // open.
        if (!_leaving && ReferenceEquals(_photos, photos) && Photo.IsOpen)
        {
            Photo.RebaseIndex(photos.IndexOf(selected));
        }
    }

    /// <summary>
    /// Moves one photo in the given direction. The folder load is created on first use and shared
    /// by later calls.
    /// </summary>
    private async Task MoveAsync(int direction)
    {
        // Does nothing while the viewer is editing, so arrows cannot change photos during crop.
        if (_leaving || _photos is null || !Photo.IsOpen || Photo.IsEditing)
        {
            return;
        }

        LocalPhotoSet photos = _photos;
        try
        {
            // Because of ??=, concurrent moves await the same load, and it runs again only after a
            // paste resets it.
            await (_navigationSetup ??= PrepareNavigationAsync());
            // If a paste replaced the set during the await, this move is skipped.
            if (!_leaving && ReferenceEquals(_photos, photos))
            {
                await Photo.MoveAsync(direction);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Leaves quick view for the full window, carrying the current photo as external-photo state.
    /// It returns without leaving when the viewer uses Escape to end crop.
    /// </summary>
    private void Expand()
    {
        if (_leaving)
        {
            return;
        }

        if (Photo.HandleCropEscape())
        {
            return;
        }

        string? current = Photo.CurrentOriginalPath ?? _photos?.SelectedPath;
        // Falls back to the set's selected path when no photo is open; with neither, the state is
        // null. IsCapture is set for a pasted image or a capture-crop request.
        ExternalPhotoState? state = current is null ? null : new ExternalPhotoState(
            new LocalPhotoSet(current),
            current)
        {
            IsCapture = _pastedCapture || _request?.CaptureCrop == true
        };
        // Set before the hand-off so pending async work stops. It stays set even when no window is
        // found.
        _leaving = true;
        MainWindow? shellWindow = _hostWindow ?? App.MainWindowInstance as MainWindow;
        if (shellWindow is null)
        {
            return;
        }

        // The window takes the state, which may be null when no path was known.
        shellWindow.ExpandQuickPhoto(state);
    }

    /// <summary>
    /// Escape first closes an open info pane; a second press expands.
    /// </summary>
    private void ExpandInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
    {
        e.Handled = true;
        if (QuickInfoSplit.IsPaneOpen)
        {
            QuickInfoSplit.IsPaneOpen = false;
            Photo.Focus(FocusState.Programmatic);
            return;
        }
        Expand();
    }

    private void ExpandClicked(object sender, RoutedEventArgs e) => Expand();

    /// <summary>
    /// While editing, the key is left unhandled so the editor receives it. Otherwise panning a
    /// zoomed photo takes priority over moving to the previous photo.
    /// </summary>
    private async void PreviousInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
    {
        if (Photo.IsEditing)
        {
            return;
        }

        e.Handled = true;
        if (!Photo.TryPanPhoto(VirtualKey.Left))
        {
            await MoveAsync(-1);
        }
    }

    /// <summary>
    /// Same as PreviousInvoked in the other direction: pan a zoomed photo if possible, otherwise
    /// move to the next photo.
    /// </summary>
    private async void NextInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
    {
        if (Photo.IsEditing)
        {
            return;
        }

        e.Handled = true;
        if (!Photo.TryPanPhoto(VirtualKey.Right))
        {
            await MoveAsync(1);
        }
    }

    /// <summary>
    /// Marks the key handled only when the viewer actually panned, so other keys keep their normal
    /// routing.
    /// </summary>
    private void PanInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
        => e.Handled = Photo.TryPanPhoto(sender.Key);

    /// <summary>
    /// Marks the page as leaving, cancels everything tied to _lifetime and closes the viewer.
    /// </summary>
    internal void Shutdown()
    {
        _leaving = true;
        _lifetime.Cancel();
        Photo.Close();
    }

    /// <summary>
    /// Walks the visual tree lazily, depth first, yielding each child before its own descendants.
    /// The root itself is not yielded.
    /// </summary>
    internal static IEnumerable<DependencyObject> VisualDescendants(DependencyObject root)
    {
        for (int index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, index);
            yield return child;
            foreach (DependencyObject descendant in VisualDescendants(child))
            {
                yield return descendant;
            }
        }
    }
}

/*
 * Shows captured screenshots as a grid, opens one in a full viewer (Photo), and shows file details
 * for the current capture in a side pane. ActiveMedia is the viewer's current item while the
 * viewer is open, and the grid selection otherwise. Changes to it, and opening or closing the
 * pane, start a new info read. RefreshAsync reloads the grid from the capture inbox and restores
 * the selection and the viewer position. Capturing, copying, pasting and adding to the library go
 * through delegates that the owner of the control sets.
 */
using System.Diagnostics;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.System;

namespace SyvoDor.Controls;

public sealed partial class ScreenshotWorkspace : UserControl
{
    /// <summary>
    /// Source for the info read in flight. Each refresh replaces it, the read clears it when it
    /// ends, and unloading cancels it.
    /// </summary>
    CancellationTokenSource? _infoRequest;
    /// <summary>
    /// True while a promotion runs. It stops a second promotion from starting and keeps AddSelected
    /// disabled.
    /// </summary>
    bool _adding;
    /// <summary>
    /// Each RefreshAsync increments this. A load whose captured version no longer matches returns
    /// without touching the grid, so only the newest load is applied.
    /// </summary>
    int _loadVersion;

    void InitializePhotoInfo()
    {
        PhotoInformation.CloseRequested += () => InfoSplit.IsPaneOpen = false;
        PhotoInformation.ViewRequested += async () => await OpenSelectedAsync();
        PhotoInformation.FolderRequested += () =>
        {
            if (ActiveMedia is not { } media) return;
            try
            {
                // Explorer gets "/select," and the path as separate arguments, so it opens the
                // containing folder with the file selected.
                var start = new ProcessStartInfo("explorer.exe") { UseShellExecute = true };
                start.ArgumentList.Add("/select,");
                start.ArgumentList.Add(media.Path);
                // Only the returned process handle is disposed. Explorer is not waited on.
                Process.Start(start)?.Dispose();
            }
            catch (Exception ex)
            {
                InternalDiagnostics.Record("photo-info.reveal", ex);
            }
        };
        // Any change of the viewed or selected capture re-reads info. RefreshPhotoInfo returns
        // early while the pane is closed.
        ActiveMediaChanged += RefreshPhotoInfo;
        // Opening or closing the pane starts or cancels a read. It then notifies listeners so the
        // viewer's Info toggle matches the pane.
        InfoSplit.RegisterPropertyChangedCallback(SplitView.IsPaneOpenProperty, (_, _) =>
        {
            RefreshPhotoInfo();
            InfoVisibilityChanged?.Invoke();
        });
        Unloaded += (_, _) => _infoRequest?.Cancel();
        // The viewer's Info toggle opens and closes this pane, and shows whether it is open.
        Photo.InfoRequested += open => { if (open != IsInfoOpen) TogglePhotoInfo(); };
        InfoVisibilityChanged += () => Photo.SetInfoOpen(IsInfoOpen);
    }

    internal bool IsInfoOpen => InfoSplit.IsPaneOpen;
    internal event Action? InfoVisibilityChanged;

    /// <summary>
    /// Opening the pane needs an active capture. Without one, a message is shown and
    /// InfoVisibilityChanged is still raised, so the viewer's toggle is set back to closed.
    /// </summary>
    internal void TogglePhotoInfo()
    {
        if (!InfoSplit.IsPaneOpen && ActiveMedia is null)
        {
            ShowFeedback("Select a screenshot to view its information.", InfoBarSeverity.Informational);
            InfoVisibilityChanged?.Invoke();
            return;
        }
        // The IsPaneOpen callback registered above performs the refresh.
        InfoSplit.IsPaneOpen = !InfoSplit.IsPaneOpen;
    }

    void RefreshPhotoInfo()
    {
        // The previous read is cancelled first, so closing the pane or switching captures always
        // stops its result from being shown.
        _infoRequest?.Cancel();
        if (!InfoSplit.IsPaneOpen) return;
        // With nothing to show, the pane closes. That fires the callback again, which returns at
        // the closed-pane check.
        if (ActiveMedia is not { } media) { InfoSplit.IsPaneOpen = false; return; }

        var cancellation = new CancellationTokenSource();
        _infoRequest = cancellation;
        // A placeholder without file details is shown at once while the read runs.
        PhotoInformation.Present(media, null, notice: "Loading photo info…", viewing: Photo.IsOpen);
        // Exposed so callers can await the latest read.
        InfoReady = ReadPhotoInfoAsync(media, cancellation);
    }

    /// <summary>
    /// Starts completed, so awaiting it before any read returns at once.
    /// </summary>
    internal Task InfoReady { get; private set; } = Task.CompletedTask;

    async Task ReadPhotoInfoAsync(MediaItem media, CancellationTokenSource cancellation)
    {
        try
        {
            var details = await PhotoFileDetailsReader.ReadAsync(media, cancellation.Token);
            if (IsCurrentInfoRequest(cancellation, media))
                PhotoInformation.Present(media, null, notice: "", viewing: Photo.IsOpen, file: details);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            InternalDiagnostics.Record("photo-info.screenshot", ex);
            // On failure the capture is shown without file details, but only if this read is still
            // current.
            if (IsCurrentInfoRequest(cancellation, media))
                PhotoInformation.Present(media, null, notice: "The original file is unavailable. Showing saved information.", viewing: Photo.IsOpen);
        }
        finally
        {
            // The field is cleared only if it still points at this source, since a newer refresh
            // may already have replaced it. This method owns the source and always disposes it.
            if (ReferenceEquals(cancellation, _infoRequest)) _infoRequest = null;
            cancellation.Dispose();
        }
    }

    /// <summary>
    /// Stale results are rejected. Example: capture A is selected, then B, while A's read is
    /// running. RefreshPhotoInfo cancels A's source and installs B's, so A fails the first two
    /// checks.
    /// </summary>
    bool IsCurrentInfoRequest(CancellationTokenSource cancellation, MediaItem media) =>
        !cancellation.IsCancellationRequested
        && ReferenceEquals(cancellation, _infoRequest)
        && InfoSplit.IsPaneOpen
        && ActiveMedia?.Key == media.Key;

    /// <summary>
    /// Width 1200 gives an inline pane of min(340, 1168) = 340. Width 300 gives an overlay of 268.
    /// Width 20 gives 0.
    /// </summary>
    void InfoHostResized(object sender, SizeChangedEventArgs args)
    {
        InfoSplit.DisplayMode = args.NewSize.Width >= 1000 ? SplitViewDisplayMode.Inline : SplitViewDisplayMode.Overlay;
        InfoSplit.OpenPaneLength = Math.Min(340, Math.Max(0, args.NewSize.Width - 32));
    }
    /// <summary>
    /// A null delegate makes the matching action do nothing. AddRequested returns how many captures
    /// were added, and 0 is reported as already in the library.
    /// </summary>
    internal Func<Task>? CaptureRequested { get; set; }
    internal Func<MediaItem, Task>? CopyRequested { get; set; }
    internal Func<Task>? PasteRequested { get; set; }
    internal Func<IReadOnlyList<CaptureEntry>, Task<int>>? AddRequested { get; set; }
    internal CanvasViewer Viewer => Photo;
    internal int Count => _entries.Count;
    internal GridView GridForVerification => Captures;
    internal MediaItem? SelectedMedia => (Captures.SelectedItem as CaptureEntry)?.Media;
    internal MediaItem? ActiveMedia => Photo.IsOpen ? Photo.CurrentInfoItem : SelectedMedia;
    internal event Action? ActiveMediaChanged;

    /// <summary>
    /// When the viewer is already open, the call can only start or stop a slideshow, and not during
    /// editing. Otherwise it opens the selected capture.
    /// </summary>
    internal async Task OpenSelectedAsync(bool slideshow = false)
    {
        if (Photo.IsOpen)
        {
            if (slideshow && !Photo.IsEditing) await Photo.ToggleSlideshowAsync();
            return;
        }
        var path = SelectedMedia?.Path;
        if (path is not null) await OpenAsync(path, slideshow);
    }

    internal async Task CopyAsync()
    {
        if (Photo.IsOpen) await Photo.CopyImageAsync(showFeedback: true);
        else if (SelectedMedia is { } media && CopyRequested is not null) await CopyRequested(media);
    }
    /// <summary>
    /// Read on every refresh. The default yields no folders.
    /// </summary>
    internal Func<IEnumerable<string>> CaptureFolders { get; set; } = () => [];
    CaptureInbox _inbox = new(null);
    IReadOnlyList<CaptureEntry> _entries = [];
    /// <summary>
    /// Target thumbnail width, kept between 112 and 480 by SetThumbnailWidth.
    /// </summary>
    double _thumbnailWidth = 240;

    public ScreenshotWorkspace()
    {
        InitializeComponent();
        InitializePhotoInfo();
        Photo.SetBackDestination("Screenshots");
        // The viewer's indices point into the current _entries, and an index out of range yields
        // null. A refresh therefore rebases the viewer's index.
        Photo.ItemAt = async index => await Task.FromResult(index >= 0 && index < _entries.Count ? _entries[index].Media : null);
        Photo.BackRequested += async () => await ClosePhotoAsync();
        Photo.ItemChanged += _ => ActiveMediaChanged?.Invoke();
        // The order matters here. OpenAsync looks the path up in _entries, which contains the
        // pasted image only after it is recorded and the grid is reloaded.
        Photo.ImagePasted = async path =>
        {
            await _inbox.RecordAsync(path);
            await RefreshAsync();
            await OpenAsync(path, false);
        };
    }

    internal void UseInboxForVerification(CaptureInbox inbox) => _inbox = inbox;

    internal async Task RefreshAsync()
    {
        int version = ++_loadVersion;
        try
        {
            // Selected Ids are saved before the reload because replacing ItemsSource drops the
            // selection. They are re-applied below.
            var selected = Captures.SelectedItems.OfType<CaptureEntry>().Select(x => x.Id).ToHashSet();
            var entries = await _inbox.LoadAsync(CaptureFolders());
            if (version != _loadVersion) return;
            string? viewing = Photo.CurrentOriginalPath;
            _entries = entries;
            Captures.ItemsSource = _entries;
            if (Photo.IsOpen && viewing is not null)
            {
                // A case-insensitive path match keeps the viewer on the same image when the list
                // order changes.
                int index = entries.ToList().FindIndex(x => string.Equals(x.Path, viewing, StringComparison.OrdinalIgnoreCase));
                if (index >= 0) Photo.RebaseIndex(index);
            }
            foreach (var entry in entries.Where(x => selected.Contains(x.Id))) Captures.SelectedItems.Add(entry);
            Empty.Visibility = entries.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            // This also raises ActiveMediaChanged, so the info pane follows the restored
            // selection.
            UpdateSelection();
        }
        catch (Exception ex)
        {
            InternalDiagnostics.Record("screenshots.load", ex);
            // On failure _entries and the grid keep their previous contents.
            ShowFeedback("Couldn’t refresh screenshots. Your saved images are unchanged.", InfoBarSeverity.Error);
        }
    }

    void UpdateSelection()
    {
        Counts.Text = $"{_entries.Count:N0} captures · {Captures.SelectedItems.Count:N0} selected";
        AddSelected.IsEnabled = !_adding && Captures.SelectedItems.Count > 0;
        ActiveMediaChanged?.Invoke();
    }


    internal void SetThumbnailWidth(double width)
    {
        _thumbnailWidth = Math.Clamp(width, 112, 480);
        ResizeCaptures();
    }

    void CapturesResized(object sender, SizeChangedEventArgs args) => ResizeCaptures();

    /// <summary>
    /// Example: ActualWidth 1024 and thumbnail 240 give available 1000, columns (int)(1000/252) =
    /// 3, width floor(333.3) = 333, and height round(240*0.7+76) = 244. Nothing happens before the
    /// panel exists or while the grid is under 180 wide. Changes of one pixel or less are not
    /// applied.
    /// </summary>
    void ResizeCaptures()
    {
        if (Captures.ItemsPanelRoot is not ItemsWrapGrid panel || Captures.ActualWidth < 180) return;
        double available = Captures.ActualWidth - 24;
        int columns = Math.Max(1, (int)(available / (_thumbnailWidth + 12)));
        double width = Math.Max(150, Math.Floor(available / columns));
        if (Math.Abs(panel.ItemWidth - width) > 1) panel.ItemWidth = width;
        double height = Math.Round(_thumbnailWidth * 0.7 + 76);
        if (Math.Abs(panel.ItemHeight - height) > 1) panel.ItemHeight = height;
    }
    void SelectionChanged(object sender, SelectionChangedEventArgs args) => UpdateSelection();

    void ShowFeedback(string text, InfoBarSeverity severity)
    {
        Feedback.Message = text;
        Feedback.Severity = severity;
        Feedback.IsOpen = true;
    }

    async void PromoteClicked(object sender, RoutedEventArgs args) => await PromoteSelectionAsync();

    internal async Task PromoteSelectionAsync()
    {
        if (_adding || AddRequested is null || Captures.SelectedItems.Count == 0) return;
        // The selection is copied before any await, because the refresh afterwards replaces it.
        var selected = Captures.SelectedItems.Cast<CaptureEntry>().ToArray();
        // Set before the first await and reset in finally, so cancellation or failure still
        // re-enables the button.
        _adding = true;
        UpdateSelection();
        ShowFeedback("Adding selected screenshots to your library…", InfoBarSeverity.Informational);
        try
        {
            int added = await AddRequested(selected);
            ShowFeedback(added == 0
                ? "These screenshots are already in your library."
                : $"{added:N0} screenshots added to library. Originals stay here.",
                InfoBarSeverity.Success);
            await RefreshAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            InternalDiagnostics.Record("screenshots.promote", ex);
            ShowFeedback("Couldn’t add these screenshots yet. They are safe here; reconnect to your library and try again.", InfoBarSeverity.Error);
        }
        finally
        {
            _adding = false;
            UpdateSelection();
        }
    }

    /// <summary>
    /// An unknown path, or a viewer that refuses to leave its current edit, leaves everything as it
    /// is. Otherwise the grid is hidden and the viewer opens at the capture's index.
    /// </summary>
    internal async Task OpenAsync(string path, bool slideshow = false)
    {
        int index = _entries
            .ToList()
            .FindIndex(x => string.Equals(x.Path, path, StringComparison.OrdinalIgnoreCase));
        if (index < 0 || !await CanLeaveAsync()) return;
        Collection.Visibility = Visibility.Collapsed;
        await Photo.OpenAsync(index, slideshow);
        Photo.Focus(FocusState.Programmatic);
    }
    async void OpenCapture(object sender, DoubleTappedRoutedEventArgs args)
    {
        // Walks up from the tapped element to the first element whose DataContext is a
        // CaptureEntry, which is the tapped item.
        for (var source = args.OriginalSource as DependencyObject; source is not null; source = VisualTreeHelper.GetParent(source))
            if (source is FrameworkElement element && element.DataContext is CaptureEntry entry)
            {
                args.Handled = true;
                await OpenAsync(entry.Path);
                break;
            }
    }
    internal async Task<bool> CanLeaveAsync()
    {
        // An open drawing session must agree to close, and a crop in progress blocks leaving with
        // a notice.
        if (Photo.HasPhotoEditSession && !await Photo.RequestDrawingCloseAsync()) return false;
        if (Photo.IsEditing)
        {
            Photo.ShowCopyNotice("Finish or cancel your crop before switching views.", InfoBarSeverity.Informational);
            return false;
        }
        return true;
    }
    internal async Task ClosePhotoAsync()
    {
        if (!await CanLeaveAsync()) return;
        Photo.Close();
        Collection.Visibility = Visibility.Visible;
        // ActiveMedia now falls back to the grid selection, so listeners are told.
        ActiveMediaChanged?.Invoke();
    }

    async void WorkspaceKeyDown(object sender, KeyRoutedEventArgs args)
    {
        // Keys typed into text inputs are left alone.
        if (ImageClipboardMenu.IsTextInput(args.OriginalSource as DependencyObject)) return;
        if (!Photo.IsOpen && args.Key == VirtualKey.Enter && Captures.SelectedItem is CaptureEntry entry)
        { args.Handled = true; await OpenAsync(entry.Path); return; }
        if (Photo.IsOpen && args.Key == VirtualKey.Escape)
        {
            args.Handled = true;
            // Escape first cancels a crop. Only when there is none does it close the viewer.
            if (!Photo.HandleCropEscape()) await ClosePhotoAsync();
        }
        else if (Photo.IsOpen && !Photo.IsEditing && args.Key is VirtualKey.Left or VirtualKey.Right or VirtualKey.Up or VirtualKey.Down)
        {
            args.Handled = true;
            // Arrow keys pan a zoomed photo first. When no pan happens, Left and Right move to the
            // previous or next capture, and Up and Down do nothing more.
            if (!Photo.TryPanPhoto(args.Key) && args.Key is VirtualKey.Left or VirtualKey.Right)
                await Photo.MoveAsync(args.Key == VirtualKey.Left ? -1 : 1);
        }
    }

    async void CopyKey(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // While the viewer is open it handles copying itself.
        if (Photo.IsOpen || !ImageClipboardMenu.CanUseShortcut(XamlRoot)) return;
        args.Handled = true;
        await CopyAsync();
    }

    void WorkspaceContextRequested(UIElement sender, ContextRequestedEventArgs args)
    {
        if (Photo.IsOpen || ImageClipboardMenu.IsTextInput(args.OriginalSource as DependencyObject)) return;
        for (var source = args.OriginalSource as DependencyObject; source is not null; source = VisualTreeHelper.GetParent(source))
            if (source is FrameworkElement element && element.DataContext is CaptureEntry entry)
            {
                // Right-clicking an unselected capture makes it the only selection. Right-clicking
                // a selected one keeps a multi-selection.
                if (!Captures.SelectedItems.Contains(entry)) { Captures.SelectedItems.Clear(); Captures.SelectedItems.Add(entry); }
                break;
            }
        args.Handled = true;
        // The menu opens at the pointer position when one is available, and without a position
        // otherwise.
        ImageClipboardMenu.Show(ImageClipboardMenu.Create(
            SelectedMedia is not null,
            CopyAsync,
            async () => { if (PasteRequested is not null) await PasteRequested(); }), Captures, args.TryGetPosition(Captures, out var point) ? point : null);
    }


    async void CaptureClicked(object sender, RoutedEventArgs args) { if (CaptureRequested is not null) await CaptureRequested(); }
    async void RefreshClicked(object sender, RoutedEventArgs args) => await RefreshAsync();
    void SelectAllClicked(object sender, RoutedEventArgs args) => Captures.SelectAll();
    void ClearSelectionClicked(object sender, RoutedEventArgs args) => Captures.SelectedItems.Clear();
}

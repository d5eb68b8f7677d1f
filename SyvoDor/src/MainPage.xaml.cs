using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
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
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI;
using WinRT.Interop;

namespace SyvoDor;

/// <summary>
/// The library: the gallery of the library's items, the viewer for them and for a photo opened
/// from outside the library, and the workspaces (People, Screenshots, Paint, the video editor). At start the
/// gallery shows the last startup snapshot at once, then what the library back end answers; each
/// refresh saves a new snapshot.
/// </summary>
public sealed partial class MainPage : Page
{
    /// <summary>Items read per library request; more are read as the gallery scrolls.</summary>
    private const int PageSize = 200;
    private const string Sort = "newest";
    /// <summary>The preference holding the id of the library last shown, for the startup snapshot.</summary>
    private const string LibraryIdPreference = "libraryId";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly LibrarySource AllSources = new() { Name = "All folders" };

    private readonly LibraryBridge _bridge = new(true);
    private readonly StartupLibraryCache _cache = new();
    private readonly CancellationTokenSource _lifetime = new();
    private readonly Dictionary<string, UIElement> _workspaces = new(StringComparer.Ordinal);
    private LibraryOverview _overview = new();
    private string? _libraryId;
    // Bumped whenever the catalogue starts over, so a page read for an older one is dropped.
    private int _catalogVersion;
    private int _nextOffset;
    private bool _hasMore;
    private Task _refreshing = Task.CompletedTask;
    private Task _loadingMore = Task.CompletedTask;
    private bool _updatingSources;
    private bool _loaded;
    private bool _closed;
    private ExternalPhotoState? _launchPhoto;
    private ScrollViewer? _galleryScroller;
    private ProcessingWindow? _processing;
    // The editor that asked for library media: the next gallery item clicked goes to it.
    private EditorWorkspace? _pickForEditor;

    // The photo from outside the library the viewer steps through (quick view's), if any.
    private ExternalPhotoState? _external;
    private CancellationTokenSource? _infoRequest;
    private Task _infoTask = Task.CompletedTask;

    public MainPage()
    {
        InitializeComponent();
        PhotoInformation.CloseRequested += () => SetInfoOpen(false);
        PhotoInformation.FolderRequested += RevealViewerFile;
        Photo.SetBackDestination("Library");
        Photo.BackRequested += () => _ = CloseViewerAsync();
        // The viewer's Info toggle and the pane are kept in step through SetInfoOpen.
        Photo.InfoRequested += SetInfoOpen;
        Photo.ItemChanged += _ => RefreshInfo();
        Photo.ImagePasted = ShowNewCaptureAsync;
        Gallery.Loaded += (_, _) => AttachGalleryScroller();
    }

    /// <summary>The library's items read so far, in the library's order.</summary>
    public CatalogCollection Items { get; } = new();

    /// <summary>What the gallery shows: Items, less those of the folders not chosen.</summary>
    public BulkObservableCollection<MediaItem> BrowseItems { get; } = new();

    /// <summary>True while the viewer shows a photo opened from outside the library (quick view's).</summary>
    internal bool ExternalPhotoIsDisplayed => _external is not null && Photo.HasPhoto
        && Photo.CurrentInfoItem is { } item && item.Key.StartsWith("external:", StringComparison.Ordinal);

    /// <summary>
    /// Whether closing the window would drop unsaved drawing: on the library's photo, on a
    /// screenshot, or in Paint. The window's close asks first (RequestDrawingCloseAsync).
    /// </summary>
    internal bool HasUnsavedDrawing => Photo.HasPhotoEditSession || _workspaces.Values.Any(workspace =>
        workspace is ScreenshotWorkspace { Viewer.HasPhotoEditSession: true } or PaintWorkspace { HasUnsavedChanges: true });

    /// <summary>
    /// True when the library may not start processing on its own in this session: after a file
    /// launch (quick view expanded to here), in a self-check, or when the start asked for none.
    /// </summary>
    internal bool AutomaticProcessingIsDisabled =>
        (App.MainWindowInstance as MainWindow)?.AutomaticProcessingAllowed != true;

    private static string? SelectedSourceId(LibrarySource? source) =>
        source is null || ReferenceEquals(source, AllSources) ? null : source.Id;

    private static bool HideScreenshots => UserPreferences.Flag("hideScreenshots");

    /// <summary>
    /// The startup snapshot belongs to a library root: the folder LibraryBridge runs the back end
    /// from (SYVODOR_LIBRARY_ROOT, else "library" beside the app).
    /// </summary>
    private static string Workspace => Path.GetFullPath(
        Environment.GetEnvironmentVariable("SYVODOR_LIBRARY_ROOT") is { Length: > 0 } root
            ? root
            : Path.Combine(AppContext.BaseDirectory, "library"));

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Expanded from quick view: the photo it showed.
        _launchPhoto = e.Parameter as ExternalPhotoState;
    }

    private async void PageLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded comes again when the page is re-parented; the library is read once.
        if (_loaded) return;
        _loaded = true;
        // A capture quick view had (pasted, or opened to crop) goes on among the captures.
        if (_launchPhoto is { IsCapture: true } capture)
            await ShowNewCaptureAsync(capture.CurrentPath);
        else if (_launchPhoto is { } photo)
            await OpenExternalAsync(photo);
        await ShowStartupSnapshotAsync();
        await RefreshAsync();
        // Only a library that was read reads its new files; one that wasn't keeps its notice.
        if (!AutomaticProcessingIsDisabled && _libraryId is not null) await ReadNewFilesAsync();
    }

    /// <summary>
    /// A library opened normally reads its sources' new files on its own, the processing window's
    /// "Read new files" (file metadata only), and shows what they added.
    /// </summary>
    private async Task ReadNewFilesAsync()
    {
        var token = _lifetime.Token;
        try
        {
            if (await LibraryProcessing.ReadNewFilesAsync(_bridge, token) > 0 && !_closed) await RefreshAsync();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error)
        {
            InternalDiagnostics.Record("library.startup-processing", error);
            if (_closed) return;
            // The other sources' steps ran, so what they read shows; the notice names what failed.
            if (error is InvalidOperationException) await RefreshAsync();
            if (!_closed) ShowNotice(InfoBarSeverity.Warning, "New files could not be read", error.Message, "library");
        }
    }

    /// <summary>Ends the page's work when its window closes: reads, the back end, the workspaces.</summary>
    internal void Shutdown()
    {
        if (_closed) return;
        _closed = true;
        _lifetime.Cancel();
        _infoRequest?.Cancel();
        foreach (var workspace in _workspaces.Values)
            (workspace as IDisposable)?.Dispose();
        foreach (var editor in _workspaces.Values.OfType<EditorWorkspace>())
            editor.Shutdown();
        // The processing window reads through the bridge, so it goes first.
        _processing?.Close();
        _bridge.Dispose();
    }

    /// <summary>Asks about each unsaved drawing in turn; false as soon as the user keeps one.</summary>
    internal async Task<bool> RequestDrawingCloseAsync()
    {
        if (Photo.HasPhotoEditSession && !await Photo.RequestDrawingCloseAsync()) return false;
        foreach (var workspace in _workspaces.Values.ToArray())
        {
            var kept = workspace switch
            {
                ScreenshotWorkspace { Viewer.HasPhotoEditSession: true } screenshots => !await screenshots.Viewer.RequestDrawingCloseAsync(),
                PaintWorkspace { HasUnsavedChanges: true } paint => !await paint.RequestLeaveAsync(),
                _ => false
            };
            if (kept) return false;
        }
        return true;
    }

    /// <summary>
    /// Shows the snapshot saved by the last refresh of the library last shown, before the back end
    /// (which may have to start WSL first) answers. Nothing when there is none or it is stale.
    /// </summary>
    private async Task ShowStartupSnapshotAsync()
    {
        if (UserPreferences.Text(LibraryIdPreference) is not { } libraryId) return;
        try
        {
            var snapshot = await _cache.LoadAsync(Workspace, libraryId, HideScreenshots, _lifetime.Token);
            // A refresh that answered first already shows newer items.
            if (snapshot is null || _closed || _libraryId is not null) return;
            ShowCatalog(snapshot.Overview, snapshot.Items, snapshot.Total);
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            InternalDiagnostics.Record("library.startup-cache", error, 0);
        }
    }

    /// <summary>Reads the library anew; a refresh asked for while one runs joins it.</summary>
    private Task RefreshAsync() => _refreshing.IsCompleted ? _refreshing = RefreshCoreAsync() : _refreshing;

    private async Task RefreshCoreAsync()
    {
        var token = _lifetime.Token;
        RefreshButton.IsEnabled = false;
        try
        {
            var libraryId = await LibraryIdAsync(token);
            var overview = await RequestAsync<LibraryOverview>(new LibraryRequest("overview"), token);
            var page = await ReadPageAsync(0, token);
            if (_closed) return;
            _libraryId = libraryId;
            ShowCatalog(overview, page.Items, page.Total);
            _nextOffset = page.NextOffset;
            _hasMore = page.HasMore;
            if (Notice.Tag is "library") Notice.IsOpen = false;
            DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, LoadMoreIfNearEnd);
            await SaveStartupSnapshotAsync(libraryId, overview, page.Total, token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error)
        {
            InternalDiagnostics.Record("library.refresh", error);
            if (!_closed)
            {
                ShowNotice(InfoBarSeverity.Error, "The library is not reachable", error.Message, "library");
                if (Items.Count == 0) EmptyText.Text = "The library could not be read.";
            }
        }
        finally
        {
            if (!_closed) RefreshButton.IsEnabled = true;
        }
    }

    private async Task SaveStartupSnapshotAsync(string libraryId, LibraryOverview overview, int total, CancellationToken token)
    {
        try
        {
            await UserPreferences.SetAsync(LibraryIdPreference, libraryId);
            await _cache.SaveAsync(Workspace, libraryId, HideScreenshots, Sort, total, overview, [.. Items], token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error)
        {
            // The snapshot only speeds up the next start. One the cache refuses (files changed
            // between the overview and the items read, so the counts disagree) is just not saved.
            InternalDiagnostics.Record("library.startup-cache", error, 0);
        }
    }

    private async Task<string> LibraryIdAsync(CancellationToken token) =>
        (await RequestAsync<JsonElement>(new LibraryRequest("identity"), token)).GetProperty("libraryId").GetString()
            ?? throw new InvalidOperationException("The library did not name itself.");

    private Task<LibraryItemsPage> ReadPageAsync(int offset, CancellationToken token) =>
        RequestAsync<LibraryItemsPage>(new
        {
            command = "items",
            sort = Sort,
            hideScreenshots = HideScreenshots,
            offset,
            limit = PageSize
        }, token);

    /// <summary>One request to the back end; a reply with "error" (a request it refused) throws it.</summary>
    private async Task<T> RequestAsync<T>(object request, CancellationToken token)
    {
        var reply = await _bridge.CallAsync<JsonElement>(request, token);
        if (reply.ValueKind == JsonValueKind.Object && reply.TryGetProperty("error", out var error))
            throw new InvalidOperationException(error.GetString() ?? "The library refused the request.");
        return reply.Deserialize<T>(Json) ?? throw new InvalidOperationException("The library sent an empty reply.");
    }

    private void ShowCatalog(LibraryOverview overview, IEnumerable<MediaItem> items, int total)
    {
        _catalogVersion++;
        _overview = overview;
        Items.ReplaceAll(items, total);
        _hasMore = false;
        ShowSources(overview.Sources);
        ApplyBrowse();
        LibrarySummary.Text = $"{overview.Total:N0} items · {overview.Photos:N0} photos · {overview.Videos:N0} videos"
            + (overview.Pending > 0 ? $" · {overview.Pending:N0} waiting to be read" : "");
    }

    private void ShowSources(IReadOnlyList<LibrarySource> sources)
    {
        var selected = SelectedSourceId(SourcePicker.SelectedItem as LibrarySource);
        List<LibrarySource> choices = [AllSources, .. sources];
        // Replacing the choices clears the selection, which must not read as the user's choice.
        _updatingSources = true;
        SourcePicker.ItemsSource = choices;
        SourcePicker.SelectedItem = choices.FirstOrDefault(source => source.Id == selected && selected is not null) ?? AllSources;
        _updatingSources = false;
        foreach (var people in _workspaces.Values.OfType<PeoplePane>())
            people.Sources = [.. sources];
    }

    private bool Shows(MediaItem item) =>
        SelectedSourceId(SourcePicker.SelectedItem as LibrarySource) is not { } source || item.Source == source;

    private void ApplyBrowse()
    {
        BrowseItems.ReplaceAll(Items.Where(Shows));
        // A viewer stepping through the gallery keeps its item's place in the new list (found by
        // key, as a refresh brings new item objects); one opened on other items keeps its own.
        if (Photo.IsOpen && Photo.ItemAt == (Func<int, Task<MediaItem?>>)GalleryItemAt && Photo.CurrentInfoItem is { } open
            && BrowseItems.Select((item, index) => (item, index)).FirstOrDefault(entry => entry.item.Key == open.Key) is { item: not null } found)
            Photo.RebaseIndex(found.index);
        EmptyText.Text = Items.Count == 0
            ? "No photos yet. Add a folder to your library."
            : "No photos in this folder.";
        EmptyText.Visibility = BrowseItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void SourceChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_updatingSources) return;
        ApplyBrowse();
        // Layout first, so the check sees the gallery with the folder's items only.
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, LoadMoreIfNearEnd);
    }

    private void AttachGalleryScroller()
    {
        if (_galleryScroller is not null) return;
        _galleryScroller = Descendants(Gallery).OfType<ScrollViewer>().FirstOrDefault();
        if (_galleryScroller is null) return;
        _galleryScroller.ViewChanged += (_, _) => LoadMoreIfNearEnd();
        LoadMoreIfNearEnd();
    }

    /// <summary>
    /// Reads the next page while less than two screens of the gallery are left below; also when a
    /// folder filter leaves too few items to scroll at all.
    /// </summary>
    private void LoadMoreIfNearEnd()
    {
        if (_galleryScroller is { } scroller
            && scroller.VerticalOffset >= scroller.ScrollableHeight - 2 * scroller.ViewportHeight)
            _ = LoadMoreAsync();
    }

    /// <summary>One page read at a time; one that a refresh overtakes is dropped (_catalogVersion).</summary>
    private Task LoadMoreAsync() =>
        !_hasMore || !_loadingMore.IsCompleted ? _loadingMore : _loadingMore = LoadMoreCoreAsync();

    private async Task LoadMoreCoreAsync()
    {
        var token = _lifetime.Token;
        var version = _catalogVersion;
        try
        {
            var page = await ReadPageAsync(_nextOffset, token);
            if (_closed || version != _catalogVersion) return;
            var added = Items.AppendPage(page.Items, page.Total);
            _nextOffset = page.NextOffset;
            _hasMore = page.HasMore;
            foreach (var item in added.Where(Shows))
                BrowseItems.Add(item);
            EmptyText.Visibility = BrowseItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Layout first, so the check sees the gallery with this page in it.
            DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, LoadMoreIfNearEnd);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error)
        {
            InternalDiagnostics.Record("library.page", error);
            if (!_closed) ShowNotice(InfoBarSeverity.Error, "More photos could not be read", error.Message, "library");
        }
    }

    private async void RefreshClicked(object sender, RoutedEventArgs e) => await RefreshAsync();

    /// <summary>
    /// Adds a folder to the library and reads it (ScreenshotLibraryImport: "source add", then
    /// "sync"), checking first that the back end still holds the library this page shows.
    /// </summary>
    private async void AddFolderClicked(object sender, RoutedEventArgs e)
    {
        var picker = new FolderPicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary };
        picker.FileTypeFilter.Add("*");
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindowInstance));
        var folder = await picker.PickSingleFolderAsync();
        if (folder is null || _closed) return;

        var token = _lifetime.Token;
        AddFolderButton.IsEnabled = false;
        ShowNotice(InfoBarSeverity.Informational, "Adding " + folder.Name, "Reading the folder’s photos and videos…", "library");
        try
        {
            var expected = _libraryId ?? await LibraryIdAsync(token);
            await ScreenshotLibraryImport.AddAsync(
                LibraryBridge.ToWslPath(folder.Path),
                expected,
                () => LibraryIdAsync(token),
                arguments => _bridge.RunCliAsync(arguments,
                    // Progress lines only: "source add" answers with its {"sourceId": …} line.
                    line => DispatcherQueue.TryEnqueue(() => { if (!_closed && line.Length > 0 && line[0] != '{') Notice.Message = line; }),
                    token));
            if (_closed) return;
            Notice.IsOpen = false;
            await RefreshAsync();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error)
        {
            InternalDiagnostics.Record("library.add-folder", error);
            if (!_closed) ShowNotice(InfoBarSeverity.Error, "The folder could not be added", error.Message, "library");
        }
        finally
        {
            if (!_closed) AddFolderButton.IsEnabled = true;
        }
    }

    private void ShowNotice(InfoBarSeverity severity, string title, string message, string? tag = null)
    {
        Notice.Severity = severity;
        Notice.Title = title;
        Notice.Message = message;
        // The tag marks a library notice, which the next good refresh closes.
        Notice.Tag = tag;
        Notice.IsOpen = true;
    }

    private async void GalleryItemClicked(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not MediaItem item) return;
        if (_pickForEditor is { } editor)
        {
            _pickForEditor = null;
            Notice.IsOpen = false;
            EditorNavItem.IsSelected = true;
            await editor.AddLibraryMediaAsync([item], newProject: false);
            return;
        }
        await OpenLibraryItemAsync(item);
    }

    /// <summary>
    /// Opens a library item, stepping through what the gallery shows (or the item alone when the
    /// gallery does not show it). Any photo opened from outside the library is left behind.
    /// </summary>
    private Task<bool> OpenLibraryItemAsync(MediaItem item)
    {
        var index = BrowseItems.IndexOf(item);
        return index >= 0
            ? OpenViewerAsync(GalleryItemAt, index, null)
            : OpenViewerAsync(position => Task.FromResult(position == 0 ? item : null), 0, null);
    }

    private Task<MediaItem?> GalleryItemAt(int position) =>
        Task.FromResult(position >= 0 && position < BrowseItems.Count ? BrowseItems[position] : null);

    /// <summary>
    /// Shows the photo quick view had on screen, stepping through its folder as quick view did.
    /// </summary>
    private Task<bool> OpenExternalAsync(ExternalPhotoState state) =>
        OpenViewerAsync(position => Task.FromResult(state.Photos.ItemAt(position)), state.Photos.IndexOf(state.CurrentPath), state);

    private async Task<bool> OpenViewerAsync(Func<int, Task<MediaItem?>> itemAt, int index, ExternalPhotoState? external)
    {
        // Unsaved drawing on the photo now open is the user's to keep or drop first.
        if (Photo.HasPhotoEditSession && !await Photo.RequestDrawingCloseAsync()) return false;
        _external = external;
        Photo.ItemAt = itemAt;
        await Photo.OpenAsync(index);
        Photo.Focus(FocusState.Programmatic);
        return Photo.HasPhoto;
    }

    private async Task MoveViewerAsync(int direction)
    {
        if (_external is { Photos: { FolderLoaded: false } photos } && Photo.CurrentOriginalPath is { } current)
        {
            // A photo from outside the library brings only itself; its folder is read on the first
            // arrow press, and the position is found again in it.
            try { await photos.LoadFolderAsync(_lifetime.Token); }
            catch (OperationCanceledException) { return; }
            if (!ReferenceEquals(_external?.Photos, photos) || !Photo.IsOpen) return;
            Photo.RebaseIndex(photos.IndexOf(current));
        }
        await Photo.MoveAsync(direction);
    }

    private async Task CloseViewerAsync()
    {
        if (Photo.HasPhotoEditSession && !await Photo.RequestDrawingCloseAsync()) return;
        Photo.Close();
        _external = null;
        SetInfoOpen(false);
        Gallery.Focus(FocusState.Programmatic);
    }

    /// <summary>The page's keys act on the gallery's viewer and info only while the library shows.</summary>
    private bool LibraryShows => LibraryView.Visibility == Visibility.Visible;

    private async void EscapeInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
    {
        if (!LibraryShows) return;
        // Escape ends a crop first, then closes the info pane, then the viewer.
        if (Photo.IsOpen && Photo.HandleCropEscape()) { e.Handled = true; return; }
        if (Photo.IsOpen && Photo.IsEditing) return;
        if (InfoSplit.IsPaneOpen) { e.Handled = true; SetInfoOpen(false); return; }
        if (!Photo.IsOpen) return;
        e.Handled = true;
        await CloseViewerAsync();
    }

    private async void PreviousInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e) =>
        await ArrowAsync(e, VirtualKey.Left, -1);

    private async void NextInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e) =>
        await ArrowAsync(e, VirtualKey.Right, 1);

    /// <summary>Up and Down pan a zoomed photo, as in quick view; they change no photo.</summary>
    private void PanInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
    {
        if (LibraryShows && Photo.IsOpen && !Photo.IsEditing) e.Handled = Photo.TryPanPhoto(sender.Key);
    }

    /// <summary>
    /// Arrows pan a zoomed photo first and change photo only when nothing pans; while editing they
    /// stay with the editor.
    /// </summary>
    private async Task ArrowAsync(KeyboardAcceleratorInvokedEventArgs e, VirtualKey key, int direction)
    {
        if (!LibraryShows || !Photo.IsOpen || Photo.IsEditing) return;
        e.Handled = true;
        if (!Photo.TryPanPhoto(key)) await MoveViewerAsync(direction);
    }

    private void SetInfoOpen(bool open)
    {
        InfoSplit.IsPaneOpen = open;
        Photo.SetInfoOpen(open);
        if (open) RefreshInfo();
        else _infoRequest?.Cancel();
    }

    /// <summary>
    /// Fills the info pane for the item on screen from its file (PhotoFileDetailsReader), which
    /// needs no library connection; a read for an item no longer shown is dropped.
    /// </summary>
    private void RefreshInfo()
    {
        _infoRequest?.Cancel();
        if (_closed || !InfoSplit.IsPaneOpen || Photo.CurrentInfoItem is not { } item) return;
        var request = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _infoRequest = request;
        PhotoInformation.Present(item, null, "Loading photo info…", Photo.IsOpen);
        _infoTask = ReadInfoAsync(item, request);
    }

    private async Task ReadInfoAsync(MediaItem item, CancellationTokenSource request)
    {
        try
        {
            var details = await PhotoFileDetailsReader.ReadAsync(item, request.Token);
            if (IsCurrentInfo(item, request)) PhotoInformation.Present(item, null, "", Photo.IsOpen, details);
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            InternalDiagnostics.Record("photo-info.library", error);
            if (IsCurrentInfo(item, request))
                PhotoInformation.Present(item, null,
                    "File details are unavailable. Check that the file’s drive is connected.", Photo.IsOpen);
        }
        finally
        {
            if (ReferenceEquals(_infoRequest, request)) _infoRequest = null;
            request.Dispose();
        }
    }

    private bool IsCurrentInfo(MediaItem item, CancellationTokenSource request) =>
        !_closed && !request.IsCancellationRequested && InfoSplit.IsPaneOpen
        && ReferenceEquals(_infoRequest, request) && Photo.CurrentInfoItem?.Key == item.Key;

    private void RevealViewerFile()
    {
        if (Photo.CurrentOriginalPath is not { Length: > 0 } path) return;
        try
        {
            // Explorer takes the path as its own argument after "/select,".
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "explorer.exe",
                UseShellExecute = true,
                ArgumentList = { "/select,", path }
            })?.Dispose();
        }
        catch (Exception error)
        {
            InternalDiagnostics.Record("photo-info.reveal", error);
        }
    }

    private async void NavigationChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        var tag = (args.SelectedItem as NavigationViewItem)?.Tag as string ?? "library";
        if (await LeaveWorkspaceAsync(tag)) ShowWorkspace(tag);
    }

    private void NavigationInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs args)
    {
        if (args.InvokedItemContainer?.Tag is "processing") OpenProcessing();
    }

    /// <summary>
    /// Showing another workspace unloads the one shown, so unsaved drawing in Paint or on a
    /// screenshot is the user's to keep or drop first; one they keep is selected again.
    /// </summary>
    private async Task<bool> LeaveWorkspaceAsync(string tag)
    {
        if (WorkspaceHost.Content is not UIElement shown || ReferenceEquals(shown, _workspaces.GetValueOrDefault(tag))) return true;
        var leave = shown switch
        {
            PaintWorkspace paint => await paint.RequestLeaveAsync(),
            ScreenshotWorkspace screenshots => await screenshots.CanLeaveAsync(),
            _ => true
        };
        if (!leave)
            Navigation.SelectedItem = Navigation.MenuItems.OfType<NavigationViewItem>()
                .First(item => ReferenceEquals(_workspaces.GetValueOrDefault(item.Tag as string ?? ""), shown));
        return leave;
    }

    /// <summary>Shows the library, or the workspace the tag names, made on first use and kept.</summary>
    private void ShowWorkspace(string tag)
    {
        var workspace = tag == "library" ? null : WorkspaceFor(tag);
        if (ReferenceEquals(WorkspaceHost.Content, workspace)) return;
        // The editor stops its polling and playback while hidden, and reloads when shown again.
        if (WorkspaceHost.Content is EditorWorkspace shown) shown.Suspend();
        // A pick for the editor lasts only while the library shows.
        if (_pickForEditor is not null && workspace is not null) { _pickForEditor = null; Notice.IsOpen = false; }
        LibraryView.Visibility = workspace is null ? Visibility.Visible : Visibility.Collapsed;
        WorkspaceHost.Content = workspace;
        WorkspaceHost.Visibility = workspace is null ? Visibility.Collapsed : Visibility.Visible;
        switch (workspace)
        {
            case PeoplePane people: _ = people.LoadAsync(); break;
            case ScreenshotWorkspace screenshots: _ = screenshots.RefreshAsync(); break;
            case EditorWorkspace editor: _ = editor.ActivateAsync(); break;
        }
    }

    private UIElement? WorkspaceFor(string tag)
    {
        if (_workspaces.TryGetValue(tag, out var workspace)) return workspace;
        workspace = CreateWorkspace(tag);
        if (workspace is not null) _workspaces[tag] = workspace;
        return workspace;
    }

    /// <summary>
    /// The workspace for a navigation item's tag. A workspace joins by adding its arm here and
    /// making its item in MainPage.xaml visible.
    /// </summary>
    private UIElement? CreateWorkspace(string tag) => tag switch
    {
        "people" => CreatePeoplePane(),
        "screenshots" => CreateScreenshotWorkspace(),
        "editor" => CreateEditorWorkspace(),
        "paint" => new PaintWorkspace(),
        _ => null
    };

    /// <summary>
    /// People: its requests go to the library back end through this page's bridge, and its face
    /// scan runs PeopleScanner against the library this page shows.
    /// </summary>
    private PeoplePane CreatePeoplePane()
    {
        var people = new PeoplePane
        {
            RequestAsync = (request, token) => _bridge.CallAsync<JsonElement>(request, token),
            ScanAsync = async (options, progress, token) =>
                await PeopleScanner.RunAsync(_bridge, _libraryId ?? await LibraryIdAsync(token), options, progress, token),
            Sources = [.. _overview.Sources]
        };
        // A face's photo opens in the library's viewer.
        people.AssetRequested += async (_, key) =>
        {
            if (await FindItemAsync(key) is not { } item) return;
            LibraryNavItem.IsSelected = true;
            await OpenLibraryItemAsync(item);
        };
        // "View media" steps the viewer through the library photos in which the person's faces
        // were found, each found as the viewer reaches it.
        people.PersonMediaRequested += async (_, personId) =>
        {
            try
            {
                var keys = await PersonMediaKeysAsync(personId, _lifetime.Token);
                if (keys.Count == 0) return;
                LibraryNavItem.IsSelected = true;
                await OpenViewerAsync(position => position >= 0 && position < keys.Count ? FindItemAsync(keys[position]) : Task.FromResult<MediaItem?>(null), 0, null);
            }
            catch (Exception exception) when (exception is not OperationCanceledException) { InternalDiagnostics.Record("people.media", exception); }
        };
        return people;
    }

    /// <summary>The library items in which a person's faces were found, every page of faces read.</summary>
    private async Task<List<string>> PersonMediaKeysAsync(string personId, CancellationToken token)
    {
        List<string> keys = [];
        for (var offset = 0; ;)
        {
            var faces = await RequestAsync<PeopleFacePage>(new { command = "people", action = "faces", personId, offset, limit = PageSize }, token);
            keys.AddRange(faces.Items.Select(face => face.AssetKey));
            if (!faces.HasMore || faces.NextOffset <= offset) return [.. keys.Distinct()];
            offset = faces.NextOffset;
        }
    }

    /// <summary>
    /// The library item with <paramref name="key"/>: the gallery reads on, page by page, until it
    /// has it (a face's photo may lie beyond the pages read so far); null when the library has none.
    /// </summary>
    private async Task<MediaItem?> FindItemAsync(string key)
    {
        while (Items.Find(key) is null && _hasMore && !_closed)
        {
            var offset = _nextOffset;
            await LoadMoreAsync();
            // A page that failed (its notice shows) or a refresh that started over ends the search.
            if (_nextOffset == offset) break;
        }
        return Items.Find(key);
    }

    /// <summary>
    /// Screenshots: capture, paste, copy and adding captures to the library, hosted through
    /// LibraryHosting with the main window kept out of the way of a capture.
    /// </summary>
    private ScreenshotWorkspace CreateScreenshotWorkspace()
    {
        var screenshots = new ScreenshotWorkspace();
        LibraryHosting.ConnectScreenshots(screenshots, App.MainWindowInstance!, RefreshAsync);
        return screenshots;
    }

    /// <summary>Shows Screenshots with <paramref name="path"/> (a capture just taken) open in it.</summary>
    internal async Task ShowCaptureAsync(string path)
    {
        ScreenshotsNavItem.IsSelected = true;
        // Made here too: the switch waits while Paint asks about unsaved work, and the capture
        // should be waiting in Screenshots once the user gets there.
        if (WorkspaceFor("screenshots") is ScreenshotWorkspace screenshots)
            await LibraryHosting.ShowCaptureAsync(screenshots, path);
    }

    /// <summary>
    /// An image pasted into the library's viewer, or a capture quick view handed over: recorded
    /// among the captures (a failed record only loses its saved time) and shown in Screenshots.
    /// </summary>
    private async Task ShowNewCaptureAsync(string path)
    {
        try { await new CaptureInbox().RecordAsync(path); }
        catch (Exception error) { InternalDiagnostics.Record("screenshots.record", error); }
        await ShowCaptureAsync(path);
    }

    /// <summary>
    /// The video editor. "Add from library" sends the user to the gallery, where the next item
    /// clicked goes to this editor (GalleryItemClicked); "Find clips" adds the videos the gallery
    /// shows.
    /// </summary>
    private EditorWorkspace CreateEditorWorkspace()
    {
        var editor = new EditorWorkspace();
        editor.LibraryRequested = () =>
        {
            LibraryNavItem.IsSelected = true;
            _pickForEditor = editor;
            ShowNotice(InfoBarSeverity.Informational, "Add to the video editor", "Click a photo or video to add it to your video project.");
            return Task.CompletedTask;
        };
        editor.ClipSearchRequested = async () =>
        {
            MediaItem[] videos = [.. BrowseItems.Where(item => item.MediaType == "Video")];
            if (videos.Length == 0) editor.ReportClipSearch("The library shows no videos to add. Choose another folder in the library first.");
            else await editor.AppendMatchedVideosAsync(videos, keepAudio: true);
        };
        editor.StatusChanged = text => ToolTipService.SetToolTip(EditorNavItem, text);
        return editor;
    }

    /// <summary>The processing window, one at a time; Processing brings an open one forward.</summary>
    private void OpenProcessing()
    {
        if (_processing is { } open) { open.Show(); return; }
        _processing = LibraryHosting.OpenProcessingWindow(App.MainWindowInstance!, ActualTheme, _bridge, RefreshAsync);
        _processing.Closed += (_, _) => _processing = null;
    }

    private static IEnumerable<DependencyObject> Descendants(DependencyObject root)
    {
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            var child = VisualTreeHelper.GetChild(root, index);
            yield return child;
            foreach (var descendant in Descendants(child)) yield return descendant;
        }
    }

    /// <summary>
    /// Opens the info pane on the photo from outside the library and tells whether it shows that
    /// file's own details (name, pixel size, path), read from the file without the library.
    /// </summary>
    internal async Task<bool> VerifyExternalPhotoInfoAsync()
    {
        if (!ExternalPhotoIsDisplayed || Photo.CurrentInfoItem is not { } item) return false;
        // The viewer's own Info button is pressed, as a user would.
        var button = (ToggleButton)Photo.FindName("MinimalInfoButton");
        if (FrameworkElementAutomationPeer.CreatePeerForElement(button)?.GetPattern(PatternInterface.Toggle)
            is not IToggleProvider toggle) return false;
        toggle.Toggle();
        await _infoTask;
        UpdateLayout();
        var shown = InfoSplit.IsPaneOpen && button.IsChecked == true
            && ((TextBlock)PhotoInformation.FindName("DetailName")).Text == item.Name
            && ((TextBlock)PhotoInformation.FindName("DetailFile")).Text.Contains("px", StringComparison.Ordinal)
            && ((TextBlock)PhotoInformation.FindName("DetailSource")).Text.Contains(item.Path, StringComparison.OrdinalIgnoreCase);
        toggle.Toggle();
        return shown && !InfoSplit.IsPaneOpen && button.IsChecked == false;
    }

    /// <summary>
    /// Opens <paramref name="path"/> as a library photo (the library's item for it, or the file as
    /// one) and tells whether the outside photo's sequence is gone and exactly that file is shown.
    /// </summary>
    internal async Task<bool> VerifyExternalGalleryTransitionAsync(string path)
    {
        static bool Same(string a, string b) => string.Equals(
            Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
        var target = Items.FirstOrDefault(item => Same(item.Path, path) || item.Paths.Any(copy => Same(copy, path)))
            ?? new MediaItem
            {
                Key = "file:" + path,
                Name = Path.GetFileName(path),
                Path = path,
                Paths = [path],
                MediaType = "Photo"
            };
        var shown = await OpenLibraryItemAsync(target);
        return shown && _external is null && !ExternalPhotoIsDisplayed
            && ReferenceEquals(Photo.CurrentInfoItem, target)
            && string.Equals(Photo.CurrentOriginalPath, path, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Writes what <paramref name="shell"/> shows as a PNG into the check's output folder.</summary>
    internal static async Task CaptureAssetShellAsync(FrameworkElement shell, string output, string fileName)
    {
        shell.UpdateLayout();
        var bitmap = new RenderTargetBitmap();
        await bitmap.RenderAsync(shell);
        var pixels = (await bitmap.GetPixelsAsync()).ToArray();
        Directory.CreateDirectory(output);
        var folder = await StorageFolder.GetFolderFromPathAsync(output);
        var file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
        using var stream = await file.OpenAsync(FileAccessMode.ReadWrite);
        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
        var dpi = 96 * (shell.XamlRoot?.RasterizationScale ?? 1);
        encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, dpi, dpi, pixels);
        await encoder.FlushAsync();
    }

    private delegate bool EnumWindowsCallback(nint window, nint parameter);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsCallback callback, nint parameter);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint window, out uint processId);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(nint window);

    /// <summary>
    /// The visible top-level windows of this process; the check compares two of these sets to see
    /// that cropping opened no window of its own.
    /// </summary>
    internal static HashSet<nint> CropVerificationWindowHandles()
    {
        var windows = new HashSet<nint>();
        var process = (uint)Environment.ProcessId;
        EnumWindows((window, _) =>
        {
            if (IsWindowVisible(window) && GetWindowThreadProcessId(window, out var owner) != 0 && owner == process)
                windows.Add(window);
            return true;
        }, 0);
        return windows;
    }

    /// <summary>
    /// Renders the viewer and reads its colour at each sample, given in pixels of a
    /// <paramref name="width"/> × <paramref name="height"/> photo shown by its "Picture" element;
    /// also returns the viewer's background there as rendered (premultiplied), to compare
    /// cropped-away pixels with.
    /// </summary>
    internal static async Task<(Color Background, Color[] Samples)> CaptureCropPreviewSamplesAsync(
        FrameworkElement viewer, int width, int height, Point[] samples)
    {
        var picture = (FrameworkElement)viewer.FindName("Picture");
        viewer.UpdateLayout();
        var bitmap = new RenderTargetBitmap();
        await bitmap.RenderAsync(viewer);
        var pixels = (await bitmap.GetPixelsAsync()).ToArray();
        double scaleX = bitmap.PixelWidth / Math.Max(1, viewer.ActualWidth);
        double scaleY = bitmap.PixelHeight / Math.Max(1, viewer.ActualHeight);
        var toViewer = picture.TransformToVisual(viewer);
        Color At(Point sample)
        {
            var point = toViewer.TransformPoint(new Point(
                sample.X / Math.Max(1, width) * picture.ActualWidth,
                sample.Y / Math.Max(1, height) * picture.ActualHeight));
            var x = Math.Clamp((int)(point.X * scaleX), 0, bitmap.PixelWidth - 1);
            var y = Math.Clamp((int)(point.Y * scaleY), 0, bitmap.PixelHeight - 1);
            var offset = (y * bitmap.PixelWidth + x) * 4;
            return Color.FromArgb(pixels[offset + 3], pixels[offset + 2], pixels[offset + 1], pixels[offset]);
        }
        return (RenderedBackground(picture, viewer), [.. samples.Select(At)]);
    }

    /// <summary>
    /// The nearest solid background behind <paramref name="element"/> inside
    /// <paramref name="viewer"/>, premultiplied as RenderTargetBitmap gives it; transparent when
    /// nothing inside the viewer paints one (the window's backdrop is not rendered).
    /// </summary>
    private static Color RenderedBackground(FrameworkElement element, FrameworkElement viewer)
    {
        for (DependencyObject? current = VisualTreeHelper.GetParent(element); current is not null;
             current = ReferenceEquals(current, viewer) ? null : VisualTreeHelper.GetParent(current))
        {
            var brush = current switch
            {
                Panel panel => panel.Background,
                Border border => border.Background,
                Control control => control.Background,
                _ => null
            };
            if (brush is SolidColorBrush { Color: var color } solid && color.A > 0)
            {
                var alpha = (byte)Math.Round(color.A * Math.Clamp(solid.Opacity, 0, 1));
                byte Premultiply(byte channel) => (byte)Math.Round(channel * alpha / 255.0);
                return Color.FromArgb(alpha, Premultiply(color.R), Premultiply(color.G), Premultiply(color.B));
            }
        }
        return Color.FromArgb(0, 0, 0, 0);
    }

    /// <summary>
    /// Whether two rendered colours agree within <paramref name="tolerance"/> on every channel; two
    /// fully transparent pixels agree whatever their colour channels.
    /// </summary>
    internal static bool CropPreviewPixelsMatch(Color first, Color second, int tolerance) =>
        (first.A == 0 && second.A == 0)
        || (Math.Abs(first.A - second.A) <= tolerance && Math.Abs(first.R - second.R) <= tolerance
            && Math.Abs(first.G - second.G) <= tolerance && Math.Abs(first.B - second.B) <= tolerance);

    /// <summary>
    /// Whether the crop overlay's dimming masks (elements of the viewer's CropSelectionCanvas named
    /// "CropMask…") are all hidden, as the cropped-only preview needs; false when it has none.
    /// </summary>
    internal static bool CropPreviewMasksHidden(FrameworkElement viewer)
    {
        var masks = CropOverlayParts(viewer, "CropMask");
        return masks.Count > 0 && masks.All(mask => mask.Visibility == Visibility.Collapsed || mask.Opacity == 0);
    }

    /// <summary>
    /// Whether every resize handle of the crop overlay (elements of CropSelectionCanvas named
    /// "CropHandle…") is shown, sized and can be grabbed; false when it has none.
    /// </summary>
    internal static bool CropPreviewHandlesVisible(FrameworkElement viewer)
    {
        var handles = CropOverlayParts(viewer, "CropHandle");
        return handles.Count > 0 && handles.All(handle => handle.Visibility == Visibility.Visible
            && handle.Opacity > 0 && handle.IsHitTestVisible && handle.ActualWidth > 0 && handle.ActualHeight > 0);
    }

    private static List<FrameworkElement> CropOverlayParts(FrameworkElement viewer, string prefix) =>
        viewer.FindName("CropSelectionCanvas") is DependencyObject canvas
            ? [.. Descendants(canvas).OfType<FrameworkElement>().Where(part => part.Name.StartsWith(prefix, StringComparison.Ordinal))]
            : [];
}

/// <summary>One page of the library's items, as the back end's "items" request answers.</summary>
internal sealed record LibraryItemsPage(MediaItem[] Items, int Total, int NextOffset, bool HasMore);

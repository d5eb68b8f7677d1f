using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using SyvoDor.Models;
using System.Collections.ObjectModel;
using System.Text.Json;
using Windows.System;

namespace SyvoDor.Controls;

public sealed partial class PeoplePane : UserControl, IDisposable
{
    /// <summary>
    /// Shared ItemsSource for both CollectionList and NarrowCollectionPicker; RenderCollections
    /// refills it in place, so the two controls stay bound to the same instance.
    /// </summary>
    private readonly ObservableCollection<PeopleCollectionEntry> _collections = new();
    /// <summary>
    /// Bound to FaceGrid; a fresh load clears it, while an appended page adds only ids that are not
    /// already present.
    /// </summary>
    private readonly ObservableCollection<PeopleFace> _faces = new();
    /// <summary>
    /// Cancelled only in Dispose; each request token is either this one or comes from a source
    /// linked to it, so disposing the pane cancels all outstanding work.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Web defaults give camelCase, case-insensitive property matching when Read maps reply JSON
    /// onto the model types.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Replaced as a whole by each LoadAsync; MoreGroupsClicked appends further group pages to it
    /// in place.
    /// </summary>
    private PeopleOverview _overview = new();
    /// <summary>
    /// The group or person whose faces are listed; null when nothing is picked, and in the excluded
    /// view, which has no collection entries.
    /// </summary>
    private PeopleCollectionEntry _activeEntry;
    /// <summary>
    /// Last progress the scan reported, shown in the final scan status and exposed by
    /// VerifySnapshot.
    /// </summary>
    private PeopleScanProgress _lastProgress;
    /// <summary>
    /// _faceRequest is replaced by each non-append face load; _scanCancellation exists for one scan
    /// and is what Stop cancels.
    /// </summary>
    private CancellationTokenSource _faceRequest, _scanCancellation;
    /// <summary>
    /// The version counters rise with each new request so that an older request can tell it is
    /// stale; _nextFaceOffset is the paging cursor taken from the last page, and _faceTotal is the
    /// server's total shown in SelectionStatus.
    /// </summary>
    private int _faceVersion, _overviewVersion, _nextFaceOffset, _faceTotal;
    /// <summary>
    /// _rendering makes the selection-changed handlers ignore changes the code makes itself;
    /// _mutating, _dialogOpen and the two loading flags decide which commands UpdateCommands
    /// enables.
    /// </summary>
    private bool _moreFaces, _initialized, _rendering, _loadingOverview, _loadingFaces, _mutating, _dialogOpen, _disposed;
    /// <summary>
    /// _isNarrow is set by PaneSizeChanged when the width is below 820; _contextOpen means the
    /// preview panel is shown; _contextReady means its image has loaded and passed validation.
    /// </summary>
    private bool _isNarrow, _contextOpen, _contextReady;
    /// <summary>
    /// Raised by every open and close of the preview, so an older OpenContextAsync stops touching
    /// the UI once it resumes.
    /// </summary>
    private int _contextVersion;
    /// <summary>
    /// Token source of the current preview load; OpenContextAsync disposes it itself and clears
    /// this field only if the field still points to it.
    /// </summary>
    private CancellationTokenSource _contextRequest;
    /// <summary>
    /// Validated reply for the previewed face; RedrawContext maps its Width, Height and Box onto
    /// the canvas.
    /// </summary>
    private PeopleFaceContext _contextData;
    /// <summary>
    /// The decoded image; RedrawContext draws only while ContextImage still shows this exact
    /// bitmap.
    /// </summary>
    private BitmapImage _contextBitmap;
    /// <summary>
    /// Last computed placement of the image and face box, or null when it has not been drawn or
    /// cannot be.
    /// </summary>
    private PeopleContextLayout _contextLayout;
    /// <summary>
    /// _undoId is the token from the most recent successful non-undo change, and an empty value
    /// hides Undo; _contextFaceId names the previewed face; _focusedFaceId is the face last
    /// focused, tapped or right-clicked, which ContextCandidate prefers.
    /// </summary>
    private string _undoId = "", _contextFaceId = "", _focusedFaceId = "";

    /// <summary>
    /// Transport supplied by the host: it takes a command object and a token and returns the JSON
    /// reply. While it is null, Request throws a message asking the user to refresh.
    /// </summary>
    public Func<object, CancellationToken, Task<JsonElement>> RequestAsync { get; set; }
    /// <summary>
    /// Scan runner supplied by the host; while it is null, Find faces stays disabled and
    /// RunScanAsync does nothing.
    /// </summary>
    public Func<PeopleScanOptions, IProgress<PeopleScanProgress>, CancellationToken, Task> ScanAsync { get; set; }
    /// <summary>
    /// Raised with the active person's id when View media is chosen.
    /// </summary>
    public event EventHandler<string> PersonMediaRequested;
    /// <summary>
    /// Raised with a face's AssetKey to open that photo or video.
    /// </summary>
    public event EventHandler<string> AssetRequested;
    /// <summary>
    /// Folders offered in the Find faces dialog after the leading "All library folders" entry.
    /// </summary>
    public IList<LibrarySource> Sources { get; set; } = new List<LibrarySource>();
    public bool IsScanning { get; private set; }
    public bool IsDialogOpen => _dialogOpen;

    /// <summary>
    /// Both collection controls bind to one collection. Handlers that check _initialized return
    /// early until it is set, and UpdateCommands then sets the starting enabled states.
    /// </summary>
    public PeoplePane()
    {
        InitializeComponent();
        CollectionList.ItemsSource = _collections;
        NarrowCollectionPicker.ItemsSource = _collections;
        FaceGrid.ItemsSource = _faces;
        _initialized = true;
        UpdateCommands();
    }

    /// <summary>
    /// Loads the overview, rebuilds the collection list, then reloads or clears the faces. It is
    /// called on Refresh, after every mutation and after each scan.
    /// </summary>
    public async Task LoadAsync()
    {
        if (_disposed) return;
        // Taking a new version means any earlier LoadAsync still waiting for its reply will throw
        // away its result and skip its finally cleanup, leaving the loading flag to this call.
        int version = ++_overviewVersion;
        _loadingOverview = true; UpdateCommands();
        try
        {
            // groupOffset 0 asks for the first page of groups; MoreGroupsClicked requests the
            // pages after it.
            JsonElement result = await Request(new { command = "people", action = "overview", groupOffset = 0 }, _lifetime.Token);
            if (_disposed || version != _overviewVersion) return;
            _overview = Read<PeopleOverview>(result);
            // The engine banner shows whenever EngineReady is false; names and review data still
            // load.
            EngineInfo.IsOpen = !_overview.EngineReady;
            EngineInfo.Title = "Face analysis is unavailable";
            EngineInfo.Message = string.IsNullOrWhiteSpace(_overview.EngineMessage)
                ? "The local face engine is not ready. Existing names and review results are still available."
                : _overview.EngineMessage;
            // Reselects by id because every entry is rebuilt; if that id is missing from the new
            // overview, _activeEntry becomes null and the faces are cleared below.
            RenderCollections(_activeEntry?.Id);
            // Faces reload for an active entry or for the excluded view, since a mutation or scan
            // may have changed their membership or counts.
            if (_activeEntry is not null || IsExcludedView) await LoadFacesAsync();
            else ClearFaces();
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) when (!_disposed && version == _overviewVersion)
        {
            ShowError(exception);
        }
        catch (Exception) { }
        finally
        {
            // A superseded load leaves the flag alone because the newer LoadAsync owns it and will
            // clear it when it finishes.
            if (!_disposed && version == _overviewVersion)
            {
                _loadingOverview = false;
                UpdateCommands();
            }
        }
    }

    /// <summary>
    /// Shared wrapper for every server call: it fails fast when no transport is connected and turns
    /// a reply's error string into an exception, so callers only need to handle exceptions. For
    /// example, a reply {"error":"Face not found"} throws with that text, which callers then pass
    /// to ShowError.
    /// </summary>
    private async Task<JsonElement> Request(object request, CancellationToken cancellationToken)
    {
        if (RequestAsync is null) throw new InvalidOperationException("The local library is not connected yet. Try Refresh.");
        JsonElement result = await RequestAsync(request, cancellationToken);
        if (result.ValueKind == JsonValueKind.Object
            && result.TryGetProperty("error", out var error)
            && error.ValueKind == JsonValueKind.String
            && !string.IsNullOrWhiteSpace(error.GetString()))
            throw new InvalidOperationException(error.GetString());
        return result;
    }

    /// <summary>
    /// A JSON null deserializes to null and is replaced with a new T, so callers never receive
    /// null; malformed JSON still throws.
    /// </summary>
    private static T Read<T>(JsonElement result) where T : new()
        => JsonSerializer.Deserialize<T>(result, JsonOptions) ?? new T();

    /// <summary>
    /// Rebuilds the left-hand list for the selected category, restores the selection by id, and
    /// updates the count, empty-state text and More groups button.
    /// </summary>
    private void RenderCollections(string selectedId = null)
    {
        // While this is set, CategoryChanged and CollectionChanged ignore the selection events
        // that Clear and the SelectedItem assignments below raise.
        _rendering = true;
        try
        {
            _collections.Clear();
            // Index 1 lists named people, index 2 is the excluded view, which has no collections
            // because its faces are listed directly, and any other index lists groups.
            foreach (var entry in CategorySelector.SelectedIndex switch
            {
                1 => _overview.People.Select(PeopleCollectionEntry.FromPerson),
                2 => Array.Empty<PeopleCollectionEntry>(),
                _ => _overview.Groups.Select(PeopleCollectionEntry.FromGroup)
            })
            {
                _collections.Add(entry);
            }
            // Matches by id because the entries are new objects; a null id, or one that is no
            // longer present, leaves nothing selected.
            _activeEntry = _collections.FirstOrDefault(entry => entry.Id == selectedId);
            CollectionList.SelectedItem = _activeEntry;
            NarrowCollectionPicker.SelectedItem = _activeEntry;
            UpdateCollectionLayout();
            CollectionCount.Text = CategorySelector.SelectedIndex switch
            {
                1 => $"{_overview.People.Count:N0} named people · {_overview.AnalyzedCount:N0} items analyzed",
                2 => $"{_overview.ExcludedCount:N0} excluded faces",
                _ => $"{_overview.ReviewCount:N0} faces to review · {_overview.AnalyzedCount:N0} items analyzed"
            };
            CollectionEmpty.Visibility = _collections.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            CollectionEmpty.Text = CategorySelector.SelectedIndex switch
            {
                1 => "Names you confirm will appear here. Select faces in Needs review, then choose Name selected.",
                2 => "Excluded results stay here so you can restore a face if needed. Excluding a face does not delete its photo or video.",
                _ => _overview.AnalyzedCount == 0
                    ? "Start with Find faces. Choose a folder and a batch size to analyze locally."
                    : "No faces need review. Find faces can analyze the next batch of media."
            };
            // Only groups are paged, so the button appears only in the groups category and only
            // while the overview says more remain.
            MoreGroupsButton.Visibility = CategorySelector.SelectedIndex == 0 && _overview.HasMoreGroups ? Visibility.Visible : Visibility.Collapsed;
            SetFaceHeading();
        }
        finally
        {
            // Reset in finally so a throw while rendering cannot leave the selection handlers
            // muted for good.
            _rendering = false;
        }
        UpdateCommands();
    }

    /// <summary>
    /// Picks the heading by priority: excluded view, then a confirmed person, then a group with or
    /// without a suggested name, then the prompt shown when nothing is chosen.
    /// </summary>
    private void SetFaceHeading()
    {
        FacesTitle.Text = IsExcludedView ? "Not a face" : _activeEntry?.Title ?? "Review faces";
        FacesHint.Text = IsExcludedView
            ? "Select any genuine faces and choose Restore to return them to review."
            : _activeEntry?.IsPerson == true
                ? "These faces have a name you confirmed. You can correct individual tags or open all media."
                : _activeEntry is not null
                    ? string.IsNullOrWhiteSpace(_activeEntry.SuggestedName)
                        ? "This is a suggested group. Check each face before confirming a name."
                        : $"Suggested name: {_activeEntry.SuggestedName}. Check each face; no name is confirmed automatically."
                    : "Choose a suggested group or a named person to see their faces.";
    }

    /// <summary>
    /// Raising _faceVersion and cancelling _faceRequest makes an in-flight LoadFacesAsync drop its
    /// page and skip its finally, which is why the loading flag and spinner are reset here
    /// directly.
    /// </summary>
    private void ClearFaces()
    {
        // The preview refers to a face in the old list, so it closes without moving focus back to
        // the grid.
        CloseContext(restoreFocus: false);
        _focusedFaceId = "";
        _faceVersion++;
        _faceRequest?.Cancel();
        _loadingFaces = false;
        _faces.Clear(); _faceTotal = 0; _nextFaceOffset = 0; _moreFaces = false;
        FacesLoading.IsActive = false;
        FacesLoading.Visibility = Visibility.Collapsed;
        SetFaceHeading();
        UpdateFaceEmptyState();
        UpdateCommands();
    }

    /// <summary>
    /// Loads faces for the active entry or the excluded view. A fresh load (append false) cancels
    /// and replaces any earlier load and starts at offset 0; an append asks for the next page from
    /// _nextFaceOffset.
    /// </summary>
    private async Task LoadFacesAsync(bool append = false)
    {
        // An append is ignored while any load is running, so repeated More faces clicks cannot
        // request the same offset twice; a fresh load always proceeds and supersedes the running
        // one.
        if (_disposed || (append && _loadingFaces)) return;
        if (_activeEntry is null && !IsExcludedView)
        {
            ClearFaces();
            return;
        }
        if (!append)
        {
            CloseContext(restoreFocus: false);
            _focusedFaceId = "";
            _faceVersion++;
            // Cancels and disposes the previous request's source, then links a new one to the pane
            // lifetime, so Dispose still cancels it.
            _faceRequest?.Cancel();
            _faceRequest?.Dispose();
            _faceRequest = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
            _faces.Clear();
            _nextFaceOffset = 0; _faceTotal = 0; _moreFaces = false;
        }
        // An append keeps the current version, so its page is discarded if a fresh load or
        // ClearFaces starts while it waits.
        int version = _faceVersion;
        // Falls back to the lifetime token when no fresh load has created _faceRequest yet.
        CancellationToken cancellation = _faceRequest?.Token ?? _lifetime.Token;
        _loadingFaces = true;
        FacesLoading.IsActive = true;
        FacesLoading.Visibility = Visibility.Visible;
        FacesEmpty.Visibility = Visibility.Collapsed;
        SetFaceHeading();
        UpdateCommands();
        try
        {
            // Pages hold at most 200 faces; offset is 0 for a fresh load, otherwise the cursor
            // returned by the previous page.
            var request = new Dictionary<string, object>
            {
                ["command"] = "people", ["action"] = "faces", ["limit"] = 200, ["offset"] = _nextFaceOffset
            };
            // The excluded view sends only the excluded flag; otherwise the key is personId or
            // groupId depending on the kind of entry.
            if (IsExcludedView) request["excluded"] = true;
            else if (_activeEntry is not null) request[_activeEntry.IsPerson ? "personId" : "groupId"] = _activeEntry.Id;
            var page = Read<PeopleFacePage>(await Request(request, cancellation));
            if (_disposed || version != _faceVersion) return;
            // Ordinal de-duplication stops overlapping pages from listing a face twice after
            // server-side changes: with loaded ids {a, b} and a page {b, c}, only c is added.
            var existing = _faces.Select(face => face.Id).ToHashSet(StringComparer.Ordinal);
            foreach (var face in page.Items)
            {
                if (existing.Add(face.Id)) _faces.Add(face);
            }
            _faceTotal = page.Total;
            // HasMore counts only if the cursor actually moves forward. For example, with
            // _nextFaceOffset 200 and a reply NextOffset of 200, _moreFaces becomes false instead
            // of offering the same page again.
            _moreFaces = page.HasMore && page.NextOffset > _nextFaceOffset;
            _nextFaceOffset = page.NextOffset;
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) when (!_disposed && version == _faceVersion)
        {
            ShowError(exception);
        }
        catch (Exception) { }
        finally
        {
            if (!_disposed && version == _faceVersion)
            {
                _loadingFaces = false;
                FacesLoading.IsActive = false;
                FacesLoading.Visibility = Visibility.Collapsed;
                UpdateFaceEmptyState();
                UpdateCommands();
            }
        }
    }

    /// <summary>
    /// Shows the empty panel only when loading has finished and no faces are present, and picks
    /// text for the excluded view, an empty collection, or no selection with or without existing
    /// results.
    /// </summary>
    private void UpdateFaceEmptyState()
    {
        FacesEmpty.Visibility = !_loadingFaces && _faces.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        EmptyTitle.Text = IsExcludedView ? "Nothing excluded" : _activeEntry is not null ? "No faces in this collection" : "A familiar face is a good place to start";
        EmptyDescription.Text = IsExcludedView
            ? "Results marked Not a face will appear here. You can restore them at any time."
            : _activeEntry is not null ? "Choose another group or refresh to see the latest results."
            : (_overview.Groups.Count > 0 || _overview.People.Count > 0)
                ? "Choose a collection on the left. Select the faces you recognize, then choose Name selected."
                : "Choose Find faces to analyze a batch from your library. Then select a group, check the faces, and give the selected faces a name.";
        // The preview layout can hide FacesEmpty again in compact mode, so it runs after the
        // visibility above is set.
        UpdateContextLayout();
    }

    /// <summary>
    /// Copies the grid selection into an array, keeping only PeopleFace items.
    /// </summary>
    private PeopleFace[] SelectedFaces => FaceGrid.SelectedItems.OfType<PeopleFace>().ToArray();
    private bool IsExcludedView => CategorySelector.SelectedIndex == 2;

    /// <summary>
    /// Recomputes every command's enabled state and visibility from the current flags, selection
    /// and view. It is called after almost every state change.
    /// </summary>
    private void UpdateCommands()
    {
        // Named controls are not ready before the constructor finishes, and the pane is torn down
        // after Dispose.
        if (!_initialized || _disposed) return;
        var selected = SelectedFaces;
        // Most commands need the pane to be idle: no mutation, dialog or load in flight.
        bool idle = !_mutating && !_dialogOpen && !_loadingFaces && !_loadingOverview;
        ShowContextButton.IsEnabled = idle && ContextCandidate() is not null;
        NameButton.IsEnabled = idle && selected.Length > 0 && !IsExcludedView;
        ExcludeButton.IsEnabled = idle && selected.Length > 0 && !IsExcludedView;
        RestoreButton.IsEnabled = idle && selected.Length > 0 && IsExcludedView;
        RestoreButton.Visibility = IsExcludedView ? Visibility.Visible : Visibility.Collapsed;
        NameButton.Visibility = ExcludeButton.Visibility = IsExcludedView ? Visibility.Collapsed : Visibility.Visible;
        // Remove tag needs at least one selected face that already has a person.
        RemoveTagButton.IsEnabled = idle && !IsExcludedView && selected.Any(face => !string.IsNullOrEmpty(face.PersonId));
        // Opening an asset only raises an event, so it stays usable while loading or while a
        // dialog is open, as long as no mutation is running.
        OpenAssetButton.IsEnabled = !_mutating && selected.Length == 1;
        RenameButton.IsEnabled = idle && _activeEntry?.IsPerson == true;
        ViewMediaButton.IsEnabled = !_mutating && _activeEntry?.IsPerson == true;
        SelectAllButton.IsEnabled = idle && _faces.Count > 0;
        UndoButton.IsEnabled = !_mutating && !_dialogOpen && !string.IsNullOrEmpty(_undoId);
        UndoButton.Visibility = string.IsNullOrEmpty(_undoId) ? Visibility.Collapsed : Visibility.Visible;
        // Scanning needs a ready engine and a connected ScanAsync, and is blocked during a scan, a
        // dialog or an overview load.
        FindFacesButton.IsEnabled = !IsScanning && !_dialogOpen && !_loadingOverview && _overview.EngineReady && ScanAsync is not null;
        StopButton.IsEnabled = IsScanning && _scanCancellation is not null && !_scanCancellation.IsCancellationRequested;
        RefreshButton.IsEnabled = !_loadingOverview && !_mutating;
        // Category and collection selection lock during a mutation or dialog, so the view cannot
        // change under an action that is still pending.
        CategorySelector.IsEnabled = CollectionList.IsEnabled = NarrowCollectionPicker.IsEnabled = !_mutating && !_dialogOpen;
        MoreGroupsButton.IsEnabled = !_loadingOverview && !_mutating;
        MoreFacesButton.Visibility = _moreFaces ? Visibility.Visible : Visibility.Collapsed;
        MoreFacesButton.IsEnabled = !_loadingFaces && !_mutating;
        // With 200 of 950 faces loaded and none selected, this reads "200 of 950 faces loaded ·
        // Select faces to name or correct".
        SelectionStatus.Text = selected.Length == 0
            ? _faces.Count > 0 ? $"{_faces.Count:N0} of {_faceTotal:N0} faces loaded · Select faces to name or correct" : "No faces selected"
            : $"{selected.Length:N0} selected · {_faces.Count:N0} of {_faceTotal:N0} faces loaded";
        UpdateContextCommands();
        UpdateContextLayout();
    }

    /// <summary>
    /// A category change drops the active entry and rebuilds the list; only the excluded view loads
    /// faces right away, while the other views wait for a collection to be picked.
    /// </summary>
    private async void CategoryChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_initialized || _rendering || _disposed) return;
        _activeEntry = null;
        RenderCollections(null);
        ClearFaces();
        if (IsExcludedView) await LoadFacesAsync();
    }

    private async void CollectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_initialized || _rendering || _disposed) return;
        // A ComboBox sender means the narrow picker raised the event; otherwise the wide list did.
        _activeEntry = (sender is ComboBox ? NarrowCollectionPicker.SelectedItem : CollectionList.SelectedItem) as PeopleCollectionEntry;
        // Mirrors the choice into the other control with _rendering set, so that assignment does
        // not run this handler a second time.
        _rendering = true;
        CollectionList.SelectedItem = NarrowCollectionPicker.SelectedItem = _activeEntry;
        _rendering = false;
        await LoadFacesAsync();
    }

    private void FacesSelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateCommands();
    private async void RefreshClicked(object sender, RoutedEventArgs e) => await LoadAsync();
    private async void MoreFacesClicked(object sender, RoutedEventArgs e) => await LoadFacesAsync(true);
    private void SelectAllClicked(object sender, RoutedEventArgs e) => FaceGrid.SelectAll();
    private void StopClicked(object sender, RoutedEventArgs e) => CancelScan();

    /// <summary>
    /// Keeps the current overview version without raising it, so if a full LoadAsync starts
    /// meanwhile, this page is discarded and the newer load owns the loading flag.
    /// </summary>
    private async void MoreGroupsClicked(object sender, RoutedEventArgs e)
    {
        // Ignored while any overview request is running or when no group pages remain.
        if (_loadingOverview || !_overview.HasMoreGroups) return;
        _loadingOverview = true;
        int version = _overviewVersion;
        UpdateCommands();
        try
        {
            var page = Read<PeopleOverview>(await Request(new { command = "people", action = "overview", groupOffset = _overview.NextGroupOffset }, _lifetime.Token));
            if (_disposed || version != _overviewVersion) return;
            // Ordinal de-duplication by id keeps groups that already arrived from being listed
            // twice.
            var existing = _overview.Groups.Select(group => group.Id).ToHashSet(StringComparer.Ordinal);
            foreach (var group in page.Groups)
            {
                if (existing.Add(group.Id)) _overview.Groups.Add(group);
            }
            // More groups stay available only if the cursor advances, for the same reason as face
            // paging.
            _overview.HasMoreGroups = page.HasMoreGroups && page.NextGroupOffset > _overview.NextGroupOffset;
            _overview.NextGroupOffset = page.NextGroupOffset;
            RenderCollections(_activeEntry?.Id);
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) when (!_disposed) { ShowError(exception); }
        finally
        {
            if (!_disposed && version == _overviewVersion)
            {
                _loadingOverview = false;
                UpdateCommands();
            }
        }
    }

    private async void NameClicked(object sender, RoutedEventArgs e) => await ShowNameDialogAsync(SelectedFaces);

    /// <summary>
    /// Asks for an existing person or a new name, then assigns the given faces. With contextFace
    /// set, the name applies only to the one previewed face, whatever the grid selection is.
    /// </summary>
    private async Task ShowNameDialogAsync(PeopleFace[] selected, bool contextFace = false)
    {
        // One dialog or mutation at a time; an empty selection has nothing to name.
        if (selected.Length == 0 || _dialogOpen || _mutating) return;
        _dialogOpen = true; UpdateCommands();
        try
        {
            // The first entry is a placeholder that sets no Id and means "create a new person"; it
            // starts selected.
            var people = new List<PeoplePerson> { new() { Name = "Create a new person" } };
            people.AddRange(_overview.People.OrderBy(person => person.Name));
            ComboBox existing = new()
            {
                Header = "Assign to",
                ItemsSource = people,
                DisplayMemberPath = nameof(PeoplePerson.Name),
                SelectedIndex = 0,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            AutomationProperties.SetName(existing, "Choose an existing person or create a new person");
            TextBox name = new() { Header = "New person's name", PlaceholderText = "Enter a name", MaxLength = 120 };
            StackPanel content = new() { Spacing = 14, MinWidth = 260, MaxWidth = 440, Children =
            {
                new TextBlock { Text = contextFace ? $"This name will apply only to the face shown in context from {selected[0].Name}, even if other faces are selected." : "Confirm only the faces you recognize. This name will apply to the selected faces.", TextWrapping = TextWrapping.Wrap },
                existing, name } };
            var dialog = NewDialog(contextFace ? "Name this face" : $"Name {selected.Length:N0} selected faces", content, "Confirm name");
            // Confirm starts disabled and UpdateDialog enables it once an existing person is
            // picked or a non-blank new name is typed.
            dialog.IsPrimaryButtonEnabled = false;
            existing.SelectionChanged += (_, _) => UpdateDialog();
            name.TextChanged += (_, _) => UpdateDialog();
            void UpdateDialog()
            {
                // The name box only matters for the placeholder, so it is hidden when a real
                // person is picked.
                name.Visibility = existing.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
                dialog.IsPrimaryButtonEnabled = existing.SelectedIndex > 0 || !string.IsNullOrWhiteSpace(name.Text);
            }
            // Cancel, or disposal while the dialog was open, makes no change.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary || _disposed) return;
            // While the dialog was open, the preview may have closed or moved to another face; the
            // name is then not applied.
            if (contextFace && (!_contextOpen || _contextFaceId != selected[0].Id)) return;
            // For the placeholder, the Id is unset, so AssignAsync falls through to the new-name
            // path.
            PeoplePerson person = existing.SelectedItem as PeoplePerson;
            await AssignAsync(selected.Select(face => face.Id).ToArray(), person?.Id, name.Text.Trim());
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) when (!_disposed) { ShowError(exception); }
        finally { _dialogOpen = false; UpdateCommands(); }
    }

    /// <summary>
    /// An existing person id takes precedence over a typed name; with no person and a blank name,
    /// nothing is sent. For example, personId "p7" with name "Ana" assigns the faces to p7 and
    /// ignores the name.
    /// </summary>
    private Task AssignAsync(string[] faceIds, string personId, string name)
    {
        if (faceIds.Length == 0) return Task.CompletedTask;
        if (!string.IsNullOrWhiteSpace(personId))
            return MutateAsync(new { command = "people", action = "assign", faceIds, personId });
        if (string.IsNullOrWhiteSpace(name)) return Task.CompletedTask;
        return MutateAsync(new { command = "people", action = "assign", faceIds, name = name.Trim() });
    }

    private async void RenameClicked(object sender, RoutedEventArgs e)
    {
        // Only a confirmed person can be renamed, and only while no dialog or mutation is active.
        if (_activeEntry?.IsPerson != true || _dialogOpen || _mutating) return;
        string personId = _activeEntry.Id;
        _dialogOpen = true; UpdateCommands();
        try
        {
            TextBox name = new() { Header = "Person's name", Text = _activeEntry.Title, MaxLength = 120, MinWidth = 260 };
            ContentDialog dialog = NewDialog("Rename person", name, "Save name");
            // The box starts with the current name, so Save is enabled at first and turns off only
            // when the text goes blank.
            name.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(name.Text);
            if (await dialog.ShowAsync() == ContentDialogResult.Primary && !_disposed)
                await MutateAsync(new { command = "people", action = "rename", personId, name = name.Text.Trim() });
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) when (!_disposed) { ShowError(exception); }
        finally { _dialogOpen = false; UpdateCommands(); }
    }

    /// <summary>
    /// ContentDialog needs the pane's XamlRoot to show; it uses the pane's theme, and Enter
    /// activates Cancel rather than the primary action.
    /// </summary>
    private ContentDialog NewDialog(string title, object content, string primary) => new()
    {
        XamlRoot = XamlRoot,
        RequestedTheme = ActualTheme,
        Title = title,
        Content = content,
        PrimaryButtonText = primary,
        CloseButtonText = "Cancel",
        DefaultButton = ContentDialogButton.Close
    };

    private async void ExcludeClicked(object sender, RoutedEventArgs e) => await ChangeSelectedAsync("exclude");
    private async void RestoreClicked(object sender, RoutedEventArgs e) => await ChangeSelectedAsync("restore");
    private async void RemoveTagClicked(object sender, RoutedEventArgs e) => await ChangeSelectedAsync("unassign");
    private async void UndoClicked(object sender, RoutedEventArgs e) => await UndoAsync();

    /// <summary>
    /// For unassign, only faces that currently have a person are sent; exclude and restore send
    /// every selected face. An empty list sends nothing.
    /// </summary>
    private Task ChangeSelectedAsync(string action)
    {
        string[] faceIds = SelectedFaces.Where(face => action != "unassign" || !string.IsNullOrEmpty(face.PersonId)).Select(face => face.Id).ToArray();
        return faceIds.Length == 0 ? Task.CompletedTask : MutateAsync(new { command = "people", action, faceIds });
    }

    /// <summary>
    /// undo: true makes MutateAsync clear _undoId instead of storing a new token, so an undo cannot
    /// itself be undone from here.
    /// </summary>
    private Task UndoAsync() => string.IsNullOrEmpty(_undoId) ? Task.CompletedTask : MutateAsync(new { command = "people", action = "undo", undoId = _undoId }, undo: true);

    /// <summary>
    /// Runs one change request, records its undo token, shows its message, then reloads the
    /// overview and faces.
    /// </summary>
    private async Task MutateAsync(object request, bool undo = false)
    {
        // Only one mutation runs at a time; a second call made meanwhile returns without sending
        // anything.
        if (_disposed || _mutating) return;
        _mutating = true; UpdateCommands();
        try
        {
            var result = await Request(request, _lifetime.Token);
            if (_disposed) return;
            // A non-undo reply with a string undoId stores it; any other reply clears it, so Undo
            // only ever reverts the most recent change.
            _undoId = !undo && result.TryGetProperty("undoId", out var id) && id.ValueKind == JsonValueKind.String ? id.GetString() ?? "" : "";
            // The server's message is preferred; otherwise a default success text is chosen by
            // whether this was an undo.
            ShowStatus((result.TryGetProperty("message", out var message) && message.ValueKind == JsonValueKind.String ? message.GetString() : null) ?? (undo ? "Change undone." : "People updated."), InfoBarSeverity.Success);
            // A full reload is needed because a change can move faces between groups, people and
            // the excluded list.
            await LoadAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) when (!_disposed) { ShowError(exception); }
        finally { _mutating = false; UpdateCommands(); }
    }

    private void OpenAssetClicked(object sender, RoutedEventArgs e)
    {
        // The list pattern matches only when exactly one face is selected.
        if (SelectedFaces is [var face]) AssetRequested?.Invoke(this, face.AssetKey);
    }

    private void ViewMediaClicked(object sender, RoutedEventArgs e)
    {
        if (_activeEntry?.IsPerson == true) PersonMediaRequested?.Invoke(this, _activeEntry.Id);
    }

    /// <summary>
    /// Gives each menu item the right-clicked face as DataContext, so the Open and Context handlers
    /// know which face the menu belongs to, and makes that face the preview candidate.
    /// </summary>
    private void FaceMenuOpening(object sender, object e)
    {
        if (sender is not MenuFlyout menu) return;
        if (menu.Target?.DataContext is not PeopleFace face) return;
        _focusedFaceId = face.Id;
        foreach (var item in menu.Items.OfType<MenuFlyoutItem>())
        {
            item.DataContext = face;
            // Items are disabled while anything is busy, because the context preview refuses to
            // open in those states.
            item.IsEnabled = !_mutating && !_dialogOpen && !_loadingFaces;
        }
        UpdateCommands();
    }
    private void FaceOpenClicked(object sender, RoutedEventArgs e) { if (sender is MenuFlyoutItem { DataContext: PeopleFace face }) AssetRequested?.Invoke(this, face.AssetKey); }

    /// <summary>
    /// Prefers the face last focused or right-clicked if it is still loaded, then a single selected
    /// face; otherwise returns null, which disables Show context.
    /// </summary>
    private PeopleFace ContextCandidate()
    {
        return _faces.FirstOrDefault(item => item.Id == _focusedFaceId) ?? (SelectedFaces is [var selected] ? selected : null);
    }

    /// <summary>
    /// Walks up the visual tree from the element, stopping at FaceGrid, and returns the first
    /// PeopleFace data context that is still in the loaded list, or null.
    /// </summary>
    private PeopleFace FaceFromElement(DependencyObject element)
    {
        for (var current = element; current is not null && current != FaceGrid; current = VisualTreeHelper.GetParent(current))
        {
            if (current is FrameworkElement { DataContext: PeopleFace face } && _faces.Contains(face)) return face;
        }
        return null;
    }

    private void FaceGridGotFocus(object sender, RoutedEventArgs e)
    {
        // Tries the element that actually has focus first, then the event's source.
        var face = FaceFromElement(FocusManager.GetFocusedElement(XamlRoot) as DependencyObject) ?? FaceFromElement(e.OriginalSource as DependencyObject);
        if (face is null) return;
        _focusedFaceId = face.Id;
        UpdateCommands();
    }

    private async void FaceDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        var face = FaceFromElement(e.OriginalSource as DependencyObject);
        if (face is null) return;
        // Marked handled so the grid does not also process the double tap.
        e.Handled = true;
        _focusedFaceId = face.Id;
        await OpenContextAsync(face.Id);
    }

    private async void FaceGridKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Only Enter opens the preview from the keyboard.
        if (e.Key != VirtualKey.Enter) return;
        var face = FaceFromElement(FocusManager.GetFocusedElement(XamlRoot) as DependencyObject) ?? FaceFromElement(e.OriginalSource as DependencyObject);
        if (face is null) return;
        e.Handled = true;
        _focusedFaceId = face.Id;
        await OpenContextAsync(face.Id);
    }

    private async void ShowContextClicked(object sender, RoutedEventArgs e)
    {
        var face = ContextCandidate();
        if (face is not null) await OpenContextAsync(face.Id);
    }

    private async void FaceContextClicked(object sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem { DataContext: PeopleFace face }) await OpenContextAsync(face.Id);
    }

    /// <summary>
    /// Shows the saved source image for one face with its box outlined. The reply and image are
    /// validated at each step, and every await is followed by a staleness check, because the user
    /// may step, close or dispose while it loads.
    /// </summary>
    private async Task OpenContextAsync(string faceId)
    {
        // Blocked while busy so the preview cannot race a mutation or a reload of the list.
        if (_disposed || _mutating || _dialogOpen || _loadingFaces) return;
        var face = _faces.FirstOrDefault(item => item.Id == faceId);
        if (face is null) return;
        // Focus moves to Close only when the panel first opens; stepping between faces leaves
        // focus where it is.
        bool wasOpen = _contextOpen;
        int version = ++_contextVersion;
        // The previous preview's request is cancelled, and a new linked source plus a higher
        // version replace it.
        _contextRequest?.Cancel();
        var request = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _contextRequest = request;
        CancellationToken token = request.Token;
        _contextOpen = true; _contextFaceId = face.Id; _contextReady = false;
        // Cleared before loading so RedrawContext cannot draw the previous face's box over the new
        // face.
        _contextData = null; _contextBitmap = null; _contextLayout = null;
        ContextImage.Source = null;
        ContextOutlineOuter.Visibility = ContextOutlineInner.Visibility = Visibility.Collapsed;
        ContextError.Visibility = Visibility.Collapsed;
        ContextLoading.Visibility = Visibility.Visible;
        ContextLoading.IsActive = true;
        ContextNotice.Text = "Previewing does not change names or your batch selection.";
        UpdateContextTitle(face);
        UpdateCommands();
        // A layout pass creates the panel's controls so the Close button can take focus.
        if (!wasOpen) { ContextPanel.UpdateLayout(); CloseContextButton.Focus(FocusState.Programmatic); }
        try
        {
            var context = Read<PeopleFaceContext>(await Request(new { command = "people", action = "context", faceId = face.Id }, token));
            token.ThrowIfCancellationRequested();
            // The preview may have closed, moved on, or the pane been disposed while awaiting.
            if (!ContextIsCurrent(version)) return;
            // The reply must describe the same face and the same asset as the list entry.
            if (context.FaceId != face.Id || context.AssetKey != face.AssetKey)
                throw new InvalidOperationException("The saved context does not match this face. Refresh People and try again.");
            // Mapping onto a 1 by 1 surface only checks that the saved size and box are usable;
            // null means they are not.
            if (PeopleContextGeometry.Map(context.Width, context.Height, context.Box, 1, 1) is null)
                throw new InvalidOperationException("This face has no valid saved context coordinates.");
            // Only a fully qualified local file path is accepted; anything else is treated as
            // unavailable.
            if (!System.IO.Path.IsPathFullyQualified(context.ImagePath) || !new Uri(context.ImagePath).IsFile)
                throw new InvalidOperationException("The saved context image is unavailable.");
            var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(context.ImagePath).AsTask(token);
            token.ThrowIfCancellationRequested();
            if (!ContextIsCurrent(version)) return;
            using var stream = await file.OpenReadAsync().AsTask(token);
            token.ThrowIfCancellationRequested();
            if (!ContextIsCurrent(version)) return;
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(stream).AsTask(token);
            token.ThrowIfCancellationRequested();
            if (!ContextIsCurrent(version)) return;
            // The box coordinates are in the saved image's pixels, so the decoded size must match
            // exactly for the outline to land on the face.
            if (bitmap.PixelWidth != context.Width || bitmap.PixelHeight != context.Height)
                throw new InvalidOperationException("The saved image dimensions do not match the face coordinates. Refresh People and try again.");
            _contextData = context;
            _contextBitmap = bitmap;
            _contextReady = true;
            ContextImage.Source = bitmap;
            ContextNotice.Text = string.IsNullOrWhiteSpace(context.Notice) ? "Saved reference image. The square marks the face being reviewed." : context.Notice;
            // The reply may name a newer crop file, which is pushed to the thumbnail.
            if (!string.IsNullOrWhiteSpace(context.CropPath)) face.RefreshCrop(context.CropPath);
            // A layout pass makes ContextCanvas.ActualWidth and ActualHeight current before the
            // box is mapped.
            ContextPanel.UpdateLayout();
            RedrawContext();
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) when (ContextIsCurrent(version))
        {
            _contextReady = false;
            _contextData = null; _contextBitmap = null; _contextLayout = null;
            ContextImage.Source = null;
            ContextOutlineOuter.Visibility = ContextOutlineInner.Visibility = Visibility.Collapsed;
            string message = exception.Message.Replace('\r', ' ').Replace('\n', ' ').Trim();
            ContextError.Text = message.Length > 320 ? message[..320] + "…" : message;
            ContextError.Visibility = Visibility.Visible;
            ContextNotice.Text = "No context image is shown. Your names and selected faces are unchanged.";
        }
        catch (Exception) { }
        finally
        {
            // Only the current preview hides the spinner, but every call disposes the source it
            // created and clears the field only if the field still holds it.
            if (ContextIsCurrent(version))
            {
                ContextLoading.IsActive = false;
                ContextLoading.Visibility = Visibility.Collapsed;
                UpdateContextCommands();
            }
            if (ReferenceEquals(_contextRequest, request)) _contextRequest = null;
            request.Dispose();
        }
    }

    /// <summary>
    /// True only while the pane is alive, the preview is open, and no later open or close has
    /// raised the version.
    /// </summary>
    private bool ContextIsCurrent(int version) => !_disposed && _contextOpen && version == _contextVersion;

    private void UpdateContextTitle(PeopleFace face)
    {
        // The position is one-based: the third of 40 loaded faces reads "Face 3 of 40". With no
        // active entry, which is the case in the excluded view, the entry part reads "Not a face".
        string title = $"{_activeEntry?.Title ?? "Not a face"} · Face {_faces.IndexOf(face) + 1:N0} of {_faces.Count:N0} · {face.IdentityLabel} · {face.Name} · {face.MediaLabel}";
        ContextTitle.Text = title;
        AutomationProperties.SetName(ContextTitle, title);
        ToolTipService.SetToolTip(ContextTitle, title);
    }

    private void UpdateContextCommands()
    {
        if (!_initialized || _disposed) return;
        // An index of -1 means the previewed face is no longer loaded, which disables Previous,
        // Next and Name.
        int index = _faces.ToList().FindIndex(face => face.Id == _contextFaceId);
        bool idle = _contextOpen && !_mutating && !_dialogOpen && !_loadingFaces;
        PreviousContextButton.IsEnabled = idle && index > 0;
        NextContextButton.IsEnabled = idle && index >= 0 && index + 1 < _faces.Count;
        NameContextButton.IsEnabled = idle && _contextReady && index >= 0 && !IsExcludedView;
        CloseContextButton.IsEnabled = _contextOpen && !_dialogOpen;
    }

    /// <summary>
    /// Moves the preview one face in the direction given by delta's sign; a delta of 5 still moves
    /// only one. From index 0 with delta -1, next is -1 and nothing happens.
    /// </summary>
    private Task StepContextAsync(int delta)
    {
        if (!_contextOpen || delta == 0 || _mutating || _dialogOpen) return Task.CompletedTask;
        int current = _faces.ToList().FindIndex(face => face.Id == _contextFaceId);
        int next = current + Math.Sign(delta);
        if (current < 0 || next < 0 || next >= _faces.Count) return Task.CompletedTask;
        return OpenContextAsync(_faces[next].Id);
    }

    private async void PreviousContextClicked(object sender, RoutedEventArgs e) => await StepContextAsync(-1);
    private async void NextContextClicked(object sender, RoutedEventArgs e) => await StepContextAsync(1);
    private void CloseContextClicked(object sender, RoutedEventArgs e) => CloseContext(restoreFocus: true);

    private async void NameContextClicked(object sender, RoutedEventArgs e)
    {
        // Naming from the preview needs a loaded, validated image and is not offered in the
        // excluded view.
        if (!_contextOpen || !_contextReady || IsExcludedView) return;
        PeopleFace face = _faces.FirstOrDefault(item => item.Id == _contextFaceId);
        // Passes only the previewed face, with contextFace set, so the grid selection is left out.
        if (face is not null) await ShowNameDialogAsync([face], true);
    }

    private void ContextKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Escape is only consumed while the preview is open, so other handlers still receive it
        // otherwise.
        if (e.Key != VirtualKey.Escape || !_contextOpen) return;
        e.Handled = true;
        CloseContext(restoreFocus: true);
    }

    /// <summary>
    /// Lets the host close the preview; it returns true only when it closed it, and refuses while a
    /// dialog is open so the dialog's own check still has a face to compare.
    /// </summary>
    public bool CloseContextIfOpen()
    {
        if (!_contextOpen || _dialogOpen) return false;
        CloseContext(restoreFocus: true);
        return true;
    }

    /// <summary>
    /// Raising the version stops any OpenContextAsync that is still in flight, and the UI is reset
    /// to the closed state.
    /// </summary>
    private void CloseContext(bool restoreFocus)
    {
        if (!_initialized) return;
        string oldFaceId = _contextFaceId;
        _contextVersion++;
        _contextRequest?.Cancel(); _contextRequest = null;
        _contextOpen = _contextReady = false;
        _contextFaceId = ""; _contextData = null; _contextBitmap = null; _contextLayout = null;
        ContextImage.Source = null;
        ContextOutlineOuter.Visibility = ContextOutlineInner.Visibility = Visibility.Collapsed;
        ContextLoading.IsActive = false;
        ContextLoading.Visibility = ContextError.Visibility = Visibility.Collapsed;
        UpdateContextLayout();
        UpdateContextCommands();
        // When restoring focus, the previewed face is scrolled into view and its container
        // focused; if no container exists yet, the grid itself takes focus.
        if (restoreFocus && _faces.FirstOrDefault(face => face.Id == oldFaceId) is { } face)
        {
            _focusedFaceId = face.Id;
            FaceGrid.ScrollIntoView(face);
            // The layout pass realizes the scrolled-to container before ContainerFromItem looks it
            // up.
            FaceGrid.UpdateLayout();
            if (FaceGrid.ContainerFromItem(face) is Control container) container.Focus(FocusState.Programmatic);
            else FaceGrid.Focus(FocusState.Programmatic);
        }
    }

    /// <summary>
    /// Splits space between the face grid and the preview. Compact mode applies while the preview
    /// is open and the pane is narrow or shorter than 1000; it hides the grid so the preview fills
    /// the area. For example, a wide pane 900 high is compact; at 1200 high the grid keeps a 220
    /// high row above the preview.
    /// </summary>
    private void UpdateContextLayout()
    {
        if (!_initialized || _disposed) return;
        bool compact = _contextOpen && (_isNarrow || PaneRoot.ActualHeight < 1000);
        ContextPanel.Visibility = _contextOpen ? Visibility.Visible : Visibility.Collapsed;
        ContextGridRow.Height = compact ? new GridLength(0) : _contextOpen ? new GridLength(220) : new GridLength(1, GridUnitType.Star);
        ContextInspectorRow.Height = _contextOpen ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        FaceGrid.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        FacesEmpty.Visibility = !compact && !_loadingFaces && _faces.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        FacesHeadingPanel.Visibility = FaceActionsBar.Visibility = SelectionStatus.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        MoreFacesButton.Visibility = _moreFaces && !compact ? Visibility.Visible : Visibility.Collapsed;
        // Only compact on a narrow pane also hides the browse panel, giving the preview the whole
        // pane.
        BrowsePanel.Visibility = compact && _isNarrow ? Visibility.Collapsed : Visibility.Visible;
        FacesPanel.RowSpacing = compact ? 0 : 8;
        BodyGrid.RowSpacing = compact && _isNarrow ? 0 : 12;
    }

    private void ContextSurfaceResized(object sender, SizeChangedEventArgs e) => RedrawContext();
    private void ContextImageResized(object sender, SizeChangedEventArgs e) => RedrawContext();
    private void ContextImageOpened(object sender, RoutedEventArgs e) => RedrawContext();

    /// <summary>
    /// Places the image and both box outlines on ContextCanvas for its current size. Resize and
    /// image-open events call it again, so it returns early unless a validated image is the one
    /// shown.
    /// </summary>
    private void RedrawContext()
    {
        if (!_contextOpen || !_contextReady || _contextData is null || ContextImage.Source != _contextBitmap) return;
        var layout = PeopleContextGeometry.Map(_contextData.Width, _contextData.Height, _contextData.Box, ContextCanvas.ActualWidth, ContextCanvas.ActualHeight);
        _contextLayout = layout;
        // A null layout, for example when the canvas has no size yet, hides the outlines rather
        // than drawing them at stale positions.
        if (layout is null)
        {
            ContextOutlineOuter.Visibility = ContextOutlineInner.Visibility = Visibility.Collapsed;
            return;
        }
        ContextImage.Width = layout.ImageWidth; ContextImage.Height = layout.ImageHeight;
        Canvas.SetLeft(ContextImage, layout.ImageLeft); Canvas.SetTop(ContextImage, layout.ImageTop);
        // Both outlines share one rectangle, one drawn inside the other.
        foreach (var outline in new[] { ContextOutlineOuter, ContextOutlineInner })
        {
            outline.Width = layout.BoxWidth; outline.Height = layout.BoxHeight;
            Canvas.SetLeft(outline, layout.BoxLeft); Canvas.SetTop(outline, layout.BoxTop);
            outline.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Collects scan options in a dialog, then starts the scan. The scan starts after the finally
    /// has cleared _dialogOpen, so a running scan is not treated as an open dialog.
    /// </summary>
    private async void FindFacesClicked(object sender, RoutedEventArgs e)
    {
        if (IsScanning || _dialogOpen || ScanAsync is null) return;
        _dialogOpen = true; UpdateCommands();
        PeopleScanOptions options = null;
        try
        {
            // The leading entry is the only way to scan every folder; its Id is not set.
            var sourceOptions = new List<LibrarySource> { new() { Name = "All library folders" } };
            sourceOptions.AddRange(Sources);
            ComboBox source = new() { Header = "Folder", ItemsSource = sourceOptions, DisplayMemberPath = nameof(LibrarySource.Name), SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
            NumberBox batch = new() { Header = "Maximum media items in this batch", Minimum = 1, Maximum = int.MaxValue, Value = 200, SmallChange = 50, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
            CheckBox includeVideos = new() { Content = "Include videos (takes longer)", IsChecked = false };
            NumberBox threads = new() { Header = "CPU threads", Minimum = 1, Maximum = int.MaxValue, Value = 8, SmallChange = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
            StackPanel content = new() { Spacing = 14, MinWidth = 260, MaxWidth = 440, Children =
            {
                new TextBlock { Text = "Analyze media that has not been scanned yet. Face detection and grouping run locally on this PC. Names are added only when you confirm them.", TextWrapping = TextWrapping.Wrap },
                source, batch, includeVideos, threads,
                new TextBlock { Text = "CPU threads are used for local face analysis (default: 8). Fewer threads leave more CPU available for other apps.", TextWrapping = TextWrapping.Wrap } } };
            ContentDialog dialog = NewDialog("Find faces", content, "Start scan");
            batch.ValueChanged += (_, _) => UpdateFindFacesDialog();
            threads.ValueChanged += (_, _) => UpdateFindFacesDialog();
            // Start is enabled only when both numbers are finite, whole and between 1 and
            // int.MaxValue (a cleared NumberBox reports NaN), so the int casts below are exact.
            void UpdateFindFacesDialog()
            {
                dialog.IsPrimaryButtonEnabled = double.IsFinite(batch.Value)
                    && batch.Value >= 1 && batch.Value <= int.MaxValue && batch.Value == Math.Truncate(batch.Value)
                    && double.IsFinite(threads.Value)
                    && threads.Value >= 1 && threads.Value <= int.MaxValue && threads.Value == Math.Truncate(threads.Value);
            }
            if (await dialog.ShowAsync() == ContentDialogResult.Primary && !_disposed)
            {
                // A null Id, as from the leading entry, becomes an empty SourceId.
                options = new PeopleScanOptions { SourceId = (source.SelectedItem as LibrarySource)?.Id ?? "", Limit = (int)batch.Value, IncludeVideos = includeVideos.IsChecked == true, Threads = (int)threads.Value };
            }
        }
        catch (Exception exception) when (!_disposed) { ShowError(exception); }
        finally { _dialogOpen = false; UpdateCommands(); }
        if (options is not null) await RunScanAsync(options);
    }

    /// <summary>
    /// Runs one scan while showing its progress, then reports the outcome and reloads. Cleanup
    /// always runs whether the scan finishes, is cancelled or fails.
    /// </summary>
    private async Task RunScanAsync(PeopleScanOptions options)
    {
        if (_disposed || IsScanning || ScanAsync is null) return;
        _scanCancellation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        // A local copy lets the callbacks and cleanup refer to this scan even after the field
        // changes.
        var scanCancellation = _scanCancellation;
        _lastProgress = null;
        IsScanning = true;
        ScanPanel.Visibility = Visibility.Visible;
        ScanStatus.Text = "Preparing local face analysis…";
        ScanProgressBar.Visibility = Visibility.Visible;
        ScanProgressBar.IsIndeterminate = true;
        UpdateCommands();
        // Reports may arrive on any thread; each one is queued onto the UI dispatcher and applied
        // only while this scan's source is still the current one.
        var progress = new ScanProgressReporter(value => DispatcherQueue.TryEnqueue(() =>
        {
            if (ReferenceEquals(_scanCancellation, scanCancellation)) ApplyScanProgress(value);
        }));
        Exception failure = null;
        bool cancelled = false;
        // Failures are recorded instead of rethrown so that the outcome and cleanup below still
        // run.
        try { await ScanAsync(options, progress, scanCancellation.Token); }
        catch (OperationCanceledException) { cancelled = true; }
        catch (Exception exception) { failure = exception; }
        finally
        {
            // Complete freezes the reporter: later reports are dropped, and the last reported
            // value becomes the final state.
            _lastProgress = progress.Complete();
            IsScanning = false;
            if (!_disposed)
            {
                // A scan counts as stopped when ScanAsync threw a cancellation or when the token
                // was cancelled, even if it returned normally.
                PresentScanOutcome(_lastProgress, cancelled || scanCancellation.IsCancellationRequested, failure);
                ScanProgressBar.IsIndeterminate = false;
                ScanProgressBar.Visibility = Visibility.Collapsed;
                ScanPanel.Visibility = Visibility.Visible;
                ScanStatus.Text = _lastProgress is null
                    ? "No scan results were reported."
                    : $"{_lastProgress.Completed:N0} of {_lastProgress.Selected:N0} items analyzed · {_lastProgress.Faces:N0} faces found";
                UpdateCommands();
                // Reloads so the groups and counts from the scan appear.
                await LoadAsync();
            }
            // The source is disposed here; the field is cleared only if it still refers to this
            // scan.
            if (ReferenceEquals(_scanCancellation, scanCancellation)) _scanCancellation = null;
            scanCancellation.Dispose();
        }
    }

    /// <summary>
    /// Picks one message by priority: a reported error, then cancellation, then a thrown exception,
    /// then a partial result, then success. The scanner's message is used only when its progress is
    /// Done, Cancelled or has an Error; for example, Completed 150 of Selected 200 with no usable
    /// message gives the partial-result warning.
    /// </summary>
    private void PresentScanOutcome(PeopleScanProgress progress, bool cancelled, Exception failure)
    {
        bool hasError = !string.IsNullOrWhiteSpace(progress?.Error);
        string message = progress?.Done == true || progress?.Cancelled == true || hasError ? progress.Message?.Trim() ?? "" : "";
        if (hasError) { ShowStatus(message.Length > 0 ? message : progress.Error, InfoBarSeverity.Error); return; }
        if (cancelled || progress?.Cancelled == true) { ShowStatus(progress?.Cancelled == true && message.Length > 0 ? message : "Scan stopped. Completed results are saved and ready to review.", InfoBarSeverity.Informational); return; }
        if (failure is not null) { ShowError(failure); return; }
        if (progress is not null && progress.Completed < progress.Selected) { ShowStatus(message.Length > 0 ? message : "The scan finished with some items unanalyzed. Completed results are saved and ready to review.", InfoBarSeverity.Warning); return; }
        ShowStatus(message.Length > 0 ? message : "Face analysis finished. Review the saved results to add names.", InfoBarSeverity.Informational);
    }

    /// <summary>
    /// Bridges scanner progress to the UI. Each report is copied, and a lock guards the latest
    /// value and the completed flag, since reports may come from other threads while Complete runs
    /// on the UI thread.
    /// </summary>
    private sealed class ScanProgressReporter(Action<PeopleScanProgress> present) : IProgress<PeopleScanProgress>
    {
        private readonly object _gate = new();
        private PeopleScanProgress _latest;
        private bool _complete;

        public void Report(PeopleScanProgress value)
        {
            // A copy means later changes by the scanner to the same object cannot alter what is
            // shown or kept.
            PeopleScanProgress copy = new()
            {
                Stage = value.Stage, Completed = value.Completed, Selected = value.Selected,
                Faces = value.Faces, Message = value.Message, Done = value.Done,
                Cancelled = value.Cancelled, Error = value.Error
            };
            lock (_gate)
            {
                // Reports after Complete are dropped, so the final status matches the value
                // Complete returned.
                if (_complete) return;
                _latest = copy;
            }
            // Called outside the lock so the dispatcher call is not made while holding it.
            present(copy);
        }

        public PeopleScanProgress Complete()
        {
            lock (_gate)
            {
                _complete = true;
                return _latest;
            }
        }
    }

    /// <summary>
    /// Shows scan progress on the bar and in the text. An unknown total (Selected 0 or less) shows
    /// an indeterminate bar; otherwise the value is clamped, so Completed 250 of Selected 200 shows
    /// a full bar.
    /// </summary>
    private void ApplyScanProgress(PeopleScanProgress progress)
    {
        if (_disposed || !IsScanning) return;
        _lastProgress = progress;
        ScanProgressBar.IsIndeterminate = progress.Selected <= 0;
        ScanProgressBar.Maximum = Math.Max(1, progress.Selected);
        ScanProgressBar.Value = Math.Clamp(progress.Completed, 0, Math.Max(1, progress.Selected));
        // Once stopping is requested, that notice replaces the scanner's own messages.
        ScanStatus.Text = _scanCancellation?.IsCancellationRequested == true
            ? "Stopping the scan… Completed results will be kept."
            : (!string.IsNullOrWhiteSpace(progress.Message) ? progress.Message : $"Analyzed {progress.Completed:N0} of {progress.Selected:N0} items · {progress.Faces:N0} faces found");
    }

    /// <summary>
    /// Public so the host can stop a scan; once cancellation is requested, UpdateCommands disables
    /// Stop.
    /// </summary>
    public void CancelScan()
    {
        if (_disposed || !IsScanning) return;
        _scanCancellation?.Cancel();
        ScanStatus.Text = "Stopping the scan… Completed results will be kept.";
        UpdateCommands();
    }

    private void ShowStatus(string message, InfoBarSeverity severity)
    {
        // Only errors get a title; other severities show just the message.
        StatusInfo.Title = severity == InfoBarSeverity.Error ? "People could not finish that action" : "";
        StatusInfo.Message = message; StatusInfo.Severity = severity; StatusInfo.IsOpen = true;
        UpdateCommands();
    }

    private void ShowError(Exception error)
    {
        // Flattens line breaks and cuts the text to 420 characters plus an ellipsis; a blank
        // message is replaced with a refresh hint.
        string message = error.Message.Replace('\r', ' ').Replace('\n', ' ').Trim(); if (message.Length > 420) message = message[..420] + "…";
        ShowStatus(string.IsNullOrWhiteSpace(message) ? "Try Refresh, then repeat the action." : message, InfoBarSeverity.Error);
    }

    /// <summary>
    /// Below 820 wide the pane switches to one column: the browse area takes an auto-height top
    /// row, and the faces panel moves beneath it and takes the remaining height.
    /// </summary>
    private void PaneSizeChanged(object sender, SizeChangedEventArgs e)
    {
        bool narrow = _isNarrow = e.NewSize.Width < 820;
        PaneRoot.Padding = new Thickness(narrow ? 12 : 24, 16, narrow ? 12 : 24, 12);
        PaneRoot.RowSpacing = narrow ? 8 : 12;
        FacesTitle.Visibility = narrow ? Visibility.Collapsed : Visibility.Visible;
        BrowseColumn.Width = narrow ? new GridLength(1, GridUnitType.Star) : new GridLength(300);
        FacesColumn.Width = narrow ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        BrowseRow.Height = narrow ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
        BrowseListRow.Height = narrow ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
        FacesRow.Height = narrow ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        Grid.SetColumn(FacesPanel, narrow ? 0 : 1);
        Grid.SetRow(FacesPanel, narrow ? 1 : 0);
        UpdateCollectionLayout();
        UpdateContextLayout();
    }

    /// <summary>
    /// A wide pane shows the list; a narrow pane shows the picker only when it has entries; the
    /// excluded view shows neither.
    /// </summary>
    private void UpdateCollectionLayout()
    {
        CollectionList.Visibility = !_isNarrow && !IsExcludedView ? Visibility.Visible : Visibility.Collapsed;
        NarrowCollectionPicker.Visibility = _isNarrow && !IsExcludedView && _collections.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Selects a category and, optionally, an entry by id without going through the UI events, then
    /// loads faces. The category is clamped, so 5 becomes 2; with no id outside the excluded view,
    /// the first entry is chosen.
    /// </summary>
    internal async Task VerifySelectCollectionAsync(int category, string id = null)
    {
        // _rendering keeps CategoryChanged from clearing the state while the index is set here.
        _rendering = true;
        CategorySelector.SelectedIndex = Math.Clamp(category, 0, 2);
        _rendering = false;
        _activeEntry = null;
        RenderCollections(id);
        if (_activeEntry is null && !IsExcludedView && id is null)
        {
            _rendering = true;
            CollectionList.SelectedItem = _activeEntry = _collections.FirstOrDefault();
            NarrowCollectionPicker.SelectedItem = _activeEntry;
            _rendering = false;
        }
        await LoadFacesAsync();
    }

    /// <summary>
    /// Replaces the grid selection with the loaded faces whose ids match by ordinal comparison; ids
    /// that are not loaded are ignored.
    /// </summary>
    internal void VerifySelectFaces(params string[] faceIds)
    {
        FaceGrid.SelectedItems.Clear();
        foreach (var face in _faces.Where(face => faceIds.Contains(face.Id, StringComparer.Ordinal)))
            FaceGrid.SelectedItems.Add(face);
    }

    /// <summary>
    /// Assigns the current selection directly, without the dialog.
    /// </summary>
    internal Task VerifyConfirmNameAsync(string name, string personId = null)
        => AssignAsync(SelectedFaces.Select(face => face.Id).ToArray(), personId, name);

    internal Task VerifyChangeSelectedAsync(string action)
    {
        // Only these three actions are accepted; any other value throws before a request is sent.
        if (action is not ("exclude" or "restore" or "unassign")) throw new ArgumentOutOfRangeException(nameof(action));
        return ChangeSelectedAsync(action);
    }

    internal Task VerifyUndoAsync() => UndoAsync();

    internal Task VerifyScanAsync(PeopleScanOptions options) => RunScanAsync(options);
    internal Task VerifyOpenContextAsync(string faceId) => OpenContextAsync(faceId);
    internal Task VerifyStepContextAsync(int delta) => StepContextAsync(delta);
    internal void VerifyCloseContext() => CloseContext(false);
    internal Task SelectFirstGroupForVerificationAsync() => VerifySelectCollectionAsync(0);
    internal void SelectAllFacesForVerification() => FaceGrid.SelectAll();
    internal Task AssignForVerificationAsync(string name) => VerifyConfirmNameAsync(name);
    internal Task UndoForVerificationAsync() => VerifyUndoAsync();
    internal int VisibleFaceCount => _faces.Count;
    internal int SelectedFaceCount => SelectedFaces.Length;

    /// <summary>
    /// Returns a read-only snapshot of the pane's state for checks; the context box and image
    /// layout are null until RedrawContext has mapped them.
    /// </summary>
    internal object VerifySnapshot() => new
    {
        Category = CategorySelector.SelectedIndex,
        Collections = _collections.Count,
        SelectedCollection = _activeEntry?.Id,
        Faces = _faces.Count,
        Selected = SelectedFaces.Length,
        NameEnabled = NameButton.IsEnabled,
        ExcludeEnabled = ExcludeButton.IsEnabled,
        RestoreEnabled = RestoreButton.IsEnabled,
        UndoEnabled = UndoButton.IsEnabled,
        MoreFaces = _moreFaces,
        MoreGroups = _overview.HasMoreGroups,
        Scanning = IsScanning,
        Status = StatusInfo.Message,
        Title = FacesTitle.Text,
        Hint = FacesHint.Text,
        StatusSeverity = StatusInfo.Severity.ToString(),
        ScanStatus = ScanStatus.Text,
        ScanPanelVisible = ScanPanel.Visibility == Visibility.Visible,
        ScanCompleted = _lastProgress?.Completed,
        ScanSelected = _lastProgress?.Selected,
        ContextOpen = _contextOpen,
        ContextFace = _contextFaceId,
        ContextReady = _contextReady,
        ContextImageWidth = _contextData?.Width ?? 0,
        ContextImageHeight = _contextData?.Height ?? 0,
        ContextCanvasWidth = ContextCanvas.ActualWidth,
        ContextCanvasHeight = ContextCanvas.ActualHeight,
        ContextBox = _contextLayout is null ? null : new { _contextLayout.BoxLeft, _contextLayout.BoxTop, _contextLayout.BoxWidth, _contextLayout.BoxHeight },
        ContextImageLayout = _contextLayout is null ? null : new { _contextLayout.ImageLeft, _contextLayout.ImageTop, _contextLayout.ImageWidth, _contextLayout.ImageHeight },
        ErrorVisible = StatusInfo.IsOpen && StatusInfo.Severity == InfoBarSeverity.Error,
        VisiblePersonNames = _faces.Select(face => face.PersonName).ToArray()
    };

    /// <summary>
    /// Tears the pane down once; later calls return immediately.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        // Runs before _disposed is set, because UpdateContextLayout and UpdateContextCommands
        // return early once it is set.
        CloseContext(restoreFocus: false);
        _disposed = true;
        _scanCancellation?.Cancel();
        _faceRequest?.Cancel();
        // Cancelling the lifetime also cancels every source linked to it; the scan's own source is
        // disposed by RunScanAsync's cleanup.
        _lifetime.Cancel();
        _faceRequest?.Dispose();
        _lifetime.Dispose();
        // Clearing the events drops the host's handlers, so no more open requests are raised.
        PersonMediaRequested = null;
        AssetRequested = null;
    }
}

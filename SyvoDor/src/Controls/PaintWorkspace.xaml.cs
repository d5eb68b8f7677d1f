using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.Storage.Pickers;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Storage;

namespace SyvoDor.Controls;

/// <summary>
/// Paint: the drawing editor on a canvas of its own. A new canvas is a blank PNG that
/// PaintCanvasService writes to the app's Paint folder; the editor draws on it and saves PNG copies
/// (Ctrl+S) wherever the user picks, never over the canvas file itself.
/// </summary>
public sealed partial class PaintWorkspace : UserControl
{
    private readonly PaintCanvasService _canvases = new();
    private PhotoDrawingEditor _editor;
    // The editor closes itself and lets go of its canvas when it leaves the visual tree (its
    // Unloaded handler), so Paint takes a new one when it is shown again.
    private bool _editorRetired;
    private CancellationTokenSource? _opening;
    private bool _busy;

    public PaintWorkspace()
    {
        InitializeComponent();
        _editor = CreateEditor();
        Unloaded += (_, _) => _opening?.Cancel();
    }

    internal bool HasUnsavedChanges => _editor.HasUnsavedChanges;

    /// <summary>
    /// Asks about unsaved work before the host shows another workspace (which unloads Paint and
    /// with it the open canvas); false means the user kept painting.
    /// </summary>
    internal Task<bool> RequestLeaveAsync() => _editor.IsActive ? _editor.ConfirmCloseAsync() : Task.FromResult(true);

    private PhotoDrawingEditor CreateEditor()
    {
        var editor = new PhotoDrawingEditor { SuggestedExportName = "Painting" };
        editor.ConfigurePaintWorkspace();
        editor.Unloaded += (_, _) => _editorRetired = true;
        EditorHost.Children.Clear();
        EditorHost.Children.Add(editor);
        _editorRetired = false;
        return editor;
    }

    /// <summary>Each time Paint is shown without an open canvas it starts on one of the default size.</summary>
    private async void WorkspaceLoaded(object sender, RoutedEventArgs args)
    {
        if (_editorRetired) _editor = CreateEditor();
        if (!_editor.IsActive && !_busy) await NewCanvasAsync();
    }

    private async void NewCanvasClicked(object sender, RoutedEventArgs args) => await NewCanvasAsync();

    /// <summary>Opens a photo the user picks to paint on (OpenImageAsync).</summary>
    private async void OpenImageClicked(object sender, RoutedEventArgs args)
    {
        try
        {
            var picker = new FileOpenPicker(XamlRoot.ContentIslandEnvironment.AppWindowId)
            {
                SuggestedStartLocation = PickerLocationId.PicturesLibrary,
            };
            foreach (var extension in PhotoOpenRequest.Extensions) picker.FileTypeFilter.Add(extension);
            if (await picker.PickSingleFileAsync() is { Path.Length: > 0 } picked)
                await OpenImageAsync(picked.Path);
        }
        catch (Exception error)
        {
            // OpenImageAsync reports its own failures; what reaches here is the picker's.
            PaintNotice.Message = "The image could not be opened. " + error.Message;
            PaintNotice.IsOpen = true;
        }
    }

    /// <summary>
    /// Opens a new blank canvas of the size in the boxes (white, or transparent when ticked). Unsaved
    /// work on the current canvas is asked about first; keeping it cancels the new canvas.
    /// </summary>
    internal async Task<bool> NewCanvasAsync()
    {
        if (_busy) return false;
        // An empty NumberBox reads NaN; the service refuses any size outside 16–8192 and 16 MP.
        var width = double.IsFinite(CanvasWidth.Value) ? (int)Math.Round(CanvasWidth.Value) : 0;
        var height = double.IsFinite(CanvasHeight.Value) ? (int)Math.Round(CanvasHeight.Value) : 0;
        return await OpenAsync(token => _canvases.BlankAsync(width, height, TransparentCanvas.IsChecked == true, token),
            $"Untitled · {width} × {height}", protectedOriginal: null);
    }

    /// <summary>
    /// Paints on a PNG copy of an image (PaintCanvasService.FromImageAsync); saving a copy then
    /// refuses the image's own path, so the original is never overwritten from Paint.
    /// </summary>
    internal Task<bool> OpenImageAsync(string path) =>
        OpenAsync(async token => await _canvases.FromImageAsync(await StorageFile.GetFileFromPathAsync(path), token),
            Path.GetFileName(path), path);

    private async Task<bool> OpenAsync(Func<CancellationToken, Task<string>> create, string label, string? protectedOriginal)
    {
        if (_busy || _editor.IsActive && !await _editor.ConfirmCloseAsync()) return false;
        _busy = true;
        NewCanvasButton.IsEnabled = OpenImageButton.IsEnabled = false;
        _opening?.Cancel();
        var opening = _opening = new CancellationTokenSource();
        try
        {
            PaintNotice.IsOpen = false;
            var path = await create(opening.Token);
            var file = await StorageFile.GetFileFromPathAsync(path);
            // The canvas file is the document; copies must go elsewhere.
            _editor.OriginalProtectedFromExport = protectedOriginal ?? path;
            // A zero entry scale shows one image pixel per screen pixel.
            await _editor.OpenAsync(file, 0, null, opening.Token);
            _editor.SetDocumentLabel(label);
            return _editor.IsActive;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (Exception error)
        {
            // The service's size rule reads as it is; anything else gets its reason appended.
            PaintNotice.Message = error is ArgumentException ? error.Message
                : (protectedOriginal is null ? "A new canvas could not be made. " : "The image could not be opened. ") + error.Message;
            PaintNotice.IsOpen = true;
            return false;
        }
        finally
        {
            _busy = false;
            NewCanvasButton.IsEnabled = OpenImageButton.IsEnabled = true;
        }
    }
}

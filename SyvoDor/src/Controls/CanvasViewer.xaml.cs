using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;

namespace SyvoDor.Controls;

/// <summary>
/// The photo viewer that quick view, the screenshots workspace and the gallery host. The host
/// supplies the items through ItemAt; the viewer shows one at a time, fitted, zoomable and
/// pannable, and hosts crop (CanvasViewer.Crop.cs), the platform layout editor, the drawing
/// editor and the adjustments editor over it.
/// </summary>
public sealed partial class CanvasViewer : UserControl
{
    /// <summary>Largest decoded side; the fit and crop still use the file's full pixel size.</summary>
    private const int MaxDecodeEdge = 4096;
    private const double MaxZoom = 8;
    private static readonly TimeSpan SlideInterval = TimeSpan.FromSeconds(4);

    private MediaItem? _item;
    private StorageFile? _file;
    private int _pixelWidth, _pixelHeight;
    private double _zoom = 1;
    // Every open, move and close takes a new version; a load that finishes late compares it and
    // leaves the newer photo alone.
    private int _version;
    private string? _backDestination;
    private CancellationTokenSource? _slideshow;
    // The drawing editor lets go of its canvases for good when it leaves the window's tree (its
    // Unloaded handler), and hosts take the viewer out of the tree and back, so each Draw opens a
    // new one (NewDrawingEditor); null until the first.
    private PhotoDrawingEditor? _drawingEditor;
    private bool _settingInfo;

    public CanvasViewer()
    {
        InitializeComponent();
        PlatformEditor.FreeCropRequested += LayoutFreeCropRequested;
        PlatformEditor.Closed += LayoutClosed;
        Adjustments.Closed += EditorClosed;
        // The theme is only certain once the viewer is in the window's tree.
        Loaded += (_, _) => ShowThemeArtwork();
        UpdateCommands();
    }

    /// <summary>The host's items by position; null past either end or for a vanished item.</summary>
    public Func<int, Task<MediaItem?>>? ItemAt { get; set; }
    /// <summary>Receives the file a pasted clipboard image was saved to.</summary>
    internal Func<string, Task>? ImagePasted { get; set; }
    internal event Action<MediaItem>? ItemChanged;
    internal event Action<bool>? InfoRequested;
    /// <summary>True when a crop session (free crop or platform layout) starts, false when it ends.</summary>
    internal event Action<bool>? CropModeChanged;
    internal event Action? BackRequested;

    public bool IsOpen { get; private set; }
    public bool IsPlaying => _slideshow is not null;
    public int CurrentIndex { get; private set; }
    public ImageFit CurrentFit { get; private set; }
    /// <summary>
    /// The full viewer follows the saved "allowUpscale" preference; photo-only viewing never
    /// enlarges past the file's own pixels and never changes that preference.
    /// </summary>
    public bool AllowUpscale => !IsMinimal && UserPreferences.Flag("allowUpscale");
    public bool IsEditing => IsCropping || PlatformEditor.IsActive || HasPhotoEditSession;
    internal bool IsMinimal { get; private set; }
    internal bool HasPhoto => _file is not null && _pixelWidth > 0;
    internal MediaItem? CurrentInfoItem => IsOpen ? _item : null;
    internal string? CurrentOriginalPath => IsOpen ? _item?.Path : null;
    /// <summary>Why the current item is not shown, or null while it is (or nothing is open).</summary>
    internal string? UnavailableMessage { get; private set; }
    internal double PhotoZoom => _zoom;
    /// <summary>An editor over the photo that holds work of its own.</summary>
    internal bool HasPhotoEditSession => _drawingEditor?.IsActive == true || Adjustments.IsActive;
    internal PlatformLayoutEditor PlatformEditorForVerification => PlatformEditor;

    internal void SetMinimal(bool minimal)
    {
        IsMinimal = minimal;
        UpdateFit();
        UpdateCommands();
    }

    internal void SetInfoOpen(bool open)
    {
        // The host calls this from its pane callback; the flag keeps the toggle from echoing the
        // change back as a new request.
        _settingInfo = true;
        try { MinimalInfoButton.IsChecked = open; }
        finally { _settingInfo = false; }
    }

    internal void SetBackDestination(string name)
    {
        _backDestination = name;
        BackButton.Content = "‹ " + name;
        UpdateCommands();
    }

    internal async Task OpenAsync(int index = 0, bool slideshow = false)
    {
        if (ItemAt is not { } itemAt) return;
        StopSlideshow();
        CancelCrop(false);
        // The host has already asked any unsaved drawing to close (RequestDrawingCloseAsync).
        _drawingEditor?.Close();
        Adjustments.Close();
        IsOpen = true;
        Visibility = Visibility.Visible;
        int version = ++_version;
        MediaItem? item = await itemAt(index);
        if (!IsOpen || version != _version) return;
        await ShowAsync(index, item);
        if (slideshow && HasPhoto && !IsPlaying) await ToggleSlideshowAsync();
    }

    /// <summary>Steps to a neighbour; nothing happens past either end or while editing.</summary>
    internal async Task MoveAsync(int direction)
    {
        if (!IsOpen || IsEditing || direction == 0 || ItemAt is not { } itemAt) return;
        int index = CurrentIndex + direction;
        int version = _version;
        MediaItem? item = await itemAt(index);
        if (item is null || !IsOpen || IsEditing || version != _version) return;
        await ShowAsync(index, item);
    }

    /// <summary>The host's list changed under the open photo; its new position is index.</summary>
    internal void RebaseIndex(int index)
    {
        if (IsOpen) CurrentIndex = index;
    }

    internal void Close()
    {
        StopSlideshow();
        CancelCrop(false);
        _drawingEditor?.Close();
        Adjustments.Close();
        _version++;
        IsOpen = false;
        Visibility = Visibility.Collapsed;
        _item = null;
        _file = null;
        _pixelWidth = _pixelHeight = 0;
        _zoom = 1;
        Picture.Source = null;
        UnavailableMessage = null;
        UnavailableText.Visibility = Visibility.Collapsed;
        LoadingIndicator.IsActive = false;
        Notice.IsOpen = false;
        UpdateFit();
        UpdateCommands();
    }

    private async Task ShowAsync(int index, MediaItem? item)
    {
        int version = ++_version;
        CancelCrop(false);
        CurrentIndex = index;
        _item = item;
        _file = null;
        _pixelWidth = _pixelHeight = 0;
        _zoom = 1;
        Picture.Source = null;
        Picture.Clip = null;
        UnavailableMessage = null;
        UnavailableText.Visibility = Visibility.Collapsed;
        LoadingIndicator.IsActive = true;
        UpdateCommands();
        try
        {
            if (item is null || string.IsNullOrEmpty(item.Path))
                throw new ViewerUnavailableException("This photo is no longer available.");
            if (item.MediaType == "Video")
            {
                await ShowVideoThumbnailAsync(item, version);
                return;
            }
            StorageFile file = await StorageFile.GetFileFromPathAsync(item.Path);
            var bitmap = new BitmapImage { DecodePixelType = DecodePixelType.Physical };
            int width, height;
            using (var stream = await file.OpenReadAsync())
            {
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                // The oriented size is the photo as shown: the fit, crop and layout all measure it.
                width = checked((int)decoder.OrientedPixelWidth);
                height = checked((int)decoder.OrientedPixelHeight);
                // Only the longer side is capped, so the decoder keeps the proportions.
                if (decoder.PixelWidth >= decoder.PixelHeight)
                    bitmap.DecodePixelWidth = (int)Math.Min(MaxDecodeEdge, decoder.PixelWidth);
                else
                    bitmap.DecodePixelHeight = (int)Math.Min(MaxDecodeEdge, decoder.PixelHeight);
                stream.Seek(0);
                await bitmap.SetSourceAsync(stream);
            }
            if (version != _version) return;
            if (width <= 0 || height <= 0) throw new ViewerUnavailableException("This photo has no pixels to show.");
            _file = file;
            _pixelWidth = width;
            _pixelHeight = height;
            Picture.Source = bitmap;
        }
        catch (Exception error) when (version == _version)
        {
            InternalDiagnostics.Record("viewer.open", error, 0);
            // Only the viewer's own messages are shown as they are; the system's name no photo.
            UnavailableMessage = error is ViewerUnavailableException
                ? error.Message
                : "This photo can’t be shown. It may have been moved, deleted or damaged.";
            UnavailableText.Text = UnavailableMessage;
            UnavailableText.Visibility = Visibility.Visible;
        }
        catch (Exception)
        {
            // A newer photo replaced this one while it loaded; its failure no longer matters.
            return;
        }
        finally
        {
            if (version == _version) LoadingIndicator.IsActive = false;
        }
        if (version != _version) return;
        UpdateFit();
        UpdateCommands();
        if (item is not null) ItemChanged?.Invoke(item);
    }

    /// <summary>
    /// A video in the host's list shows its shell thumbnail, fitted like a photo; there is no
    /// file to crop, copy or edit, so HasPhoto stays false.
    /// </summary>
    private async Task ShowVideoThumbnailAsync(MediaItem item, int version)
    {
        byte[] bytes = await ThumbnailService.Shared.LoadAsync(item, 1024, CancellationToken.None);
        if (bytes.Length == 0) throw new ViewerUnavailableException("This video has no picture to show.");
        using var memory = new InMemoryRandomAccessStream();
        await memory.WriteAsync(bytes.AsBuffer());
        memory.Seek(0);
        var bitmap = new BitmapImage();
        await bitmap.SetSourceAsync(memory);
        if (version != _version) return;
        _pixelWidth = bitmap.PixelWidth;
        _pixelHeight = bitmap.PixelHeight;
        Picture.Source = bitmap;
        UpdateFit();
        UpdateCommands();
        ItemChanged?.Invoke(item);
    }

    private void ViewportResized(object sender, SizeChangedEventArgs args) => UpdateFit();

    /// <summary>
    /// Sizes the photo to the viewport (less the crop padding while cropping) at the current
    /// zoom. The stage is at least the viewport, so a photo smaller than it stays centred.
    /// </summary>
    private void UpdateFit()
    {
        double padding = IsCropping ? 2 * CropPadding : 0;
        CurrentFit = _pixelWidth > 0 && _pixelHeight > 0
            ? ViewingPolicy.Fit(_pixelWidth, _pixelHeight,
                Viewport.ActualWidth - padding, Viewport.ActualHeight - padding,
                XamlRoot?.RasterizationScale ?? 1, AllowUpscale)
            : default;
        Picture.Width = CurrentFit.Width * _zoom;
        Picture.Height = CurrentFit.Height * _zoom;
        Stage.Width = Math.Max(Viewport.ActualWidth, Picture.Width);
        Stage.Height = Math.Max(Viewport.ActualHeight, Picture.Height);
        CropSelectionCanvas.Width = CurrentFit.Width + 2 * CropPadding;
        CropSelectionCanvas.Height = CurrentFit.Height + 2 * CropPadding;
        RenderCrop();
    }

    private void StageWheel(object sender, PointerRoutedEventArgs args)
    {
        var point = args.GetCurrentPoint(Viewport);
        if (point.Properties.IsHorizontalMouseWheel) return;
        if (ZoomPhoto(point.Properties.MouseWheelDelta, point.Position)) args.Handled = true;
    }

    /// <summary>
    /// Each 120-unit wheel notch zooms by 1.25, from fit (1) up to 8 times fit, keeping the point
    /// of the photo under center in place. False when there is nothing to zoom.
    /// </summary>
    internal bool ZoomPhoto(int delta, Point center)
    {
        if (!HasPhoto || IsEditing || CurrentFit.Width <= 0) return false;
        double zoom = Math.Clamp(_zoom * Math.Pow(1.25, delta / 120.0), 1, MaxZoom);
        // Rounding error from many notches must not leave the photo a hair above fit, where the
        // arrows would pan instead of changing photo.
        if (zoom < 1.001) zoom = 1;
        double fractionX = Math.Clamp((Viewport.HorizontalOffset + center.X - (Stage.Width - Picture.Width) / 2) / Picture.Width, 0, 1);
        double fractionY = Math.Clamp((Viewport.VerticalOffset + center.Y - (Stage.Height - Picture.Height) / 2) / Picture.Height, 0, 1);
        _zoom = zoom;
        UpdateFit();
        Viewport.UpdateLayout();
        Viewport.ChangeView(
            fractionX * Picture.Width + (Stage.Width - Picture.Width) / 2 - center.X,
            fractionY * Picture.Height + (Stage.Height - Picture.Height) / 2 - center.Y,
            null, true);
        return true;
    }

    /// <summary>
    /// Moves a zoomed photo a fifth of the viewport in the arrow's direction. False at fit, at
    /// the photo's edge or for any other key, so the host can use the key to change photo.
    /// </summary>
    internal bool TryPanPhoto(VirtualKey key)
    {
        if (!HasPhoto || IsEditing || _zoom <= 1) return false;
        int dx = key == VirtualKey.Left ? -1 : key == VirtualKey.Right ? 1 : 0;
        int dy = key == VirtualKey.Up ? -1 : key == VirtualKey.Down ? 1 : 0;
        if (dx == 0 && dy == 0) return false;
        double x = Math.Clamp(Viewport.HorizontalOffset + dx * Viewport.ViewportWidth / 5, 0, Viewport.ScrollableWidth);
        double y = Math.Clamp(Viewport.VerticalOffset + dy * Viewport.ViewportHeight / 5, 0, Viewport.ScrollableHeight);
        if (Math.Abs(x - Viewport.HorizontalOffset) < 0.5 && Math.Abs(y - Viewport.VerticalOffset) < 0.5) return false;
        Viewport.ChangeView(x, y, null, true);
        return true;
    }

    /// <summary>
    /// Starts or stops stepping through the host's items every four seconds, back to the first
    /// after the last. The slideshow runs on its own; the returned task ends once it has started.
    /// </summary>
    internal Task ToggleSlideshowAsync()
    {
        if (IsPlaying) StopSlideshow();
        else if (IsOpen && !IsEditing && ItemAt is not null)
        {
            _slideshow = new CancellationTokenSource();
            _ = RunSlideshowAsync(_slideshow);
        }
        UpdateCommands();
        return Task.CompletedTask;
    }

    private async Task RunSlideshowAsync(CancellationTokenSource slideshow)
    {
        try
        {
            while (true)
            {
                await Task.Delay(SlideInterval, slideshow.Token);
                if (ItemAt is not { } itemAt || IsEditing) break;
                int index = CurrentIndex + 1;
                MediaItem? item = await itemAt(index);
                if (item is null) item = await itemAt(index = 0);
                if (slideshow.IsCancellationRequested || item is null) break;
                await ShowAsync(index, item);
            }
        }
        catch (OperationCanceledException) { }
        if (ReferenceEquals(slideshow, _slideshow)) StopSlideshow();
    }

    private void StopSlideshow()
    {
        _slideshow?.Cancel();
        _slideshow = null;
        UpdateCommands();
    }

    /// <summary>Puts the whole photo on the clipboard as PNG (and bitmap for other apps).</summary>
    internal async Task CopyImageAsync(bool showFeedback = false)
    {
        if (_file is not { } file) return;
        string path = file.Path;
        try
        {
            using var png = await PhotoClipboardService.EncodeAsync(file);
            // A copy requested for a photo the viewer has since left is dropped.
            bool written = await ImageClipboardWriter.WriteAsync(png, file.Name, () => _file?.Path == path);
            if (showFeedback && written) ShowCopyNotice("Copied to the clipboard.", InfoBarSeverity.Success);
        }
        catch (Exception error)
        {
            InternalDiagnostics.Record("viewer.copy", error);
            if (showFeedback)
                ShowCopyNotice(error is NotSupportedException or InvalidOperationException
                    ? error.Message : "The photo could not be copied. Try again.", InfoBarSeverity.Error);
        }
    }

    /// <summary>
    /// Saves a clipboard image as a PNG in the screenshots folder and hands its path to the host,
    /// which decides how to show it.
    /// </summary>
    private async Task PasteAsync()
    {
        if (ImagePasted is not { } pasted || IsEditing) return;
        try
        {
            string folder = ScreenshotOptions.Parse(UserPreferences.Text("screenshots")).Folder;
            string path = await PhotoClipboardService.PasteAsync(Clipboard.GetContent(), folder);
            await pasted(path);
        }
        catch (Exception error)
        {
            InternalDiagnostics.Record("viewer.paste", error);
            ShowCopyNotice(error is InvalidOperationException or NotSupportedException
                ? error.Message : "The clipboard image could not be pasted.", InfoBarSeverity.Error);
        }
    }

    internal void ShowCopyNotice(string message, InfoBarSeverity severity)
    {
        Notice.Message = message;
        Notice.Severity = severity;
        Notice.IsOpen = true;
    }

    private async void CopyInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (!IsOpen || IsEditing || !ImageClipboardMenu.CanUseShortcut(XamlRoot)) return;
        args.Handled = true;
        await CopyImageAsync(true);
    }

    private async void PasteInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (!IsOpen || IsEditing || ImagePasted is null || !ImageClipboardMenu.CanUseShortcut(XamlRoot)) return;
        args.Handled = true;
        await PasteAsync();
    }

    private void ViewerContextRequested(UIElement sender, ContextRequestedEventArgs args)
    {
        if (IsEditing) return;
        args.Handled = true;
        ImageClipboardMenu.Show(
            ImageClipboardMenu.Create(HasPhoto, () => CopyImageAsync(true), PasteAsync),
            Viewport,
            args.TryGetPosition(Viewport, out var point) ? point : null);
    }

    private async void CopyClicked(object sender, RoutedEventArgs args) => await CopyImageAsync(true);

    private async void SlideshowClicked(object sender, RoutedEventArgs args) => await ToggleSlideshowAsync();

    private void BackClicked(object sender, RoutedEventArgs args) => BackRequested?.Invoke();

    /// <summary>
    /// Opens the drawing editor on the whole photo at the size the viewer shows it, so drawing
    /// starts where viewing left off.
    /// </summary>
    private async void DrawClicked(object sender, RoutedEventArgs args)
    {
        if (_file is not { } file || IsEditing) return;
        StopSlideshow();
        double entryScale = CurrentFit.Width * _zoom / _pixelWidth;
        Task opening = NewDrawingEditor().OpenAsync(file, entryScale, null, CancellationToken.None);
        UpdateCommands();
        await opening;
    }

    /// <summary>Puts a new drawing editor over the photo in place of the last one.</summary>
    private PhotoDrawingEditor NewDrawingEditor()
    {
        var editor = _drawingEditor = new PhotoDrawingEditor();
        editor.Closed += EditorClosed;
        // A drawing saved over the original changes the file on screen, so it is read again.
        editor.OriginalSaved += saved => _ = ShowAsync(CurrentIndex, _item);
        editor.CopySavedForExit += path =>
            ShowCopyNotice($"Saved a copy: {Path.GetFileName(path)}", InfoBarSeverity.Success);
        DrawingHost.Children.Clear();
        DrawingHost.Children.Add(editor);
        return editor;
    }

    private void EditorClosed()
    {
        UpdateCommands();
        if (IsOpen) Focus(FocusState.Programmatic);
    }

    private async void AdjustClicked(object sender, RoutedEventArgs args)
    {
        if (_file is not { } file || IsEditing) return;
        StopSlideshow();
        Task opening = Adjustments.OpenAsync(file);
        UpdateCommands();
        await opening;
    }

    private void InfoToggled(object sender, RoutedEventArgs args)
    {
        if (!_settingInfo) InfoRequested?.Invoke(MinimalInfoButton.IsChecked == true);
    }

    private void ViewerThemeChanged(FrameworkElement sender, object args) => ShowThemeArtwork();

    /// <summary>The Crop button's artwork follows the viewer's light or dark theme.</summary>
    private void ShowThemeArtwork() => CropIcon.Source = new SvgImageSource(new Uri(
        $"ms-appx:///Assets/Icons/{(ActualTheme == ElementTheme.Dark ? "dark" : "light")}/crop.svg"));

    private void ViewerKeyDown(object sender, KeyRoutedEventArgs args)
    {
        if (IsCropping && !ImageClipboardMenu.IsTextInput(args.OriginalSource as DependencyObject))
            args.Handled = NudgeCrop(args.Key);
    }

    /// <summary>
    /// The toolbar shows while viewing and hides behind an editor. Photo-only viewing has no
    /// back button or slideshow, and its commands sit on the left, clear of the host's "open full
    /// app" hint at the top right; the Info toggle shows only when a host listens to it.
    /// </summary>
    private void UpdateCommands()
    {
        bool viewing = IsOpen && !IsEditing;
        Toolbar.Visibility = viewing ? Visibility.Visible : Visibility.Collapsed;
        Grid.SetColumn(Commands, IsMinimal ? 0 : 2);
        BackButton.Visibility = _backDestination is not null && !IsMinimal ? Visibility.Visible : Visibility.Collapsed;
        SlideshowButton.Visibility = IsMinimal ? Visibility.Collapsed : Visibility.Visible;
        SlideshowButton.Content = IsPlaying ? "Stop slideshow" : "Slideshow";
        MinimalInfoButton.Visibility = InfoRequested is null ? Visibility.Collapsed : Visibility.Visible;
        MinimalCropButton.IsEnabled = CopyButton.IsEnabled = DrawButton.IsEnabled =
            AdjustButton.IsEnabled = viewing && HasPhoto;
        MinimalInfoButton.IsEnabled = viewing && _item is not null;
        SlideshowButton.IsEnabled = viewing;
        UpdateCropCommands();
    }
}

/// <summary>Why the viewer shows no picture, in words meant for the user.</summary>
internal sealed class ViewerUnavailableException(string message) : Exception(message);

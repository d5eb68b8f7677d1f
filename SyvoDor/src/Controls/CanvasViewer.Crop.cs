using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Foundation;
using Windows.System;
using Windows.UI.Core;

namespace SyvoDor.Controls;

/// <summary>
/// Crop over the shown photo. A crop session is free crop or the platform layout editor, and the
/// inspector's mode switch moves between them without losing either one's unsaved state; Escape
/// or Cancel ends the session and writes nothing. Save copy writes a PNG beside the original.
/// </summary>
public sealed partial class CanvasViewer
{
    /// <summary>DIPs of room around the fitted photo while cropping, so edge handles stay grabbable.</summary>
    private const double CropPadding = 16;
    /// <summary>How near an edge or corner, in DIPs, a press grabs it.</summary>
    private const double HandleTolerance = 10;

    // Aspect ratios of the CropAspect entries, by index; 0 is free and 1 is the photo's own.
    private static readonly double[] AspectRatios = [0, 0, 1, 4 / 3d, 3 / 2d, 16 / 9d, 9 / 16d];

    private PhotoCropInfo? _cropInfo;
    private PhotoCropSourceStamp? _cropStamp;
    private PhotoCropRegion _cropRegion;
    private PlatformLayoutDraft? _layoutDraft;
    private bool _cropSession, _cropBusy, _updatingCrop, _leavingLayout;
    private uint? _cropPointer;
    private PhotoCropHandle _dragHandle;
    private PhotoCropRegion _dragRegion;
    private Point _dragFrom;

    /// <summary>Free crop is showing (not the platform layout editor).</summary>
    public bool IsCropping { get; private set; }
    /// <summary>Free crop is showing and knows the photo's exact size, so it can be edited and saved.</summary>
    internal bool CropReady => IsCropping && _cropInfo is not null;
    internal PhotoCropRegion CropRegionForVerification => _cropRegion;

    internal void SetCropRegionForVerification(PhotoCropRegion region)
    {
        if (_cropInfo is { } info) SetCropRegion(region.Clamp(info.Width, info.Height));
    }

    /// <summary>
    /// Starts free crop on the shown photo with the whole photo selected. While a session is
    /// already in free crop this does nothing, so the current selection is kept.
    /// </summary>
    internal async Task BeginCropAsync()
    {
        if (IsCropping || !HasPhoto || PlatformEditor.IsActive || HasPhotoEditSession) return;
        StopSlideshow();
        _zoom = 1;
        if (!_cropSession)
        {
            _cropSession = true;
            CropNotice.IsOpen = false;
            CropModeChanged?.Invoke(true);
        }
        await ShowFreeCropAsync();
    }

    /// <summary>Crop for a capture that was just taken or pasted: the same crop, with a hint.</summary>
    internal async Task BeginCaptureCropAsync()
    {
        await BeginCropAsync();
        if (IsCropping)
            ShowCropNotice("Drag over the part of the capture to keep, then Save copy.", InfoBarSeverity.Informational);
    }

    private async Task ShowFreeCropAsync()
    {
        IsCropping = true;
        SetModeIndex(0);
        CropInspector.Visibility = CropSelectionCanvas.Visibility = Visibility.Visible;
        UpdateFit();
        UpdateCommands();
        if (_cropInfo is null && _file is { } file)
        {
            int version = _version;
            try
            {
                // The crop reads the photo's size and stamp itself: the stamp lets Save refuse a
                // file that changed, and the size check refuses a file replaced since it was shown.
                PhotoCropInfo info = await PhotoCropService.ReadInfoAsync(file);
                var properties = await file.GetBasicPropertiesAsync();
                if (version != _version || !_cropSession) return;
                if (info.Width != _pixelWidth || info.Height != _pixelHeight)
                    throw new InvalidOperationException("The photo changed on disk. Open it again to crop it.");
                _cropInfo = info;
                _cropStamp = new PhotoCropSourceStamp(properties.Size, properties.DateModified);
                _cropRegion = PhotoCropRegion.Full(info.Width, info.Height);
            }
            catch (Exception error) when (version == _version && _cropSession)
            {
                InternalDiagnostics.Record("viewer.crop", error, 0);
                ShowCropNotice(error is NotSupportedException or InvalidOperationException
                    ? error.Message : "This photo could not be opened for cropping.", InfoBarSeverity.Error);
            }
            catch (Exception)
            {
                // The crop was cancelled or another photo shown while the file was read.
                return;
            }
        }
        if (!IsCropping) return;
        UpdateCropFields();
        UpdateFit();
        UpdateCommands();
        // The viewer takes focus so its KeyDown gets the arrow keys that nudge the selection.
        Focus(FocusState.Programmatic);
    }

    /// <summary>Ends the crop session, free crop or layout, without writing anything.</summary>
    internal void CancelCrop(bool restoreFocus)
    {
        if (!_cropSession) return;
        _cropSession = false;
        ReleaseCropPointer();
        // The layout editor raises Closed when it closes; the session is already over then.
        PlatformEditor.Close();
        IsCropping = false;
        _cropInfo = null;
        _cropStamp = null;
        _cropRegion = default;
        _layoutDraft = null;
        _updatingCrop = true;
        try { CropAspect.SelectedIndex = 0; }
        finally { _updatingCrop = false; }
        SetModeIndex(0);
        CropNotice.IsOpen = false;
        CropInspector.Visibility = CropSelectionCanvas.Visibility = Visibility.Collapsed;
        Picture.Clip = null;
        UpdateFit();
        UpdateCommands();
        CropModeChanged?.Invoke(false);
        if (restoreFocus) Focus(FocusState.Programmatic);
    }

    /// <summary>Escape inside an editor: it ends what is open there and reports whether it did.</summary>
    internal bool HandleCropEscape()
    {
        if (PlatformEditor.IsActive) return PlatformEditor.HandleEscape();
        if (_cropSession)
        {
            CancelCrop(true);
            return true;
        }
        if (HasPhotoEditSession)
        {
            _ = RequestDrawingCloseAsync();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Asks the edit session to end; false when it stays open. Unsaved drawing asks first (save,
    /// discard or keep drawing); adjustments keep no work of their own until a copy is saved, so
    /// they close without asking.
    /// </summary>
    internal async Task<bool> RequestDrawingCloseAsync()
    {
        if (_drawingEditor is { IsActive: true } drawing)
        {
            if (!await drawing.ConfirmCloseAsync()) return false;
            drawing.Close();
        }
        Adjustments.Close();
        return true;
    }

    private void CropModeSelected(object sender, SelectionChangedEventArgs args)
    {
        if (!_updatingCrop && CropMode.SelectedIndex == 1) _ = ShowLayoutAsync();
    }

    /// <summary>
    /// Hands the session to the platform layout editor. The free-crop selection stays in
    /// _cropRegion, and the editor reopens on its own last draft when there is one.
    /// </summary>
    private async Task ShowLayoutAsync()
    {
        if (_file is not { } file || !_cropSession || PlatformEditor.IsActive) return;
        ReleaseCropPointer();
        IsCropping = false;
        CropInspector.Visibility = CropSelectionCanvas.Visibility = Visibility.Collapsed;
        Picture.Clip = null;
        UpdateFit();
        Task opening = _layoutDraft is { } draft
            ? PlatformEditor.OpenAsync(file, draft.PresetId, draft)
            : PlatformEditor.OpenAsync(file);
        UpdateCommands();
        await opening;
    }

    private async void LayoutFreeCropRequested()
    {
        if (!_cropSession) return;
        _layoutDraft = PlatformEditor.CaptureDraft() ?? _layoutDraft;
        _leavingLayout = true;
        try { PlatformEditor.Close(); }
        finally { _leavingLayout = false; }
        await ShowFreeCropAsync();
    }

    private void LayoutClosed()
    {
        // Closed by the user (its Close button or Escape): the whole session ends.
        if (!_leavingLayout) CancelCrop(true);
    }

    private void SetModeIndex(int index)
    {
        _updatingCrop = true;
        try { CropMode.SelectedIndex = index; }
        finally { _updatingCrop = false; }
    }

    private async void CropClicked(object sender, RoutedEventArgs args) => await BeginCropAsync();

    private void CropCancelClicked(object sender, RoutedEventArgs args) => CancelCrop(true);

    private async void CropSaveClicked(object sender, RoutedEventArgs args)
    {
        if (!CropReady || _cropBusy || _file is not { } file || _cropStamp is not { } stamp) return;
        int version = _version;
        PhotoCropRegion region = _cropRegion;
        _cropBusy = true;
        UpdateCropCommands();
        ShowCropNotice("Saving a cropped copy…", InfoBarSeverity.Informational);
        try
        {
            string saved = await PhotoCropService.SaveCopyAsync(file, stamp, region);
            if (version != _version || !_cropSession) return;
            CancelCrop(true);
            ShowCopyNotice($"Saved a cropped copy: {System.IO.Path.GetFileName(saved)}", InfoBarSeverity.Success);
        }
        catch (Exception error)
        {
            InternalDiagnostics.Record("viewer.crop.save", error);
            if (version == _version && _cropSession)
                ShowCropNotice(error is IOException or InvalidOperationException or NotSupportedException
                    ? error.Message : "The cropped copy could not be saved. Check the folder and try again.",
                    InfoBarSeverity.Error);
        }
        finally
        {
            _cropBusy = false;
            UpdateCropCommands();
        }
    }

    private void CropAspectChanged(object sender, SelectionChangedEventArgs args)
    {
        if (_updatingCrop || _cropInfo is not { } info || LockedAspect(info) is not { } ratio) return;
        SetCropRegion(PhotoCropInteraction.ApplyAspect(_cropRegion, ratio, info.Width, info.Height));
    }

    private double? LockedAspect(PhotoCropInfo info) => CropAspect.SelectedIndex switch
    {
        1 => info.Width / (double)info.Height,
        > 1 and var index when index < AspectRatios.Length => AspectRatios[index],
        _ => null
    };

    /// <summary>
    /// An exact width or height keeps the other side and the ratio goes back to Free; the
    /// selection moves in from the far edge when the new size would not fit where it is.
    /// </summary>
    private void CropSizeChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        if (_updatingCrop || _cropInfo is not { } info || double.IsNaN(args.NewValue)) return;
        int width = Math.Clamp((int)Math.Round(double.IsNaN(CropWidth.Value) ? _cropRegion.Width : CropWidth.Value), 1, info.Width);
        int height = Math.Clamp((int)Math.Round(double.IsNaN(CropHeight.Value) ? _cropRegion.Height : CropHeight.Value), 1, info.Height);
        _updatingCrop = true;
        try { CropAspect.SelectedIndex = 0; }
        finally { _updatingCrop = false; }
        SetCropRegion(new PhotoCropRegion(
            Math.Min(_cropRegion.X, info.Width - width),
            Math.Min(_cropRegion.Y, info.Height - height),
            width, height));
    }

    private void CropPreviewChanged(object sender, RoutedEventArgs args) => RenderCrop();

    private void SetCropRegion(PhotoCropRegion region)
    {
        _cropRegion = region;
        UpdateCropFields();
        RenderCrop();
    }

    private void UpdateCropFields()
    {
        if (_cropInfo is not { } info) return;
        _updatingCrop = true;
        try
        {
            CropWidth.Maximum = info.Width;
            CropHeight.Maximum = info.Height;
            CropWidth.Value = _cropRegion.Width;
            CropHeight.Value = _cropRegion.Height;
        }
        finally { _updatingCrop = false; }
    }

    private void UpdateCropCommands()
    {
        bool ready = CropReady && !_cropBusy;
        CropSaveButton.IsEnabled = CropAspect.IsEnabled = CropWidth.IsEnabled =
            CropHeight.IsEnabled = CropPreviewCheck.IsEnabled = ready;
        CropCancelButton.IsEnabled = !_cropBusy;
        // The mode switch waits for the photo's size, since the layout editor needs the same file.
        CropMode.IsEnabled = ready;
    }

    private void ShowCropNotice(string message, InfoBarSeverity severity)
    {
        CropNotice.Message = message;
        CropNotice.Severity = severity;
        CropNotice.IsOpen = true;
    }

    /// <summary>DIPs on screen per pixel of the photo at the current fit.</summary>
    private double CropScale => _cropInfo is { } info && CurrentFit.Width > 0 ? CurrentFit.Width / info.Width : 0;

    /// <summary>
    /// Lays the shades, border and handles over the selection. With the preview on, the photo is
    /// clipped to the selection and the shades hide, so the rest shows as the background; the
    /// border and handles stay so the selection can still be resized.
    /// </summary>
    private void RenderCrop()
    {
        double scale = CropScale;
        if (!CropReady || scale <= 0)
        {
            Picture.Clip = null;
            return;
        }
        double left = _cropRegion.X * scale, top = _cropRegion.Y * scale;
        double width = _cropRegion.Width * scale, height = _cropRegion.Height * scale;
        double fitWidth = CurrentFit.Width, fitHeight = CurrentFit.Height;
        bool preview = CropPreviewCheck.IsChecked == true;
        Place(CropMaskTop, 0, 0, fitWidth, top);
        Place(CropMaskBottom, 0, top + height, fitWidth, fitHeight - top - height);
        Place(CropMaskLeft, 0, top, left, height);
        Place(CropMaskRight, left + width, top, fitWidth - left - width, height);
        foreach (var shade in new[] { CropMaskTop, CropMaskBottom, CropMaskLeft, CropMaskRight })
            shade.Visibility = preview ? Visibility.Collapsed : Visibility.Visible;
        Place(CropBorder, left, top, width, height);
        double right = left + width, bottom = top + height, middleX = left + width / 2, middleY = top + height / 2;
        foreach (var (handle, x, y) in new[]
        {
            (CropHandleTopLeft, left, top), (CropHandleTop, middleX, top), (CropHandleTopRight, right, top),
            (CropHandleRight, right, middleY), (CropHandleBottomRight, right, bottom),
            (CropHandleBottom, middleX, bottom), (CropHandleBottomLeft, left, bottom), (CropHandleLeft, left, middleY)
        })
        {
            Canvas.SetLeft(handle, CropPadding + x - handle.Width / 2);
            Canvas.SetTop(handle, CropPadding + y - handle.Height / 2);
        }
        Picture.Clip = preview ? new RectangleGeometry { Rect = new Rect(left, top, width, height) } : null;
    }

    /// <summary>Places a shape at photo-relative DIPs inside the padded canvas.</summary>
    private static void Place(Rectangle shape, double x, double y, double width, double height)
    {
        Canvas.SetLeft(shape, CropPadding + x);
        Canvas.SetTop(shape, CropPadding + y);
        shape.Width = Math.Max(0, width);
        shape.Height = Math.Max(0, height);
    }

    private Point PhotoPoint(PointerRoutedEventArgs args)
    {
        Point position = args.GetCurrentPoint(CropSelectionCanvas).Position;
        double scale = CropScale;
        return new((position.X - CropPadding) / scale, (position.Y - CropPadding) / scale);
    }

    private void CropPressed(object sender, PointerRoutedEventArgs args)
    {
        // A mouse drags with the left button only; touch and pen always do. A second pointer is
        // ignored while one drags.
        if (!CropReady || _cropBusy || _cropPointer.HasValue || CropScale <= 0 || _cropInfo is not { } info ||
            (args.Pointer.PointerDeviceType == PointerDeviceType.Mouse &&
             !args.GetCurrentPoint(CropSelectionCanvas).Properties.IsLeftButtonPressed)) return;
        Point point = PhotoPoint(args);
        PhotoCropHandle handle = PhotoCropInteraction.HitTest(_cropRegion, info.Width, info.Height,
            point.X, point.Y, HandleTolerance / CropScale);
        if (handle == PhotoCropHandle.None || !CropSelectionCanvas.CapturePointer(args.Pointer)) return;
        _cropPointer = args.Pointer.PointerId;
        _dragHandle = handle;
        _dragRegion = _cropRegion;
        _dragFrom = point;
        Focus(FocusState.Pointer);
        args.Handled = true;
    }

    private void CropMoved(object sender, PointerRoutedEventArgs args)
    {
        if (_cropPointer != args.Pointer.PointerId || _cropInfo is not { } info || CropScale <= 0) return;
        // Each move is applied to the region the drag started from, so rounding never builds up.
        Point point = PhotoPoint(args);
        PhotoCropRegion region = PhotoCropInteraction.Drag(_dragRegion, _dragHandle,
            _dragFrom.X, _dragFrom.Y, point.X, point.Y, info.Width, info.Height);
        // A locked ratio holds through resizing; moving keeps the size anyway.
        if (_dragHandle != PhotoCropHandle.Move && LockedAspect(info) is { } ratio)
            region = PhotoCropInteraction.ApplyAspect(region, ratio, info.Width, info.Height);
        SetCropRegion(region);
        args.Handled = true;
    }

    private void CropReleased(object sender, PointerRoutedEventArgs args)
    {
        if (_cropPointer != args.Pointer.PointerId) return;
        CropMoved(sender, args);
        ReleaseCropPointer();
        args.Handled = true;
    }

    private void CropCanceled(object sender, PointerRoutedEventArgs args) => ReleaseCropPointer();

    /// <summary>
    /// The state is cleared before the capture is released, because the release raises
    /// PointerCaptureLost, which comes back here and must find nothing left to do.
    /// </summary>
    private void ReleaseCropPointer()
    {
        if (_cropPointer is null) return;
        _cropPointer = null;
        CropSelectionCanvas.ReleasePointerCaptures();
    }

    /// <summary>Arrow keys move the selection one pixel, or ten with Shift.</summary>
    private bool NudgeCrop(VirtualKey key)
    {
        if (!CropReady || _cropBusy || _cropInfo is not { } info) return false;
        int step = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift)
            .HasFlag(CoreVirtualKeyStates.Down) ? 10 : 1;
        int dx = key == VirtualKey.Left ? -step : key == VirtualKey.Right ? step : 0;
        int dy = key == VirtualKey.Up ? -step : key == VirtualKey.Down ? step : 0;
        if (dx == 0 && dy == 0) return false;
        SetCropRegion(PhotoCropInteraction.Move(_cropRegion, dx, dy, info.Width, info.Height));
        return true;
    }
}

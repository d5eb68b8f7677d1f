/*
 * Opens a photo in the drawing editor and guards leaving it. OpenAsync resets the editor, reads
 * the photo's size, checks the crop or uses the whole image, and records a size-and-modified
 * stamp. It then sets up history and a default style, waits for the canvas, and lets
 * LoadBitmapAsync decode the cropped pixels into a CanvasBitmap. After each await, the code
 * compares the session number it captured with _session and checks IsActive and cancellation, so a
 * newer open or a close makes older work return quietly. ConfirmCloseAsync asks about unsaved
 * changes, saves the original or a copy if asked, and only then calls Close.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Models;
using SyvoDor.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using Windows.Storage;
using WinPoint = Windows.Foundation.Point;

namespace SyvoDor.Controls;

public sealed partial class PhotoDrawingEditor : UserControl
{
    /// <summary>
    /// Decodes only the crop bounds, as premultiplied BGRA8, with EXIF orientation applied and
    /// colours managed to sRGB. The crop values are cast to uint, so they must be non-negative.
    /// </summary>
    private async Task<byte[]> ReadCroppedPixelsAsync(StorageFile source, PhotoCropRegion crop)
    {
        using var stream = await source.OpenReadAsync();
        var decoder = await BitmapDecoder.CreateAsync(stream);
        var pixels = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8,
            BitmapAlphaMode.Premultiplied, new BitmapTransform
            {
                Bounds = new BitmapBounds { X = (uint)crop.X, Y = (uint)crop.Y,
                    Width = (uint)crop.Width, Height = (uint)crop.Height }
            }, ExifOrientationMode.RespectExifOrientation, ColorManagementMode.ColorManageToSRgb);
        return pixels.DetachPixelData();
    }

    private async Task LoadBitmapAsync(int session, CancellationToken token)
    {
        // Copies the fields into locals so that a later OpenAsync replacing them cannot mix two
        // photos inside one load.
        var source = _source;
        var crop = _crop;
        if (source is null)
            return;
        var stamp = _stamp;
        // Rejects oversized crops before any decoding starts. The NotSupportedException message
        // reaches the user unchanged through OpenAsync's catch.
        if (crop.Width > DrawingCanvas.Device.MaximumBitmapSizeInPixels ||
            crop.Height > DrawingCanvas.Device.MaximumBitmapSizeInPixels)
            throw new NotSupportedException("This photo is too wide or tall to draw on safely. Crop it first.");
        // A full-resolution drawing surface is an unavoidable working copy. This gate
        // serializes the decode including decoder and source-stream lifetime.
        await PhotoCropService.ExportSlot.WaitAsync(token);
        byte[] pixels;
        try
        {
            // Task.Run keeps the decode off the UI thread. The token only stops the work from
            // starting and does not interrupt a decode already under way.
            pixels = await Task.Run(() => ReadCroppedPixelsAsync(source, crop), token);
        }
        finally
        {
            // Released in finally so that a failed or cancelled decode never keeps the shared slot
            // from other exports.
            PhotoCropService.ExportSlot.Release();
        }
        if (!IsActive || session != _session || token.IsCancellationRequested)
            return;
        var properties = await source.GetBasicPropertiesAsync();
        if (BitmapGateForVerification is not null)
            await BitmapGateForVerification();
        if (!IsActive || session != _session || token.IsCancellationRequested)
            return;
        // Any difference from the stamp taken at open throws. A null stamp also throws, because a
        // null size never equals the file's size.
        if (properties.Size != stamp?.Size || properties.DateModified != stamp?.Modified)
            throw new IOException("The original photo changed. Reopen Draw.");
        // The previous bitmap is disposed before it is replaced, so each reopen holds only one
        // full-size copy.
        _bitmap?.Dispose();
        _bitmap = CanvasBitmap.CreateFromBytes(DrawingCanvas, pixels,
            crop.Width, crop.Height, DirectXPixelFormat.B8G8R8A8UIntNormalized);
    }

    public async Task OpenAsync(StorageFile source, double entryScale,
        PhotoCropRegion? crop, CancellationToken cancellationToken)
    {
        Close();
        IsActive = true;
        Visibility = Visibility.Visible;
        _source = source;
        // NaN, infinite, zero or negative scales fall back to the inverse of the display scale.
        // For example, a RasterizationScale of 1.5 gives about 0.667.
        _entryScale = double.IsFinite(entryScale) && entryScale > 0
            ? entryScale : 1d / (XamlRoot?.RasterizationScale ?? 1d);
        _lifetime = new CancellationTokenSource();
        var token = _lifetime.Token;
        // Every async step below compares against this number, so stale results from an earlier
        // open are ignored.
        var session = ++_session;
        _ready = _busy = false;
        _selected = null;
        _lastDrawingTool = _tool = DrawingTool.Pen;
        UpdateSidebarLayout();
        _zoom = 1d;
        _pan = new WinPoint();
        DrawingFileName.Text = source.Name;
        DrawingNotice.IsOpen = false;
        DrawingLoading.IsActive = true;
        try
        {
            var info = await PhotoCropService.ReadInfoAsync(source, token);
            var gate = ReadGateForVerification;
            if (gate is not null)
                await gate();
            if (!IsActive || session != _session || token.IsCancellationRequested)
                return;
            // A null crop means the whole image. A supplied crop must still fit the photo's
            // current dimensions.
            var frame = crop ?? PhotoCropRegion.Full(info.Width, info.Height);
            if (!frame.IsValidFor(info.Width, info.Height))
                throw new InvalidOperationException("The crop no longer matches this photo.");
            var properties = await source.GetBasicPropertiesAsync();
            if (!IsActive || session != _session) return;
            _crop = frame;
            _stamp = new PhotoCropSourceStamp(properties.Size, properties.DateModified);
            _history = new DrawingHistory(_crop.Width, _crop.Height);
            _saved = _history.Current;
            // Takes the shorter crop side divided by 150, clamps it to 3–12, and picks the nearest
            // preset. A 1200×900 crop gives 6, which picks 5. A 300×200 crop is clamped to 3.
            var strokeWidth = new[] { 2.0, 3, 5, 8, 12 }.MinBy(value => Math.Abs(
                value - Math.Clamp(Math.Min(_crop.Width, _crop.Height) / 150.0, 3, 12)));
            _style = new DrawingStyle(0xFF16A6E8u, strokeWidth, 1, false,
                32, 1, false, DrawingArrowMode.Straight, 0.35,
                0, 0, 0xFF172A3Au, DrawingStrokePattern.Solid, null, 0.18);

            // The stamp is held from first read to final CreateFromBytes; any change
            // means the photo has to be reopened.
            await _canvasReady.Task.WaitAsync(TimeSpan.FromSeconds(10), token);
            // If the canvas is not ready within ten seconds, the resulting TimeoutException
            // reaches the general catch and shows the generic message.
            await LoadBitmapAsync(session, token);
            if (!IsActive || session != _session) return;
            _ready = true;
            DrawingCanvas.Focus(FocusState.Programmatic);
            SyncControls();
            DrawingCanvas.Invalidate();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            // Error details are appended to a file only when this variable holds a fully qualified
            // directory path.
            var checkDirectory = Environment.GetEnvironmentVariable("SYVODOR_DRAWING_CHECK_DIR");
            if (!string.IsNullOrWhiteSpace(checkDirectory) && Path.IsPathFullyQualified(checkDirectory))
                File.AppendAllText(Path.Combine(checkDirectory, "drawing-open-errors.txt"), error + Environment.NewLine);
            // Only NotSupportedException and ArgumentException messages are shown as they are.
            // Every other failure shows a generic reconnect hint, and a stale session shows
            // nothing.
            if (IsActive && session == _session)
                Notice(error is NotSupportedException or ArgumentException
                    ? error.Message : "The photo could not be opened for drawing. Reconnect its drive and try again.",
                    InfoBarSeverity.Error);
        }
        finally
        {
            // Only the current session clears the spinner, so an older open cannot hide the
            // loading state of a newer one.
            if (IsActive && session == _session)
            {
                DrawingLoading.IsActive = false;
                UpdateCommands();
            }
        }
    }

    /// <summary>Asks whether unsaved work may leave the drawing environment.</summary>
    public async Task<bool> ConfirmCloseAsync()
    {
        // Refuses while a save is in progress or another confirmation is open. The _closing flag
        // prevents a second dialog from overlapping.
        if (_busy || _closing) return false;
        _closing = true;
        var session = _session;
        try
        {
            if (!HasUnsavedChanges) return true;
            var replaceOriginal = CanReplaceOriginal;
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = "Save changes before leaving?",
                Content = replaceOriginal
                    ? $"Save replaces “{_source!.Name}” and keeps an original backup. Discard leaves without saving these changes. Keep drawing returns to the editor."
                    : "Save a Copy creates a PNG without changing the original. Discard leaves without saving these changes. Keep drawing returns to the editor.",
                PrimaryButtonText = replaceOriginal ? "Save" : "Save a Copy…",
                SecondaryButtonText = "Discard", CloseButtonText = "Keep drawing",
                DefaultButton = ContentDialogButton.Close
            };
            var decisionGate = CloseDecisionForVerification;
            // When the verification hook is set, it supplies the choice and the dialog is never
            // shown.
            var decision = decisionGate is null ? await dialog.ShowAsync() : await decisionGate();
            // None means Keep drawing, and a session that changed while the dialog was open also
            // keeps the editor open.
            if (!IsActive || session != _session || decision == ContentDialogResult.None)
                return false;
            // A failed or declined save returns false, so the editor stays open with its changes.
            if (decision == ContentDialogResult.Primary &&
                !(replaceOriginal ? await SaveOriginalAsync() : await SaveAsync(true)))
                return false;
            // After a successful Save a Copy, the new file's path is passed to CopySavedForExit
            // before closing.
            if (decision == ContentDialogResult.Primary && !replaceOriginal &&
                _savedCopyPath is { } closingCopyPath)
                CopySavedForExit?.Invoke(closingCopyPath);
            if (!IsActive || session != _session)
                return false;
            Close();
            return true;
        }
        finally
        {
            // Always clears the re-entry flag and returns focus to the canvas if the editor is
            // still active.
            _closing = false;
            if (IsActive)
                DrawingCanvas.Focus(FocusState.Programmatic);
        }
    }
}

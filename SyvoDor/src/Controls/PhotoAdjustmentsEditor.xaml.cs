/*
 * Each slider move folds one value into an immutable PhotoAdjustments record and renders it onto a
 * downscaled preview off the UI thread. OpenAsync stamps the file, reads preview pixels through
 * PhotoAdjustmentService and sizes a WriteableBitmap to them. SaveClicked hands the source file,
 * that stamp and the current values back to the service for a PNG copy. A session number, bumped
 * by every open and close, lets late-finishing awaits see that their photo is gone and leave the
 * UI alone. Two cancellation sources split the work: _lifetime covers one opened photo, _render
 * only the newest preview pass.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.Storage.Pickers;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Storage;

namespace SyvoDor.Controls;

/// <summary>
/// Tone and colour sliders over a preview of one photo; the photo itself is never changed, a PNG
/// copy is saved instead.
/// </summary>
public sealed partial class PhotoAdjustmentsEditor : UserControl
{
    /// <summary>The preview is decoded with its longer side at most this many pixels.</summary>
    private const int PreviewEdge = 1600;

    // One slider per value PhotoAdjustments holds, with the range its Validate accepts.
    private static readonly (string Label, double Limit, Func<PhotoAdjustments, double> Get,
        Func<PhotoAdjustments, double, PhotoAdjustments> Set)[] Values =
    [
        ("Exposure", 2, a => a.Exposure, (a, v) => a with { Exposure = v }),
        ("Brightness", 1, a => a.Brightness, (a, v) => a with { Brightness = v }),
        ("Contrast", 1, a => a.Contrast, (a, v) => a with { Contrast = v }),
        ("Highlights", 1, a => a.Highlights, (a, v) => a with { Highlights = v }),
        ("Shadows", 1, a => a.Shadows, (a, v) => a with { Shadows = v }),
        ("Saturation", 1, a => a.Saturation, (a, v) => a with { Saturation = v }),
        ("Vibrance", 1, a => a.Vibrance, (a, v) => a with { Vibrance = v }),
        ("Warmth", 1, a => a.Warmth, (a, v) => a with { Warmth = v }),
        ("Tint", 1, a => a.Tint, (a, v) => a with { Tint = v }),
    ];

    /// <summary>
    /// Parallel to Values: the slider at index i edits Values[i], which SliderChanged relies on
    /// through IndexOf.
    /// </summary>
    private readonly List<Slider> _sliders = [];
    private PhotoAdjustments _values = PhotoAdjustments.Original;
    private StorageFile? _source;
    private PhotoCropSourceStamp? _stamp;
    private AdjustmentPixels? _pixels;
    private WriteableBitmap? _bitmap;
    /// <summary>
    /// CloseCore cancels _lifetime for the whole photo; _render is replaced by each newer preview
    /// pass.
    /// </summary>
    private CancellationTokenSource? _lifetime, _render;
    /// <summary>
    /// Async work captures this first and touches the UI only while it still matches.
    /// </summary>
    private int _session;
    /// <summary>
    /// _updating mutes SliderChanged while SetValues moves sliders from code; _busy marks a running
    /// save.
    /// </summary>
    private bool _updating, _busy;

    public bool IsActive { get; private set; }
    public event Action? Closed;

    public PhotoAdjustmentsEditor()
    {
        InitializeComponent();
        // Sliders follow the table's order with range ±Limit, so Exposure runs -2..2 and every
        // other value -1..1.
        foreach (var value in Values)
        {
            var slider = new Slider
            {
                Header = value.Label,
                Minimum = -value.Limit,
                Maximum = value.Limit,
                StepFrequency = 0.01,
                SmallChange = 0.01,
                LargeChange = 0.1,
            };
            slider.ValueChanged += SliderChanged;
            _sliders.Add(slider);
            SliderPanel.Children.Add(slider);
        }
    }

    /// <summary>
    /// Opens the whole oriented photo. The file's size and modified time are stamped now; the
    /// preview read and the save both refuse a file that no longer matches them.
    /// </summary>
    public async Task OpenAsync(StorageFile source)
    {
        // Drops any previous photo without raising Closed, since the editor stays open on the new
        // one.
        CloseCore(false);
        IsActive = true;
        Visibility = Visibility.Visible;
        _source = source;
        _lifetime = new();
        var token = _lifetime.Token;
        int session = ++_session;
        AdjustTitle.Text = source.Name;
        AdjustNotice.IsOpen = false;
        AdjustLoading.IsActive = true;
        // The sliders show the original values at once, but SetControls keeps them disabled until
        // _pixels is set.
        SetValues(PhotoAdjustments.Original);
        SetControls();
        try
        {
            var properties = await source.GetBasicPropertiesAsync().AsTask(token);
            var stamp = new PhotoCropSourceStamp(properties.Size, properties.DateModified);
            var pixels = await PhotoAdjustmentService.ReadAsync(source, stamp, null, PreviewEdge, token);
            // A close or a second OpenAsync during the read bumps _session, so these stale pixels
            // are dropped.
            if (!IsActive || session != _session) return;
            _stamp = stamp;
            _pixels = pixels;
            _bitmap = new WriteableBitmap((int)pixels.Width, (int)pixels.Height);
            PreviewImage.Source = _bitmap;
            await RenderAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            InternalDiagnostics.Record("adjust.open", error);
            // Every error is recorded, but only the current session shows one; the three listed
            // types carry messages meant for the user, anything else gets a generic line.
            if (IsActive && session == _session)
                Show(error is NotSupportedException or ArgumentException or IOException
                    ? error.Message : "This photo could not be opened for adjusting.", InfoBarSeverity.Error);
        }
        finally
        {
            // A newer session owns the spinner and the controls, so an outdated open leaves them
            // alone.
            if (session == _session)
            {
                AdjustLoading.IsActive = false;
                SetControls();
            }
        }
    }

    public void Close() => CloseCore(true);

    private void CloseCore(bool notify)
    {
        bool wasActive = IsActive;
        IsActive = false;
        // Makes every session number captured by a running open or save stale.
        _session++;
        _lifetime?.Cancel(); _lifetime?.Dispose(); _lifetime = null;
        _render?.Cancel(); _render = null;
        _source = null; _stamp = null; _pixels = null; _bitmap = null;
        // A save cut off by this close leaves its finally to the next session, so the flag is
        // cleared here or Save stays disabled for every later photo.
        _busy = false;
        PreviewImage.Source = null;
        Visibility = Visibility.Collapsed;
        // Closed fires only for an explicit close of an active photo, not for the reset that
        // OpenAsync does.
        if (wasActive && notify) Closed?.Invoke();
    }

    private void SetValues(PhotoAdjustments values)
    {
        _values = values;
        _updating = true;
        // The finally restores _updating even if a setter throws, or every later slider move would
        // be ignored.
        try
        {
            for (int index = 0; index < Values.Length; index++)
                _sliders[index].Value = Values[index].Get(values);
        }
        finally { _updating = false; }
    }

    private async void SliderChanged(object sender, RangeBaseValueChangedEventArgs args)
    {
        if (_updating || sender is not Slider slider) return;
        int index = _sliders.IndexOf(slider);
        // Clamped again to ±Limit; the record is copied with `with`, so values captured by a
        // running render or save stay as they were.
        _values = Values[index].Set(_values, Math.Clamp(args.NewValue, -Values[index].Limit, Values[index].Limit));
        await RenderAsync();
    }

    /// <summary>
    /// Applies the current values to the preview pixels off the UI thread. A newer slider move
    /// cancels a render still running, so only the latest values reach the bitmap.
    /// </summary>
    private async Task RenderAsync()
    {
        // Nothing renders until OpenAsync has set both pixels and bitmap.
        if (_pixels is not { } pixels || _bitmap is not { } bitmap) return;
        _render?.Cancel();
        var render = _render = new CancellationTokenSource();
        // A fixed snapshot for the background pass while the sliders keep moving.
        var values = _values;
        try
        {
            byte[] adjusted = await Task.Run(() => Premultiply(values.Apply(pixels.Pixels, render.Token)), render.Token);
            // ReferenceEquals rejects a result meant for a bitmap that a close or a new open has
            // replaced.
            if (render.IsCancellationRequested || !ReferenceEquals(bitmap, _bitmap)) return;
            using (var stream = bitmap.PixelBuffer.AsStream())
                await stream.WriteAsync(adjusted);
            bitmap.Invalidate();
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// The service's pixels carry straight alpha and WriteableBitmap shows premultiplied alpha, so
    /// a transparent photo would otherwise show bright fringes. Opaque pixels are unchanged.
    /// </summary>
    private static byte[] Premultiply(byte[] pixels)
    {
        // Four bytes per pixel with alpha at offset + 3. Example: a channel of 200 at alpha 128
        // becomes (200 × 128 + 127) / 255 = 100; the +127 rounds to nearest instead of down.
        for (int offset = 0; offset < pixels.Length; offset += 4)
        {
            int alpha = pixels[offset + 3];
            if (alpha == 255) continue;
            for (int channel = 0; channel < 3; channel++)
                pixels[offset + channel] = (byte)((pixels[offset + channel] * alpha + 127) / 255);
        }
        return pixels;
    }

    private async void ResetClicked(object sender, RoutedEventArgs args)
    {
        // Sliders move silently under _updating, then one render covers all of them.
        SetValues(PhotoAdjustments.Original);
        await RenderAsync();
    }

    private void CloseClicked(object sender, RoutedEventArgs args) => Close();

    private async void SaveClicked(object sender, RoutedEventArgs args)
    {
        // A save needs an open, stamped photo and no save already running.
        if (_busy || _source is not { } source || _stamp is not { } stamp || _lifetime is null) return;
        int session = _session;
        var token = _lifetime.Token;
        // Taken at click time, so slider moves while the picker is open don't change what is
        // saved.
        var values = _values;
        _busy = true;
        SetControls();
        try
        {
            var picked = await new FileSavePicker(XamlRoot.ContentIslandEnvironment.AppWindowId)
            {
                SuggestedStartLocation = PickerLocationId.PicturesLibrary,
                SuggestedFileName = Path.GetFileNameWithoutExtension(source.Name) + "-adjusted",
                DefaultFileExtension = ".png",
                FileTypeChoices = { { "PNG image", [".png"] } }
            }.PickSaveFileAsync().AsTask();
            // An empty path, or a photo closed or replaced while the picker was open, ends the
            // save without writing.
            if (picked is not { Path.Length: > 0 } || !IsActive || session != _session) return;
            Show("Saving the adjusted copy…", InfoBarSeverity.Informational);
            // The lifetime token stops this write if the photo is closed meanwhile.
            await PhotoAdjustmentService.SaveAsync(source, stamp, null, values, picked.Path, token);
            if (IsActive && session == _session)
                Show($"Saved an adjusted copy: {picked.Path}", InfoBarSeverity.Success);
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            InternalDiagnostics.Record("adjust.save", error);
            if (IsActive && session == _session)
                Show(error is ArgumentException or IOException or NotSupportedException
                    ? error.Message : "The adjusted copy could not be saved. Check the destination and try again.",
                    InfoBarSeverity.Error);
        }
        finally
        {
            // Only the session that started the save clears _busy; for any other, CloseCore has
            // already cleared it.
            if (session == _session)
            {
                _busy = false;
                SetControls();
            }
        }
    }

    private void SetControls()
    {
        // Controls stay off while loading (no pixels yet), while saving and after close.
        bool ready = IsActive && _pixels is not null && !_busy;
        SaveButton.IsEnabled = ResetButton.IsEnabled = ready;
        foreach (var slider in _sliders) slider.IsEnabled = ready;
    }

    private void Show(string message, InfoBarSeverity severity)
    {
        // One InfoBar serves progress, success and errors, so each call replaces the previous
        // message.
        AdjustNotice.Message = message;
        AdjustNotice.Severity = severity;
        AdjustNotice.IsOpen = true;
    }
}

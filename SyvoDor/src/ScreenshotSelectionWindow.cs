/*
 * Covers the screen rectangle of a captured frame with a borderless, topmost window that shows the
 * frame's pixels dimmed and lets the user pick a region. The picked region is shown undimmed
 * through a second, clipped copy of the image. SelectAsync shows the window, waits for layout,
 * aligns the client area to the frame's physical pixels and places the crosshair at the cursor. A
 * drag then runs Pressed, Moved and Released through UpdateBounds into CompleteBounds; in
 * window-capture mode the whole surface is completed after a short delay instead. Every outcome
 * resolves the shared _result task, with null meaning cancelled, and _closed keeps closing from
 * running twice.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Foundation;
using Windows.Graphics;
using Windows.System;
using WinRT.Interop;

namespace SyvoDor;

internal sealed class ScreenshotSelectionWindow : Window
{
    /// <summary>
    /// A grid with a transparent brush rather than a null background, so pointer input is
    /// hit-tested over its whole area; it owns the crosshair cursor, which the window's Closed
    /// handler disposes.
    /// </summary>
    private sealed class CaptureSurface : Grid, IDisposable
    {
        private readonly InputSystemCursor _cursor = InputSystemCursor.Create(InputSystemCursorShape.Cross);

        internal CaptureSurface()
        {
            Background = new SolidColorBrush(Colors.Transparent);
            IsTabStop = true;
            ProtectedCursor = _cursor;
        }

        public void Dispose()
        {
            // Detaches the cursor from the element before disposing it, so the element never keeps
            // a disposed cursor.
            ProtectedCursor = null;
            _cursor.Dispose();
        }
    }

    private readonly ScreenshotFrame _frame;
    private readonly CaptureSurface _root;
    private readonly Canvas _selection;
    private readonly Rectangle _outlineShadow, _outline;
    private readonly Line[] _aim;
    private readonly TextBlock _hintText;
    private readonly Border _hint;
    private readonly Button _cancel;
    private readonly bool _windowCapture = false;
    private readonly bool _retainForViewer;
    private readonly RectangleGeometry _reveal;
    /// <summary>
    /// Resolved through TrySetResult, so only the first outcome counts; null means cancelled.
    /// Asynchronous continuations keep the awaiting caller from running inline inside the event
    /// handler that sets it.
    /// </summary>
    private readonly TaskCompletionSource<CaptureRegion?> _result;
    private readonly TaskCompletionSource _surfaceReady;
    /// <summary>
    /// Drag anchor in view coordinates; null whenever no drag is in progress.
    /// </summary>
    private Point? _start;
    private Rect _bounds;
    /// <summary>
    /// _aligning guards against re-entry, because moving or resizing the window raises SizeChanged,
    /// which calls AlignClientPixels again.
    /// </summary>
    private bool _closed, _aligning;

    internal ScreenshotSelectionWindow(ScreenshotFrame frame, bool windowCapture = false, bool retainForViewer = false)
    {
        _root = new CaptureSurface();
        _selection = new Canvas { IsHitTestVisible = false };
        _outlineShadow = new Rectangle { Stroke = new SolidColorBrush(Colors.Black), StrokeThickness = 2, Opacity = 0.65, RadiusX = 2, RadiusY = 2 };
        _outline = new Rectangle { StrokeThickness = 1, RadiusX = 2, RadiusY = 2 };
        // Indexes 0 and 1 are the thicker, semi-opaque black shadow lines drawn first; 2 and 3 get
        // the guide brush below. UpdateAim makes 0 and 2 horizontal and 1 and 3 vertical.
        _aim = Enumerable.Range(0, 4).Select(i => new Line
        {
            Stroke = i < 2 ? new SolidColorBrush(Colors.Black) : null,
            StrokeThickness = i < 2 ? 2.5 : 1.5,
            Opacity = i < 2 ? 0.65 : 1,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round
        }).ToArray();
        _hintText = new TextBlock { Foreground = new SolidColorBrush(Colors.White), FontSize = 14, TextWrapping = TextWrapping.Wrap };
        _reveal = new RectangleGeometry { Rect = new Rect() };
        _result = new(TaskCreationOptions.RunContinuationsAsynchronously);
        _surfaceReady = new(TaskCreationOptions.RunContinuationsAsynchronously);
        _windowCapture = windowCapture;
        _retainForViewer = retainForViewer;
        // Picks the first merged dictionary whose Default theme dictionary holds
        // MomentsAccentBrush, then takes its HighContrast or Default theme dictionary according to
        // the system setting. First throws if no dictionary matches.
        var resources = (ResourceDictionary)Application.Current.Resources.MergedDictionaries.First(dictionary => dictionary.ThemeDictionaries.TryGetValue("Default", out var themed) && themed is ResourceDictionary themedDictionary && themedDictionary.ContainsKey("MomentsAccentBrush")).ThemeDictionaries[new Windows.UI.ViewManagement.AccessibilitySettings().HighContrast ? "HighContrast" : "Default"];
        var guideBrush = (Brush)resources["MomentsCaptureGuideBrush"]; _hintText.Foreground = (Brush)resources["MomentsTextBrush"]; _outline.Stroke = guideBrush;
        foreach (var line in _aim.Skip(2)) line.Stroke = guideBrush;
        _frame = frame; Title = "Select screenshot area · Escape cancels";
        // Writes the frame's bytes straight into the bitmap's pixel buffer; Invalidate is needed
        // so the bitmap redraws with the new contents.
        var image = new WriteableBitmap(frame.Width, frame.Height);
        using (var stream = image.PixelBuffer.AsStream()) stream.Write(frame.Pixels);
        image.Invalidate();
        // Layer order matters: the full image, then a black overlay (lighter in window mode), then
        // the same image clipped to _reveal, so only the selection appears undimmed.
        _root.Children.Add(new Image { Source = image, Stretch = Stretch.Fill, IsHitTestVisible = false });
        _root.Children.Add(new Rectangle { Fill = new SolidColorBrush(Colors.Black), Opacity = windowCapture ? .12 : .4, IsHitTestVisible = false });
        _root.Children.Add(new Image { Source = image, Stretch = Stretch.Fill, Clip = _reveal, IsHitTestVisible = false });
        foreach (var line in _aim) { line.Visibility = windowCapture ? Visibility.Collapsed : Visibility.Visible; _selection.Children.Add(line); }
        _selection.Children.Add(_outlineShadow); _selection.Children.Add(_outline); _root.Children.Add(_selection);
        _hintText.Text = windowCapture ? "Capturing window… · Esc cancels" : "Drag to select an area · Esc cancels";
        _hint = new Border { Background = (Brush)resources["MomentsSurfaceBrush"], BorderBrush = guideBrush, BorderThickness = new(.5), CornerRadius = new(6), Padding = new(12, 8, 12, 8), IsHitTestVisible = false, Child = _hintText, MaxWidth = 320 };
        _selection.Children.Add(_hint);
        _cancel = new Button { Content = "Cancel (Esc)", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new(16) };
        _cancel.Click += (_, _) => Cancel();
        _root.Children.Add(_cancel);
        _root.RequestedTheme = ElementTheme.Dark;
        AutomationProperties.SetName(_root, windowCapture ? "Capturing highlighted window" : "Screenshot area selection");
        AutomationProperties.SetHelpText(_root, "Drag the crosshair to select an area. Release to open the capture. Escape cancels.");
        _root.PointerPressed += Pressed; _root.PointerMoved += Moved; _root.PointerReleased += Released;
        _root.PointerCanceled += (_, _) => ResetInterruptedSelection();
        _root.KeyDown += (_, args) => { if (HandleCaptureKey(args.Key)) args.Handled = true; }; Content = _root;
        // Strips the frame and title bar and blocks resizing, so the window can match the frame's
        // rectangle exactly.
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.SetBorderAndTitleBar(false, false);
            presenter.IsAlwaysOnTop = true;
            presenter.IsResizable = false;
            presenter.IsMaximizable = presenter.IsMinimizable = false;
        }
        AppWindow.IsShownInSwitchers = false;
        // Sets the outer window to the frame's rectangle; AlignClientPixels later corrects the
        // client area itself.
        AppWindow.MoveAndResize(new(frame.Left, frame.Top, frame.Width, frame.Height));
        _root.Loaded += (_, _) => _surfaceReady.TrySetResult();
        // In window mode the outline is inset 3 px on every side; an 800×600 view gives an outline
        // at (3,3) sized 794×594.
        _root.SizeChanged += (_, _) => { AlignClientPixels(); if (_windowCapture) SetOutline(new Rect(3, 3, Math.Max(0, _root.ActualWidth - 6), Math.Max(0, _root.ActualHeight - 6))); };
        // After a region is set, TrySetResult(null) is a no-op, so closing never overwrites a real
        // result.
        Closed += (_, _) => { _closed = true; _result.TrySetResult(null); _root.Dispose(); };
        // Losing activation cancels the selection, unless the window is already closing.
        Activated += (_, args) => { if (args.WindowActivationState == WindowActivationState.Deactivated && !_closed) Cancel(); };
    }

    internal async Task<CaptureRegion?> SelectAsync(CancellationToken token)
    {
        // The token may fire on any thread, so Cancel is queued onto the window's dispatcher; the
        // registration ends when this method returns.
        using var registration = token.Register(() => DispatcherQueue.TryEnqueue(Cancel));
        Activate();
        // Also wakes on an early result, so a cancel before Loaded cannot leave the method waiting
        // forever.
        await Task.WhenAny(_surfaceReady.Task, _result.Task);
        if (_closed) return await _result.Task;
        AlignClientPixels();
        _root.UpdateLayout();
        _root.Focus(FocusState.Programmatic);
        TrayIcon.SetForegroundWindow(WindowNative.GetWindowHandle(this));
        // Maps the screen cursor into view units: with frame Left 100 and Width 1920, a 1280-wide
        // view and cursor X 1060, X becomes 960 × 1280 / 1920 = 640.
        if (GetCursorPos(out var cursor)) UpdateAim(new Point((cursor.X - _frame.Left) * _root.ActualWidth / _frame.Width, (cursor.Y - _frame.Top) * _root.ActualHeight / _frame.Height));
        if (_windowCapture)
        {
            SetOutline(new Rect(3, 3, Math.Max(0, _root.ActualWidth - 6), Math.Max(0, _root.ActualHeight - 6)));
            // Shows the window indicator for 300 ms. WhenAny does not throw when the delay is
            // cancelled, so the token check below stops completion after a cancel.
            await Task.WhenAny(_result.Task, Task.Delay(300, token));
            if (!_closed && !token.IsCancellationRequested) CompleteBounds(new Rect(0, 0, _root.ActualWidth, _root.ActualHeight));
        }
        return await _result.Task;
    }

    internal void Cancel()
    {
        // Idempotent. The result is set before Close, so the Closed handler's own TrySetResult
        // does nothing.
        if (_closed) return;
        _result.TrySetResult(null);
        _closed = true;
        Close();
    }

    internal bool HandleCaptureKey(VirtualKey key)
    {
        if (key != VirtualKey.Escape) return false;
        Cancel();
        return true;
    }

    internal void ResetInterruptedSelection()
    {
        // Acts only while a free-form drag is in progress; it clears the selection and restores
        // the first hint.
        if (_closed || _windowCapture || _result.Task.IsCompleted || _start is null) return;
        _start = null;
        _bounds = new Rect(0, 0, 0, 0);
        _reveal.Rect = _bounds;
        SetOutline(_bounds);
        _hintText.Text = "Drag to select an area · Esc cancels";
        _root.ReleasePointerCaptures();
    }

    private void Pressed(object sender, PointerRoutedEventArgs args)
    {
        // Only a left-button press starts a drag. Capturing the pointer keeps move and release
        // events coming when the pointer leaves the surface.
        if (_windowCapture || _result.Task.IsCompleted) return;
        var point = args.GetCurrentPoint(_root);
        if (!point.Properties.IsLeftButtonPressed) return;
        _start = point.Position; UpdateBounds(point.Position); _root.CapturePointer(args.Pointer); args.Handled = true;
    }

    private void Moved(object sender, PointerRoutedEventArgs args)
    {
        // The crosshair follows the pointer even when no drag is active.
        if (_result.Task.IsCompleted) return;
        var point = args.GetCurrentPoint(_root).Position;
        UpdateAim(point);
        if (_start is null) return;
        UpdateBounds(point); args.Handled = true;
    }

    private void UpdateAim(Point point)
    {
        var x = Math.Clamp(point.X, 0, _root.ActualWidth);
        var y = Math.Clamp(point.Y, 0, _root.ActualHeight);
        foreach (var index in new[] { 0, 2 }) { _aim[index].X1 = 0; _aim[index].X2 = _root.ActualWidth; _aim[index].Y1 = _aim[index].Y2 = y; }
        foreach (var index in new[] { 1, 3 }) { _aim[index].Y1 = 0; _aim[index].Y2 = _root.ActualHeight; _aim[index].X1 = _aim[index].X2 = x; }
        // Keeps the hint between 40 and 320 wide with 12 px side margins; a 200-wide view gives
        // 176.
        _hint.MaxWidth = Math.Max(40, Math.Min(320, _root.ActualWidth - 24));
        _hint.Measure(new(_hint.MaxWidth, double.PositiveInfinity));
        // The hint sits 20 right of and 26 below the cursor, clamped to 8 px margins. In a
        // 1000-wide view with a 200-wide hint, x 900 gives 920, clamped to 792.
        var left = Math.Clamp(x + 20, 8, Math.Max(8, _root.ActualWidth - _hint.DesiredSize.Width - 8));
        var top = Math.Clamp(y + 26, 8, Math.Max(8, _root.ActualHeight - _hint.DesiredSize.Height - 8));
        // When the hint would overlap the Cancel button in the top-right corner, it drops below
        // the button, unless the view is too short.
        if (left + _hint.DesiredSize.Width > _root.ActualWidth - _cancel.ActualWidth - 24 && top < _cancel.ActualHeight + 24)
            top = Math.Min(_cancel.ActualHeight + 32, Math.Max(8, _root.ActualHeight - _hint.DesiredSize.Height - 8));
        Canvas.SetLeft(_hint, left); Canvas.SetTop(_hint, top);
    }

    private void SetOutline(Rect bounds)
    {
        // Shadow and outline share one rectangle; the shadow's thicker black stroke shows around
        // the thin guide stroke.
        foreach (var rectangle in new[] { _outlineShadow, _outline }) { Canvas.SetLeft(rectangle, bounds.X); Canvas.SetTop(rectangle, bounds.Y); rectangle.Width = bounds.Width; rectangle.Height = bounds.Height; }
    }

    private void UpdateBounds(Point end)
    {
        if (_start is not { } start) return;
        // Normalises the drag direction and clamps it to the view. In an 800×600 view, start
        // (300,200) and end (100,-50) give left 100, top 0 and size 200×200.
        var left = Math.Clamp(Math.Min(start.X, end.X), 0, _root.ActualWidth);
        var top = Math.Clamp(Math.Min(start.Y, end.Y), 0, _root.ActualHeight);
        _bounds = new(left, top, Math.Max(0, Math.Min(Math.Max(start.X, end.X), _root.ActualWidth) - left), Math.Max(0, Math.Min(Math.Max(start.Y, end.Y), _root.ActualHeight) - top));
        _reveal.Rect = _bounds;
        SetOutline(_bounds);
        // The hint shows the size that CompleteBounds will check, computed the same way from the
        // view and frame sizes.
        var region = CaptureRegion.FromDrag(_bounds.Left, _bounds.Top, _bounds.Right, _bounds.Bottom, _root.ActualWidth, _root.ActualHeight, _frame.Width, _frame.Height);
        _hintText.Text = $"{region.Width:N0} × {region.Height:N0} px · Release to capture";
        UpdateAim(end);
    }
    private void Released(object sender, PointerRoutedEventArgs args)
    {
        // Runs UpdateBounds with the release point before clearing _start, because UpdateBounds
        // needs the anchor.
        if (_start is null) return;
        UpdateBounds(args.GetCurrentPoint(_root).Position);
        _start = null; _root.ReleasePointerCapture(args.Pointer); args.Handled = true;
        CompleteBounds(_bounds);
    }

    internal void CompleteBounds(Rect bounds)
    {
        if (_closed) return;
        var region = CaptureRegion.FromDrag(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom, _root.ActualWidth, _root.ActualHeight, _frame.Width, _frame.Height);
        // A region under 2 px in either dimension is ignored: the window stays open and, with
        // _start already cleared, a new drag can begin.
        if (region.Width < 2 || region.Height < 2) return; _result.TrySetResult(region);
        // _closed is set before Close so that Cancel and deactivation do nothing afterwards. When
        // the window is kept for the viewer, it stays open showing the new hint.
        if (!_retainForViewer) { _closed = true; Close(); return; }
        _hintText.Text = "Opening capture…";
    }

    internal Size SelectionViewSize => new(_root.ActualWidth, _root.ActualHeight);
    /// <summary>
    /// Drives UpdateBounds as a drag from the top-left to the bottom-right corner without any
    /// pointer; keepDragging leaves the drag in progress.
    /// </summary>
    internal void PreviewSelectionForVerification(Rect bounds, bool keepDragging = false)
    {
        _start = new(bounds.Left, bounds.Top);
        UpdateBounds(new(bounds.Right, bounds.Bottom));
        if (!keepDragging) _start = null;
    }
    /// <summary>
    /// True only while all four crosshair lines show and the first hint remains, so it is false in
    /// window mode and after any drag update.
    /// </summary>
    internal bool HasCaptureGuides => _aim.All(line => line.Visibility == Visibility.Visible) && _hintText.Text.Contains("Drag to select", StringComparison.Ordinal);
    internal bool HasWindowIndicator => _windowCapture && _outline.Width > 0 && _outline.Height > 0;

    private void AlignClientPixels()
    {
        if (_closed || _aligning) return;
        _aligning = true;
        try
        {
            var hwnd = WindowNative.GetWindowHandle(this);
            // GetClientRect reports a client rectangle whose origin is zero, so Right and Bottom
            // are its size in physical pixels.
            if (GetClientRect(hwnd, out var client) && (client.Right != _frame.Width || client.Bottom != _frame.Height))
                AppWindow.ResizeClient(new SizeInt32(_frame.Width, _frame.Height));
            NativePoint origin = default;
            // ClientToScreen of (0,0) gives the client origin on screen; the window is shifted by
            // the difference. An origin 8 px right of the frame's Left moves the window 8 px left.
            if (ClientToScreen(hwnd, ref origin) && (origin.X != _frame.Left || origin.Y != _frame.Top))
                AppWindow.Move(new PointInt32(AppWindow.Position.X + _frame.Left - origin.X, AppWindow.Position.Y + _frame.Top - origin.Y));
        }
        finally { _aligning = false; }
    }

    internal bool IsPixelAligned
    {
        get
        {
            var hwnd = WindowNative.GetWindowHandle(this);
            NativePoint origin = default;
            // True only when both the client size and the client origin match the frame exactly.
            return GetClientRect(hwnd, out var client) && ClientToScreen(hwnd, ref origin) && client.Right == _frame.Width && client.Bottom == _frame.Height && origin.X == _frame.Left && origin.Y == _frame.Top;
        }
    }

    [DllImport("user32.dll")] private static extern bool GetClientRect(nint hwnd, out NativeRect rect);
    [DllImport("user32.dll")] private static extern bool ClientToScreen(nint hwnd, ref NativePoint point);
    [DllImport("user32.dll")] private static extern bool GetCursorPos(out NativePoint point);
    private struct NativePoint { public int X; public int Y; }
    private struct NativeRect { public int Left, Top, Right, Bottom; }
}

/*
 * Connects the editor's advanced style panel and its drawing canvas to the shared `_style`, the
 * undo history and the gesture state. `SyncAdvancedControls` pushes the style into the pickers.
 * The change handlers read the pickers back through `ReadAdvancedStyle`, clamping each value, and
 * skip the read while `_syncing` is set. On the canvas, `FitView` works out the scale and origin
 * that map crop coordinates to screen pixels, and `CanvasDraw` paints the bitmap, the committed
 * marks and the live draft through that mapping. A press runs `BeginGesture`, each captured move
 * runs `MoveGesture`, and the release runs `EndGesture`, which commits the draft to the history.
 * `CancelGesture` clears the draft, drag and pointer fields in every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SyvoDor.Models;
using SyvoDor.Services;
namespace SyvoDor.Controls;
public sealed partial class PhotoDrawingEditor
{
    /// <summary>
    /// Pickers show percentages, so fractional style values are multiplied by 100 here and divided
    /// back in ReadAdvancedStyle. Enum-backed pickers are selected by the enum's number, so their
    /// items must stay in enum order.
    /// </summary>
    private void SyncAdvancedControls()
    {
        // ArrowOptions is null until the control's content is loaded; the other named controls are
        // used only after this check.
        if (ArrowOptions == null) return;
        var tool = PreviewTool;
        ArrowOptions.Visibility = tool == DrawingTool.Arrow ? Visibility.Visible : Visibility.Collapsed;
        ArrowModePicker.SelectedIndex = (int)_style.ArrowMode;
        HeadSizePicker.Value = _style.HeadScale * 100;
        DoubleHeadButton.IsChecked = _style.DoubleHeaded;
        CurveRow.Visibility = tool == DrawingTool.Arrow && _style.ArrowMode == DrawingArrowMode.Curved ? Visibility.Visible : Visibility.Collapsed;
        CurvePicker.Value = _style.Curvature * 100;
        // These are the tools whose strokes MoveGesture builds as sampled polylines, so only they
        // use smoothing.
        SmoothingRow.Visibility = tool is DrawingTool.Pen or DrawingTool.Highlighter || tool == DrawingTool.Arrow && _style.ArrowMode == DrawingArrowMode.Freehand ? Visibility.Visible : Visibility.Collapsed;
        SmoothingPicker.Value = _style.Smoothing * 100;
        StrokePatternPicker.SelectedIndex = (int)_style.Pattern;
        BorderWidthPicker.Value = _style.BorderWidth;
        BorderColorPicker.Color = PhotoDrawingRenderer.Color(_style.BorderColor);
        BorderColorSwatch.Background = new SolidColorBrush(BorderColorPicker.Color);
        BorderColorLabel.Text = "Border · " + ColorLabel(_style.BorderColor);
        ShapeFillSection.Visibility = tool is DrawingTool.Rectangle or DrawingTool.Ellipse ? Visibility.Visible : Visibility.Collapsed;
        // A null FillColor means the fill follows the stroke, so the picker shows the stroke
        // color.
        FillMatchesStroke.IsChecked = !_style.FillColor.HasValue;
        FillColorPicker.Color = PhotoDrawingRenderer.Color(_style.FillColor ?? _style.Color);
        FillColorSwatch.Background = new SolidColorBrush(FillColorPicker.Color);
        FillColorLabel.Text = "Fill · " + (_style.FillColor.HasValue ? ColorLabel(_style.FillColor.Value) : "Same as stroke");
        FillOpacityPicker.Value = _style.FillOpacity * 100;
    }

    /// <summary>
    /// Fills the advanced pickers from the drawing model: the arrow modes and stroke patterns in
    /// enum order (SyncAdvancedControls selects an item by the enum's number), and the fill and
    /// border swatches from the quick-style presets.
    /// </summary>
    private void InitializeAdvancedControls()
    {
        // Filling the item lists can raise change events, and the flag makes the handlers ignore
        // them. The finally block clears the flag even if building fails.
        _syncing = true;
        try
        {
            // Clearing first keeps a repeated call from listing every mode twice.
            ArrowModePicker.Items.Clear();
            foreach (var mode in Enum.GetValues<DrawingArrowMode>())
                ArrowModePicker.Items.Add(mode switch
                {
                    DrawingArrowMode.Curved => "Curved",
                    DrawingArrowMode.Freehand => "Freehand",
                    DrawingArrowMode.SingleHead => "Simple",
                    _ => "Straight",
                });
            StrokePatternPicker.Items.Clear();
            foreach (var pattern in Enum.GetValues<DrawingStrokePattern>())
                StrokePatternPicker.Items.Add(pattern.ToString());
            BuildSwatches(FillSwatches, FillColorPicker, FillColorFlyout);
            BuildSwatches(BorderSwatches, BorderColorPicker, BorderColorFlyout);
        }
        finally
        {
            _syncing = false;
        }
    }

    /// <summary>
    /// One button per preset color, six to a row. A click puts the color in the flyout's picker
    /// and closes the flyout, so its Closed handler takes the color as a custom pick would.
    /// </summary>
    private static void BuildSwatches(Grid grid, ColorPicker picker, Flyout flyout)
    {
        // A grid that already has buttons is left as is, so a second call adds no extra columns,
        // rows or buttons.
        if (grid.Children.Count > 0) return;
        const int columns = 6;
        for (var column = 0; column < columns; column++)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
        var presets = PhotoDrawingPresets.Colors;
        // Ceiling division gives the row count. For example, 14 presets need (14 + 5) / 6 = 3
        // rows.
        for (var row = 0; row < (presets.Count + columns - 1) / columns; row++)
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
        for (var index = 0; index < presets.Count; index++)
        {
            var preset = presets[index];
            var button = new Button
            {
                Width = 28,
                Height = 28,
                MinWidth = 28,
                MinHeight = 28,
                Padding = new Thickness(0),
                Content = new Border
                {
                    Width = 22,
                    Height = 22,
                    CornerRadius = new CornerRadius(2),
                    Background = new SolidColorBrush(PhotoDrawingRenderer.Color(preset.Color)),
                },
            };
            AutomationProperties.SetName(button, preset.Name);
            ToolTipService.SetToolTip(button, preset.Name);
            // Each iteration has its own preset variable, so each button's handler applies its own
            // color.
            button.Click += (_, _) =>
            {
                picker.Color = PhotoDrawingRenderer.Color(preset.Color);
                flyout.Hide();
            };
            // Buttons fill row by row. For example, index 7 lands in row 1, column 1.
            Grid.SetRow(button, index / columns);
            Grid.SetColumn(button, index % columns);
            grid.Children.Add(button);
        }
    }

    /// <summary>A palette color by its name, any other as its six-digit RGB hex value.</summary>
    private static string ColorLabel(uint color) =>
        PhotoDrawingPresets.Colors.FirstOrDefault(preset => preset.Color == color)?.Name
        ?? DrawingPalette.Colors.FirstOrDefault(preset => preset.Color == color)?.Name
        ?? $"#{color & 0xFFFFFF:X6}";

    /// <summary>
    /// Selection, toggle and number-box events all re-read the whole panel, not just the control
    /// that changed.
    /// </summary>
    private void AdvancedStyleChanged(object sender, SelectionChangedEventArgs args) => ReadAdvancedStyle();

    private void AdvancedStyleClicked(object sender, RoutedEventArgs args) => ReadAdvancedStyle();

    private void AdvancedNumericChanged(NumberBox sender, NumberBoxValueChangedEventArgs args) => ReadAdvancedStyle();

    /// <summary>
    /// A slider reports every step of a drag. In Select mode each step rewrites the selected mark,
    /// so the steps are grouped into one undo step; the next gesture, tool change, undo or redo
    /// ends the group.
    /// </summary>
    private void AdvancedSliderChanged(object sender, RangeBaseValueChangedEventArgs args)
    {
        // A value set while _syncing is true comes from the code, not the user, so it neither
        // opens an undo group nor rewrites the style.
        if (_syncing) return;
        if (_tool is DrawingTool.Select && Selected is not null) _history?.BeginGroup();
        ReadAdvancedStyle();
    }

    /// <summary>A fill color picked in the flyout replaces "same as stroke"; alpha is dropped, as for the stroke color.</summary>
    private void FillColorClosed(object sender, object args)
    {
        // Values set by the code while syncing are ignored.
        if (_syncing) return;
        var value = Opaque(FillColorPicker.Color);
        // The picker opens on the stroke color while the fill matches it; closing it unchanged
        // keeps the fill following the stroke.
        if ((_style.FillColor ?? _style.Color) == value) return;
        _style = _style with { FillColor = value };
        ApplyStyle();
        SyncControls();
    }

    /// <summary>
    /// A border color picked in the flyout replaces the border color with alpha dropped. Closing
    /// the flyout with the color unchanged returns before ApplyStyle, so nothing is rewritten.
    /// </summary>
    private void BorderColorClosed(object sender, object args)
    {
        if (_syncing) return;
        var value = Opaque(BorderColorPicker.Color);
        if (_style.BorderColor == value) return;
        _style = _style with { BorderColor = value };
        ApplyStyle();
        SyncControls();
    }

    /// <summary>
    /// Packs the color as ARGB with alpha forced to FF. For example, R 0x12, G 0x34 and B 0x56 give
    /// 0xFF123456.
    /// </summary>
    private static uint Opaque(Windows.UI.Color color) => 0xFF000000u | (uint)color.R << 16 | (uint)color.G << 8 | color.B;

    /// <summary>
    /// Reads the advanced controls into the style, held to the ranges PhotoDrawing.Validate
    /// accepts: head size 25–400 %, curvature −100–100 %, smoothing and fill opacity 0–100 %,
    /// border 0–64. An empty NumberBox (NaN) keeps the previous value, as in ReadStyle.
    /// </summary>
    private void ReadAdvancedStyle()
    {
        // ArrowModePicker is null before the content is loaded.
        if (_syncing || ArrowModePicker is null) return;
        // A SelectedIndex of −1 or one that names no enum member keeps the previous mode or
        // pattern. Percent values are divided and clamped: a head size of 500 gives 5, held to 4,
        // and a curve of −150 gives −1.5, held to −1.
        _style = _style with
        {
            ArrowMode = ArrowModePicker.SelectedIndex >= 0 && Enum.IsDefined((DrawingArrowMode)ArrowModePicker.SelectedIndex)
                ? (DrawingArrowMode)ArrowModePicker.SelectedIndex : _style.ArrowMode,
            Pattern = StrokePatternPicker.SelectedIndex >= 0 && Enum.IsDefined((DrawingStrokePattern)StrokePatternPicker.SelectedIndex)
                ? (DrawingStrokePattern)StrokePatternPicker.SelectedIndex : _style.Pattern,
            HeadScale = double.IsFinite(HeadSizePicker.Value) ? Math.Clamp(HeadSizePicker.Value / 100, .25, 4) : _style.HeadScale,
            DoubleHeaded = DoubleHeadButton.IsChecked == true,
            Curvature = double.IsFinite(CurvePicker.Value) ? Math.Clamp(CurvePicker.Value / 100, -1, 1) : _style.Curvature,
            Smoothing = double.IsFinite(SmoothingPicker.Value) ? Math.Clamp(SmoothingPicker.Value / 100, 0, 1) : _style.Smoothing,
            BorderWidth = double.IsFinite(BorderWidthPicker.Value) ? Math.Clamp(BorderWidthPicker.Value, 0, 64) : _style.BorderWidth,
            // Unticking "same as stroke" starts the fill from the stroke color shown in the picker.
            FillColor = FillMatchesStroke.IsChecked == true ? null : _style.FillColor ?? Opaque(FillColorPicker.Color),
            FillOpacity = double.IsFinite(FillOpacityPicker.Value) ? Math.Clamp(FillOpacityPicker.Value / 100, 0, 1) : _style.FillOpacity,
        };
        // The style is stored before it is applied, and SyncControls then shows the clamped values
        // back in the pickers.
        ApplyStyle();
        SyncControls();
    }

    /// <summary>
    /// The stroke pattern picker stays off for the Text tool even when the panel is editable.
    /// </summary>
    private void UpdateAdvancedCommands(bool editable)
    {
        AdvancedOptionsHost.IsEnabled = editable;
        StrokePatternPicker.IsEnabled = editable && PreviewTool != DrawingTool.Text;
    }

    /// <summary>
    /// The draft is preferred over the selection, so handles reported mid-drag follow the mark as
    /// it is being changed. With neither, the list is empty.
    /// </summary>
    internal IReadOnlyList<DrawingPoint> CurveHandlesForVerification
    {
        get
        {
            var mark = _draft ?? Selected;
            return mark == null ? System.Array.Empty<DrawingPoint>() : Handles(mark);
        }
    }

    /// <summary>
    /// FitView runs first because the canvas size may have changed, and hover depends on the
    /// current origin and scale.
    /// </summary>
    private void CanvasEntered(object sender, PointerRoutedEventArgs args)
    {
        _canvasHovered = true;
        FitView();
        UpdateStrokeHover(args.GetCurrentPoint(DrawingCanvas).Position, AltDown);
    }
    private void CanvasExited(object sender, PointerRoutedEventArgs args)
    {
        _canvasHovered = false;
        // During a captured gesture the pointer may leave the canvas, so the hover position and
        // cursor are cleared only when no gesture is running.
        if (_pointer == null) { _hoverPosition = null; SetDrawingCursor(null); }
    }

    /// <summary>
    /// Each key is read from the current thread's keyboard state at the moment of the call. Alt is
    /// the Menu virtual key.
    /// </summary>
    private static bool ShiftDown => (InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Shift) & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;
    private static bool ControlDown => (InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Control) & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;
    private static bool SpaceDown => (InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Space) & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;
    private static bool AltDown => (InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Menu) & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;
    /// <summary>
    /// The fit scale keeps a 16-pixel margin on each side and never exceeds _entryScale; zoom then
    /// multiplies it. For example, a 2000×1000 crop in a 1032×632 canvas fits at min(1000/2000,
    /// 600/1000) = 0.5, which zoom 2 turns into 1.0.
    /// </summary>
    private void FitView()
    {
        if (_history == null) return;
        // The 0.00001 floor keeps Source from dividing by zero.
        _scale = Math.Max(0.00001, Math.Min(_entryScale, Math.Min(Math.Max(1, DrawingCanvas.ActualWidth - 32) / _crop.Width, Math.Max(1, DrawingCanvas.ActualHeight - 32) / _crop.Height)) * _zoom);
        // Pan is limited to half the overflow plus 24 pixels. When the image fits, the limit is
        // negative and Math.Max makes it 0, so the image is centered. For example, a 2000-pixel
        // width at scale 1 in a 1032-pixel canvas allows ±508.
        var panX = Math.Max(0, (_crop.Width * _scale - DrawingCanvas.ActualWidth) / 2 + 24);
        var panY = Math.Max(0, (_crop.Height * _scale - DrawingCanvas.ActualHeight) / 2 + 24);
        _pan = new(Math.Clamp(_pan.X, -panX, panX), Math.Clamp(_pan.Y, -panY, panY));
        // The origin centers the scaled crop in the canvas and then shifts it by the pan.
        _originX = (DrawingCanvas.ActualWidth - _crop.Width * _scale) / 2 + _pan.X;
        _originY = (DrawingCanvas.ActualHeight - _crop.Height * _scale) / 2 + _pan.Y;
        // The Fit button appears only while zoomed in past fit, and it shows the zoom as a
        // percentage.
        FitButton.Visibility = _zoom > 1.0 ? Visibility.Visible : Visibility.Collapsed;
        FitButton.Content = $"Fit · {_zoom:P0}";
        if (_canvasHovered || _pointer != null) RefreshDrawingCursor();
        else if (_brushTip != null) SetBrushCursor();
    }

    /// <summary>
    /// Redraws run FitView first, so a resize or a pan set elsewhere is clamped before painting.
    /// </summary>
    private void CanvasDraw(CanvasControl sender, CanvasDrawEventArgs args)
    {
        var ds = args.DrawingSession;
        if (!IsActive || _bitmap == null || _history == null) return;
        FitView();
        // This transform maps crop coordinates to screen pixels, the same mapping as Screen.
        ds.Transform = System.Numerics.Matrix3x2.CreateScale((float)_scale) * System.Numerics.Matrix3x2.CreateTranslation((float)_originX, (float)_originY);
        // The layer clips drawing to the crop rectangle, so marks reaching past the edge are cut
        // off.
        using (ds.CreateLayer(1, new Windows.Foundation.Rect(0, 0, _crop.Width, _crop.Height)))
        {
            ds.DrawImage(_bitmap);
            // A mark being edited is drawn from its draft in the mark's own place, so the drag
            // preview keeps its stacking order.
            foreach (var mark in _history.Current.Marks) PhotoDrawingRenderer.Draw(ds, _draft?.Id == mark.Id ? _draft : mark);
            // A new draft that is not yet in the history is drawn last, on top of the committed
            // marks.
            if (_draft != null && !_history.Current.Marks.Any(mark => mark.Id == _draft.Id)) PhotoDrawingRenderer.Draw(ds, _draft);
        }
        // Selection handles are drawn in screen space so they keep a fixed pixel size at any zoom.
        ds.Transform = System.Numerics.Matrix3x2.Identity;
        if (_tool == DrawingTool.Select)
        {
            var mark = _draft ?? Selected;
            if (mark != null) DrawSelection(ds, mark);
        }
    }

    /// <summary>
    /// Screen and Source are inverses. Source also clamps its result into the crop, so points
    /// outside the image land on its edge.
    /// </summary>
    private Windows.Foundation.Point Screen(DrawingPoint point) => new(_originX + point.X * _scale, _originY + point.Y * _scale);
    private DrawingPoint Source(Windows.Foundation.Point point) => DrawingGeometry.Clamp(new((point.X - _originX) / _scale, (point.Y - _originY) / _scale), _crop.Width, _crop.Height);
    /// <summary>
    /// The handle order matters because MoveGesture reads the index. A curved arrow has start, end
    /// and a curve-midpoint handle at index 2. A line or other arrow has its two endpoints. Any
    /// other mark has eight bounds handles running clockwise from the top-left corner, with index 0
    /// at the top-left, 4 at the bottom-right and 7 at the left middle.
    /// </summary>
    private static DrawingPoint[] Handles(DrawingMark mark)
    {
        if (mark.Tool == DrawingTool.Arrow && mark.Style.ArrowMode == DrawingArrowMode.Curved)
        {
            var curve = DrawingPaths.Centerline(mark);
            // The middle sample of the drawn centerline places the curve handle on the curve
            // itself.
            return [mark.Points[0], mark.Points[^1], curve[curve.Length / 2]];
        }
        if (mark.Tool is DrawingTool.Line or DrawingTool.Arrow) return [mark.Points[0], mark.Points[^1]];
        var b = mark.Bounds;
        return [new(b.X, b.Y), new(b.X + b.Width / 2, b.Y), new(b.X + b.Width, b.Y), new(b.X + b.Width, b.Y + b.Height / 2), new(b.X + b.Width, b.Y + b.Height), new(b.X + b.Width / 2, b.Y + b.Height), new(b.X, b.Y + b.Height), new(b.X, b.Y + b.Height / 2)];
    }
    private void DrawSelection(CanvasDrawingSession ds, DrawingMark mark)
    {
        var accent = PhotoDrawingRenderer.Color(4279674600);
        var white = PhotoDrawingRenderer.Color(4294967295);
        // Each handle is a circle of 4.5 screen pixels: a white fill with an accent outline.
        foreach (var point in Handles(mark))
        {
            var p = Screen(point);
            var c = new System.Numerics.Vector2((float)p.X, (float)p.Y);
            ds.FillCircle(c, 4.5f, white); ds.DrawCircle(c, 4.5f, accent, 1.5f);
        }
    }

    private void CanvasPressed(object sender, PointerRoutedEventArgs args)
    {
        // A second press while a gesture owns a pointer is ignored.
        if (!CanExport || _pointer != null) return;
        FitView();
        var pointer = args.GetCurrentPoint(DrawingCanvas);
        if (!pointer.Properties.IsLeftButtonPressed && !pointer.Properties.IsMiddleButtonPressed) return;
        // A middle press, or a left press with Space held, pans the view instead of drawing.
        if (pointer.Properties.IsMiddleButtonPressed || SpaceDown) { _panning = true; _panAnchor = pointer.Position; SetDrawingCursor(InputSystemCursorShape.SizeAll); }
        else
        {
            // A left press outside the displayed image starts nothing and captures nothing.
            if (pointer.Position.X < _originX || pointer.Position.Y < _originY || pointer.Position.X > _originX + _crop.Width * _scale || pointer.Position.Y > _originY + _crop.Height * _scale) return;
            UpdateStrokeHover(pointer.Position, AltDown);
            // Holding Alt turns off the automatic move of an existing mark.
            BeginGesture(Source(pointer.Position), !AltDown);
        }
        // Capture lets moves and the release arrive even outside the canvas. If capture fails, the
        // gesture just begun is discarded.
        if (!DrawingCanvas.CapturePointer(args.Pointer)) { CancelGesture(); return; }
        // The pointer id is recorded so events from other pointers are ignored.
        _pointer = args.Pointer.PointerId; DrawingCanvas.Focus(FocusState.Pointer); args.Handled = true;
    }

    internal void BeginGesture(DrawingPoint point, bool allowAutomaticMove = false)
    {
        if (!CanExport) return;
        // A new gesture begins a new undo step: close any drag left incomplete (cursor left or capture lost).
        _history.EndGroup();
        _anchor = DrawingGeometry.Clamp(point, _crop.Width, _crop.Height);
        _handle = -1;
        _dragOriginal = null;
        _draft = null;
        _gesturePoint = _anchor;
        if (_tool == DrawingTool.Select)
        {
            var selected = Selected;
            if (selected != null)
            {
                var handles = Handles(selected);
                // The hit radius is 10 screen pixels converted to crop units. At scale 0.5 it is
                // 20 units.
                _handle = Array.FindIndex(handles, handle => handle.Distance(_anchor) <= 10 / _scale);
                if (_handle >= 0) _dragOriginal = selected;
            }
            if (_dragOriginal == null)
            {
                // LastOrDefault picks the topmost mark under the point. Missing every mark clears
                // the selection.
                _dragOriginal = _history.Current.Marks.LastOrDefault(mark => DrawingGeometry.Hit(mark, _anchor, 7 / _scale));
                _selected = _dragOriginal?.Id;
            }
            // When nothing was hit the draft stays null, so MoveGesture and EndGesture do nothing
            // for this gesture.
            _draft = _dragOriginal;
        }
        else
        {
            // Dragging an existing mark moves it without switching tools, unless Alt is held.
            if (allowAutomaticMove && MoveTargetAt(_anchor) is { } target)
            {
                _selected = null;
                _dragOriginal = _draft = target;
                SyncControls();
                DrawingCanvas.Invalidate();
                return;
            }
            // Text labels default to a box measured from its content; pen strokes grow a polyline; everything else starts as a 0-sized bounds.
            if (_tool == DrawingTool.Text)
            {
                // The width is estimated at 0.65 of the font size per character (at least 6
                // characters), held to 48–520 and cut at the crop's right edge. For example, size
                // 20 and 10 characters give 130 wide. The height is one line count at 1.4 × 20,
                // raised to 30.
                var width = Math.Min(Math.Max(48, Math.Min(520, _style.FontSize * Math.Max(6, LabelText.Text.Length) * 0.65)), _crop.Width - _anchor.X);
                var height = Math.Min(Math.Max(_style.FontSize * 1.5, _style.FontSize * 1.4 * Math.Ceiling(LabelText.Text.Length * _style.FontSize * 0.65 / Math.Max(1, width))), _crop.Height - _anchor.Y);
                // A press too close to the right or bottom edge leaves no room, so no text draft
                // is made.
                if (width > 1 && height > 1) _draft = new(Guid.NewGuid(), _tool, [_anchor, new(_anchor.X + width, _anchor.Y + height)], _style, LabelText.Text);
            }
            else
            {
                _penPoints.Clear();
                _penPoints.Add(_anchor);
                _penSpacing = Math.Max(0.5, 1 / _scale); // 1 screen pixel at current zoom; doubled every halving below
                // The draft starts as two copies of the anchor, and MoveGesture replaces the
                // second point.
                _draft = new(Guid.NewGuid(), _tool, [_anchor, _anchor], _style, "");
            }
        }
        SyncControls();
        DrawingCanvas.Invalidate();
    }

    // Upper bound on a pen stroke's point count: halves the middle at a time (keeping
    // the first point and the very latest sample) so long continuous drags stay bounded.
    internal const int PenMaxSamples = 4095;

    /// <summary>
    /// With _dragOriginal set, the gesture moves the whole mark or the grabbed handle. Otherwise it
    /// grows the new draft.
    /// </summary>
    internal void MoveGesture(DrawingPoint point, bool constrain = false)
    {
        if (!CanExport || _draft == null) return;
        point = DrawingGeometry.Clamp(point, _crop.Width, _crop.Height);
        _gesturePoint = point;
        if (_dragOriginal != null)
        {
            // Returning the original itself when the pointer is back at the anchor lets EndGesture
            // see that nothing changed.
            if (_handle < 0) _draft = point == _anchor ? _dragOriginal : _dragOriginal.Move(point.X - _anchor.X, point.Y - _anchor.Y, _crop.Width, _crop.Height);
            else if (_dragOriginal.Tool is DrawingTool.Line or DrawingTool.Arrow)
            {
                // Handle 2 is the curve midpoint; dragging it changes only the curvature, not the
                // endpoints.
                if (_dragOriginal is { Tool: DrawingTool.Arrow, Style.ArrowMode: DrawingArrowMode.Curved } original && _handle == 2)
                {
                    var start = original.Points[0];
                    var end = original.Points[^1];
                    var dx = end.X - start.X;
                    var dy = end.Y - start.Y;
                    var length = start.Distance(end);
                    if (length > 1e-6)
                    {
                        // Curvature follows the pointer's offset from the chord midpoint along its normal, relative to the chord length.
                        var normalX = -dy / length;
                        var normalY = dx / length;
                        var baseline = new DrawingPoint((start.X + end.X) / 2, (start.Y + end.Y) / 2);
                        // For example, a chord from (0,0) to (100,0) has the normal (0,1). A
                        // pointer at (50,25) gives 25 / 100 × 2 = 0.5, and one at (50,60) gives
                        // 1.2, held to 1.
                        var curvature = Math.Clamp(((point.X - baseline.X) * normalX + (point.Y - baseline.Y) * normalY) / length * 2, -1, 1);
                        _draft = original with { Style = original.Style with { Curvature = curvature } };
                    }
                }
                else if (_dragOriginal is { Tool: DrawingTool.Arrow, Style.ArrowMode: DrawingArrowMode.Freehand } transformedArrow) _draft = DrawingPaths.MoveEndpoint(transformedArrow, point, _handle == 0, _crop.Width, _crop.Height);
                else { var points = _dragOriginal.Points.ToArray(); points[_handle == 0 ? 0 : points.Length - 1] = point; _draft = _dragOriginal with { Points = points }; }
            }
            else _draft = _dragOriginal.Resize(DrawingGeometry.ResizeShape(_dragOriginal.Bounds, _handle, point, constrain && _dragOriginal.Tool is DrawingTool.Rectangle or DrawingTool.Ellipse, _crop.Width, _crop.Height));
        }
        else
        {
            if ((_draft.Tool is DrawingTool.Pen or DrawingTool.Highlighter || (_draft.Tool == DrawingTool.Arrow && _draft.Style.ArrowMode == DrawingArrowMode.Freehand)))
            {
                // Cap the point count: once a stroke is this long, keep the very first point,
                // every second point behind it and the latest sample (added only once), then
                // double the minimum spacing so the next halving is roughly another
                // PenMaxSamples points away and growth stays amortized O(1).
                if (_penPoints.Count >= PenMaxSamples)
                {
                    // At 4095 points, thinning keeps index 0 and the even indices 2 through 4092,
                    // which is 2047 points. The latest sample is added unless it was already kept,
                    // giving 2048.
                    var latest = _penPoints[^1];
                    var thinned = new List<DrawingPoint>(_penPoints.Count / 2 + 2) { _penPoints[0] };
                    for (var index = 2; index < _penPoints.Count - 1; index += 2) thinned.Add(_penPoints[index]);
                    if (thinned[^1] != latest) thinned.Add(latest);
                    _penPoints.Clear();
                    _penPoints.AddRange(thinned);
                    _penSpacing *= 2;
                }
                var last = _penPoints[^1];
                // A sample is stored only once it is at least the current spacing from the last
                // stored point.
                if (last.Distance(point) >= _penSpacing) _penPoints.Add(point);
                // A pointer that is too close to store is still appended as a provisional tail, so
                // the preview reaches the cursor. A single stored point gives a segment from the
                // anchor.
                _draft = _draft with { Points = _penPoints.Count == 1 ? [_anchor, point] : _penPoints[^1] == point ? _penPoints.ToArray() : [.. _penPoints, point] };
            }
            else if (_draft.Tool != DrawingTool.Text)
            {
                // With Shift held, the endpoint is constrained against the anchor by tool-specific
                // rules. A text box keeps the size it got at the press.
                if (constrain) point = DrawingGeometry.Constrain(_anchor, point, _draft.Tool, _crop.Width, _crop.Height);
                _draft = _draft with { Points = [_anchor, point] };
            }
        }
        DrawingCanvas.Invalidate();
    }

    internal void EndGesture()
    {
        if (CanExport && _draft is { } draft)
        {
            // A draft whose bounds width plus height is under 2 crop units is dropped, so a plain
            // click adds nothing.
            if (draft.Bounds.Width + draft.Bounds.Height >= 2)
            {
                // An edit that changed neither style nor points passes the original instance to
                // the history instead of an equal copy.
                if (_dragOriginal is { } original && draft.Style == original.Style && draft.Points.AsSpan().SequenceEqual(original.Points)) draft = original;
                // A mark the history rejects with ArgumentException is shown as a warning, and the
                // gesture is still cleared below.
                try { _history.Put(draft); _selected = _tool == DrawingTool.Select ? draft.Id : null; }
                catch (ArgumentException exception) { Notice(exception.Message, InfoBarSeverity.Warning); }
            }
        }
        CancelGesture();
        SyncControls();
        DrawingCanvas.Invalidate();
    }

    /// <summary>
    /// Shared by release, cancel and failed capture, so every exit path clears the draft, drag and
    /// pointer state.
    /// </summary>
    private void CancelGesture()
    {
        _draft = _dragOriginal = null;
        _handle = -1;
        _penPoints.Clear();
        _pointer = null;
        _panning = false;
        DrawingCanvas?.ReleasePointerCaptures();
    }

    private void CanvasMoved(object sender, PointerRoutedEventArgs args)
    {
        // Hover feedback updates only while no gesture is running.
        if (_pointer == null && CanExport) UpdateStrokeHover(args.GetCurrentPoint(DrawingCanvas).Position, AltDown);
        if (_pointer != args.Pointer.PointerId) return;
        var pointer = args.GetCurrentPoint(DrawingCanvas);
        _hoverPosition = pointer.Position;
        // Each move adds only its own delta, because the anchor is reset to the current position.
        // The next FitView clamps the result.
        if (_panning) { _pan = new(_pan.X + pointer.Position.X - _panAnchor.X, _pan.Y + pointer.Position.Y - _panAnchor.Y); _panAnchor = pointer.Position; DrawingCanvas.Invalidate(); }
        else MoveGesture(Source(pointer.Position), ShiftDown);
        args.Handled = true;
    }

    private void CanvasReleased(object sender, PointerRoutedEventArgs args)
    {
        if (_pointer != args.Pointer.PointerId) return;
        // Use the normal move path so holding Shift constrains the final endpoint even though it was the release that triggers the last sample.
        _hoverPosition = args.GetCurrentPoint(DrawingCanvas).Position;
        // A pan release skips the gesture path because there is no draft to finish.
        if (!_panning) MoveGesture(Source(_hoverPosition.Value), ShiftDown);
        EndGesture(); args.Handled = true;
    }

    private void CanvasCancelled(object sender, PointerRoutedEventArgs args) { if (_pointer != args.Pointer.PointerId) return; CancelGesture(); DrawingCanvas.Invalidate(); }

    /// <summary>
    /// Each wheel notch of 120 multiplies the zoom by 1.2, held between 1 and 16. For example, zoom
    /// 1 with a delta of 240 becomes 1.44.
    /// </summary>
    private void CanvasWheel(object sender, PointerRoutedEventArgs args)
    {
        if (!CanExport)
            return;
        var pointer = args.GetCurrentPoint(DrawingCanvas);
        if (pointer.Properties.IsHorizontalMouseWheel)
            return;
        FitView();
        // The crop point under the cursor is taken before the zoom changes the scale.
        var source = Source(pointer.Position);
        _zoom = Math.Clamp(_zoom * Math.Pow(1.2, pointer.Properties.MouseWheelDelta / 120.0), 1.0, 16.0);
        FitView();
        // Keep the pixel under the cursor fixed while zooming.
        _pan = new(_pan.X + pointer.Position.X - (_originX + source.X * _scale), _pan.Y + pointer.Position.Y - (_originY + source.Y * _scale));
        DrawingCanvas.Invalidate();
        DrawingCanvas.Focus(FocusState.Pointer);
        args.Handled = true;
    }
    /// <summary>
    /// Resetting zoom and pan returns to the fitted view, and the next draw's FitView recomputes
    /// the scale and origin.
    /// </summary>
    private void FitClicked(object sender, RoutedEventArgs args) { _zoom = 1.0; _pan = default; DrawingCanvas.Invalidate(); }
}

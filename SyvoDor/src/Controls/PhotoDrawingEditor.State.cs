/*
 * Holds the drawing editor's session state and wires its controls to it: the open photo, undo
 * history, current style, gesture and view fields. Opening state is torn down by Close, which
 * bumps a session number so every async path (device reload, clipboard copy) drops results from an
 * earlier session. Control edits flow through ReadStyle, SetColor or LabelChanged into _style,
 * then ApplyStyle writes the style into the selected mark when the Select tool is active.
 * SyncControls writes the other way, copying a selected mark's style back into _style and the
 * controls under the _syncing guard so those handlers ignore the echo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.Storage.Pickers;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using WinUIColor = Windows.UI.Color;

namespace SyvoDor.Controls;

public sealed partial class PhotoDrawingEditor
{
    /// <summary>Selects a quick-start style. In text mode, the controls stay ready for the next label.</summary>
    private void ApplyQuickStyle(DrawingColorPreset preset)
    {
        // Quick styles do nothing unless CanExport holds: active, ready, not busy and with a
        // history.
        if (!CanExport) return;
        var tool = PreviewTool;
        SelectToolKind(tool);
        // The color is set after SelectToolKind because that call runs SyncControls, which copies
        // a selected mark's style into _style; setting it afterwards lets ApplyStyle write the new
        // color into that mark in Select mode.
        _style = _style with { Color = preset.Color };
        ApplyStyle();
        SyncControls();
        if (tool == DrawingTool.Text)
        {
            // A quick color can arrive after a narrow window closed the pane.
            // Text entry needs the style and label controls beside the canvas.
            DrawingSplit.IsPaneOpen = true;
            // The label row was just made visible by SyncControls, so it is laid out before the
            // label box is asked to take focus.
            TextRow.UpdateLayout();
            LabelText.Focus(FocusState.Programmatic);
        }
        else
        {
            // On a narrow window the pane is an overlay that would cover the canvas the user is
            // about to draw on.
            if (_narrowSidebar) DrawingSplit.IsPaneOpen = false;
            DrawingCanvas.Focus(FocusState.Programmatic);
        }
    }
    /// <summary>Keeps style previews synchronized with the active tool, theme, and current marks.</summary>
    private void RefreshStylePreviews()
    {
        // Theme changes and style syncs can reach here before the XAML elements exist.
        if (QuickStyles is null) return;
        var tool = PreviewTool;
        var toolName = tool == DrawingTool.Ellipse ? "Circle" : tool.ToString();
        // Later assignments override earlier ones. Text in a drawing mode becomes "Text · click to
        // place a label"; Ellipse under Select becomes "Circle · hold Shift to resize
        // proportionally".
        ActiveToolLabel.Text = _tool is DrawingTool.Select ? "Select · move or resize a mark"
            : toolName + " · drag on the image";
        if (tool == DrawingTool.Text && _tool is not DrawingTool.Select) ActiveToolLabel.Text = "Text · click to place a label";
        if (tool == DrawingTool.Ellipse) ActiveToolLabel.Text = _tool is DrawingTool.Select
            ? "Circle · hold Shift to resize proportionally"
            : "Circle · hold Shift for a perfect circle";
        // With Select active and a mark selected this reads, for example, "Selected Circle
        // options".
        PropertiesHeading.Text = (_tool is DrawingTool.Select && Selected is not null ? "Selected " : "") + toolName + " options";
        QuickStyleHint.Text = tool == DrawingTool.Text
            ? "Choose a color, type your text, then click the image."
            : "Choose a color, then drag to draw.";
        foreach (var card in _styleCards)
        {
            // A card is checked only when its preset color equals the current color, so a custom
            // color leaves every card unchecked.
            card.Button.IsChecked = card.Preset.Color == _style.Color;
            var label = card.Preset.Name + " " + toolName.ToLowerInvariant() + " — draw a new mark";
            ToolTipService.SetToolTip(card.Button, label);
            AutomationProperties.SetName(card.Button, label);
            // Each card canvas redraws so its preview follows the new tool and theme.
            card.Canvas.Invalidate();
        }
        ++_previewRevision;
        RefreshPaintPalette();
        RefreshDrawingCursor();
    }

    /// <summary>Keeps the document visible while controls move fluidly beside it.</summary>
    private void UpdateSidebarLayout()
    {
        // ActualWidth is zero before the first layout pass, when no breakpoint decision can be
        // made.
        if (DrawingSplit is null || ActualWidth <= 0) return;
        const double breakpoint = 900;
        var narrow = ActualWidth < breakpoint;
        // The mode only changes on the first arrangement or when the width crosses the breakpoint.
        // Going from 1200 to 1000 keeps the user's open or closed pane; going from 1000 to 800
        // switches to an overlay and closes it.
        if (!_sidebarArranged || narrow != _narrowSidebar)
        {
            _narrowSidebar = narrow;
            _sidebarArranged = true;
            DrawingSplit.DisplayMode = narrow ? SplitViewDisplayMode.Overlay : SplitViewDisplayMode.Inline;
            DrawingSplit.IsPaneOpen = !narrow;
        }

        SidebarToggle.Visibility = narrow ? Visibility.Visible : Visibility.Collapsed;
        DrawingWorkspace.Margin = new Thickness(0, 0, narrow ? 0 : 12, 0);
    }

    /// <summary>Opens or closes the styling drawer.</summary>
    private void ToggleSidebar(object sender, RoutedEventArgs args) => DrawingSplit.IsPaneOpen = !DrawingSplit.IsPaneOpen;

    internal string? SuggestedExportName { get; set; }
    internal string? OriginalProtectedFromExport { get; set; }
    internal event Action? DocumentStateChanged;

    public bool IsActive { get; private set; }

    public bool CanExport => IsActive && _ready && !_busy && _history is not null;

    /// <summary>
    /// Marks are compared element by element with the saved snapshot. With no snapshot the
    /// comparison is against an empty list, so a document with no marks counts as unchanged.
    /// </summary>
    public bool HasUnsavedChanges => IsActive && _history is not null
        && !_history.Current.Marks.AsSpan().SequenceEqual(_saved?.Marks ?? Array.Empty<DrawingMark>());

    public event Action? Closed;
    internal event Action<DrawingOriginalSave>? OriginalSaved;
    internal event Action<string>? CopySavedForExit;

    internal Func<Task<string?>>? DestinationForVerification { get; set; }
    internal Func<Task<ContentDialogResult>>? CloseDecisionForVerification { get; set; }
    internal Func<ContentDialog, Task<ContentDialogResult>>? DoneDecisionForVerification { get; set; }
    /// <summary>
    /// When set, CopyClicked calls this instead of CopyAsync.
    /// </summary>
    internal Func<Task<bool>>? CopyRequested { get; set; }
    internal Func<Task>? ReadGateForVerification { get; set; }
    internal Func<Task>? BitmapGateForVerification { get; set; }

    /// <summary>
    /// Pixel size of the decoded preview bitmap, or null while none is loaded.
    /// </summary>
    internal (int Width, int Height)? PreviewSizeForVerification => _bitmap is { } bitmap
        ? ((int)bitmap.SizeInPixels.Width, (int)bitmap.SizeInPixels.Height)
        : null;

    internal Func<DataPackage, Task>? ClipboardWriterForVerification { get; set; }
    internal PhotoDrawing? DocumentForVerification => _history?.Current;
    internal double DisplayScaleForVerification => _scale;
    internal DrawingTool ActiveToolForVerification => _tool;

    /// <summary>
    /// Turns the editor into the Paint layout, hiding the close buttons and moving the quick-style
    /// panel into an expander.
    /// </summary>
    internal void ConfigurePaintWorkspace()
    {
        _paintWorkspace = true;
        DrawingHeading.Text = "Paint";
        CloseDrawing.Visibility = CancelDrawing.Visibility = Visibility.Collapsed;
        PaintColorSection.Visibility = PaintQuickStylesExpander.Visibility = Visibility.Visible;
        DrawingToolSections.Spacing = 8;
        PaintColorSection.Spacing = 4;
        DrawingSidebar.RowSpacing = 8;
        foreach (var button in ToolSelector.Children.OfType<ToggleButton>()) button.MinHeight = 48;
        // After the move the panel's parent is the expander, which is not a Panel, so a repeated
        // call leaves it in place.
        if (QuickStylesPanel.Parent is Panel parent)
        {
            parent.Children.Remove(QuickStylesPanel);
            PaintQuickStylesExpander.Content = QuickStylesPanel;
        }
        BuildPaintPalette();
    }

    internal void SetDocumentLabel(string name) => DrawingFileName.Text = name;

    /// <summary>
    /// Stops any gesture and drops the hover cursor without closing the document.
    /// </summary>
    internal void SuspendInteraction()
    {
        CancelGesture();
        _canvasHovered = false;
        SetDrawingCursor(null);
        DrawingCanvas.Invalidate();
    }

    /// <summary>
    /// Weak keys let thumbs be collected without this table keeping them alive.
    /// </summary>
    private readonly ConditionalWeakTable<Thumb, object> _groupedThumbs = new();
    private double _scale = 1;
    private double _zoom = 1;
    private int _handle = -1;
    private readonly List<DrawingPoint> _penPoints = new();
    private readonly List<(ToggleButton Button, FontIcon Icon, DrawingColorPreset Preset)> _paletteSquares = new();
    private readonly List<(ToggleButton Button, CanvasControl Canvas, DrawingColorPreset Preset)> _styleCards = new();
    private DrawingTool _lastDrawingTool = DrawingTool.Arrow;
    /// <summary>
    /// Completed on the first resource creation. TrySetResult tolerates later device recreations,
    /// and asynchronous continuations keep awaiting code from running inside the resource handler.
    /// </summary>
    private readonly TaskCompletionSource _canvasReady = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private DrawingStyle _style = new(0xFF16A6E8, 5, 1, false, 32, 1, false, DrawingArrowMode.Straight, 0.35, 0, 0,
        0xFF172A3A, DrawingStrokePattern.Solid, null, 0.18);
    private DrawingTool _tool = DrawingTool.Arrow;
    private double _entryScale = 1;

    // The open document: the photo, the crop drawn on, the stamp its pixels were read under, the
    // decoded bitmap, the undo history and the snapshot last saved. Close clears them; each open
    // gets a new session number, and every await compares it to drop stale results.
    private StorageFile? _source;
    private PhotoCropRegion _crop;
    private PhotoCropSourceStamp? _stamp;
    private CanvasBitmap? _bitmap;
    private DrawingHistory? _history;
    private PhotoDrawing? _saved;
    private string? _savedCopyPath;
    private CancellationTokenSource? _lifetime;
    private int _session;
    private bool _ready;
    private bool _busy;
    private bool _closing;
    // Set while code writes the controls, so their change handlers don't read them back.
    private bool _syncing;
    private bool _paintWorkspace;
    private bool _narrowSidebar;
    private bool _sidebarArranged;
    private int _previewRevision;

    // The gesture in progress: the pointer that drives it, its anchor and last point in image
    // units, the mark being drawn or dragged (_draft) and, for a drag, the mark as it was.
    private uint? _pointer;
    private DrawingPoint _anchor;
    private DrawingPoint _gesturePoint;
    private DrawingMark? _draft;
    private DrawingMark? _dragOriginal;
    private Guid? _selected;
    private double _penSpacing;
    private bool _panning;
    private Point _panAnchor;

    // The view: pan offset and where the crop's top-left corner sits on the canvas, in pixels.
    private Point _pan;
    private double _originX;
    private double _originY;

    // The pointer over the canvas and the cursor shown for it.
    private bool _canvasHovered;
    private Point? _hoverPosition;
    private bool _drawOverStroke;
    private InputCursor? _drawingCursor;
    private InputSystemCursorShape? _drawingCursorShape;
    private DrawingBrushTip? _brushTip;
    private bool _brushCursorUnavailable;

    public PhotoDrawingEditor()
    {
        try
        {
            // If startup fails and a fully qualified directory is named by the environment
            // variable, the exception text is written there before the exception is rethrown.
            InitializeEditor();
        }
        catch (Exception error)
        {
            var directory = Environment.GetEnvironmentVariable("SYVODOR_DRAWING_CHECK_DIR");
            if (!string.IsNullOrWhiteSpace(directory) && Path.IsPathFullyQualified(directory))
            {
                Directory.CreateDirectory(directory);
                File.WriteAllText(Path.Combine(directory, "drawing-startup-error.txt"), error.ToString());
            }
            throw;
        }
    }

    private void InitializeEditor()
    {
        // Handlers raised while XAML applies initial values see _syncing and return without
        // reading half-built controls.
        _syncing = true;
        InitializeComponent();
        _syncing = false;
        // Unloading closes the document and detaches each Win2D canvas so its device resources are
        // released.
        Unloaded += (_, _) =>
        {
            Close();
            DrawingCanvas.RemoveFromVisualTree();
            foreach (var card in _styleCards) card.Canvas.RemoveFromVisualTree();
        };
        ActualThemeChanged += (_, _) => RefreshStylePreviews();
        // In the inline wide layout the pane is meant to stay open, so a close is undone on the
        // next dispatcher turn, after the close has finished.
        DrawingSplit.PaneClosed += (_, _) => DispatcherQueue.TryEnqueue(() =>
        {
            if (IsActive && !_narrowSidebar && _sidebarArranged) DrawingSplit.IsPaneOpen = true;
        });
        // Quick styles and advanced controls are built before SyncControls writes values into
        // them.
        BuildQuickStyles();
        InitializeAdvancedControls();
        SyncControls();
    }

    /// <summary>
    /// This also fires when the graphics device is recreated; an open document's bitmap is then
    /// reloaded on the new device, and tracking the task makes the canvas wait for it before
    /// drawing.
    /// </summary>
    private void CanvasResources(CanvasControl sender, CanvasCreateResourcesEventArgs args)
    {
        _canvasReady.TrySetResult();
        if (_ready && IsActive && _lifetime is { } lifetime)
            args.TrackAsyncAction(ReloadDeviceAsync(_session, lifetime.Token).AsAsyncAction());
    }

    private async Task ReloadDeviceAsync(int session, CancellationToken token)
    {
        try
        {
            await LoadBitmapAsync(session, token);
            if (IsActive && session == _session) DrawingCanvas.Invalidate();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            // A failed reload clears _ready, which turns CanExport off and blocks editing until
            // the image is reopened.
            if (IsActive && session == _session)
            {
                _ready = false;
                UpdateCommands();
                Notice("The drawing preview could not be restored. Reconnect the image drive and reopen Draw.", InfoBarSeverity.Error);
            }
        }
    }

    public void Close()
    {
        // IsActive is cleared and the session bumped first, so any await resuming after this sees
        // a mismatch and stops.
        var wasActive = IsActive;
        IsActive = false;
        _ready = false;
        _session++;
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        CancelGesture();
        _canvasHovered = false;
        SetDrawingCursor(null);
        _bitmap?.Dispose();
        _bitmap = null;
        _history = null;
        _source = null;
        _savedCopyPath = null;
        Visibility = Visibility.Collapsed;
        // Closed fires only when the editor was active, so a second Close is silent.
        if (wasActive) Closed?.Invoke();
    }

    internal async Task<bool> CopyAsync(Func<DataPackage, Task>? writer = null, Func<Task>? persist = null)
    {
        // Each piece of the open document must be present; otherwise nothing is copied and the
        // result is false.
        if (!CanExport || _source is not { } source || _history is not { } history
            || _stamp is not { } stamp || _lifetime is not { } lifetime) return false;

        // The document and session are captured before the first await so later edits or a close
        // cannot change what is encoded.
        var document = history.Current;
        var session = _session;
        _busy = true;
        CancelGesture();
        UpdateCommands();
        try
        {
            Notice("Copying image with your drawing…", InfoBarSeverity.Informational);
            // Encodes the cropped photo with the marks drawn on it, under the stamp its pixels
            // were read with.
            using var stream = await PhotoDrawingService.EncodeAsync(source, _crop, document, stamp, lifetime.Token);
            if (!IsActive || session != _session) return false;
            // An explicit writer wins over the verification writer; the callback lets the
            // clipboard writer stop if the session ends while it works.
            if (!await ImageClipboardWriter.WriteAsync(stream, source.Name, () => IsActive && session == _session,
                    writer ?? ClipboardWriterForVerification, persist)) return false;
            Notice("Image and drawing copied", InfoBarSeverity.Success);
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation comes from Close cancelling the lifetime token, so no notice is shown.
            return false;
        }
        catch (Exception error)
        {
            InternalDiagnostics.Record("drawing.copy", error, 0);
            if (IsActive && session == _session)
                Notice("The image couldn’t be copied. Your drawing is still here.", InfoBarSeverity.Error);
            return false;
        }
        finally
        {
            // Busy state is only reset for the same session; after a close a newer session's state
            // is left alone.
            if (IsActive && session == _session)
            {
                _busy = false;
                UpdateCommands();
            }
        }
    }

    private void Notice(string message, InfoBarSeverity severity)
    {
        DrawingNotice.Severity = severity;
        DrawingNotice.Message = message;
        DrawingNotice.IsOpen = true;
    }

    private async void CopyClicked(object sender, RoutedEventArgs args) => await (CopyRequested?.Invoke() ?? CopyAsync());

    private async void SaveClicked(object sender, RoutedEventArgs args) => await SaveAsync(true);

    private async void DoneClicked(object sender, RoutedEventArgs args) => await OpenDoneAndCloseAsync();

    // ConfirmCloseAsync answers true without closing when nothing is unsaved; Close then ends the
    // session (a second Close stays silent).
    private async void CancelClicked(object sender, RoutedEventArgs args)
    {
        if (await ConfirmCloseAsync()) Close();
    }

    private void ToolClicked(object sender, RoutedEventArgs args)
    {
        // The button Tag is parsed as a DrawingTool name; buttons without a valid tag are ignored.
        if (sender is not ToggleButton { Tag: string tag } || !Enum.TryParse<DrawingTool>(tag, out var tool)) return;
        SelectToolKind(tool);
        // Text keeps the pane open because its label box lives there.
        if (_narrowSidebar && tool != DrawingTool.Text) DrawingSplit.IsPaneOpen = false;
    }

    internal void SelectToolKind(DrawingTool tool)
    {
        // Any open history group ends before the tool switch, so later edits are not merged into
        // it.
        _history?.EndGroup();
        CancelGesture();
        _tool = tool;
        // Select keeps the current selection; a drawing tool clears it and is remembered as the
        // last drawing tool.
        if (tool is not DrawingTool.Select)
        {
            _selected = null;
            _lastDrawingTool = tool;
        }
        SyncControls();
        if (tool == DrawingTool.Text)
        {
            TextRow.UpdateLayout();
            LabelText.Focus(FocusState.Programmatic);
            // Selecting the placeholder lets typing replace it.
            if (LabelText.Text == "Your text") LabelText.SelectAll();
        }
        else
        {
            // Scrolls the tool list to the top without animation.
            DrawingToolsScroll.ChangeView(null, 0, null, true);
            DrawingCanvas.Focus(FocusState.Programmatic);
        }
        DrawingCanvas.Invalidate();
    }

    internal void SetStyleForVerification(DrawingStyle style)
    {
        _style = style;
        ApplyStyle();
        SyncControls();
    }

    /// <summary>
    /// Null when nothing is selected or the selected id is no longer among the current marks, for
    /// example after an undo.
    /// </summary>
    private DrawingMark? Selected => _history?.Current.Marks.FirstOrDefault(mark => mark.Id == _selected);

    private void SetColor(uint color, string? name = null)
    {
        if (_syncing) return;
        _style = _style with { Color = color };
        ApplyStyle();
        SyncControls();
    }

    private void CustomColorClosed(object sender, object args)
    {
        if (_syncing) return;
        var color = CustomColor.Color;
        // Alpha is forced opaque. R=0x12, G=0x34, B=0x56 gives 0xFF123456.
        var value = 0xFF000000u | (uint)color.R << 16 | (uint)color.G << 8 | color.B;
        if (value != _style.Color) SetColor(value);
    }

    private void StyleChanged(object sender, SelectionChangedEventArgs args) => ReadStyle();

    private void StyleChangedClick(object sender, RoutedEventArgs args) => ReadStyle();

    private void NumericStyleChanged(NumberBox sender, NumberBoxValueChangedEventArgs args) => ReadStyle();

    private void ReadStyle()
    {
        // Handlers can fire before every picker exists or while controls are being synced.
        if (_syncing || WeightPicker is null || OpacityPicker is null || FontPicker is null) return;
        // A cleared NumberBox reports NaN, which keeps the previous value. Valid entries are
        // clamped: weight to 1–128, font size to 8–256.
        var weight = double.IsFinite(WeightPicker.Value) ? Math.Clamp(WeightPicker.Value, 1, 128) : _style.Weight;
        var fontSize = double.IsFinite(FontPicker.Value) ? Math.Clamp(FontPicker.Value, 8, 256) : _style.FontSize;
        // Opacity indices 0 to 3 map to 0.25, 0.5, 0.75 and 1; no selection (index -1) keeps the
        // current opacity.
        _style = _style with
        {
            Weight = weight,
            Opacity = OpacityPicker.SelectedIndex >= 0 ? (OpacityPicker.SelectedIndex + 1) / 4d : _style.Opacity,
            Fill = FillButton.IsChecked == true,
            FontSize = fontSize,
        };
        ApplyStyle();
        SyncControls();
    }

    private void ApplyStyle()
    {
        if (!CanExport) return;
        // Only in Select mode with a selection does the style change an existing mark; otherwise
        // it applies to the next mark drawn.
        if (_tool is DrawingTool.Select && Selected is { } mark) _history!.Put(mark with { Style = _style });
        UpdateCommands();
        DrawingCanvas.Invalidate();
    }

    private void LabelChanged(object sender, TextChangedEventArgs args)
    {
        // Label edits reach the history only when the selected mark is text.
        if (_syncing || !CanExport || Selected is not { Tool: DrawingTool.Text } mark) return;
        _history!.Put(mark with { Text = LabelText.Text });
        UpdateCommands();
        DrawingCanvas.Invalidate();
    }

    private void SyncControls()
    {
        // Before XAML loads the named controls are null.
        if (ToolSelector is null) return;
        _syncing = true;
        try
        {
            foreach (var button in ToolSelector.Children.OfType<ToggleButton>())
                button.IsChecked = button.Tag?.ToString() == _tool.ToString();
            var selected = Selected;
            // A selected mark's style replaces _style, so the controls show that mark's settings.
            if (selected is not null) _style = selected.Style;
            CustomColor.Color = PhotoDrawingRenderer.Color(_style.Color, 1);
            SelectedColorLabel.Text = (PhotoDrawingPresets.Colors.FirstOrDefault(preset => preset.Color == _style.Color)?.Name
                ?? "Custom color") + "…";
            WeightPicker.Value = _style.Weight;
            // The inverse of the opacity mapping in ReadStyle. The default 0.35 gives round(1.4) −
            // 1 = 0, the 25% entry.
            OpacityPicker.SelectedIndex = Math.Clamp((int)Math.Round(_style.Opacity * 4) - 1, 0, 3);
            FontPicker.Value = _style.FontSize;
            FillButton.IsChecked = _style.Fill;
            TextRow.Visibility = _tool == DrawingTool.Text || selected?.Tool == DrawingTool.Text
                ? Visibility.Visible
                : Visibility.Collapsed;
            var fillable = _tool is DrawingTool.Rectangle or DrawingTool.Ellipse
                || selected?.Tool is DrawingTool.Rectangle or DrawingTool.Ellipse;
            // Fill applies only to rectangles and circles, and stays disabled while an operation
            // is busy.
            FillButton.IsEnabled = fillable && !_busy;
            if (selected?.Tool == DrawingTool.Text) LabelText.Text = selected.Text;
            SyncAdvancedControls();
        }
        finally
        {
            // Cleared in finally so an exception cannot leave every change handler blocked.
            _syncing = false;
        }
        // Previews and commands refresh outside the guard, after all control values are in place.
        RefreshStylePreviews();
        UpdateCommands();
    }
}

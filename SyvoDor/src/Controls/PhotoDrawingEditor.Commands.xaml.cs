using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SyvoDor.Models;

namespace SyvoDor.Controls;

public sealed partial class PhotoDrawingEditor
{
    private void UpdateCommands()
    {
        SaveDrawing.IsEnabled = CopyDrawing.IsEnabled = CanExport;
        // CanExport is tested first, so _history is only read when export is possible.
        UndoButton.IsEnabled = CanExport && _history.CanUndo;
        RedoButton.IsEnabled = CanExport && _history.CanRedo;
        DeleteButton.IsEnabled = CanExport && Selected is not null;
        var editor = !_busy && _ready;
        UpdateAdvancedCommands(editor);
        foreach (var cell in ToolSelector.Children.OfType<ToggleButton>()
                     .Concat(QuickStyles.Children.OfType<ToggleButton>()))
            cell.IsEnabled = editor;
        foreach (var (square, _, _) in _paletteSquares)
            square.IsEnabled = editor;
        ColorButton.IsEnabled = WeightPicker.IsEnabled = OpacityPicker.IsEnabled = LabelText.IsEnabled = FontPicker.IsEnabled = editor;
        // Fill applies only to rectangles and ellipses.
        FillButton.IsEnabled = editor && PreviewTool is DrawingTool.Rectangle or DrawingTool.Ellipse;
        CloseDrawing.IsEnabled = CanExport;
        CancelDrawing.IsEnabled = !_busy;
        // With no history yet, the hint counts zero marks.
        var count = _history?.Current.Marks.Length ?? 0;
        DrawingHint.Text = $"{_crop.Width:N0} × {_crop.Height:N0} px · {count} mark{(count == 1 ? "" : "s")} · {(_tool == DrawingTool.Select
            ? "Drag a mark or its handles. Ctrl+Tab selects; arrows nudge; Delete removes."
            : _tool == DrawingTool.Text
                ? "Type a label in the tools panel, then click to place it."
                : IsStrokeTool(_tool)
                ? "Drag a stroke to move it. Alt-drag draws over it. Shift constrains angles."
                : "Drag on the image. Shift constrains shapes and angles.")}{(_paintWorkspace
            ? "  Wheel: zoom · Middle drag: pan · Ctrl+S: save PNG copy."
            : "  Wheel: zoom · Middle drag: pan · Done: save options · Cancel: leave Draw.")}";
        DocumentStateChanged?.Invoke();
    }

    private void UndoClicked(object sender, RoutedEventArgs args) => Undo();
    private void RedoClicked(object sender, RoutedEventArgs args) => Redo();
    internal void Undo()
    {
        if (!CanExport) return;
        // Drops an unfinished drag before the marks change under it.
        CancelGesture();
        _history.Undo();
        // The selected mark may not exist in the restored state.
        _selected = null;
        SyncControls();
        DrawingCanvas.Invalidate();
    }

    internal void Redo()
    {
        if (!CanExport) return;
        CancelGesture();
        _history.Redo();
        _selected = null;
        SyncControls();
        DrawingCanvas.Invalidate();
    }

    private void DeleteClicked(object sender, RoutedEventArgs args) => DeleteSelected();
    internal void DeleteSelected()
    {
        if (!CanExport || _selected is not { } id) return;
        _history.Remove(id);
        _selected = null;
        SyncControls();
        DrawingCanvas.Invalidate();
    }

    /// <summary>Reacts to editor size changes; updates the sidebar layout and redraws.</summary>
    private void EditorResized(object sender, SizeChangedEventArgs args)
    {
        // The editor's SizeChanged is connected before DrawingCanvas is assigned, so a resize can
        // arrive while it is still null.
        if (DrawingCanvas is not null)
        {
            UpdateSidebarLayout();
            DrawingCanvas.Invalidate();
        }
    }

    /// <summary>Redraws when the canvas size changes.</summary>
    private void CanvasResized(object sender, SizeChangedEventArgs args) => DrawingCanvas.Invalidate();

    /// <summary>
    /// The default weight is the crop's shorter side / 150, kept within 3..12. A 1200×900 crop
    /// gives 6, a 4000×3000 crop gives 12, and a 300-wide crop gives 3.
    /// </summary>
    private double DistanceFromDefaultWeight(double value) => Math.Abs(value - Math.Clamp(Math.Min(_crop.Width, _crop.Height) / 150d, 3d, 12d));
}

/*
 * Routes keyboard input for the drawing editor, builds the paint palette and quick-style cards,
 * keeps the canvas cursor in step with the current tool, and saves the drawing over the original
 * photo. Key-down handling first deals with Alt and Shift, because those change the cursor and the
 * shape being drawn. It then drops out while focus is in text input or a popup is open. After that
 * it handles Escape, undo, redo and save, and last the keys that act only when the canvas or
 * editor has focus. SetDrawingCursor and SetBrushCursor share _drawingCursor, _drawingCursorShape
 * and _brushTip, and each resets whatever the other set. The save path snapshots the history and
 * session before awaiting, then touches the UI only if the same session is still live.
 */
namespace SyvoDor.Controls;

public sealed partial class PhotoDrawingEditor
{
    /// <summary>
    /// Because the handler is async void, it returns to the event system at its first await. That
    /// is why every branch sets args.Handled before awaiting a dialog or a save; setting it
    /// afterwards would have no effect.
    /// </summary>
    private async void EditorKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args)
    {
        // Holding Alt turns on draw-over mode, which RefreshDrawingCursor ranks above the grab
        // cursor, so a stroke can start on top of an existing mark. The key is consumed only when
        // export is allowed and the canvas has focus; otherwise processing continues below.
        if (args.Key == Windows.System.VirtualKey.Menu)
        {
            _drawOverStroke = true;
            RefreshDrawingCursor();
            if (CanExport && Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(XamlRoot) == DrawingCanvas)
            {
                args.Handled = true;
                return;
            }
        }
        // Pressing Shift during an ellipse or rectangle draft replays the gesture with the
        // constraint on, so the shape changes at once without the pointer moving. Any other Shift
        // press falls through.
        if (args.Key == Windows.System.VirtualKey.Shift && UpdateAspectConstraint(true))
        {
            args.Handled = true;
            return;
        }
        // The remaining shortcuts are skipped when the editor is inactive, when focus is in a text
        // input (so typing "a" does not switch tools), or when any open popup other than a tooltip
        // exists.
        if (!IsActive
            || ImageClipboardMenu.IsTextInput(Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(XamlRoot) as Microsoft.UI.Xaml.DependencyObject)
            || Microsoft.UI.Xaml.Media.VisualTreeHelper.GetOpenPopupsForXamlRoot(XamlRoot).Any(popup => popup.IsOpen && popup.Child is not Microsoft.UI.Xaml.Controls.ToolTip))
        {
            return;
        }
        // Escape first abandons an in-progress draft or pan. Only when neither is active does it
        // ask to close, and it never does so in the paint workspace.
        if (args.Key == Windows.System.VirtualKey.Escape)
        {
            args.Handled = true;
            if (_draft is not null || _panning)
            {
                CancelGesture();
                DrawingCanvas.Invalidate();
            }
            else if (!_paintWorkspace && await ConfirmCloseAsync())
                Close();
        }
        else if (ControlDown && args.Key == Windows.System.VirtualKey.Z)
        {
            args.Handled = true;
            // Ctrl+Shift+Z is treated as redo, the same as Ctrl+Y below.
            if (ShiftDown)
                Redo();
            else
                Undo();
        }
        else if (ControlDown && args.Key == Windows.System.VirtualKey.Y)
        {
            args.Handled = true;
            Redo();
        }
        else if (ControlDown && args.Key == Windows.System.VirtualKey.S)
        {
            args.Handled = true;
            // Ctrl+S saves, and SaveAsync is told whether Shift is held.
            await SaveAsync(ShiftDown);
        }
        else if (CanExport)
        {
            var focused = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(XamlRoot);
            // The keys below act only when the canvas or the editor itself has focus, so arrows,
            // Delete and Space still work normally in other focused controls.
            if (focused != DrawingCanvas && focused != this)
                return;
            // Space is consumed here without any further action.
            if (args.Key == Windows.System.VirtualKey.Space)
                args.Handled = true;
            else if (args.Key is Windows.System.VirtualKey.Delete or Windows.System.VirtualKey.Back)
            {
                args.Handled = true;
                DeleteSelected();
            }
            else if (ControlDown && args.Key == Windows.System.VirtualKey.Tab)
            {
                args.Handled = true;
                var marks = _history.Current.Marks;
                if (marks.Length > 0)
                {
                    // When nothing is selected (at is -1), the cycle starts at the first mark, or
                    // at the last one with Shift. Adding Length-1 instead of subtracting 1 keeps
                    // the sum non-negative before the modulo. With 3 marks and index 2 selected,
                    // forward gives (2+1)%3 = 0, which wraps to the first mark, and Shift gives
                    // (2+2)%3 = 1, the previous mark.
                    var at = Array.FindIndex(marks, mark => mark.Id == _selected);
                    var index = at < 0
                        ? ShiftDown ? marks.Length - 1 : 0
                        : (at + (ShiftDown ? marks.Length - 1 : 1)) % marks.Length;
                    _selected = marks[index].Id;
                    // Cycling also switches to the Select tool, so the newly chosen mark shows as
                    // selected.
                    _tool = Models.DrawingTool.Select;
                    SyncControls();
                    DrawingCanvas.Invalidate();
                }
            }
            else if (args.Key is Windows.System.VirtualKey.Left or Windows.System.VirtualKey.Right or Windows.System.VirtualKey.Up or Windows.System.VirtualKey.Down)
            {
                args.Handled = true;
                var selected = Selected;
                if (selected is not null)
                {
                    // Each arrow press moves the selected mark 1 unit, or 10 with Shift.
                    // Left/Right set the x offset and Up/Down the y offset. The crop size is
                    // passed to Move, and the result is written back through _history.Put.
                    var amount = ShiftDown ? 10 : 1;
                    _history.Put(selected.Move(
                        args.Key == Windows.System.VirtualKey.Left ? -amount : args.Key == Windows.System.VirtualKey.Right ? amount : 0,
                        args.Key == Windows.System.VirtualKey.Up ? -amount : args.Key == Windows.System.VirtualKey.Down ? amount : 0,
                        _crop.Width, _crop.Height));
                    DrawingCanvas.Invalidate();
                    UpdateCommands();
                }
            }
            else if (!ControlDown && args.Key is Windows.System.VirtualKey.V or Windows.System.VirtualKey.A or Windows.System.VirtualKey.E or Windows.System.VirtualKey.R or Windows.System.VirtualKey.P or Windows.System.VirtualKey.H or Windows.System.VirtualKey.L or Windows.System.VirtualKey.T)
            {
                args.Handled = true;
                SelectToolKind(args.Key switch
                {
                    Windows.System.VirtualKey.V => Models.DrawingTool.Select,
                    Windows.System.VirtualKey.A => Models.DrawingTool.Arrow,
                    Windows.System.VirtualKey.E => Models.DrawingTool.Ellipse,
                    Windows.System.VirtualKey.R => Models.DrawingTool.Rectangle,
                    Windows.System.VirtualKey.P => Models.DrawingTool.Pen,
                    Windows.System.VirtualKey.H => Models.DrawingTool.Highlighter,
                    Windows.System.VirtualKey.L => Models.DrawingTool.Line,
                    _ => Models.DrawingTool.Text
                });
            }
        }
    }

    /// <summary>
    /// Mirrors the key-down handler for Alt and Shift, without the IsActive or focus guards.
    /// Releasing Alt always leaves draw-over mode, and releasing Shift redraws an active shape
    /// draft without the constraint.
    /// </summary>
    private void EditorKeyUp(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args)
    {
        if (args.Key == Windows.System.VirtualKey.Menu)
        {
            _drawOverStroke = false;
            RefreshDrawingCursor();
        }
        if (args.Key == Windows.System.VirtualKey.Shift && UpdateAspectConstraint(false))
            args.Handled = true;
    }

    /// <summary>
    /// Returns true only when an ellipse or rectangle draft exists and export is allowed, after
    /// moving the draft to the last gesture point with the new constraint flag. Callers use the
    /// result to decide whether to mark the key handled.
    /// </summary>
    internal bool UpdateAspectConstraint(bool held)
    {
        if (!CanExport || _draft is null || _draft.Tool is not (Models.DrawingTool.Ellipse or Models.DrawingTool.Rectangle))
            return false;
        MoveGesture(_gesturePoint, held);
        return true;
    }

    internal int PaintPaletteCountForVerification => _paletteSquares.Count;
    internal double PaintZoomForVerification => _zoom;
    internal Windows.Foundation.Point PaintPanForVerification => _pan;
    /// <summary>
    /// Passes returnToCanvas as false, so applying a palette colour this way never moves focus or
    /// opens or closes the pane.
    /// </summary>
    internal void ApplyPaletteForVerification(int index)
    {
        var (button, _, color) = _paletteSquares[index];
        ApplyPaintColor(color, false);
    }

    private void BuildPaintPalette()
    {
        // The early return stops a second call from adding duplicate rows, columns and buttons.
        if (_paletteSquares.Count > 0) return;
        for (var column = 0; column < 8; column++)
        {
            PaintPalette.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(28) });
            PaintPalette.RowDefinitions.Add(new Microsoft.UI.Xaml.Controls.RowDefinition { Height = new Microsoft.UI.Xaml.GridLength(28) });
        }
        // The grid gets eight 28-pixel columns and eight 28-pixel rows, and then a 24-pixel row is
        // inserted at index 7, giving nine rows in all.
        PaintPalette.RowDefinitions.Insert(7, new Microsoft.UI.Xaml.Controls.RowDefinition { Height = new Microsoft.UI.Xaml.GridLength(24) });
        foreach (var preset in Models.DrawingPalette.Colors)
        {
            // This icon is hidden until its preset is selected. UseDarkCheckmark picks black or
            // white for it, depending on the swatch colour.
            var mark = new Microsoft.UI.Xaml.Controls.FontIcon
            {
                Glyph = "\uE73E",
                FontSize = 12,
                Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Services.PhotoDrawingRenderer.Color(
                    Models.DrawingPalette.UseDarkCheckmark(preset.Color) ? 0xFF000000u : 0xFFFFFFFFu)),
                Visibility = Microsoft.UI.Xaml.Visibility.Collapsed,
                IsHitTestVisible = false
            };
            var swatch = new Microsoft.UI.Xaml.Controls.Border
            {
                Width = 24,
                Height = 24,
                CornerRadius = new Microsoft.UI.Xaml.CornerRadius(2),
                Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Services.PhotoDrawingRenderer.Color(preset.Color)),
                BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
                Child = mark
            };
            swatch.Style = (Microsoft.UI.Xaml.Style)Resources["PaintPaletteSquareStyle"];
            var button = new Microsoft.UI.Xaml.Controls.Primitives.ToggleButton
            {
                Width = 28,
                Height = 28,
                MinWidth = 28,
                MinHeight = 28,
                Padding = new Microsoft.UI.Xaml.Thickness(0),
                CornerRadius = new Microsoft.UI.Xaml.CornerRadius(4),
                BorderThickness = new Microsoft.UI.Xaml.Thickness(2),
                Content = swatch,
                HorizontalContentAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center,
                VerticalContentAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center
            };
            // Masking with 0xFFFFFF drops the alpha byte, so a preset stored as 0xFF3366CC is
            // shown as #3366CC.
            var swatchName = $"{preset.Name} · #{preset.Color & 0xFFFFFF:X6}";
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, swatchName);
            Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(button, swatchName);
            // Activation that did not come from a pointer, such as a keyboard press, sends focus
            // back to the canvas or label box. A mouse click leaves focus where it is.
            button.Click += (_, _) => ApplyPaintColor(preset, button.FocusState != Microsoft.UI.Xaml.FocusState.Pointer);
            // Presets fill the grid eight per row, left to right. Those at or after
            // VividStartIndex are pushed down one extra row. For example, the tenth preset (Count
            // 9) lands in row 1, column 1, plus one row if 9 is at least VividStartIndex.
            Microsoft.UI.Xaml.Controls.Grid.SetRow(button, _paletteSquares.Count / 8 + (_paletteSquares.Count >= Models.DrawingPalette.VividStartIndex ? 1 : 0));
            Microsoft.UI.Xaml.Controls.Grid.SetColumn(button, _paletteSquares.Count % 8);
            PaintPalette.Children.Add(button);
            // The list's Count sets the next button's position, so each entry has to be added
            // after its row and column are computed.
            _paletteSquares.Add((button, mark, preset));
        }
        // Sets the initial checked state and label for the current style colour.
        RefreshPaintPalette();
    }

    private void ApplyPaintColor(Models.DrawingColorPreset color, bool returnToCanvas)
    {
        // Does nothing when export is not allowed, so neither the style nor focus changes.
        if (!CanExport) return;
        SetColor(color.Color);
        if (!returnToCanvas) return;
        // With the Text tool, focus goes to the label box in the side pane. With other tools, a
        // narrow sidebar is collapsed before the canvas takes focus.
        if (_tool == Models.DrawingTool.Text)
        {
            DrawingSplit.IsPaneOpen = true;
            LabelText.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
        }
        else
        {
            if (_narrowSidebar) DrawingSplit.IsPaneOpen = false;
            DrawingCanvas.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
        }
    }

    private void RefreshPaintPalette()
    {
        // Runs only in the paint workspace. Every preset whose colour equals the style colour is
        // checked and shows its mark, and all others are cleared.
        if (!_paintWorkspace) return;
        foreach (var (button, mark, color) in _paletteSquares)
        {
            var selected = color.Color == _style.Color;
            button.IsChecked = selected;
            mark.Visibility = selected ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        }
        // The name of the first matching preset is used, or "Custom" when no preset has the
        // current colour.
        var name = Models.DrawingPalette.Colors.FirstOrDefault(color => color.Color == _style.Color)?.Name ?? "Custom";
        PaintSelectedColorLabel.Text = $"{name} · #{_style.Color & 0xFFFFFF:X6}";
    }

    private static bool IsStrokeTool(Models.DrawingTool tool) => tool is Models.DrawingTool.Pen or Models.DrawingTool.Highlighter or Models.DrawingTool.Line or Models.DrawingTool.Arrow;
    private Models.DrawingMark MoveTargetAt(Models.DrawingPoint point)
    {
        // The Select tool can grab any mark, and a stroke tool can grab only stroke marks. Every
        // other tool, and a session that cannot export, gets null.
        if (!CanExport || _tool != Models.DrawingTool.Select && !IsStrokeTool(_tool)) return null;
        // LastOrDefault picks the topmost hit, the one drawn last. The tolerance is 7 screen
        // pixels converted to source units, so at a scale of 0.5 a hit can be up to 14 units away.
        var target = _history.Current.Marks.LastOrDefault(mark => Models.DrawingGeometry.Hit(mark, point, 7 / _scale));
        return target is null || _tool != Models.DrawingTool.Select && !IsStrokeTool(target.Tool) ? null : target;
    }

    private void UpdateStrokeHover(Windows.Foundation.Point position, bool drawOver)
    {
        _hoverPosition = position;
        _drawOverStroke = drawOver;
        RefreshDrawingCursor();
    }

    internal bool HoverStrokeForVerification(Models.DrawingPoint point, bool drawOver = false)
    {
        // Fits the view and forces the hovered state, so the result depends only on the point and
        // drawOver. It returns whether the cursor became the move shape.
        FitView();
        _canvasHovered = true;
        UpdateStrokeHover(Screen(point), drawOver);
        return _drawingCursorShape is Microsoft.UI.Input.InputSystemCursorShape.SizeAll;
    }

    internal void CancelGestureForVerification()
    {
        CancelGesture();
        DrawingCanvas.Invalidate();
    }

    internal Models.DrawingBrushTip BrushTipForVerification => _brushTip;
    /// <summary>
    /// True only while a brush tip is recorded and the installed cursor is a custom one rather than
    /// a system cursor.
    /// </summary>
    internal bool BrushCursorActiveForVerification => _brushTip is not null && _drawingCursor is not null && _drawingCursor is not Microsoft.UI.Input.InputSystemCursor;
    internal void ShowBrushTipForVerification() => SetBrushCursor();

    private void SetDrawingCursor(Microsoft.UI.Input.InputSystemCursorShape? shape)
    {
        // Skips the work when the shape is unchanged and no brush tip is active. A brush tip
        // forces a rebuild even if the shape matches.
        if (shape == _drawingCursorShape && _brushTip is null) return;
        // ProtectedCursor is cleared before the old cursor is disposed, so the element never holds
        // a disposed cursor. A null shape leaves no custom cursor set at all.
        ProtectedCursor = null;
        _drawingCursor?.Dispose();
        _drawingCursor = null;
        _drawingCursorShape = shape;
        _brushTip = null;
        if (shape is { } current) ProtectedCursor = _drawingCursor = Microsoft.UI.Input.InputSystemCursor.Create(current);
    }

    private void SetBrushCursor()
    {
        // Select mode, panning, export being unavailable, or an earlier failure to create a brush
        // cursor all fall back to the arrow.
        if (!CanExport || _tool == Models.DrawingTool.Select || _panning || _brushCursorUnavailable)
        {
            SetDrawingCursor(Microsoft.UI.Input.InputSystemCursorShape.Arrow);
            return;
        }
        // The tip diameter depends on the tool, style, view scale and display rasterization scale,
        // which is 1 when there is no XamlRoot. An unchanged diameter and colour skips the
        // rebuild.
        var diameter = Models.DrawingBrushTip.PixelDiameter(_tool, _style, _scale, XamlRoot?.RasterizationScale ?? 1);
        if (_brushTip is { } current && current.Diameter == diameter && current.Color == _style.Color) return;
        Microsoft.UI.Input.InputCursor replacement = null;
        try
        {
            var tip = Models.DrawingBrushTip.Create(diameter, _style.Color);
            replacement = Services.DrawingBrushCursor.Create(tip);
            ProtectedCursor = null;
            var previous = _drawingCursor;
            ProtectedCursor = replacement;
            _drawingCursor = replacement;
            // Clearing replacement hands ownership to _drawingCursor. The finally block then
            // disposes only a cursor that was created but never installed, and the previous cursor
            // is disposed only after the new one is in place.
            replacement = null;
            _drawingCursorShape = null;
            _brushTip = tip;
            previous?.Dispose();
        }
        catch (System.Runtime.InteropServices.ExternalException)
        {
            // The flag makes every later call go straight to the arrow, instead of retrying cursor
            // creation on each refresh.
            _brushCursorUnavailable = true;
            SetDrawingCursor(Microsoft.UI.Input.InputSystemCursorShape.Arrow);
        }
        finally
        {
            replacement?.Dispose();
        }
    }

    private void RefreshDrawingCursor()
    {
        // Panning, or dragging a whole mark (_handle below zero), shows the move cursor regardless
        // of hover position.
        if (_panning || (_dragOriginal is not null && _handle < 0))
        {
            SetDrawingCursor(Microsoft.UI.Input.InputSystemCursorShape.SizeAll);
            return;
        }
        // Both hover checks test the on-screen crop box, which spans from the origin to origin
        // plus crop size times scale. With origin (100, 50), a crop of 800x600 and scale 0.5, the
        // box runs x 100–500 and y 50–350. Draw-over preview takes priority and turns off the grab
        // check.
        var showsPenPreview = _drawOverStroke && _tool != Models.DrawingTool.Select && _hoverPosition is { } previewPosition
            && previewPosition.X >= _originX && previewPosition.Y >= _originY
            && previewPosition.X <= _originX + _crop.Width * _scale && previewPosition.Y <= _originY + _crop.Height * _scale;
        var showsGrab = !showsPenPreview && _hoverPosition is { } position
            && position.X >= _originX && position.Y >= _originY
            && position.X <= _originX + _crop.Width * _scale && position.Y <= _originY + _crop.Height * _scale
            && MoveTargetAt(Source(position)) is not null;
        // With the pointer neither over the canvas nor pressed, the custom cursor is removed. The
        // grab cursor appears only when no pointer is down and no draft is in progress.
        var showsCursor = _canvasHovered || _pointer is not null;
        if (!showsCursor)
        {
            SetDrawingCursor(null);
        }
        else if (_pointer is null && _draft is null && showsGrab)
        {
            SetDrawingCursor(Microsoft.UI.Input.InputSystemCursorShape.SizeAll);
        }
        else if (_tool == Models.DrawingTool.Select || !CanExport)
        {
            SetDrawingCursor(Microsoft.UI.Input.InputSystemCursorShape.Arrow);
        }
        else
        {
            SetBrushCursor();
        }
    }

    /// <summary>
    /// Replacing is possible only outside the paint workspace, with a source photo loaded whose
    /// path the save service accepts.
    /// </summary>
    private bool CanReplaceOriginal => !_paintWorkspace && _source is not null
        && Services.PhotoDrawingService.CanSaveOriginal(_source.Path);

    /// <summary>
    /// Save is enabled only when the original can be replaced, and the message text switches to
    /// match. Cancel is the default button.
    /// </summary>
    internal Microsoft.UI.Xaml.Controls.ContentDialog CreateDoneDialog() => new()
    {
        XamlRoot = XamlRoot,
        Title = "Finish drawing",
        Content = CanReplaceOriginal
            ? $"Save replaces “{_source.Name}” with this drawing and keeps an original backup alongside the file.\n\nSave a Copy creates a new PNG and leaves the original unchanged. Cancel returns to your drawing."
            : "This format cannot be replaced in Draw. Save a Copy creates a new PNG and leaves the original unchanged. Cancel returns to your drawing.",
        PrimaryButtonText = "Save",
        IsPrimaryButtonEnabled = CanReplaceOriginal,
        SecondaryButtonText = "Save a Copy…",
        CloseButtonText = "Cancel",
        DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Close
    };

    private async System.Threading.Tasks.Task<bool> SaveOriginalAsync()
    {
        // Returns false without changing any state when replacing is not possible or any required
        // piece of editor state is missing.
        if (!CanExport || !CanReplaceOriginal || _source is null || _history is null || _stamp is null || _lifetime is null)
            return false;
        // The history snapshot and session are captured before the await, so the saved content and
        // the later staleness check refer to the moment Save started.
        var snapshot = _history.Current;
        var session = _session;
        _busy = true;
        CancelGesture();
        UpdateCommands();

        try
        {
            Notice("Saving changes and keeping an original backup…", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
            var saved = await Services.PhotoDrawingService.SaveOriginalAsync(_source, _crop, snapshot, _stamp, _lifetime.Token);
            // The snapshot is recorded as saved, and OriginalSaved is raised, only if the editor
            // is still active in the same session. The method returns true even when that session
            // has ended.
            if (IsActive && session == _session)
            {
                _saved = snapshot;
                OriginalSaved?.Invoke(saved);
            }
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns false without showing a notice.
            return false;
        }
        catch (Exception error)
        {
            // When SYVODOR_DRAWING_CHECK_DIR holds a fully qualified path, the exception text is
            // appended to drawing-save-errors.txt in that directory. Relative or blank values are
            // ignored.
            var diagnosticDirectory = Environment.GetEnvironmentVariable("SYVODOR_DRAWING_CHECK_DIR");
            if (!string.IsNullOrWhiteSpace(diagnosticDirectory) && System.IO.Path.IsPathFullyQualified(diagnosticDirectory))
                System.IO.File.AppendAllText(System.IO.Path.Combine(diagnosticDirectory, "drawing-save-errors.txt"),
                    error + Environment.NewLine);
            // An IOException whose message starts with "The original photo changed" is shown as it
            // is. Every other failure shows a generic message that points to Save a Copy.
            if (IsActive && session == _session)
                Notice(error is System.IO.IOException && error.Message.StartsWith("The original photo changed")
                    ? error.Message
                    : "Could not replace this file. Your drawing is still here. Try Save a Copy instead.", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
            return false;
        }
        finally
        {
            // _busy is cleared only for the same live session. If the session changed, the flag is
            // left as it is.
            if (IsActive && session == _session)
            {
                _busy = false;
                UpdateCommands();
            }
        }
    }

    internal int ReadyStyleCountForVerification => _styleCards.Count;
    /// <summary>
    /// Handles count as visible in Select mode when there is either a draft or a selected mark.
    /// </summary>
    internal bool SelectionHandlesVisibleForVerification => _tool == Models.DrawingTool.Select && (_draft ?? Selected) is not null;
    internal Models.DrawingStyle CurrentStyleForVerification => _style;
    internal int QuickStylePreviewVersionForVerification => _previewRevision;
    internal void ApplyQuickStyleForVerification(int index) => ApplyQuickStyle(Models.PhotoDrawingPresets.Colors[index]);
    internal void OpenDrawingToolsForVerification()
    {
        DrawingSplit.IsPaneOpen = true;
        UpdateLayout();
    }

    /// <summary>
    /// In Select mode, previews use the selected mark's tool, or the last drawing tool when nothing
    /// is selected.
    /// </summary>
    private Models.DrawingTool PreviewTool => _tool == Models.DrawingTool.Select ? Selected?.Tool ?? _lastDrawingTool : _tool;

    private void BuildQuickStyles()
    {
        foreach (var preset in Models.PhotoDrawingPresets.Colors)
        {
            var canvas = new Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl { Width = 48, Height = 34, IsHitTestVisible = false, IsTabStop = false };
            // The preview is rebuilt on each Draw from the current style, PreviewTool and this
            // preset's colour. Invalidating a card therefore shows later tool or style changes.
            canvas.Draw += (sender, args) => Services.PhotoDrawingRenderer.Draw(
                args.DrawingSession, Models.PhotoDrawingPresets.CreatePreview(PreviewTool, _style with { Color = preset.Color }, 48, 34));
            var frame = new Microsoft.UI.Xaml.Controls.Border { CornerRadius = new Microsoft.UI.Xaml.CornerRadius(4), Child = canvas };
            // White and Yellow get one backing colour, and Ink and Pure blue another, so their
            // previews stand out from the card.
            if (preset.Name is "White" or "Yellow" or "Ink" or "Pure blue")
                frame.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Services.PhotoDrawingRenderer.Color(preset.Name is "White" or "Yellow" ? 0xFF354957 : 0xFFF4F8FB));
            var content = new Microsoft.UI.Xaml.Controls.StackPanel { Spacing = 3, HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center };
            content.Children.Add(frame);
            content.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = preset.Name, FontSize = 11, HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center });
            var button = new Microsoft.UI.Xaml.Controls.Primitives.ToggleButton { Content = content, Padding = new Microsoft.UI.Xaml.Thickness(4, 5, 4, 5), HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch, HorizontalContentAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center, MinHeight = 65 };
            // Cards fill a four-column grid, left to right. For example, the sixth preset (Count
            // 5) goes to row 1, column 1.
            Microsoft.UI.Xaml.Controls.Grid.SetRow(button, _styleCards.Count / 4);
            Microsoft.UI.Xaml.Controls.Grid.SetColumn(button, _styleCards.Count % 4);
            button.Click += (_, _) => ApplyQuickStyle(preset);
            QuickStyles.Children.Add(button);
            _styleCards.Add((button, canvas, preset));
        }
    }
}

/*
 * A focusable divider control that re-raises the drag events of a templated Thumb named PART_Thumb
 * as its own events, with the divider as sender. The thumb is wired only in OnApplyTemplate, so a
 * template without that Thumb raises no drag events. While loaded, it shows a resize cursor chosen
 * by Vertical, and Escape cancels a drag in progress.
 */
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using Windows.System;

namespace SyvoDor.Controls;


public sealed class EditorDivider : global::Microsoft.UI.Xaml.Controls.Control
{
    Microsoft.UI.Input.InputCursor _cursor;

    Thumb _thumb;

    public bool Vertical { get; set; }

    protected override AutomationPeer OnCreateAutomationPeer() => new FrameworkElementAutomationPeer(this);


    public event DragStartedEventHandler DragStarted;
    public event DragDeltaEventHandler DragDelta;
    public event DragCompletedEventHandler DragCompleted;
    public EditorDivider()
    {
        IsTabStop = true;
        UseSystemFocusVisuals = true;
        Loaded += OnLoaded;
        Unloaded += (_, _) =>
        {
            // The cursor is detached before it is disposed, so the control no longer points at a
            // disposed cursor.
            ProtectedCursor = null;
            _cursor?.Dispose();
            _cursor = null;
        };
    }

    protected override void OnApplyTemplate()
    {
        // Unhooks the previous thumb so a reapplied template does not leave the old thumb raising
        // events.
        if (_thumb != null)
        {
            _thumb.DragStarted -= Started;
            _thumb.DragDelta -= Moved;
            _thumb.DragCompleted -= Completed;
        }
        base.OnApplyTemplate();
        _thumb = GetTemplateChild("PART_Thumb") as Thumb;
        if (_thumb != null)
        {
            _thumb.DragStarted += Started;
            _thumb.DragDelta += Moved;
            _thumb.DragCompleted += Completed;
        }
    }

    void Started(object sender, DragStartedEventArgs args)
    {
        // Taking focus lets Escape reach OnKeyDown while dragging.
        Focus(FocusState.Pointer);
        DragStarted?.Invoke(this, args);
    }

    void Moved(object sender, DragDeltaEventArgs args)
    {
        DragDelta?.Invoke(this, args);
    }
    void Completed(object sender, DragCompletedEventArgs args)
    {
        DragCompleted?.Invoke(this, args);
    }

    protected override void OnKeyDown(KeyRoutedEventArgs args)
    {
        if (args.Key == VirtualKey.Escape)
        {
            if (_thumb?.IsDragging == true)

            {
                _thumb.CancelDrag();
                // Marked handled only when a drag was actually cancelled.
                args.Handled = true;
            }
        }
        base.OnKeyDown(args);
    }

    /// <summary>
    /// Vertical is read only here, so a later change takes effect at the next Loaded; true gives a
    /// west-east cursor.
    /// </summary>
    void OnLoaded(object sender, RoutedEventArgs args) => ProtectedCursor = _cursor = InputSystemCursor.Create(Vertical ? InputSystemCursorShape.SizeWestEast : InputSystemCursorShape.SizeNorthSouth);



}

// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls. Like Win2D's control it raises CreateResources once it is first loaded, then Draw,
// and Draw again shortly after each Invalidate; its drawing session draws nothing.
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.UI.Xaml;

public sealed partial class CanvasControl : UserControl, ICanvasResourceCreator
{
    private CanvasDevice? _device;
    private bool _resourcesCreated, _drawQueued;

    public CanvasControl()
    {
        // Win2D's surface covers the control and takes pointer input even where nothing is drawn;
        // a transparent panel stands for it.
        Content = new Grid { Background = new SolidColorBrush(Colors.Transparent) };
        Loaded += (_, _) =>
        {
            // The stand-in's device is never lost, so resources are created once, not at every load.
            if (!_resourcesCreated)
            {
                _resourcesCreated = true;
                CreateResources?.Invoke(this, new CanvasCreateResourcesEventArgs());
            }
            Invalidate();
        };
    }

    public event TypedEventHandler<CanvasControl, CanvasDrawEventArgs>? Draw;
    public event TypedEventHandler<CanvasControl, CanvasCreateResourcesEventArgs>? CreateResources;

    public CanvasDevice Device => _device ??= new CanvasDevice();

    /// <summary>
    /// Asks for a redraw: Draw follows on the UI thread, once for any number of calls before it.
    /// Before the control is loaded there is nothing to draw on; loading draws it.
    /// </summary>
    public void Invalidate()
    {
        if (!_resourcesCreated || _drawQueued || !IsLoaded) return;
        _drawQueued = DispatcherQueue.TryEnqueue(() =>
        {
            _drawQueued = false;
            using var session = new CanvasDrawingSession(Device);
            Draw?.Invoke(this, new CanvasDrawEventArgs(session));
        });
    }

    /// <summary>Lets go of the device and the handlers, as Win2D does when the control is torn down.</summary>
    public void RemoveFromVisualTree()
    {
        _device?.Dispose();
        _device = null;
        Draw = null;
        CreateResources = null;
    }
}

public sealed class CanvasDrawEventArgs(CanvasDrawingSession drawingSession)
{
    public CanvasDrawingSession DrawingSession { get; } = drawingSession;
}

// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls. The control never raises Draw or CreateResources by itself, as nothing is
// rendered; it is a plain UserControl with Win2D's surface.
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.UI.Xaml;

public sealed partial class CanvasControl : UserControl, ICanvasResourceCreator
{
    private CanvasDevice? _device;

    // Nothing raises these: the stand-in renders no frames and creates no device resources.
#pragma warning disable CS0414
    public event TypedEventHandler<CanvasControl, CanvasDrawEventArgs>? Draw;
    public event TypedEventHandler<CanvasControl, CanvasCreateResourcesEventArgs>? CreateResources;
#pragma warning restore CS0414

    public CanvasDevice Device => _device ??= new CanvasDevice();

    /// <summary>Asks for a redraw; with nothing rendered there is no frame to schedule.</summary>
    public void Invalidate() { }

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

// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls.
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.UI;

public sealed class CanvasCreateResourcesEventArgs
{
    internal CanvasCreateResourcesEventArgs() { }

    /// <summary>
    /// Win2D holds Draw back until the tracked loading work completes. The stand-in's Draw draws
    /// nothing, so there is no frame to hold back.
    /// </summary>
    public void TrackAsyncAction(IAsyncAction action) { }
}

// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls.
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.UI;

public sealed class CanvasCreateResourcesEventArgs
{
    internal CanvasCreateResourcesEventArgs() { }

    /// <summary>The loading work the control waits for before its first Draw.</summary>
    internal IAsyncAction? TrackedAction { get; private set; }

    public void TrackAsyncAction(IAsyncAction action) => TrackedAction = action;
}

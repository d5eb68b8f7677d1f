// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls. Formats keep what they are given; no text is laid out, measured or drawn.
namespace Microsoft.Graphics.Canvas.Text;

public enum CanvasWordWrapping
{
    Wrap = 0,
}

public sealed class CanvasTextFormat : IDisposable
{
    // Defaults as in Win2D.
    public string FontFamily { get; set; } = "Segoe UI";
    public float FontSize { get; set; } = 20;
    public CanvasWordWrapping WordWrapping { get; set; } = CanvasWordWrapping.Wrap;

    public void Dispose() { }
}

public sealed class CanvasTextLayout : IDisposable
{
    public CanvasTextLayout(ICanvasResourceCreator resourceCreator, string textString,
        CanvasTextFormat textFormat, float requestedWidth, float requestedHeight) { }

    public void Dispose() { }
}

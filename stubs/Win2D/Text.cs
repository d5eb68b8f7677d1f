// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls. Formats and layouts keep what they are given; no text is measured or drawn.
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

public sealed class CanvasTextLayout(ICanvasResourceCreator resourceCreator, string textString,
    CanvasTextFormat textFormat, float requestedWidth, float requestedHeight) : IDisposable
{
    internal CanvasDevice Device { get; } = resourceCreator.Device;
    internal string Text { get; } = textString;
    internal CanvasTextFormat Format { get; } = textFormat;
    internal float RequestedWidth { get; } = requestedWidth;
    internal float RequestedHeight { get; } = requestedHeight;

    public void Dispose() { }
}

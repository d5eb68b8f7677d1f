// Stand-in for Win2D (Microsoft.Graphics.Canvas), which no registry here serves: only the members
// the app calls. Nothing is rendered; draw calls do nothing, and objects keep the values callers
// read back.
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.UI;

namespace Microsoft.Graphics.Canvas;

/// <summary>Anything a Win2D resource can be created on: a device, a session or a control.</summary>
public interface ICanvasResourceCreator
{
    CanvasDevice Device { get; }
}

public enum CanvasAlphaMode
{
    Premultiplied = 0,
}

public enum CanvasBitmapFileFormat
{
    Png = 2,
}

public sealed class CanvasDevice : ICanvasResourceCreator, IDisposable
{
    // Win2D picks its software renderer here; the stand-in renders with neither.
    public CanvasDevice(bool forceSoftwareRenderer = false) { }

    // 16384 is the texture limit Direct3D feature level 11 guarantees, which is what Win2D reports
    // on the hardware it runs on; callers compare image sizes against it before allocating.
    public int MaximumBitmapSizeInPixels => 16384;

    CanvasDevice ICanvasResourceCreator.Device => this;

    public void Dispose() { }
}

public class CanvasBitmap : IDisposable
{
    private protected CanvasBitmap(CanvasDevice device, uint width, uint height)
    {
        Device = device;
        SizeInPixels = new BitmapSize { Width = width, Height = height };
    }

    internal CanvasDevice Device { get; }

    public BitmapSize SizeInPixels { get; }

    public static CanvasBitmap CreateFromBytes(ICanvasResourceCreator resourceCreator, byte[] bytes,
        int widthInPixels, int heightInPixels, DirectXPixelFormat format) =>
        CreateFromBytes(resourceCreator, bytes, widthInPixels, heightInPixels, format, 96, CanvasAlphaMode.Premultiplied);

    public static CanvasBitmap CreateFromBytes(ICanvasResourceCreator resourceCreator, byte[] bytes,
        int widthInPixels, int heightInPixels, DirectXPixelFormat format, float dpi, CanvasAlphaMode alpha)
    {
        ArgumentNullException.ThrowIfNull(resourceCreator);
        ArgumentNullException.ThrowIfNull(bytes);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(widthInPixels);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(heightInPixels);
        // Win2D refuses a buffer too small for the pixels it is told about; the app only passes
        // 4-byte BGRA, so that is the size checked here.
        if (bytes.LongLength < (long)widthInPixels * heightInPixels * 4)
            throw new ArgumentException("The byte array is smaller than the bitmap it describes.", nameof(bytes));
        return new CanvasBitmap(resourceCreator.Device, (uint)widthInPixels, (uint)heightInPixels);
    }

    /// <summary>
    /// Fails: the stand-in draws no pixels, so it has no image to encode, and writing an empty or
    /// made-up file would pass for a real export.
    /// </summary>
    public IAsyncAction SaveAsync(IRandomAccessStream stream, CanvasBitmapFileFormat fileFormat) =>
        Task.FromException(new NotSupportedException("The Win2D stand-in renders nothing, so there is no image to save."))
            .AsAsyncAction();

    public void Dispose() { }
}

public sealed class CanvasRenderTarget(ICanvasResourceCreator resourceCreator, float width, float height, float dpi)
    : CanvasBitmap(resourceCreator.Device, Pixels(width, dpi), Pixels(height, dpi))
{
    // Sizes are in device-independent pixels; Win2D turns them into pixels at the given dpi.
    private static uint Pixels(float dips, float dpi) => (uint)Math.Round(dips * dpi / 96);

    public CanvasDrawingSession CreateDrawingSession() => new(Device);
}

/// <summary>Takes every draw call and draws nothing; only the transform is kept.</summary>
public sealed class CanvasDrawingSession : ICanvasResourceCreator, IDisposable
{
    internal CanvasDrawingSession(CanvasDevice device) => Device = device;

    public CanvasDevice Device { get; }

    public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;

    public CanvasActiveLayer CreateLayer(float opacity) => new();
    public CanvasActiveLayer CreateLayer(float opacity, Rect clipRectangle) => new();

    public void Clear(Color color) { }
    public void DrawImage(CanvasBitmap image) { }
    public void DrawLine(Vector2 point0, Vector2 point1, Color color, float strokeWidth, Geometry.CanvasStrokeStyle? strokeStyle) { }
    public void DrawCircle(Vector2 centerPoint, float radius, Color color, float strokeWidth) { }
    public void FillCircle(Vector2 centerPoint, float radius, Color color) { }
    public void DrawEllipse(Vector2 centerPoint, float radiusX, float radiusY, Color color, float strokeWidth, Geometry.CanvasStrokeStyle? strokeStyle) { }
    public void FillEllipse(Vector2 centerPoint, float radiusX, float radiusY, Color color) { }
    public void DrawRoundedRectangle(Rect rect, float radiusX, float radiusY, Color color, float strokeWidth, Geometry.CanvasStrokeStyle? strokeStyle) { }
    public void FillRoundedRectangle(Rect rect, float radiusX, float radiusY, Color color) { }
    public void DrawGeometry(Geometry.CanvasGeometry geometry, Color color, float strokeWidth, Geometry.CanvasStrokeStyle? strokeStyle) { }
    public void FillGeometry(Geometry.CanvasGeometry geometry, Color color) { }
    public void DrawText(string text, Rect layoutRectangle, Color color, Text.CanvasTextFormat format) { }

    public void Dispose() { }
}

/// <summary>An opacity or clip group; disposing it ends the group.</summary>
public sealed class CanvasActiveLayer : IDisposable
{
    internal CanvasActiveLayer() { }

    public void Dispose() { }
}

using SyvoDor.Models;
using SyvoDor.Services;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>
/// The pixel rules under the viewer's platform layout export (PlatformLayoutService.RenderCanvas)
/// and the screenshot capture crop (ScreenshotCapture.Crop).
/// </summary>
public sealed class ViewerCropTests
{
    /// <summary>BGRA pixels of a width × height image, each pixel (b, g, r, a) from color(x, y).</summary>
    private static byte[] Image(int width, int height, Func<int, int, (byte B, byte G, byte R, byte A)> color)
    {
        var pixels = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                var (b, g, r, a) = color(x, y);
                pixels[(y * width + x) * 4] = b;
                pixels[(y * width + x) * 4 + 1] = g;
                pixels[(y * width + x) * 4 + 2] = r;
                pixels[(y * width + x) * 4 + 3] = a;
            }
        return pixels;
    }

    private static byte[] Pixel(byte[] pixels, int width, int x, int y) => pixels[((y * width + x) * 4)..((y * width + x) * 4 + 4)];

    [Fact]
    public void Layout_canvas_places_the_photo_on_its_background_colour()
    {
        var source = Image(4, 2, (x, y) => ((byte)(x * 10), (byte)(y * 10), 200, 255));
        // Scale 1 with the photo 2 px in from the left of a 6 × 2 canvas: pixel centres line up,
        // so each covered canvas pixel is exactly one source pixel.
        var layout = new PlatformComposition(6, 2, 4, 2, 1, 2, 0, 0x336699);
        var canvas = PlatformLayoutService.RenderCanvas(source, layout);

        Assert.Equal(6 * 2 * 4, canvas.Length);
        Assert.Equal(new byte[] { 0x99, 0x66, 0x33, 255 }, Pixel(canvas, 6, 0, 0));
        Assert.Equal(new byte[] { 0x99, 0x66, 0x33, 255 }, Pixel(canvas, 6, 1, 1));
        Assert.Equal(new byte[] { 0, 0, 200, 255 }, Pixel(canvas, 6, 2, 0));
        Assert.Equal(new byte[] { 30, 10, 200, 255 }, Pixel(canvas, 6, 5, 1));
    }

    [Fact]
    public void Layout_canvas_is_opaque_with_transparent_photo_pixels_showing_the_background()
    {
        // Left half fully transparent red, right half opaque blue, on a white canvas.
        var source = Image(2, 1, (x, _) => x == 0 ? ((byte)0, (byte)0, (byte)255, (byte)0) : ((byte)255, (byte)0, (byte)0, (byte)255));
        var canvas = PlatformLayoutService.RenderCanvas(source, new PlatformComposition(2, 1, 2, 1, 1, 0, 0, 0xFFFFFF));

        Assert.Equal(new byte[] { 255, 255, 255, 255 }, Pixel(canvas, 2, 0, 0));
        Assert.Equal(new byte[] { 255, 0, 0, 255 }, Pixel(canvas, 2, 1, 0));
    }

    [Fact]
    public void Layout_canvas_blends_neighbouring_pixels_when_scaling()
    {
        // A 2 × 1 black-and-white photo drawn at twice its size: canvas pixel 1 samples source x
        // 0.75, a quarter of the way from black to white, and rounds 63.75 to 64.
        var source = Image(2, 1, (x, _) => x == 0 ? ((byte)0, (byte)0, (byte)0, (byte)255) : ((byte)255, (byte)255, (byte)255, (byte)255));
        var canvas = PlatformLayoutService.RenderCanvas(source, new PlatformComposition(4, 2, 2, 1, 2, 0, 0));

        Assert.Equal(new byte[] { 0, 0, 0, 255 }, Pixel(canvas, 4, 0, 0));
        Assert.Equal(new byte[] { 64, 64, 64, 255 }, Pixel(canvas, 4, 1, 1));
        Assert.Equal(new byte[] { 191, 191, 191, 255 }, Pixel(canvas, 4, 2, 0));
        Assert.Equal(new byte[] { 255, 255, 255, 255 }, Pixel(canvas, 4, 3, 1));
    }

    [Fact]
    public void Layout_canvas_refuses_pixels_of_another_size_or_a_layout_off_the_canvas()
    {
        var layout = new PlatformComposition(4, 4, 2, 2, 1, 0, 0);
        Assert.Throws<ArgumentException>(() => PlatformLayoutService.RenderCanvas(new byte[3 * 2 * 4], layout));
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            PlatformLayoutService.RenderCanvas(new byte[2 * 2 * 4], layout with { X = 4 }));
        using var cancelled = new CancellationTokenSource();
        cancelled.Cancel();
        Assert.Throws<OperationCanceledException>(() =>
            PlatformLayoutService.RenderCanvas(new byte[2 * 2 * 4], layout, cancelled.Token));
    }

    [Fact]
    public void Capture_crop_copies_the_selected_rows_and_refuses_a_selection_outside_the_frame()
    {
        var frame = new ScreenshotFrame(-1920, 0, 4, 3,
            Image(4, 3, (x, y) => ((byte)x, (byte)y, 0, 255)));

        var cropped = ScreenshotCapture.Crop(frame, new CaptureRegion(1, 1, 2, 2));
        Assert.Equal(2 * 2 * 4, cropped.Length);
        Assert.Equal(new byte[] { 1, 1, 0, 255 }, Pixel(cropped, 2, 0, 0));
        Assert.Equal(new byte[] { 2, 2, 0, 255 }, Pixel(cropped, 2, 1, 1));

        Assert.Throws<ArgumentException>(() => ScreenshotCapture.Crop(frame, new CaptureRegion(3, 0, 2, 1)));
        Assert.Throws<ArgumentException>(() => ScreenshotCapture.Crop(frame, new CaptureRegion(-1, 0, 1, 1)));
        Assert.Throws<ArgumentException>(() => ScreenshotCapture.Crop(frame, new CaptureRegion(0, 0, 0, 1)));
        Assert.Throws<ArgumentException>(() =>
            ScreenshotCapture.Crop(frame with { Pixels = new byte[4] }, new CaptureRegion(0, 0, 1, 1)));
    }
}

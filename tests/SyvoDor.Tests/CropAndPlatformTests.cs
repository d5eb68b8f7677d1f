/*
 * Checks the crop and platform-layout models through their static helpers and records, comparing
 * exact outputs for chosen inputs. The crop tests run one 200 by 100 region at (100, 100) on a
 * 1000 by 800 image through hit testing, moving, resizing and aspect fitting. The composition
 * tests fit and fill a 4000 by 3000 source onto a 2560 by 1440 canvas, then pan, zoom and map
 * pixels. Only the recipe test touches disk, saving and reloading under a temporary folder that
 * each instance creates and Dispose deletes.
 */
using SyvoDor.Models;
using SyvoDor.Services;
using Xunit;

namespace SyvoDor.Tests;

/// <summary>Crop regions and the crop gestures; platform presets, compositions and stored recipes.</summary>
public sealed class CropAndPlatformTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets its own fresh folder.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("syvodor-layout-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void Crop_region_stays_inside_the_image_with_at_least_one_pixel()
    {
        // A zero-width image can't hold the one-pixel minimum, so Full throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => PhotoCropRegion.Full(0, 10));
        Assert.True(new PhotoCropRegion(0, 0, 100, 50).IsValidFor(100, 50));
        // X 1 with width 100 ends at 101, one past the 100-pixel image.
        Assert.False(new PhotoCropRegion(1, 0, 100, 50).IsValidFor(100, 50));
        Assert.False(new PhotoCropRegion(0, 0, 0, 50).IsValidFor(100, 50));
        // X 120 is pulled back to 99 so one column remains, the width 30 shrinks to that 1 column,
        // Y -5 rises to 0 and height 10 stays.
        Assert.Equal(new PhotoCropRegion(99, 0, 1, 10), new PhotoCropRegion(120, -5, 30, 10).Clamp(100, 50));
        // When no region can fit, Clamp returns the default region instead of throwing.
        Assert.Equal(default, new PhotoCropRegion(0, 0, 10, 10).Clamp(0, 50));
    }

    [Fact]
    public void Crop_hit_test_names_one_control_per_point()
    {
        var region = new PhotoCropRegion(100, 100, 200, 100);
        // The last argument, 8, is the grab distance: points 4 or 5 outside an edge below still
        // pick that edge.
        PhotoCropHandle Hit(double x, double y) => PhotoCropInteraction.HitTest(region, 1000, 800, x, y, 8);
        // (103, 96) is within reach of both the top and the left edge, so the corner wins over
        // either side.
        Assert.Equal(PhotoCropHandle.TopLeft, Hit(103, 96));
        Assert.Equal(PhotoCropHandle.BottomRight, Hit(300, 200));
        Assert.Equal(PhotoCropHandle.Left, Hit(95, 150));
        Assert.Equal(PhotoCropHandle.Bottom, Hit(200, 205));
        Assert.Equal(PhotoCropHandle.Move, Hit(200, 150));
        // On the image but away from the region starts a new selection; off the image, at x 1200,
        // hits nothing.
        Assert.Equal(PhotoCropHandle.NewSelection, Hit(600, 600));
        Assert.Equal(PhotoCropHandle.None, Hit(1200, 600));
        Assert.Equal(PhotoCropHandle.None, PhotoCropInteraction.HitTest(region, 1000, 800, double.NaN, 1, 8));
    }

    [Fact]
    public void Crop_drag_moves_resizes_and_reselects_within_the_image()
    {
        // Moving by (900, -500) would reach (1000, -400); it stops at X 800, the width 1000 minus
        // 200, and Y 0, keeping 200 by 100.
        var start = new PhotoCropRegion(100, 100, 200, 100);
        // A move stops at the border without shrinking; an edge never passes the opposite one.
        Assert.Equal(new PhotoCropRegion(800, 0, 200, 100), PhotoCropInteraction.Move(start, 900, -500, 1000, 800));
        // The left edge dragged 800 to the right would pass the right edge at 300, so it stops one
        // pixel short: X 299, width 1.
        Assert.Equal(new PhotoCropRegion(299, 100, 1, 100),
            PhotoCropInteraction.Drag(start, PhotoCropHandle.Left, 100, 0, 900, 0, 1000, 800));
        // The corner dragged from (0, 0) to (50, 50) grows both sides by 50 and leaves the
        // top-left in place.
        Assert.Equal(new PhotoCropRegion(100, 100, 250, 150),
            PhotoCropInteraction.Drag(start, PhotoCropHandle.BottomRight, 0, 0, 50, 50, 1000, 800));
        // A new selection is normalized whichever way it is dragged, and clamped to the image.
        Assert.Equal(new PhotoCropRegion(40, 20, 960, 30),
            PhotoCropInteraction.Drag(start, PhotoCropHandle.NewSelection, 2000, 50, 40, 20, 1000, 800));
        // Aspect shrinks the longer side about the centre: 400x300 at 1:1 becomes 300x300, X + 50.
        Assert.Equal(new PhotoCropRegion(50, 0, 300, 300),
            PhotoCropInteraction.ApplyAspect(new PhotoCropRegion(0, 0, 400, 300), 1, 1000, 800));
    }

    [Fact]
    public void Platform_presets_fall_back_to_the_first_and_refuse_an_oversized_canvas()
    {
        // The fallback is the very same object as the first entry, not a copy.
        Assert.Same(PlatformPresets.All[0], PlatformPresets.Find("no-such-preset"));
        // Validate refuses a canvas 9000 wide, so the width limit lies below that.
        Assert.Throws<ArgumentOutOfRangeException>(() => (PlatformPresets.All[0] with { Width = 9000 }).Validate());
    }

    [Fact]
    public void Composition_fits_fills_pans_and_zooms_without_losing_the_image()
    {
        // Fill takes the larger ratio, 2560/4000 = 0.64 against 1440/3000 = 0.48, so the 3000 rows
        // become 1920 and overhang 240 at top and bottom.
        var fill = PlatformComposition.Fill(2560, 1440, 4000, 3000);
        Assert.Equal(0.64, fill.Scale, 6);
        Assert.Equal((1440 - 3000 * 0.64) / 2, fill.Y, 6);
        // Fit takes the smaller ratio, 0.48: the width becomes 1920 and is centred at X 320.
        var fit = PlatformComposition.Fit(2560, 1440, 4000, 3000);
        Assert.Equal(0.48, fit.Scale, 6);
        Assert.Equal((2560 - 4000 * 0.48) / 2, fit.X, 6);
        // Panning far away keeps one pixel of the image on the canvas.
        var panned = fit.Pan(1e9, -1e9);
        // Panning stops with one column and one row left on the canvas: X 2559 on a 2560-wide
        // canvas, the bottom edge at Y 1.
        Assert.Equal(2559, panned.X, 6);
        Assert.Equal(1 - panned.RenderedHeight, panned.Y, 6);
        // Zooming keeps the canvas centre on the same source point and clamps the scale.
        var zoomed = fit.ZoomTo(0.96);
        // Doubling the scale from 0.48 doubles the left edge's distance from the centre x 1280:
        // 1280 - 960 × 2 = -640.
        Assert.Equal(1280 - (1280 - fit.X) * 2, zoomed.X, 6);
        // An absurd zoom is held at MaxScale rather than failing.
        Assert.Equal(PlatformComposition.MaxScale, fit.ZoomTo(1e9).Scale);
        // The canvas centre maps back to about the middle of the source.
        Assert.True(fit.TryMapOutputPixel(1280, 720, out var u, out var v));
        Assert.Equal(0.5, u, 2);
        Assert.Equal(0.5, v, 2);
        // X 2560 puts the whole image past the canvas's right edge.
        Assert.Throws<ArgumentOutOfRangeException>(() => (fit with { X = 2560 }).Validate());
        Assert.Throws<ArgumentOutOfRangeException>(() => PlatformComposition.Fill(2560, 1440, 9000, 9000));
    }

    [Fact]
    public async Task Layout_recipe_is_recalled_only_for_the_same_file_version_and_size()
    {
        var recipes = new PlatformLayoutRecipes(_root);
        var source = Path.Combine(_root, "photo.jpg");
        var composition = PlatformComposition.Fit(1500, 500, 4000, 3000).Pan(10, 0);
        var guide = new LayoutGuide(0.1, 0.1, 0.8, 0.8);
        await recipes.SaveAsync(source, "x-header", 1234, 5678, composition, guide);

        var recipe = await recipes.LoadAsync(source, "x-header", 1234, 5678, 4000, 3000);
        Assert.Equal(composition, recipe?.Composition);
        Assert.Equal(guide, recipe?.CustomGuide);
        // Changing either number by one, or the preset id, misses the recipe; so does swapping the
        // size to 3000 by 4000 above.
        Assert.Null(await recipes.LoadAsync(source, "x-header", 1235, 5678));
        Assert.Null(await recipes.LoadAsync(source, "x-header", 1234, 5679));
        Assert.Null(await recipes.LoadAsync(source, "x-header", 1234, 5678, 3000, 4000));
        Assert.Null(await recipes.LoadAsync(source, "linkedin-page", 1234, 5678));
        // A damaged file reads as no recipe rather than failing the editor.
        foreach (var file in Directory.GetFiles(_root, "*.json")) await File.WriteAllTextAsync(file, "{\"SchemaVersion\":");
        // Every saved JSON file has been cut off mid-object, yet loading returns null instead of
        // throwing.
        Assert.Null(await recipes.LoadAsync(source, "x-header", 1234, 5678));
        // A bare file name is refused, unlike the full path built under the root.
        await Assert.ThrowsAsync<ArgumentException>(() => recipes.LoadAsync("photo.jpg", "x-header", 1234, 5678));
    }
}

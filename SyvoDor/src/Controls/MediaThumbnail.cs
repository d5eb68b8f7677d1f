using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Storage.Streams;

namespace SyvoDor.Controls;

/// <summary>
/// One gallery cell's picture: the shell thumbnail of <see cref="Item"/> (ThumbnailService, which
/// also covers videos) at the size the cell needs on screen, with a play mark on videos. Code only,
/// so it has no markup of its own.
/// </summary>
public sealed class MediaThumbnail : UserControl
{
    public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
        nameof(Item), typeof(MediaItem), typeof(MediaThumbnail),
        new PropertyMetadata(null, (sender, _) => ((MediaThumbnail)sender).Reload()));

    private readonly Image _picture = new() { Stretch = Stretch.UniformToFill };
    private readonly FontIcon _videoMark = new()
    {
        Glyph = "\uE768", // Play
        FontSize = 20,
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(6),
        Visibility = Visibility.Collapsed
    };
    private CancellationTokenSource? _loading;
    private uint _loadedSize;

    public MediaThumbnail()
    {
        Content = new Grid { Children = { _picture, _videoMark } };
        // A cell recycled by the gallery keeps no read running for an item it no longer shows.
        Unloaded += (_, _) => Cancel();
        Loaded += (_, _) => Reload();
        // Only a change of the size tier (256/512/1024) reads a new thumbnail.
        SizeChanged += (_, _) => { if (PixelSize() != _loadedSize) Reload(); };
    }

    public MediaItem? Item
    {
        get => (MediaItem?)GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    private uint PixelSize() => GalleryLayoutPolicy.ThumbnailPixels(
        Math.Max(ActualWidth, ActualHeight), XamlRoot?.RasterizationScale ?? 1);

    private void Cancel()
    {
        _loading?.Cancel();
        _loading?.Dispose();
        _loading = null;
    }

    private async void Reload()
    {
        Cancel();
        var item = Item;
        _picture.Source = null;
        _loadedSize = 0;
        _videoMark.Visibility = item?.MediaType == "Video" ? Visibility.Visible : Visibility.Collapsed;
        if (item is null || !IsLoaded) return;

        var cancellation = new CancellationTokenSource();
        _loading = cancellation;
        var size = PixelSize();
        try
        {
            var bytes = await ThumbnailService.Shared.LoadAsync(item, size, cancellation.Token);
            // The item or size may have changed while the shell read the thumbnail.
            if (cancellation.IsCancellationRequested || bytes.Length == 0) return;
            using var stream = new InMemoryRandomAccessStream();
            await stream.WriteAsync(bytes.AsBuffer());
            stream.Seek(0);
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(stream);
            if (cancellation.IsCancellationRequested) return;
            _picture.Source = bitmap;
            _loadedSize = size;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            // A file that gives no thumbnail leaves the cell empty; the gallery goes on.
            InternalDiagnostics.Record("gallery.thumbnail", error, 0);
        }
    }
}

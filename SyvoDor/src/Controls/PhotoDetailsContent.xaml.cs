/*
 * Fills a details panel for one photo or video from three sources: the media item record, an
 * optional remote JSON object, and optional file details. For most fields the file details win,
 * then the item's own fields or metadata, then fixed fallback text. Every call to Present resets
 * all texts and group visibilities, so one control can be reused for another item. Buttons only
 * raise events for a host to handle, and the host should subscribe before calling Present, since
 * the open button's visibility is decided there.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Models; using SyvoDor.Services;
using System.Globalization;
using System.Text.Json;

namespace SyvoDor.Controls;

public sealed partial class PhotoDetailsContent : UserControl
{
    internal event Action? CloseRequested;
    internal event Action? ViewRequested, OpenRequested, FolderRequested;
    public PhotoDetailsContent() => InitializeComponent();
    internal void Present(MediaItem item, JsonElement? remote, string notice, bool viewing, PhotoFileDetails? file = null)
    {
        DetailHeading.Text = item.MediaType == "Video" ? "Video details" : "Photo details";
        // In viewing mode the media is already on screen, so the thumbnail and view button are
        // hidden and the thumbnail's item is cleared.
        DetailThumbnail.Visibility = ViewMediaButton.Visibility = viewing ? Visibility.Collapsed : Visibility.Visible;
        DetailThumbnail.Item = viewing ? null : item;
        DetailName.Text = item.Name;
        // File capture time wins. Otherwise an empty Captured string gives the "unavailable" text,
        // and an unparseable one is shown raw. The modification-time note is only appended when
        // the date comes from Captured.
        DetailDate.Text = file?.Taken is { } taken ? taken.ToLocalTime().ToString("dddd, dd MMMM yyyy · HH:mm") : item.Captured.Length == 0 ? "Capture date unavailable" : (DateTime.TryParse(item.Captured, out var date) ? date.ToString("dddd, dd MMMM yyyy · HH:mm") : item.Captured) + (item.DateSource == "FileMtime" ? "\nFile modification time (capture date unknown)" : "");
        DetailDescription.Text = item.Description.Length > 0 ? item.Description : file?.Title is { Length: > 0 } fileTitle ? fileTitle : "No description available";
        // With no remote object this stays a default JsonElement, and Text returns "" for it, so
        // the skipped-audio check is false.
        var transcript = remote is { ValueKind: JsonValueKind.Object } r && r.TryGetProperty("transcript", out var value) ? value : default;
        var audioSkipped = item.MediaType == "Video" && Text(transcript, "status") == "SKIPPED" && Text(transcript, "failureCode") == "AUDIO_TOO_SHORT";
        DetailAudioStatus.Text = audioSkipped ? "Audio skipped — too short" : "";
        DetailAudioStatus.Visibility = audioSkipped ? Visibility.Visible : Visibility.Collapsed;
        var location = item.Metadata is { ValueKind: JsonValueKind.Object } m && m.TryGetProperty("location", out var loc) ? loc : default;
        // Metadata coordinates take priority. File coordinates are used only when metadata has no
        // latitude, written with up to six decimals in invariant culture, e.g. 48.1234567 becomes
        // "48.123457".
        var coordinates = Text(location, "latitude") is { Length: > 0 } ? Text(location, "latitude") + ", " + Text(location, "longitude") : "";
        if (coordinates.Length == 0 && file?.Latitude is { } lat && file.Longitude is { } lon) coordinates = lat.ToString("0.######", CultureInfo.InvariantCulture) + ", " + lon.ToString("0.######", CultureInfo.InvariantCulture);
        DetailLocation.Text = item.Address.Length > 0 ? item.Address + (coordinates.Length > 0 ? "\n" + coordinates : "") : coordinates.Length > 0 ? coordinates : "No location metadata";
        // File dimensions get group separators (4032 becomes "4,032" in an English culture), while
        // metadata values are shown as stored. The size line needs both width and height.
        var width = file is { Width: > 0 } ? file.Width.ToString("N0") : Text(item.Metadata, "widthPixels");
        var height = file is { Height: > 0 } ? file.Height.ToString("N0") : Text(item.Metadata, "heightPixels");
        var bytes = file?.Size ?? (item.ByteSize is { } size ? (double?)size : null);
        // ".jpg" becomes "JPG". With no extension, MediaType is shown instead.
        var kind = Path.GetExtension(file?.Path ?? item.Path).TrimStart('.').ToUpperInvariant();
        DetailFile.Text = (kind.Length > 0 ? kind : item.MediaType) + (bytes is { } s ? " · " + FormatSize(s) : "") + (width.Length > 0 && height.Length > 0 ? $"\n{width} × {height} px" : "");
        DetailCamera.Text = file?.Camera ?? "";
        CameraGroup.Visibility = DetailCamera.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        DetailKeywords.Text = file?.Keywords ?? "";
        KeywordsGroup.Visibility = DetailKeywords.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        DetailModified.Text = file is null ? "" : file.Modified.ToLocalTime().ToString("dd MMM yyyy · HH:mm");
        ModifiedGroup.Visibility = file is null ? Visibility.Collapsed : Visibility.Visible;
        DetailSource.Text = (item.Source.Length > 0 ? item.Source + "\n" : "") + (file?.Path ?? item.Path);
        IdentityGroup.Visibility = item.Hash.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        DetailIdentity.Text = item.Hash.Length > 0 ? $"Exact SHA-256 · {item.Occurrences:N0} occurrence(s)\n{item.Hash}" : "";
        DetailNotice.Text = notice;
        // The open button appears only when something is subscribed to OpenRequested at the time
        // Present runs.
        OpenOriginalButton.Visibility = OpenRequested is null ? Visibility.Collapsed : Visibility.Visible;
    }
    /// <summary>
    /// Returns "" for a non-object element, a missing property or JSON null. Other values use
    /// ToString, so numbers keep their raw JSON text.
    /// </summary>
    static string Text(JsonElement element, string name) => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null) ? value.ToString() : "";
    /// <summary>
    /// Uses 1024-based thresholds: 1536 gives "1.5 KB" and 3145728 gives "3.0 MB".
    /// </summary>
    static string FormatSize(double size) => size >= 1024 * 1024 ? $"{size / (1024 * 1024):N1} MB" : size >= 1024 ? $"{size / 1024:N1} KB" : $"{size:N0} bytes";
    /// <summary>
    /// Each click only raises its event and does nothing when nobody is subscribed.
    /// </summary>
    void CloseClicked(object s, RoutedEventArgs e) => CloseRequested?.Invoke(); void ViewClicked(object s, RoutedEventArgs e) => ViewRequested?.Invoke(); void OpenClicked(object s, RoutedEventArgs e) => OpenRequested?.Invoke(); void FolderClicked(object s, RoutedEventArgs e) => FolderRequested?.Invoke();
}

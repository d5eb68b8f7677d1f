/*
 * Hosts a banner editor that places one photo on a fixed-size canvas chosen from platform presets,
 * lets the user pan, zoom and recolor the background, and exports the full canvas or remembers the
 * layout. OpenAsync loads the file and a display-sized bitmap. SelectPresetAsync then builds a
 * fresh composition, restores a matching draft or saved recipe, and builds the preview strip. Each
 * edit replaces the immutable composition and calls Render, which draws the main artboard and
 * every thumbnail from it. A session counter and a preset revision counter let awaited work detect
 * that the editor was closed, reopened or edited meanwhile and drop its late result.
 */
using Microsoft.UI.Text;
using Microsoft.Windows.Storage.Pickers;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using SyvoDor.Services;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Core;

namespace SyvoDor.Controls;

public sealed partial class PlatformLayoutEditor : UserControl
{
    /// <summary>
    /// Preview bounds are fractions of the canvas, so (0, 0, 1, 1) is the whole canvas; this view
    /// is always first in the strip and is the fallback selection.
    /// </summary>
    private static readonly SyvoDor.Models.PlatformPreview FullPreview = new("Full upload", new SyvoDor.Models.LayoutGuide(0, 0, 1, 1), false);
    /// <summary>
    /// Source file and its size/modified stamp, both set only after a successful open; exports,
    /// recipes and drafts are keyed on the pair.
    /// </summary>
    private StorageFile? _source;
    private PhotoCropSourceStamp? _stamp;
    /// <summary>
    /// Cancelled and disposed by CloseCore, so every awaited call that took its token stops when
    /// the editor closes or reopens.
    /// </summary>
    private System.Threading.CancellationTokenSource? _lifetime;
    private SyvoDor.Models.PlatformPreset _preset = SyvoDor.Models.PlatformPresets.All[0];
    /// <summary>
    /// Current layout; every edit builds a new value, which lets a drag keep its start value and
    /// lets Render read one consistent state.
    /// </summary>
    private SyvoDor.Models.PlatformComposition? _composition;
    private SyvoDor.Models.LayoutGuide? _guide;
    private SyvoDor.Models.PlatformPreview _selectedPreview = FullPreview;
    /// <summary>
    /// One entry per preview button, kept so Render and SyncPreviewSelection can update thumbnails
    /// and check marks without walking the visual tree.
    /// </summary>
    private readonly List<(ToggleButton Button, Canvas Canvas, Image Image, SyvoDor.Models.PlatformPreview View, SymbolIcon Indicator)> _previews = [];
    private BitmapImage? _bitmap;
    /// <summary>
    /// _session changes on each open and close, and _presetRevision on each edit, so awaited work
    /// that captured an older value knows its result is stale.
    /// </summary>
    private int _session, _presetRevision;
    /// <summary>
    /// Set while SelectPresetAsync may still apply a draft or recipe; while set, CanSwitchMode and
    /// CanExport are false.
    /// </summary>
    private int? _pendingPresetRevision;
    /// <summary>
    /// Last export destination with its preset id, so an export without the picker writes to the
    /// same file only for the same preset.
    /// </summary>
    private (string PresetId, string Path)? _savedExport;
    private readonly Services.PlatformLayoutRecipes _recipes = new(null);
    /// <summary>
    /// _updating keeps change handlers from reacting while code sets control values;
    /// _syncingPreviews does the same for preview toggles; _busy is set during export or remember.
    /// </summary>
    private bool _updating, _syncingPreviews, _busy, _valid = true;
    /// <summary>
    /// _displayScale is screen pixels per canvas pixel on the artboard; _fitScale is the scale at
    /// which the whole source fits inside the canvas, used as 100% zoom.
    /// </summary>
    private double _displayScale, _fitScale;
    /// <summary>
    /// Id of the pointer captured for a drag; a second pointer cannot start another drag while this
    /// is set.
    /// </summary>
    private uint? _pointer;
    /// <summary>
    /// _anchor is the canvas point under the pointer at press time; _dragStart is the composition
    /// then, and moves pan from that snapshot.
    /// </summary>
    private Point _anchor;
    private SyvoDor.Models.PlatformComposition? _dragStart;
    /// <summary>
    /// Last export and remember operations, exposed so callers can await them after a button click.
    /// </summary>
    internal Task Exporting { get; private set; } = Task.CompletedTask;
    internal Task Remembering { get; private set; } = Task.CompletedTask;
    public bool IsActive { get; private set; }
    public bool IsReady { get; private set; }
    /// <summary>
    /// Mode switches and drafts wait until a pending draft or recipe restore has finished.
    /// </summary>
    public bool CanSwitchMode => CanEdit && _pendingPresetRevision is null;
    internal bool CanExport => CanSwitchMode && _valid;
    public event Action? Closed;
    public event Action? FreeCropRequested;
    /// <summary>
    /// The members ending in ForVerification expose state and let a caller replace the destination
    /// picker, the recipe store and a gate awaited before recipes load.
    /// </summary>
    internal SyvoDor.Models.PlatformComposition? CompositionForVerification => _composition;
    internal SyvoDor.Models.LayoutGuide PreviewBoundsForVerification => _selectedPreview.Bounds;
    internal string PreviewLabelForVerification => _selectedPreview.Label;
    internal Func<Task<string?>>? DestinationForVerification { get; set; }
    internal Services.PlatformLayoutRecipes? RecipesForVerification { get; set; }
    internal Func<Task>? RecipeLoadGateForVerification { get; set; }
    public PlatformLayoutEditor()
    {
        InitializeComponent();
        // The initial selection would otherwise raise PresetChanged before any image is open.
        _updating = true;
        PresetPicker.ItemsSource = SyvoDor.Models.PlatformPresets.All;
        PresetPicker.SelectedIndex = 0;
        _updating = false;
    }

    /// <summary>
    /// Returns null while the editor is not ready, busy or restoring; the custom guide is kept only
    /// for the custom preset, since other presets supply their own.
    /// </summary>
    public PlatformLayoutDraft? CaptureDraft()
    {
        if (!CanSwitchMode || _source is not { } source || _stamp is not { } stamp || _composition is not { } composition) return null;
        return new(
            source.Path,
            stamp.Size,
            stamp.Modified.UtcDateTime.Ticks,
            _preset.Id,
            composition,
            _preset.Id == "custom" ? _guide : null,
            _selectedPreview.Bounds,
            _selectedPreview.Label);
    }
    /// <summary>
    /// Any earlier session is closed without raising Closed, then the file is reloaded, stamped,
    /// decoded for display and handed to SelectPresetAsync.
    /// </summary>
    public async Task OpenAsync(StorageFile source, string presetId = "youtube-banner", PlatformLayoutDraft? draft = null)
    {
        CloseCore(false);
        IsActive = true;
        IsReady = false;
        _busy = false;
        _valid = true;
        Visibility = Visibility.Visible;
        _updating = true;
        // Index 1 is the layout mode; LayoutModeChanged treats index 0 as a request for free crop.
        LayoutMode.SelectedIndex = 1;
        _updating = false;
        _selectedPreview = FullPreview;
        PreviewTitle.Text = "Preview: Full upload";
        FileTitle.Text = source.Name;
        OutputSummary.Text = "";
        GuideLabel.Text = "";
        Preparing.Visibility = Visibility.Visible;
        Notice.IsOpen = false;
        PlacedImage.Source = null;
        // A new token source and session number per open let the checks after each await tell this
        // open from a later one.
        _lifetime = new();
        var token = _lifetime.Token;
        int session = ++_session;
        SetControls();
        try
        {
            // The file is fetched again by path, and its properties are read before and after
            // decoding, so a file replaced during the open is detected.
            source = await StorageFile.GetFileFromPathAsync(source.Path).AsTask(token);
            var before = await source.GetBasicPropertiesAsync().AsTask(token);
            var info = await PlatformLayoutService.ReadInfoAsync(source, token);
            using var stream = await source.OpenReadAsync().AsTask(token);
            var decoder = await BitmapDecoder.CreateAsync(stream).AsTask(token);
            // Reserve only the display tier while retaining original proportions.
            var bitmap = new BitmapImage { DecodePixelType = DecodePixelType.Physical };
            // Only the longer side is capped, so the decoder keeps the aspect; for example a 4000
            // × 3000 photo decodes 1600 wide and 1200 high.
            if (decoder.PixelWidth >= decoder.PixelHeight)
                bitmap.DecodePixelWidth = (int)Math.Min(1600u, decoder.PixelWidth);
            else
                bitmap.DecodePixelHeight = (int)Math.Min(1600u, decoder.PixelHeight);
            // The decoder has read from the stream, so the picture reads it again from the start.
            stream.Seek(0);
            await bitmap.SetSourceAsync(stream).AsTask(token);
            var after = await source.GetBasicPropertiesAsync().AsTask(token);
            // A close or reopen during the awaits leaves this open with nothing to apply.
            if (!IsActive || session != _session || token.IsCancellationRequested) return;
            if (before.Size != after.Size || before.DateModified != after.DateModified)
                throw new InvalidOperationException("The original changed while opening. Close and reopen the banner editor.");
            _source = source;
            _stamp = new(before.Size, before.DateModified);
            _bitmap = bitmap;
            PlacedImage.Source = bitmap;
            FileTitle.Text = source.Name;
            // Seeds a filled layout on a fixed canvas with a fixed RGB background so
            // SelectPresetAsync has source dimensions and a background to carry over; the preset
            // then replaces the canvas size.
            _composition = Models.PlatformComposition.Fill(2560, 1440, info.Width, info.Height, 0x102030u);
            IsReady = true;
            Preparing.Visibility = Visibility.Collapsed;
            // A draft is reused only if it was captured for this exact file state; otherwise the
            // named preset opens fresh.
            var recallableDraft = DraftMatches(draft, source, _stamp, info) ? draft : null;
            await SelectPresetAsync(
                SyvoDor.Models.PlatformPresets.Find(recallableDraft?.PresetId ?? presetId),
                recallableDraft);
            // Focus goes to the artboard so the arrow keys nudge the image at once.
            if (session == _session && IsActive) ArtboardCanvas.Focus(FocusState.Programmatic);
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { if (IsActive && session == _session) ShowError(error, "This photo could not be opened for a banner."); }
        finally { if (session == _session) { Preparing.Visibility = Visibility.Collapsed; SetControls(); } }
    }

    /// <summary>
    /// Rejects the draft unless path, size, modification time and pixel size all match, its preset
    /// still exists with the same canvas size, and every stored value passes validation.
    /// </summary>
    private static bool DraftMatches(PlatformLayoutDraft? draft, StorageFile source,
        PhotoCropSourceStamp stamp, PhotoCropInfo info)
    {
        // The path comparison ignores case and uses the full form of the current path.
        if (draft?.Composition is null || string.IsNullOrWhiteSpace(draft.SourcePath) ||
            !string.Equals(Path.GetFullPath(source.Path), draft.SourcePath,
                StringComparison.OrdinalIgnoreCase) ||
            draft.SourceSize != stamp.Size ||
            draft.SourceModifiedUtcTicks != stamp.Modified.UtcDateTime.Ticks ||
            draft.Composition.SourceWidth != info.Width ||
            draft.Composition.SourceHeight != info.Height) return false;
        // Find may return a preset whose Id differs from the one asked for, so the Id is compared
        // after the lookup.
        var preset = SyvoDor.Models.PlatformPresets.Find(draft.PresetId);
        if (preset.Id != draft.PresetId ||
            (preset.Id != "custom" &&
             (draft.Composition.CanvasWidth != preset.Width ||
              draft.Composition.CanvasHeight != preset.Height))) return false;
        // Validate reports bad values by throwing ArgumentException, which here means the draft is
        // unusable.
        try
        {
            draft.Composition.Validate();
            draft.CustomGuide?.Validate();
            draft.PreviewBounds.Validate();
            return true;
        }
        catch (ArgumentException) { return false; }
    }

    /// <summary>
    /// Applies a preset, then restores either the given draft or a remembered recipe; the recipe is
    /// applied only if no edit, close or other preset choice happened during the load.
    /// </summary>
    private async Task SelectPresetAsync(SyvoDor.Models.PlatformPreset preset,
        PlatformLayoutDraft? draft = null)
    {
        // Needs an opened source, since the new composition reuses the current source size and
        // background.
        if (!IsReady || _composition is not { } current ||
            _source is not { } source || _stamp is not { } stamp) return;
        preset.Validate();
        // A drag in progress is ended before its start snapshot belongs to another canvas size.
        ReleasePointer();
        // Every edit handler increments _presetRevision, so a recipe that arrives after the user
        // has already changed something is dropped rather than undoing the change.
        int revision = ++_presetRevision, session = _session;
        var token = _lifetime!.Token;
        _pendingPresetRevision = revision;
        try
        {
            _preset = preset;
            // A preset without a safe area leaves _guide null, and Render then draws no guides.
            _guide = preset.SafeArea;
            _selectedPreview = FullPreview;
            // Setting the picker and number boxes here would otherwise re-enter PresetChanged and
            // CustomChanged.
            _updating = true;
            try
            {
                PresetPicker.SelectedItem = preset;
                CustomOptions.Visibility = preset.Id == "custom" ? Visibility.Visible : Visibility.Collapsed;
                CustomWidth.Value = preset.Width;
                CustomHeight.Value = preset.Height;
                // When no guide exists the fields show margins of 10% on each side, from the guide
                // (0.1, 0.1, 0.8, 0.8).
                SetMarginFields(_guide ?? new(0.1, 0.1, 0.8, 0.8));
            }
            finally { _updating = false; }
            // Starts from a filled layout on the preset canvas, keeping the previous background
            // color.
            _composition = Models.PlatformComposition.Fill(preset.Width, preset.Height,
                current.SourceWidth, current.SourceHeight, current.BackgroundRgb);
            _valid = true;
            Notice.IsOpen = false;
            SyncControls(true);
            BuildPreviews();
            Render();
            // A draft wins over any saved recipe and needs no await, so the method returns early.
            if (draft is not null)
            {
                _selectedPreview = new(draft.PreviewLabel, draft.PreviewBounds, true);
                RestoreComposition(draft.Composition, draft.CustomGuide);
                return;
            }
            try
            {
                if (RecipeLoadGateForVerification is { } gate) await gate();
                // Checked again after the gate, because the gate may await for any length of time.
                if (!IsActive || session != _session || revision != _presetRevision ||
                    token.IsCancellationRequested) return;
                var recipe = await (RecipesForVerification ?? _recipes).LoadAsync(
                    _source.Path, preset.Id, _stamp.Size, _stamp.Modified.UtcDateTime.Ticks,
                    current.SourceWidth, current.SourceHeight, token);
                if (!IsActive || session != _session || revision != _presetRevision ||
                    token.IsCancellationRequested || recipe is null) return;
                // A recipe for a fixed preset is ignored if the preset's canvas size no longer
                // matches it.
                if (preset.Id != "custom" && (recipe.Composition.CanvasWidth != preset.Width ||
                                              recipe.Composition.CanvasHeight != preset.Height))
                    return;
                RestoreComposition(recipe.Composition, recipe.CustomGuide);
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        }
        finally
        {
            // Only the call that set the pending revision clears it, so an older call finishing
            // late leaves a newer pending restore in place.
            if (session == _session && _pendingPresetRevision == revision)
            {
                _pendingPresetRevision = null;
                SetControls();
            }
        }
    }

    /// <summary>
    /// Replaces the composition with a stored one and, for the custom preset, also restores its
    /// canvas size and guide into the fields.
    /// </summary>
    private void RestoreComposition(
        SyvoDor.Models.PlatformComposition composition,
        SyvoDor.Models.LayoutGuide? customGuide)
    {
        _composition = composition;
        if (_preset.Id == "custom")
        {
            _guide = customGuide ?? _preset.SafeArea;
            // Field updates here must not trigger ValidateCustom, which could refill the restored
            // layout.
            _updating = true;
            try
            {
                CustomWidth.Value = composition.CanvasWidth;
                CustomHeight.Value = composition.CanvasHeight;
                SetMarginFields(_guide ?? new(0.1, 0.1, 0.8, 0.8));
            }
            finally { _updating = false; }
        }
        SyncControls(true);
        BuildPreviews();
        Render();
    }

    /// <summary>
    /// Index 0 asks the host for free crop; the host handles the switch through FreeCropRequested.
    /// </summary>
    private void LayoutModeChanged(object sender, SelectionChangedEventArgs args)
    {
        if (_updating || !CanSwitchMode || LayoutMode.SelectedIndex != 0) return;
        ReleasePointer();
        FreeCropRequested?.Invoke();
    }

    /// <summary>
    /// Converts guide fractions to margin percentages; a guide at X 0.1 with Width 0.75 shows 10%
    /// left and 15% right.
    /// </summary>
    private void SetMarginFields(SyvoDor.Models.LayoutGuide guide)
    {
        MarginLeft.Value = guide.X * 100;
        MarginTop.Value = guide.Y * 100;
        MarginRight.Value = (1 - guide.X - guide.Width) * 100;
        MarginBottom.Value = (1 - guide.Y - guide.Height) * 100;
    }
    /// <summary>
    /// Recomputes the fit scale and puts the zoom slider in percent of fit; resetColor also
    /// rewrites the hex field from the composition.
    /// </summary>
    private void SyncControls(bool resetColor = false)
    {
        if (_composition is not { } c) return;
        // Fit scale is the smaller canvas-to-source ratio; a 4000 × 3000 source on 2560 × 1440
        // gives min(0.64, 0.48) = 0.48.
        _fitScale = Math.Min((double)c.CanvasWidth / c.SourceWidth,
            (double)c.CanvasHeight / c.SourceHeight);
        _updating = true;
        try
        {
            // With that fit scale, a Scale of 0.64 shows as about 133%.
            double percent = c.Scale / _fitScale * 100;
            ZoomSlider.Minimum = Math.Min(10, percent);
            // The slider range always contains the current value and at least 10–400%; the upper
            // end also reaches twice the fill ratio, in the example 0.64 / 0.48 × 200 ≈ 267, so
            // 400 wins.
            ZoomSlider.Maximum = Math.Max(400, Math.Max(percent,
                Math.Max((double)c.CanvasWidth / c.SourceWidth,
                    (double)c.CanvasHeight / c.SourceHeight) / _fitScale * 200));
            ZoomSlider.Value = percent;
            if (resetColor) BackgroundHex.Text = c.BackgroundRgb.ToString("X6");
        }
        finally { _updating = false; }
        SetControls();
    }

    /// <summary>
    /// Rebuilds the strip from the current preset, which limits it to the full upload and at most
    /// two more views with distinct valid bounds.
    /// </summary>
    private void BuildPreviews()
    {
        PreviewStrip.Children.Clear();
        _previews.Clear();
        if (_composition is not { } composition) return;
        // The full upload always leads the strip.
        var views = new List<SyvoDor.Models.PlatformPreview> { FullPreview };
        // The custom preset gets one preview of the user's safe area; other presets use their
        // listed previews, or none.
        var candidates = _preset.Id == "custom"
            ? [new SyvoDor.Models.PlatformPreview("Your safe area", _guide ?? FullPreview.Bounds, false)]
            : _preset.Previews ?? Array.Empty<SyvoDor.Models.PlatformPreview>();
        foreach (var candidate in candidates)
            if (views.Count < 3 && candidate.Bounds.IsValid &&
                candidate.Bounds != FullPreview.Bounds &&
                !views.Any(view => view.Bounds == candidate.Bounds)) views.Add(candidate);
        // The selection survives a rebuild when a view with the same label, or else the same
        // bounds, still exists; otherwise the full upload is selected.
        _selectedPreview = views.FirstOrDefault(view => view.Label == _selectedPreview.Label) ??
                           views.FirstOrDefault(view => view.Bounds == _selectedPreview.Bounds) ??
                           FullPreview;
        foreach (var view in views)
        {
            double maxWidth = 76, maxHeight = 44;
            // Each thumbnail fits inside 76 × 44; a full 2560 × 1440 view gives scale min(0.0297,
            // 0.0306), so 76 × 42.75.
            double scale = Math.Min(maxWidth / (composition.CanvasWidth * view.Bounds.Width),
                maxHeight / (composition.CanvasHeight * view.Bounds.Height));
            double miniWidth = composition.CanvasWidth * view.Bounds.Width * scale;
            double miniHeight = composition.CanvasHeight * view.Bounds.Height * scale;
            var miniCanvas = new Canvas { Width = miniWidth, Height = miniHeight, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center, Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry { Rect = new(0, 0, miniWidth, miniHeight) } };
            var miniImage = new Image { Source = _bitmap, Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill,
                IsHitTestVisible = false };
            miniCanvas.Children.Add(miniImage);
            var titleRow = new Grid { ColumnSpacing = 2 };
            titleRow.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            titleRow.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            // The long label with the approximate marker goes into the tooltip and accessible
            // name; the button itself shows a short label.
            string label = view.IsApproximate && !view.Label.Contains("approx",
                StringComparison.OrdinalIgnoreCase)
                ? $"{view.Label} (approx.)"
                : view.Label;
            titleRow.Children.Add(new TextBlock { Text = ShortPreviewLabel(view), FontSize = 11,
                TextTrimming = TextTrimming.CharacterEllipsis });
            var indicator = new SymbolIcon(Symbol.Accept)
            {
                Width = 14,
                Height = 14,
                Visibility = Visibility.Collapsed
            };
            Grid.SetColumn(indicator, 1);
            titleRow.Children.Add(indicator);
            var imageFrame = new Grid { Height = maxHeight };
            imageFrame.Children.Add(miniCanvas);
            var content = new StackPanel { Spacing = 5 };
            content.Children.Add(titleRow);
            content.Children.Add(imageFrame);
            // The view is stored in Tag so the check handlers can read which view the button
            // shows.
            var button = new ToggleButton { Content = content, Tag = view,
                Width = 88, HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new(5), IsEnabled = CanEdit };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, $"Preview {label}");
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(button,
                "Inspect this view in the main canvas. The saved copy includes the full upload.");
            ToolTipService.SetToolTip(button, $"{label} — inspect framing; saves the full upload.");
            button.Checked += PreviewChecked;
            button.Unchecked += PreviewUnchecked;
            PreviewStrip.Children.Add(button);
            _previews.Add((button, miniCanvas, miniImage, view, indicator));
        }
        SyncPreviewSelection();
    }

    /// <summary>
    /// Maps a label to a short button caption by keyword, checked in this order; a label matching
    /// none shows "Crop check".
    /// </summary>
    private static string ShortPreviewLabel(SyvoDor.Models.PlatformPreview view) =>
        view.Bounds == FullPreview.Bounds ? "Full upload" :
        view.Label.Contains("Phone", StringComparison.OrdinalIgnoreCase) ||
        view.Label.Contains("Mobile", StringComparison.OrdinalIgnoreCase) ? "Phone" :
        view.Label.Contains("Desktop", StringComparison.OrdinalIgnoreCase) ? "Desktop" :
        view.Label.Contains("Narrow", StringComparison.OrdinalIgnoreCase) ? "Narrow" :
        view.Label.Contains("safe", StringComparison.OrdinalIgnoreCase) ||
        view.Label.Contains("center", StringComparison.OrdinalIgnoreCase) ? "Safe area" : "Crop check";

    /// <summary>
    /// Selecting a thumbnail makes its view the main artboard and unchecks the others.
    /// </summary>
    private void PreviewChecked(object sender, RoutedEventArgs args)
    {
        if (_syncingPreviews || !CanEdit ||
            sender is not ToggleButton { Tag: SyvoDor.Models.PlatformPreview view }) return;
        ReleasePointer();
        _selectedPreview = view;
        SyncPreviewSelection();
        Render();
    }

    /// <summary>
    /// A user cannot uncheck the selected view; the sync sets it checked again, so one view stays
    /// selected.
    /// </summary>
    private void PreviewUnchecked(object sender, RoutedEventArgs args)
    {
        if (_syncingPreviews ||
            sender is not ToggleButton { Tag: SyvoDor.Models.PlatformPreview view } ||
            view != _selectedPreview) return;
        SyncPreviewSelection();
    }

    /// <summary>
    /// The flag stops the IsChecked writes from re-entering the check handlers.
    /// </summary>
    private void SyncPreviewSelection()
    {
        _syncingPreviews = true;
        try
        {
            foreach (var item in _previews)
            {
                bool selected = item.View == _selectedPreview;
                item.Button.IsChecked = selected;
                item.Indicator.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        finally { _syncingPreviews = false; }
    }

    /// <summary>
    /// Draws the selected view of the canvas at the largest scale that fits the host, then the
    /// guides, thumbnails and text.
    /// </summary>
    private void Render()
    {
        if (!IsReady || _composition is not { } c) return;
        // Leaves 24 pixels of the host unused; a host size of zero or less gives a zero scale,
        // which the pointer handlers treat as nothing to drag.
        double width = Math.Max(0, CanvasHost.ActualWidth - 24), height = Math.Max(0, CanvasHost.ActualHeight - 24);
        var view = _selectedPreview.Bounds;
        double viewX = c.CanvasWidth * view.X, viewY = c.CanvasHeight * view.Y;
        // A 1024 × 600 host leaves 1000 × 576; a full 2560 × 1440 view then gives min(0.3906, 0.4)
        // = 0.3906 and a 1000 × 562.5 artboard.
        _displayScale = Math.Min(width / (c.CanvasWidth * view.Width), height / (c.CanvasHeight * view.Height));
        double artboardWidth = c.CanvasWidth * view.Width * _displayScale;
        double artboardHeight = c.CanvasHeight * view.Height * _displayScale;
        ArtboardCanvas.Width = artboardWidth; ArtboardCanvas.Height = artboardHeight;
        ArtboardCanvas.Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry
        { Rect = new(0, 0, artboardWidth, artboardHeight) };
        var background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Rgb(c.BackgroundRgb));
        ArtboardCanvas.Background = background;
        PositionImage(PlacedImage, c, _displayScale, viewX, viewY);
        bool guides = GuideCheck.IsChecked == true && _guide is { } guide && guide.IsValid;
        // The four shades and the outline are shown only when the guide toggle is on and the guide
        // is valid.
        foreach (var shape in new[] { ShadeTop, ShadeBottom, ShadeLeft, ShadeRight, SafeOutline })
            shape.Visibility = guides ? Visibility.Visible : Visibility.Collapsed;
        if (guides && _guide is { } safeArea)
        {
            // Guide edges are moved into the view's origin, so a guide partly outside a cropped
            // preview is still placed correctly.
            double left = safeArea.X * c.CanvasWidth - viewX, top = safeArea.Y * c.CanvasHeight - viewY;
            double guideWidth = safeArea.Width * c.CanvasWidth * _displayScale, guideHeight = safeArea.Height * c.CanvasHeight * _displayScale;
            // Shades are clamped to the artboard so they cover only what is visible; the outline
            // is not clamped and the artboard clip cuts it.
            double viewLeft = Math.Clamp(left * _displayScale, 0, artboardWidth);
            double viewRight = Math.Clamp(left * _displayScale + guideWidth, 0, artboardWidth);
            double viewTop = Math.Clamp(top * _displayScale, 0, artboardHeight);
            double viewBottom = Math.Clamp(top * _displayScale + guideHeight, 0, artboardHeight);
            Place(SafeOutline, left * _displayScale, top * _displayScale,
                guideWidth, guideHeight);
            Place(ShadeTop, 0, 0, artboardWidth, viewTop);
            Place(ShadeBottom, 0, viewBottom, artboardWidth, artboardHeight - viewBottom);
            Place(ShadeLeft, 0, viewTop, viewLeft, viewBottom - viewTop);
            Place(ShadeRight, viewRight, viewTop, artboardWidth - viewRight, viewBottom - viewTop);
        }
        // Thumbnails share the brush and repeat the image placement at their own scale and origin.
        foreach (var preview in _previews)
        {
            preview.Canvas.Background = background;
            // Recovers the thumbnail scale from the width BuildPreviews gave its canvas.
            double previewScale = preview.Canvas.Width /
                (c.CanvasWidth * preview.View.Bounds.Width);
            PositionImage(preview.Image, c, previewScale,
                c.CanvasWidth * preview.View.Bounds.X,
                c.CanvasHeight * preview.View.Bounds.Y);
        }
        ZoomLabel.Text = $"Zoom {c.Scale / _fitScale * 100:0}%";
        // The enlargement note appears only when the source is scaled above 1 with a small
        // tolerance, so the export would upscale the original.
        string enlargement = c.Scale > 1.001 ? $" · Original enlarged {c.Scale:P0}" : "";
        PreviewTitle.Text = "Preview: " + _selectedPreview.Label +
            (_selectedPreview.IsApproximate && !_selectedPreview.Label.Contains(
                "approx", StringComparison.OrdinalIgnoreCase)
                ? " (approx.)" : "");
        // The summary always names the full canvas size, whichever preview is shown, since the
        // export is the full canvas.
        OutputSummary.Text = $"Exports full {c.CanvasWidth:N0} × {c.CanvasHeight:N0} px{enlargement}" +
            (_preset.MaxFileBytes is { } maxBytes
                ? $" · Max {maxBytes / 1_000_000.0:0.#} MB" : "");
        GuideLabel.Text = _preset.Note;
        GuidanceLink.Visibility = string.IsNullOrWhiteSpace(_preset.SourceUrl) ?
            Visibility.Collapsed : Visibility.Visible;
        if (!string.IsNullOrWhiteSpace(_preset.SourceUrl))
            GuidanceLink.NavigateUri = new(_preset.SourceUrl);
        // A verification date with a year of 2000 or earlier is treated as absent.
        ToolTipService.SetToolTip(GuidanceLink, _preset.VerifiedDate.Year > 2000
            ? $"Specifications checked {_preset.VerifiedDate:dd MMM yyyy}"
            : "Reference layout; confirm current requirements");
    }
    /// <summary>
    /// Places an image so the composition's origin offset, minus the view origin, and its scaled
    /// size are all multiplied by the given display scale.
    /// </summary>
    private static void PositionImage(Image image, SyvoDor.Models.PlatformComposition c,
        double scale, double originX, double originY)
    {
        Canvas.SetLeft(image, (c.X - originX) * scale);
        Canvas.SetTop(image, (c.Y - originY) * scale);
        image.Width = c.SourceWidth * c.Scale * scale;
        image.Height = c.SourceHeight * c.Scale * scale;
    }

    /// <summary>
    /// Negative sizes are raised to zero, since a clamped shade can end up with a negative width or
    /// height.
    /// </summary>
    private static void Place(FrameworkElement element, double x, double y, double w, double h) { Canvas.SetLeft(element, x); Canvas.SetTop(element, y);
        element.Width = Math.Max(0, w); element.Height = Math.Max(0, h); }
    /// <summary>
    /// Reads a 0xRRGGBB value; the byte casts keep the low eight bits of each shift, with alpha
    /// fixed at opaque.
    /// </summary>
    private static Windows.UI.Color Rgb(uint color) => Windows.UI.Color.FromArgb(255,
        (byte)(color >> 16), (byte)(color >> 8), (byte)color);
    /// <summary>
    /// Below 720 wide, the inspector moves under the canvas in an auto-height row instead of a
    /// 316-wide column.
    /// </summary>
    private void EditorResized(object sender, SizeChangedEventArgs args)
    {
        // Returns until the named layout parts exist.
        if (EditorBody is null || InspectorScroll is null) return;
        bool compact = ActualWidth < 720;
        ReleasePointer();
        InspectorColumn.Width = new(compact ? 0 : 316);
        InspectorRow.Height = compact ? GridLength.Auto : new(0);
        EditorBody.ColumnSpacing = compact ? 0 : 16;
        EditorBody.RowSpacing = compact ? 12 : 0;
        Grid.SetColumn(InspectorScroll, compact ? 0 : 1);
        Grid.SetRow(InspectorScroll, compact ? 1 : 0);
        // In compact mode the inspector gets 45% of the height less 100, held between 80 and 280;
        // a 700-high editor gives 270.
        InspectorScroll.MaxHeight = compact
            ? Math.Max(80, Math.Min(280, (ActualHeight - 100) * 0.45))
            : double.PositiveInfinity;
        Render();
    }

    private void CanvasResized(object sender, SizeChangedEventArgs args)
    {
        ReleasePointer();
        Render();
    }

    private async void PresetChanged(object sender, SelectionChangedEventArgs args)
    {
        // Ignored while code sets the picker or while an export or remember runs.
        if (!_updating && !_busy && PresetPicker.SelectedItem is SyvoDor.Models.PlatformPreset preset)
            await SelectPresetAsync(preset);
    }

    private void FitClicked(object s, RoutedEventArgs a)
    {
        if (!CanEdit || _composition is not { } c) return;
        // Each button edit bumps the revision so a recipe still loading does not replace it.
        _presetRevision++;
        _composition = c.Fit(); SyncControls(); Render();
    }
    private void FillClicked(object s, RoutedEventArgs a)
    {
        if (!CanEdit || _composition is not { } c) return;
        _presetRevision++;
        _composition = c.Fill(); SyncControls(); Render();
    }
    private void CenterClicked(object s, RoutedEventArgs a)
    {
        if (!CanEdit || _composition is not { } c) return;
        _presetRevision++;
        // Only the position changes here, so the zoom slider is left as it is.
        _composition = c.Center(); Render();
    }
    /// <summary>
    /// Editing needs an active, ready editor with no export or remember in progress.
    /// </summary>
    private bool CanEdit => IsActive && IsReady && !_busy;
    private void ZoomChanged(object sender, RangeBaseValueChangedEventArgs args)
    {
        if (_updating || !CanEdit || _composition is not { } c) return;
        ReleasePointer();
        _presetRevision++;
        // Slider percent becomes a scale relative to fit, for example 150% × 0.48 = 0.72, and the
        // zoom keeps the centre of the current preview fixed.
        _composition = ZoomAt(c, _fitScale * args.NewValue / 100, PreviewCenter(c)); Render();
    }
    private void BackgroundChanged(object sender, TextChangedEventArgs args)
    {
        if (_updating || !CanEdit || _composition is not { } c) return;
        // Bad text marks the layout invalid and blocks export without changing the composition.
        if (!TryBackground(out uint color))
        {
            _presetRevision++;
            _valid = false;
            ShowValidation("Enter a six-digit background color, such as 102030 or FFFFFF.");
            SetControls();
            return;
        }
        // Valid text counts as an edit only if the color actually differs.
        if (color != c.BackgroundRgb) _presetRevision++;
        _composition = c with { BackgroundRgb = color };
        ValidateCustom(); Render();
    }
    private void GuidesChanged(object s, RoutedEventArgs a) { if (IsReady) Render(); }
    /// <summary>
    /// Custom size and margin boxes are checked in full on each change.
    /// </summary>
    private void CustomChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        if (!_updating && CanEdit)
        {
            _presetRevision++;
            ValidateCustom();
        }
    }

    /// <summary>
    /// Recomputes _valid from the color text and, for the custom preset, from all six fields, then
    /// applies a valid size and guide.
    /// </summary>
    private void ValidateCustom()
    {
        if (_composition is not { } c) return;
        // A bad color alone already makes the layout invalid, whatever the preset.
        _valid = TryBackground(out uint color);
        if (_valid) _composition = c with { BackgroundRgb = color };
        if (_preset.Id == "custom")
        {
            var values = new[] { CustomWidth.Value, CustomHeight.Value, MarginLeft.Value,
                MarginTop.Value, MarginRight.Value, MarginBottom.Value };
            // Sizes must be finite whole numbers within the per-side and total-pixel limits, and
            // margins in [0, 100) with left plus right and top plus bottom each under 100.
            _valid &= values.All(double.IsFinite) && values[0] == Math.Round(values[0]) &&
                values[1] == Math.Round(values[1]) && values[0] is >= 1 and <= SyvoDor.Models.PlatformComposition.MaxCanvasDimension &&
                values[1] is >= 1 and <= SyvoDor.Models.PlatformComposition.MaxCanvasDimension &&
                values[0] * values[1] <= SyvoDor.Models.PlatformComposition.MaxCanvasPixels &&
                values.Skip(2).All(v => v is >= 0 and < 100) && values[2] + values[4] < 100 && values[3] + values[5] < 100;
            if (_valid)
            {
                int canvasWidth = (int)Math.Round(values[0]);
                int canvasHeight = (int)Math.Round(values[1]);
                // A new canvas size refills the layout from scratch, dropping the earlier pan and
                // zoom; an unchanged size keeps them.
                if (canvasWidth != c.CanvasWidth || canvasHeight != c.CanvasHeight)
                    _composition = Models.PlatformComposition.Fill(canvasWidth, canvasHeight,
                        c.SourceWidth, c.SourceHeight, color);
                // Margins become a guide; left 10 and right 15 give X 0.1 and Width 1 − 0.25 =
                // 0.75.
                _guide = new(values[2] / 100, values[3] / 100,
                    1 - (values[2] + values[4]) / 100,
                    1 - (values[3] + values[5]) / 100);
                SyncControls();
                BuildPreviews();
                Render();
            }
        }
        if (!_valid)
            ShowValidation("Use whole-pixel dimensions up to 8192 per side / 32 MP, valid RGB color, and opposing margins totaling less than 100%.");
        else if (Notice.Title == "Check layout") { Notice.IsOpen = false; Notice.Title = ""; }
        if (_valid) Render();
        SetControls();
    }
    /// <summary>
    /// Trims spaces and a leading '#', then needs exactly six hex digits; "#FFAA00" parses to
    /// 0xFFAA00.
    /// </summary>
    private bool TryBackground(out uint rgb)
    {
        rgb = 0;
        string value = BackgroundHex.Text.Trim().TrimStart('#');
        return value.Length == 6 && uint.TryParse(value,
            System.Globalization.NumberStyles.HexNumber,
            System.Globalization.CultureInfo.InvariantCulture, out rgb) && rgb <= 0xFFFFFF;
    }
    private void ShowValidation(string message)
    { Notice.Title = "Check layout"; Notice.Severity = InfoBarSeverity.Warning;
        Notice.Message = message; Notice.IsOpen = true; }
    /// <summary>
    /// Export and Remember also need a valid layout, and the mode switch also waits for pending
    /// restores.
    /// </summary>
    private void SetControls()
    {
        bool enabled = CanEdit;
        ExportButton.IsEnabled = RememberButton.IsEnabled = enabled && _valid;
        LayoutMode.IsEnabled = CanSwitchMode;
        PresetPicker.IsEnabled = FitButton.IsEnabled = FillButton.IsEnabled =
            CenterButton.IsEnabled = ZoomSlider.IsEnabled = BackgroundHex.IsEnabled = enabled;
        GuideCheck.IsEnabled = enabled;
        CustomOptions.IsHitTestVisible = enabled;
        foreach (var box in new[] { CustomWidth, CustomHeight, MarginLeft,
            MarginTop, MarginRight, MarginBottom }) box.IsEnabled = enabled;
        ArtboardCanvas.IsHitTestVisible = enabled;
        foreach (var preview in _previews) preview.Button.IsEnabled = enabled;
    }
    /// <summary>
    /// A drag starts only with no drag active, a nonzero display scale and, for a mouse, the left
    /// button.
    /// </summary>
    private void CanvasPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs args)
    {
        if (!CanEdit || _pointer.HasValue || _displayScale <= 0 || _composition is null ||
            (args.Pointer.PointerDeviceType == Microsoft.UI.Input.PointerDeviceType.Mouse &&
             !args.GetCurrentPoint(ArtboardCanvas).Properties.IsLeftButtonPressed)) return;
        // Without capture the move and release events could go elsewhere, so no drag begins.
        if (!ArtboardCanvas.CapturePointer(args.Pointer)) return;
        _presetRevision++;
        _pointer = args.Pointer.PointerId;
        // The anchor is in canvas pixels, so later moves compare canvas positions, not screen
        // positions.
        _anchor = CanvasPoint(args.GetCurrentPoint(ArtboardCanvas).Position, _composition);
        _dragStart = _composition;
        ArtboardCanvas.Focus(FocusState.Pointer);
        args.Handled = true;
    }
    private void CanvasMoved(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs args)
    {
        // Moves from other pointers, or after the drag ended, are ignored.
        if (_pointer != args.Pointer.PointerId || !CanEdit || _dragStart is null || _displayScale <= 0) return;
        // Both points are mapped with the start snapshot, and the pan is applied to that snapshot,
        // so the offset is the total since the press and does not build up step by step.
        var now = CanvasPoint(args.GetCurrentPoint(ArtboardCanvas).Position, _dragStart);
        _composition = _dragStart.Pan(now.X - _anchor.X, now.Y - _anchor.Y); Render(); args.Handled = true;
    }
    private void CanvasReleased(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs args)
    {
        // The release position is applied as a last move before the drag ends.
        if (_pointer == args.Pointer.PointerId) { CanvasMoved(sender, args); ReleasePointer(); args.Handled = true; }
    }
    private void CanvasCanceled(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs args) => ReleasePointer();
    /// <summary>
    /// Ends any drag, keeping the layout where the drag left it. The state is cleared before the
    /// capture is released, because releasing raises PointerCaptureLost, which calls back here and
    /// must then find nothing left to do.
    /// </summary>
    private void ReleasePointer()
    {
        if (_pointer is null) return;
        _pointer = null;
        _dragStart = null;
        ArtboardCanvas.ReleasePointerCaptures();
    }
    /// <summary>
    /// The wheel zooms around the pointer; horizontal wheel events are ignored.
    /// </summary>
    private void CanvasWheel(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs args)
    {
        if (!CanEdit || _composition is not { } start) return;
        var point = args.GetCurrentPoint(ArtboardCanvas);
        if (point.Properties.IsHorizontalMouseWheel) return;
        ReleasePointer();
        if (_displayScale <= 0) return;
        _presetRevision++;
        // One notch of 120 zooms by 1.12; −240 gives 1.12⁻² ≈ 0.80; at most 20 notches count per
        // event.
        _composition = ZoomAt(start, start.Scale * Math.Pow(1.12, Math.Clamp(point.Properties.MouseWheelDelta / 120.0, -20, 20)),
            CanvasPoint(point.Position, start));
        SyncControls(); Render(); args.Handled = true;
    }
    /// <summary>
    /// Screen point on the artboard to canvas pixels; with view X 0.2 of 2560 and scale 0.5, screen
    /// X 100 maps to 512 + 200 = 712.
    /// </summary>
    private Point CanvasPoint(Point position, SyvoDor.Models.PlatformComposition c)
        => new(c.CanvasWidth * _selectedPreview.Bounds.X + position.X / _displayScale,
            c.CanvasHeight * _selectedPreview.Bounds.Y + position.Y / _displayScale);
    /// <summary>
    /// Centre of the selected view in canvas pixels, used as the slider's zoom anchor.
    /// </summary>
    private Point PreviewCenter(SyvoDor.Models.PlatformComposition c)
        => new(c.CanvasWidth * (_selectedPreview.Bounds.X + _selectedPreview.Bounds.Width / 2),
            c.CanvasHeight * (_selectedPreview.Bounds.Y + _selectedPreview.Bounds.Height / 2));
    /// <summary>
    /// Zooms, then pans so the anchor point stays on the same part of the image.
    /// </summary>
    private static SyvoDor.Models.PlatformComposition ZoomAt(SyvoDor.Models.PlatformComposition c,
        double scale, Point anchor)
    {
        var result = c.ZoomTo(scale);
        double factor = result.Scale / c.Scale;
        // The target X is anchor − (anchor − old X) × factor; with anchor 1000, X 200 and factor 2
        // that is −600, and the pan is the gap from the zoomed X to that target.
        return result.Pan(anchor.X - (anchor.X - c.X) * factor - result.X,
            anchor.Y - (anchor.Y - c.Y) * factor - result.Y);
    }
    private void EditorKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args)
    {
        if (!CanEdit || _composition is not { } c) return;
        // Walks up from the key's source; keys aimed at text, number, combo, button, slider or
        // radio controls keep their usual meaning.
        for (DependencyObject? source = args.OriginalSource as DependencyObject; source is not null && source != this;
             source = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(source))
            if (source is TextBox or NumberBox or ComboBox or ButtonBase or Slider
                or RadioButtons) return;
        // Arrows nudge by one canvas pixel, or ten with Shift held.
        int step = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift).HasFlag(CoreVirtualKeyStates.Down) ? 10 : 1;
        int x = args.Key == VirtualKey.Left ? -step : args.Key == VirtualKey.Right ? step : 0;
        int y = args.Key == VirtualKey.Up ? -step : args.Key == VirtualKey.Down ? step : 0;
        if (x != 0 || y != 0) { ReleasePointer(); _presetRevision++; _composition = c.Pan(x, y);
            Render(); args.Handled = true; }
    }
    /// <summary>
    /// Returns true when the key was consumed: an open preset list is closed first, and only a
    /// second Escape closes the editor.
    /// </summary>
    public bool HandleEscape()
    {
        if (!IsActive) return false;
        if (PresetPicker.IsDropDownOpen) PresetPicker.IsDropDownOpen = false;
        else Close();
        return true;
    }
    public void Close() => CloseCore(true);
    private void CloseClicked(object sender, RoutedEventArgs args) => Close();
    /// <summary>
    /// Invalidates every pending task by changing the session and revision, cancels their token and
    /// clears the source and previews.
    /// </summary>
    private void CloseCore(bool notify)
    {
        bool wasActive = IsActive; IsActive = IsReady = false; _session++;
        _presetRevision++;
        _pendingPresetRevision = null;
        _savedExport = null;
        _lifetime?.Cancel(); _lifetime?.Dispose(); _lifetime = null;
        ReleasePointer(); _source = null; _stamp = null; _composition = null;
        _bitmap = null; PlacedImage.Source = null; _selectedPreview = FullPreview;
        PreviewStrip.Children.Clear(); _previews.Clear();
        Visibility = Visibility.Collapsed;
        // Closed is raised only if the editor was open and the caller asked for it; OpenAsync asks
        // not to.
        if (wasActive && notify) Closed?.Invoke();
    }
    /// <summary>
    /// The clicks check IsEnabled again, since the handler can be reached while the button is being
    /// disabled.
    /// </summary>
    private void ExportClicked(object sender, RoutedEventArgs args)
    { if (ExportButton.IsEnabled) Exporting = ExportAsync(); }
    private void RememberClicked(object s, RoutedEventArgs a)
    { if (RememberButton.IsEnabled) Remembering = RememberAsync(); }
    /// <summary>
    /// Saves the current layout for this file state and preset; _busy locks editing until the save
    /// ends.
    /// </summary>
    private async Task RememberAsync()
    {
        if (!CanEdit) return;
        // Validation is rerun first, so fields changed since the last check are applied or block
        // the save.
        ValidateCustom();
        if (!_valid || _composition is not { } composition ||
            _source is not { } source || _stamp is not { } stamp) return;
        _presetRevision++;
        int session = _session;
        var token = _lifetime!.Token;
        _busy = true; SetControls();
        try
        {
            await SaveRecipeAsync(source, stamp, composition,
                _preset.Id, _guide, token);
            if (IsActive && session == _session) ShowInfo("Layout remembered for this image and preset.");
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        { if (IsActive && session == _session) ShowError(error, "The layout could not be remembered."); }
        finally { if (session == _session) { _busy = false; SetControls(); } }
    }

    /// <summary>
    /// Only the custom preset stores its guide.
    /// </summary>
    private Task SaveRecipeAsync(StorageFile source, PhotoCropSourceStamp stamp,
        SyvoDor.Models.PlatformComposition composition, string presetId,
        SyvoDor.Models.LayoutGuide? guide, System.Threading.CancellationToken token)
        => (RecipesForVerification ?? _recipes).SaveAsync(source.Path, presetId, stamp.Size,
            stamp.Modified.UtcDateTime.Ticks, composition,
            presetId == "custom" ? guide : null, token);

    /// <summary>
    /// Checks and state snapshots run before the first await; the returned task does the rest.
    /// </summary>
    internal Task ExportAsync(bool chooseDestination = true)
    {
        if (!CanEdit) return Task.CompletedTask;
        ValidateCustom();
        if (!_valid || _composition is not { } composition ||
            _source is not { } source || _stamp is not { } stamp) return Task.CompletedTask;
        _presetRevision++;
        int session = _session;
        var token = _lifetime!.Token;
        // Preset and guide are captured now so changes after this point do not alter what is
        // saved.
        var activePreset = _preset;
        var activeGuide = _guide;
        _busy = true; ReleasePointer(); SetControls();
        return ExportCore();

        async Task ExportCore()
        {
            try
            {
                string? destination;
                // Without the picker, the last destination is reused only for the same preset;
                // otherwise the destination provider or the save picker is used.
                if (!chooseDestination && _savedExport is { } saved && saved.PresetId == activePreset.Id)
                    destination = saved.Path;
                else if (DestinationForVerification is { } destinationProvider)
                    destination = await destinationProvider();
                else
                    destination = await new FileSavePicker(XamlRoot.ContentIslandEnvironment.AppWindowId)
                    {
                        SuggestedStartLocation = PickerLocationId.PicturesLibrary,
                        SuggestedFileName = Path.GetFileNameWithoutExtension(source.Name) + "-" + activePreset.Id,
                        DefaultFileExtension = ".jpg",
                        FileTypeChoices = { { "JPEG banner", [".jpg", ".jpeg"] }, { "PNG banner", [".png"] } }
                    }.PickSaveFileAsync().AsTask()
                        is { Path: { Length: > 0 } path } ? path : null;
                // A cancelled picker or a close during it ends the export silently.
                if (destination is null || !IsActive || session != _session || token.IsCancellationRequested) return;
                await PlatformLayoutService.SaveCopyAsync(source, destination,
                    composition, token, stamp, activePreset.MaxFileBytes);
                if (!IsActive || session != _session) return;
                // Recorded only after a successful write.
                _savedExport = (activePreset.Id, destination);
                ShowInfo($"Exported the full {composition.CanvasWidth:N0} × {composition.CanvasHeight:N0} canvas without guides: {destination}");
                // A failed recipe save after a good export only replaces the success note; the
                // banner file stays.
                try
                {
                    await SaveRecipeAsync(source, stamp, composition,
                        activePreset.Id, activeGuide, token);
                }
                catch (Exception) when (IsActive && session == _session)
                {
                    ShowInfo("Banner exported. Its layout could not be remembered on this device.");
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception error) { if (IsActive && session == _session) ShowError(error, "The banner could not be exported. Check the destination and try again."); }
            finally { if (session == _session) { _busy = false; SetControls(); } }
        }
    }
    /// <summary>
    /// Success notes clear the title so ValidateCustom will not close them as a validation warning.
    /// </summary>
    private void ShowInfo(string message)
    { Notice.Title = ""; Notice.Severity = InfoBarSeverity.Success; Notice.Message = message; Notice.IsOpen = true; }
    private void ShowError(Exception error, string fallback)
    { Notice.Title = ""; Notice.Severity = InfoBarSeverity.Error;
        // Messages from these exception types, or with these prefixes, are shown as written; any
        // other error shows the fallback text.
        Notice.Message = error is ArgumentException or InvalidOperationException or NotSupportedException ||
            error.Message.StartsWith("The original", StringComparison.Ordinal) ||
            error.Message.StartsWith("The exported", StringComparison.Ordinal) ||
            error.Message.StartsWith("Choose a different", StringComparison.Ordinal)
            ? error.Message : fallback;
        Notice.IsOpen = true; }
    /// <summary>
    /// Accepts a composition only after it validates and counts it as an edit, so a loading recipe
    /// does not replace it.
    /// </summary>
    internal void SetCompositionForVerification(SyvoDor.Models.PlatformComposition c)
    {
        c.Validate();
        _presetRevision++;
        _composition = c;
        SyncControls(true);
        BuildPreviews();
        Render();
    }
    /// <summary>
    /// Runs the same preset path as the picker, including draft-free recipe loading.
    /// </summary>
    internal Task SelectPresetForVerificationAsync(string id)
        => SelectPresetAsync(SyvoDor.Models.PlatformPresets.Find(id));
}

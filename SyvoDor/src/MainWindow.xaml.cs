using System.Collections;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using SyvoDor.Controls;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Graphics;

namespace SyvoDor;

/// <summary>
/// The app's one main window. A launch with a photo shows the quick photo view sized to the
/// monitor; any other launch shows the library. Esc in quick view expands the same window to the
/// library showing the same photo. A background start stays hidden until the app is launched again
/// (App redirects that launch here, to ShowFromTray) or the tray icon asks.
/// </summary>
public sealed partial class MainWindow : Window
{
    private readonly NativeCaptionTint _caption;
    private bool _automaticProcessingSuppressed;
    private bool _closeConfirmed;
    private TrayIcon? _tray;
    private ScreenshotHotkey? _hotkey;

    public MainWindow(PhotoOpenRequest? request)
    {
        InitializeComponent();
        Title = "SyvoDor";
        AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets", "Window.ico"));
        _caption = new NativeCaptionTint(this);
        AppWindow.Closing += async (_, args) =>
        {
            if (KeepRunningInTray)
            {
                // With a tray icon, closing only hides the window; the library keeps its state and
                // ShowFromTray brings it back as it was.
                args.Cancel = true;
                AppWindow.Hide();
                return;
            }
            // Unsaved drawing (the photo on screen, a screenshot, Paint) is the user's to keep or
            // drop before the window goes; the close is held, asked about, and made again once
            // they agree.
            if (_closeConfirmed || DrawingCloseQuestion() is not { } ask) return;
            args.Cancel = true;
            if (!await ask()) return;
            _closeConfirmed = true;
            Close();
        };
        Closed += (_, _) =>
        {
            switch (RootFrame.Content)
            {
                case QuickViewPage quick: quick.Shutdown(); break;
                case MainPage main: main.Shutdown(); break;
            }
            _hotkey?.Dispose();
            _tray?.Dispose();
            _caption.Dispose();
        };

        if (request is null)
            ShowLibrary(null);
        else
            ShowQuickView(request);
    }

    /// <summary>
    /// A session run by a self-check (any SYVODOR_…_CHECK_DIR variable set, such as
    /// SYVODOR_QUICKVIEW_CHECK_DIR or SYVODOR_DRAWING_CHECK_DIR). It always gets its own window and
    /// never joins or redirects to a running library, and it starts no automatic processing.
    /// </summary>
    internal static bool IsDiagnosticSession { get; } = Environment.GetEnvironmentVariables()
        .Cast<DictionaryEntry>()
        .Any(variable => variable.Key is string name
            && name.StartsWith("SYVODOR_", StringComparison.Ordinal)
            && name.EndsWith("_CHECK_DIR", StringComparison.Ordinal)
            && !string.IsNullOrWhiteSpace(variable.Value as string));

    /// <summary>
    /// Whether the library may start processing on its own (metadata, AI work). Never in a session
    /// that opened a file from the command line, in a self-check, or when the start asked not to.
    /// </summary>
    internal bool AutomaticProcessingAllowed =>
        !_automaticProcessingSuppressed && !App.IsFileLaunchSession && !IsDiagnosticSession;

    /// <summary>
    /// Set by the tray icon once it is there to come back through: closing the window then only
    /// hides it. Without one, closing ends the app, since a hidden window with no way back would
    /// only keep the process alive.
    /// </summary>
    internal bool KeepRunningInTray { get; set; }

    /// <summary>Called by the quick view once its photo is on screen.</summary>
    internal Action? QuickPhotoReady { get; set; }

    /// <summary>Called by the quick view with the saved file after an image was pasted into it.</summary>
    internal Action<string>? QuickPhotoImagePasted { get; set; }

    /// <summary>
    /// Runs right after the first Activate. A background start (<c>--background</c>, e.g. at sign-in)
    /// hides the window at once; the library page is already loading behind it. With
    /// <paramref name="suppressAutomaticProcessing"/> the library starts no processing on its own in
    /// this session.
    /// </summary>
    internal void InitializeBackground(bool startHidden, bool suppressAutomaticProcessing)
    {
        _automaticProcessingSuppressed |= suppressAutomaticProcessing;
        if (startHidden)
            AppWindow.Hide();
        // The tray and the capture shortcut belong to the library session; a photo launch or a
        // self-check gets neither.
        if (!IsDiagnosticSession && !App.IsFileLaunchSession)
            StartTrayAndShortcut();
    }

    private void StartTrayAndShortcut()
    {
        try
        {
            _tray = new TrayIcon(this, "SyvoDor", ShowFromTray, () => _ = QuitAsync(),
                () => _ = CaptureFromShortcutAsync());
            KeepRunningInTray = true;
        }
        catch (InvalidOperationException error)
        {
            // Without a tray icon closing the window ends the app (KeepRunningInTray stays false).
            InternalDiagnostics.Record("tray.start", error);
        }
        try
        {
            _hotkey = new ScreenshotHotkey(this, () => _ = CaptureFromShortcutAsync());
            // A shortcut another app holds is not registered; capture still works from the tray
            // and from Screenshots.
            _hotkey.Apply(LibraryHosting.ScreenshotSettings);
        }
        catch (InvalidOperationException error)
        {
            InternalDiagnostics.Record("screenshots.shortcut", error);
        }
    }

    /// <summary>
    /// The tray's Quit. Window.Close raises no AppWindow.Closing, so the unsaved-drawing question a
    /// close asks is asked here, with the window brought back to ask it; a drawing the user keeps
    /// keeps the app running.
    /// </summary>
    private async Task QuitAsync()
    {
        if (DrawingCloseQuestion() is { } ask)
        {
            ShowFromTray();
            if (!await ask()) return;
        }
        KeepRunningInTray = false;
        _closeConfirmed = true;
        Close();
    }

    /// <summary>
    /// The capture shortcut or the tray's "Take screenshot": takes one capture as the screenshot
    /// settings say, then brings the window back with the capture open in Screenshots.
    /// </summary>
    private async Task CaptureFromShortcutAsync()
    {
        try
        {
            if (await LibraryHosting.CaptureAsync(null, LibraryHosting.ScreenshotSettings, new CaptureInbox(), CancellationToken.None)
                is not { } path) return;
            ShowFromTray();
            if (RootFrame.Content is MainPage page) await page.ShowCaptureAsync(path);
        }
        catch (Exception error)
        {
            InternalDiagnostics.Record("screenshots.shortcut", error);
        }
    }

    /// <summary>
    /// Brings the library window back: from the tray, or when a second launch was redirected to this
    /// instance.
    /// </summary>
    internal void ShowFromTray()
    {
        AppWindow.Show();
        if (AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } presenter)
            presenter.Restore();
        AppWindow.MoveInZOrderAtTop();
        Activate();
    }

    /// <summary>
    /// Leaves the quick view for the full library in the same window, showing
    /// <paramref name="state"/>'s photo (null when quick view had none, e.g. after an open error).
    /// </summary>
    internal void ExpandQuickPhoto(ExternalPhotoState? state)
    {
        (RootFrame.Content as QuickViewPage)?.Shutdown();
        QuickPhotoReady = null;
        QuickPhotoImagePasted = null;
        Title = "SyvoDor";
        ShowLibrary(state);
    }

    private void ShowQuickView(PhotoOpenRequest request)
    {
        // The quick view opens at 90% of the work area of the monitor the window starts on, in
        // physical pixels, centred.
        RectInt32 area = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Nearest).WorkArea;
        QuickViewWindowBounds bounds = QuickViewWindowPolicy.InitialBounds(area.X, area.Y, area.Width, area.Height);
        AppWindow.MoveAndResize(new RectInt32(bounds.X, bounds.Y, bounds.Width, bounds.Height));
        Title = request.Path is { } path ? QuickViewTitle(path) : "SyvoDor";
        // Explorer's "Open with" may have moved the foreground on while the photo decoded.
        QuickPhotoReady = () => AppWindow.MoveInZOrderAtTop();
        // An image pasted into quick view is the photo shown from then on.
        QuickPhotoImagePasted = pasted => Title = QuickViewTitle(pasted);
        // The page shows the photo, or the request's error, and calls back through AttachWindow.
        RootFrame.Navigate(typeof(QuickViewPage), request);
        ((QuickViewPage)RootFrame.Content).AttachWindow(this);
    }

    private static string QuickViewTitle(string path) => Path.GetFileName(path) + " — SyvoDor · Esc for full app";

    private Func<Task<bool>>? DrawingCloseQuestion() => RootFrame.Content switch
    {
        QuickViewPage { PhotoViewerForWindowClose: { HasPhotoEditSession: true } viewer } => viewer.RequestDrawingCloseAsync,
        MainPage { HasUnsavedDrawing: true } main => main.RequestDrawingCloseAsync,
        _ => null
    };

    private void ShowLibrary(ExternalPhotoState? photo)
    {
        RootFrame.Navigate(typeof(MainPage), photo);
        // Nothing navigates back to the quick view, so it is released rather than kept in the stack.
        RootFrame.BackStack.Clear();
    }
}

/*
 * Colors the window's native caption bar background and text through DWM, using a high-contrast
 * palette or two colors read from the app's merged theme resources. The constructor hooks theme,
 * load and contrast events so that each of them reruns Apply. Contrast changes are queued onto the
 * root element's dispatcher. Apply keeps the palette only when both DWM calls succeed, and Verify
 * compares that stored palette with a freshly resolved one. Dispose sets the closed flag and
 * unhooks the handlers, so later Apply calls do nothing and Verify returns false.
 */
using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.System;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Models;
using WinRT.Interop;

namespace SyvoDor.Services;

internal sealed class NativeCaptionTint : IDisposable
{
    /// <summary>
    /// DWM attribute ids for the caption background color (35) and the caption text color (36).
    /// </summary>
    private const int CaptionColor = 35;
    private const int TextColor = 36;
    private readonly nint _window;
    private readonly FrameworkElement _root;
    private readonly ThemeSettings _themeSettings;
    private bool _closed;
    /// <summary>
    /// Null until both DWM calls in the latest Apply succeed, and reset to null when either call
    /// fails.
    /// </summary>
    private NativeCaptionPalette? _acceptedPalette;

    [DllImport("dwmapi.dll", ExactSpelling = true)]
    private static extern int DwmSetWindowAttribute(
        nint hwnd, int attribute, ref uint value, int size);

    public NativeCaptionTint(Window window)
    {
        _window = WindowNative.GetWindowHandle(window);
        _root = (FrameworkElement)window.Content;
        _themeSettings = ThemeSettings.CreateForWindowId(window.AppWindow.Id);
        _root.ActualThemeChanged += ThemeChanged;
        _root.Loaded += Loaded;
        _themeSettings.Changed += ContrastChanged;
        Apply();
    }

    private NativeCaptionPalette Palette()
    {
        if (_themeSettings.HighContrast)
            return NativeCaptionPalette.Resolve(true, 0, 0);

        // First throws if no merged dictionary has a Light theme dictionary defining
        // MomentsNativeCaptionColor. A dark ActualTheme reads the "Default" theme dictionary and
        // any other theme reads "Light".
        var dictionary = (ResourceDictionary)Application.Current.Resources.MergedDictionaries.First(
            static item => item.ThemeDictionaries.TryGetValue("Light", out var theme)
                && theme is ResourceDictionary resources
                && resources.ContainsKey("MomentsNativeCaptionColor"))
            .ThemeDictionaries[
                _root.ActualTheme == ElementTheme.Dark ? "Default" : "Light"];
        var background = (Windows.UI.Color)dictionary["MomentsNativeCaptionColor"];
        var text = (Windows.UI.Color)dictionary["MomentsNativeCaptionTextColor"];
        return NativeCaptionPalette.Resolve(false,
            NativeCaptionPalette.ColorRef(background.R, background.G, background.B),
            NativeCaptionPalette.ColorRef(text.R, text.G, text.B));
    }

    public void Apply()
    {
        // These caption attributes are only used from Windows build 22000 onward, so earlier
        // builds skip the calls.
        if (_closed || !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22_000))
            return;
        var palette = Palette();
        var background = palette.Background;
        var text = palette.Text;
        var backgroundResult = DwmSetWindowAttribute(_window, CaptionColor, ref background, 4);
        var textResult = DwmSetWindowAttribute(_window, TextColor, ref text, 4);
        // A negative HRESULT from either call counts as a failure, so a half-applied pair is never
        // recorded as accepted.
        _acceptedPalette = backgroundResult < 0 || textResult < 0 ? null : palette;
    }

    internal bool Verify()
    {
        // Builds older than 22000 never apply colors, so there is nothing to check and the result
        // is true.
        if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22_000))
            return true;
        if (_closed)
            return false;
        var palette = Palette();
        return _acceptedPalette is { } accepted && accepted == palette;
    }

    private void Loaded(object sender, RoutedEventArgs args) => Apply();
    private void ThemeChanged(FrameworkElement sender, object args) => Apply();
    /// <summary>
    /// Queued onto the root's dispatcher so that Apply, which reads XAML resources and ActualTheme,
    /// runs on that element's thread.
    /// </summary>
    private void ContrastChanged(ThemeSettings sender, object args) =>
        _root.DispatcherQueue.TryEnqueue(Apply);

    public void Dispose()
    {
        _closed = true;
        _root.ActualThemeChanged -= ThemeChanged;
        _root.Loaded -= Loaded;
        _themeSettings.Changed -= ContrastChanged;
    }
}

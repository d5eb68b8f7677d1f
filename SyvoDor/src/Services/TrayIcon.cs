using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace SyvoDor.Services;

/// <summary>
/// The notification-area icon of a window that runs in the background: a click opens the window,
/// the right-click menu opens it, takes a screenshot or quits. The shell reports clicks as a
/// message to the window, so the icon subclasses the window (as ScreenshotHotkey does) to see them.
/// </summary>
internal sealed class TrayIcon : IDisposable
{
    private const uint Callback = 0x8000 + 0x54; // WM_APP + 'T'
    private const uint Add = 0, Delete = 2; // NIM_ADD, NIM_DELETE
    private const uint MessageFlag = 1, IconFlag = 2, TipFlag = 4; // NIF_*
    private const int OpenCommand = 1, CaptureCommand = 2, QuitCommand = 3;
    private readonly nint _window;
    private readonly nint _icon;
    private readonly bool _ownsIcon;
    private readonly SubclassProc _callback;
    private readonly Action _open, _quit;
    private readonly Action? _capture;
    private readonly uint _taskbarCreated;
    private readonly string _tip;
    private bool _disposed;

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")] internal static extern bool SetForegroundWindow(nint hwnd);
    [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIconW", CharSet = CharSet.Unicode)] private static extern bool Shell_NotifyIcon(uint message, ref NotifyIconData data);
    [DllImport("user32.dll", EntryPoint = "LoadImageW", CharSet = CharSet.Unicode)] private static extern nint LoadImage(nint instance, string name, uint type, int width, int height, uint flags);
    [DllImport("user32.dll", EntryPoint = "LoadIconW")] private static extern nint LoadIcon(nint instance, nint name);
    [DllImport("user32.dll", EntryPoint = "DestroyIcon")] private static extern bool DestroyIcon(nint icon);
    [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode)] private static extern uint RegisterWindowMessage(string name);
    [DllImport("user32.dll", EntryPoint = "CreatePopupMenu")] private static extern nint CreatePopupMenu();
    [DllImport("user32.dll", EntryPoint = "AppendMenuW", CharSet = CharSet.Unicode)] private static extern bool AppendMenu(nint menu, uint flags, nuint id, string? text);
    [DllImport("user32.dll", EntryPoint = "TrackPopupMenuEx")] private static extern int TrackPopupMenuEx(nint menu, uint flags, int x, int y, nint hwnd, nint parameters);
    [DllImport("user32.dll", EntryPoint = "DestroyMenu")] private static extern bool DestroyMenu(nint menu);
    [DllImport("user32.dll", EntryPoint = "GetCursorPos")] private static extern bool GetCursorPos(out NativePoint point);
    [DllImport("user32.dll", EntryPoint = "PostMessageW")] private static extern bool PostMessage(nint hwnd, uint message, nuint wParam, nint lParam);
    [DllImport("comctl32.dll", EntryPoint = "SetWindowSubclass")] private static extern bool SetWindowSubclass(nint hwnd, SubclassProc proc, nuint id, nuint data);
    [DllImport("comctl32.dll", EntryPoint = "RemoveWindowSubclass")] private static extern bool RemoveWindowSubclass(nint hwnd, SubclassProc proc, nuint id);
    [DllImport("comctl32.dll", EntryPoint = "DefSubclassProc")] private static extern nint DefSubclassProc(nint hwnd, uint message, nuint wParam, nint lParam);

    /// <param name="capture">The menu offers "Take screenshot" only when this is given.</param>
    internal TrayIcon(Window window, string tip, Action open, Action quit, Action? capture = null)
    {
        _window = WindowNative.GetWindowHandle(window);
        _open = open;
        _quit = quit;
        _capture = capture;
        // The tip holds at most 127 characters and a terminating zero.
        _tip = tip.Length > 127 ? tip[..127] : tip;
        // The app's own icon, at the small-icon size; the system's application icon if it is
        // missing, so the tray never shows an empty slot.
        _icon = LoadImage(0, Path.Combine(AppContext.BaseDirectory, "Assets", "Window.ico"), 1 /* IMAGE_ICON */, 16, 16, 0x10 /* LR_LOADFROMFILE */);
        _ownsIcon = _icon != 0;
        if (!_ownsIcon) _icon = LoadIcon(0, 32512 /* IDI_APPLICATION */);
        // Explorer broadcasts this message when it restarts; the icon must then be added again.
        _taskbarCreated = RegisterWindowMessage("TaskbarCreated");
        // Kept in a field so the collector can't take the delegate while native code calls it.
        _callback = Dispatch;
        if (!SetWindowSubclass(_window, _callback, 0x54524159 /* 'TRAY' */, 0))
            throw new InvalidOperationException("The notification area icon could not be attached.");
        if (!Notify(Add))
        {
            RemoveWindowSubclass(_window, _callback, 0x54524159);
            if (_ownsIcon) DestroyIcon(_icon);
            throw new InvalidOperationException("The notification area icon could not be shown.");
        }
    }

    private bool Notify(uint message)
    {
        var data = new NotifyIconData
        {
            Size = Marshal.SizeOf<NotifyIconData>(),
            Window = _window,
            Id = 1,
            Flags = MessageFlag | IconFlag | TipFlag,
            CallbackMessage = Callback,
            Icon = _icon,
            Tip = _tip,
            Info = "",
            InfoTitle = ""
        };
        return Shell_NotifyIcon(message, ref data);
    }

    private nint Dispatch(nint hwnd, uint message, nuint wParam, nint lParam, nuint id, nuint data)
    {
        try
        {
            if (!_disposed && message == Callback)
            {
                // Without a version set, lParam is the mouse message itself.
                switch ((uint)lParam)
                {
                    case 0x0202: // WM_LBUTTONUP
                        _open();
                        return 0;
                    case 0x0205: // WM_RBUTTONUP
                        ShowMenu();
                        return 0;
                }
            }
            else if (!_disposed && message == _taskbarCreated)
                Notify(Add);
        }
        // An exception must not cross back into native code; the click simply does nothing.
        catch (Exception exception) { InternalDiagnostics.Record("tray.click", exception); }
        return DefSubclassProc(hwnd, message, wParam, lParam);
    }

    private void ShowMenu()
    {
        var menu = CreatePopupMenu();
        if (menu == 0) return;
        try
        {
            AppendMenu(menu, 0, OpenCommand, "Open SyvoDor");
            if (_capture is not null) AppendMenu(menu, 0, CaptureCommand, "Take screenshot");
            AppendMenu(menu, 0x800 /* MF_SEPARATOR */, 0, null);
            AppendMenu(menu, 0, QuitCommand, "Quit SyvoDor");
            GetCursorPos(out var point);
            // The window must be in front while the menu shows, or the menu stays open after a
            // click elsewhere; the empty message afterwards lets it close properly.
            SetForegroundWindow(_window);
            var command = TrackPopupMenuEx(menu, 0x0100 /* TPM_RETURNCMD */ | 0x0002 /* TPM_RIGHTBUTTON */, point.X, point.Y, _window, 0);
            PostMessage(_window, 0 /* WM_NULL */, 0, 0);
            switch (command)
            {
                case OpenCommand: _open(); break;
                case CaptureCommand: _capture?.Invoke(); break;
                case QuitCommand: _quit(); break;
            }
        }
        finally { DestroyMenu(menu); }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Notify(Delete);
        RemoveWindowSubclass(_window, _callback, 0x54524159);
        if (_ownsIcon) DestroyIcon(_icon);
    }

    private delegate nint SubclassProc(nint hwnd, uint message, nuint wParam, nint lParam, nuint id, nuint data);

    [StructLayout(LayoutKind.Sequential)] private struct NativePoint { public int X, Y; }

    // NOTIFYICONDATAW in full, so its size is the one every supported Windows version accepts.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NotifyIconData
    {
        public int Size;
        public nint Window;
        public uint Id;
        public uint Flags;
        public uint CallbackMessage;
        public nint Icon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Tip;
        public uint State;
        public uint StateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string Info;
        public uint VersionOrTimeout;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string InfoTitle;
        public uint InfoFlags;
        public Guid Item;
        public nint BalloonIcon;
    }
}

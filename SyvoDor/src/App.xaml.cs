/*
 * Starts the app by waiting for the diagnostic collector, reading the command-line arguments, and
 * either opening a photo request in its own window or claiming the shared library instance key. A
 * later library launch hands its activation to the instance holding that key and exits, and the
 * holder then shows its window from the tray. Launch errors are logged and rethrown.
 */
using System;
using System.Linq;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using SyvoDor.Models;
using SyvoDor.Services;

namespace SyvoDor;

public partial class App : Application
{
    public static Window? MainWindowInstance { get; private set; }

    internal static bool IsFileLaunchSession { get; private set; }

    public App()
    {
        UnhandledException += (_, args) => DiagnosticLog.Write(args.Exception);
        InitializeComponent();
    }

    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        try
        {
            await DiagnosticTrace.WaitForCollectorAsync();
            var launchArgs = Environment.GetCommandLineArgs().Skip(1).ToArray();
            // Only a single argument equal to "--background" counts as a background launch; any
            // other arguments are passed to the parser.
            var launchingInBackground = launchArgs.SequenceEqual(["--background"]);
            var openedRequest = launchingInBackground ? null : PhotoOpenRequest.Parse(launchArgs);
            IsFileLaunchSession = openedRequest is not null;

            // File-launch and diagnostic sessions never register the key, so they can run beside
            // the library instance.
            if (openedRequest is null && !MainWindow.IsDiagnosticSession)
            {
                _libraryInstance = AppInstance.FindOrRegisterForKey("SyvoDor.Library");
                if (!_libraryInstance.IsCurrent)
                {
                    // A background launch that finds a running library exits without bringing that
                    // instance forward.
                    if (!launchingInBackground)
                        await _libraryInstance.RedirectActivationToAsync(AppInstance.GetCurrent().GetActivatedEventArgs());
                    Exit();
                    return;
                }

                // Captured on the launching thread so the Activated handler can queue ShowFromTray
                // back onto it.
                var dispatcher = DispatcherQueue.GetForCurrentThread();
                _libraryInstance.Activated += (_, _) =>
                    dispatcher.TryEnqueue(() => (MainWindowInstance as MainWindow)?.ShowFromTray());
            }

            MainWindowInstance = new MainWindow(openedRequest);
            DiagnosticTrace.AttachFrames(MainWindowInstance);
            MainWindowInstance.Activate();
            ((MainWindow)MainWindowInstance).InitializeBackground(launchingInBackground, false);
        }
        catch (Exception ex)
        {
            DiagnosticLog.Write(ex);
            // Rethrown after logging so the failure is not silently lost inside this async void
            // method.
            throw;
        }
    }

    private AppInstance? _libraryInstance;
}

using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Graphics;

namespace SyvoDor;

/// <summary>
/// The library's processing as it goes: one line per operation and the tail of its log, read from
/// the library back end when shown and then every two seconds while the window is visible.
/// </summary>
public sealed partial class ProcessingWindow : Window
{
    // The log view keeps the newest lines only; the back end keeps the full log.
    private const int KeptLog = 500;
    private readonly Func<CancellationToken, Task<ProcessingStatus>> _read;
    private readonly DispatcherQueueTimer _timer;
    private readonly NativeCaptionTint _caption;
    private readonly CancellationTokenSource _lifetime = new();
    private bool _reading;
    private bool _closed;

    internal ProcessingWindow(Window owner, ElementTheme theme, Func<CancellationToken, Task<ProcessingStatus>> read)
    {
        InitializeComponent();
        _read = read;
        Title = "SyvoDor · Processing";
        Root.RequestedTheme = theme;
        OperationList.ItemsSource = Operations;
        LogList.ItemsSource = Log;
        AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets", "Window.ico"));
        // Centred on the owner's display and capped to its work area, as the status window is.
        var area = DisplayArea.GetFromWindowId(owner.AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        var width = Math.Min(760, area.Width);
        var height = Math.Min(680, area.Height);
        AppWindow.MoveAndResize(new RectInt32(area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height));
        _caption = new NativeCaptionTint(this);
        _timer = DispatcherQueue.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(2);
        _timer.Tick += async (_, _) => await RefreshAsync();
        // Hidden (or not yet shown) it reads nothing; shown again it reads at once.
        AppWindow.Changed += (_, args) =>
        {
            if (args.DidVisibilityChange) SetVisible(AppWindow.IsVisible);
        };
        Closed += (_, _) =>
        {
            _closed = true;
            SetVisible(false);
            // A read still running ends here and writes nothing to the closed window.
            _lifetime.Cancel();
            _caption.Dispose();
        };
    }

    public BulkObservableCollection<ProcessingOperation> Operations { get; } = new();
    public BulkObservableCollection<ProcessingLogEntry> Log { get; } = new();
    /// <summary>True until the first state has been read.</summary>
    public bool IsPreparing { get; private set; } = true;
    public bool IsVisible { get; private set; }

    /// <summary>Each state read, e.g. for the status window's SetProcessing.</summary>
    internal event Action<ProcessingStatus>? StatusRead;

    /// <summary>"Review issues": the host opens the failed-media review for this state.</summary>
    internal event Action<ProcessingStatus>? ReviewRequested;

    /// <summary>
    /// "Read new files": runs the sources' pending file-metadata steps and returns how many ran.
    /// Nothing the back end would bill runs from here; the button is offered only while some
    /// source has such a step (SourcePendingWork.ShouldRun with FileMetadata).
    /// </summary>
    internal Func<CancellationToken, Task<int>>? ProcessPending { get; set; }

    private ProcessingStatus? _status;
    private bool _processing;

    internal void Show()
    {
        Activate();
        SetVisible(true);
    }

    private void SetVisible(bool visible)
    {
        visible &= !_closed;
        if (visible == IsVisible) return;
        IsVisible = visible;
        if (!visible)
        {
            _timer.Stop();
            return;
        }
        _timer.Start();
        _ = RefreshAsync();
    }

    internal async Task RefreshAsync()
    {
        // A slow back end is not asked again while it still owes an answer.
        if (_reading || _closed) return;
        _reading = true;
        try
        {
            var status = await _read(_lifetime.Token);
            if (!_closed) Present(status);
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception exception)
        {
            if (_closed) return;
            Notice.Message = "Couldn’t read the library’s processing state. It is tried again shortly. " + exception.Message;
            Notice.Severity = InfoBarSeverity.Error;
            Notice.IsOpen = true;
        }
        finally { _reading = false; }
    }

    internal void Present(ProcessingStatus status)
    {
        IsPreparing = false;
        Preparing.IsActive = false;
        Preparing.Visibility = Visibility.Collapsed;
        // A read that succeeds clears an earlier read error; other notices stay.
        if (Notice.Severity == InfoBarSeverity.Error && !_processing) Notice.IsOpen = false;
        Heading.Text = status.Running ? "Processing is running" : status.Phase;
        Summary.Text = $"{status.ErrorSummary}. {status.Message}";
        // The operations are records, so an unchanged list is left alone and the view keeps its
        // scroll position between reads.
        if (!Operations.SequenceEqual(status.Operations)) Operations.ReplaceAll(status.Operations);
        var (reset, lines) = ProcessingLogEntry.Merge(Log.Count > 0 ? Log[^1].Sequence : 0, status.Log);
        if (reset || Log.Count + lines.Length > KeptLog)
            Log.ReplaceAll((reset ? lines : Log.Concat(lines)).TakeLast(KeptLog));
        else
            foreach (var line in lines) Log.Add(line);
        _status = status;
        UpdateCommands();
        StatusRead?.Invoke(status);
    }

    private void UpdateCommands()
    {
        ReviewButton.IsEnabled = _status?.Sources.Any(work => work.HasIssues) == true;
        ProcessButton.IsEnabled = ProcessPending is not null && !_processing && _status is { Running: false } status
            && status.Sources.Any(work => work.ShouldRun(StartupProcessingMode.FileMetadata));
    }

    private void ReviewClick(object sender, RoutedEventArgs e)
    {
        if (_status is { } status) ReviewRequested?.Invoke(status);
    }

    private async void ProcessClick(object sender, RoutedEventArgs e)
    {
        if (ProcessPending is not { } process || _processing) return;
        _processing = true;
        UpdateCommands();
        try
        {
            var steps = await process(_lifetime.Token);
            if (_closed) return;
            Notice.Message = steps == 1 ? "1 folder was read." : $"{steps:N0} folders were read.";
            Notice.Severity = InfoBarSeverity.Success;
            Notice.IsOpen = true;
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception exception)
        {
            if (_closed) return;
            // A warning, as MainPage shows it: the next read clears only a read error.
            Notice.Message = "Reading new files stopped. " + exception.Message;
            Notice.Severity = InfoBarSeverity.Warning;
            Notice.IsOpen = true;
        }
        finally
        {
            _processing = false;
            if (!_closed)
            {
                UpdateCommands();
                await RefreshAsync();
            }
        }
    }

    private async void RefreshClick(object sender, RoutedEventArgs e) => await RefreshAsync();
    private void CloseClick(object sender, RoutedEventArgs e) => Close();
}

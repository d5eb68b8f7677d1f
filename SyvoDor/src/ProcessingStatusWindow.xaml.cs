/*
 * Shows saved failed media in a WinUI window, lets the user hide videos and choose whether
 * unconfirmed results count, then retry selected or all eligible files or exclude selected ones.
 * LoadAsync reads pages through the injected read delegate into _items. VisibleItems projects
 * _items into the list, and retry and exclusion hand FailedMediaSelection arrays to the other two
 * delegates. The owner calls Present to show a snapshot and start the first load, SetProcessing
 * when its job state changes, and ClosePermanently to close. The flags _loaded, _busy, _processing
 * and _closed are shared, and UpdateActions reads them to enable or disable every command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Models;
using SyvoDor.Services;
using Windows.Graphics;

namespace SyvoDor;

public sealed partial class ProcessingStatusWindow : Window
{
    private readonly NativeCaptionTint _caption;
    private readonly Func<FailedMediaSelection[], Task<FailedMediaExclusionResult>> _exclude;
    private readonly List<FailedMediaReviewItem> _items = new();
    /// <summary>
    /// Reads one page of affected media starting at an offset. LoadAsync calls it repeatedly until
    /// the returned page reports no more items.
    /// </summary>
    private readonly Func<int, CancellationToken, Task<FailedMediaReviewPage>> _read;
    private readonly Func<FailedMediaSelection[], bool, bool, Task> _retry;
    /// <summary>
    /// Cancellation source of the current load. It stays null until the first LoadAsync, which is
    /// how Present starts only one automatic load.
    /// </summary>
    private CancellationTokenSource? _loading;
    private bool _closed;
    /// <summary>
    /// True only after every page has loaded without error. It is reset at the start of each load.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Set by the owner when an external processing job is running. While true, all retry and
    /// exclude commands stay disabled.
    /// </summary>
    private bool _processing;

    /// <summary>
    /// Builds the window from injected delegates, so this class never reads or writes saved state
    /// itself. The delegates' results only drive what the window shows.
    /// </summary>
    internal ProcessingStatusWindow(
        Window owner,
        ElementTheme theme,
        bool excludeVideos,
        Func<int, CancellationToken, Task<FailedMediaReviewPage>> read,
        Func<FailedMediaSelection[], bool, bool, Task> retry,
        Func<FailedMediaSelection[], Task<FailedMediaExclusionResult>> exclude,
        bool includeUnconfirmed = true)
    {
        InitializeComponent();
        _read = read;
        _retry = retry;
        _exclude = exclude;
        Title = "SyvoDor · Processing results";
        ExtendsContentIntoTitleBar = false;
        // Ensure all materials and controls share the same snapshotted theme as the page that opened us.
        Root.RequestedTheme = theme;
        ExcludeVideos.IsChecked = excludeVideos;
        IncludeUncertain.IsChecked = includeUnconfirmed;
        // A video filter change must rebuild the list. A consent change only alters which items
        // are eligible, so it just re-evaluates actions.
        ExcludeVideos.Checked += FiltersChanged;
        ExcludeVideos.Unchecked += FiltersChanged;
        IncludeUncertain.Checked += ConsentChanged;
        IncludeUncertain.Unchecked += ConsentChanged;
        Root.Loaded += (_, _) => RefreshActions();
        // Re-checking on every activation except deactivation keeps button states current after
        // the user returns from another window.
        Activated += (_, args) =>
        {
            if (args.WindowActivationState != WindowActivationState.Deactivated)
                RefreshActions();
        };
        AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets", "Window.ico"));
        // Centers the window on the owner's display, clamped to the work area. For example, a
        // 1920x1040 area at the origin gives 900x850 at x=510 and y=95.
        var area = DisplayArea.GetFromWindowId(owner.AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        var width = Math.Min(900, area.Width);
        var height = Math.Min(850, area.Height);
        AppWindow.MoveAndResize(new RectInt32(area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height));
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.PreferredMinimumWidth = Math.Min(600, area.Width);
            presenter.PreferredMinimumHeight = Math.Min(720, area.Height);
        }

        _caption = new NativeCaptionTint(this);
        // While a retry or exclusion is awaited, user closes are refused so the request is not
        // abandoned mid-flight.
        AppWindow.Closing += (_, args) =>
        {
            if (_busy) args.Cancel = true; // Model owns the final decision through ClosePermanently.
        };
        Closed += (_, _) =>
        {
            // Marking the window closed first lets pending callbacks and the finally blocks skip
            // UI updates. Cancelling stops an in-flight page loop.
            _closed = true;
            _loading?.Cancel();
            _caption.Dispose();
        };
    }

    /// <summary>
    /// Holds the most recent LoadAsync task so callers can await the load, and starts as a
    /// completed task.
    /// </summary>
    internal Task? Loading { get; private set; } = Task.CompletedTask;

    internal void Present(ProcessingSnapshot? snapshot, bool processing)
    {
        _processing = processing;
        // Without a snapshot the window shows saved results. Otherwise a running job takes
        // precedence over the snapshot's phase text.
        Heading.Text = snapshot is null ? "Saved processing results" : snapshot.Running ? "Processing is still running" : snapshot.Phase;
        Summary.Text = snapshot is null
            ? "Review saved issues and choose exactly which files to retry."
            : $"{snapshot.ErrorSummary}. {snapshot.Message}";
        // The property pattern yields a log path only when it is non-null and non-empty. Otherwise
        // the line is collapsed.
        Diagnostics.Text = snapshot?.LastRunLogPath is { Length: > 0 } log ? $"Diagnostic log: {log}" : "";
        Diagnostics.Visibility = Diagnostics.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        RefreshActions();
        Activate();
        // LoadAsync assigns _loading before its first await, so repeated Present calls reuse the
        // existing list instead of reloading.
        if (_loading is null)
            Loading = LoadAsync();
    }

    internal void SetProcessing(bool processing)
    {
        _processing = processing;
        RefreshActions();
    }

    /// <summary>
    /// Lazily evaluated, so each enumeration rereads the checkbox. The video match ignores case.
    /// </summary>
    private IEnumerable<FailedMediaReviewItem> VisibleItems => _items.Where(item =>
        ExcludeVideos.IsChecked != true || !item.MediaType.Equals("Video", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Items whose State is exactly "Uncertain" are retryable only with explicit consent. All other
    /// states are always eligible.
    /// </summary>
    private bool Eligible(FailedMediaReviewItem item) => item.State != "Uncertain" || IncludeUncertain.IsChecked == true;

    private bool _actionsQueued;
    private bool _busy;

    /// <summary>
    /// Updates immediately, then queues one low-priority re-run so selection changes applied later
    /// in the same turn are reflected. If TryEnqueue fails, the flag stays false and the next call
    /// tries again.
    /// </summary>
    private void RefreshActions()
    {
        if (_closed)
            return;
        UpdateActions();
        if (_actionsQueued)
            return; // Coalesce one dependency and multi-select change into the next UI turn.
        _actionsQueued = DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            _actionsQueued = false;
            if (!_closed)
                UpdateActions();
        });
    }

    private void UpdateActions()
    {
        if (_closed)
            return;
        var selected = MediaList.SelectedItems.Cast<FailedMediaReviewItem>().ToArray();
        var visible = VisibleItems.ToArray();
        var eligible = visible.Count(Eligible);
        // Retry and exclude require a finished load, no pending request and no external job.
        // Refresh, filters, list and Close depend only on _busy.
        var commands = _loaded && !_busy && !_processing;
        RetrySelected.IsEnabled = commands && selected.Length > 0 && selected.All(Eligible);
        RetryAll.IsEnabled = commands && eligible > 0;
        // Exclusion ignores eligibility but accepts only 1 to 500 selected items per request.
        ExcludeItem.IsEnabled = commands && selected.Length is > 0 and <= 500;
        RefreshButton.IsEnabled = !_busy;
        ExcludeVideos.IsEnabled = IncludeUncertain.IsEnabled = !_busy;
        MediaList.IsEnabled = !_busy;
        CloseButton.IsEnabled = !_busy;

        // Explain each disabled action without relying on tooltips (important for keyboard/screen readers).
        var reason = !_loaded ? Notice.Severity == InfoBarSeverity.Error
                ? "The list could not be loaded. Use Refresh before retrying."
                : "Loading affected media. Retry becomes available when loading finishes."
            : _processing
                ? "Wait for the current processing job to finish."
                : _busy
                    ? "Saving your request. Please wait."
                    : visible.Length == 0 && _items.Count > 0 && ExcludeVideos.IsChecked == true
                        ? "The affected files are videos hidden by Exclude videos. Uncheck it to include them."
                        : visible.Length > 0 && eligible == 0
                            ? $"All {visible.Length:N0} remaining files have unconfirmed results. Check ‘Include unconfirmed results’ to retry them; they may already have been billed."
                            : selected.Any(item => !Eligible(item))
                                ? "Selected unconfirmed results are excluded. Check ‘Include unconfirmed results’ to retry them."
                                : IncludeUncertain.IsChecked == true && visible.Any(item => item.State == "Uncertain")
                                    ? "Unconfirmed attempts are included. Click a retry button to start; provider charges may be repeated."
                                    : "";
        // Before loading finishes only the reason is shown. The newline is added only when both
        // the counts and a reason are present.
        SelectionText.Text = (_loaded ? $"{selected.Length:N0} selected · {eligible:N0} eligible for Retry All" : "") +
                             (reason.Length > 0 ? (_loaded ? "\n" : "") + reason : "");
        AutomationProperties.SetHelpText(RetryAll, reason);
    }

    private void Filter()
    {
        // Selection is cleared before the source is replaced, so a retry or exclusion never
        // targets items that are now hidden.
        MediaList.SelectedItems.Clear();
        MediaList.ItemsSource = VisibleItems.ToArray();
        RefreshActions();
    }

    private void ShowNotice(string message, InfoBarSeverity severity = InfoBarSeverity.Informational)
    {
        Notice.Message = message;
        Notice.Severity = severity;
        Notice.IsOpen = true;
    }

    internal async Task LoadAsync(string? notice = null)
    {
        // Starting a new load supersedes the previous one. Its source is cancelled and disposed
        // before the list is cleared.
        _loading?.Cancel();
        _loading?.Dispose();
        var cancellation = new CancellationTokenSource();
        _loading = cancellation;
        _loaded = false;
        _items.Clear();
        Filter();
        ShowNotice("Loading affected media…");
        try
        {
            var seen = new HashSet<string>();
            var offset = 0;
            while (true)
            {
                // WaitAsync lets cancellation abandon a read even if the delegate does not observe
                // the token.
                var page = await _read(offset, cancellation.Token).WaitAsync(cancellation.Token);
                cancellation.Token.ThrowIfCancellationRequested();
                if (page.Total > 10000)
                    // Never review or retry a different subset from the bounded model.
                    throw new InvalidOperationException("More than 10,000 affected files; narrow the saved selection before retrying. Nothing was retried.");
                foreach (var item in page.Items)
                {
                    // SourceId plus Id must be unique across pages. A repeat means the underlying
                    // list shifted between reads, so the whole load fails rather than showing a
                    // mixed set.
                    if (!seen.Add(item.SourceId + ":" + item.Id))
                        throw new InvalidOperationException("The list changed while loading. Refresh before retrying.");
                    item.PreparePreview();
                    _items.Add(item);
                }
                if (!page.HasMore)
                    break;
                // The offset must strictly advance. For example, offset 0 returning NextOffset 200
                // with more pending reads at 200 next, while NextOffset 0 would loop forever.
                if (page.NextOffset <= offset)
                    throw new InvalidOperationException("The affected-media list could not finish loading. Refresh to try again.");
                offset = page.NextOffset;
            }
            _loaded = true;
            Filter();
            ShowNotice(notice ?? (_items.Count == 0
                ? "No saved failed media needs review."
                : $"{_items.Count:N0} affected files. Select files below, or choose Retry All. Nothing is retried automatically."));
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            if (!cancellation.IsCancellationRequested && !_closed)
                ShowNotice("Could not load all affected media. Refresh to try again. " + exception.Message, InfoBarSeverity.Error);
        }
        finally
        {
            // Only the latest load refreshes actions, which stops a superseded load from
            // overwriting state.
            if (!_closed && ReferenceEquals(_loading, cancellation))
                RefreshActions();
        }
    }

    private async Task RetryAsync(bool all)
    {
        // Rechecked because clicks can arrive after state changed but before the queued
        // UpdateActions ran.
        if (_closed || !_loaded || _busy || _processing)
            return;
        if (all ? !RetryAll.IsEnabled : !RetrySelected.IsEnabled)
            return;
        // Retry All sends every visible eligible item. Retry Selected sends the selection, which
        // the button only allows when every selected item is eligible.
        var visibleTargets = all
            ? VisibleItems.Where(Eligible)
            : MediaList.SelectedItems.Cast<FailedMediaReviewItem>();
        var targets = visibleTargets
            .Select(item => new FailedMediaSelection(item.Id, item.SourceId)).ToArray();
        // Checkbox states are captured now and passed along, so the delegate receives the choices
        // in effect when the request was made.
        var includeUnconfirmed = IncludeUncertain.IsChecked == true;
        var excludeVideos = ExcludeVideos.IsChecked == true;
        _busy = true;
        RefreshActions();
        ShowNotice($"Preparing retry for {targets.Length:N0} files…");
        try
        {
            await _retry(targets, includeUnconfirmed, excludeVideos);
        }
        catch (Exception exception)
        {
            if (!_closed)
                ShowNotice("Retry did not start or could not finish. Saved progress is retained. Refresh before trying again. " + exception.Message, InfoBarSeverity.Error);
        }
        finally
        {
            // The list is not reloaded after a retry, and the owner reports progress through
            // SetProcessing.
            _busy = false;
            RefreshActions();
        }
    }

    /// <summary>
    /// Declared async void as an event handler, so every failure is caught here rather than
    /// escaping to the dispatcher.
    /// </summary>
    private async void ExcludeClick(object sender, RoutedEventArgs e)
    {
        if (!ExcludeItem.IsEnabled)
            return;
        var selected = MediaList.SelectedItems.Cast<FailedMediaReviewItem>()
            .Select(item => new FailedMediaSelection(item.Id, item.SourceId)).ToArray();
        _busy = true;
        RefreshActions();
        try
        {
            var result = await _exclude(selected);
            // The reload is awaited inside try, so _busy stays true until the refreshed list and
            // the exclusion counts are shown.
            await LoadAsync($"Excluded {result.Excluded:N0} files; {result.Skipped:N0} skipped, {result.Errors:N0} errors. Originals and saved results were kept.");
        }
        catch (Exception exception)
        {
            if (!_closed)
                ShowNotice("Could not confirm exclusions. Refresh to check saved state. " + exception.Message, InfoBarSeverity.Error);
        }
        finally
        {
            _busy = false;
            RefreshActions();
        }
    }

    /// <summary>
    /// Starting a new load cancels any load still running.
    /// </summary>
    private void RefreshClick(object sender, RoutedEventArgs e) => Loading = LoadAsync();

    private void FiltersChanged(object sender, RoutedEventArgs e)
    {
        Filter();
    }

    private void ConsentChanged(object sender, RoutedEventArgs e)
    {
        RefreshActions();
    }

    private void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RefreshActions();
    }

    private async void RetrySelectedClick(object sender, RoutedEventArgs e) => await RetryAsync(false);
    private async void RetryAllClick(object sender, RoutedEventArgs e) => await RetryAsync(true);
    private void CloseClick(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Clearing _busy first lets the AppWindow.Closing handler accept this close even while a
    /// request is pending.
    /// </summary>
    internal void ClosePermanently()
    {
        // Allow an explicit close after the model decides no retry is running.
        _busy = false;
        Close();
    }
}

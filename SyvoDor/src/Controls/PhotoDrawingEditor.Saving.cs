/*
 * Saves the edited photo as a PNG copy and runs the done-and-close flow. OpenDoneAndCloseAsync
 * shows a choice dialog, sends the primary choice to SaveOriginalAsync and the other choice to
 * SaveAsync with a file picker, and closes only after a successful save. SaveAsync snapshots the
 * current drawing, marks the editor busy, then picks or reuses a destination. It refuses to write
 * over the protected original and encodes through PhotoDrawingService. Both methods capture
 * _session before awaiting and compare it afterwards, so results that arrive after the editor was
 * reset or deactivated are dropped.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Models;
using SyvoDor.Services;

namespace SyvoDor.Controls;

public sealed partial class PhotoDrawingEditor
{
    private async Task<bool> OpenDoneAndCloseAsync()
    {
        if (!CanExport || _closing)
            return false;
        // _closing blocks a second dialog while this one is pending, and the finally block clears
        // it on every exit, including the early returns.
        _closing = true;
        try
        {
            int openedSession = _session;
            ContentDialog dialog = CreateDoneDialog();
            ContentDialogResult choice = DoneDecisionForVerification is { } decide
                ? await decide(dialog)
                : await dialog.ShowAsync();
            // None means the dialog was dismissed without a choice, so nothing is saved and the
            // editor stays open.
            if (!IsActive || openedSession != _session || choice == ContentDialogResult.None)
                return false;
            // Only an explicit accepted replacement mutates the opened original.
            bool saved;
            if (choice == ContentDialogResult.Primary)
                saved = await SaveOriginalAsync();
            else
                saved = await SaveAsync(chooseDestination: true);
            if (!saved || !IsActive || openedSession != _session)
                return false;
            // Only the Secondary path reports the saved copy's path to CopySavedForExit listeners
            // before closing.
            if (choice == ContentDialogResult.Secondary && _savedCopyPath is { } savedCopy)
                CopySavedForExit?.Invoke(savedCopy);
            Close();
            return true;
        }
        finally
        {
            _closing = false;
            if (IsActive)
                DrawingCanvas.Focus(FocusState.Programmatic);
        }
    }

    private async Task<bool> SaveAsync(bool chooseDestination)
    {
        if (!CanExport || _source is not { } source || _history is not { } history
            || _stamp is not { } stamp || _lifetime is not { } lifetime)
            return false;
        // The snapshot is taken before any await, so the file written and the later _saved value
        // are the same history state.
        PhotoDrawing exported = history.Current;
        int session = _session;
        var cancellation = lifetime.Token;
        _busy = true;
        CancelGesture();
        UpdateCommands();
        try
        {
            // Passing false reuses the last saved copy path, and the picker opens only when no
            // copy has been saved yet.
            string? destination = chooseDestination ? null : _savedCopyPath;
            if (destination is null)
            {
                var picker = new Microsoft.Windows.Storage.Pickers.FileSavePicker(XamlRoot.ContentIslandEnvironment.AppWindowId)
                {
                    SuggestedStartLocation = Microsoft.Windows.Storage.Pickers.PickerLocationId.PicturesLibrary,
                    SuggestedFileName = SuggestedExportName ?? Path.GetFileNameWithoutExtension(source.Name) + "-annotated",
                    DefaultFileExtension = ".png",
                };
                picker.FileTypeChoices.Add("PNG image", new List<string> { ".png" });
                // A cancelled picker yields a null path, which ends the save with false.
                destination = DestinationForVerification is { } choose
                    ? await choose()
                    : (await picker.PickSaveFileAsync())?.Path;
            }
            if (destination is null || !IsActive || session != _session)
                return false;
            Notice("Saving full-resolution copy…", InfoBarSeverity.Informational);
            string? protectedOriginal = OriginalProtectedFromExport;
            // Keep the protected original open for the lifetime of the encode.
            var protectedSource = protectedOriginal is not null && File.Exists(protectedOriginal)
                ? File.OpenHandle(protectedOriginal, FileMode.Open, FileAccess.Read, FileShare.Read)
                : null;
            try
            {
                // Full paths are compared case-insensitively, then the identity from the open
                // handle is checked as well, so a destination is tested both by its path text and
                // by the file it resolves to.
                if (protectedOriginal is not null
                    && string.Equals(Path.GetFullPath(destination), Path.GetFullPath(protectedOriginal), StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Choose a different file. Paint keeps the opened original untouched.");
                if (protectedSource is not null)
                    PhotoCropService.EnsureDifferentFile(PhotoCropService.Identity(protectedSource), destination, "Choose a different file. Paint keeps the opened original untouched.");
                await PhotoDrawingService.SaveAsync(source, destination, _crop, exported, stamp, cancellation);
            }
            finally { protectedSource?.Dispose(); protectedSource = null; }
            // If the session changed during the encode, the file is still written and true is
            // returned, but the editor state and notice are left alone.
            bool stillCurrent = session == _session && IsActive;
            if (stillCurrent)
            {
                _saved = exported; _savedCopyPath = destination;
                Notice($"Saved: {Path.GetFileName(destination)} · Original unchanged", InfoBarSeverity.Success);
                ToolTipService.SetToolTip(DrawingNotice, destination);
            }
            return true;
        }
        catch (OperationCanceledException) { return false; }
        catch (Exception ex)
        {
            // Only messages with these two prefixes are shown as they are, and any other failure
            // gets the generic text.
            if (IsActive && session == _session)
                Notice(ex.Message.StartsWith("Choose a different file.")
                        || ex.Message.StartsWith("The original photo changed")
                    ? ex.Message
                    : "The copy could not be saved. Check the destination and try again.", InfoBarSeverity.Error);
            return false;
        }
        finally
        {
            // Busy is cleared only for the same active session, because a newer session owns its
            // own command state.
            if (IsActive && session == _session)
            {
                _busy = false;
                UpdateCommands();
            }
        }
    }
}

/*
 * Handles three workspace commands, each built around a ContentDialog: saving a named checkpoint,
 * granting or revoking a connected agent's access to the loaded project, and adding a manual music
 * cue at the playhead. They share the loaded project and its path, the engine and
 * ProjectDirectory. Checkpoints go through the engine inside RunAsync and then reload the project.
 * The access dialog either revokes access or turns the ticked boxes into permission flags, enables
 * a 24-hour connection, and shows a launch command plus a separate token to copy. Cues are
 * committed as a single SetCue operation.
 */
#pragma warning disable CS0114, CS0169, CS0438, CS0627, CS1591, CS8669, IDE0028, IDE0049, IDE0300, IDE0305, IDE1006, NETSDK1159
namespace SyvoDor.Controls
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Windows.ApplicationModel.DataTransfer;
    using global::Windows.Storage.Pickers;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls;
    using global::SyvoDor.Editor.Core;
    using global::SyvoDor.Editor.Media;
    using global::SyvoDor.Editor.Connector;

    public sealed partial class EditorWorkspace : global::Microsoft.UI.Xaml.Controls.UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        // Wired as the "Save a checkpoint" command; the name Snapshot belongs to the property that
        // returns the loaded project.
        async void CheckpointClicked(object sender, RoutedEventArgs e)
        {
            // Both an engine and a loaded project are required; otherwise the click does nothing.
            if (_engine is not null && _project is not null)
            {
                var name = new TextBox { Header = "Checkpoint name", Text = "Before the next edit", MaxLength = 120 };
                // Cancel, dismissing the dialog or a blank name ends without saving; MaxLength
                // caps the name at 120 characters.
                if (await new ContentDialog { XamlRoot = XamlRoot, Title = "Save a checkpoint", Content = name, PrimaryButtonText = "Save checkpoint", CloseButtonText = "Cancel" }.ShowAsync() == ContentDialogResult.Primary && !string.IsNullOrWhiteSpace(name.Text))
                    await RunAsync(async () =>
                    {
                        // The checkpoint records the revision on screen; the engine refuses it if
                        // the project moved on meanwhile. Saving one advances the revision, so the
                        // project is read again.
                        var engine = _engine;
                        // The engine and revision are copied into locals so the background lambda
                        // uses the values taken when the dialog closed.
                        var revision = _project.Revision;
                        // Trimming is safe here because the whitespace check above guarantees at
                        // least one visible character remains.
                        var label = name.Text.Trim();
                        // Each save gets a fresh GUID in "N" format, which is 32 hex digits with
                        // no hyphens.
                        await Task.Run(() => engine.SaveCheckpoint(revision, label, Guid.NewGuid().ToString("N")));
                        await ReloadProjectAsync();
                        Notice("Checkpoint saved · " + label, InfoBarSeverity.Success);
                    });
            }
        }
        /// <summary>
        /// The agent disclosure: says what a connected agent may do, takes the permissions, and
        /// enables (or revokes) the project's scoped connection; true once access is enabled.
        /// </summary>
        private async Task<bool> EnsureAgentDisclosureAsync()
        {
            if (_project is null) return false;
            // Both paths are normalized and compared case-insensitively, so a project opened from
            // any folder other than its managed location for this Id gets the notice and no
            // dialog.
            if (_projectPath is null || !string.Equals(Path.GetFullPath(_projectPath), Path.GetFullPath(EditorConnectionAccess.ProjectPath(ProjectDirectory, _project.Id)), StringComparison.OrdinalIgnoreCase))
            {
                Notice("This project is outside the local managed project folder. Open a project from Recent projects to enable its scoped agent connection.", InfoBarSeverity.Informational);
                return false;
            }
            var render = UsageCheckBox("Allow local preview rendering and export (no uploads)");
            var undoRedo = UsageCheckBox("Allow the agent to undo/redo committed edits");
            var applyApproved = UsageCheckBox("Allow the agent to apply already-approved proposals");
            var inspectMedia = UsageCheckBox("Allow bounded frames, audio and excerpts from registered sources");
            var deliverMedia = UsageCheckBox("Allow this agent to receive extracted media (may leave this computer)");
            var reportStatus = UsageCheckBox("Allow this agent to report progress to the configured Status Endpoint");
            // Status reporting stays selectable only if the configuration reads and, when enabled,
            // validates; any exception greys the box out.
            try
            {
                var status = global::SyvoDor.Editor.Connector.StatusEndpoint.StatusEndpointConfiguration.Read(ProjectDirectory, _project.Id);
                reportStatus.IsEnabled = status.Enabled;
                if (status.Enabled) status.Validate();
            }
            catch { reportStatus.IsEnabled = false; }
            // These two handlers keep the boxes consistent: ticking delivery also ticks
            // inspection, and clearing inspection also clears delivery.
            deliverMedia.Checked += (_, _) => inspectMedia.IsChecked = true;
            inspectMedia.Unchecked += (_, _) => deliverMedia.IsChecked = false;
            var options = new StackPanel { Spacing = 12, MaxWidth = 440 };
            options.Children.Add(new TextBlock { Text = "A connected agent can read this project and propose edits. Only you can approve proposals. Access expires after 24 hours and applies to this project only. No paid models or uploads are started.", TextWrapping = TextWrapping.Wrap });
            options.Children.Add(render); options.Children.Add(undoRedo); options.Children.Add(applyApproved);
            options.Children.Add(inspectMedia); options.Children.Add(deliverMedia); options.Children.Add(reportStatus);
            options.Children.Add(new TextBlock { Text = "Extraction prepares bounded media on this computer. Delivery additionally allows your chosen agent to retrieve those bytes; a cloud-hosted agent may send them to its model. Both choices are off by default. No footage is uploaded or delivered automatically, and paid analysis and media publishing are not authorized. Progress reporting sends only the agent's explicit summary and evidence references to this project's assigned task.", TextWrapping = TextWrapping.Wrap, FontSize = 12 });
            var choice = await new ContentDialog { XamlRoot = XamlRoot, Title = "Connect an external agent", Content = new ScrollViewer { Content = options, MaxHeight = 430 }, PrimaryButtonText = "Enable connection", SecondaryButtonText = "Disable access", CloseButtonText = "Cancel" }.ShowAsync();
            // The secondary button revokes access and returns false whether or not the revoke
            // succeeded.
            if (choice == ContentDialogResult.Secondary)
            {
                try
                {
                    await Task.Run(() => EditorConnectionAccess.Revoke(ProjectDirectory, _project.Id));
                    Notice("Agent access disabled for this project.", InfoBarSeverity.Informational);
                }
                catch (Exception ex) { ShowFailure(ex); }
                return false;
            }
            // Cancel or dismissal returns false and changes nothing.
            if (choice != ContentDialogResult.Primary) return false;
            try
            {
                // Read and Propose are always granted. For example, ticking only the render box
                // yields Read | Propose | Render.
                var permissions = EditorPermissions.Read | EditorPermissions.Propose;
                if (applyApproved.IsChecked == true) permissions |= EditorPermissions.ApplyApproved;
                if (render.IsChecked == true) permissions |= EditorPermissions.Render;
                if (undoRedo.IsChecked == true) permissions |= EditorPermissions.Undo;
                if (inspectMedia.IsChecked == true) permissions |= EditorPermissions.InspectMedia;
                // Delivery always adds InspectMedia as well, so the granted flags never hold
                // DeliverMedia alone, even if the two boxes were out of step.
                if (deliverMedia.IsChecked == true) permissions |= EditorPermissions.InspectMedia | EditorPermissions.DeliverMedia;
                // IsEnabled is checked as well so a box that was greyed out cannot add
                // ReportProgress.
                if (reportStatus.IsChecked == true && reportStatus.IsEnabled) permissions |= EditorPermissions.ReportProgress;
                // Enable runs off the UI thread and returns the token shown in the next dialog. Any
                // failure from here on is reported through ShowFailure, and no dialog appears.
                var token = await Task.Run(() => EditorConnectionAccess.Enable(ProjectDirectory, _project.Id, permissions, TimeSpan.FromHours(24)));
                // The command-line tool is expected in the application's base directory.
                var cli = Path.Combine(AppContext.BaseDirectory, "SyvoDor.Editor.Cli.exe");
                // The script reads the token as a secure string, moves it into the
                // SYVODOR_EDITOR_TOKEN environment variable, removes the variable holding it, and
                // empties the clipboard before starting the tool. The token itself never appears
                // in the command text; only the project Id and the quoted paths do.
                var command = "$editorSecret = Read-Host 'Paste the editor token' -AsSecureString" + Environment.NewLine
                    + "$env:SYVODOR_EDITOR_TOKEN = [Net.NetworkCredential]::new('', $editorSecret).Password" + Environment.NewLine
                    + "Remove-Variable editorSecret" + Environment.NewLine
                    + "Set-Clipboard -Value ''" + Environment.NewLine
                    + "& " + QuoteLiteral(cli) + " --project " + _project.Id.ToString() + " --root " + QuoteLiteral(ProjectDirectory);
                var commandBox = new TextBox { Text = command, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, MinWidth = 280, MaxHeight = 220 };
                var copyCommand = new Button { Content = "Copy launch command" };
                // Each click builds a new DataPackage and places only the launch command on the
                // clipboard.
                copyCommand.Click += (_, _) => { var package = new DataPackage(); package.SetText(command); Clipboard.SetContent(package); };
                var copyToken = new Button { Content = "Copy token for the secure prompt" };
                // The token is copied by a separate button, so it reaches the clipboard only on
                // request and the launch script clears it afterwards.
                copyToken.Click += (_, _) => { var package = new DataPackage(); package.SetText(token); Clipboard.SetContent(package); };
                var steps = new StackPanel { Spacing = 12 };
                steps.Children.Add(new TextBlock { Text = "1. Copy and run the launch command.\n2. When its secure prompt appears, copy the token below and paste it there.\nThe token is never part of the command or its history.", TextWrapping = TextWrapping.Wrap });
                steps.Children.Add(commandBox); steps.Children.Add(copyCommand); steps.Children.Add(copyToken);
                // The method waits until this dialog closes before it posts the notice and returns
                // true.
                await new ContentDialog { XamlRoot = XamlRoot, Title = "Agent access enabled · 24 hours", Content = steps, CloseButtonText = "Done" }.ShowAsync();
                Notice("Agent access is enabled for 24 hours. Only share the credential with your chosen assistant; approval remains in this editor.", InfoBarSeverity.Informational);
                return true;
            }
            catch (Exception ex) { ShowFailure(ex); return false; }
        }
        /// <summary>
        /// Adds a cue at the playhead after the user confirms a label and a lock choice in a
        /// dialog. Nothing happens if no project is loaded.
        /// </summary>
        async void AddCue(object sender, RoutedEventArgs e)
        {
            if (_project is not null)
            {
                var name = new TextBox { Header = "Cue label", Text = "Music entrance", MaxLength = 120 };
                var locked = new CheckBox { Content = "Lock this cue", IsChecked = true };
                var panel = new StackPanel { Spacing = 12 };
                // The dialog shows the cue time, formatted by Time from the playhead frame.
                panel.Children.Add(new TextBlock { Text = $"At project time {Time(Timeline.PlayheadFrame)}" });
                panel.Children.Add(name); panel.Children.Add(locked);
                var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = "Add a manual cue", Content = panel, PrimaryButtonText = "Add cue", CloseButtonText = "Cancel" };
                // The frame is read before the dialog opens, so the cue lands where the playhead
                // was at that moment even if it moves while the dialog is up.
                var atFrame = Timeline.PlayheadFrame;
                // A blank label or Cancel adds nothing. Unlike the checkpoint name, the label is
                // passed without trimming, along with a new Id and the lock choice.
                if (await dialog.ShowAsync() == ContentDialogResult.Primary && !string.IsNullOrWhiteSpace(name.Text))
                    await CommitAsync(new EditorOperation[] { new SetCue(new MusicCue(Guid.NewGuid(), atFrame, name.Text, locked.IsChecked == true, "User", 1)) });
            }
        }
    }
}

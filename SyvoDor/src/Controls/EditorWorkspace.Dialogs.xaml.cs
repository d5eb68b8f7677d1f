/*
 * Runs the editor workspace's dialog actions: importing media files through a picker, sending a
 * proposal adjustment to the Properties pane, adding or removing a cue binding for the selected
 * clip, and editing the story brief. Each handler returns early when the engine or project it
 * needs is missing. It then builds its UI in code and passes the resulting edits to CommitAsync as
 * an array of EditorOperation values. The cue-binding handler commits against the revision of the
 * snapshot it captured before opening its dialog, and errors inside its try blocks go to
 * ShowFailure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyvoDor.Editor.Core;
using SyvoDor.Models;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace : UserControl
{
    private async void ImportMedia_Click(object sender, RoutedEventArgs e)
    {
        // Nothing is imported while there is no engine or while _working is set.
        if (_engine == null || _working)
        {
            return;
        }

        FileOpenPicker filePicker = new FileOpenPicker();
        InitializePicker(filePicker);
        // The filter lists video, still image and audio extensions, so only those file types can
        // be picked.
        foreach (string extension in new[]
        {
            ".mp4", ".mov", ".mkv", ".m4v", ".avi", ".mts", ".m2ts", ".webm", ".jpg", ".jpeg",
            ".png", ".webp", ".bmp", ".wav", ".mp3", ".flac", ".m4a", ".aac"
        })
        {
            filePicker.FileTypeFilter.Add(extension);
        }

        IReadOnlyList<StorageFile> files = await filePicker.PickMultipleFilesAsync();
        // Cancelling the picker returns an empty list, which skips the import.
        if (files.Count > 0)
        {
            // Each picked file becomes a MediaItem that carries only its path and file name.
            await ImportSourcesAsync(files.Select(file => new MediaItem
            {
                Path = file.Path,
                Name = file.Name
            }).ToArray(), true);
        }
    }

    private async void AdjustProposal_Click(object sender, RoutedEventArgs e)
    {
        if (_engine == null || _proposalId is not Guid id)
        {
            return;
        }

        try
        {
            // The preview runs on the thread pool, and only the clip of its first impact entry is
            // used.
            ProposalPreview preview = await Task.Run(() => _engine.PreviewProposal(id));
            Guid? clipId = preview.Proposal.Impact.FirstOrDefault()?.ClipId;
            // A notice is shown instead when there is no impact, the first impact has no clip, or
            // that clip is not in the current project (the ?? true case covers a missing project).
            if (!clipId.HasValue || (_project?.Clips.All(clip => clip.Id != clipId) ?? true))
            {
                Notice("For this batch, reject it with feedback and ask the assistant for a newly validated proposal.");
                return;
            }

            // Selecting the clip and opening the inspector lets the user edit it by hand.
            SelectClip(clipId);
            InspectorSplit.IsPaneOpen = true;
            InspectorToggle.IsChecked = true;
            Notice("Adjust the selected moment in Properties. Your manual edit creates a new revision; the assistant must revalidate its proposal.");
        }
        catch (Exception ex)
        {
            ShowFailure(ex);
        }
    }

    private async void AnchorToCue_Click(object sender, RoutedEventArgs e)
    {
        // _project is captured once, so the cue list, the clip's source lookup and the revision
        // passed to CommitAsync after the dialog closes all come from the same snapshot.
        ProjectSnapshot? project = _project;
        if (project == null)
        {
            return;
        }

        EditorClip? clip = SelectedClip;
        if (clip == null)
        {
            return;
        }

        if (project.Cues.Length == 0)
        {
            Notice("Add a music cue at the playhead from the project menu, then anchor this moment to it.");
            return;
        }

        ComboBox cueBox = new ComboBox
        {
            Header = "Music cue",
            ItemsSource = project.Cues.Select(cue => new EditorCueChoice(cue, project)).ToArray(),
            SelectedIndex = 0,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        // Single requires exactly one source whose Id matches the clip's SourceId.
        SourceKind kind = project.Sources.Single(source => source.Id == clip.SourceId).Kind;
        // Image and audio clips offer only start and end anchors, so the action-frame choice
        // (index 2) exists only for other kinds.
        bool boundsOnly = kind == SourceKind.Image || kind == SourceKind.Audio;

        // The selected index is later cast directly to CueAnchor, so the order of these items must
        // match CueAnchor's numeric values.
        ComboBox anchor = new ComboBox
        {
            Header = "What stays aligned?",
            ItemsSource = boundsOnly
                ? new[] { "Start of this occurrence", "End of this occurrence" }
                : new[] { "Start of this occurrence", "End of this occurrence", "An action frame inside its source" },
            SelectedIndex = 0,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // The range is the clip's source span. For example, SourceInFrame 100 and
        // SourceOutFrameExclusive 250 allow 100 through 249.
        NumberBox sourceFrame = new NumberBox
        {
            Header = "Source action frame",
            Minimum = clip.SourceInFrame,
            Maximum = clip.SourceOutFrameExclusive - 1,
            Value = clip.SourceInFrame,
            IsEnabled = false,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact
        };
        // The frame box is enabled only while the action-frame anchor is selected.
        anchor.SelectionChanged += (_, _) => sourceFrame.IsEnabled = anchor.SelectedIndex == 2;

        CheckBox hardRule = new CheckBox
        {
            Content = "Keep this alignment exact (hard rule)",
            IsChecked = true
        };
        // The NumberBox can hold fractions or NaN, so the value is checked for a whole number
        // after the dialog closes.
        NumberBox offset = new NumberBox
        {
            Header = "Offset from cue (frames)",
            Minimum = -1000000.0,
            Maximum = 1000000.0,
            Value = 0.0,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact
        };
        TextBox reason = new TextBox
        {
            Header = "Why this entrance or action matters",
            MaxLength = 4000,
            TextWrapping = TextWrapping.Wrap
        };

        // Only bindings that target this clip are listed for removal.
        CueBinding[] existing = project.CueBindings.Where(binding => binding.ClipId == clip.Id).ToArray();
        StackPanel panel = new StackPanel
        {
            Spacing = 12.0,
            MinWidth = 280.0,
            MaxWidth = 480.0
        };
        panel.Children.Add(new TextBlock
        {
            Text = "A marker alone does not anchor footage. This rule links the selected occurrence to its cue. Hard rules reject edits that break alignment; soft rules report drift. Adding a rule never moves footage automatically.",
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(cueBox);
        panel.Children.Add(anchor);
        panel.Children.Add(sourceFrame);
        panel.Children.Add(offset);
        panel.Children.Add(hardRule);
        panel.Children.Add(reason);

        // The removal box is always built, but it is only added to the panel when bindings exist.
        ComboBox removeBox = new ComboBox
        {
            Header = "Existing binding to remove",
            ItemsSource = existing.Select(binding => new EditorBindingChoice(binding, project)).ToArray(),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        if (existing.Length != 0)
        {
            removeBox.SelectedIndex = 0;
            panel.Children.Add(removeBox);
        }

        // An empty SecondaryButtonText hides the remove button when there is nothing to remove.
        ContentDialog dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Anchor this moment to a cue",
            Content = new ScrollViewer
            {
                Content = panel,
                MaxHeight = 430.0
            },
            PrimaryButtonText = "Add binding",
            SecondaryButtonText = existing.Length != 0 ? "Remove selected binding" : "",
            CloseButtonText = "Cancel"
        };
        ContentDialogResult result = await dialog.ShowAsync();

        try
        {
            // Removal is checked first and returns right after its commit, so it never also adds a
            // binding.
            if (result == ContentDialogResult.Secondary && removeBox.SelectedItem is EditorBindingChoice remove)
            {
                await CommitAsync(new EditorOperation[]
                {
                    new RemoveCueBinding(remove.Binding.Id)
                }, project.Revision);
                return;
            }

            // Cancel, or a dialog with no selected cue, leaves the project unchanged.
            if (result != ContentDialogResult.Primary || cueBox.SelectedItem is not EditorCueChoice selected)
            {
                return;
            }

            // This rejects NaN (for example an empty box), infinities and fractions. For example,
            // 2.5 fails because Truncate gives 2, while -3 passes.
            if (!double.IsFinite(offset.Value) || offset.Value != Math.Truncate(offset.Value))
            {
                throw new EditorException("INVALID_FRAME", "Enter a whole-frame offset.");
            }

            // A source frame is recorded only for the action-frame anchor. An unchecked or
            // indeterminate checkbox gives CueStrength.Soft.
            CueBinding value = new CueBinding(
                Guid.NewGuid(),
                selected.Cue.Id,
                clip.Id,
                (CueAnchor)anchor.SelectedIndex,
                hardRule.IsChecked.GetValueOrDefault() ? CueStrength.Hard : CueStrength.Soft,
                anchor.SelectedIndex == 2 ? Whole(sourceFrame) : (long?)null,
                checked((long)offset.Value),
                reason.Text);
            await CommitAsync(new EditorOperation[]
            {
                new SetCueBinding(value)
            }, project.Revision);
        }
        catch (Exception ex)
        {
            ShowFailure(ex);
        }
    }

    private async void EditBrief_Click(object sender, RoutedEventArgs e)
    {
        if (_project == null)
        {
            return;
        }

        // The box is prefilled with the current brief, and input is capped at 12000 characters.
        TextBox brief = new TextBox
        {
            Text = _project.Brief,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            Height = 240.0,
            MaxLength = 12000,
            PlaceholderText = "Story, confirmed facts, preferences and exclusions…"
        };
        ContentDialog dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Your story brief",
            Content = brief,
            PrimaryButtonText = "Save brief",
            CloseButtonText = "Cancel"
        };
        // Any result other than Save discards the edited text.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        await CommitAsync(new EditorOperation[]
        {
            new SetBrief(brief.Text)
        });
    }
}

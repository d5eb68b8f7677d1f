/*
 * Holds pieces of the editor workspace that build UI from code. The form gathers
 * progress-reporting settings, and its Value property turns the current state of its controls back
 * into a configuration. A row template for review items is parsed from a XAML string at run time.
 * Small helpers look up clip labels in the loaded project, build wrapping check boxes, quote text
 * with single quotes and test a clip against the current selection.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using SyvoDor.Editor.Connector.StatusEndpoint;
using SyvoDor.Editor.Core;

namespace SyvoDor.Controls;

public sealed partial class EditorWorkspace
{
    /// <summary>
    /// As a positional record, two layouts with equal values compare equal, and a changed copy can
    /// be made with `with`.
    /// </summary>
    private sealed record PaneLayout(
        double PreviewShare = 0.45, double MediaWidth = 200,
        double InspectorWidth = 278);

    internal sealed class ProgressSettingsForm
    {
        /// <summary>
        /// Kept so that Value carries over any configuration fields the form does not edit.
        /// </summary>
        private readonly StatusEndpointConfiguration _original;
        /// <summary>
        /// Rebuilt on every read from the live controls. IsChecked is a nullable bool, so an
        /// indeterminate box counts as off. Text is trimmed, so "  abc  " becomes "abc".
        /// </summary>
        internal StatusEndpointConfiguration Value => _original with
        {
            Enabled = Enabled.IsChecked == true, Origin = Origin.Text.Trim(), TaskId = TaskId.Text.Trim(),
            WorkItemId = WorkItem.Text.Trim(), TokenEnvironmentVariable = CredentialName.Text.Trim()
        };
        /// <summary>
        /// Children are added in the constructor, and that order is the order they stack on screen.
        /// </summary>
        internal StackPanel Content { get; } = new() { Spacing = 12, MinWidth = 280, MaxWidth = 460 };
        internal CheckBox Enabled { get; } = new() { Content = "Enable task progress reporting" };
        internal TextBox Origin { get; } = new() { Header = "Approved HTTPS service origin", PlaceholderText = "https://status.example.invalid", MaxLength = 512 };
        internal TextBox TaskId { get; } = new() { Header = "Assigned task ID", MaxLength = 36 };
        internal TextBox WorkItem { get; } = new() { Header = "Assigned work item", MaxLength = 64 };
        internal TextBox CredentialName { get; } = new() { Header = "Publisher credential environment variable", MaxLength = 96 };
        /// <summary>
        /// Starts empty and is added last, so any message set on it appears below the fields.
        /// </summary>
        internal TextBlock Error { get; } = new() { TextWrapping = TextWrapping.Wrap };

        /// <summary>
        /// Takes the edits as the form's settings: each box keeps the trimmed text Value reads, so
        /// the form shows what is saved. Save checks the settings (a refusal shows as a notice).
        /// </summary>
        internal void Commit()
        {
            // Enabled is not touched. After this loop, each box shows exactly the text Value would
            // read.
            foreach (var box in new[] { Origin, TaskId, WorkItem, CredentialName }) box.Text = box.Text.Trim();
        }

        internal ProgressSettingsForm(StatusEndpointConfiguration configuration)
        {
            // Must be stored before Value is read, since Value copies from it.
            _original = configuration;
            Enabled.IsChecked = configuration.Enabled;
            Origin.Text = configuration.Origin;
            TaskId.Text = configuration.TaskId;
            WorkItem.Text = configuration.WorkItemId;
            CredentialName.Text = configuration.TokenEnvironmentVariable;
            Content.Children.Add(new TextBlock
            {
                Text = "Share the assigned agent's progress through Status Endpoint. Reporting stays off until you configure the service, assignment and publisher credential.",
                TextWrapping = TextWrapping.Wrap
            });
            Content.Children.Add(Enabled);
            Content.Children.Add(Origin);
            Content.Children.Add(TaskId);
            Content.Children.Add(WorkItem);
            Content.Children.Add(CredentialName);
            Content.Children.Add(new TextBlock
            {
                Text = "Enter the variable name here, never its secret value. The agent host supplies the task-scoped REST credential. The ChatGPT plugin is not used to publish updates.",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12
            });
            Content.Children.Add(Error);
        }
    }

    /// <summary>
    /// Parses the XAML on each call, so every call returns a new template. The bindings are
    /// OneTime, so a row keeps the values it had when it was created even if the bound item changes
    /// later.
    /// </summary>
    private static DataTemplate CreateReviewRowTemplate() => (DataTemplate)XamlReader.Load(
        """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:controls="using:SyvoDor.Controls">
            <Grid>
                <Grid.ColumnDefinitions>
                    <ColumnDefinition Width="Auto"/>
                    <ColumnDefinition Width="*"/>
                    <ColumnDefinition Width="Auto"/>
                    <ColumnDefinition Width="Auto"/>
                    <ColumnDefinition Width="Auto"/>
                    <ColumnDefinition Width="*"/>
                </Grid.ColumnDefinitions>
                <controls:MediaThumbnail Grid.Column="0" Item="{Binding Media, Mode=OneTime}"/>
                <TextBlock Grid.Column="1" Text="{Binding Label, Mode=OneTime}"/>
                <TextBlock Grid.Column="2" Text="{Binding Position, Mode=OneTime}"/>
                <TextBlock Grid.Column="3" Text="{Binding Length, Mode=OneTime}"/>
                <ComboBox Grid.Column="4" SelectedIndex="{Binding DecisionIndex, Mode=OneTime}"/>
                <TextBox Grid.Column="5" Text="{Binding Notes, Mode=OneTime}"/>
            </Grid>
        </DataTemplate>
        """);

    private string DonorName(Guid id)
        => _project?.Clips.FirstOrDefault(clip => clip.Id == id)?.Label is { Length: > 0 } label ? label : "Selected moment";

    /// <summary>
    /// Wrapping the label in a TextBlock lets long text wrap instead of being cut off.
    /// </summary>
    internal static CheckBox UsageCheckBox(string label) => new()
    {
        Content = new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap }
    };

    /// <summary>
    /// Doubles each embedded single quote, then wraps the result in single quotes: O'Neil becomes
    /// 'O''Neil'.
    /// </summary>
    internal static string QuoteLiteral(string value) => "'" + value.Replace("'", "''") + "'";

    private bool IsSelectedClip(EditorClip clip) => clip.Id == _selectedClip;
}

/*
 * Builds an image copy/paste context menu and decides when Ctrl+C/Ctrl+V may act as image
 * shortcuts. CanUseShortcut refuses while focus is inside a text editor or selected text, found by
 * IsTextInput, or while a non-tooltip popup is open. Create binds the items to caller-supplied
 * async delegates.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace SyvoDor.Controls;

internal static class ImageClipboardMenu
{
    internal static bool IsTextInput(DependencyObject? element)
    {
        // Walks up through each visual parent, so focus nested anywhere inside an editor still
        // counts; a null start returns false.
        for (; element is not null; element = VisualTreeHelper.GetParent(element))
            if (element is TextBox or RichEditBox or PasswordBox or NumberBox or ComboBox or AutoSuggestBox ||
                element is TextBlock { SelectedText.Length: > 0 } || element is RichTextBlock { SelectedText.Length: > 0 })
                return true;
        return false;
    }

    internal static bool CanUseShortcut(XamlRoot root)
    {
        if (IsTextInput(FocusManager.GetFocusedElement(root) as DependencyObject))
            return false;
        // Tooltips are skipped, so a hover tip alone does not block the shortcut.
        return !VisualTreeHelper.GetOpenPopupsForXamlRoot(root)
            .Any(popup => popup.IsOpen && popup.Child is not ToolTip);
    }

    internal static MenuFlyout Create(bool canCopy, System.Func<Task> copy, System.Func<Task> paste, string copyLabel = "Copy image")
    {
        var menu = new MenuFlyout();
        var copyItem = new MenuFlyoutItem
        {
            Text = copyLabel,
            Icon = new SymbolIcon(Symbol.Copy),
            KeyboardAcceleratorTextOverride = "Ctrl+C",
            IsEnabled = canCopy,
        };
        var pasteItem = new MenuFlyoutItem
        {
            Text = "Paste image",
            Icon = new SymbolIcon(Symbol.Paste),
            KeyboardAcceleratorTextOverride = "Ctrl+V",
        };
        // Hiding first keeps the menu from staying open while the delegate runs.
        copyItem.Click += async (_, _) => { menu.Hide(); await copy(); };
        pasteItem.Click += async (_, _) => { menu.Hide(); await paste(); };
        menu.Items.Add(copyItem);
        menu.Items.Add(pasteItem);
        return menu;
    }

    internal static void Show(MenuFlyout menu, FrameworkElement target, Point? position)
    {
        if (position is { } at)
            menu.ShowAt(target, at);
        else
            menu.ShowAt(target);
    }
}

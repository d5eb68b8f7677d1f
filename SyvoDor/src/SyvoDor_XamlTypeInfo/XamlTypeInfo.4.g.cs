namespace SyvoDor.SyvoDor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember member = null;
            switch (longMemberName)
            {
            case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "UseCompactResources", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_0_XamlControlsResources_UseCompactResources;
                member.Setter = set_0_XamlControlsResources_UseCompactResources;
                break;
            case "SyvoDor.Controls.PlatformLayoutEditor.IsActive":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PlatformLayoutEditor");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
                member.Getter = get_1_PlatformLayoutEditor_IsActive;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.PlatformLayoutEditor.IsReady":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PlatformLayoutEditor");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsReady", "Boolean");
                member.Getter = get_2_PlatformLayoutEditor_IsReady;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.PlatformLayoutEditor.CanSwitchMode":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PlatformLayoutEditor");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CanSwitchMode", "Boolean");
                member.Getter = get_3_PlatformLayoutEditor_CanSwitchMode;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.PhotoDrawingEditor.IsActive":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PhotoDrawingEditor");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
                member.Getter = get_4_PhotoDrawingEditor_IsActive;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.PhotoDrawingEditor.CanExport":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PhotoDrawingEditor");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CanExport", "Boolean");
                member.Getter = get_5_PhotoDrawingEditor_CanExport;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.PhotoDrawingEditor.HasUnsavedChanges":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PhotoDrawingEditor");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HasUnsavedChanges", "Boolean");
                member.Getter = get_6_PhotoDrawingEditor_HasUnsavedChanges;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.PhotoAdjustmentsEditor.IsActive":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PhotoAdjustmentsEditor");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
                member.Getter = get_7_PhotoAdjustmentsEditor_IsActive;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.Content":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Content", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_8_InfoBar_Content;
                member.Setter = set_8_InfoBar_Content;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.IsOpen":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsOpen", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_9_InfoBar_IsOpen;
                member.Setter = set_9_InfoBar_IsOpen;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.IsClosable":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsClosable", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_10_InfoBar_IsClosable;
                member.Setter = set_10_InfoBar_IsClosable;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.Severity":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Severity", "Microsoft.UI.Xaml.Controls.InfoBarSeverity");
                member.SetIsDependencyProperty();
                member.Getter = get_11_InfoBar_Severity;
                member.Setter = set_11_InfoBar_Severity;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.Message":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Message", "String");
                member.SetIsDependencyProperty();
                member.Getter = get_12_InfoBar_Message;
                member.Setter = set_12_InfoBar_Message;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.ActionButton":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ActionButton", "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase");
                member.SetIsDependencyProperty();
                member.Getter = get_13_InfoBar_ActionButton;
                member.Setter = set_13_InfoBar_ActionButton;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommand":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CloseButtonCommand", "System.Windows.Input.ICommand");
                member.SetIsDependencyProperty();
                member.Getter = get_14_InfoBar_CloseButtonCommand;
                member.Setter = set_14_InfoBar_CloseButtonCommand;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommandParameter":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CloseButtonCommandParameter", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_15_InfoBar_CloseButtonCommandParameter;
                member.Setter = set_15_InfoBar_CloseButtonCommandParameter;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonStyle":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CloseButtonStyle", "Microsoft.UI.Xaml.Style");
                member.SetIsDependencyProperty();
                member.Getter = get_16_InfoBar_CloseButtonStyle;
                member.Setter = set_16_InfoBar_CloseButtonStyle;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.ContentTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ContentTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_17_InfoBar_ContentTemplate;
                member.Setter = set_17_InfoBar_ContentTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.IconSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                member.SetIsDependencyProperty();
                member.Getter = get_18_InfoBar_IconSource;
                member.Setter = set_18_InfoBar_IconSource;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.IsIconVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsIconVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_19_InfoBar_IsIconVisible;
                member.Setter = set_19_InfoBar_IsIconVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.TemplateSettings":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings");
                member.SetIsDependencyProperty();
                member.Getter = get_20_InfoBar_TemplateSettings;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.Title":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Title", "String");
                member.SetIsDependencyProperty();
                member.Getter = get_21_InfoBar_Title;
                member.Setter = set_21_InfoBar_Title;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.Items":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Object>");
                member.SetIsDependencyProperty();
                member.Getter = get_22_RadioButtons_Items;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.Header":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_23_RadioButtons_Header;
                member.Setter = set_23_RadioButtons_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.MaxColumns":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MaxColumns", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_24_RadioButtons_MaxColumns;
                member.Setter = set_24_RadioButtons_MaxColumns;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedIndex":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectedIndex", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_25_RadioButtons_SelectedIndex;
                member.Setter = set_25_RadioButtons_SelectedIndex;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.HeaderTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_26_RadioButtons_HeaderTemplate;
                member.Setter = set_26_RadioButtons_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.ItemTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ItemTemplate", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_27_RadioButtons_ItemTemplate;
                member.Setter = set_27_RadioButtons_ItemTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.ItemsSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ItemsSource", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_28_RadioButtons_ItemsSource;
                member.Setter = set_28_RadioButtons_ItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedItem":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_29_RadioButtons_SelectedItem;
                member.Setter = set_29_RadioButtons_SelectedItem;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.Header":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_30_Expander_Header;
                member.Setter = set_30_Expander_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.ExpandDirection":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ExpandDirection", "Microsoft.UI.Xaml.Controls.ExpandDirection");
                member.SetIsDependencyProperty();
                member.Getter = get_31_Expander_ExpandDirection;
                member.Setter = set_31_Expander_ExpandDirection;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_32_Expander_HeaderTemplate;
                member.Setter = set_32_Expander_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplateSelector":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HeaderTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                member.SetIsDependencyProperty();
                member.Getter = get_33_Expander_HeaderTemplateSelector;
                member.Setter = set_33_Expander_HeaderTemplateSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.IsExpanded":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_34_Expander_IsExpanded;
                member.Setter = set_34_Expander_IsExpanded;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.TemplateSettings":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings");
                member.Getter = get_35_Expander_TemplateSettings;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Header":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_36_NumberBox_Header;
                member.Setter = set_36_NumberBox_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Minimum":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Minimum", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_37_NumberBox_Minimum;
                member.Setter = set_37_NumberBox_Minimum;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SmallChange":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SmallChange", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_38_NumberBox_SmallChange;
                member.Setter = set_38_NumberBox_SmallChange;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.AcceptsExpression":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AcceptsExpression", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_39_NumberBox_AcceptsExpression;
                member.Setter = set_39_NumberBox_AcceptsExpression;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Description":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Description", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_40_NumberBox_Description;
                member.Setter = set_40_NumberBox_Description;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.HeaderTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_41_NumberBox_HeaderTemplate;
                member.Setter = set_41_NumberBox_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.IsWrapEnabled":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsWrapEnabled", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_42_NumberBox_IsWrapEnabled;
                member.Setter = set_42_NumberBox_IsWrapEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.LargeChange":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "LargeChange", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_43_NumberBox_LargeChange;
                member.Setter = set_43_NumberBox_LargeChange;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Maximum":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Maximum", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_44_NumberBox_Maximum;
                member.Setter = set_44_NumberBox_Maximum;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.NumberFormatter":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "NumberFormatter", "Windows.Globalization.NumberFormatting.INumberFormatter2");
                member.SetIsDependencyProperty();
                member.Getter = get_45_NumberBox_NumberFormatter;
                member.Setter = set_45_NumberBox_NumberFormatter;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.PlaceholderText":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PlaceholderText", "String");
                member.SetIsDependencyProperty();
                member.Getter = get_46_NumberBox_PlaceholderText;
                member.Setter = set_46_NumberBox_PlaceholderText;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.PreventKeyboardDisplayOnProgrammaticFocus":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PreventKeyboardDisplayOnProgrammaticFocus", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_47_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                member.Setter = set_47_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionFlyout":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectionFlyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                member.SetIsDependencyProperty();
                member.Getter = get_48_NumberBox_SelectionFlyout;
                member.Setter = set_48_NumberBox_SelectionFlyout;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionHighlightColor":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectionHighlightColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                member.SetIsDependencyProperty();
                member.Getter = get_49_NumberBox_SelectionHighlightColor;
                member.Setter = set_49_NumberBox_SelectionHighlightColor;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SpinButtonPlacementMode":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SpinButtonPlacementMode", "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode");
                member.SetIsDependencyProperty();
                member.Getter = get_50_NumberBox_SpinButtonPlacementMode;
                member.Setter = set_50_NumberBox_SpinButtonPlacementMode;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Text":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Text", "String");
                member.SetIsDependencyProperty();
                member.Getter = get_51_NumberBox_Text;
                member.Setter = set_51_NumberBox_Text;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.TextReadingOrder":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TextReadingOrder", "Microsoft.UI.Xaml.TextReadingOrder");
                member.SetIsDependencyProperty();
                member.Getter = get_52_NumberBox_TextReadingOrder;
                member.Setter = set_52_NumberBox_TextReadingOrder;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.ValidationMode":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ValidationMode", "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode");
                member.SetIsDependencyProperty();
                member.Getter = get_53_NumberBox_ValidationMode;
                member.Setter = set_53_NumberBox_ValidationMode;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Value":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Value", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_54_NumberBox_Value;
                member.Setter = set_54_NumberBox_Value;
                break;
            case "Microsoft.UI.Xaml.Controls.ImageIcon.Source":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ImageIcon");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Source", "Microsoft.UI.Xaml.Media.ImageSource");
                member.SetIsDependencyProperty();
                member.Getter = get_55_ImageIcon_Source;
                member.Setter = set_55_ImageIcon_Source;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_56_ProgressRing_IsActive;
                member.Setter = set_56_ProgressRing_IsActive;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsIndeterminate", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_57_ProgressRing_IsIndeterminate;
                member.Setter = set_57_ProgressRing_IsIndeterminate;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Maximum", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_58_ProgressRing_Maximum;
                member.Setter = set_58_ProgressRing_Maximum;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Minimum", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_59_ProgressRing_Minimum;
                member.Setter = set_59_ProgressRing_Minimum;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                member.Getter = get_60_ProgressRing_TemplateSettings;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Value", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_61_ProgressRing_Value;
                member.Setter = set_61_ProgressRing_Value;
                break;
            case "SyvoDor.Controls.CanvasViewer.IsCropping":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.CanvasViewer");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsCropping", "Boolean");
                member.Getter = get_62_CanvasViewer_IsCropping;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.CanvasViewer.ItemAt":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.CanvasViewer");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ItemAt", "System.Func`2<Int32, System.Threading.Tasks.Task`1<SyvoDor.Models.MediaItem>>");
                member.Getter = get_63_CanvasViewer_ItemAt;
                member.Setter = set_63_CanvasViewer_ItemAt;
                break;
            case "SyvoDor.Controls.CanvasViewer.IsOpen":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.CanvasViewer");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsOpen", "Boolean");
                member.Getter = get_64_CanvasViewer_IsOpen;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.CanvasViewer.IsEditing":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.CanvasViewer");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsEditing", "Boolean");
                member.Getter = get_65_CanvasViewer_IsEditing;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.CanvasViewer.IsPlaying":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.CanvasViewer");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsPlaying", "Boolean");
                member.Getter = get_66_CanvasViewer_IsPlaying;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.CanvasViewer.CurrentFit":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.CanvasViewer");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CurrentFit", "SyvoDor.Models.ImageFit");
                member.Getter = get_67_CanvasViewer_CurrentFit;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.CanvasViewer.AllowUpscale":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.CanvasViewer");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AllowUpscale", "Boolean");
                member.Getter = get_68_CanvasViewer_AllowUpscale;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.CanvasViewer.CurrentIndex":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.CanvasViewer");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CurrentIndex", "Int32");
                member.Getter = get_69_CanvasViewer_CurrentIndex;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.EditorTimeline.Snapshot":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorTimeline");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Snapshot", "SyvoDor.Editor.Core.ProjectSnapshot");
                member.Getter = get_70_EditorTimeline_Snapshot;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.EditorTimeline.PlayheadFrame":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorTimeline");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PlayheadFrame", "Int64");
                member.Getter = get_71_EditorTimeline_PlayheadFrame;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.EditorTimeline.SelectedClipId":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorTimeline");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectedClipId", "System.Nullable`1<Guid>");
                member.Getter = get_72_EditorTimeline_SelectedClipId;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.EditorTimeline.RealizedClipCount":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorTimeline");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "RealizedClipCount", "Int32");
                member.Getter = get_73_EditorTimeline_RealizedClipCount;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.EditorTimeline.PixelsPerFrame":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorTimeline");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PixelsPerFrame", "Double");
                member.Getter = get_74_EditorTimeline_PixelsPerFrame;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.EditorTimeline.IsGestureActive":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorTimeline");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsGestureActive", "Boolean");
                member.Getter = get_75_EditorTimeline_IsGestureActive;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.EditorDivider.Vertical":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorDivider");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Vertical", "Boolean");
                member.Getter = get_76_EditorDivider_Vertical;
                member.Setter = set_76_EditorDivider_Vertical;
                break;
            case "SyvoDor.Controls.MediaThumbnail.Item":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.MediaThumbnail");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Item", "SyvoDor.Models.MediaItem");
                member.SetIsDependencyProperty();
                member.Getter = get_77_MediaThumbnail_Item;
                member.Setter = set_77_MediaThumbnail_Item;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsIndeterminate", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_78_ProgressBar_IsIndeterminate;
                member.Setter = set_78_ProgressBar_IsIndeterminate;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ShowError", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_79_ProgressBar_ShowError;
                member.Setter = set_79_ProgressBar_ShowError;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ShowPaused", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_80_ProgressBar_ShowPaused;
                member.Setter = set_80_ProgressBar_ShowPaused;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                member.Getter = get_81_ProgressBar_TemplateSettings;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.EditorWorkspace.LibraryRequested":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorWorkspace");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "LibraryRequested", "System.Func`1<System.Threading.Tasks.Task>");
                member.Getter = get_82_EditorWorkspace_LibraryRequested;
                member.Setter = set_82_EditorWorkspace_LibraryRequested;
                break;
            case "SyvoDor.Controls.EditorWorkspace.ClipSearchRequested":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorWorkspace");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ClipSearchRequested", "System.Func`1<System.Threading.Tasks.Task>");
                member.Getter = get_83_EditorWorkspace_ClipSearchRequested;
                member.Setter = set_83_EditorWorkspace_ClipSearchRequested;
                break;
            case "SyvoDor.Controls.EditorWorkspace.StatusChanged":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.EditorWorkspace");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "StatusChanged", "System.Action`1<String>");
                member.Getter = get_84_EditorWorkspace_StatusChanged;
                member.Setter = set_84_EditorWorkspace_StatusChanged;
                break;
            case "SyvoDor.Controls.PeoplePane.RequestAsync":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PeoplePane");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "RequestAsync", "System.Func`3<Object, System.Threading.CancellationToken, System.Threading.Tasks.Task`1<System.Text.Json.JsonElement>>");
                member.Getter = get_85_PeoplePane_RequestAsync;
                member.Setter = set_85_PeoplePane_RequestAsync;
                break;
            case "SyvoDor.Controls.PeoplePane.ScanAsync":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PeoplePane");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ScanAsync", "System.Func`4<SyvoDor.Models.PeopleScanOptions, System.IProgress`1<SyvoDor.Models.PeopleScanProgress>, System.Threading.CancellationToken, System.Threading.Tasks.Task>");
                member.Getter = get_86_PeoplePane_ScanAsync;
                member.Setter = set_86_PeoplePane_ScanAsync;
                break;
            case "SyvoDor.Controls.PeoplePane.Sources":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PeoplePane");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Sources", "System.Collections.Generic.IList`1<SyvoDor.Models.LibrarySource>");
                member.Getter = get_87_PeoplePane_Sources;
                member.Setter = set_87_PeoplePane_Sources;
                break;
            case "SyvoDor.Models.LibrarySource.Id":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.LibrarySource");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Id", "String");
                member.Getter = get_88_LibrarySource_Id;
                member.Setter = set_88_LibrarySource_Id;
                break;
            case "SyvoDor.Models.LibrarySource.Name":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.LibrarySource");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Name", "String");
                member.Getter = get_89_LibrarySource_Name;
                member.Setter = set_89_LibrarySource_Name;
                break;
            case "SyvoDor.Models.LibrarySource.Path":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.LibrarySource");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Path", "String");
                member.Getter = get_90_LibrarySource_Path;
                member.Setter = set_90_LibrarySource_Path;
                break;
            case "SyvoDor.Controls.PeoplePane.IsScanning":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PeoplePane");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsScanning", "Boolean");
                member.Getter = get_91_PeoplePane_IsScanning;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Controls.PeoplePane.IsDialogOpen":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Controls.PeoplePane");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsDialogOpen", "Boolean");
                member.Getter = get_92_PeoplePane_IsDialogOpen;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsAlphaEnabled":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsAlphaEnabled", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_93_ColorPicker_IsAlphaEnabled;
                member.Setter = set_93_ColorPicker_IsAlphaEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsMoreButtonVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsMoreButtonVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_94_ColorPicker_IsMoreButtonVisible;
                member.Setter = set_94_ColorPicker_IsMoreButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsColorSliderVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsColorSliderVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_95_ColorPicker_IsColorSliderVisible;
                member.Setter = set_95_ColorPicker_IsColorSliderVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsColorChannelTextInputVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsColorChannelTextInputVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_96_ColorPicker_IsColorChannelTextInputVisible;
                member.Setter = set_96_ColorPicker_IsColorChannelTextInputVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsHexInputVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsHexInputVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_97_ColorPicker_IsHexInputVisible;
                member.Setter = set_97_ColorPicker_IsHexInputVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.Color":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Color", "Windows.UI.Color");
                member.SetIsDependencyProperty();
                member.Getter = get_98_ColorPicker_Color;
                member.Setter = set_98_ColorPicker_Color;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.ColorSpectrumComponents":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ColorSpectrumComponents", "Microsoft.UI.Xaml.Controls.ColorSpectrumComponents");
                member.SetIsDependencyProperty();
                member.Getter = get_99_ColorPicker_ColorSpectrumComponents;
                member.Setter = set_99_ColorPicker_ColorSpectrumComponents;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.ColorSpectrumShape":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ColorSpectrumShape", "Microsoft.UI.Xaml.Controls.ColorSpectrumShape");
                member.SetIsDependencyProperty();
                member.Getter = get_100_ColorPicker_ColorSpectrumShape;
                member.Setter = set_100_ColorPicker_ColorSpectrumShape;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsAlphaSliderVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsAlphaSliderVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_101_ColorPicker_IsAlphaSliderVisible;
                member.Setter = set_101_ColorPicker_IsAlphaSliderVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsAlphaTextInputVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsAlphaTextInputVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_102_ColorPicker_IsAlphaTextInputVisible;
                member.Setter = set_102_ColorPicker_IsAlphaTextInputVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsColorPreviewVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsColorPreviewVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_103_ColorPicker_IsColorPreviewVisible;
                member.Setter = set_103_ColorPicker_IsColorPreviewVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.IsColorSpectrumVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsColorSpectrumVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_104_ColorPicker_IsColorSpectrumVisible;
                member.Setter = set_104_ColorPicker_IsColorSpectrumVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.MaxHue":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MaxHue", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_105_ColorPicker_MaxHue;
                member.Setter = set_105_ColorPicker_MaxHue;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.MaxSaturation":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MaxSaturation", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_106_ColorPicker_MaxSaturation;
                member.Setter = set_106_ColorPicker_MaxSaturation;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.MaxValue":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MaxValue", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_107_ColorPicker_MaxValue;
                member.Setter = set_107_ColorPicker_MaxValue;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.MinHue":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MinHue", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_108_ColorPicker_MinHue;
                member.Setter = set_108_ColorPicker_MinHue;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.MinSaturation":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MinSaturation", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_109_ColorPicker_MinSaturation;
                member.Setter = set_109_ColorPicker_MinSaturation;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.MinValue":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MinValue", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_110_ColorPicker_MinValue;
                member.Setter = set_110_ColorPicker_MinValue;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.Orientation":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Orientation", "Microsoft.UI.Xaml.Controls.Orientation");
                member.SetIsDependencyProperty();
                member.Getter = get_111_ColorPicker_Orientation;
                member.Setter = set_111_ColorPicker_Orientation;
                break;
            case "Microsoft.UI.Xaml.Controls.ColorPicker.PreviousColor":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ColorPicker");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PreviousColor", "System.Nullable`1<Windows.UI.Color>");
                member.SetIsDependencyProperty();
                member.Getter = get_112_ColorPicker_PreviousColor;
                member.Setter = set_112_ColorPicker_PreviousColor;
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.ClearColor":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ClearColor", "Windows.UI.Color");
                member.Getter = get_113_CanvasControl_ClearColor;
                member.Setter = set_113_CanvasControl_ClearColor;
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.CustomDevice":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CustomDevice", "Microsoft.Graphics.Canvas.CanvasDevice");
                member.Getter = get_114_CanvasControl_CustomDevice;
                member.Setter = set_114_CanvasControl_CustomDevice;
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.Device":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Device", "Microsoft.Graphics.Canvas.CanvasDevice");
                member.Getter = get_115_CanvasControl_Device;
                member.SetIsReadOnly();
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.Dpi":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Dpi", "Single");
                member.Getter = get_116_CanvasControl_Dpi;
                member.SetIsReadOnly();
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.DpiScale":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "DpiScale", "Single");
                member.Getter = get_117_CanvasControl_DpiScale;
                member.Setter = set_117_CanvasControl_DpiScale;
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.ForceSoftwareRenderer":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ForceSoftwareRenderer", "Boolean");
                member.Getter = get_118_CanvasControl_ForceSoftwareRenderer;
                member.Setter = set_118_CanvasControl_ForceSoftwareRenderer;
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.ReadyToDraw":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ReadyToDraw", "Boolean");
                member.Getter = get_119_CanvasControl_ReadyToDraw;
                member.SetIsReadOnly();
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.Size":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Size", "Windows.Foundation.Size");
                member.Getter = get_120_CanvasControl_Size;
                member.SetIsReadOnly();
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.UseSharedDevice":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "UseSharedDevice", "Boolean");
                member.Getter = get_121_CanvasControl_UseSharedDevice;
                member.Setter = set_121_CanvasControl_UseSharedDevice;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneDisplayMode":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PaneDisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode");
                member.SetIsDependencyProperty();
                member.Getter = get_122_NavigationView_PaneDisplayMode;
                member.Setter = set_122_NavigationView_PaneDisplayMode;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackButtonVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsBackButtonVisible", "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible");
                member.SetIsDependencyProperty();
                member.Getter = get_123_NavigationView_IsBackButtonVisible;
                member.Setter = set_123_NavigationView_IsBackButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsSettingsVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsSettingsVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_124_NavigationView_IsSettingsVisible;
                member.Setter = set_124_NavigationView_IsSettingsVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.OpenPaneLength":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "OpenPaneLength", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_125_NavigationView_OpenPaneLength;
                member.Setter = set_125_NavigationView_OpenPaneLength;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.CompactPaneLength":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CompactPaneLength", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_126_NavigationView_CompactPaneLength;
                member.Setter = set_126_NavigationView_CompactPaneLength;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.ExpandedModeThresholdWidth":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ExpandedModeThresholdWidth", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_127_NavigationView_ExpandedModeThresholdWidth;
                member.Setter = set_127_NavigationView_ExpandedModeThresholdWidth;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.Header":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_128_NavigationView_Header;
                member.Setter = set_128_NavigationView_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItems":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
                member.SetIsDependencyProperty();
                member.Getter = get_129_NavigationView_MenuItems;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.AlwaysShowHeader":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AlwaysShowHeader", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_130_NavigationView_AlwaysShowHeader;
                member.Setter = set_130_NavigationView_AlwaysShowHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.AutoSuggestBox":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AutoSuggestBox", "Microsoft.UI.Xaml.Controls.AutoSuggestBox");
                member.SetIsDependencyProperty();
                member.Getter = get_131_NavigationView_AutoSuggestBox;
                member.Setter = set_131_NavigationView_AutoSuggestBox;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.CompactModeThresholdWidth":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CompactModeThresholdWidth", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_132_NavigationView_CompactModeThresholdWidth;
                member.Setter = set_132_NavigationView_CompactModeThresholdWidth;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.ContentOverlay":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ContentOverlay", "Microsoft.UI.Xaml.UIElement");
                member.SetIsDependencyProperty();
                member.Getter = get_133_NavigationView_ContentOverlay;
                member.Setter = set_133_NavigationView_ContentOverlay;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.DisplayMode":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "DisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode");
                member.SetIsDependencyProperty();
                member.Getter = get_134_NavigationView_DisplayMode;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItems":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "FooterMenuItems", "System.Collections.Generic.IList`1<Object>");
                member.SetIsDependencyProperty();
                member.Getter = get_135_NavigationView_FooterMenuItems;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItemsSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "FooterMenuItemsSource", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_136_NavigationView_FooterMenuItemsSource;
                member.Setter = set_136_NavigationView_FooterMenuItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.HeaderTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_137_NavigationView_HeaderTemplate;
                member.Setter = set_137_NavigationView_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackEnabled":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsBackEnabled", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_138_NavigationView_IsBackEnabled;
                member.Setter = set_138_NavigationView_IsBackEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneOpen":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsPaneOpen", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_139_NavigationView_IsPaneOpen;
                member.Setter = set_139_NavigationView_IsPaneOpen;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneToggleButtonVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsPaneToggleButtonVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_140_NavigationView_IsPaneToggleButtonVisible;
                member.Setter = set_140_NavigationView_IsPaneToggleButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsPaneVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_141_NavigationView_IsPaneVisible;
                member.Setter = set_141_NavigationView_IsPaneVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsTitleBarAutoPaddingEnabled":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsTitleBarAutoPaddingEnabled", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_142_NavigationView_IsTitleBarAutoPaddingEnabled;
                member.Setter = set_142_NavigationView_IsTitleBarAutoPaddingEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyle":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MenuItemContainerStyle", "Microsoft.UI.Xaml.Style");
                member.SetIsDependencyProperty();
                member.Getter = get_143_NavigationView_MenuItemContainerStyle;
                member.Setter = set_143_NavigationView_MenuItemContainerStyle;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyleSelector":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MenuItemContainerStyleSelector", "Microsoft.UI.Xaml.Controls.StyleSelector");
                member.SetIsDependencyProperty();
                member.Getter = get_144_NavigationView_MenuItemContainerStyleSelector;
                member.Setter = set_144_NavigationView_MenuItemContainerStyleSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MenuItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_145_NavigationView_MenuItemTemplate;
                member.Setter = set_145_NavigationView_MenuItemTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplateSelector":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MenuItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                member.SetIsDependencyProperty();
                member.Getter = get_146_NavigationView_MenuItemTemplateSelector;
                member.Setter = set_146_NavigationView_MenuItemTemplateSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemsSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MenuItemsSource", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_147_NavigationView_MenuItemsSource;
                member.Setter = set_147_NavigationView_MenuItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.OverflowLabelMode":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "OverflowLabelMode", "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode");
                member.SetIsDependencyProperty();
                member.Getter = get_148_NavigationView_OverflowLabelMode;
                member.Setter = set_148_NavigationView_OverflowLabelMode;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneCustomContent":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PaneCustomContent", "Microsoft.UI.Xaml.UIElement");
                member.SetIsDependencyProperty();
                member.Getter = get_149_NavigationView_PaneCustomContent;
                member.Setter = set_149_NavigationView_PaneCustomContent;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneFooter":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PaneFooter", "Microsoft.UI.Xaml.UIElement");
                member.SetIsDependencyProperty();
                member.Getter = get_150_NavigationView_PaneFooter;
                member.Setter = set_150_NavigationView_PaneFooter;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneHeader":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PaneHeader", "Microsoft.UI.Xaml.UIElement");
                member.SetIsDependencyProperty();
                member.Getter = get_151_NavigationView_PaneHeader;
                member.Setter = set_151_NavigationView_PaneHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneTitle":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PaneTitle", "String");
                member.SetIsDependencyProperty();
                member.Getter = get_152_NavigationView_PaneTitle;
                member.Setter = set_152_NavigationView_PaneTitle;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneToggleButtonStyle":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "PaneToggleButtonStyle", "Microsoft.UI.Xaml.Style");
                member.SetIsDependencyProperty();
                member.Getter = get_153_NavigationView_PaneToggleButtonStyle;
                member.Setter = set_153_NavigationView_PaneToggleButtonStyle;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.SelectedItem":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_154_NavigationView_SelectedItem;
                member.Setter = set_154_NavigationView_SelectedItem;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.SelectionFollowsFocus":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectionFollowsFocus", "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus");
                member.SetIsDependencyProperty();
                member.Getter = get_155_NavigationView_SelectionFollowsFocus;
                member.Setter = set_155_NavigationView_SelectionFollowsFocus;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.SettingsItem":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SettingsItem", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_156_NavigationView_SettingsItem;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.ShoulderNavigationEnabled":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ShoulderNavigationEnabled", "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled");
                member.SetIsDependencyProperty();
                member.Getter = get_157_NavigationView_ShoulderNavigationEnabled;
                member.Setter = set_157_NavigationView_ShoulderNavigationEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.TemplateSettings":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings");
                member.SetIsDependencyProperty();
                member.Getter = get_158_NavigationView_TemplateSettings;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItemBase.IsSelected":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsSelected", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_159_NavigationViewItemBase_IsSelected;
                member.Setter = set_159_NavigationViewItemBase_IsSelected;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.Icon":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Icon", "Microsoft.UI.Xaml.Controls.IconElement");
                member.SetIsDependencyProperty();
                member.Getter = get_160_NavigationViewItem_Icon;
                member.Setter = set_160_NavigationViewItem_Icon;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.CompactPaneLength":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CompactPaneLength", "Double");
                member.SetIsDependencyProperty();
                member.Getter = get_161_NavigationViewItem_CompactPaneLength;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.HasUnrealizedChildren":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HasUnrealizedChildren", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_162_NavigationViewItem_HasUnrealizedChildren;
                member.Setter = set_162_NavigationViewItem_HasUnrealizedChildren;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.InfoBadge":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "InfoBadge", "Microsoft.UI.Xaml.Controls.InfoBadge");
                member.SetIsDependencyProperty();
                member.Getter = get_163_NavigationViewItem_InfoBadge;
                member.Setter = set_163_NavigationViewItem_InfoBadge;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsChildSelected":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsChildSelected", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_164_NavigationViewItem_IsChildSelected;
                member.Setter = set_164_NavigationViewItem_IsChildSelected;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsExpanded":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_165_NavigationViewItem_IsExpanded;
                member.Setter = set_165_NavigationViewItem_IsExpanded;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItems":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
                member.SetIsDependencyProperty();
                member.Getter = get_166_NavigationViewItem_MenuItems;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItemsSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MenuItemsSource", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_167_NavigationViewItem_MenuItemsSource;
                member.Setter = set_167_NavigationViewItem_MenuItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.SelectsOnInvoked":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectsOnInvoked", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_168_NavigationViewItem_SelectsOnInvoked;
                member.Setter = set_168_NavigationViewItem_SelectsOnInvoked;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItems":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabItems", "System.Collections.Generic.IList`1<Object>");
                member.SetIsDependencyProperty();
                member.Getter = get_169_TabView_TabItems;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.IsAddTabButtonVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsAddTabButtonVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_170_TabView_IsAddTabButtonVisible;
                member.Setter = set_170_TabView_IsAddTabButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanReorderTabs":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CanReorderTabs", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_171_TabView_CanReorderTabs;
                member.Setter = set_171_TabView_CanReorderTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabWidthMode":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabWidthMode", "Microsoft.UI.Xaml.Controls.TabViewWidthMode");
                member.SetIsDependencyProperty();
                member.Getter = get_172_TabView_TabWidthMode;
                member.Setter = set_172_TabView_TabWidthMode;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeader":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabStripHeader", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_173_TabView_TabStripHeader;
                member.Setter = set_173_TabView_TabStripHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommand":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AddTabButtonCommand", "System.Windows.Input.ICommand");
                member.SetIsDependencyProperty();
                member.Getter = get_174_TabView_AddTabButtonCommand;
                member.Setter = set_174_TabView_AddTabButtonCommand;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommandParameter":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AddTabButtonCommandParameter", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_175_TabView_AddTabButtonCommandParameter;
                member.Setter = set_175_TabView_AddTabButtonCommandParameter;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AllowDropTabs":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AllowDropTabs", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_176_TabView_AllowDropTabs;
                member.Setter = set_176_TabView_AllowDropTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanDragTabs":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CanDragTabs", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_177_TabView_CanDragTabs;
                member.Setter = set_177_TabView_CanDragTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanTearOutTabs":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CanTearOutTabs", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_178_TabView_CanTearOutTabs;
                member.Setter = set_178_TabView_CanTearOutTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CloseButtonOverlayMode":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CloseButtonOverlayMode", "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode");
                member.SetIsDependencyProperty();
                member.Getter = get_179_TabView_CloseButtonOverlayMode;
                member.Setter = set_179_TabView_CloseButtonOverlayMode;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.SelectedIndex":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectedIndex", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_180_TabView_SelectedIndex;
                member.Setter = set_180_TabView_SelectedIndex;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.SelectedItem":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_181_TabView_SelectedItem;
                member.Setter = set_181_TabView_SelectedItem;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_182_TabView_TabItemTemplate;
                member.Setter = set_182_TabView_TabItemTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplateSelector":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                member.SetIsDependencyProperty();
                member.Getter = get_183_TabView_TabItemTemplateSelector;
                member.Setter = set_183_TabView_TabItemTemplateSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemsSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabItemsSource", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_184_TabView_TabItemsSource;
                member.Setter = set_184_TabView_TabItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooter":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabStripFooter", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_185_TabView_TabStripFooter;
                member.Setter = set_185_TabView_TabStripFooter;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooterTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabStripFooterTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_186_TabView_TabStripFooterTemplate;
                member.Setter = set_186_TabView_TabStripFooterTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeaderTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabStripHeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_187_TabView_TabStripHeaderTemplate;
                member.Setter = set_187_TabView_TabStripHeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Thickness.Left":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Left", "Double");
                member.Getter = get_188_Thickness_Left;
                member.Setter = set_188_Thickness_Left;
                break;
            case "Microsoft.UI.Xaml.Thickness.Top":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Top", "Double");
                member.Getter = get_189_Thickness_Top;
                member.Setter = set_189_Thickness_Top;
                break;
            case "Microsoft.UI.Xaml.Thickness.Right":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Right", "Double");
                member.Getter = get_190_Thickness_Right;
                member.Setter = set_190_Thickness_Right;
                break;
            case "Microsoft.UI.Xaml.Thickness.Bottom":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Bottom", "Double");
                member.Getter = get_191_Thickness_Bottom;
                member.Setter = set_191_Thickness_Bottom;
                break;
            case "Microsoft.UI.Xaml.CornerRadius.TopLeft":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TopLeft", "Double");
                member.Getter = get_192_CornerRadius_TopLeft;
                member.Setter = set_192_CornerRadius_TopLeft;
                break;
            case "Microsoft.UI.Xaml.CornerRadius.TopRight":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TopRight", "Double");
                member.Getter = get_193_CornerRadius_TopRight;
                member.Setter = set_193_CornerRadius_TopRight;
                break;
            case "Microsoft.UI.Xaml.CornerRadius.BottomRight":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "BottomRight", "Double");
                member.Getter = get_194_CornerRadius_BottomRight;
                member.Setter = set_194_CornerRadius_BottomRight;
                break;
            case "Microsoft.UI.Xaml.CornerRadius.BottomLeft":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "BottomLeft", "Double");
                member.Getter = get_195_CornerRadius_BottomLeft;
                member.Setter = set_195_CornerRadius_BottomLeft;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.IsClosable":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsClosable", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_196_TabViewItem_IsClosable;
                member.Setter = set_196_TabViewItem_IsClosable;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.Header":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_197_TabViewItem_Header;
                member.Setter = set_197_TabViewItem_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.IconSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                member.SetIsDependencyProperty();
                member.Getter = get_198_TabViewItem_IconSource;
                member.Setter = set_198_TabViewItem_IconSource;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.HeaderTemplate":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                member.SetIsDependencyProperty();
                member.Getter = get_199_TabViewItem_HeaderTemplate;
                member.Setter = set_199_TabViewItem_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.TabViewTemplateSettings":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TabViewTemplateSettings", "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings");
                member.SetIsDependencyProperty();
                member.Getter = get_200_TabViewItem_TabViewTemplateSettings;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.ImageIconSource.ImageSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ImageIconSource");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ImageSource", "Microsoft.UI.Xaml.Media.ImageSource");
                member.SetIsDependencyProperty();
                member.Getter = get_201_ImageIconSource_ImageSource;
                member.Setter = set_201_ImageIconSource_ImageSource;
                break;
            case "Microsoft.UI.Xaml.Controls.MenuBar.Items":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.MenuBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuBarItem>");
                member.SetIsDependencyProperty();
                member.Getter = get_202_MenuBar_Items;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.MenuBarItem.Items":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.MenuBarItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>");
                member.SetIsDependencyProperty();
                member.Getter = get_203_MenuBarItem_Items;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.MenuBarItem.Title":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.MenuBarItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Title", "String");
                member.SetIsDependencyProperty();
                member.Getter = get_204_MenuBarItem_Title;
                member.Setter = set_204_MenuBarItem_Title;
                break;
            case "SyvoDor.MainPage.BrowseItems":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.MainPage");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "BrowseItems", "SyvoDor.Models.BulkObservableCollection`1<SyvoDor.Models.MediaItem>");
                member.Getter = get_205_MainPage_BrowseItems;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.MediaItem.IsFavorite":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsFavorite", "Boolean");
                member.Getter = get_206_MediaItem_IsFavorite;
                member.Setter = set_206_MediaItem_IsFavorite;
                break;
            case "SyvoDor.Models.MediaItem.FavoriteGlyph":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "FavoriteGlyph", "String");
                member.Getter = get_207_MediaItem_FavoriteGlyph;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.MediaItem.FavoriteAction":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "FavoriteAction", "String");
                member.Getter = get_208_MediaItem_FavoriteAction;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.MediaItem.CatalogIndex":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CatalogIndex", "Int32");
                member.Getter = get_209_MediaItem_CatalogIndex;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.MediaItem.CatalogIdentity":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CatalogIdentity", "Guid");
                member.Getter = get_210_MediaItem_CatalogIdentity;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.MediaItem.Key":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Key", "String");
                member.Getter = get_211_MediaItem_Key;
                member.Setter = set_211_MediaItem_Key;
                break;
            case "SyvoDor.Models.MediaItem.Hash":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Hash", "String");
                member.Getter = get_212_MediaItem_Hash;
                member.Setter = set_212_MediaItem_Hash;
                break;
            case "SyvoDor.Models.MediaItem.Name":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Name", "String");
                member.Getter = get_213_MediaItem_Name;
                member.Setter = set_213_MediaItem_Name;
                break;
            case "SyvoDor.Models.MediaItem.Path":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Path", "String");
                member.Getter = get_214_MediaItem_Path;
                member.Setter = set_214_MediaItem_Path;
                break;
            case "SyvoDor.Models.MediaItem.Paths":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Paths", "String[]");
                member.Getter = get_215_MediaItem_Paths;
                member.Setter = set_215_MediaItem_Paths;
                break;
            case "SyvoDor.Models.MediaItem.Source":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Source", "String");
                member.Getter = get_216_MediaItem_Source;
                member.Setter = set_216_MediaItem_Source;
                break;
            case "SyvoDor.Models.MediaItem.Occurrences":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Occurrences", "Int32");
                member.Getter = get_217_MediaItem_Occurrences;
                member.Setter = set_217_MediaItem_Occurrences;
                break;
            case "SyvoDor.Models.MediaItem.Captured":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Captured", "String");
                member.Getter = get_218_MediaItem_Captured;
                member.Setter = set_218_MediaItem_Captured;
                break;
            case "SyvoDor.Models.MediaItem.DateSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "DateSource", "String");
                member.Getter = get_219_MediaItem_DateSource;
                member.Setter = set_219_MediaItem_DateSource;
                break;
            case "SyvoDor.Models.MediaItem.MediaType":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "MediaType", "String");
                member.Getter = get_220_MediaItem_MediaType;
                member.Setter = set_220_MediaItem_MediaType;
                break;
            case "SyvoDor.Models.MediaItem.IsTextScreenshot":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsTextScreenshot", "System.Nullable`1<Boolean>");
                member.Getter = get_221_MediaItem_IsTextScreenshot;
                member.Setter = set_221_MediaItem_IsTextScreenshot;
                break;
            case "SyvoDor.Models.MediaItem.ByteSize":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ByteSize", "System.Nullable`1<Int64>");
                member.Getter = get_222_MediaItem_ByteSize;
                member.Setter = set_222_MediaItem_ByteSize;
                break;
            case "SyvoDor.Models.MediaItem.ModifiedNs":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ModifiedNs", "System.Nullable`1<Int64>");
                member.Getter = get_223_MediaItem_ModifiedNs;
                member.Setter = set_223_MediaItem_ModifiedNs;
                break;
            case "SyvoDor.Models.MediaItem.Metadata":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Metadata", "System.Text.Json.JsonElement");
                member.Getter = get_224_MediaItem_Metadata;
                member.Setter = set_224_MediaItem_Metadata;
                break;
            case "SyvoDor.Models.MediaItem.Description":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Description", "String");
                member.Getter = get_225_MediaItem_Description;
                member.Setter = set_225_MediaItem_Description;
                break;
            case "SyvoDor.Models.MediaItem.Address":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Address", "String");
                member.Getter = get_226_MediaItem_Address;
                member.Setter = set_226_MediaItem_Address;
                break;
            case "SyvoDor.Models.MediaItem.AssetId":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AssetId", "String");
                member.Getter = get_227_MediaItem_AssetId;
                member.Setter = set_227_MediaItem_AssetId;
                break;
            case "SyvoDor.Models.MediaItem.SearchMatch":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SearchMatch", "String");
                member.Getter = get_228_MediaItem_SearchMatch;
                member.Setter = set_228_MediaItem_SearchMatch;
                break;
            case "SyvoDor.Models.MediaItem.SearchExcerpt":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SearchExcerpt", "String");
                member.Getter = get_229_MediaItem_SearchExcerpt;
                member.Setter = set_229_MediaItem_SearchExcerpt;
                break;
            case "SyvoDor.Models.MediaItem.SearchExplanation":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "SearchExplanation", "String");
                member.Getter = get_230_MediaItem_SearchExplanation;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.MediaItem.DateLabel":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "DateLabel", "String");
                member.Getter = get_231_MediaItem_DateLabel;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.MediaItem.Subtitle":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Subtitle", "String");
                member.Getter = get_232_MediaItem_Subtitle;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.MediaItem.AccessibleName":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.MediaItem");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AccessibleName", "String");
                member.Getter = get_233_MediaItem_AccessibleName;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.MainPage.Items":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.MainPage");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Items", "SyvoDor.Models.CatalogCollection");
                member.Getter = get_234_MainPage_Items;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Media.MicaBackdrop.Kind":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.MicaBackdrop");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Kind", "Microsoft.UI.Composition.SystemBackdrops.MicaKind");
                member.SetIsDependencyProperty();
                member.Getter = get_235_MicaBackdrop_Kind;
                member.Setter = set_235_MicaBackdrop_Kind;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.Content":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Content", "Microsoft.UI.Xaml.UIElement");
                member.SetIsDependencyProperty();
                member.Getter = get_236_TitleBar_Content;
                member.Setter = set_236_TitleBar_Content;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.Title":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Title", "String");
                member.SetIsDependencyProperty();
                member.Getter = get_237_TitleBar_Title;
                member.Setter = set_237_TitleBar_Title;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.IconSource":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                member.SetIsDependencyProperty();
                member.Getter = get_238_TitleBar_IconSource;
                member.Setter = set_238_TitleBar_IconSource;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.AutoRefreshDragRegions":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "AutoRefreshDragRegions", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_239_TitleBar_AutoRefreshDragRegions;
                member.Setter = set_239_TitleBar_AutoRefreshDragRegions;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.IsBackButtonEnabled":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsBackButtonEnabled", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_240_TitleBar_IsBackButtonEnabled;
                member.Setter = set_240_TitleBar_IsBackButtonEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.IsBackButtonVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsBackButtonVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_241_TitleBar_IsBackButtonVisible;
                member.Setter = set_241_TitleBar_IsBackButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.IsPaneToggleButtonVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsPaneToggleButtonVisible", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_242_TitleBar_IsPaneToggleButtonVisible;
                member.Setter = set_242_TitleBar_IsPaneToggleButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.LeftHeader":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "LeftHeader", "Microsoft.UI.Xaml.UIElement");
                member.SetIsDependencyProperty();
                member.Getter = get_243_TitleBar_LeftHeader;
                member.Setter = set_243_TitleBar_LeftHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.RightHeader":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "RightHeader", "Microsoft.UI.Xaml.UIElement");
                member.SetIsDependencyProperty();
                member.Getter = get_244_TitleBar_RightHeader;
                member.Setter = set_244_TitleBar_RightHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.Subtitle":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Subtitle", "String");
                member.SetIsDependencyProperty();
                member.Getter = get_245_TitleBar_Subtitle;
                member.Setter = set_245_TitleBar_Subtitle;
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.TemplateSettings":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.TitleBarTemplateSettings");
                member.SetIsDependencyProperty();
                member.Getter = get_246_TitleBar_TemplateSettings;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TitleBar.IsDragRegion":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TitleBar");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsDragRegion", "System.Nullable`1<Boolean>");
                member.SetTargetTypeName("Microsoft.UI.Xaml.UIElement");
                member.SetIsDependencyProperty();
                member.SetIsAttachable();
                member.Getter = get_247_TitleBar_IsDragRegion;
                member.Setter = set_247_TitleBar_IsDragRegion;
                break;
            case "SyvoDor.ProcessingWindow.Operations":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.ProcessingWindow");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Operations", "SyvoDor.Models.BulkObservableCollection`1<SyvoDor.Models.ProcessingOperation>");
                member.Getter = get_248_ProcessingWindow_Operations;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.Number":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Number", "Int32");
                member.Getter = get_249_ProcessingOperation_Number;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.Name":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Name", "String");
                member.Getter = get_250_ProcessingOperation_Name;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.State":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "State", "String");
                member.Getter = get_251_ProcessingOperation_State;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.Phase":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Phase", "String");
                member.Getter = get_252_ProcessingOperation_Phase;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.Completed":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Completed", "System.Nullable`1<Int64>");
                member.Getter = get_253_ProcessingOperation_Completed;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.Total":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Total", "System.Nullable`1<Int64>");
                member.Getter = get_254_ProcessingOperation_Total;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.ErrorCount":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ErrorCount", "System.Nullable`1<Int64>");
                member.Getter = get_255_ProcessingOperation_ErrorCount;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.ErrorCountIsComplete":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "ErrorCountIsComplete", "Boolean");
                member.Getter = get_256_ProcessingOperation_ErrorCountIsComplete;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.StateText":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "StateText", "String");
                member.Getter = get_257_ProcessingOperation_StateText;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.NumberText":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "NumberText", "String");
                member.Getter = get_258_ProcessingOperation_NumberText;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingOperation.CountText":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingOperation");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "CountText", "String");
                member.Getter = get_259_ProcessingOperation_CountText;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.ProcessingWindow.Log":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.ProcessingWindow");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Log", "SyvoDor.Models.BulkObservableCollection`1<SyvoDor.Models.ProcessingLogEntry>");
                member.Getter = get_260_ProcessingWindow_Log;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingLogEntry.Sequence":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingLogEntry");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Sequence", "Int64");
                member.Getter = get_261_ProcessingLogEntry_Sequence;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingLogEntry.Time":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingLogEntry");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Time", "System.DateTimeOffset");
                member.Getter = get_262_ProcessingLogEntry_Time;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingLogEntry.Stage":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingLogEntry");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Stage", "String");
                member.Getter = get_263_ProcessingLogEntry_Stage;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingLogEntry.Message":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingLogEntry");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Message", "String");
                member.Getter = get_264_ProcessingLogEntry_Message;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.Models.ProcessingLogEntry.TimeText":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.Models.ProcessingLogEntry");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "TimeText", "String");
                member.Getter = get_265_ProcessingLogEntry_TimeText;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.ProcessingWindow.IsPreparing":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.ProcessingWindow");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsPreparing", "Boolean");
                member.Getter = get_266_ProcessingWindow_IsPreparing;
                member.SetIsReadOnly();
                break;
            case "SyvoDor.ProcessingWindow.IsVisible":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SyvoDor.ProcessingWindow");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsVisible", "Boolean");
                member.Getter = get_267_ProcessingWindow_IsVisible;
                member.SetIsReadOnly();
                break;
            case "Windows.UI.Color.A":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "A", "Byte");
                member.Getter = get_268_Color_A;
                member.Setter = set_268_Color_A;
                break;
            case "Windows.UI.Color.R":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "R", "Byte");
                member.Getter = get_269_Color_R;
                member.Setter = set_269_Color_R;
                break;
            case "Windows.UI.Color.G":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "G", "Byte");
                member.Getter = get_270_Color_G;
                member.Setter = set_270_Color_G;
                break;
            case "Windows.UI.Color.B":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "B", "Byte");
                member.Getter = get_271_Color_B;
                member.Setter = set_271_Color_B;
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                member.Getter = get_272_TreeViewNode_Children;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Content", "Object");
                member.SetIsDependencyProperty();
                member.Getter = get_273_TreeViewNode_Content;
                member.Setter = set_273_TreeViewNode_Content;
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Depth", "Int32");
                member.SetIsDependencyProperty();
                member.Getter = get_274_TreeViewNode_Depth;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HasChildren", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_275_TreeViewNode_HasChildren;
                member.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "HasUnrealizedChildren", "Boolean");
                member.Getter = get_276_TreeViewNode_HasUnrealizedChildren;
                member.Setter = set_276_TreeViewNode_HasUnrealizedChildren;
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
                member.SetIsDependencyProperty();
                member.Getter = get_277_TreeViewNode_IsExpanded;
                member.Setter = set_277_TreeViewNode_IsExpanded;
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
                _ = (global::SyvoDor.SyvoDor_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                member = new global::SyvoDor.SyvoDor_XamlTypeInfo.XamlMember(this, "Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                member.Getter = get_278_TreeViewNode_Parent;
                member.SetIsReadOnly();
                break;
            }
            return member;
        }
    }
}

namespace SyvoDor.SyvoDor_XamlTypeInfo
{
    using System;

    using System.Runtime.CompilerServices;
    using Microsoft.UI.Xaml.Markup;

    internal partial class XamlTypeInfoProvider
    {

        private global::System.Collections.Generic.List<Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders == null)
                {
                    global::System.Collections.Generic.List<Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> newOtherProviders = 
                        new global::System.Collections.Generic.List<Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xamlMetaDataProvider1 = 
                        new Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    newOtherProviders.Add(xamlMetaDataProvider1);
                    _otherProviders = newOtherProviders;
                }
                return _otherProviders;
            }
        }

        private Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            Microsoft.UI.Xaml.Markup.IXamlType unconstructableType = null;

            foreach (Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                xamlType = xmp.GetXamlType(typeName);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    else
                    {
                        unconstructableType = xamlType;
                    }
                }
            }
            return unconstructableType;
        }

        private Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(Type type)
        {
            Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            Microsoft.UI.Xaml.Markup.IXamlType unconstructableType = null;

            foreach (Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                xamlType = xmp.GetXamlType(type);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    else
                    {
                        unconstructableType = xamlType;
                    }
                }
            }
            return unconstructableType;
        }

        private object get_0_XamlControlsResources_UseCompactResources(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
            return that.UseCompactResources;
        }
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
            that.UseCompactResources = (bool)Value;
        }

        private object get_1_PlatformLayoutEditor_IsActive(object instance)
        {
            var that = (global::SyvoDor.Controls.PlatformLayoutEditor)instance;
            return that.IsActive;
        }
        private object get_2_PlatformLayoutEditor_IsReady(object instance)
        {
            var that = (global::SyvoDor.Controls.PlatformLayoutEditor)instance;
            return that.IsReady;
        }
        private object get_3_PlatformLayoutEditor_CanSwitchMode(object instance)
        {
            var that = (global::SyvoDor.Controls.PlatformLayoutEditor)instance;
            return that.CanSwitchMode;
        }

        private object get_4_PhotoDrawingEditor_IsActive(object instance)
        {
            var that = (global::SyvoDor.Controls.PhotoDrawingEditor)instance;
            return that.IsActive;
        }
        private object get_5_PhotoDrawingEditor_CanExport(object instance)
        {
            var that = (global::SyvoDor.Controls.PhotoDrawingEditor)instance;
            return that.CanExport;
        }
        private object get_6_PhotoDrawingEditor_HasUnsavedChanges(object instance)
        {
            var that = (global::SyvoDor.Controls.PhotoDrawingEditor)instance;
            return that.HasUnsavedChanges;
        }

        private object get_7_PhotoAdjustmentsEditor_IsActive(object instance)
        {
            var that = (global::SyvoDor.Controls.PhotoAdjustmentsEditor)instance;
            return that.IsActive;
        }
        private object get_8_InfoBar_Content(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.Content;
        }
        private void set_8_InfoBar_Content(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.Content = (global::System.Object)Value;
        }
        private object get_9_InfoBar_IsOpen(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.IsOpen;
        }
        private void set_9_InfoBar_IsOpen(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.IsOpen = (bool)Value;
        }
        private object get_10_InfoBar_IsClosable(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.IsClosable;
        }
        private void set_10_InfoBar_IsClosable(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.IsClosable = (bool)Value;
        }
        private object get_11_InfoBar_Severity(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.Severity;
        }
        private void set_11_InfoBar_Severity(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
        }
        private object get_12_InfoBar_Message(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.Message;
        }
        private void set_12_InfoBar_Message(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.Message = (global::System.String)Value;
        }
        private object get_13_InfoBar_ActionButton(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.ActionButton;
        }
        private void set_13_InfoBar_ActionButton(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
        }
        private object get_14_InfoBar_CloseButtonCommand(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.CloseButtonCommand;
        }
        private void set_14_InfoBar_CloseButtonCommand(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_15_InfoBar_CloseButtonCommandParameter(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.CloseButtonCommandParameter;
        }
        private void set_15_InfoBar_CloseButtonCommandParameter(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.CloseButtonCommandParameter = (global::System.Object)Value;
        }
        private object get_16_InfoBar_CloseButtonStyle(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.CloseButtonStyle;
        }
        private void set_16_InfoBar_CloseButtonStyle(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object get_17_InfoBar_ContentTemplate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.ContentTemplate;
        }
        private void set_17_InfoBar_ContentTemplate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_18_InfoBar_IconSource(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.IconSource;
        }
        private void set_18_InfoBar_IconSource(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        private object get_19_InfoBar_IsIconVisible(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.IsIconVisible;
        }
        private void set_19_InfoBar_IsIconVisible(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.IsIconVisible = (bool)Value;
        }
        private object get_20_InfoBar_TemplateSettings(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.TemplateSettings;
        }
        private object get_21_InfoBar_Title(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.Title;
        }
        private void set_21_InfoBar_Title(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.Title = (global::System.String)Value;
        }

        private object get_22_RadioButtons_Items(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return (global::System.Collections.Generic.IList<Object>)that.Items;
        }
        private object get_23_RadioButtons_Header(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return that.Header;
        }
        private void set_23_RadioButtons_Header(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            that.Header = (global::System.Object)Value;
        }
        private object get_24_RadioButtons_MaxColumns(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return that.MaxColumns;
        }
        private void set_24_RadioButtons_MaxColumns(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            that.MaxColumns = (global::System.Int32)Value;
        }
        private object get_25_RadioButtons_SelectedIndex(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return that.SelectedIndex;
        }
        private void set_25_RadioButtons_SelectedIndex(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            that.SelectedIndex = (global::System.Int32)Value;
        }
        private object get_26_RadioButtons_HeaderTemplate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return that.HeaderTemplate;
        }
        private void set_26_RadioButtons_HeaderTemplate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            that.HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_27_RadioButtons_ItemTemplate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return that.ItemTemplate;
        }
        private void set_27_RadioButtons_ItemTemplate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            that.ItemTemplate = (global::System.Object)Value;
        }
        private object get_28_RadioButtons_ItemsSource(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return that.ItemsSource;
        }
        private void set_28_RadioButtons_ItemsSource(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            that.ItemsSource = (global::System.Object)Value;
        }
        private object get_29_RadioButtons_SelectedItem(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return that.SelectedItem;
        }
        private void set_29_RadioButtons_SelectedItem(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            that.SelectedItem = (global::System.Object)Value;
        }

        private object get_30_Expander_Header(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            return that.Header;
        }
        private void set_30_Expander_Header(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            that.Header = (global::System.Object)Value;
        }
        private object get_31_Expander_ExpandDirection(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            return that.ExpandDirection;
        }
        private void set_31_Expander_ExpandDirection(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            that.ExpandDirection = (global::Microsoft.UI.Xaml.Controls.ExpandDirection)Value;
        }
        private object get_32_Expander_HeaderTemplate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            return that.HeaderTemplate;
        }
        private void set_32_Expander_HeaderTemplate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            that.HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_33_Expander_HeaderTemplateSelector(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            return that.HeaderTemplateSelector;
        }
        private void set_33_Expander_HeaderTemplateSelector(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            that.HeaderTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private object get_34_Expander_IsExpanded(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            return that.IsExpanded;
        }
        private void set_34_Expander_IsExpanded(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            that.IsExpanded = (global::System.Boolean)Value;
        }
        private object get_35_Expander_TemplateSettings(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Expander)instance;
            return that.TemplateSettings;
        }

        private object get_36_NumberBox_Header(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.Header;
        }
        private void set_36_NumberBox_Header(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.Header = (global::System.Object)Value;
        }
        private object get_37_NumberBox_Minimum(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.Minimum;
        }
        private void set_37_NumberBox_Minimum(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.Minimum = (global::System.Double)Value;
        }
        private object get_38_NumberBox_SmallChange(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.SmallChange;
        }
        private void set_38_NumberBox_SmallChange(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.SmallChange = (global::System.Double)Value;
        }
        private object get_39_NumberBox_AcceptsExpression(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.AcceptsExpression;
        }
        private void set_39_NumberBox_AcceptsExpression(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.AcceptsExpression = (global::System.Boolean)Value;
        }
        private object get_40_NumberBox_Description(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.Description;
        }
        private void set_40_NumberBox_Description(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.Description = (global::System.Object)Value;
        }
        private object get_41_NumberBox_HeaderTemplate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.HeaderTemplate;
        }
        private void set_41_NumberBox_HeaderTemplate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_42_NumberBox_IsWrapEnabled(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.IsWrapEnabled;
        }
        private void set_42_NumberBox_IsWrapEnabled(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.IsWrapEnabled = (global::System.Boolean)Value;
        }
        private object get_43_NumberBox_LargeChange(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.LargeChange;
        }
        private void set_43_NumberBox_LargeChange(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.LargeChange = (global::System.Double)Value;
        }
        private object get_44_NumberBox_Maximum(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.Maximum;
        }
        private void set_44_NumberBox_Maximum(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.Maximum = (global::System.Double)Value;
        }
        private object get_45_NumberBox_NumberFormatter(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.NumberFormatter;
        }
        private void set_45_NumberBox_NumberFormatter(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.NumberFormatter = (global::Windows.Globalization.NumberFormatting.INumberFormatter2)Value;
        }
        private object get_46_NumberBox_PlaceholderText(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.PlaceholderText;
        }
        private void set_46_NumberBox_PlaceholderText(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.PlaceholderText = (global::System.String)Value;
        }
        private object get_47_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.PreventKeyboardDisplayOnProgrammaticFocus;
        }
        private void set_47_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.PreventKeyboardDisplayOnProgrammaticFocus = (global::System.Boolean)Value;
        }
        private object get_48_NumberBox_SelectionFlyout(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.SelectionFlyout;
        }
        private void set_48_NumberBox_SelectionFlyout(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.SelectionFlyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)Value;
        }
        private object get_49_NumberBox_SelectionHighlightColor(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.SelectionHighlightColor;
        }
        private void set_49_NumberBox_SelectionHighlightColor(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.SelectionHighlightColor = (global::Microsoft.UI.Xaml.Media.SolidColorBrush)Value;
        }
        private object get_50_NumberBox_SpinButtonPlacementMode(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.SpinButtonPlacementMode;
        }
        private void set_50_NumberBox_SpinButtonPlacementMode(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.SpinButtonPlacementMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode)Value;
        }
        private object get_51_NumberBox_Text(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.Text;
        }
        private void set_51_NumberBox_Text(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.Text = (global::System.String)Value;
        }
        private object get_52_NumberBox_TextReadingOrder(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.TextReadingOrder;
        }
        private void set_52_NumberBox_TextReadingOrder(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.TextReadingOrder = (global::Microsoft.UI.Xaml.TextReadingOrder)Value;
        }
        private object get_53_NumberBox_ValidationMode(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.ValidationMode;
        }
        private void set_53_NumberBox_ValidationMode(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.ValidationMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode)Value;
        }
        private object get_54_NumberBox_Value(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return that.Value;
        }
        private void set_54_NumberBox_Value(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            that.Value = (global::System.Double)Value;
        }

        private object get_55_ImageIcon_Source(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ImageIcon)instance;
            return that.Source;
        }
        private void set_55_ImageIcon_Source(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ImageIcon)instance;
            that.Source = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }

        private object get_56_ProgressRing_IsActive(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.IsActive;
        }
        private void set_56_ProgressRing_IsActive(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.IsActive = (global::System.Boolean)Value;
        }
        private object get_57_ProgressRing_IsIndeterminate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.IsIndeterminate;
        }
        private void set_57_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.IsIndeterminate = (global::System.Boolean)Value;
        }
        private object get_58_ProgressRing_Maximum(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Maximum;
        }
        private void set_58_ProgressRing_Maximum(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Maximum = (global::System.Double)Value;
        }
        private object get_59_ProgressRing_Minimum(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Minimum;
        }
        private void set_59_ProgressRing_Minimum(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Minimum = (global::System.Double)Value;
        }
        private object get_60_ProgressRing_TemplateSettings(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.TemplateSettings;
        }
        private object get_61_ProgressRing_Value(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Value;
        }
        private void set_61_ProgressRing_Value(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Value = (global::System.Double)Value;
        }

        private object get_62_CanvasViewer_IsCropping(object instance)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            return that.IsCropping;
        }
        private object get_63_CanvasViewer_ItemAt(object instance)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            return that.ItemAt;
        }
        private void set_63_CanvasViewer_ItemAt(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            that.ItemAt = (global::System.Func<System.Int32,System.Threading.Tasks.Task<SyvoDor.Models.MediaItem>>)Value;
        }
        private object get_64_CanvasViewer_IsOpen(object instance)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            return that.IsOpen;
        }
        private object get_65_CanvasViewer_IsEditing(object instance)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            return that.IsEditing;
        }
        private object get_66_CanvasViewer_IsPlaying(object instance)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            return that.IsPlaying;
        }
        private object get_67_CanvasViewer_CurrentFit(object instance)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            return that.CurrentFit;
        }
        private object get_68_CanvasViewer_AllowUpscale(object instance)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            return that.AllowUpscale;
        }
        private object get_69_CanvasViewer_CurrentIndex(object instance)
        {
            var that = (global::SyvoDor.Controls.CanvasViewer)instance;
            return that.CurrentIndex;
        }

        private object get_70_EditorTimeline_Snapshot(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorTimeline)instance;
            return that.Snapshot;
        }
        private object get_71_EditorTimeline_PlayheadFrame(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorTimeline)instance;
            return that.PlayheadFrame;
        }
        private object get_72_EditorTimeline_SelectedClipId(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorTimeline)instance;
            return that.SelectedClipId;
        }
        private object get_73_EditorTimeline_RealizedClipCount(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorTimeline)instance;
            return that.RealizedClipCount;
        }
        private object get_74_EditorTimeline_PixelsPerFrame(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorTimeline)instance;
            return that.PixelsPerFrame;
        }
        private object get_75_EditorTimeline_IsGestureActive(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorTimeline)instance;
            return that.IsGestureActive;
        }

        private object get_76_EditorDivider_Vertical(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorDivider)instance;
            return that.Vertical;
        }
        private void set_76_EditorDivider_Vertical(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.EditorDivider)instance;
            that.Vertical = (global::System.Boolean)Value;
        }

        private object get_77_MediaThumbnail_Item(object instance)
        {
            var that = (global::SyvoDor.Controls.MediaThumbnail)instance;
            return that.Item;
        }
        private void set_77_MediaThumbnail_Item(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.MediaThumbnail)instance;
            that.Item = (global::SyvoDor.Models.MediaItem)Value;
        }

        private object get_78_ProgressBar_IsIndeterminate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.IsIndeterminate;
        }
        private void set_78_ProgressBar_IsIndeterminate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.IsIndeterminate = (global::System.Boolean)Value;
        }
        private object get_79_ProgressBar_ShowError(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.ShowError;
        }
        private void set_79_ProgressBar_ShowError(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.ShowError = (global::System.Boolean)Value;
        }
        private object get_80_ProgressBar_ShowPaused(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.ShowPaused;
        }
        private void set_80_ProgressBar_ShowPaused(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.ShowPaused = (global::System.Boolean)Value;
        }
        private object get_81_ProgressBar_TemplateSettings(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.TemplateSettings;
        }

        private object get_82_EditorWorkspace_LibraryRequested(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorWorkspace)instance;
            return that.LibraryRequested;
        }
        private void set_82_EditorWorkspace_LibraryRequested(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.EditorWorkspace)instance;
            that.LibraryRequested = (global::System.Func<System.Threading.Tasks.Task>)Value;
        }
        private object get_83_EditorWorkspace_ClipSearchRequested(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorWorkspace)instance;
            return that.ClipSearchRequested;
        }
        private void set_83_EditorWorkspace_ClipSearchRequested(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.EditorWorkspace)instance;
            that.ClipSearchRequested = (global::System.Func<System.Threading.Tasks.Task>)Value;
        }
        private object get_84_EditorWorkspace_StatusChanged(object instance)
        {
            var that = (global::SyvoDor.Controls.EditorWorkspace)instance;
            return that.StatusChanged;
        }
        private void set_84_EditorWorkspace_StatusChanged(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.EditorWorkspace)instance;
            that.StatusChanged = (global::System.Action<System.String>)Value;
        }

        private object get_85_PeoplePane_RequestAsync(object instance)
        {
            var that = (global::SyvoDor.Controls.PeoplePane)instance;
            return that.RequestAsync;
        }
        private void set_85_PeoplePane_RequestAsync(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.PeoplePane)instance;
            that.RequestAsync = (global::System.Func<System.Object,System.Threading.CancellationToken,System.Threading.Tasks.Task<System.Text.Json.JsonElement>>)Value;
        }
        private object get_86_PeoplePane_ScanAsync(object instance)
        {
            var that = (global::SyvoDor.Controls.PeoplePane)instance;
            return that.ScanAsync;
        }
        private void set_86_PeoplePane_ScanAsync(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.PeoplePane)instance;
            that.ScanAsync = (global::System.Func<SyvoDor.Models.PeopleScanOptions,System.IProgress<SyvoDor.Models.PeopleScanProgress>,System.Threading.CancellationToken,System.Threading.Tasks.Task>)Value;
        }
        private object get_87_PeoplePane_Sources(object instance)
        {
            var that = (global::SyvoDor.Controls.PeoplePane)instance;
            return that.Sources;
        }
        private void set_87_PeoplePane_Sources(object instance, object Value)
        {
            var that = (global::SyvoDor.Controls.PeoplePane)instance;
            that.Sources = (global::System.Collections.Generic.IList<SyvoDor.Models.LibrarySource>)Value;
        }
        private object get_88_LibrarySource_Id(object instance)
        {
            var that = (global::SyvoDor.Models.LibrarySource)instance;
            return that.Id;
        }
        private void set_88_LibrarySource_Id(object instance, object Value)
        {
            var that = (global::SyvoDor.Models.LibrarySource)instance;
            that.Id = (global::System.String)Value;
        }
        private object get_89_LibrarySource_Name(object instance)
        {
            var that = (global::SyvoDor.Models.LibrarySource)instance;
            return that.Name;
        }
        private void set_89_LibrarySource_Name(object instance, object Value)
        {
            var that = (global::SyvoDor.Models.LibrarySource)instance;
            that.Name = (global::System.String)Value;
        }
        private object get_90_LibrarySource_Path(object instance)
        {
            var that = (global::SyvoDor.Models.LibrarySource)instance;
            return that.Path;
        }
        private void set_90_LibrarySource_Path(object instance, object Value)
        {
            var that = (global::SyvoDor.Models.LibrarySource)instance;
            that.Path = (global::System.String)Value;
        }
        private object get_91_PeoplePane_IsScanning(object instance)
        {
            var that = (global::SyvoDor.Controls.PeoplePane)instance;
            return that.IsScanning;
        }
        private object get_92_PeoplePane_IsDialogOpen(object instance)
        {
            var that = (global::SyvoDor.Controls.PeoplePane)instance;
            return that.IsDialogOpen;
        }

        private object get_93_ColorPicker_IsAlphaEnabled(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ColorPicker)instance;
            return that.IsAlphaEnabled;
        }
        private void set_93_ColorPicker_IsAlphaEnabled(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ColorPicker)instance;
            that.IsAlphaEnabled = (global::System.Boolean)Value;
        }
        private object get_94_ColorPicker_IsMoreButtonVisible(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ColorPicker)instance;
            return that.IsMoreButtonVisible;
        }
        private void set_94_ColorPicker_IsMoreButtonVisible(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ColorPicker)instance;
            that.IsMoreButtonVisible = (global::System.Boolean)Value;
        }
        private object get_95_ColorPicker_IsColorSliderVisible(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ColorPicker)instance;
            return that.IsColorSliderVisible;
        }
    }
}

#pragma warning disable 1591

namespace SyvoDor.SyvoDor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void set_95_ColorPicker_IsColorSliderVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsColorSliderVisible = (global::System.Boolean)Value;
        }
        private object get_96_ColorPicker_IsColorChannelTextInputVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsColorChannelTextInputVisible;
        }
        private void set_96_ColorPicker_IsColorChannelTextInputVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsColorChannelTextInputVisible = (global::System.Boolean)Value;
        }
        private object get_97_ColorPicker_IsHexInputVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsHexInputVisible;
        }
        private void set_97_ColorPicker_IsHexInputVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsHexInputVisible = (global::System.Boolean)Value;
        }
        private object get_98_ColorPicker_Color(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).Color;
        }
        private void set_98_ColorPicker_Color(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).Color = (global::Windows.UI.Color)Value;
        }
        private object get_99_ColorPicker_ColorSpectrumComponents(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).ColorSpectrumComponents;
        }
        private void set_99_ColorPicker_ColorSpectrumComponents(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).ColorSpectrumComponents = (global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents)Value;
        }
        private object get_100_ColorPicker_ColorSpectrumShape(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).ColorSpectrumShape;
        }
        private void set_100_ColorPicker_ColorSpectrumShape(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).ColorSpectrumShape = (global::Microsoft.UI.Xaml.Controls.ColorSpectrumShape)Value;
        }
        private object get_101_ColorPicker_IsAlphaSliderVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsAlphaSliderVisible;
        }
        private void set_101_ColorPicker_IsAlphaSliderVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsAlphaSliderVisible = (global::System.Boolean)Value;
        }
        private object get_102_ColorPicker_IsAlphaTextInputVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsAlphaTextInputVisible;
        }
        private void set_102_ColorPicker_IsAlphaTextInputVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsAlphaTextInputVisible = (global::System.Boolean)Value;
        }
        private object get_103_ColorPicker_IsColorPreviewVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsColorPreviewVisible;
        }
        private void set_103_ColorPicker_IsColorPreviewVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsColorPreviewVisible = (global::System.Boolean)Value;
        }
        private object get_104_ColorPicker_IsColorSpectrumVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsColorSpectrumVisible;
        }
        private void set_104_ColorPicker_IsColorSpectrumVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).IsColorSpectrumVisible = (global::System.Boolean)Value;
        }
        private object get_105_ColorPicker_MaxHue(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MaxHue;
        }
        private void set_105_ColorPicker_MaxHue(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MaxHue = (global::System.Int32)Value;
        }
        private object get_106_ColorPicker_MaxSaturation(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MaxSaturation;
        }
        private void set_106_ColorPicker_MaxSaturation(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MaxSaturation = (global::System.Int32)Value;
        }
        private object get_107_ColorPicker_MaxValue(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MaxValue;
        }
        private void set_107_ColorPicker_MaxValue(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MaxValue = (global::System.Int32)Value;
        }
        private object get_108_ColorPicker_MinHue(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MinHue;
        }
        private void set_108_ColorPicker_MinHue(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MinHue = (global::System.Int32)Value;
        }
        private object get_109_ColorPicker_MinSaturation(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MinSaturation;
        }
        private void set_109_ColorPicker_MinSaturation(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MinSaturation = (global::System.Int32)Value;
        }
        private object get_110_ColorPicker_MinValue(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MinValue;
        }
        private void set_110_ColorPicker_MinValue(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).MinValue = (global::System.Int32)Value;
        }
        private object get_111_ColorPicker_Orientation(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).Orientation;
        }
        private void set_111_ColorPicker_Orientation(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }
        private object get_112_ColorPicker_PreviousColor(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).PreviousColor;
        }
        private void set_112_ColorPicker_PreviousColor(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ColorPicker)instance).PreviousColor = (global::System.Nullable<global::Windows.UI.Color>)Value;
        }
        private object get_113_CanvasControl_ClearColor(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ClearColor;
        }
        private void set_113_CanvasControl_ClearColor(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ClearColor = (global::Windows.UI.Color)Value;
        }
        private object get_114_CanvasControl_CustomDevice(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).CustomDevice;
        }
        private void set_114_CanvasControl_CustomDevice(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).CustomDevice = (global::Microsoft.Graphics.Canvas.CanvasDevice)Value;
        }
        private object get_115_CanvasControl_Device(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).Device;
        }
        private object get_116_CanvasControl_Dpi(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).Dpi;
        }
        private object get_117_CanvasControl_DpiScale(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).DpiScale;
        }
        private void set_117_CanvasControl_DpiScale(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).DpiScale = (global::System.Single)Value;
        }
        private object get_118_CanvasControl_ForceSoftwareRenderer(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ForceSoftwareRenderer;
        }
        private void set_118_CanvasControl_ForceSoftwareRenderer(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ForceSoftwareRenderer = (global::System.Boolean)Value;
        }
        private object get_119_CanvasControl_ReadyToDraw(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ReadyToDraw;
        }
        private object get_120_CanvasControl_Size(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).Size;
        }
        private object get_121_CanvasControl_UseSharedDevice(object instance)
        {
            return (object)((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).UseSharedDevice;
        }
        private void set_121_CanvasControl_UseSharedDevice(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).UseSharedDevice = (global::System.Boolean)Value;
        }
        private object get_122_NavigationView_PaneDisplayMode(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneDisplayMode;
        }
        private void set_122_NavigationView_PaneDisplayMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneDisplayMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)Value;
        }
        private object get_123_NavigationView_IsBackButtonVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackButtonVisible;
        }
        private void set_123_NavigationView_IsBackButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackButtonVisible = (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)Value;
        }
        private object get_124_NavigationView_IsSettingsVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsSettingsVisible;
        }
        private void set_124_NavigationView_IsSettingsVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsSettingsVisible = (global::System.Boolean)Value;
        }
        private object get_125_NavigationView_OpenPaneLength(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OpenPaneLength;
        }
        private void set_125_NavigationView_OpenPaneLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OpenPaneLength = (global::System.Double)Value;
        }
        private object get_126_NavigationView_CompactPaneLength(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactPaneLength;
        }
        private void set_126_NavigationView_CompactPaneLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactPaneLength = (global::System.Double)Value;
        }
        private object get_127_NavigationView_ExpandedModeThresholdWidth(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ExpandedModeThresholdWidth;
        }
        private void set_127_NavigationView_ExpandedModeThresholdWidth(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ExpandedModeThresholdWidth = (global::System.Double)Value;
        }
        private object get_128_NavigationView_Header(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).Header;
        }
        private void set_128_NavigationView_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).Header = (global::System.Object)Value;
        }
        private object get_129_NavigationView_MenuItems(object instance)
        {
            return (object)((global::System.Collections.Generic.IList<global::System.Object>)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItems);
        }
        private object get_130_NavigationView_AlwaysShowHeader(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AlwaysShowHeader;
        }
        private void set_130_NavigationView_AlwaysShowHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AlwaysShowHeader = (global::System.Boolean)Value;
        }
        private object get_131_NavigationView_AutoSuggestBox(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AutoSuggestBox;
        }
        private void set_131_NavigationView_AutoSuggestBox(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AutoSuggestBox = (global::Microsoft.UI.Xaml.Controls.AutoSuggestBox)Value;
        }
        private object get_132_NavigationView_CompactModeThresholdWidth(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactModeThresholdWidth;
        }
        private void set_132_NavigationView_CompactModeThresholdWidth(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactModeThresholdWidth = (global::System.Double)Value;
        }
        private object get_133_NavigationView_ContentOverlay(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ContentOverlay;
        }
        private void set_133_NavigationView_ContentOverlay(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ContentOverlay = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_134_NavigationView_DisplayMode(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).DisplayMode;
        }
        private object get_135_NavigationView_FooterMenuItems(object instance)
        {
            return (object)((global::System.Collections.Generic.IList<global::System.Object>)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItems);
        }
        private object get_136_NavigationView_FooterMenuItemsSource(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItemsSource;
        }
        private void set_136_NavigationView_FooterMenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItemsSource = (global::System.Object)Value;
        }
        private object get_137_NavigationView_HeaderTemplate(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).HeaderTemplate;
        }
        private void set_137_NavigationView_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_138_NavigationView_IsBackEnabled(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackEnabled;
        }
        private void set_138_NavigationView_IsBackEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackEnabled = (global::System.Boolean)Value;
        }
        private object get_139_NavigationView_IsPaneOpen(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneOpen;
        }
        private void set_139_NavigationView_IsPaneOpen(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneOpen = (global::System.Boolean)Value;
        }
        private object get_140_NavigationView_IsPaneToggleButtonVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneToggleButtonVisible;
        }
        private void set_140_NavigationView_IsPaneToggleButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneToggleButtonVisible = (global::System.Boolean)Value;
        }
        private object get_141_NavigationView_IsPaneVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneVisible;
        }
        private void set_141_NavigationView_IsPaneVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneVisible = (global::System.Boolean)Value;
        }
        private object get_142_NavigationView_IsTitleBarAutoPaddingEnabled(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsTitleBarAutoPaddingEnabled;
        }
        private void set_142_NavigationView_IsTitleBarAutoPaddingEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsTitleBarAutoPaddingEnabled = (global::System.Boolean)Value;
        }
        private object get_143_NavigationView_MenuItemContainerStyle(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyle;
        }
        private void set_143_NavigationView_MenuItemContainerStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object get_144_NavigationView_MenuItemContainerStyleSelector(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyleSelector;
        }
        private void set_144_NavigationView_MenuItemContainerStyleSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector)Value;
        }
        private object get_145_NavigationView_MenuItemTemplate(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplate;
        }
        private void set_145_NavigationView_MenuItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_146_NavigationView_MenuItemTemplateSelector(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplateSelector;
        }
        private void set_146_NavigationView_MenuItemTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private object get_147_NavigationView_MenuItemsSource(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemsSource;
        }
        private void set_147_NavigationView_MenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemsSource = (global::System.Object)Value;
        }
        private object get_148_NavigationView_OverflowLabelMode(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OverflowLabelMode;
        }
        private void set_148_NavigationView_OverflowLabelMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OverflowLabelMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode)Value;
        }
        private object get_149_NavigationView_PaneCustomContent(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneCustomContent;
        }
        private void set_149_NavigationView_PaneCustomContent(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneCustomContent = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_150_NavigationView_PaneFooter(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneFooter;
        }
        private void set_150_NavigationView_PaneFooter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneFooter = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_151_NavigationView_PaneHeader(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneHeader;
        }
        private void set_151_NavigationView_PaneHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneHeader = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_152_NavigationView_PaneTitle(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneTitle;
        }
        private void set_152_NavigationView_PaneTitle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneTitle = (global::System.String)Value;
        }
        private object get_153_NavigationView_PaneToggleButtonStyle(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneToggleButtonStyle;
        }
        private void set_153_NavigationView_PaneToggleButtonStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneToggleButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object get_154_NavigationView_SelectedItem(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectedItem;
        }
        private void set_154_NavigationView_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectedItem = (global::System.Object)Value;
        }
        private object get_155_NavigationView_SelectionFollowsFocus(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectionFollowsFocus;
        }
        private void set_155_NavigationView_SelectionFollowsFocus(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectionFollowsFocus = (global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus)Value;
        }
        private object get_156_NavigationView_SettingsItem(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SettingsItem;
        }
        private object get_157_NavigationView_ShoulderNavigationEnabled(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ShoulderNavigationEnabled;
        }
        private void set_157_NavigationView_ShoulderNavigationEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ShoulderNavigationEnabled = (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)Value;
        }
        private object get_158_NavigationView_TemplateSettings(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).TemplateSettings;
        }
        private object get_159_NavigationViewItemBase_IsSelected(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase)instance).IsSelected;
        }
        private void set_159_NavigationViewItemBase_IsSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase)instance).IsSelected = (global::System.Boolean)Value;
        }
        private object get_160_NavigationViewItem_Icon(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).Icon;
        }
        private void set_160_NavigationViewItem_Icon(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).Icon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_161_NavigationViewItem_CompactPaneLength(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).CompactPaneLength;
        }
        private object get_162_NavigationViewItem_HasUnrealizedChildren(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).HasUnrealizedChildren;
        }
        private void set_162_NavigationViewItem_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).HasUnrealizedChildren = (global::System.Boolean)Value;
        }
        private object get_163_NavigationViewItem_InfoBadge(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).InfoBadge;
        }
        private void set_163_NavigationViewItem_InfoBadge(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).InfoBadge = (global::Microsoft.UI.Xaml.Controls.InfoBadge)Value;
        }
        private object get_164_NavigationViewItem_IsChildSelected(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsChildSelected;
        }
        private void set_164_NavigationViewItem_IsChildSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsChildSelected = (global::System.Boolean)Value;
        }
        private object get_165_NavigationViewItem_IsExpanded(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsExpanded;
        }
        private void set_165_NavigationViewItem_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsExpanded = (global::System.Boolean)Value;
        }
        private object get_166_NavigationViewItem_MenuItems(object instance)
        {
            return (object)((global::System.Collections.Generic.IList<global::System.Object>)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItems);
        }
        private object get_167_NavigationViewItem_MenuItemsSource(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItemsSource;
        }
        private void set_167_NavigationViewItem_MenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItemsSource = (global::System.Object)Value;
        }
        private object get_168_NavigationViewItem_SelectsOnInvoked(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).SelectsOnInvoked;
        }
        private void set_168_NavigationViewItem_SelectsOnInvoked(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).SelectsOnInvoked = (global::System.Boolean)Value;
        }
        private object get_169_TabView_TabItems(object instance)
        {
            return (object)((global::System.Collections.Generic.IList<global::System.Object>)((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItems);
        }
        private object get_170_TabView_IsAddTabButtonVisible(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).IsAddTabButtonVisible;
        }
        private void set_170_TabView_IsAddTabButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).IsAddTabButtonVisible = (global::System.Boolean)Value;
        }
        private object get_171_TabView_CanReorderTabs(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanReorderTabs;
        }
        private void set_171_TabView_CanReorderTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanReorderTabs = (global::System.Boolean)Value;
        }
        private object get_172_TabView_TabWidthMode(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabWidthMode;
        }
        private void set_172_TabView_TabWidthMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabWidthMode = (global::Microsoft.UI.Xaml.Controls.TabViewWidthMode)Value;
        }
        private object get_173_TabView_TabStripHeader(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeader;
        }
        private void set_173_TabView_TabStripHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeader = (global::System.Object)Value;
        }
        private object get_174_TabView_AddTabButtonCommand(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommand;
        }
        private void set_174_TabView_AddTabButtonCommand(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_175_TabView_AddTabButtonCommandParameter(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommandParameter;
        }
        private void set_175_TabView_AddTabButtonCommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommandParameter = (global::System.Object)Value;
        }
        private object get_176_TabView_AllowDropTabs(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).AllowDropTabs;
        }
        private void set_176_TabView_AllowDropTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AllowDropTabs = (global::System.Boolean)Value;
        }
        private object get_177_TabView_CanDragTabs(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanDragTabs;
        }
        private void set_177_TabView_CanDragTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanDragTabs = (global::System.Boolean)Value;
        }
        private object get_178_TabView_CanTearOutTabs(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanTearOutTabs;
        }
        private void set_178_TabView_CanTearOutTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanTearOutTabs = (global::System.Boolean)Value;
        }
        private object get_179_TabView_CloseButtonOverlayMode(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).CloseButtonOverlayMode;
        }
        private void set_179_TabView_CloseButtonOverlayMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CloseButtonOverlayMode = (global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode)Value;
        }
        private object get_180_TabView_SelectedIndex(object instance)
        {
            return (object)((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedIndex;
        }
        private void set_180_TabView_SelectedIndex(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedIndex = (global::System.Int32)Value;
        }
    }
}

#pragma warning restore 1591

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace SyvoDor.SyvoDor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            XamlSystemBaseType xamlType = null;
        
            string typeName = _typeNameTable[typeIndex];
            Type type = _typeTable[typeIndex];

            switch (typeIndex)
            {
            case 0: // Microsoft.UI.Xaml.Controls.XamlControlsResources
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    ((XamlUserType)xamlType).Activator = Activate_0_XamlControlsResources;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_0_XamlControlsResources;
                    ((XamlUserType)xamlType).DictionaryAdd = MapAdd_0_XamlControlsResources;
                    ((XamlUserType)xamlType).AddMemberName("UseCompactResources");
                }
                break;

            case 1:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 2:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 3:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 4: // SyvoDor.PlatformLayoutEditor
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_4_PlatformLayoutEditor;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_4_PlatformLayoutEditor;
                    ((XamlUserType)xamlType).AddMemberName("IsActive");
                    ((XamlUserType)xamlType).AddMemberName("IsReady");
                    ((XamlUserType)xamlType).AddMemberName("CanSwitchMode");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 5:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 6: // SyvoDor.PhotoDrawingEditor
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_6_PhotoDrawingEditor;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_6_PhotoDrawingEditor;
                    ((XamlUserType)xamlType).AddMemberName("IsActive");
                    ((XamlUserType)xamlType).AddMemberName("CanExport");
                    ((XamlUserType)xamlType).AddMemberName("HasUnsavedChanges");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 7: // SyvoDor.PhotoAdjustmentsEditor
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_7_PhotoAdjustmentsEditor;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_7_PhotoAdjustmentsEditor;
                    ((XamlUserType)xamlType).AddMemberName("IsActive");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 8: // Microsoft.UI.Xaml.Controls.InfoBar
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_8_InfoBar;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_8_InfoBar;
                    ((XamlUserType)xamlType).SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    ((XamlUserType)xamlType).AddMemberName("Content");
                    ((XamlUserType)xamlType).AddMemberName("IsOpen");
                    ((XamlUserType)xamlType).AddMemberName("IsClosable");
                    ((XamlUserType)xamlType).AddMemberName("Severity");
                    ((XamlUserType)xamlType).AddMemberName("Message");
                    ((XamlUserType)xamlType).AddMemberName("ActionButton");
                    ((XamlUserType)xamlType).AddMemberName("CloseButtonCommand");
                    ((XamlUserType)xamlType).AddMemberName("CloseButtonCommandParameter");
                    ((XamlUserType)xamlType).AddMemberName("CloseButtonStyle");
                    ((XamlUserType)xamlType).AddMemberName("ContentTemplate");
                    ((XamlUserType)xamlType).AddMemberName("IconSource");
                    ((XamlUserType)xamlType).AddMemberName("IsIconVisible");
                    ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                    ((XamlUserType)xamlType).AddMemberName("Title");
                }
                break;

            case 9:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 10: // Microsoft.UI.Xaml.Controls.InfoBarSeverity
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_10_InfoBarSeverity;
                    ((XamlUserType)xamlType).AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                    ((XamlUserType)xamlType).AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                    ((XamlUserType)xamlType).AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                    ((XamlUserType)xamlType).AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                }
                break;

            case 11: // System.Enum
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_11_Enum;
                }
                break;

            case 12: // System.ValueType
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_12_ValueType;
                }
                break;

            case 13:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 14:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 15: // System.Windows.Input.ICommand
                {
                    xamlType = new XamlUserType(this, typeName, type, null);
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_15_ICommand;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 16:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 17:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 18:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 19: // Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_19_InfoBarTemplateSettings;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 20:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 21: // Microsoft.UI.Xaml.Controls.RadioButtons
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_21_RadioButtons;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_21_RadioButtons;
                    ((XamlUserType)xamlType).SetContentPropertyName("Microsoft.UI.Xaml.Controls.RadioButtons.Items");
                    ((XamlUserType)xamlType).AddMemberName("Items");
                    ((XamlUserType)xamlType).AddMemberName("Header");
                    ((XamlUserType)xamlType).AddMemberName("MaxColumns");
                    ((XamlUserType)xamlType).AddMemberName("SelectedIndex");
                    ((XamlUserType)xamlType).AddMemberName("HeaderTemplate");
                    ((XamlUserType)xamlType).AddMemberName("ItemTemplate");
                    ((XamlUserType)xamlType).AddMemberName("ItemsSource");
                    ((XamlUserType)xamlType).AddMemberName("SelectedItem");
                }
                break;

            case 22:
                {
                    xamlType = new XamlUserType(this, typeName, type, null);
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_22_IList;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_22_IList;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 23:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 24: // Microsoft.UI.Xaml.Controls.Expander
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    ((XamlUserType)xamlType).Activator = Activate_24_Expander;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_24_Expander;
                    ((XamlUserType)xamlType).AddMemberName("Header");
                    ((XamlUserType)xamlType).AddMemberName("ExpandDirection");
                    ((XamlUserType)xamlType).AddMemberName("HeaderTemplate");
                    ((XamlUserType)xamlType).AddMemberName("HeaderTemplateSelector");
                    ((XamlUserType)xamlType).AddMemberName("IsExpanded");
                    ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                }
                break;

            case 25:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 26: // Microsoft.UI.Xaml.Controls.ExpandDirection
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_26_ExpandDirection;
                    ((XamlUserType)xamlType).AddEnumValue("Down", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Down);
                    ((XamlUserType)xamlType).AddEnumValue("Up", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Up);
                }
                break;

            case 27:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 28: // Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_28_ExpanderTemplateSettings;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 29: // Microsoft.UI.Xaml.Controls.NumberBox
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_29_NumberBox;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_29_NumberBox;
                    ((XamlUserType)xamlType).AddMemberName("Header");
                    ((XamlUserType)xamlType).AddMemberName("Minimum");
                    ((XamlUserType)xamlType).AddMemberName("SmallChange");
                    ((XamlUserType)xamlType).AddMemberName("AcceptsExpression");
                    ((XamlUserType)xamlType).AddMemberName("Description");
                    ((XamlUserType)xamlType).AddMemberName("HeaderTemplate");
                    ((XamlUserType)xamlType).AddMemberName("IsWrapEnabled");
                    ((XamlUserType)xamlType).AddMemberName("LargeChange");
                    ((XamlUserType)xamlType).AddMemberName("Maximum");
                    ((XamlUserType)xamlType).AddMemberName("NumberFormatter");
                    ((XamlUserType)xamlType).AddMemberName("PlaceholderText");
                    ((XamlUserType)xamlType).AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
                    ((XamlUserType)xamlType).AddMemberName("SelectionFlyout");
                    ((XamlUserType)xamlType).AddMemberName("SelectionHighlightColor");
                    ((XamlUserType)xamlType).AddMemberName("SpinButtonPlacementMode");
                    ((XamlUserType)xamlType).AddMemberName("Text");
                    ((XamlUserType)xamlType).AddMemberName("TextReadingOrder");
                    ((XamlUserType)xamlType).AddMemberName("ValidationMode");
                    ((XamlUserType)xamlType).AddMemberName("Value");
                }
                break;

            case 30:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 31: // Windows.Globalization.NumberFormatting.INumberFormatter2
                {
                    xamlType = new XamlUserType(this, typeName, type, null);
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_31_INumberFormatter2;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 32:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 33:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 34: // Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_34_NumberBoxSpinButtonPlacementMode;
                    ((XamlUserType)xamlType).AddEnumValue("Hidden", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Hidden);
                    ((XamlUserType)xamlType).AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Compact);
                    ((XamlUserType)xamlType).AddEnumValue("Inline", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline);
                }
                break;

            case 35:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 36: // Microsoft.UI.Xaml.Controls.NumberBoxValidationMode
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_36_NumberBoxValidationMode;
                    ((XamlUserType)xamlType).AddEnumValue("InvalidInputOverwritten", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.InvalidInputOverwritten);
                    ((XamlUserType)xamlType).AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.Disabled);
                }
                break;

            case 37: // Microsoft.UI.Xaml.Controls.ImageIcon
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.IconElement"));
                    ((XamlUserType)xamlType).Activator = Activate_37_ImageIcon;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_37_ImageIcon;
                    ((XamlUserType)xamlType).AddMemberName("Source");
                }
                break;

            case 38:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 39:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 40: // Microsoft.UI.Xaml.Controls.ProgressRing
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_40_ProgressRing;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_40_ProgressRing;
                    ((XamlUserType)xamlType).AddMemberName("IsActive");
                    ((XamlUserType)xamlType).AddMemberName("IsIndeterminate");
                    ((XamlUserType)xamlType).AddMemberName("Maximum");
                    ((XamlUserType)xamlType).AddMemberName("Minimum");
                    ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                    ((XamlUserType)xamlType).AddMemberName("Value");
                }
                break;

            case 41: // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_41_ProgressRingTemplateSettings;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 42: // SyvoDor.CanvasViewer
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_42_CanvasViewer;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_42_CanvasViewer;
                    ((XamlUserType)xamlType).AddMemberName("IsCropping");
                    ((XamlUserType)xamlType).AddMemberName("ItemAt");
                    ((XamlUserType)xamlType).AddMemberName("IsOpen");
                    ((XamlUserType)xamlType).AddMemberName("IsEditing");
                    ((XamlUserType)xamlType).AddMemberName("IsPlaying");
                    ((XamlUserType)xamlType).AddMemberName("CurrentFit");
                    ((XamlUserType)xamlType).AddMemberName("AllowUpscale");
                    ((XamlUserType)xamlType).AddMemberName("CurrentIndex");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 43:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.MulticastDelegate"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_43_Func;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 44: // System.MulticastDelegate
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Delegate"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_44_MulticastDelegate;
                }
                break;

            case 45: // System.Delegate
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_45_Delegate;
                }
                break;

            case 46:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_46_ImageFit;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 47: // SyvoDor.EditorTimeline
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_47_EditorTimeline;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_47_EditorTimeline;
                    ((XamlUserType)xamlType).AddMemberName("Snapshot");
                    ((XamlUserType)xamlType).AddMemberName("PlayheadFrame");
                    ((XamlUserType)xamlType).AddMemberName("SelectedClipId");
                    ((XamlUserType)xamlType).AddMemberName("RealizedClipCount");
                    ((XamlUserType)xamlType).AddMemberName("PixelsPerFrame");
                    ((XamlUserType)xamlType).AddMemberName("IsGestureActive");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 48:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_48_ProjectSnapshot;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 49:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 50: // System.Nullable`1<System.Guid>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).SetBoxedType(GetXamlTypeByName("Guid"));
                    ((XamlUserType)xamlType).BoxInstance = ((XamlUserType)xamlType).BoxType<global::System.Guid>;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_50_Nullable;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 51: // System.Guid
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_51_Guid;
                }
                break;

            case 52: // SyvoDor.EditorDivider
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_52_EditorDivider;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_52_EditorDivider;
                    ((XamlUserType)xamlType).AddMemberName("Vertical");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 53:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 54: // SyvoDor.MediaThumbnail
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_54_MediaThumbnail;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_54_MediaThumbnail;
                    ((XamlUserType)xamlType).AddMemberName("Item");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 55: // SyvoDor.Models.MediaItem
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).Activator = Activate_55_MediaItem;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_55_MediaItem;
                    ((XamlUserType)xamlType).AddMemberName("IsFavorite");
                    ((XamlUserType)xamlType).AddMemberName("FavoriteGlyph");
                    ((XamlUserType)xamlType).AddMemberName("FavoriteAction");
                    ((XamlUserType)xamlType).AddMemberName("CatalogIndex");
                    ((XamlUserType)xamlType).AddMemberName("CatalogIdentity");
                    ((XamlUserType)xamlType).AddMemberName("Key");
                    ((XamlUserType)xamlType).AddMemberName("Hash");
                    ((XamlUserType)xamlType).AddMemberName("Name");
                    ((XamlUserType)xamlType).AddMemberName("Path");
                    ((XamlUserType)xamlType).AddMemberName("Paths");
                    ((XamlUserType)xamlType).AddMemberName("Source");
                    ((XamlUserType)xamlType).AddMemberName("Occurrences");
                    ((XamlUserType)xamlType).AddMemberName("Captured");
                    ((XamlUserType)xamlType).AddMemberName("DateSource");
                    ((XamlUserType)xamlType).AddMemberName("MediaType");
                    ((XamlUserType)xamlType).AddMemberName("IsTextScreenshot");
                    ((XamlUserType)xamlType).AddMemberName("ByteSize");
                    ((XamlUserType)xamlType).AddMemberName("ModifiedNs");
                    ((XamlUserType)xamlType).AddMemberName("Metadata");
                    ((XamlUserType)xamlType).AddMemberName("Description");
                    ((XamlUserType)xamlType).AddMemberName("Address");
                    ((XamlUserType)xamlType).AddMemberName("AssetId");
                    ((XamlUserType)xamlType).AddMemberName("SearchMatch");
                    ((XamlUserType)xamlType).AddMemberName("SearchExcerpt");
                    ((XamlUserType)xamlType).AddMemberName("SearchExplanation");
                    ((XamlUserType)xamlType).AddMemberName("DateLabel");
                    ((XamlUserType)xamlType).AddMemberName("Subtitle");
                    ((XamlUserType)xamlType).AddMemberName("AccessibleName");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 56: // Microsoft.UI.Xaml.Controls.ProgressBar
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                    ((XamlUserType)xamlType).Activator = Activate_56_ProgressBar;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_56_ProgressBar;
                    ((XamlUserType)xamlType).AddMemberName("IsIndeterminate");
                    ((XamlUserType)xamlType).AddMemberName("ShowError");
                    ((XamlUserType)xamlType).AddMemberName("ShowPaused");
                    ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                }
                break;

            case 57:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 58: // Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_58_ProgressBarTemplateSettings;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 59: // SyvoDor.EditorWorkspace
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_59_EditorWorkspace;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_59_EditorWorkspace;
                    ((XamlUserType)xamlType).AddMemberName("LibraryRequested");
                    ((XamlUserType)xamlType).AddMemberName("ClipSearchRequested");
                    ((XamlUserType)xamlType).AddMemberName("StatusChanged");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 60:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.MulticastDelegate"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_60_Func;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 61:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.MulticastDelegate"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_61_Action;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 62: // SyvoDor.PaintWorkspace
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_62_PaintWorkspace;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_62_PaintWorkspace;
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 63: // SyvoDor.PeoplePane
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_63_PeoplePane;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_63_PeoplePane;
                    ((XamlUserType)xamlType).AddMemberName("RequestAsync");
                    ((XamlUserType)xamlType).AddMemberName("ScanAsync");
                    ((XamlUserType)xamlType).AddMemberName("Sources");
                    ((XamlUserType)xamlType).AddMemberName("IsScanning");
                    ((XamlUserType)xamlType).AddMemberName("IsDialogOpen");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 64:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.MulticastDelegate"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_64_Func;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 65:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.MulticastDelegate"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_65_Func;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 66:
                {
                    xamlType = new XamlUserType(this, typeName, type, null);
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_66_IList;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_66_IList;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 67: // SyvoDor.LibrarySource
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).Activator = Activate_67_LibrarySource;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_67_LibrarySource;
                    ((XamlUserType)xamlType).AddMemberName("Id");
                    ((XamlUserType)xamlType).AddMemberName("Name");
                    ((XamlUserType)xamlType).AddMemberName("Path");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 68: // SyvoDor.PhotoDetailsContent
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_68_PhotoDetailsContent;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_68_PhotoDetailsContent;
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 69: // Microsoft.UI.Xaml.Controls.ColorPicker
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_69_ColorPicker;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_69_ColorPicker;
                    ((XamlUserType)xamlType).AddMemberName("IsAlphaEnabled");
                    ((XamlUserType)xamlType).AddMemberName("IsMoreButtonVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsColorSliderVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsColorChannelTextInputVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsHexInputVisible");
                    ((XamlUserType)xamlType).AddMemberName("Color");
                    ((XamlUserType)xamlType).AddMemberName("ColorSpectrumComponents");
                    ((XamlUserType)xamlType).AddMemberName("ColorSpectrumShape");
                    ((XamlUserType)xamlType).AddMemberName("IsAlphaSliderVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsAlphaTextInputVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsColorPreviewVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsColorSpectrumVisible");
                    ((XamlUserType)xamlType).AddMemberName("MaxHue");
                    ((XamlUserType)xamlType).AddMemberName("MaxSaturation");
                    ((XamlUserType)xamlType).AddMemberName("MaxValue");
                    ((XamlUserType)xamlType).AddMemberName("MinHue");
                    ((XamlUserType)xamlType).AddMemberName("MinSaturation");
                    ((XamlUserType)xamlType).AddMemberName("MinValue");
                    ((XamlUserType)xamlType).AddMemberName("Orientation");
                    ((XamlUserType)xamlType).AddMemberName("PreviousColor");
                }
                break;

            case 70: // Windows.UI.Color
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_70_Color;
                    ((XamlUserType)xamlType).AddMemberName("A");
                    ((XamlUserType)xamlType).AddMemberName("R");
                    ((XamlUserType)xamlType).AddMemberName("G");
                    ((XamlUserType)xamlType).AddMemberName("B");
                }
                break;

            case 71: // Microsoft.UI.Xaml.Controls.ColorSpectrumComponents
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_71_ColorSpectrumComponents;
                    ((XamlUserType)xamlType).AddEnumValue("HueValue", global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents.HueValue);
                    ((XamlUserType)xamlType).AddEnumValue("ValueHue", global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents.ValueHue);
                    ((XamlUserType)xamlType).AddEnumValue("HueSaturation", global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents.HueSaturation);
                    ((XamlUserType)xamlType).AddEnumValue("SaturationHue", global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents.SaturationHue);
                    ((XamlUserType)xamlType).AddEnumValue("SaturationValue", global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents.SaturationValue);
                    ((XamlUserType)xamlType).AddEnumValue("ValueSaturation", global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents.ValueSaturation);
                }
                break;

            case 72: // Microsoft.UI.Xaml.Controls.ColorSpectrumShape
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_72_ColorSpectrumShape;
                    ((XamlUserType)xamlType).AddEnumValue("Box", global::Microsoft.UI.Xaml.Controls.ColorSpectrumShape.Box);
                    ((XamlUserType)xamlType).AddEnumValue("Ring", global::Microsoft.UI.Xaml.Controls.ColorSpectrumShape.Ring);
                }
                break;

            case 73:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 74: // System.Nullable`1<Windows.UI.Color>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).SetBoxedType(GetXamlTypeByName("Windows.UI.Color"));
                    ((XamlUserType)xamlType).BoxInstance = ((XamlUserType)xamlType).BoxType<global::Windows.UI.Color>;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_74_Nullable;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 75: // Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_75_CanvasControl;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_75_CanvasControl;
                    ((XamlUserType)xamlType).AddMemberName("ClearColor");
                    ((XamlUserType)xamlType).AddMemberName("CustomDevice");
                    ((XamlUserType)xamlType).AddMemberName("Device");
                    ((XamlUserType)xamlType).AddMemberName("Dpi");
                    ((XamlUserType)xamlType).AddMemberName("DpiScale");
                    ((XamlUserType)xamlType).AddMemberName("ForceSoftwareRenderer");
                    ((XamlUserType)xamlType).AddMemberName("ReadyToDraw");
                    ((XamlUserType)xamlType).AddMemberName("Size");
                    ((XamlUserType)xamlType).AddMemberName("UseSharedDevice");
                }
                break;

            case 76: // Microsoft.Graphics.Canvas.CanvasDevice
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_76_CanvasDevice;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 77:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 78:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 79: // SyvoDor.ScreenshotWorkspace
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((XamlUserType)xamlType).Activator = Activate_79_ScreenshotWorkspace;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_79_ScreenshotWorkspace;
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 80: // Microsoft.UI.Xaml.Controls.NavigationView
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    ((XamlUserType)xamlType).Activator = Activate_80_NavigationView;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_80_NavigationView;
                    ((XamlUserType)xamlType).AddMemberName("PaneDisplayMode");
                    ((XamlUserType)xamlType).AddMemberName("IsBackButtonVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsSettingsVisible");
                    ((XamlUserType)xamlType).AddMemberName("OpenPaneLength");
                    ((XamlUserType)xamlType).AddMemberName("CompactPaneLength");
                    ((XamlUserType)xamlType).AddMemberName("ExpandedModeThresholdWidth");
                    ((XamlUserType)xamlType).AddMemberName("Header");
                    ((XamlUserType)xamlType).AddMemberName("MenuItems");
                    ((XamlUserType)xamlType).AddMemberName("AlwaysShowHeader");
                    ((XamlUserType)xamlType).AddMemberName("AutoSuggestBox");
                    ((XamlUserType)xamlType).AddMemberName("CompactModeThresholdWidth");
                    ((XamlUserType)xamlType).AddMemberName("ContentOverlay");
                    ((XamlUserType)xamlType).AddMemberName("DisplayMode");
                    ((XamlUserType)xamlType).AddMemberName("FooterMenuItems");
                    ((XamlUserType)xamlType).AddMemberName("FooterMenuItemsSource");
                    ((XamlUserType)xamlType).AddMemberName("HeaderTemplate");
                    ((XamlUserType)xamlType).AddMemberName("IsBackEnabled");
                    ((XamlUserType)xamlType).AddMemberName("IsPaneOpen");
                    ((XamlUserType)xamlType).AddMemberName("IsPaneToggleButtonVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsPaneVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsTitleBarAutoPaddingEnabled");
                    ((XamlUserType)xamlType).AddMemberName("MenuItemContainerStyle");
                    ((XamlUserType)xamlType).AddMemberName("MenuItemContainerStyleSelector");
                    ((XamlUserType)xamlType).AddMemberName("MenuItemTemplate");
                    ((XamlUserType)xamlType).AddMemberName("MenuItemTemplateSelector");
                    ((XamlUserType)xamlType).AddMemberName("MenuItemsSource");
                    ((XamlUserType)xamlType).AddMemberName("OverflowLabelMode");
                    ((XamlUserType)xamlType).AddMemberName("PaneCustomContent");
                    ((XamlUserType)xamlType).AddMemberName("PaneFooter");
                    ((XamlUserType)xamlType).AddMemberName("PaneHeader");
                    ((XamlUserType)xamlType).AddMemberName("PaneTitle");
                    ((XamlUserType)xamlType).AddMemberName("PaneToggleButtonStyle");
                    ((XamlUserType)xamlType).AddMemberName("SelectedItem");
                    ((XamlUserType)xamlType).AddMemberName("SelectionFollowsFocus");
                    ((XamlUserType)xamlType).AddMemberName("SettingsItem");
                    ((XamlUserType)xamlType).AddMemberName("ShoulderNavigationEnabled");
                    ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                }
                break;

            case 81: // Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_81_NavigationViewPaneDisplayMode;
                    ((XamlUserType)xamlType).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                    ((XamlUserType)xamlType).AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                    ((XamlUserType)xamlType).AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                    ((XamlUserType)xamlType).AddEnumValue("LeftCompact", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                    ((XamlUserType)xamlType).AddEnumValue("LeftMinimal", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                }
                break;

            case 82: // Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_82_NavigationViewBackButtonVisible;
                    ((XamlUserType)xamlType).AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                    ((XamlUserType)xamlType).AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                    ((XamlUserType)xamlType).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                }
                break;

            case 83:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 84:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 85: // Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_85_NavigationViewDisplayMode;
                    ((XamlUserType)xamlType).AddEnumValue("Minimal", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                    ((XamlUserType)xamlType).AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                    ((XamlUserType)xamlType).AddEnumValue("Expanded", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                }
                break;

            case 86:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 87: // Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_87_NavigationViewOverflowLabelMode;
                    ((XamlUserType)xamlType).AddEnumValue("MoreLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                    ((XamlUserType)xamlType).AddEnumValue("NoLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                }
                break;

            case 88: // Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_88_NavigationViewSelectionFollowsFocus;
                    ((XamlUserType)xamlType).AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                    ((XamlUserType)xamlType).AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                }
                break;

            case 89: // Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_89_NavigationViewShoulderNavigationEnabled;
                    ((XamlUserType)xamlType).AddEnumValue("WhenSelectionFollowsFocus", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                    ((XamlUserType)xamlType).AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                    ((XamlUserType)xamlType).AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                }
                break;

            case 90: // Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_90_NavigationViewTemplateSettings;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 91: // Microsoft.UI.Xaml.Controls.NavigationViewItemHeader
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    ((XamlUserType)xamlType).Activator = Activate_91_NavigationViewItemHeader;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_91_NavigationViewItemHeader;
                }
                break;

            case 92: // Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_92_NavigationViewItemBase;
                    ((XamlUserType)xamlType).AddMemberName("IsSelected");
                }
                break;

            case 93: // Microsoft.UI.Xaml.Controls.NavigationViewItem
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    ((XamlUserType)xamlType).Activator = Activate_93_NavigationViewItem;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_93_NavigationViewItem;
                    ((XamlUserType)xamlType).AddMemberName("Icon");
                    ((XamlUserType)xamlType).AddMemberName("CompactPaneLength");
                    ((XamlUserType)xamlType).AddMemberName("HasUnrealizedChildren");
                    ((XamlUserType)xamlType).AddMemberName("InfoBadge");
                    ((XamlUserType)xamlType).AddMemberName("IsChildSelected");
                    ((XamlUserType)xamlType).AddMemberName("IsExpanded");
                    ((XamlUserType)xamlType).AddMemberName("MenuItems");
                    ((XamlUserType)xamlType).AddMemberName("MenuItemsSource");
                    ((XamlUserType)xamlType).AddMemberName("SelectsOnInvoked");
                }
                break;

            case 94: // Microsoft.UI.Xaml.Controls.InfoBadge
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_94_InfoBadge;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 95: // Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    ((XamlUserType)xamlType).Activator = Activate_95_NavigationViewItemSeparator;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_95_NavigationViewItemSeparator;
                }
                break;

            case 96: // Microsoft.UI.Xaml.Controls.TabView
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_96_TabView;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_96_TabView;
                    ((XamlUserType)xamlType).SetContentPropertyName("Microsoft.UI.Xaml.Controls.TabView.TabItems");
                    ((XamlUserType)xamlType).AddMemberName("TabItems");
                    ((XamlUserType)xamlType).AddMemberName("IsAddTabButtonVisible");
                    ((XamlUserType)xamlType).AddMemberName("CanReorderTabs");
                    ((XamlUserType)xamlType).AddMemberName("TabWidthMode");
                    ((XamlUserType)xamlType).AddMemberName("TabStripHeader");
                    ((XamlUserType)xamlType).AddMemberName("AddTabButtonCommand");
                    ((XamlUserType)xamlType).AddMemberName("AddTabButtonCommandParameter");
                    ((XamlUserType)xamlType).AddMemberName("AllowDropTabs");
                    ((XamlUserType)xamlType).AddMemberName("CanDragTabs");
                    ((XamlUserType)xamlType).AddMemberName("CanTearOutTabs");
                    ((XamlUserType)xamlType).AddMemberName("CloseButtonOverlayMode");
                    ((XamlUserType)xamlType).AddMemberName("SelectedIndex");
                    ((XamlUserType)xamlType).AddMemberName("SelectedItem");
                    ((XamlUserType)xamlType).AddMemberName("TabItemTemplate");
                    ((XamlUserType)xamlType).AddMemberName("TabItemTemplateSelector");
                    ((XamlUserType)xamlType).AddMemberName("TabItemsSource");
                    ((XamlUserType)xamlType).AddMemberName("TabStripFooter");
                    ((XamlUserType)xamlType).AddMemberName("TabStripFooterTemplate");
                    ((XamlUserType)xamlType).AddMemberName("TabStripHeaderTemplate");
                }
                break;

            case 97: // Microsoft.UI.Xaml.Controls.TabViewWidthMode
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_97_TabViewWidthMode;
                    ((XamlUserType)xamlType).AddEnumValue("Equal", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Equal);
                    ((XamlUserType)xamlType).AddEnumValue("SizeToContent", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.SizeToContent);
                    ((XamlUserType)xamlType).AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Compact);
                }
                break;

            case 98: // Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_98_TabViewCloseButtonOverlayMode;
                    ((XamlUserType)xamlType).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Auto);
                    ((XamlUserType)xamlType).AddEnumValue("OnPointerOver", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.OnPointerOver);
                    ((XamlUserType)xamlType).AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Always);
                }
                break;

            case 99: // Microsoft.UI.Xaml.Thickness
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_99_Thickness;
                    ((XamlUserType)xamlType).AddMemberName("Left");
                    ((XamlUserType)xamlType).AddMemberName("Top");
                    ((XamlUserType)xamlType).AddMemberName("Right");
                    ((XamlUserType)xamlType).AddMemberName("Bottom");
                }
                break;

            case 100: // Microsoft.UI.Xaml.CornerRadius
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_100_CornerRadius;
                    ((XamlUserType)xamlType).AddMemberName("TopLeft");
                    ((XamlUserType)xamlType).AddMemberName("TopRight");
                    ((XamlUserType)xamlType).AddMemberName("BottomRight");
                    ((XamlUserType)xamlType).AddMemberName("BottomLeft");
                }
                break;

            case 101: // Microsoft.UI.Xaml.Controls.TabViewItem
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem"));
                    ((XamlUserType)xamlType).Activator = Activate_101_TabViewItem;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_101_TabViewItem;
                    ((XamlUserType)xamlType).AddMemberName("IsClosable");
                    ((XamlUserType)xamlType).AddMemberName("Header");
                    ((XamlUserType)xamlType).AddMemberName("IconSource");
                    ((XamlUserType)xamlType).AddMemberName("HeaderTemplate");
                    ((XamlUserType)xamlType).AddMemberName("TabViewTemplateSettings");
                }
                break;

            case 102:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 103: // Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_103_TabViewItemTemplateSettings;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 104: // Microsoft.UI.Xaml.Controls.ImageIconSource
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.IconSource"));
                    ((XamlUserType)xamlType).Activator = Activate_104_ImageIconSource;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_104_ImageIconSource;
                    ((XamlUserType)xamlType).AddMemberName("ImageSource");
                }
                break;

            case 105: // Microsoft.UI.Xaml.Controls.MenuBar
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_105_MenuBar;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_105_MenuBar;
                    ((XamlUserType)xamlType).SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBar.Items");
                    ((XamlUserType)xamlType).AddMemberName("Items");
                }
                break;

            case 106:
                {
                    xamlType = new XamlUserType(this, typeName, type, null);
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_106_IList;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_106_IList;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 107: // Microsoft.UI.Xaml.Controls.MenuBarItem
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_107_MenuBarItem;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_107_MenuBarItem;
                    ((XamlUserType)xamlType).SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBarItem.Items");
                    ((XamlUserType)xamlType).AddMemberName("Items");
                    ((XamlUserType)xamlType).AddMemberName("Title");
                }
                break;

            case 108:
                {
                    xamlType = new XamlUserType(this, typeName, type, null);
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_108_IList;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_108_IList;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 109:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 110: // SyvoDor.MainPage
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    ((XamlUserType)xamlType).Activator = Activate_110_MainPage;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_110_MainPage;
                    ((XamlUserType)xamlType).AddMemberName("BrowseItems");
                    ((XamlUserType)xamlType).AddMemberName("Items");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 111:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 112:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.MediaItem>"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_112_BulkObservableCollection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_112_BulkObservableCollection;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 113: // System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.MediaItem>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<SyvoDor.Models.MediaItem>"));
                    ((XamlUserType)xamlType).Activator = Activate_113_ObservableCollection;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_113_ObservableCollection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_113_ObservableCollection;
                }
                break;

            case 114: // System.Collections.ObjectModel.Collection`1<SyvoDor.Models.MediaItem>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).Activator = Activate_114_Collection;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_114_Collection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_114_Collection;
                }
                break;

            case 115:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Array"));
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 116: // System.Array
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_116_Array;
                }
                break;

            case 117: // System.Nullable`1<System.Boolean>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).SetBoxedType(GetXamlTypeByName("Boolean"));
                    ((XamlUserType)xamlType).BoxInstance = ((XamlUserType)xamlType).BoxType<global::System.Boolean>;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_117_Nullable;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 118: // System.Nullable`1<System.Int64>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).SetBoxedType(GetXamlTypeByName("Int64"));
                    ((XamlUserType)xamlType).BoxInstance = ((XamlUserType)xamlType).BoxType<global::System.Int64>;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_118_Nullable;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 119: // System.Text.Json.JsonElement
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_119_JsonElement;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 120:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_120_CatalogCollection;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 121: // Microsoft.UI.Xaml.Media.MicaBackdrop
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Media.SystemBackdrop"));
                    ((XamlUserType)xamlType).Activator = Activate_121_MicaBackdrop;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_121_MicaBackdrop;
                    ((XamlUserType)xamlType).AddMemberName("Kind");
                }
                break;

            case 122:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 123: // Microsoft.UI.Composition.SystemBackdrops.MicaKind
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_123_MicaKind;
                    ((XamlUserType)xamlType).AddEnumValue("Base", global::Microsoft.UI.Composition.SystemBackdrops.MicaKind.Base);
                    ((XamlUserType)xamlType).AddEnumValue("BaseAlt", global::Microsoft.UI.Composition.SystemBackdrops.MicaKind.BaseAlt);
                }
                break;

            case 124: // Microsoft.UI.Xaml.Controls.TitleBar
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    ((XamlUserType)xamlType).Activator = Activate_124_TitleBar;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_124_TitleBar;
                    ((XamlUserType)xamlType).SetContentPropertyName("Microsoft.UI.Xaml.Controls.TitleBar.Content");
                    ((XamlUserType)xamlType).AddMemberName("Content");
                    ((XamlUserType)xamlType).AddMemberName("Title");
                    ((XamlUserType)xamlType).AddMemberName("IconSource");
                    ((XamlUserType)xamlType).AddMemberName("AutoRefreshDragRegions");
                    ((XamlUserType)xamlType).AddMemberName("IsBackButtonEnabled");
                    ((XamlUserType)xamlType).AddMemberName("IsBackButtonVisible");
                    ((XamlUserType)xamlType).AddMemberName("IsPaneToggleButtonVisible");
                    ((XamlUserType)xamlType).AddMemberName("LeftHeader");
                    ((XamlUserType)xamlType).AddMemberName("RightHeader");
                    ((XamlUserType)xamlType).AddMemberName("Subtitle");
                    ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                    ((XamlUserType)xamlType).AddMemberName("IsDragRegion");
                }
                break;

            case 125: // Microsoft.UI.Xaml.Controls.TitleBarTemplateSettings
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_125_TitleBarTemplateSettings;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 126: // SyvoDor.MainWindow
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_126_MainWindow;
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 127:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;

            case 128: // SyvoDor.ProcessingStatusWindow
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_128_ProcessingStatusWindow;
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 129: // SyvoDor.ProcessingWindow
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_129_ProcessingWindow;
                    ((XamlUserType)xamlType).AddMemberName("Operations");
                    ((XamlUserType)xamlType).AddMemberName("Log");
                    ((XamlUserType)xamlType).AddMemberName("IsPreparing");
                    ((XamlUserType)xamlType).AddMemberName("IsVisible");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 130:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.ProcessingOperation>"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_130_BulkObservableCollection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_130_BulkObservableCollection;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 131: // System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.ProcessingOperation>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<SyvoDor.Models.ProcessingOperation>"));
                    ((XamlUserType)xamlType).Activator = Activate_131_ObservableCollection;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_131_ObservableCollection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_131_ObservableCollection;
                }
                break;

            case 132: // System.Collections.ObjectModel.Collection`1<SyvoDor.Models.ProcessingOperation>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).Activator = Activate_132_Collection;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_132_Collection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_132_Collection;
                }
                break;

            case 133: // SyvoDor.Models.ProcessingOperation
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_133_ProcessingOperation;
                    ((XamlUserType)xamlType).AddMemberName("Number");
                    ((XamlUserType)xamlType).AddMemberName("Name");
                    ((XamlUserType)xamlType).AddMemberName("State");
                    ((XamlUserType)xamlType).AddMemberName("Phase");
                    ((XamlUserType)xamlType).AddMemberName("Completed");
                    ((XamlUserType)xamlType).AddMemberName("Total");
                    ((XamlUserType)xamlType).AddMemberName("ErrorCount");
                    ((XamlUserType)xamlType).AddMemberName("ErrorCountIsComplete");
                    ((XamlUserType)xamlType).AddMemberName("StateText");
                    ((XamlUserType)xamlType).AddMemberName("NumberText");
                    ((XamlUserType)xamlType).AddMemberName("CountText");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 134:
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.ProcessingLogEntry>"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_134_BulkObservableCollection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_134_BulkObservableCollection;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 135: // System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.ProcessingLogEntry>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<SyvoDor.Models.ProcessingLogEntry>"));
                    ((XamlUserType)xamlType).Activator = Activate_135_ObservableCollection;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_135_ObservableCollection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_135_ObservableCollection;
                }
                break;

            case 136: // System.Collections.ObjectModel.Collection`1<SyvoDor.Models.ProcessingLogEntry>
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).Activator = Activate_136_Collection;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_136_Collection;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_136_Collection;
                }
                break;

            case 137: // SyvoDor.Models.ProcessingLogEntry
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_137_ProcessingLogEntry;
                    ((XamlUserType)xamlType).AddMemberName("Sequence");
                    ((XamlUserType)xamlType).AddMemberName("Time");
                    ((XamlUserType)xamlType).AddMemberName("Stage");
                    ((XamlUserType)xamlType).AddMemberName("Message");
                    ((XamlUserType)xamlType).AddMemberName("TimeText");
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 138: // System.DateTimeOffset
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_138_DateTimeOffset;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 139: // SyvoDor.QuickViewPage
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    ((XamlUserType)xamlType).Activator = Activate_139_QuickViewPage;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_139_QuickViewPage;
                    ((XamlUserType)xamlType).SetIsLocalType();
                }
                break;

            case 140: // System.Byte
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_140_Byte;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            case 141: // Microsoft.UI.Xaml.Controls.TreeViewNode
                {
                    xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    ((XamlUserType)xamlType).Activator = Activate_141_TreeViewNode;
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_141_TreeViewNode;
                    ((XamlUserType)xamlType).AddMemberName("Children");
                    ((XamlUserType)xamlType).AddMemberName("Content");
                    ((XamlUserType)xamlType).AddMemberName("Depth");
                    ((XamlUserType)xamlType).AddMemberName("HasChildren");
                    ((XamlUserType)xamlType).AddMemberName("HasUnrealizedChildren");
                    ((XamlUserType)xamlType).AddMemberName("IsExpanded");
                    ((XamlUserType)xamlType).AddMemberName("Parent");
                    ((XamlUserType)xamlType).SetIsBindable();
                }
                break;

            case 142:
                {
                    xamlType = new XamlUserType(this, typeName, type, null);
                    ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_142_IList;
                    ((XamlUserType)xamlType).CollectionAdd = VectorAdd_142_IList;
                    ((XamlUserType)xamlType).SetIsReturnTypeStub();
                }
                break;

            }
            return xamlType;
        }
    }
}

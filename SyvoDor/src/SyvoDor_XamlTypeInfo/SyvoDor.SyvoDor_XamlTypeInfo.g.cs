#pragma warning disable 1591

namespace SyvoDor.SyvoDor_XamlTypeInfo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Animation;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Shapes;
    using global::SyvoDor.Models;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {

        private string[] _typeNameTable;
        private Type[] _typeTable;

        private List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
                {
                    return xamlType;
                }
                int index = LookupTypeIndexByType(type);
                if(index != -1)
                {
                    xamlType = CreateXamlType(index);
                }
                if (xamlType == null || (xamlType is XamlUserType)&& ((XamlUserType)xamlType).IsReturnTypeStub && !((XamlUserType)xamlType).IsLocalType)
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType xamlValue = CheckOtherMetadataProvidersForType(type);
                    if (xamlValue != null)
                    {
                        // We did find a value from other providers. We want to choose a constructible value.
                        // if neither are constructible favor the one from other metadata providers which is the fall through
                        if (xamlValue.IsConstructible || xamlType == null)
                        {
                            xamlType = xamlValue;
                        }
                    }

                }
                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }
            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
                {
                    return xamlType;
                }
                int index = LookupTypeIndexByName(typeName);
                if(index != -1)
                {
                    xamlType = CreateXamlType(index);
                }
                if (xamlType == null || (xamlType is XamlUserType)&& ((XamlUserType)xamlType).IsReturnTypeStub && !((XamlUserType)xamlType).IsLocalType)
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType xamlValue = CheckOtherMetadataProvidersForName(typeName);
                    if (xamlValue != null)
                    {
                        // We did find a value from other providers. We want to choose a constructible value.
                        // if neither are constructible favor the one from other metadata providers which is the fall through
                        if (xamlValue.IsConstructible || xamlType == null)
                        {
                            xamlType = xamlValue;
                        }
                    }

                }
                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }
            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }
            global::Microsoft.UI.Xaml.Markup.IXamlMember xamlMember;
            lock (_xamlMembers)
            {
                if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }
                xamlMember = CreateXamlMember(longMemberName);
                if(xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }
            }
            return xamlMember;
        }

        private void InitTypeTables()
        {
            // One nametable entry per local type used.
            _typeNameTable = new string[143];
            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.XamlControlsResources";
            _typeNameTable[1] = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[2] = "Object";
            _typeNameTable[3] = "Boolean";
            _typeNameTable[4] = "SyvoDor.Controls.PlatformLayoutEditor";
            _typeNameTable[5] = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[6] = "SyvoDor.Controls.PhotoDrawingEditor";
            _typeNameTable[7] = "SyvoDor.Controls.PhotoAdjustmentsEditor";
            _typeNameTable[8] = "Microsoft.UI.Xaml.Controls.InfoBar";
            _typeNameTable[9] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[10] = "Microsoft.UI.Xaml.Controls.InfoBarSeverity";
            _typeNameTable[11] = "System.Enum";
            _typeNameTable[12] = "System.ValueType";
            _typeNameTable[13] = "String";
            _typeNameTable[14] = "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase";
            _typeNameTable[15] = "System.Windows.Input.ICommand";
            _typeNameTable[16] = "Microsoft.UI.Xaml.Style";
            _typeNameTable[17] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[18] = "Microsoft.UI.Xaml.Controls.IconSource";
            _typeNameTable[19] = "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings";
            _typeNameTable[20] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[21] = "Microsoft.UI.Xaml.Controls.RadioButtons";
            _typeNameTable[22] = "System.Collections.Generic.IList`1<Object>";
            _typeNameTable[23] = "Int32";
            _typeNameTable[24] = "Microsoft.UI.Xaml.Controls.Expander";
            _typeNameTable[25] = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[26] = "Microsoft.UI.Xaml.Controls.ExpandDirection";
            _typeNameTable[27] = "Microsoft.UI.Xaml.Controls.DataTemplateSelector";
            _typeNameTable[28] = "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings";
            _typeNameTable[29] = "Microsoft.UI.Xaml.Controls.NumberBox";
            _typeNameTable[30] = "Double";
            _typeNameTable[31] = "Windows.Globalization.NumberFormatting.INumberFormatter2";
            _typeNameTable[32] = "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase";
            _typeNameTable[33] = "Microsoft.UI.Xaml.Media.SolidColorBrush";
            _typeNameTable[34] = "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode";
            _typeNameTable[35] = "Microsoft.UI.Xaml.TextReadingOrder";
            _typeNameTable[36] = "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode";
            _typeNameTable[37] = "Microsoft.UI.Xaml.Controls.ImageIcon";
            _typeNameTable[38] = "Microsoft.UI.Xaml.Controls.IconElement";
            _typeNameTable[39] = "Microsoft.UI.Xaml.Media.ImageSource";
            _typeNameTable[40] = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[41] = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[42] = "SyvoDor.Controls.CanvasViewer";
            _typeNameTable[43] = "System.Func`2<Int32, System.Threading.Tasks.Task`1<SyvoDor.Models.MediaItem>>";
            _typeNameTable[44] = "System.MulticastDelegate";
            _typeNameTable[45] = "System.Delegate";
            _typeNameTable[46] = "SyvoDor.Models.ImageFit";
            _typeNameTable[47] = "SyvoDor.Controls.EditorTimeline";
            _typeNameTable[48] = "SyvoDor.Editor.Core.ProjectSnapshot";
            _typeNameTable[49] = "Int64";
            _typeNameTable[50] = "System.Nullable`1<Guid>";
            _typeNameTable[51] = "Guid";
            _typeNameTable[52] = "SyvoDor.Controls.EditorDivider";
            _typeNameTable[53] = "Microsoft.UI.Xaml.Controls.Primitives.Thumb";
            _typeNameTable[54] = "SyvoDor.Controls.MediaThumbnail";
            _typeNameTable[55] = "SyvoDor.Models.MediaItem";
            _typeNameTable[56] = "Microsoft.UI.Xaml.Controls.ProgressBar";
            _typeNameTable[57] = "Microsoft.UI.Xaml.Controls.Primitives.RangeBase";
            _typeNameTable[58] = "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings";
            _typeNameTable[59] = "SyvoDor.Controls.EditorWorkspace";
            _typeNameTable[60] = "System.Func`1<System.Threading.Tasks.Task>";
            _typeNameTable[61] = "System.Action`1<String>";
            _typeNameTable[62] = "SyvoDor.Controls.PaintWorkspace";
            _typeNameTable[63] = "SyvoDor.Controls.PeoplePane";
            _typeNameTable[64] = "System.Func`3<Object, System.Threading.CancellationToken, System.Threading.Tasks.Task`1<System.Text.Json.JsonElement>>";
            _typeNameTable[65] = "System.Func`4<SyvoDor.Models.PeopleScanOptions, System.IProgress`1<SyvoDor.Models.PeopleScanProgress>, System.Threading.CancellationToken, System.Threading.Tasks.Task>";
            _typeNameTable[66] = "System.Collections.Generic.IList`1<SyvoDor.Models.LibrarySource>";
            _typeNameTable[67] = "SyvoDor.Models.LibrarySource";
            _typeNameTable[68] = "SyvoDor.Controls.PhotoDetailsContent";
            _typeNameTable[69] = "Microsoft.UI.Xaml.Controls.ColorPicker";
            _typeNameTable[70] = "Windows.UI.Color";
            _typeNameTable[71] = "Microsoft.UI.Xaml.Controls.ColorSpectrumComponents";
            _typeNameTable[72] = "Microsoft.UI.Xaml.Controls.ColorSpectrumShape";
            _typeNameTable[73] = "Microsoft.UI.Xaml.Controls.Orientation";
            _typeNameTable[74] = "System.Nullable`1<Windows.UI.Color>";
            _typeNameTable[75] = "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl";
            _typeNameTable[76] = "Microsoft.Graphics.Canvas.CanvasDevice";
            _typeNameTable[77] = "Single";
            _typeNameTable[78] = "Windows.Foundation.Size";
            _typeNameTable[79] = "SyvoDor.Controls.ScreenshotWorkspace";
            _typeNameTable[80] = "Microsoft.UI.Xaml.Controls.NavigationView";
            _typeNameTable[81] = "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode";
            _typeNameTable[82] = "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible";
            _typeNameTable[83] = "Microsoft.UI.Xaml.Controls.AutoSuggestBox";
            _typeNameTable[84] = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[85] = "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode";
            _typeNameTable[86] = "Microsoft.UI.Xaml.Controls.StyleSelector";
            _typeNameTable[87] = "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode";
            _typeNameTable[88] = "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus";
            _typeNameTable[89] = "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled";
            _typeNameTable[90] = "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings";
            _typeNameTable[91] = "Microsoft.UI.Xaml.Controls.NavigationViewItemHeader";
            _typeNameTable[92] = "Microsoft.UI.Xaml.Controls.NavigationViewItemBase";
            _typeNameTable[93] = "Microsoft.UI.Xaml.Controls.NavigationViewItem";
            _typeNameTable[94] = "Microsoft.UI.Xaml.Controls.InfoBadge";
            _typeNameTable[95] = "Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator";
            _typeNameTable[96] = "Microsoft.UI.Xaml.Controls.TabView";
            _typeNameTable[97] = "Microsoft.UI.Xaml.Controls.TabViewWidthMode";
            _typeNameTable[98] = "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode";
            _typeNameTable[99] = "Microsoft.UI.Xaml.Thickness";
            _typeNameTable[100] = "Microsoft.UI.Xaml.CornerRadius";
            _typeNameTable[101] = "Microsoft.UI.Xaml.Controls.TabViewItem";
            _typeNameTable[102] = "Microsoft.UI.Xaml.Controls.ListViewItem";
            _typeNameTable[103] = "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings";
            _typeNameTable[104] = "Microsoft.UI.Xaml.Controls.ImageIconSource";
            _typeNameTable[105] = "Microsoft.UI.Xaml.Controls.MenuBar";
            _typeNameTable[106] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuBarItem>";
            _typeNameTable[107] = "Microsoft.UI.Xaml.Controls.MenuBarItem";
            _typeNameTable[108] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>";
            _typeNameTable[109] = "Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase";
            _typeNameTable[110] = "SyvoDor.MainPage";
            _typeNameTable[111] = "Microsoft.UI.Xaml.Controls.Page";
            _typeNameTable[112] = "SyvoDor.Models.BulkObservableCollection`1<SyvoDor.Models.MediaItem>";
            _typeNameTable[113] = "System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.MediaItem>";
            _typeNameTable[114] = "System.Collections.ObjectModel.Collection`1<SyvoDor.Models.MediaItem>";
            _typeNameTable[115] = "String[]";
            _typeNameTable[116] = "System.Array";
            _typeNameTable[117] = "System.Nullable`1<Boolean>";
            _typeNameTable[118] = "System.Nullable`1<Int64>";
            _typeNameTable[119] = "System.Text.Json.JsonElement";
            _typeNameTable[120] = "SyvoDor.Models.CatalogCollection";
            _typeNameTable[121] = "Microsoft.UI.Xaml.Media.MicaBackdrop";
            _typeNameTable[122] = "Microsoft.UI.Xaml.Media.SystemBackdrop";
            _typeNameTable[123] = "Microsoft.UI.Composition.SystemBackdrops.MicaKind";
            _typeNameTable[124] = "Microsoft.UI.Xaml.Controls.TitleBar";
            _typeNameTable[125] = "Microsoft.UI.Xaml.Controls.TitleBarTemplateSettings";
            _typeNameTable[126] = "SyvoDor.MainWindow";
            _typeNameTable[127] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[128] = "SyvoDor.ProcessingStatusWindow";
            _typeNameTable[129] = "SyvoDor.ProcessingWindow";
            _typeNameTable[130] = "SyvoDor.Models.BulkObservableCollection`1<SyvoDor.Models.ProcessingOperation>";
            _typeNameTable[131] = "System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.ProcessingOperation>";
            _typeNameTable[132] = "System.Collections.ObjectModel.Collection`1<SyvoDor.Models.ProcessingOperation>";
            _typeNameTable[133] = "SyvoDor.Models.ProcessingOperation";
            _typeNameTable[134] = "SyvoDor.Models.BulkObservableCollection`1<SyvoDor.Models.ProcessingLogEntry>";
            _typeNameTable[135] = "System.Collections.ObjectModel.ObservableCollection`1<SyvoDor.Models.ProcessingLogEntry>";
            _typeNameTable[136] = "System.Collections.ObjectModel.Collection`1<SyvoDor.Models.ProcessingLogEntry>";
            _typeNameTable[137] = "SyvoDor.Models.ProcessingLogEntry";
            _typeNameTable[138] = "System.DateTimeOffset";
            _typeNameTable[139] = "SyvoDor.QuickViewPage";
            _typeNameTable[140] = "Byte";
            _typeNameTable[141] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[142] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";

            _typeTable = new Type[143];
            _typeTable[0]=typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources);
            _typeTable[1]=typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[2]=typeof(global::System.Object);
            _typeTable[3]=typeof(global::System.Boolean);
            _typeTable[4]=typeof(global::SyvoDor.Controls.PlatformLayoutEditor);
            _typeTable[5]=typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[6]=typeof(global::SyvoDor.Controls.PhotoDrawingEditor);
            _typeTable[7]=typeof(global::SyvoDor.Controls.PhotoAdjustmentsEditor);
            _typeTable[8]=typeof(global::Microsoft.UI.Xaml.Controls.InfoBar);
            _typeTable[9]=typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[10]=typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity);
            _typeTable[11]=typeof(global::System.Enum);
            _typeTable[12]=typeof(global::System.ValueType);
            _typeTable[13]=typeof(global::System.String);
            _typeTable[14]=typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase);
            _typeTable[15]=typeof(global::System.Windows.Input.ICommand);
            _typeTable[16]=typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[17]=typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[18]=typeof(global::Microsoft.UI.Xaml.Controls.IconSource);
            _typeTable[19]=typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings);
            _typeTable[20]=typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[21]=typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            _typeTable[22]=typeof(global::System.Collections.Generic.IList<global::System.Object>);
            _typeTable[23]=typeof(global::System.Int32);
            _typeTable[24]=typeof(global::Microsoft.UI.Xaml.Controls.Expander);
            _typeTable[25]=typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[26]=typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection);
            _typeTable[27]=typeof(global::Microsoft.UI.Xaml.Controls.DataTemplateSelector);
            _typeTable[28]=typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings);
            _typeTable[29]=typeof(global::Microsoft.UI.Xaml.Controls.NumberBox);
            _typeTable[30]=typeof(global::System.Double);
            _typeTable[31]=typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2);
            _typeTable[32]=typeof(global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase);
            _typeTable[33]=typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush);
            _typeTable[34]=typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode);
            _typeTable[35]=typeof(global::Microsoft.UI.Xaml.TextReadingOrder);
            _typeTable[36]=typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode);
            _typeTable[37]=typeof(global::Microsoft.UI.Xaml.Controls.ImageIcon);
            _typeTable[38]=typeof(global::Microsoft.UI.Xaml.Controls.IconElement);
            _typeTable[39]=typeof(global::Microsoft.UI.Xaml.Media.ImageSource);
            _typeTable[40]=typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[41]=typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[42]=typeof(global::SyvoDor.Controls.CanvasViewer);
            _typeTable[43]=typeof(global::System.Func<global::System.Int32, global::System.Threading.Tasks.Task<global::SyvoDor.Models.MediaItem>>);
            _typeTable[44]=typeof(global::System.MulticastDelegate);
            _typeTable[45]=typeof(global::System.Delegate);
            _typeTable[46]=typeof(global::SyvoDor.Models.ImageFit);
            _typeTable[47]=typeof(global::SyvoDor.Controls.EditorTimeline);
            _typeTable[48]=typeof(global::SyvoDor.Editor.Core.ProjectSnapshot);
            _typeTable[49]=typeof(global::System.Int64);
            _typeTable[50]=typeof(global::System.Nullable<global::System.Guid>);
            _typeTable[51]=typeof(global::System.Guid);
            _typeTable[52]=typeof(global::SyvoDor.Controls.EditorDivider);
            _typeTable[53]=typeof(global::Microsoft.UI.Xaml.Controls.Primitives.Thumb);
            _typeTable[54]=typeof(global::SyvoDor.Controls.MediaThumbnail);
            _typeTable[55]=typeof(global::SyvoDor.Models.MediaItem);
            _typeTable[56]=typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar);
            _typeTable[57]=typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase);
            _typeTable[58]=typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings);
            _typeTable[59]=typeof(global::SyvoDor.Controls.EditorWorkspace);
            _typeTable[60]=typeof(global::System.Func<global::System.Threading.Tasks.Task>);
            _typeTable[61]=typeof(global::System.Action<global::System.String>);
            _typeTable[62]=typeof(global::SyvoDor.Controls.PaintWorkspace);
            _typeTable[63]=typeof(global::SyvoDor.Controls.PeoplePane);
            _typeTable[64]=typeof(global::System.Func<global::System.Object, global::System.Threading.CancellationToken, global::System.Threading.Tasks.Task<global::System.Text.Json.JsonElement>>);
            _typeTable[65]=typeof(global::System.Func<global::SyvoDor.Models.PeopleScanOptions, global::System.IProgress<global::SyvoDor.Models.PeopleScanProgress>, global::System.Threading.CancellationToken, global::System.Threading.Tasks.Task>);
            _typeTable[66]=typeof(global::System.Collections.Generic.IList<global::SyvoDor.Models.LibrarySource>);
            _typeTable[67]=typeof(global::SyvoDor.Models.LibrarySource);
            _typeTable[68]=typeof(global::SyvoDor.Controls.PhotoDetailsContent);
            _typeTable[69]=typeof(global::Microsoft.UI.Xaml.Controls.ColorPicker);
            _typeTable[70]=typeof(global::Windows.UI.Color);
            _typeTable[71]=typeof(global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents);
            _typeTable[72]=typeof(global::Microsoft.UI.Xaml.Controls.ColorSpectrumShape);
            _typeTable[73]=typeof(global::Microsoft.UI.Xaml.Controls.Orientation);
            _typeTable[74]=typeof(global::System.Nullable<global::Windows.UI.Color>);
            _typeTable[75]=typeof(global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl);
            _typeTable[76]=typeof(global::Microsoft.Graphics.Canvas.CanvasDevice);
            _typeTable[77]=typeof(global::System.Single);
            _typeTable[78]=typeof(global::Windows.Foundation.Size);
            _typeTable[79]=typeof(global::SyvoDor.Controls.ScreenshotWorkspace);
            _typeTable[80]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationView);
            _typeTable[81]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode);
            _typeTable[82]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible);
            _typeTable[83]=typeof(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox);
            _typeTable[84]=typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[85]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode);
            _typeTable[86]=typeof(global::Microsoft.UI.Xaml.Controls.StyleSelector);
            _typeTable[87]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode);
            _typeTable[88]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus);
            _typeTable[89]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled);
            _typeTable[90]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings);
            _typeTable[91]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader);
            _typeTable[92]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase);
            _typeTable[93]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem);
            _typeTable[94]=typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge);
            _typeTable[95]=typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator);
            _typeTable[96]=typeof(global::Microsoft.UI.Xaml.Controls.TabView);
            _typeTable[97]=typeof(global::Microsoft.UI.Xaml.Controls.TabViewWidthMode);
            _typeTable[98]=typeof(global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode);
            _typeTable[99]=typeof(global::Microsoft.UI.Xaml.Thickness);
            _typeTable[100]=typeof(global::Microsoft.UI.Xaml.CornerRadius);
            _typeTable[101]=typeof(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            _typeTable[102]=typeof(global::Microsoft.UI.Xaml.Controls.ListViewItem);
            _typeTable[103]=typeof(global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings);
            _typeTable[104]=typeof(global::Microsoft.UI.Xaml.Controls.ImageIconSource);
            _typeTable[105]=typeof(global::Microsoft.UI.Xaml.Controls.MenuBar);
            _typeTable[106]=typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuBarItem>);
            _typeTable[107]=typeof(global::Microsoft.UI.Xaml.Controls.MenuBarItem);
            _typeTable[108]=typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>);
            _typeTable[109]=typeof(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase);
            _typeTable[110]=typeof(global::SyvoDor.MainPage);
            _typeTable[111]=typeof(global::Microsoft.UI.Xaml.Controls.Page);
            _typeTable[112]=typeof(global::SyvoDor.Models.BulkObservableCollection<global::SyvoDor.Models.MediaItem>);
            _typeTable[113]=typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SyvoDor.Models.MediaItem>);
            _typeTable[114]=typeof(global::System.Collections.ObjectModel.Collection<global::SyvoDor.Models.MediaItem>);
            _typeTable[115]=typeof(global::System.String[]);
            _typeTable[116]=typeof(global::System.Array);
            _typeTable[117]=typeof(global::System.Nullable<global::System.Boolean>);
            _typeTable[118]=typeof(global::System.Nullable<global::System.Int64>);
            _typeTable[119]=typeof(global::System.Text.Json.JsonElement);
            _typeTable[120]=typeof(global::SyvoDor.Models.CatalogCollection);
            _typeTable[121]=typeof(global::Microsoft.UI.Xaml.Media.MicaBackdrop);
            _typeTable[122]=typeof(global::Microsoft.UI.Xaml.Media.SystemBackdrop);
            _typeTable[123]=typeof(global::Microsoft.UI.Composition.SystemBackdrops.MicaKind);
            _typeTable[124]=typeof(global::Microsoft.UI.Xaml.Controls.TitleBar);
            _typeTable[125]=typeof(global::Microsoft.UI.Xaml.Controls.TitleBarTemplateSettings);
            _typeTable[126]=typeof(global::SyvoDor.MainWindow);
            _typeTable[127]=typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[128]=typeof(global::SyvoDor.ProcessingStatusWindow);
            _typeTable[129]=typeof(global::SyvoDor.ProcessingWindow);
            _typeTable[130]=typeof(global::SyvoDor.Models.BulkObservableCollection<global::SyvoDor.Models.ProcessingOperation>);
            _typeTable[131]=typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SyvoDor.Models.ProcessingOperation>);
            _typeTable[132]=typeof(global::System.Collections.ObjectModel.Collection<global::SyvoDor.Models.ProcessingOperation>);
            _typeTable[133]=typeof(global::SyvoDor.Models.ProcessingOperation);
            _typeTable[134]=typeof(global::SyvoDor.Models.BulkObservableCollection<global::SyvoDor.Models.ProcessingLogEntry>);
            _typeTable[135]=typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SyvoDor.Models.ProcessingLogEntry>);
            _typeTable[136]=typeof(global::System.Collections.ObjectModel.Collection<global::SyvoDor.Models.ProcessingLogEntry>);
            _typeTable[137]=typeof(global::SyvoDor.Models.ProcessingLogEntry);
            _typeTable[138]=typeof(global::System.DateTimeOffset);
            _typeTable[139]=typeof(global::SyvoDor.QuickViewPage);
            _typeTable[140]=typeof(global::System.Byte);
            _typeTable[141]=typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[142]=typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);
        }

        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if(string.CompareOrdinal(_typeNameTable[i], typeName) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(Type type)
        {
            if(_typeTable == null)
            {
                InitTypeTables();
            }
            for(int i=0; i<_typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_0_XamlControlsResources() { return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources(); }
        private object Activate_4_PlatformLayoutEditor() { return new global::SyvoDor.Controls.PlatformLayoutEditor(); }
        private object Activate_6_PhotoDrawingEditor() { return new global::SyvoDor.Controls.PhotoDrawingEditor(); }
        private object Activate_7_PhotoAdjustmentsEditor() { return new global::SyvoDor.Controls.PhotoAdjustmentsEditor(); }
        private object Activate_8_InfoBar() { return new global::Microsoft.UI.Xaml.Controls.InfoBar(); }
        private object Activate_19_InfoBarTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings(); }
        private object Activate_21_RadioButtons() { return new global::Microsoft.UI.Xaml.Controls.RadioButtons(); }
        private object Activate_24_Expander() { return new global::Microsoft.UI.Xaml.Controls.Expander(); }
        private object Activate_29_NumberBox() { return new global::Microsoft.UI.Xaml.Controls.NumberBox(); }
        private object Activate_37_ImageIcon() { return new global::Microsoft.UI.Xaml.Controls.ImageIcon(); }
        private object Activate_40_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }
        private object Activate_42_CanvasViewer() { return new global::SyvoDor.Controls.CanvasViewer(); }
        private object Activate_47_EditorTimeline() { return new global::SyvoDor.Controls.EditorTimeline(); }
        private object Activate_52_EditorDivider() { return new global::SyvoDor.Controls.EditorDivider(); }
    }
}

#pragma warning restore 1591

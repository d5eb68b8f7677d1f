// The XAML compiler's output for PhotoDrawingEditor.xaml, hand-copied and kept unchanged. A Windows
// build leaves this file out (SyvoDor.csproj): there the XAML compiler writes InitializeComponent,
// Connect and GetBindingConnector from the markup itself. The Linux build keeps it, and the Linux
// XAML step then writes no InitializeComponent of its own.
namespace SyvoDor.Controls;

public sealed partial class PhotoDrawingEditor
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [System.Diagnostics.DebuggerNonUserCode]
    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }
        _contentLoaded = true;
        System.Uri resourceLocator = new System.Uri("ms-appx:///Controls/PhotoDrawingEditor.xaml");
        Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [System.Diagnostics.DebuggerNonUserCode]
    public void Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                ((Microsoft.UI.Xaml.Controls.UserControl)target).PreviewKeyDown += EditorKeyDown;
                ((Microsoft.UI.Xaml.Controls.UserControl)target).PreviewKeyUp += EditorKeyUp;
                ((Microsoft.UI.Xaml.Controls.UserControl)target).SizeChanged += EditorResized;
                break;
            case 2:
                this.DrawingSplit = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.SplitView>(target);
                break;
            case 3:
                this.DrawingSidebar = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
            case 4:
                this.DrawingToolsScroll = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                break;
            case 5:
                this.DocumentBar = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.CommandBar>(target);
                break;
            case 6:
                this.CopyDrawing = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CopyDrawing).Click += this.CopyClicked;
                break;
            case 7:
                this.SaveDrawing = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveDrawing).Click += this.SaveClicked;
                break;
            case 8:
                this.UndoButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.UndoButton).Click += this.UndoClicked;
                break;
            case 9:
                this.RedoButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RedoButton).Click += this.RedoClicked;
                break;
            case 10:
                this.DeleteButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.DeleteButton).Click += this.DeleteClicked;
                break;
            case 11:
                this.DrawingToolSections = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 12:
                this.ToolSelector = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
            case 13:
                this.PaintColorSection = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 14:
                this.PaintQuickStylesExpander = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Expander>(target);
                break;
            case 15:
                this.QuickStylesPanel = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 16:
                this.PropertyPanel = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 17:
                this.DrawingNotice = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.InfoBar>(target);
                break;
            case 18:
                this.PropertiesHeading = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 19:
                this.ColorButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                break;
            case 20:
                this.AdvancedOptionsHost = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ContentControl>(target);
                break;
            case 21:
                this.TextRow = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 22:
                this.LabelText = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBox>(target);
                ((Microsoft.UI.Xaml.Controls.TextBox)this.LabelText).TextChanged += this.LabelChanged;
                break;
            case 23:
                this.FontPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.NumberBox>(target);
                ((Microsoft.UI.Xaml.Controls.NumberBox)this.FontPicker).ValueChanged += this.NumericStyleChanged;
                break;
            case 24:
                this.ArrowOptions = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 25:
                this.SmoothingRow = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 26:
                this.StrokePatternPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.Selector)this.StrokePatternPicker).SelectionChanged += this.AdvancedStyleChanged;
                break;
            case 27:
                this.BorderSection = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Expander>(target);
                break;
            case 28:
                this.ShapeFillSection = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 29:
                this.FillButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.CheckBox>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.FillButton).Checked += this.StyleChangedClick;
                ((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.FillButton).Unchecked += this.StyleChangedClick;
                break;
            case 30:
                this.FillMatchesStroke = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.CheckBox>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.FillMatchesStroke).Checked += this.AdvancedStyleClicked;
                ((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.FillMatchesStroke).Unchecked += this.AdvancedStyleClicked;
                break;
            case 31:
                this.FillColorButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                break;
            case 32:
                this.FillOpacityPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Slider>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.RangeBase)this.FillOpacityPicker).ValueChanged += this.AdvancedSliderChanged;
                break;
            case 33:
                this.FillColorSwatch = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Border>(target);
                break;
            case 34:
                this.FillColorLabel = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 35:
                this.FillColorFlyout = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Flyout>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)this.FillColorFlyout).Closed += this.FillColorClosed;
                break;
            case 36:
                this.FillSwatches = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
            case 37:
                this.FillColorPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ColorPicker>(target);
                break;
            case 38:
                this.BorderWidthPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.NumberBox>(target);
                ((Microsoft.UI.Xaml.Controls.NumberBox)this.BorderWidthPicker).ValueChanged += this.AdvancedNumericChanged;
                break;
            case 39:
                this.BorderColorButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                break;
            case 40:
                this.BorderColorSwatch = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Border>(target);
                break;
            case 41:
                this.BorderColorLabel = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 42:
                this.BorderColorFlyout = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Flyout>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)this.BorderColorFlyout).Closed += this.BorderColorClosed;
                break;
            case 43:
                this.BorderSwatches = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
            case 44:
                this.BorderColorPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ColorPicker>(target);
                break;
            case 45:
                this.SmoothingPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Slider>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.RangeBase)this.SmoothingPicker).ValueChanged += this.AdvancedSliderChanged;
                break;
            case 46:
                this.ArrowModePicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.Selector)this.ArrowModePicker).SelectionChanged += this.AdvancedStyleChanged;
                break;
            case 47:
                this.HeadSizePicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.NumberBox>(target);
                ((Microsoft.UI.Xaml.Controls.NumberBox)this.HeadSizePicker).ValueChanged += this.AdvancedNumericChanged;
                break;
            case 48:
                this.DoubleHeadButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.CheckBox>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.DoubleHeadButton).Checked += this.AdvancedStyleClicked;
                ((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.DoubleHeadButton).Unchecked += this.AdvancedStyleClicked;
                break;
            case 49:
                this.CurveRow = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            case 50:
                this.CurvePicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Slider>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.RangeBase)this.CurvePicker).ValueChanged += this.AdvancedSliderChanged;
                break;
            case 51:
                this.WeightPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.NumberBox>(target);
                ((Microsoft.UI.Xaml.Controls.NumberBox)this.WeightPicker).ValueChanged += this.NumericStyleChanged;
                break;
            case 52:
                this.OpacityPicker = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.Selector)this.OpacityPicker).SelectionChanged += this.StyleChanged;
                break;
            case 53:
                this.ColorIcon = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.SymbolIcon>(target);
                break;
            case 54:
                this.SelectedColorLabel = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 55:
                this.ColorFlyout = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Flyout>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)this.ColorFlyout).Closed += this.CustomColorClosed;
                break;
            case 56:
                this.CustomColor = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ColorPicker>(target);
                break;
            case 57:
                this.QuickStyleHint = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 58:
                this.QuickStyles = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
            case 59:
                this.PaintPalette = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
            case 60:
                this.PaintVividLabel = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 61:
                this.PaintSelectedColorLabel = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 62:
                this.SelectTool = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SelectTool).Click += this.ToolClicked;
                break;
            case 63:
                this.ArrowTool = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ArrowTool).Click += this.ToolClicked;
                break;
            case 64:
                this.LineTool = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.LineTool).Click += this.ToolClicked;
                break;
            case 65:
                this.RectangleTool = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RectangleTool).Click += this.ToolClicked;
                break;
            case 66:
                this.EllipseTool = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.EllipseTool).Click += this.ToolClicked;
                break;
            case 67:
                this.PenTool = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PenTool).Click += this.ToolClicked;
                break;
            case 68:
                this.HighlighterTool = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.HighlighterTool).Click += this.ToolClicked;
                break;
            case 69:
                this.TextTool = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.TextTool).Click += this.ToolClicked;
                break;
            case 70:
                this.CancelDrawing = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CancelDrawing).Click += this.CancelClicked;
                break;
            case 71:
                this.CloseDrawing = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CloseDrawing).Click += this.DoneClicked;
                break;
            case 72:
                this.DrawingHeading = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 73:
                this.ActiveToolLabel = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 74:
                this.DrawingWorkspace = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
            case 75:
                this.DrawingSurface = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
            case 76:
                this.DrawingHint = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 77:
                this.DrawingCanvas = global::WinRT.CastExtensions.As<Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl>(target);
                this.DrawingCanvas.Draw += this.CanvasDraw;
                this.DrawingCanvas.CreateResources += this.CanvasResources;
                ((Microsoft.UI.Xaml.FrameworkElement)this.DrawingCanvas).SizeChanged += this.CanvasResized;
                ((Microsoft.UI.Xaml.UIElement)this.DrawingCanvas).PointerEntered += this.CanvasEntered;
                ((Microsoft.UI.Xaml.UIElement)this.DrawingCanvas).PointerExited += this.CanvasExited;
                ((Microsoft.UI.Xaml.UIElement)this.DrawingCanvas).PointerPressed += this.CanvasPressed;
                ((Microsoft.UI.Xaml.UIElement)this.DrawingCanvas).PointerMoved += this.CanvasMoved;
                ((Microsoft.UI.Xaml.UIElement)this.DrawingCanvas).PointerReleased += this.CanvasReleased;
                ((Microsoft.UI.Xaml.UIElement)this.DrawingCanvas).PointerCanceled += this.CanvasCancelled;
                ((Microsoft.UI.Xaml.UIElement)this.DrawingCanvas).PointerCaptureLost += this.CanvasCancelled;
                ((Microsoft.UI.Xaml.UIElement)this.DrawingCanvas).PointerWheelChanged += this.CanvasWheel;
                break;
            case 78:
                this.DrawingLoading = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                break;
            case 79:
                this.FitButton = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.FitButton).Click += this.FitClicked;
                break;
            case 80:
                this.DrawingFileName = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 81:
                this.SidebarToggle = global::WinRT.CastExtensions.As<Microsoft.UI.Xaml.Controls.Button>(target);
                ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SidebarToggle).Click += this.ToggleSidebar;
                break;
        }
        this._contentLoaded = true;
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [System.Diagnostics.DebuggerNonUserCode]
    public Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
    {
        return null;
    }
}

namespace SyvoDor.Models;

/// <summary>
/// The drawing tools. None is 0 on purpose: PhotoDrawing.Validate and DrawingBrushTip reject it,
/// so a mark read from an unset value never passes as a real tool. Toolbar buttons name a tool by
/// its member name (Enum.TryParse on the button Tag), so names matter more than numbers.
/// </summary>
public enum DrawingTool
{
    None,
    Select,
    Pen,
    Highlighter,
    Line,
    Arrow,
    ArrowHead,
    Rectangle,
    Ellipse,
    Text
}

/// <summary>
/// How an arrow's path is built. Straight is 0 because it is the DrawingStyle default, and the
/// arrow-mode picker selects its item by this number.
/// </summary>
public enum DrawingArrowMode
{
    Straight,
    Curved,
    Freehand,
    SingleHead
}

/// <summary>Stroke dash pattern; the pattern picker selects its item by this number.</summary>
public enum DrawingStrokePattern
{
    Solid,
    Dashed,
    Dotted
}

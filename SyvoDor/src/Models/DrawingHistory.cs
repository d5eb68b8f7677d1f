/*
 * Keeps undo and redo stacks of whole drawing snapshots. Put and Remove build a new drawing and
 * route it through Commit. Commit rejects invalid drawings or a size change and clears redo.
 * BeginGroup and EndGroup merge several commits into one undo step, and Undo and Redo close any
 * open group first.
 */
namespace SyvoDor.Models;

public sealed class DrawingHistory
{
    private readonly List<PhotoDrawing> _undo = [];
    private readonly List<PhotoDrawing> _redo = [];
    private PhotoDrawing? _groupStart;
    private int _width, _height;

    public DrawingHistory(int width, int height)
    {
        _width = width;
        _height = height;
        Current = new(_width, _height, []);
    }

    public PhotoDrawing Current { get; private set; }
    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    public void Commit(PhotoDrawing drawing)
    {
        drawing.Validate();
        if (drawing.Width != _width || drawing.Height != _height)
            throw new ArgumentException("Drawing dimensions changed.");
        // A commit with element-by-element equal marks records nothing.
        if (Current.Marks.SequenceEqual(drawing.Marks))
            return;
        if (_groupStart == null)
            PushUndo(Current);
        _redo.Clear();
        Current = drawing;
    }

    /// <summary>
    /// Only the first BeginGroup's state is kept; EndGroup pushes it once, if the marks changed.
    /// </summary>
    public void BeginGroup() => _groupStart ??= Current;

    public void EndGroup()
    {
        if (_groupStart is not { } start)
            return;
        _groupStart = null;
        if (!Current.Marks.SequenceEqual(start.Marks))
            PushUndo(start);
    }

    private void PushUndo(PhotoDrawing drawing)
    {
        _undo.Add(drawing);
        // At most 100 undo states are kept; the oldest goes first.
        if (_undo.Count > 100)
            _undo.RemoveAt(0);
    }

    public void Put(DrawingMark mark)
    {
        bool exists = Current.Marks.Any(item => item.Id == mark.Id);
        var drawing = Current with { Marks = exists
            ? Current.Marks.Select(item => item.Id == mark.Id ? mark : item).ToArray()
            : [.. Current.Marks, mark] };
        Commit(drawing);
    }

    public void Remove(Guid id)
        => Commit(Current with { Marks = Current.Marks.Where(item => item.Id != id).ToArray() });

    public void Undo()
    {
        EndGroup();
        if (!CanUndo) return;
        _redo.Add(Current);
        Current = _undo[^1];
        _undo.RemoveAt(_undo.Count - 1);
    }

    public void Redo()
    {
        EndGroup();
        if (!CanRedo) return;
        PushUndo(Current);
        Current = _redo[^1];
        _redo.RemoveAt(_redo.Count - 1);
    }
}

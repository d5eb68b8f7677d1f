/*
 * Immutable editor operation record wrapping one EditorTrack value, compared by value equality.
 */
namespace SyvoDor.Editor.Core;

public sealed record SetTrack(EditorTrack Track) : EditorOperation;

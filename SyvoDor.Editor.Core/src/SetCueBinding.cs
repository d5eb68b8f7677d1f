/*
 * Immutable editor operation record wrapping one CueBinding value, compared by value equality.
 */
namespace SyvoDor.Editor.Core;

public sealed record SetCueBinding(CueBinding Binding) : EditorOperation;

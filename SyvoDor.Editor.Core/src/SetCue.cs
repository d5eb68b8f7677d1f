/*
 * Immutable editor operation record wrapping one MusicCue value, compared by value equality.
 */
namespace SyvoDor.Editor.Core;

public sealed record SetCue(MusicCue Cue) : EditorOperation;

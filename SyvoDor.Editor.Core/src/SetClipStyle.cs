/*
 * Editor operation record pairing a clip id with new appearance and audio values.
 */
namespace SyvoDor.Editor.Core;

public sealed record SetClipStyle(Guid ClipId, ClipAppearance Appearance, ClipAudio Audio) : EditorOperation;

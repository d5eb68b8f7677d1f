/*
 * Immutable editor operation record naming a clip by id, plus free-text reason.
 */
namespace SyvoDor.Editor.Core;

public sealed record RemoveClip(Guid ClipId, string Reason = "Removed by user") : EditorOperation;

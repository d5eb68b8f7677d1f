/*
 * Editor operation with a clip id, a timeline frame, and caller-supplied LeftId and RightId
 * values.
 */
namespace SyvoDor.Editor.Core;

public sealed record SplitClip(Guid ClipId, long AtTimelineFrame, Guid LeftId, Guid RightId) : EditorOperation;

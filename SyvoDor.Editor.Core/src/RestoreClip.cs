/*
 * Editor operation naming a removed moment by id; start frame and track id are optional.
 */
namespace SyvoDor.Editor.Core;

public sealed record RestoreClip(
    Guid RemovedMomentId,
    long? StartFrame = null,
    Guid? TrackId = null) : EditorOperation;

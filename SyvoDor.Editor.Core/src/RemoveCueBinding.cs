/*
 * Immutable editor operation record that names one cue binding only by its id.
 */
namespace SyvoDor.Editor.Core;

public sealed record RemoveCueBinding(Guid BindingId) : EditorOperation;

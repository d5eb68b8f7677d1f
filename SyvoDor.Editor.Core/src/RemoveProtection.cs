/*
 * Immutable editor operation record that names one protection only by its Guid id.
 */
namespace SyvoDor.Editor.Core;

public sealed record RemoveProtection(Guid ProtectionId) : EditorOperation;

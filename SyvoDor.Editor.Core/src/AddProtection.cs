/*
 * Immutable editor operation record carrying a single SourceProtection value to add.
 */
namespace SyvoDor.Editor.Core;

public sealed record AddProtection(SourceProtection Protection) : EditorOperation;

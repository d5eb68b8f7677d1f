/*
 * Immutable editor operation record wrapping one ReviewAnnotation value, compared by value
 * equality.
 */
namespace SyvoDor.Editor.Core;

public sealed record SetReview(ReviewAnnotation Annotation) : EditorOperation;

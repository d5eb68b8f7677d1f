/*
 * Immutable record pairing a review annotation with its revision number and creation time.
 */
namespace SyvoDor.Editor.Core;

public sealed record AnnotationChange(
    ReviewAnnotation Annotation,
    long Revision,
    DateTimeOffset CreatedAt);

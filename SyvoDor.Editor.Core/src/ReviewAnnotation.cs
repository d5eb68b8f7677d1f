/*
 * Immutable review decision for a clip; by default trimming is allowed, extending isn't wanted,
 * it's unprotected, and its revision context is zero.
 */
namespace SyvoDor.Editor.Core;

public sealed record ReviewAnnotation(
    Guid Id,
    Guid ClipId,
    ReviewDecision Decision,
    string Notes = "",
    bool TrimAllowed = true,
    bool ExtendDesired = false,
    bool Protected = false,
    long RevisionContext = 0,
    string Author = "User");

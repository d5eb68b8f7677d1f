/*
 * Immutable records for a removed clip with its revision and reason, and a named checkpoint
 * holding a project snapshot.
 */
namespace SyvoDor.Editor.Core;

public sealed record RemovedMoment(
	Guid Id,
	EditorClip Clip,
	long RemovedAtRevision,
	string Reason,
	DateTimeOffset RemovedAt);

public sealed record NamedCheckpoint(
	Guid Id,
	string Name,
	long Revision,
	DateTimeOffset CreatedAt,
	ProjectSnapshot Snapshot);

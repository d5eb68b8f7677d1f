/*
 * Immutable records that note an import's plan, its manifest hash and how legacy source and
 * occurrence keys map to Guids.
 */
namespace SyvoDor.Editor.Core;

public sealed record ImportProvenance(
	string Format,
	int Version,
	string PlanIdentity,
	string PlanRevision,
	string ManifestSha256,
	ImportedSourceMapping[] Sources,
	ImportedOccurrenceMapping[] Occurrences,
	string LegacyMetadataJson = "");

public sealed record ImportedSourceMapping(string SourceKey, Guid SourceId, string LegacyReference, string Sha256);

/// <summary>
/// Occurrences carry a SourceKey, the same field that ImportedSourceMapping records hold.
/// </summary>
public sealed record ImportedOccurrenceMapping(
	string OccurrenceKey,
	Guid ClipId,
	string SourceKey,
	string LegacyReference);

using System;
using SyvoDor.Editor.Core;

namespace SyvoDor.Editor.Connector;

/// <summary>
/// Import report for a manifest and its sources.
/// </summary>
public sealed record EditorImportReport(
    string ManifestPath,
    string ManifestSha256,
    string ReportHash,
    bool CanCommit,
    Guid ProjectId,
    string PlanIdentity,
    string PlanRevision,
    ImportSourceReport[] Sources,
    ImportOccurrenceReport[] Occurrences,
    ImportIssue[] Issues,
    ProjectSnapshot? Snapshot);

/*
 * Immutable records that carry import results: cue bindings, issues, verified source reports and
 * clip occurrence reports with source and timeline frame ranges.
 */
using System;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Connector;

/// <summary>
/// Bindings default to a hard anchor with no source frame and zero offset.
/// </summary>
public sealed record ImportCueBinding(
    string Key,
    string CueKey,
    string OccurrenceKey,
    CueAnchor Anchor,
    CueStrength Strength = CueStrength.Hard,
    long? SourceFrame = null,
    long OffsetFrames = 0,
    string Reason = "");

/// <summary>
/// Blocking is true unless the creator passes false.
/// </summary>
public sealed record ImportIssue(string Code, string Subject, string Message, bool Blocking = true);

public sealed record ImportSourceReport(string Key, Guid SourceId, string LegacyReference, string Sha256, long DurationFrames, bool Verified);

/// <summary>
/// The source range is half-open: SourceInFrame 10 with SourceOutFrameExclusive 20 spans frames 10
/// through 19, ten frames.
/// </summary>
public sealed record ImportOccurrenceReport(
    string Key,
    Guid ClipId,
    string SourceKey,
    string LegacyReference,
    long SourceInFrame,
    long SourceOutFrameExclusive,
    long TimelineStartFrame,
    long TimelineDurationFrames,
    Rational Speed);

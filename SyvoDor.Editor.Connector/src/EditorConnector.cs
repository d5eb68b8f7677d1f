/*
 * Immutable records that describe an editor import manifest: plan identity and revision, sequence
 * settings, media sources, tracks and occurrences, with optional cues, protections, bindings and
 * unsupported effects left null when absent.
 */
using System.Security.Cryptography;
using System.Text.Json;
using SyvoDor.Editor.Core;
using SyvoDor.Editor.Media;

namespace SyvoDor.Editor.Connector;

public sealed record EditorImportManifest(string Format, int Version, string PlanIdentity, string PlanRevision,
    string Name, SequenceSettings Settings, ImportSource[] Sources, ImportTrack[] Tracks,
    ImportOccurrence[] Occurrences, ImportCue[]? Cues = null, ImportProtection[]? Protections = null, string Brief = "",
    string[]? UnsupportedEffects = null, ImportCueBinding[]? CueBindings = null, string LegacyMetadataJson = "");

/// <summary>
/// Each source pairs a local file path with its SHA-256 text and a length in frames.
/// </summary>
public sealed record ImportSource(string Key, string LocalPath, string Sha256, SourceKind Kind, long DurationFrames,
    string LegacyReference, string? DisplayName = null, string? TitleText = null);

/// <summary>
/// A track defaults to unlocked, unmuted, not soloed and visible.
/// </summary>
public sealed record ImportTrack(string Key, string Name, TrackKind Kind, bool Locked = false, bool Muted = false,
    bool Solo = false, bool Visible = true);

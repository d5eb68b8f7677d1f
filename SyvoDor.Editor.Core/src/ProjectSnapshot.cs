/*
 * Holds one immutable, serializable state of a project: settings, sources, tracks, clips, review
 * notes, protections, music cues and their history, with a revision number; Create builds an empty
 * revision-0 project.
 */
using System.Text.Json.Serialization;

namespace SyvoDor.Editor.Core;

public sealed record ProjectSnapshot(
    int SchemaVersion, Guid Id, string Name, long Revision, SequenceSettings Settings,
    SourceReference[] Sources, EditorTrack[] Tracks, EditorClip[] Clips, ReviewAnnotation[] Annotations,
    SourceProtection[] Protections, MusicCue[] Cues, RemovedMoment[] RemovedMoments,
    AnnotationChange[] AnnotationHistory, string Brief = "")
{
    /// <summary>
    /// Starts as an empty array, so a snapshot built with the positional constructor still has a
    /// non-null list of bindings.
    /// </summary>
    public CueBinding[] CueBindings { get; init; } = [];
    public ImportProvenance? ImportProvenance { get; init; }
    /// <summary>
    /// Computed rather than stored: the largest clip timeline end, or 0 with no clips, so clips
    /// ending at 120 and 300 give 300.
    /// </summary>
    [JsonIgnore]
    public long DurationFrames => Clips.Length == 0 ? 0 : Clips.Max(c => c.TimelineEndFrame);

    /// <summary>
    /// Trims the name, uses SequenceSettings.Default when no settings are given, and generates new
    /// Guids for the project and its four default tracks.
    /// </summary>
    public static ProjectSnapshot Create(string name, SequenceSettings? settings = null) => new(
        SchemaVersion: 1, Id: Guid.NewGuid(), Name: name.Trim(), Revision: 0,
        Settings: settings ?? SequenceSettings.Default, Sources: [],
        Tracks:
        [
            new EditorTrack(Guid.NewGuid(), "Video 1", TrackKind.Video, false, false, false, true),
            new EditorTrack(Guid.NewGuid(), "Video 2", TrackKind.Video, false, false, false, true),
            new EditorTrack(Guid.NewGuid(), "Master music", TrackKind.Music, false, false, false, true),
            new EditorTrack(Guid.NewGuid(), "Source audio", TrackKind.SourceAudio, false, false, false, true),
        ],
        Clips: [], Annotations: [], Protections: [], Cues: [], RemovedMoments: [], AnnotationHistory: []);
}

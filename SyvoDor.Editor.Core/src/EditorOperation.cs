/*
 * Defines the editing operations as records that System.Text.Json serializes polymorphically, so a
 * stored list of operations reads back as the right concrete types.
 */
using System.Text.Json.Serialization;

namespace SyvoDor.Editor.Core;

/// <summary>
/// Each operation is written with an "operation" property holding its tag, and reading picks the
/// record type from that tag, so renaming a tag leaves operations already written under the old tag
/// unreadable.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "operation")]
[JsonDerivedType(typeof(AddSource), "add-source")]
[JsonDerivedType(typeof(AddClip), "add-clip")]
[JsonDerivedType(typeof(TrimClip), "trim-clip")]
[JsonDerivedType(typeof(MoveClip), "move-clip")]
[JsonDerivedType(typeof(SplitClip), "split-clip")]
[JsonDerivedType(typeof(RemoveClip), "remove-clip")]
[JsonDerivedType(typeof(RestoreClip), "restore-clip")]
[JsonDerivedType(typeof(SetReview), "set-review")]
[JsonDerivedType(typeof(SetTrack), "set-track")]
[JsonDerivedType(typeof(SetClipStyle), "set-clip-style")]
[JsonDerivedType(typeof(AddProtection), "add-protection")]
[JsonDerivedType(typeof(RemoveProtection), "remove-protection")]
[JsonDerivedType(typeof(SetCue), "set-cue")]
[JsonDerivedType(typeof(SetCueBinding), "set-cue-binding")]
[JsonDerivedType(typeof(RemoveCueBinding), "remove-cue-binding")]
[JsonDerivedType(typeof(SetBrief), "set-brief")]
[JsonDerivedType(typeof(RelinkSource), "relink-source")]
public abstract record EditorOperation;

public sealed record AddSource(SourceReference Source) : EditorOperation;
public sealed record AddClip(EditorClip Clip) : EditorOperation;
/// <summary>
/// The out frame is exclusive: InFrame 10 with OutFrameExclusive 40 spans 30 frames; the duration
/// and start frame are optional and default to null.
/// </summary>
public sealed record TrimClip(Guid ClipId, long InFrame, long OutFrameExclusive, long? DurationFrames = null, long? StartFrame = null) : EditorOperation;
public sealed record MoveClip(Guid ClipId, Guid TrackId, long StartFrame) : EditorOperation;

/*
 * Declares three enumerations that name kinds of sources, kinds of tracks, and review decisions.
 */
using System.Text.Json.Serialization;

namespace SyvoDor.Editor.Core;

public enum SourceKind
{
    Video,
    Image,
    Audio,
    Title
}

public enum TrackKind
{
    Video,
    Music,
    SourceAudio
}

public enum ReviewDecision
{
    Unreviewed,
    Keeper,
    Maybe,
    Exclude
}

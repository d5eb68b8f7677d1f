/*
 * Immutable record pairing a source file's path, size and modified ticks with layout preset,
 * composition and preview settings.
 */
using SyvoDor.Models;

namespace SyvoDor.Controls;

public sealed record PlatformLayoutDraft(
    string SourcePath,
    ulong SourceSize,
    long SourceModifiedUtcTicks,
    string PresetId,
    PlatformComposition Composition,
    LayoutGuide? CustomGuide,
    LayoutGuide PreviewBounds,
    string PreviewLabel);

namespace SyvoDor.Services;

/// <summary>A photo's size in oriented pixels, the space crops, drawings and layouts are measured in.</summary>
public sealed record PhotoCropInfo(int Width, int Height);

/// <summary>
/// The file's byte size and modified time when an editor opened it. Every export compares the file
/// against it again, so edits placed on one version of a photo are never applied to another.
/// </summary>
public sealed record PhotoCropSourceStamp(ulong Size, DateTimeOffset Modified);

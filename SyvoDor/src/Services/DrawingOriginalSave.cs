namespace SyvoDor.Services;

/// <summary>Path of a saved original and the path of its backup.</summary>
internal sealed record DrawingOriginalSave(string Path, string BackupPath);

namespace SyvoDor.Models;

/// <summary>
/// The library's processing state at one moment, as the status window shows it. LastRunLogPath is
/// empty when the run kept no diagnostic log.
/// </summary>
public sealed record ProcessingSnapshot(bool Running, string Phase, string ErrorSummary, string Message,
    string LastRunLogPath = "");

/*
 * Pairs a flag for whether AI processing runs with the options to use when it does.
 */
namespace SyvoDor.Models;

public sealed record ProcessingSelection(bool IncludeAi, AiProcessingOptions Options);

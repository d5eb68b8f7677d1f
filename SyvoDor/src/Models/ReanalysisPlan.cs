/*
 * Holds JSON-serializable records of reanalysis runs; Runs starts as an empty array, so a new
 * instance has no runs rather than null.
 */
using System.Text.Json.Serialization;

namespace SyvoDor.Models;

public sealed class ReanalysisRuns
{
    public ReanalysisPlan[] Runs { get; set; } = Array.Empty<ReanalysisPlan>();
}

public sealed class ReanalysisPlan
{
    public string RunId { get; set; } = "";
    public string SourceId { get; set; } = "";
    public string Model { get; set; } = "";
    public int Count { get; set; }
    public int AlreadyDescribed { get; set; }
    public string EstimatedUsd { get; set; } = "0";
    public string Status { get; set; } = "";
    public string CreatedAtUtc { get; set; } = "";
    public string? NewestDate { get; set; }
    public string? OldestDate { get; set; }
    /// <summary>
    /// Label is computed for display only and kept out of JSON. It replaces the 'T' in the
    /// timestamp with a space and formats Count with group separators.
    /// </summary>
    [JsonIgnore]
    public string Label => $"{CreatedAtUtc.Replace('T', ' ')} · {Count:N0} photos · {Model} · {Status}";
}

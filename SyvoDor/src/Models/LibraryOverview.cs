namespace SyvoDor.Models;

/// <summary>
/// Library counts and folders. Settable properties so the startup cache can read it back from JSON;
/// Photos + Videos is the Total and Pending never exceeds it (the cache checks both).
/// </summary>
public sealed class LibraryOverview
{
    public string LibraryId { get; set; } = "";
    public int Total { get; set; }
    public int Photos { get; set; }
    public int Videos { get; set; }
    public int Pending { get; set; }
    public IReadOnlyList<LibrarySource> Sources { get; set; } = [];
}

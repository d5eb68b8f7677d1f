namespace SyvoDor.Models;

/// <summary>
/// One library folder. An empty Id stands for "all folders" in pickers such as the People scan.
/// </summary>
public sealed class LibrarySource
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Path { get; set; } = "";
}

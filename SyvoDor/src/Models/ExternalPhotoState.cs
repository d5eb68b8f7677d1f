/*
 * Pairs a local photo set with the current path and capture flag.
 */
using SyvoDor.Models;
namespace SyvoDor.Models;
public sealed record ExternalPhotoState(LocalPhotoSet Photos,string CurrentPath){public bool IsCapture{get;init;}}

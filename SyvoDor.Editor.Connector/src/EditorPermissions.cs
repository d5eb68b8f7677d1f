/*
 * Names each permission as its own bit, so several can be combined in one value.
 */
namespace SyvoDor.Editor.Connector;

using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using Media;

[Flags]
public enum EditorPermissions
{
    Read=1, Propose=2, ApplyApproved=4, Undo=8, Render=16, InspectMedia=32, DeliverMedia=64, ReportProgress=128
}

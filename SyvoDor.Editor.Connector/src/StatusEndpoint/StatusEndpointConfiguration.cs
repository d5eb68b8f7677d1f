/*
 * Keeps the status endpoint settings for each context id in its own small JSON file. Read returns
 * a disabled default when no file exists and turns JSON errors into coded exceptions. Save checks
 * the settings, limits them to 8192 bytes and replaces the file through a temporary copy.
 */
using System.Text.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SyvoDor.Editor.Connector.StatusEndpoint;
public sealed record StatusEndpointConfiguration(bool Enabled=false,string Origin="",string TaskId="",string WorkItemId="",string TokenEnvironmentVariable="IXBEREX_STATUS_TOKEN",int TimeoutSeconds=10,int MaximumAttempts=3){
 /// <summary>
 /// Unknown JSON members are rejected rather than ignored, and nesting is capped at 16 levels.
 /// </summary>
 internal static readonly JsonSerializerOptions Json=new(JsonSerializerDefaults.Web){UnmappedMemberHandling=JsonUnmappedMemberHandling.Disallow,MaxDepth=16,WriteIndented=true};
 public void Validate(){
  if(!Uri.TryCreate(Origin,UriKind.Absolute,out Uri? u)||u.Scheme!=Uri.UriSchemeHttps||u.Port!=443||u.UserInfo.Length!=0||u.Query.Length!=0||u.Fragment.Length!=0||u.AbsolutePath!="/"||Origin.EndsWith('/')||Origin.Contains('\\')||Origin.Any(c=>c>127||char.IsWhiteSpace(c))||!string.Equals(u.GetLeftPart(UriPartial.Authority),Origin,StringComparison.Ordinal))throw new StatusEndpointException("INVALID_ORIGIN");
  // Round-tripping through ToString("D") accepts only the lowercase hyphenated GUID form.
  if(!Guid.TryParseExact(TaskId,"D",out Guid parsedTask)||parsedTask==Guid.Empty||parsedTask.ToString("D")!=TaskId||WorkItemId is null||TokenEnvironmentVariable is null||!Regex.IsMatch(WorkItemId,@"\A[A-Za-z0-9][A-Za-z0-9_.-]{0,63}\z",RegexOptions.CultureInvariant)||!Regex.IsMatch(TokenEnvironmentVariable,@"\A[A-Z][A-Z0-9_]{0,95}\z",RegexOptions.CultureInvariant)||TimeoutSeconds<3||TimeoutSeconds>30||MaximumAttempts<1||MaximumAttempts>3)throw new StatusEndpointException("INVALID_CONFIGURATION");
 }
 /// <summary>
 /// Newline separators keep different field splits from hashing alike once WorkItemId has passed
 /// Validate.
 /// </summary>
 internal string BindingKey=>Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Origin+"\n"+TaskId+"\n"+WorkItemId+"\n"+TokenEnvironmentVariable)));
 public static string PathFor(string directory,Guid contextId)=>Path.Combine(Path.GetFullPath(directory),contextId.ToString("D")+".status-endpoint.json");
 public static StatusEndpointConfiguration Read(string directory,Guid contextId){
  // A settings file that does exist is deserialized but not validated.
  string path=PathFor(directory,contextId);if(!File.Exists(path))return new();
  try{return JsonSerializer.Deserialize<StatusEndpointConfiguration>(ReadBounded(path,8192),Json)??throw new StatusEndpointException("INVALID_CONFIGURATION");}catch(JsonException){throw new StatusEndpointException("INVALID_CONFIGURATION");}
 }
 public static void Save(string directory,Guid contextId,StatusEndpointConfiguration settings){
  if(contextId==Guid.Empty)throw new StatusEndpointException("INVALID_CONTEXT");
  // The credential name is checked even when the settings are disabled.
  if(settings.TokenEnvironmentVariable is null||!Regex.IsMatch(settings.TokenEnvironmentVariable,@"\A[A-Z][A-Z0-9_]{0,95}\z",RegexOptions.CultureInvariant))throw new StatusEndpointException("INVALID_CREDENTIAL_REFERENCE");
  if(settings.Enabled)settings.Validate();byte[] bytes=JsonSerializer.SerializeToUtf8Bytes(settings,Json);
  if(bytes.Length>8192)throw new StatusEndpointException("INVALID_CONFIGURATION");AtomicWrite(PathFor(directory,contextId),bytes);
 }
 /// <summary>
 /// Length is checked before allocating, so an oversized file is never read.
 /// </summary>
 internal static byte[] ReadBounded(string path,int maximum){using var s=new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.ReadWrite|FileShare.Delete);if(s.Length>maximum)throw new StatusEndpointException("LOCAL_STATE_TOO_LARGE");byte[] b=new byte[(int)s.Length];s.ReadExactly(b);return b;}
 /// <summary>
 /// On failure, the finally block deletes the flushed temporary file; after a successful move it is
 /// already gone.
 /// </summary>
 internal static void AtomicWrite(string path,byte[] bytes){Directory.CreateDirectory(Path.GetDirectoryName(path)!);string temp=path+"."+Guid.NewGuid().ToString("N")+".tmp";try{using(var s=new FileStream(temp,FileMode.CreateNew,FileAccess.Write,FileShare.None,4096,FileOptions.WriteThrough)){s.Write(bytes);s.Flush(true);}if(!OperatingSystem.IsWindows())File.SetUnixFileMode(temp,UnixFileMode.UserRead|UnixFileMode.UserWrite);File.Move(temp,path,true);}finally{if(File.Exists(temp))File.Delete(temp);}}
}
public sealed class StatusEndpointException(string code):Exception{public string Code{get;}=code;}

// Stand-in: starts the task status service stand-in (StatusEndpointServer.cs) for a run on this
// machine. Options: --port (443, the only port the publisher's origin rules allow), --certificate
// (where the certificate it makes is written, for trusting it), --token-variable (the environment
// variable holding the bearer token it accepts; the publisher's default name).
using SyvoDor.Stubs;

var options = args.Chunk(2).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0], pair => pair[1]);
var variable = options.GetValueOrDefault("--token-variable", "IXBEREX_STATUS_TOKEN");
if (Environment.GetEnvironmentVariable(variable) is not { Length: > 0 } token)
{
    Console.Error.WriteLine($"Put the bearer token the publisher will send in {variable}.");
    return 2;
}
var certificate = Path.GetFullPath(options.GetValueOrDefault("--certificate", "status-endpoint-stand-in.crt"));
await using var server = await StatusEndpointServer.StartAsync(token, int.Parse(options.GetValueOrDefault("--port", "443")));
File.WriteAllText(certificate, server.Certificate.ExportCertificatePem());
Console.WriteLine($"Status endpoint stand-in on https://localhost:{server.Port}, certificate in {certificate}; Ctrl+C stops it.");
await server.WaitForShutdownAsync();
return 0;

using Autodesk.ParameterService.Services;
using Microsoft.AspNetCore.Server.Kestrel.Core;

var builder = WebApplication.CreateBuilder(args);
// gRPC over plain http (no TLS) needs HTTP/2 without negotiation.
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureEndpointDefaults(endpoint => endpoint.Protocols = HttpProtocols.Http2));
builder.Services.AddGrpc();
// One instance for every call, so the engine keeps what was registered.
builder.Services.AddSingleton<ParameterServiceImpl>();

var app = builder.Build();
app.MapGrpcService<ParameterServiceImpl>();
app.Run();

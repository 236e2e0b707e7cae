using Autodesk.GeometryUtilitiesService.Services;
using Microsoft.AspNetCore.Server.Kestrel.Core;

var builder = WebApplication.CreateBuilder(args);
// gRPC over plain http (no TLS) needs HTTP/2 without negotiation.
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureEndpointDefaults(endpoint => endpoint.Protocols = HttpProtocols.Http2));
builder.Services.AddGrpc();
// One instance for every call, so that CancelTranslation reaches the running call and the clients are kept.
builder.Services.AddSingleton<GeometryUtilitiesServiceImpl>();

var app = builder.Build();
app.MapGrpcService<GeometryUtilitiesServiceImpl>();
app.Run();

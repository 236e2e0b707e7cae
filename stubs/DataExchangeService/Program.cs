// Stands in for Autodesk's Data Exchange cloud service: starts LocalDataExchangeService from the command line.
//   dotnet run --project stubs/DataExchangeService [-- --urls http://127.0.0.1:<port>] [--data <folder>]
// Port: --urls, else env DATAEXCHANGE_SERVICE_URL, else 5080 (always bound to 127.0.0.1).
// Data folder: --data, else env DX_SERVICE_DATA, else <temp>/DataExchangeService.
namespace DataExchangeService;

internal static class Program
{
    private static async Task Main(string[] args)
    {
        var settings = new ConfigurationBuilder().AddCommandLine(args).Build();
        string url = settings["urls"] ?? Environment.GetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL");
        int port = string.IsNullOrEmpty(url) ? 5080 : new Uri(url.Split(';')[0]).Port;
        string data = settings["data"] ?? Environment.GetEnvironmentVariable("DX_SERVICE_DATA");

        await using var service = await LocalDataExchangeService.StartAsync(data, port);
        Console.WriteLine($"Data Exchange service stand-in listening on {service.Url}, data in {service.DataFolder}. Ctrl+C stops it.");
        await service.WaitForShutdownAsync();
    }
}

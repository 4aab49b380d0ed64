// Starts the stand-in server for the IPTV panel and the app's backend on 127.0.0.1 until killed.
namespace PurpleStubServer;

static class Program
{
    static async Task Main(string[] args)
    {
        int index = Array.IndexOf(args, "--port");
        string text = index >= 0 && index + 1 < args.Length ? args[index + 1] : Environment.GetEnvironmentVariable("STUB_PORT");
        int port = int.TryParse(text, out int value) ? value : 5317;
        await using var server = await StubServer.StartAsync(port);
        Console.WriteLine("Purple stub server listening on " + server.BaseUrl);
        await server.WaitForShutdownAsync();
    }
}

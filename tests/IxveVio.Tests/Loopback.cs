using IxveVio.Network.Clients;
using IxveVio.Network.Servers;

namespace IxveVio.Tests;

/// <summary>
/// A real server on 127.0.0.1 (a port the system picks) and clients of the network client class.
/// </summary>
public sealed class Loopback : IDisposable
{
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    private readonly List<IxveVioNetworkClient> _clients = [];

    public Loopback(ServerPropertiesStructure? properties = null)
    {
        properties ??= new ServerPropertiesStructure();
        properties.BindAddress = "127.0.0.1";
        properties.Port = 0;
        Server = new IxveVioServer(properties);
        Server.Start();
    }

    public IxveVioServer Server { get; }
    public int Port => Server.ServerManager.LocalPort;

    public async Task<IxveVioNetworkClient> ConnectAsync(string name)
    {
        var client = new IxveVioNetworkClient();
        _clients.Add(client);
        Assert.True(await client.ConnectAsync("127.0.0.1", Port, name, Wait));
        await Until(() => Server.ClientManager.Clients.Values.Any(c => c.ID == client.Id));
        return client;
    }

    public IxveVioClient ServerSide(IxveVioNetworkClient client) => Server.ClientManager.Clients[client.Id];

    public static async Task Until(Func<bool> condition, string? what = null)
    {
        var end = DateTime.UtcNow + Wait;
        while (!condition())
        {
            if (DateTime.UtcNow > end) Assert.Fail($"Timed out waiting for {what ?? "the condition"}.");
            await Task.Delay(10);
        }
    }

    public void Dispose()
    {
        foreach (var client in _clients) client.Dispose();
        Server.Dispose();
    }
}

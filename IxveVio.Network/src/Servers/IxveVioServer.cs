/*
 * Builds one server's parts from its properties and passes Start, Stop and Dispose on to the
 * network side. Name and description are read through ServerValueRequest, so an override set on it
 * replaces the properties' text.
 */
using IxveVio.Network.Managers;

namespace IxveVio.Network.Servers;

/// <summary>
/// A voice server: its clients, its network side, its texts and its worlds.
/// </summary>
public sealed class IxveVioServer : IDisposable
{
    public static readonly string Version = typeof(IxveVioServer).Assembly.GetName().Version!.ToString(3);

    public IxveVioServer(ServerPropertiesStructure properties)
    {
        Properties = properties;
        NameRequest = new ServerValueRequest(() => Properties.Name);
        DescriptionRequest = new ServerValueRequest(() => Properties.Description);
        ClientManager = new ClientManager();
        ServerManager = new ServerManager(this);
        IxveVioPlayers = new IxveVioPlayers(ClientManager);
        IxveVioWorlds = new IxveVioWorlds(properties.Worlds);
    }

    public ServerPropertiesStructure Properties { get; }
    public ServerValueRequest NameRequest { get; }
    public ServerValueRequest DescriptionRequest { get; }
    public ClientManager ClientManager { get; }
    public ServerManager ServerManager { get; }
    public IxveVioPlayers IxveVioPlayers { get; }
    public IxveVioWorlds IxveVioWorlds { get; }

    public void Start() => ServerManager.Start();

    public void Stop() => ServerManager.Stop();

    /// <summary>
    /// Calling Dispose twice does nothing further, because Stop returns early once the manager is
    /// no longer running.
    /// </summary>
    public void Dispose() => Stop();
}

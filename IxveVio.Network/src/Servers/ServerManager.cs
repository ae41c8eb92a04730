/*
 * Runs the server's connection lifecycle on LiteNetLib. Unconnected info requests are answered
 * with a ServerInfoPacket. Connection requests must carry a LoginPacket with a non-empty name.
 * Each accepted peer gets an IxveVioClient stored in its Tag, and later messages and disconnects
 * find the client through that Tag. Received packets are dispatched by type to a state update,
 * voice forwarding or a channel join.
 */
using System.Net;
using IxveVio.Core.Enums;
using IxveVio.Network.Packets;
using LiteNetLib;

namespace IxveVio.Network.Servers;

/// <summary>
/// The server's network side: listens on the bind address and port, answers info requests,
/// accepts clients and handles what they send. Events run on LiteNetLib's own thread.
/// </summary>
public sealed class ServerManager
{
    private readonly IxveVioServer _server;
    private readonly EventBasedLiteNetListener _listener = new();
    private readonly LiteNetManager _manager;

    internal ServerManager(IxveVioServer server)
    {
        _server = server;
        // With UnsyncedEvents the handlers run as data arrives, without a PollEvents loop.
        // AutoRecycle hands each reader back after its handler, so nothing may keep the reader
        // past the handler.
        _manager = new LiteNetManager(_listener)
        {
            UnconnectedMessagesEnabled = true,
            UnsyncedEvents = true,
            AutoRecycle = true
        };
        _listener.NetworkReceiveUnconnectedEvent += OnReceiveUnconnected;
        _listener.ConnectionRequestEvent += OnConnectionRequest;
        _listener.PeerDisconnectedEvent += OnPeerDisconnected;
        _listener.NetworkReceiveEvent += OnReceive;
    }

    public bool IsRunning => _manager.IsRunning;

    /// <summary>
    /// The port the server listens on (the one the system chose when the properties say 0).
    /// </summary>
    public int LocalPort => _manager.LocalPort;

    public void Start()
    {
        var properties = _server.Properties;
        // IPv4 binds to the configured address but IPv6 to any address. A BindAddress that is not
        // a valid IP makes IPAddress.Parse throw before anything starts.
        if (!_manager.Start(IPAddress.Parse(properties.BindAddress), IPAddress.IPv6Any, properties.Port))
            throw new InvalidOperationException($"Cannot listen on {properties.BindAddress}:{properties.Port}.");
    }

    /// <summary>
    /// Tells every client that the server stops, then stops listening.
    /// </summary>
    public void Stop()
    {
        if (!_manager.IsRunning) return;
        foreach (var client in _server.ClientManager.Clients.Values)
            client.Disconnect(EDisconnectReason.ServerStopped, "The server stopped.");
        // The client dictionary is then cleared directly rather than through ClientManager.Remove.
        _manager.Stop(true);
        _server.ClientManager.Clients.Clear();
    }

    /// <summary>
    /// Each client gets a newly built handshake, so its name, description, client count and channel
    /// list show the current values.
    /// </summary>
    public void SendHandshakeResponsesToAll()
    {
        foreach (var client in _server.ClientManager.Clients.Values)
            client.Send(CreateHandshake(client), DeliveryMethod.ReliableOrdered);
    }

    private T FillInfo<T>(T packet) where T : ServerInfoPacket
    {
        packet.Name = _server.NameRequest.Value;
        packet.Description = _server.DescriptionRequest.Value;
        packet.Version = IxveVioServer.Version;
        packet.PositioningType = _server.Properties.PositioningType;
        // The count is taken when the packet is built, and a new client's handshake is built
        // before ClientManager.Add. The first client to join therefore sees 0.
        packet.ConnectedClients = _server.ClientManager.Clients.Count;
        return packet;
    }

    private HandshakeResponsePacket CreateHandshake(IxveVioClient client)
        => FillInfo(new HandshakeResponsePacket
        {
            EntityId = client.ID,
            MinDistance = client.MinDistance,
            MaxDistance = client.MaxDistance,
            Channels = _server.IxveVioWorlds.Channels
        });

    private void OnReceiveUnconnected(IPEndPoint endPoint, NetPacketReader reader, UnconnectedMessageType type)
    {
        // Any other unconnected payload, readable or not, gets no reply.
        if (IxveVioPacket.Read(reader) is InfoRequestPacket)
            _manager.SendUnconnectedMessage(FillInfo(new ServerInfoPacket()).ToWriter(), endPoint);
    }

    private void OnConnectionRequest(LiteConnectionRequest request)
    {
        // Only Length is checked, so a name made of spaces is accepted.
        if (IxveVioPacket.Read(request.Data) is not LoginPacket { Name.Length: > 0 } login)
        {
            request.Reject();
            return;
        }

        var client = new IxveVioClient(_server, request.Accept(), login.Name);
        // The Tag must be set before any other event for this peer can be handled. The handshake
        // goes out before Add, so the client learns its entity id before the EntityState packets
        // that Add sends on the same reliable-ordered delivery.
        client.Peer.Tag = client;
        client.Send(CreateHandshake(client), DeliveryMethod.ReliableOrdered);
        _server.ClientManager.Add(client);
    }

    private void OnPeerDisconnected(LiteNetPeer peer, DisconnectInfo info)
    {
        if (peer.Tag is IxveVioClient client)
            _server.ClientManager.Remove(client);
    }

    private void OnReceive(LiteNetPeer peer, NetPacketReader reader, DeliveryMethod deliveryMethod)
    {
        // Data from a peer without a client Tag is ignored.
        if (peer.Tag is not IxveVioClient client) return;
        // Packet types with no case, and unreadable data, fall through without any reply.
        switch (IxveVioPacket.Read(reader))
        {
            case PlayerStatePacket state:
                client.Entity.Muted = state.Muted;
                client.Entity.Deafened = state.Deafened;
                client.Entity.Speaking = state.Speaking;
                _server.ClientManager.BroadcastEntity(client);
                break;
            case VoicePacket voice:
                // SenderId always becomes the connection's id, whatever the client sent. Sequenced
                // delivery lets a listener drop a frame that arrives after a newer one.
                var forward = new VoicePacket { SenderId = client.ID, Data = voice.Data };
                foreach (var listener in _server.ClientManager.Clients.Values)
                    if (client.IsHeardBy(listener))
                        listener.Send(forward, DeliveryMethod.Sequenced);
                break;
            case JoinChannelPacket join:
                // A reply goes out on failure as well. On success, TryJoin has already raised the
                // position update, so the entity broadcasts go out before this response.
                var joined = _server.IxveVioWorlds.TryJoin(client, join.Name, join.Password);
                client.Send(new JoinChannelResponsePacket { Name = join.Name, Success = joined },
                    DeliveryMethod.ReliableOrdered);
                break;
        }
    }
}

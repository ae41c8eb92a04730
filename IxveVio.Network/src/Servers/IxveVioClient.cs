using IxveVio.Core.Enums;
using IxveVio.Network.Packets;
using IxveVio.Network.World;
using LiteNetLib;

namespace IxveVio.Network.Servers;

/// <summary>
/// A connected voice client, as the server holds it.
/// </summary>
public sealed class IxveVioClient
{
    private readonly IxveVioServer _server;

    internal IxveVioClient(IxveVioServer server, LiteNetPeer peer, string name)
    {
        _server = server;
        Peer = peer;
        var properties = server.Properties;
        Positioning = properties.PositioningType;
        MinDistance = properties.DefaultMinDistance;
        MaxDistance = properties.DefaultMaxDistance;
        Entity = new IxveVioNetworkEntity
        {
            Id = ID,
            Name = name,
            WorldId = properties.Worlds.Count > 0 ? properties.Worlds[0].Id : 0
        };
    }

    internal LiteNetPeer Peer { get; }
    public Guid ID { get; } = Guid.NewGuid();
    public string Name => Entity.Name;
    public string Titles { get; set; } = string.Empty;
    public EPositioningType Positioning { get; set; }
    public float MinDistance { get; set; }
    public float MaxDistance { get; set; }
    public IxveVioNetworkEntity Entity { get; }

    /// <summary>
    /// The entity carries the client's position, rotation and world id.
    /// </summary>
    public IxveVioNetworkEntity Position => Entity;

    /// <summary>
    /// The server's mute flag; every client is told when it changes.
    /// </summary>
    public bool Muted
    {
        get => Entity.ServerMuted;
        set
        {
            Entity.ServerMuted = value;
            _server.ClientManager.BroadcastEntity(this);
        }
    }

    /// <summary>
    /// The server's deafen flag; every client is told when it changes.
    /// </summary>
    public bool Deafened
    {
        get => Entity.ServerDeafened;
        set
        {
            Entity.ServerDeafened = value;
            _server.ClientManager.BroadcastEntity(this);
        }
    }

    internal event Action<IxveVioClient>? PositionUpdated;

    public void SetMuted(bool muted) => Muted = muted;

    public void SetDeafened(bool deafened) => Deafened = deafened;

    public void Send(IxveVioPacket packet, DeliveryMethod deliveryMethod)
        => Peer.Send(packet.ToWriter(), deliveryMethod);

    public void Disconnect(EDisconnectReason reason, string message)
        => Peer.Disconnect(new DisconnectPacket { Reason = reason, Message = message }.ToWriter());

    /// <summary>
    /// Raises the position update after the position or world was written directly.
    /// </summary>
    public void InvokeInternalPositionUpdate() => PositionUpdated?.Invoke(this);

    /// <summary>
    /// Whether the listener hears this client: in reach and not deafened, this one not muted.
    /// </summary>
    internal bool IsHeardBy(IxveVioClient listener)
        => listener != this && !Entity.Muted && !Entity.ServerMuted && !listener.Entity.Deafened &&
           !listener.Entity.ServerDeafened && listener.Entity.CanReach(Entity, listener.MaxDistance);

    internal EntityStatePacket StateFor(IxveVioClient listener) => new()
    {
        Id = ID,
        Name = Name,
        Muted = Entity.Muted,
        Deafened = Entity.Deafened,
        ServerMuted = Entity.ServerMuted,
        ServerDeafened = Entity.ServerDeafened,
        Speaking = Entity.Speaking,
        Visible = listener == this || listener.Entity.CanReach(Entity, listener.MaxDistance),
        WorldId = Entity.WorldId,
        Position = Entity.Position,
        Rotation = Entity.Rotation
    };
}

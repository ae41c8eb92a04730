using System.Collections.Concurrent;
using IxveVio.Network.Packets;
using LiteNetLib;

namespace IxveVio.Network.Servers;

/// <summary>
/// The connected clients by id, and what is sent to all of them.
/// </summary>
public sealed class ClientManager
{
    public ConcurrentDictionary<Guid, IxveVioClient> Clients { get; } = new();

    public void BroadcastReliable(IxveVioPacket packet)
    {
        var writer = packet.ToWriter();
        foreach (var client in Clients.Values)
            client.Peer.Send(writer, DeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Tells every client (the entity's own client too) the entity's state as that client sees it.
    /// </summary>
    public void BroadcastEntity(IxveVioClient client)
    {
        foreach (var listener in Clients.Values)
            listener.Send(client.StateFor(listener), DeliveryMethod.ReliableOrdered);
    }

    internal void Add(IxveVioClient client)
    {
        Clients[client.ID] = client;
        client.PositionUpdated += OnPositionUpdated;
        OnPositionUpdated(client);
    }

    internal void Remove(IxveVioClient client)
    {
        if (!Clients.TryRemove(client.ID, out _)) return;
        client.PositionUpdated -= OnPositionUpdated;
        BroadcastReliable(new EntityRemovePacket { Id = client.ID });
    }

    /// <summary>
    /// A join or a move changes how the others see the client and how the client sees them.
    /// </summary>
    private void OnPositionUpdated(IxveVioClient client)
    {
        BroadcastEntity(client);
        foreach (var other in Clients.Values)
            if (other != client)
                client.Send(other.StateFor(client), DeliveryMethod.ReliableOrdered);
    }
}

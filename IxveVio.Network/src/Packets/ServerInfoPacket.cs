using IxveVio.Core;
using IxveVio.Core.Enums;
using LiteNetLib.Utils;

namespace IxveVio.Network.Packets;

/// <summary>
/// Asks a server for its info without joining (an unconnected message).
/// </summary>
public sealed class InfoRequestPacket : IxveVioPacket
{
    public override PacketType Type => PacketType.InfoRequest;
}

/// <summary>
/// The server's answer to an info request.
/// </summary>
public class ServerInfoPacket : IxveVioPacket
{
    public override PacketType Type => PacketType.InfoResponse;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public EPositioningType PositioningType { get; set; }
    public int ConnectedClients { get; set; }

    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(Name);
        writer.Put(Description);
        writer.Put(Version);
        writer.Put((byte)PositioningType);
        writer.Put(ConnectedClients);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Name = reader.GetString();
        Description = reader.GetString();
        Version = reader.GetString();
        PositioningType = (EPositioningType)reader.GetByte();
        ConnectedClients = reader.GetInt();
    }
}

/// <summary>
/// Sent to a client when it joins, and again when the server's info changes: the server's info,
/// the client's own entity id, its hearing distances and the channels it can join.
/// </summary>
public sealed class HandshakeResponsePacket : ServerInfoPacket
{
    public override PacketType Type => PacketType.HandshakeResponse;
    public Guid EntityId { get; set; }
    public float MinDistance { get; set; }
    public float MaxDistance { get; set; }
    public List<Channel> Channels { get; set; } = [];

    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        writer.Put(EntityId);
        writer.Put(MinDistance);
        writer.Put(MaxDistance);
        writer.Put(Channels.Count);
        foreach (var channel in Channels)
        {
            writer.Put(channel.Name);
            writer.Put(channel.Password ?? string.Empty);
        }
    }

    public override void Deserialize(NetDataReader reader)
    {
        base.Deserialize(reader);
        EntityId = reader.GetGuid();
        MinDistance = reader.GetFloat();
        MaxDistance = reader.GetFloat();
        var count = reader.GetInt();
        Channels = [];
        for (var i = 0; i < count; i++)
        {
            var name = reader.GetString();
            var password = reader.GetString();
            Channels.Add(new Channel(name, password.Length == 0 ? null : password));
        }
    }
}

/*
 * Holds the packets sent once a client is connecting or connected: login, entity state and
 * removal, the client's own state, voice frames, player info, the un-mute and un-deafen notices,
 * channel joins and disconnect reasons. No field names or tags go on the wire, so each packet's
 * layout is defined only by the order its Serialize writes and its Deserialize reads. The two
 * methods must therefore always change together. PositionSerialization adds the three-float
 * position encoding that entity state and player info share.
 */
using IxveVio.Core;
using IxveVio.Core.Enums;
using LiteNetLib.Utils;

namespace IxveVio.Network.Packets;

/// <summary>
/// The data of a connection request: the player's name.
/// </summary>
public sealed class LoginPacket : IxveVioPacket
{
    /// <summary>
    /// ServerManager rejects the connection request when this name is empty.
    /// </summary>
    public override PacketType Type => PacketType.Login;
    public string Name { get; set; } = string.Empty;

    public override void Serialize(NetDataWriter writer) => writer.Put(Name);
    public override void Deserialize(NetDataReader reader) => Name = reader.GetString();
}

/// <summary>
/// An entity as one client sees it. Visible is worked out by the server for that client.
/// </summary>
public sealed class EntityStatePacket : IxveVioPacket
{
    public override PacketType Type => PacketType.EntityState;
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Muted { get; set; }
    public bool Deafened { get; set; }
    public bool ServerMuted { get; set; }
    public bool ServerDeafened { get; set; }
    public bool Speaking { get; set; }
    public bool Visible { get; set; }
    public uint WorldId { get; set; }
    public Position3D Position { get; set; }
    public float Rotation { get; set; }

    /// <summary>
    /// The layout is a Guid, a string, six bools, a uint, three position floats and the rotation
    /// float. Deserialize reads them back in exactly this order, so a new field must go at the same
    /// spot in both methods.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(Id);
        writer.Put(Name);
        writer.Put(Muted);
        writer.Put(Deafened);
        writer.Put(ServerMuted);
        writer.Put(ServerDeafened);
        writer.Put(Speaking);
        writer.Put(Visible);
        writer.Put(WorldId);
        writer.PutPosition(Position);
        writer.Put(Rotation);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Id = reader.GetGuid();
        Name = reader.GetString();
        Muted = reader.GetBool();
        Deafened = reader.GetBool();
        ServerMuted = reader.GetBool();
        ServerDeafened = reader.GetBool();
        Speaking = reader.GetBool();
        Visible = reader.GetBool();
        WorldId = reader.GetUInt();
        Position = reader.GetPosition();
        Rotation = reader.GetFloat();
    }
}

/// <summary>
/// Carries only the entity id; ClientManager broadcasts it to the remaining clients when one
/// leaves.
/// </summary>
public sealed class EntityRemovePacket : IxveVioPacket
{
    public override PacketType Type => PacketType.EntityRemove;
    public Guid Id { get; set; }

    public override void Serialize(NetDataWriter writer) => writer.Put(Id);
    public override void Deserialize(NetDataReader reader) => Id = reader.GetGuid();
}

/// <summary>
/// A client's own mute, deafen and speaking state, sent to the server when one changes.
/// </summary>
public sealed class PlayerStatePacket : IxveVioPacket
{
    public override PacketType Type => PacketType.PlayerState;
    public bool Muted { get; set; }
    public bool Deafened { get; set; }
    public bool Speaking { get; set; }

    /// <summary>
    /// The server copies these three values into the client's own Muted, Deafened and Speaking
    /// flags and leaves its server flags alone.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(Muted);
        writer.Put(Deafened);
        writer.Put(Speaking);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Muted = reader.GetBool();
        Deafened = reader.GetBool();
        Speaking = reader.GetBool();
    }
}

/// <summary>
/// One Opus frame of a speaker; the server fills in the sender when it passes it on.
/// </summary>
public sealed class VoicePacket : IxveVioPacket
{
    public override PacketType Type => PacketType.Voice;
    public Guid SenderId { get; set; }
    public byte[] Data { get; set; } = [];

    /// <summary>
    /// The length prefix tells the reader where the frame ends; an empty array writes just the
    /// length.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(SenderId);
        writer.PutBytesWithLength(Data);
    }

    public override void Deserialize(NetDataReader reader)
    {
        SenderId = reader.GetGuid();
        Data = reader.GetBytesWithLength();
    }
}

/// <summary>
/// The server's view of a client, sent to that client: its title, server flags and placement.
/// </summary>
public sealed class PlayerInfoPacket : IxveVioPacket
{
    public override PacketType Type => PacketType.PlayerInfo;
    public string Titles { get; set; } = string.Empty;
    public bool Muted { get; set; }
    public bool Deafened { get; set; }
    public EPositioningType PositioningType { get; set; }
    public float MaxDistance { get; set; }
    public float MinDistance { get; set; }
    public Position3D Position { get; set; }
    public float Rotation { get; set; }

    /// <summary>
    /// MaxDistance is written before MinDistance, the reverse of the property order and of
    /// HandshakeResponsePacket. Deserialize mirrors that order, so the two must stay in step.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(Titles);
        writer.Put(Muted);
        writer.Put(Deafened);
        writer.Put((byte)PositioningType);
        writer.Put(MaxDistance);
        writer.Put(MinDistance);
        writer.PutPosition(Position);
        writer.Put(Rotation);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Titles = reader.GetString();
        Muted = reader.GetBool();
        Deafened = reader.GetBool();
        PositioningType = (EPositioningType)reader.GetByte();
        MaxDistance = reader.GetFloat();
        MinDistance = reader.GetFloat();
        Position = reader.GetPosition();
        Rotation = reader.GetFloat();
    }
}

/// <summary>
/// Tells a client that the server no longer mutes it.
/// </summary>
public sealed class InvokePlayerUnMutePacket : IxveVioPacket
{
    public override PacketType Type => PacketType.InvokePlayerUnMute;
}

/// <summary>
/// Tells a client that the server no longer deafens (nor mutes) it.
/// </summary>
public sealed class InvokePlayerUnDeafenPacket : IxveVioPacket
{
    public override PacketType Type => PacketType.InvokePlayerUnDeafen;
}

/// <summary>
/// Password always goes out as a string, empty when none is given. TryJoin compares it only when
/// the world has a non-blank password.
/// </summary>
public sealed class JoinChannelPacket : IxveVioPacket
{
    public override PacketType Type => PacketType.JoinChannel;
    public string Name { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;

    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(Name);
        writer.Put(Password);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Name = reader.GetString();
        Password = reader.GetString();
    }
}

/// <summary>
/// Echoes the requested name together with the result of TryJoin.
/// </summary>
public sealed class JoinChannelResponsePacket : IxveVioPacket
{
    public override PacketType Type => PacketType.JoinChannelResponse;
    public string Name { get; set; } = string.Empty;
    public bool Success { get; set; }

    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(Name);
        writer.Put(Success);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Name = reader.GetString();
        Success = reader.GetBool();
    }
}

/// <summary>
/// Why the server ends a connection; sent as the disconnect's data.
/// </summary>
public sealed class DisconnectPacket : IxveVioPacket
{
    public override PacketType Type => PacketType.Disconnect;
    public EDisconnectReason Reason { get; set; }
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// IxveVioClient.Disconnect turns this packet into a writer through ToWriter, so the disconnect
    /// data starts with the type byte like any other packet.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Reason);
        writer.Put(Message);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Reason = (EDisconnectReason)reader.GetByte();
        Message = reader.GetString();
    }
}

/// <summary>
/// A position is written as X, Y and Z floats with no type byte of its own.
/// </summary>
internal static class PositionSerialization
{
    public static void PutPosition(this NetDataWriter writer, Position3D position)
    {
        writer.Put(position.X);
        writer.Put(position.Y);
        writer.Put(position.Z);
    }

    /// <summary>
    /// C# evaluates constructor arguments left to right, so the three reads take X, Y and Z in the
    /// order PutPosition wrote them.
    /// </summary>
    public static Position3D GetPosition(this NetDataReader reader)
        => new(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
}

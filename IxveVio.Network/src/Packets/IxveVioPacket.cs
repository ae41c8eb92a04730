/*
 * Defines the framing every message shares: one leading byte names the packet type, and each
 * subclass writes and reads its own fields after it. ToWriter builds that framing for sending.
 * Read reverses it by mapping the first byte to a new empty packet of the matching class and
 * letting that packet deserialize the rest. The sender and the receiver must agree on the enum's
 * numbering for this to work.
 */
using LiteNetLib.Utils;

namespace IxveVio.Network.Packets;

/// <summary>
/// Values follow declaration order from 0, so InfoRequest is 0 and Voice is 14; inserting or
/// reordering a member changes the byte that the other side decodes.
/// </summary>
public enum PacketType : byte
{
    InfoRequest,
    InfoResponse,
    Login,
    HandshakeResponse,
    EntityState,
    EntityRemove,
    PlayerState,
    PlayerInfo,
    InvokePlayerUnMute,
    InvokePlayerUnDeafen,
    JoinChannel,
    JoinChannelResponse,
    Disconnect,
    GenericCallback,
    Voice
}

/// <summary>
/// A message of the protocol: one type byte, then the packet's own fields.
/// </summary>
public abstract class IxveVioPacket : INetSerializable
{
    public abstract PacketType Type { get; }

    public virtual void Serialize(NetDataWriter writer)
    {
    }

    public virtual void Deserialize(NetDataReader reader)
    {
    }

    /// <summary>
    /// A new writer is built on each call, with the type byte first so that Read can pick the class
    /// before any field is read.
    /// </summary>
    public NetDataWriter ToWriter()
    {
        var writer = new NetDataWriter();
        writer.Put((byte)Type);
        Serialize(writer);
        return writer;
    }

    /// <summary>
    /// Reads one packet; null when the data is empty, of an unknown type or cut short.
    /// </summary>
    public static IxveVioPacket? Read(NetDataReader reader)
    {
        // An empty buffer returns null here, before any packet is created.
        if (!reader.TryGetByte(out var type)) return null;
        // A byte with no case, such as 15 or 255, gives null, and the null-conditional call below
        // then skips deserializing.
        IxveVioPacket? packet = (PacketType)type switch
        {
            PacketType.InfoRequest => new InfoRequestPacket(),
            PacketType.InfoResponse => new ServerInfoPacket(),
            PacketType.Login => new LoginPacket(),
            PacketType.HandshakeResponse => new HandshakeResponsePacket(),
            PacketType.EntityState => new EntityStatePacket(),
            PacketType.EntityRemove => new EntityRemovePacket(),
            PacketType.PlayerState => new PlayerStatePacket(),
            PacketType.PlayerInfo => new PlayerInfoPacket(),
            PacketType.InvokePlayerUnMute => new InvokePlayerUnMutePacket(),
            PacketType.InvokePlayerUnDeafen => new InvokePlayerUnDeafenPacket(),
            PacketType.JoinChannel => new JoinChannelPacket(),
            PacketType.JoinChannelResponse => new JoinChannelResponsePacket(),
            PacketType.Disconnect => new DisconnectPacket(),
            PacketType.GenericCallback => new GenericCallbackMessage(),
            PacketType.Voice => new VoicePacket(),
            _ => null
        };
        // A message that ends early or holds a malformed field surfaces as one of the two caught
        // exceptions, and either one becomes null rather than a half-filled packet.
        try
        {
            packet?.Deserialize(reader);
            return packet;
        }
        catch (IndexOutOfRangeException)
        {
            return null;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}

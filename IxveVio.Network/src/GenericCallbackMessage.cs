using IxveVio.Network.Packets;
using LiteNetLib.Utils;

namespace IxveVio.Network;

public enum ECallbackMessageEvent : byte
{
    /// <summary>
    /// The server's name or description changed: read the server info again.
    /// </summary>
    UpdateServerInfo
}

/// <summary>
/// A server-wide notice with no data of its own.
/// </summary>
public sealed class GenericCallbackMessage : IxveVioPacket
{
    public GenericCallbackMessage()
    {
    }

    public GenericCallbackMessage(ECallbackMessageEvent @event) => Event = @event;

    public override PacketType Type => PacketType.GenericCallback;
    public ECallbackMessageEvent Event { get; private set; }

    public override void Serialize(NetDataWriter writer) => writer.Put((byte)Event);
    public override void Deserialize(NetDataReader reader) => Event = (ECallbackMessageEvent)reader.GetByte();
}

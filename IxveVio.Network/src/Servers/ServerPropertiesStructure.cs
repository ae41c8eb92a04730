using IxveVio.Core.Enums;

namespace IxveVio.Network.Servers;

/// <summary>
/// The server's settings, as ServerProperties.json holds them.
/// </summary>
public sealed class ServerPropertiesStructure
{
    public string Name { get; set; } = "IxveVio Server";
    public string Description { get; set; } = "A voice chat server.";
    public string BindAddress { get; set; } = "0.0.0.0";
    public int Port { get; set; } = 9050;
    public EPositioningType PositioningType { get; set; } = EPositioningType.Server;
    public float DefaultMinDistance { get; set; } = 1.5f;
    public float DefaultMaxDistance { get; set; } = 30f;
    public List<WorldStructure> Worlds { get; set; } = [new() { Id = 0, Name = "Lobby" }];
}

/// <summary>
/// One of the server's worlds, which clients can also join as a channel.
/// </summary>
public sealed class WorldStructure
{
    public uint Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Password { get; set; }
}

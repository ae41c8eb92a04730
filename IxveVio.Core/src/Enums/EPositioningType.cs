namespace IxveVio.Core.Enums;

/// <summary>
/// Who sets the entities' positions: the server (commands, a game) or each client.
/// </summary>
public enum EPositioningType : byte
{
    Server,
    Client
}

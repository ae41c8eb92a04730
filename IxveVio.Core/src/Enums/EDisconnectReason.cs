/*
 * The reasons a client's connection to a server ended, one byte each.
 */
namespace IxveVio.Core.Enums;

public enum EDisconnectReason : byte
{
    ConnectionLost,
    Left,
    Kicked,
    ServerStopped,
    Rejected,
    Unreachable
}

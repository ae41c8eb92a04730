using IxveVio.Core.Enums;

namespace IxveVio.Core.Network;

/// <summary>
/// Types that describe a client's connection to a server.
/// </summary>
public static class Context
{
    public sealed class DisconnectedEventArgs(EDisconnectReason reason, string? message) : EventArgs
    {
        public EDisconnectReason Reason { get; } = reason;

        /// <summary>
        /// The server's own words, such as a kick's reason.
        /// </summary>
        public string? Message { get; } = message;
    }
}

namespace IxveVio.Core;

/// <summary>
/// A channel a client can join: one of the server's worlds. A null or blank password means the
/// channel is open.
/// </summary>
public record Channel(string Name, string? Password = null);

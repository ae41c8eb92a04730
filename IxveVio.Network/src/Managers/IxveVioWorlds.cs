using IxveVio.Core;
using IxveVio.Network.Servers;

namespace IxveVio.Network.Managers;

/// <summary>
/// The server's worlds, which clients can also join as channels.
/// </summary>
public sealed class IxveVioWorlds(IReadOnlyList<WorldStructure> worlds)
{
    public IReadOnlyList<WorldStructure> Worlds => worlds;

    /// <summary>
    /// The worlds as channels for the clients: a set password is sent only as the mark "*", and
    /// the server checks the real one.
    /// </summary>
    public List<Channel> Channels
        => worlds.Select(w => new Channel(w.Name, string.IsNullOrWhiteSpace(w.Password) ? null : "*")).ToList();

    /// <summary>
    /// Moves the client into the named world when the password fits (or none is set).
    /// </summary>
    public bool TryJoin(IxveVioClient client, string name, string? password)
    {
        var world = worlds.FirstOrDefault(w => w.Name == name);
        if (world is null || (!string.IsNullOrWhiteSpace(world.Password) && world.Password != password))
            return false;
        client.Position.WorldId = world.Id;
        client.InvokeInternalPositionUpdate();
        return true;
    }
}

namespace IxveVio.Network.Servers;

/// <summary>
/// The connected players, as the commands that look them up by name see them.
/// </summary>
public sealed class IxveVioPlayers(ClientManager clientManager)
{
    public IEnumerable<IxveVioClient> Clients => clientManager.Clients.Values;
}

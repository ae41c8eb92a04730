/*
 * Adds two plain settable boolean flags, ServerMuted and ServerDeafened, to the core world entity.
 */
namespace IxveVio.Network.World;

public class IxveVioNetworkEntity : Core.World.IxveVioEntity
{
    public bool ServerMuted
    {
        get;
        set;
    }

    public bool ServerDeafened
    {
        get;
        set;
    }
}

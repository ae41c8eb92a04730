namespace IxveVio.Core.World;

/// <summary>
/// A speaker in a world: who it is, its own mute and deafen state and where it stands.
/// </summary>
public class IxveVioEntity
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Muted { get; set; }
    public bool Deafened { get; set; }
    public bool Speaking { get; set; }

    /// <summary>
    /// Whether the local listener can see this entity (same world, within the max distance).
    /// </summary>
    public bool Visible { get; set; }

    public uint WorldId { get; set; }
    public Position3D Position { get; set; }
    public float Rotation { get; set; }
    public List<Position3D> ThirdPersonEmitters { get; } = [];

    /// <summary>
    /// Another entity is in reach when it is in the same world and within maxDistance.
    /// </summary>
    public bool CanReach(IxveVioEntity other, float maxDistance)
        => WorldId == other.WorldId && Position.DistanceTo(other.Position) <= maxDistance;
}

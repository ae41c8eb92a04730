namespace IxveVio.Core;

/// <summary>
/// A point in a world, in the game's units.
/// </summary>
public readonly record struct Position3D(float X, float Y, float Z)
{
    public float DistanceTo(Position3D other)
    {
        float dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
        return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
    }
}

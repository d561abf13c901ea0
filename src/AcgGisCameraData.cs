using Unity.Mathematics;

/// <summary>
/// One camera pose of a computed path, in universe space.
/// </summary>
public struct AcgGisCameraData
{
    public double3 Position { get; }
    public quaternion Rotation { get; }

    public AcgGisCameraData(double3 position, quaternion rotation)
    {
        Position = position;
        Rotation = rotation;
    }
}

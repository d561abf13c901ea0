/// <summary>
/// Height of the camera above a followed track, in metres.
/// </summary>
public static class CameraSettings
{
    public static float HeightOffset { get; } = 3000f;
}

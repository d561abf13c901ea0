/// <summary>
/// Flight time and height read from a marker label; 0 means the default.
/// </summary>
public struct MarkerData
{
    public float Time { get; }
    public float Height { get; }

    public MarkerData(float time, float height)
    {
        Time = time;
        Height = height;
    }
}

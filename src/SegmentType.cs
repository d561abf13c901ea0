/// <summary>
/// Shape of the camera path from a key to the next one.
/// </summary>
public enum SegmentType
{
    Short,
    Long
}

/// <summary>
/// Travel mode of a route search; Provider maps it to a route profile.
/// </summary>
public enum ModeType
{
    Walking,
    Cycling,
    Driving
}

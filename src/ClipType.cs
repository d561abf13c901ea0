/// <summary>
/// The three kinds of clip, each computing its camera path differently.
/// </summary>
public enum ClipType
{
    CirclingAround,
    PointToPoint,
    TrackFollowing
}

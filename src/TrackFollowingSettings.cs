using UnityEngine;

/// <summary>
/// Timing of the track-following flight, in seconds, and its side offset in degrees.
/// </summary>
[CreateAssetMenu(fileName = "TrackFollowingSettings", menuName = "ProcessingSettings/TrackFollowing")]
public class TrackFollowingSettings : ScriptableObject
{
    public float ClipTime = 30;
    public float SectionWaitTime = 2;
    public float SideFlyOffset = 0;
}

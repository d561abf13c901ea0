/*
 * Editable asset holding point-to-point defaults for clip time, altitude, fly time, delay and
 * height, created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PointToPointSettings", menuName = "ProcessingSettings/PointToPoint")]
public class PointToPointSettings : ScriptableObject
{
    public int ClipTime = 10;
    public int Altitude = 30000;
    public float DefaultFlyTime = 6;
    public float DefaulDelay = 1.5f;
    public float DefaultHeight = 25000;
}

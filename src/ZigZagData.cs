using UnityEngine;

/// <summary>
/// A point of a zigzag camera way with its running time, turn angle and roll angles.
/// </summary>
public struct ZigZagData
{
    public Vector3 Position;
    public Quaternion Rotation;
    public float Time;
    public float Alpha1;
    public float Alpha0;
    public float AngleXZ;
    public bool IsNextTurnSame;

    public ZigZagData(Vector3 position, Quaternion rotation, float time, float alpha1, float alpha0, float angleXZ, bool isNextTurnSame)
    {
        Position = position;
        Rotation = rotation;
        Time = time;
        Alpha1 = alpha1;
        Alpha0 = alpha0;
        AngleXZ = angleXZ;
        IsNextTurnSame = isNextTurnSame;
    }
}

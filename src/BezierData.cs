using UnityEngine;

/// <summary>
/// An anchor of a curve path: the time of its segment, its position and its roll angles.
/// </summary>
public struct BezierData
{
    public float Time { get; }
    public Vector3 Position { get; }
    public float Alpha1 { get; }
    public Quaternion Rotation { get; }
    public float Alpha0 { get; }

    public BezierData(float time, Vector3 position, float alpha1, Quaternion rotation, float alpha0)
    {
        Time = time;
        Position = position;
        Alpha1 = alpha1;
        Rotation = rotation;
        Alpha0 = alpha0;
    }
}

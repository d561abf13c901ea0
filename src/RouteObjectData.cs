using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A route piece between two markers with its static line and the line drawn as the point moves.
/// </summary>
public class RouteObjectData
{
    public List<Vector3> Positions { get; set; }
    public LineRenderer BaseLineRenderer { get; set; }
    public LineRenderer AnimationLineRenderer { get; set; }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates line objects under itself from a line prefab (LineRenderer, SceneTrack, TrackInfo).
/// </summary>
public class LineCreator : MonoBehaviour
{
    [SerializeField] private LineRenderer _linePrefab;

    /// <summary>
    /// A new line with the given positions, if any; a line that is not visible keeps its renderer
    /// off until it is switched on.
    /// </summary>
    public LineRenderer CreateLine(bool isVisible, bool useWorldSpace, List<Vector3> positions = null)
    {
        LineRenderer line = Instantiate(_linePrefab, transform);
        line.enabled = isVisible;
        line.useWorldSpace = useWorldSpace;
        if (positions != null)
        {
            line.positionCount = positions.Count;
            line.SetPositions(positions.ToArray());
        }
        return line;
    }
}

using System;
using UnityEngine;

/// <summary>
/// Version editor of point-to-point clips; it has no inputs.
/// </summary>
public class PointToPointView : MonoBehaviour, IVersionView
{
    public event Action OnEdited;
}

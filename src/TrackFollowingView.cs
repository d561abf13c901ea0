using System;
using UnityEngine;

/// <summary>
/// Version editor of track-following clips; it has no inputs.
/// </summary>
public class TrackFollowingView : MonoBehaviour, IVersionView
{
    public event Action OnEdited;
}

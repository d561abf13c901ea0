using UnityEngine;

/// <summary>
/// Settings of circling-around clips; their values are edited per version in CirclingAroundView.
/// </summary>
[CreateAssetMenu(fileName = "CirclingAroundSettings", menuName = "ProcessingSettings/CirclingAround")]
public class CirclingAroundSettings : ScriptableObject
{
}

/*
 * Serializable holder that groups the three processing settings assets so they can be assigned
 * together.
 */
using System;
using UnityEngine;

[Serializable]
public class ProcessingSettingsContainer
{
    public CirclingAroundSettings CirclingSettings;
    public TrackFollowingSettings TrackSettings;
    public PointToPointSettings PointToPointSettings;
}

using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

/// <summary>
/// Height of the main camera above the terrain, which lies at height 0.
/// </summary>
public static class RayController
{
    public static float Height => (float)Camera.main.GetComponent<ArcGISLocationComponent>().Position.Z;
}

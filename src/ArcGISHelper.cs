using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.View;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Conversions between geographic points, universe positions (double3) and engine positions
/// (Vector3) through the scene's map view.
/// </summary>
public static class ArcGISHelper
{
    private static ArcGISView View => ArcGISMapComponent.Instance.View;

    public static double3 ConvertGeographicToWorld(ArcGISPoint point) => View.GeographicToWorld(point);

    public static List<double3> ConvertGeographicToWorld(List<LatLng> coordinates) =>
        coordinates.Select(c => View.GeographicToWorld(new ArcGISPoint(c.Longitude, c.Latitude, c.Altitude ?? 0, ArcGISSpatialReference.WGS84()))).ToList();

    public static Vector3 ConvertingDouble3ToVector3(double3 position) => (float3)position;

    public static List<Vector3> ConvertingDouble3ToVector3(List<double3> positions) => positions.Select(p => (Vector3)(float3)p).ToList();

    public static double3 ConvertingVector3ToDouble3(Vector3 position) => (float3)position;

    public static List<double3> ConvertingVector3ToDouble3(List<Vector3> positions) => positions.Select(p => (double3)(float3)p).ToList();

    /// <summary>
    /// Unit vector of the local up at a universe position.
    /// </summary>
    private static double3 GetUp(double3 position) => View.GetENUReference(position).c1.xyz;

    /// <summary>
    /// Raises a position by a height along its local up.
    /// </summary>
    public static Vector3 ConvertWithHeightAdjustment(Vector3 position, float height)
    {
        double3 world = ConvertingVector3ToDouble3(position);
        return ConvertingDouble3ToVector3(world + GetUp(world) * height);
    }

    /// <summary>
    /// The position at the given altitude from which the camera, keeping its rotation to the local
    /// frame as flights do, looks at the target; a camera looking nearly level or upwards looks
    /// straight down instead.
    /// </summary>
    public static double3 ComputeCameraPositionAtFixedAltitudeLookingAtTarget(double3 target, HPTransform camera, double altitude)
    {
        double3 up = GetUp(target);
        quaternion local = math.mul(math.inverse(View.GetENUReference(camera.UniversePosition).GetRotation()), camera.UniverseRotation);
        double3 forward = math.mul(math.mul(View.GetENUReference(target).GetRotation(), local), math.forward());
        double descent = -math.dot(forward, up);
        if (descent < 0.1)
        {
            forward = -up;
            descent = 1;
        }
        return target - forward * ((altitude - View.WorldToGeographic(target).Z) / descent);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Places the map camera through its location component.
/// </summary>
public class MapUpdater : MonoBehaviour
{
    private const double MetresPerDegree = 111320;
    private const double MinAltitude = 1000;

    public ArcGISLocationComponent mapLocationComponent;

    /// <summary>
    /// Puts the camera above the centre of the points, looking straight down with north up, at an
    /// altitude equal to their extent enlarged by the padding in percent.
    /// </summary>
    public Task SetMapToCenterByGeoPositions(List<LatLng> positions, float padding)
    {
        if (positions.Count == 0)
            return Task.CompletedTask;

        double minLat = positions.Min(p => p.Latitude), maxLat = positions.Max(p => p.Latitude);
        double minLon = positions.Min(p => p.Longitude), maxLon = positions.Max(p => p.Longitude);
        double lat = (minLat + maxLat) / 2, lon = (minLon + maxLon) / 2;
        double extent = Math.Max(maxLat - minLat, (maxLon - minLon) * Math.Cos(lat * Math.PI / 180)) * MetresPerDegree;
        mapLocationComponent.Position = new ArcGISPoint(lon, lat, Math.Max(extent * (1 + padding / 100), MinAltitude), ArcGISSpatialReference.WGS84());

        HPTransform camera = mapLocationComponent.GetComponent<HPTransform>();
        quaternion enu = ArcGISMapComponent.Instance.View.GetENUReference(camera.UniversePosition).GetRotation();
        camera.UniverseRotation = math.mul(enu, quaternion.AxisAngle(math.right(), math.radians(90f)));
        return Task.CompletedTask;
    }

    public List<double3> ConvertingVector3ToDouble3(List<Vector3> positions) => ArcGISHelper.ConvertingVector3ToDouble3(positions);
}

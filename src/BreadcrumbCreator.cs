using System.Collections.Generic;
using System.Linq;
using Esri.GameEngine.Geometry;
using UnityEngine;

/// <summary>
/// Turns geographic points into engine positions.
/// </summary>
public class BreadcrumbCreator : MonoBehaviour
{
    /// <summary>
    /// World positions of the points, raised by the height offset above their own altitude.
    /// </summary>
    public List<Vector3> CreateBreadcrumbsByGeo(List<LatLng> geoPoints, float heightOffset) =>
        geoPoints.Select(p => ArcGISHelper.ConvertingDouble3ToVector3(ArcGISHelper.ConvertGeographicToWorld(
            new ArcGISPoint(p.Longitude, p.Latitude, (p.Altitude ?? 0) + heightOffset, ArcGISSpatialReference.WGS84())))).ToList();
}

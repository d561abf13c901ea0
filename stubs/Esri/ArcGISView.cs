// Stand-in for the ArcGIS Maps SDK view: WGS84 geographic <-> Earth-centred universe positions (ECEF as x, z, y: Unity's left-handed Y-up).
using System;
using Esri.GameEngine.Elevation;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.MapView;
using Unity.Mathematics;

namespace Esri.GameEngine.View
{
    public class ArcGISView
    {
        private const double A = 6378137, F = 1 / 298.257223563, E2 = F * (2 - F);

        public ArcGISDrawStatusChangedEvent DrawStatusChanged { get; set; }
        public ArcGISElevationProvider ElevationProvider { get; } = new ArcGISElevationProvider();

        /// <summary>Longitude X and latitude Y in degrees, Z metres above the ellipsoid.</summary>
        public double3 GeographicToWorld(ArcGISPoint point)
        {
            // The point's spatial reference is ignored and X, Y are read as WGS84 degrees, whereas
            // the ArcGIS Maps SDK converts the point from its own spatial reference.
            double lon = point.X * Math.PI / 180, lat = point.Y * Math.PI / 180;
            double n = A / Math.Sqrt(1 - E2 * Math.Sin(lat) * Math.Sin(lat));
            double r = (n + point.Z) * Math.Cos(lat);
            return new double3(r * Math.Cos(lon), (n * (1 - E2) + point.Z) * Math.Sin(lat), r * Math.Sin(lon));
        }

        public ArcGISPoint WorldToGeographic(double3 position)
        {
            double p = Math.Sqrt(position.x * position.x + position.z * position.z), z = position.y;
            double lat = Math.Atan2(z, p * (1 - E2)), n = A;
            for (int i = 0; i < 10; i++)
            {
                n = A / Math.Sqrt(1 - E2 * Math.Sin(lat) * Math.Sin(lat));
                lat = Math.Atan2(z + E2 * n * Math.Sin(lat), p);
            }
            double h = p * Math.Cos(lat) + z * Math.Sin(lat) - A * A / n;
            return new ArcGISPoint(Math.Atan2(position.z, position.x) * 180 / Math.PI, lat * 180 / Math.PI, h, ArcGISSpatialReference.WGS84());
        }

        /// <summary>Columns east, up, north (geodetic) and the position itself.</summary>
        public double4x4 GetENUReference(double3 universePosition)
        {
            ArcGISPoint g = WorldToGeographic(universePosition);
            double lon = g.X * Math.PI / 180, lat = g.Y * Math.PI / 180;
            double sl = Math.Sin(lon), cl = Math.Cos(lon), sp = Math.Sin(lat), cp = Math.Cos(lat);
            return new double4x4(new double4(-sl, 0, cl, 0), new double4(cp * cl, sp, cp * sl, 0),
                new double4(-sp * cl, cp, -sp * sl, 0), new double4(universePosition, 1));
        }
    }
}

// Stand-in for the ArcGIS Maps SDK geometry types (points and spatial references).
namespace Esri.GameEngine.Geometry
{
    public class ArcGISSpatialReference
    {
        public ArcGISSpatialReference(int wkid) { WKID = wkid; }
        public int WKID { get; }
        public static ArcGISSpatialReference WGS84() => new ArcGISSpatialReference(4326);
    }

    /// <summary>X longitude, Y latitude (degrees), Z height in metres.</summary>
    public class ArcGISPoint
    {
        public ArcGISPoint(double x, double y, double z, ArcGISSpatialReference spatialReference = null)
        {
            X = x;
            Y = y;
            Z = z;
            SpatialReference = spatialReference;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public ArcGISSpatialReference SpatialReference { get; }
    }
}

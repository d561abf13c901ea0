/// <summary>
/// A geographic point in degrees, with an optional altitude in metres.
/// </summary>
public class LatLng
{
    public LatLng(double latitude, double longitude, double? altitude = null)
    {
        Latitude = latitude;
        Longitude = longitude;
        Altitude = altitude;
    }

    public double Latitude { get; }
    public double Longitude { get; }
    public double? Altitude { get; }
}

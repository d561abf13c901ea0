/// <summary>
/// Whether a route follows the ground or is a flight path.
/// </summary>
public enum RouteType
{
    Ground,
    Air
}

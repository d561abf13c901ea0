/// <summary>
/// What to take from a KML file.
/// </summary>
public enum KMLDataMode
{
    None,
    Placemarks,
    Routes,
    All
}

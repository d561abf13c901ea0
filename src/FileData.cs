using System.Collections.Generic;

/// <summary>
/// Routes and placemarks read from one file or one route search.
/// </summary>
public class FileData
{
    public FileData(string fileName, string path, List<RouteData> routesData, List<PlacemarkTable> placemarksTable)
    {
        FileName = fileName;
        Path = path;
        RoutesData = routesData;
        PlacemarksTable = placemarksTable;
    }

    public string FileName { get; }
    public string Path { get; }
    public List<RouteData> RoutesData { get; }
    public List<PlacemarkTable> PlacemarksTable { get; }
}

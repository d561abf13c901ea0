/*
 * Builds RouteData from a KML document: first every gx:Track, from its gx:coord entries, then
 * every kml:LineString, from its coordinates text. Every route is labelled with the file name
 * without its extension. Each gets its total length and start-to-end distance from WayDiagnostics.
 * An element that yields no points adds nothing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;

public static class RouteParser
{
    public static List<RouteData> ParseRoutes(XmlDocument doc, XmlNamespaceManager nsmgr, string fileName)
    {
        List<RouteData> routes = new List<RouteData>();

        // Парсинг gx:Track
        XmlNodeList trackNodes = doc.SelectNodes("//gx:Track", nsmgr);
        foreach (XmlNode trackNode in trackNodes)
        {
            string label = Path.GetFileNameWithoutExtension(fileName);
            
            XmlNode altModeNode = trackNode.SelectSingleNode("kml:altitudeMode", nsmgr);

            // Only an altitudeMode of "absolute", trimmed and in any letter case, makes a track
            // Air. Any other value, or none, leaves it Ground.
            RouteType routeType = RouteType.Ground;
            if (altModeNode != null)
            {
                string altMode = altModeNode.InnerText.Trim().ToLowerInvariant();
                if (altMode == "absolute")
                    routeType = RouteType.Air;
            }

            XmlNodeList coordNodes = trackNode.SelectNodes("gx:coord", nsmgr);
            List<LatLng> points = new List<LatLng>();

            foreach (XmlNode coordNode in coordNodes)
            {
                // Each gx:coord holds "lon lat alt" separated by spaces. Entries with fewer than
                // three parts are skipped, and a part that is not a number throws out of
                // ParseRoutes.
                string[] coords = coordNode.InnerText.Trim().Split(' ');
                if (coords.Length >= 3)
                {
                    double lon = double.Parse(coords[0], CultureInfo.InvariantCulture);
                    double lat = double.Parse(coords[1], CultureInfo.InvariantCulture);
                    double alt = double.Parse(coords[2], CultureInfo.InvariantCulture);
                    points.Add(new LatLng(lat, lon, alt));
                }
            }

            if (points.Count > 0)
            {
                float totalWayLenght = WayDiagnostics.GetTotalWayLenght(points);
                float distance = WayDiagnostics.GetDistanceFromStartToEnd(points);
                routes.Add(new RouteData(label, routeType, points, totalWayLenght, distance));
            }
        }

        // Парсинг kml:LineString
        XmlNodeList lineStringNodes = doc.SelectNodes("//kml:LineString", nsmgr);
        foreach (XmlNode lineStringNode in lineStringNodes)
        {
            string label = Path.GetFileNameWithoutExtension(fileName);
            
            // A LineString without a coordinates child is skipped.
            XmlNode coordNode = lineStringNode.SelectSingleNode("kml:coordinates", nsmgr);
            if (coordNode != null)
            {
                // Tuples are separated by spaces and line breaks, and each tuple is split on
                // commas. For example, "10.1,20.2,5 10.3,20.4" gives (lat 20.2, lon 10.1, alt 5)
                // and (lat 20.4, lon 10.3, alt 0).
                string[] coordList = coordNode.InnerText.Trim().Split(new[] { ' ', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
                List<LatLng> points = new List<LatLng>();

                foreach (string line in coordList)
                {
                    string[] parts = line.Split(',');
                    if (parts.Length >= 2)
                    {
                        double lon = double.Parse(parts[0], CultureInfo.InvariantCulture);
                        double lat = double.Parse(parts[1], CultureInfo.InvariantCulture);
                        // Altitude is read only when a tuple has exactly three parts; otherwise it
                        // is 0.
                        double alt = parts.Length == 3 ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 0.0;
                        points.Add(new LatLng(lat, lon, alt));
                    }
                }

                if (points.Count > 0)
                {
                    float totalWayLenght = WayDiagnostics.GetTotalWayLenght(points);
                    float distance = WayDiagnostics.GetDistanceFromStartToEnd(points);
                    // LineStrings are always marked Ground, whatever their altitude values.
                    routes.Add(new RouteData(label, RouteType.Ground, points, totalWayLenght, distance));
                }
            }
        }

        return routes;
    }
}

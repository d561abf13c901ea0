/*
 * Reads every trk and rte element of a GPX document into RouteData, each marked as a ground route
 * with its total length and start-to-end distance. Tracks are read first, with all their trkseg
 * segments flattened into one coordinate list; routes follow, read from their rtept points. A
 * point that fails to parse is logged and skipped, and an element with no valid points adds no
 * route. The result therefore lists tracks in document order, then routes in document order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public static class GPXRouteParser
{
    public static List<RouteData> ParseRoutes(XmlDocument doc) //Парсинг треков
    {
        List<RouteData> routes = new List<RouteData>();

        XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
        // The prefix takes the document's own namespace, so GPX 1.0 and 1.1 files are both matched.
        nsMgr.AddNamespace("gpx", doc.DocumentElement.NamespaceURI);
        
        // Парсинг <trk>
        XmlNodeList trkNodes = doc.SelectNodes("//gpx:trk", nsMgr);
        foreach (XmlNode trkNode in trkNodes)
        {
            // A track without a name child gets "Unnamed Track".
            string name = trkNode.SelectSingleNode("gpx:name", nsMgr)?.InnerText ?? "Unnamed Track";
            var coords = new List<LatLng>();

            XmlNodeList segNodes = trkNode.SelectNodes("gpx:trkseg", nsMgr);
            // Segments are appended in order into one list, and nothing marks where one segment
            // ends and the next begins.
            foreach (XmlNode segNode in segNodes)
            {
                XmlNodeList ptNodes = segNode.SelectNodes("gpx:trkpt", nsMgr);
                foreach (XmlNode pt in ptNodes)
                {
                    // Each point has its own try, so one bad point drops only itself and the rest
                    // of the track is kept.
                    try
                    {
                        double lat = double.Parse(pt.Attributes["lat"].Value, CultureInfo.InvariantCulture);
                        double lon = double.Parse(pt.Attributes["lon"].Value, CultureInfo.InvariantCulture);
                        double alt = 0;

                        var altNode = pt.SelectSingleNode("gpx:ele", nsMgr);
                        // A missing or empty ele leaves altitude at 0. Text that is not a number
                        // throws into the catch, and the point is dropped.
                        if (altNode != null && !string.IsNullOrEmpty(altNode.InnerText))
                        {
                            alt = double.Parse(altNode.InnerText, CultureInfo.InvariantCulture);
                        }

                        // LatLng takes latitude first, although GPX stores it in the lat attribute
                        // alongside lon.
                        coords.Add(new LatLng(lat, lon, alt));
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError($"Error parsing track point: {ex.Message}");
                    }
                }
            }

            // A track with no valid points is left out of the result.
            if (coords.Count > 0)
            {
                float totalWayLenght = WayDiagnostics.GetTotalWayLenght(coords);
                float distance = WayDiagnostics.GetDistanceFromStartToEnd(coords);
                routes.Add(new RouteData(name, RouteType.Ground, coords, totalWayLenght, distance));
            }
        }
        
        // Парсинг <rte>
        XmlNodeList rteNodes = doc.SelectNodes("//gpx:rte", nsMgr);
        foreach (XmlNode rteNode in rteNodes)
        {
            // A route without a name child gets "Unnamed Route".
            string name = rteNode.SelectSingleNode("gpx:name", nsMgr)?.InnerText ?? "Unnamed Route";
            var coords = new List<LatLng>();

            XmlNodeList ptNodes = rteNode.SelectNodes("gpx:rtept", nsMgr);
            foreach (XmlNode pt in ptNodes)
            {
                try
                {
                    double lat = double.Parse(pt.Attributes["lat"].Value, CultureInfo.InvariantCulture);
                    double lon = double.Parse(pt.Attributes["lon"].Value, CultureInfo.InvariantCulture);
                    double alt = 0;

                    var altNode = pt.SelectSingleNode("gpx:ele", nsMgr);
                    if (altNode != null && !string.IsNullOrEmpty(altNode.InnerText))
                    {
                        alt = double.Parse(altNode.InnerText, CultureInfo.InvariantCulture);
                    }

                    coords.Add(new LatLng(lat, lon, alt));
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"Error parsing route point: {ex.Message}");
                }
            }

            // Same rule as for tracks: a route adds an entry only if at least one point parsed,
            // and it is also marked Ground.
            if (coords.Count > 0)
            {
                float totalWayLenght = WayDiagnostics.GetTotalWayLenght(coords);
                float distance = WayDiagnostics.GetDistanceFromStartToEnd(coords);
                routes.Add(new RouteData(name, RouteType.Ground, coords, totalWayLenght, distance));
            }
        }

        return routes;
    }
}

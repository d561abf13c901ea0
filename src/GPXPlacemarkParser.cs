/*
 * Turns each wpt element of a GPX document into a PlacemarkTable. Each entry holds a name,
 * latitude and longitude, an optional symbol image address, and image and label sizes of 1.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;
using UnityEngine;

public static class GPXPlacemarkParser
{
    public static List<PlacemarkTable> ParseWaypoints(XmlDocument doc)
    {
        List<PlacemarkTable> placemarks = new List<PlacemarkTable>();

        // GetElementsByTagName matches by qualified name, so wpt elements in a default namespace
        // are found without a namespace manager.
        XmlNodeList wptNodes = doc.GetElementsByTagName("wpt");
        foreach (XmlNode wpt in wptNodes)
        {
            // The invariant culture keeps '.' as the decimal separator whatever the system locale.
            // A missing lat or lon attribute throws and stops the whole parse.
            double lat = double.Parse(wpt.Attributes["lat"].Value, CultureInfo.InvariantCulture);
            double lon = double.Parse(wpt.Attributes["lon"].Value, CultureInfo.InvariantCulture);

            XmlNode eleNode = wpt.SelectSingleNode("ele");
            double alt = eleNode != null ? double.Parse(eleNode.InnerText, CultureInfo.InvariantCulture) : 0;

            // A waypoint without a name child is labelled "Waypoint".
            string name = wpt["name"]?.InnerText ?? "Waypoint";
            string symName = wpt["sym"]?.InnerText;
            
            // The image address is built only when sym has text; otherwise ImageUrl stays null.
            string imageUrl = !string.IsNullOrEmpty(symName) ? $"https://your.domain/symbols/{symName}.png" : null;
            
            var placemark = new PlacemarkTable
            {
                Name = name,
                Latitude = lat,
                Longitude = lon,
                ImageUrl = imageUrl,
                ImageSize = 1f,
                NameSize = 1f
            };
            
            placemarks.Add(placemark);
        }

        return placemarks;
    }
}

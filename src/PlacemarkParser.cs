/*
 * Turns each KML Placemark that has a usable Point into a PlacemarkTable. The name is cut at the
 * first "//". Icon path and scales come from StyleApplier through the placemark's styleUrl. An
 * http or https icon is downloaded synchronously into ImageData.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;
using SQLite;

static class PlacemarkParser
{
    public static List<PlacemarkTable> ParsePlacemarks(XmlDocument doc, XmlNamespaceManager nsmgr,
        string fileName)
    {
        List<PlacemarkTable> placemarks = new List<PlacemarkTable>();
        // Every Placemark in the document is visited, including ones that hold lines;
        // ParsePlacemark returns null for those because they have no Point.
        XmlNodeList placemarkNodes = doc.SelectNodes("//kml:Placemark", nsmgr);

        foreach (XmlNode node in placemarkNodes)
        {
            string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName); 
            PlacemarkTable placemark = ParsePlacemark(node, nsmgr, fileNameWithoutExtension);
            if (placemark != null) placemarks.Add(placemark);
        }

        return placemarks;
    }



    private static PlacemarkTable ParsePlacemark(XmlNode placemarkNode, XmlNamespaceManager nsmgr, string fileNameWithoutExtension)
    {
        if (placemarkNode == null) return null;

        // A missing name becomes "// " plus the file name, which the next step cuts to empty and
        // then replaces with the bare file name. For example, "Camp // note" becomes "Camp", and a
        // nameless placemark in "trip.kml" becomes "trip".
        string name = placemarkNode.SelectSingleNode("kml:name", nsmgr)?.InnerText.Trim() ?? "// " + fileNameWithoutExtension;
        if (name.Contains("//"))
        {
            int index = name.IndexOf("//");
            name = name.Substring(0, index).Trim();
            if (string.IsNullOrEmpty(name))
                name = fileNameWithoutExtension;
        }
        string styleUrl = placemarkNode.SelectSingleNode("kml:styleUrl", nsmgr)?.InnerText.Trim();

        // These defaults stay in place when there is no styleUrl or the resolved style lacks the
        // matching fields.
        float spriteScaleSize = 1f;
        float labelScaleSize = 1f;
        string spritePath = null;
        byte[] spriteData = null;

        if (!string.IsNullOrEmpty(styleUrl))
        {
            StyleApplier.ExtractStyleInfo(styleUrl, placemarkNode, ref spritePath, ref spriteScaleSize,
                ref labelScaleSize, nsmgr);

            // Load image bytes if URL exists
            if (!string.IsNullOrEmpty(spritePath) && IsWebUrl(spritePath))
            {
                // The download blocks the calling thread. Any failure only logs a warning and
                // leaves ImageData null.
                try
                {
                    using (System.Net.WebClient client = new System.Net.WebClient())
                    {
                        spriteData = client.DownloadData(spritePath);
                    }
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogWarning($"Ошибка загрузки изображения: {ex.Message}");
                }
            }
        }

        string coordText = placemarkNode.SelectSingleNode("kml:Point/kml:coordinates", nsmgr)?.InnerText.Trim();
        // Splitting on commas and spaces puts longitude first and latitude second. For example,
        // "30.5,50.4,0" gives lon 30.5 and lat 50.4; altitude is not read.
        string[] coords = coordText?.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        // Fewer than two values, or values that do not parse, make the method return null, and the
        // placemark is skipped.
        if (coords == null || coords.Length < 2) return null;

        if (!double.TryParse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
            return null;
        if (!double.TryParse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat))
            return null;

        
        PlacemarkTable placemark = new PlacemarkTable()
        {
            Name = name,
            Latitude = lat, 
            Longitude = lon, 
            ImageUrl = spritePath,
            ImageSize = spriteScaleSize, 
            NameSize = labelScaleSize,
            ImageData = spriteData
        };

        return placemark;
    }

    /// <summary>
    /// Only absolute http or https URIs count. Local or relative icon paths are still stored in
    /// ImageUrl but are not downloaded.
    /// </summary>
    private static bool IsWebUrl(string url)
    {
        return System.Uri.TryCreate(url, System.UriKind.Absolute, out System.Uri uri)
               && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps);
    }
    
}

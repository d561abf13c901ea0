/*
 * Loads a KML file with external resolution disabled and binds the kml and gx prefixes to fixed
 * namespace URIs. RouteParser and PlacemarkParser then extract the routes and placemarks. The
 * result is stored in RoutesInfo.FileData under the file name and raised through OnFileParced, all
 * during construction.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;
using SQLite;
using UnityEngine;

public class KMLParser
{
    private readonly string _fileName;
    private readonly XmlNamespaceManager _nsmgr;
    private readonly XmlDocument _doc;
    
    public static Action<FileData> OnFileParced { get; set; }
    
    public KMLParser(string path)
    {
        _fileName = System.IO.Path.GetFileName(path);
        _doc = new XmlDocument();
        _doc.XmlResolver = null;
        _doc.Load(path);
        _nsmgr = new XmlNamespaceManager(_doc.NameTable);
        // Every query uses these prefixes, so a document that declares a different KML namespace
        // URI matches no nodes and yields empty lists.
        _nsmgr.AddNamespace("kml", "http://www.opengis.net/kml/2.2");
        _nsmgr.AddNamespace("gx", "http://www.google.com/kml/ext/2.2");

        ParseFile(path);
    }
    
    private void ParseFile(string path)
    {
        List<RouteData> routesData = RouteParser.ParseRoutes(_doc, _nsmgr, _fileName);
        List<PlacemarkTable> placeMarks = PlacemarkParser.ParsePlacemarks(_doc, _nsmgr, _fileName);
        
        List<LatLng> allCoordinates = new List<LatLng>();
        foreach (var route in routesData)
            allCoordinates.AddRange(route.Coordinates);
        
        var fileData = new FileData(_fileName, path, routesData, placeMarks);
        // The key is the file name only, so a later file with the same name replaces the earlier
        // entry.
        RoutesInfo.FileData[_fileName] = fileData;
        
        Debug.Log("FILE NAME: " + _fileName);
        
        // Static event, so subscribers receive results from every KMLParser instance, including
        // those created by KMZParser.
        OnFileParced?.Invoke(fileData);
    }
}

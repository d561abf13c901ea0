/*
 * Loads a GPX file into an XML document with external resolution disabled, then extracts its
 * routes and waypoints. The result is stored in RoutesInfo.FileData under the file name and raised
 * through OnFileParced. All of this happens in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;
using UnityEngine;
using UnityEngine.Networking;

public class GPXParser
{
    private readonly string _fileName;
    private readonly XmlDocument _doc;
    
    /// <summary>
    /// Static, so each subscriber receives data from every GPXParser instance.
    /// </summary>
    public static Action<FileData> OnFileParced { get; set; }
    
    public GPXParser(string path)
    {
        _fileName = System.IO.Path.GetFileName(path);
        _doc = new XmlDocument();
        _doc.XmlResolver = null;
        _doc.Load(path);

        ParseFile(path);
    }
    
    private void ParseFile(string path)
    {
        List<RouteData> routesData = GPXRouteParser.ParseRoutes(_doc);
        List<PlacemarkTable> placeMarks = GPXPlacemarkParser.ParseWaypoints(_doc);
        
        List<LatLng> allCoordinates = new List<LatLng>();
        foreach (var route in routesData)
            allCoordinates.AddRange(route.Coordinates);
        
        var fileData = new FileData(_fileName, path, routesData, placeMarks);
        // The key is the file name only, so a later file with the same name from another folder
        // replaces the earlier entry.
        RoutesInfo.FileData[_fileName] = fileData;
        
        Debug.Log("GPX FILE NAME: " + _fileName);
        
        OnFileParced?.Invoke(fileData);
    }
}

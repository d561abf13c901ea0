/*
 * Drives file import end to end and also checks the GPX, KML and KMZ parsers on their own. The
 * full test feeds paths through the file browser's ReadLine hook, clicks Canvas/Import and waits
 * for the drawn tracks and markers. It then starts the program again on the same folder to read
 * what was stored in the open event. The parser tests build XML documents or files directly and
 * read results either as returned lists or, for KMLParser and KMZParser, through the static
 * OnFileParced callback.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ImportTests
{
    private const string Kml = "<kml xmlns='http://www.opengis.net/kml/2.2' xmlns:gx='http://www.google.com/kml/ext/2.2'><Document>{0}</Document></kml>";
    /// <summary>
    /// Bytes served as the icon image by the local HTTP listener; the marker test expects the
    /// sprite loaded from them to be 32 wide.
    /// </summary>
    private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 32, 0, 0, 0, 16, 8, 2, 0, 0, 0, 0, 0, 0, 0 };

    private static string Write(string dir, string name, string text)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Swaps in a handler on the static KMLParser.OnFileParced to capture the parsed FileData, and
    /// restores the previous handler in finally even when parsing throws. The result is read right
    /// after parse returns, so it stays null unless the callback fired during that call.
    /// </summary>
    private static FileData ParseKml(Action parse)
    {
        FileData parsed = null;
        var old = KMLParser.OnFileParced;
        KMLParser.OnFileParced = f => parsed = f;
        try { parse(); } finally { KMLParser.OnFileParced = old; }
        return parsed;
    }

    /// <summary>
    /// The paths string is what the file browser hands back; several files are joined with ';', as
    /// the multi-file import below shows.
    /// </summary>
    private static void Import(Scene scene, string paths)
    {
        SFB.StandaloneFileBrowser.ReadLine = () => paths;
        new Actions(scene).Run("click Canvas/Import");
    }

    [Fact]
    public void ImportStoresEachKindInTheOpenEventAndDrawsItAndSkipsUnsupportedFiles()
    {
        var dir = TestProgram.NewFolder();
        // Binding port 0 lets the OS pick a free port, and the probe is stopped at once so the
        // HttpListener can take that port for the icon server.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string icon = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var http = new HttpListener();
        http.Prefixes.Add(icon);
        http.Start();
        // Answers every request with the Png bytes until the listener is closed when the test
        // ends.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var c = await http.GetContextAsync();
                c.Response.OutputStream.Write(Png);
                c.Response.Close();
            }
        });
        // The track points go 1, 1.2, 1.1 in latitude, so the stored order can be checked against
        // the file order rather than a sorted one.
        string gpx = Write(dir, "a.gpx", "<gpx xmlns='http://www.topografix.com/GPX/1/0'><wpt lat='1' lon='2'><name>W@(9m)</name><sym>Flag</sym></wpt>" +
            "<trk><name>T</name><trkseg><trkpt lat='1' lon='2'/><trkpt lat='1.2' lon='2'/><trkpt lat='1.1' lon='2'/></trkseg></trk></gpx>");
        // The point placemark gets its icon through the StyleMap's normal pair, and the LineString
        // placemark has no name, so its track is named after the file.
        string kml = Write(dir, "b.kml", string.Format(Kml, $"<Style id='s'><IconStyle><Icon><href>{icon}i.png</href></Icon></IconStyle></Style>" +
            "<StyleMap id='m'><Pair><key>normal</key><styleUrl>#s</styleUrl></Pair></StyleMap>" +
            "<Placemark><name>Camp // note</name><styleUrl>#m</styleUrl><Point><coordinates>3,4</coordinates></Point></Placemark>" +
            "<Placemark><LineString><coordinates>3,4 3,5</coordinates></LineString></Placemark>"));
        string kmz = Path.Combine(dir, "c.kmz");
        using (var zip = ZipFile.Open(kmz, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("doc.kml").Open()))
            w.Write(string.Format(Kml, "<Placemark><name>Z&amp;</name><Point><coordinates>5,6</coordinates></Point></Placemark>" +
                "<Placemark><gx:Track><gx:coord>5 6 7</gx:coord><gx:coord>5 7 7</gx:coord></gx:Track></Placemark>"));

        var scene = TestProgram.Start(dir);
        var ev = scene.EntryPoint.EventController;
        // An unsupported .txt file adds no entity even after half a second of frames.
        Import(scene, Write(dir, "x.txt", "x"));
        TestProgram.Frames(0.5f);
        Assert.Empty(ev.GetCurrentEventContext.Entities);

        Import(scene, $"{gpx};{kml};{kmz}");
        // The blocker is up right after the click, and the import counts as done only once it is
        // gone and all three tracks are drawn.
        Assert.True(Actions.Find("Canvas/Blocker").activeSelf);
        TestProgram.Until(() => !Actions.Find("Canvas/Blocker").activeSelf && Actions.Find("Map/Tracks").transform.childCount == 3);
        Assert.Equal(3, Actions.Find("Map/Markers").transform.childCount);

        // Starting again on the same folder shows that the entities were written to storage and
        // not just drawn.
        scene = TestProgram.Start(dir);
        var entities = scene.EntryPoint.EventController.GetCurrentEventContext.Entities;
        // Camp // note is stored as Camp, because the name is cut at the slashes.
        Assert.Equal(new[] { "W@(9m)", "Camp", "Z&" }, entities.OfType<PlacemarkContext>().Select(p => p.Table.Name));
        var tracks = entities.OfType<TrackContext>().ToList();
        Assert.Equal(new[] { "T", "b", "doc" }, tracks.Select(t => t.Table.Name));
        Assert.Equal(new[] { 1, 1.2, 1.1 }, tracks[0].Points.Select(p => p.Latitude));
        TestProgram.Until(() => Actions.Find("Map/Tracks").transform.childCount == 3 && Actions.Find("Map/Markers").transform.childCount == 3);
        var markers = Enumerable.Range(0, 3).Select(i => Actions.Find("Map/Markers/#" + i).GetComponent<PlaceMarkerInfo>()).ToList();
        // Labels differ from the stored names: W@(9m) shows as W and Z& as Z.
        Assert.Equal(new[] { "W", "Camp", "Z" }, markers.Select(m => m.Lable.text));
        // Only Camp, the placemark with an icon style, shows the mask wrapper, and only Z shows
        // the label background; the W marker is also kept from fading.
        Assert.Equal(new[] { false, true, false }, markers.Select(m => m.MaskWrapper.gameObject.activeSelf));
        Assert.Equal(new[] { false, false, true }, markers.Select(m => m.LableBackground.gameObject.activeSelf));
        Assert.False(markers[0].GetComponent<PlaceMarkersVisibility>().CanFade);
        // Camp's icon was loaded from the served bytes, so its texture width is 32.
        Assert.Equal(32, markers[1].Icon.sprite.texture.width);
        // Track #0 is T, drawn with its three points.
        Assert.Equal(3, Actions.Find("Map/Tracks/#0").GetComponent<LineRenderer>().positionCount);
    }

    [Fact]
    public void Gpx11TracksJoinSegmentsAndSkipBadPointsAndNamespacedWaypointsKeepNameAndSymbol()
    {
        // In GPX 1.1 the two segments of T are joined into one list. The point with lat 'x' is
        // skipped, leaving latitudes 1 and 3, and a missing ele gives altitude 0. The second trk
        // holds only a bad point and yields no route. The rte keeps one coordinate after dropping
        // the point without lat, and gets the default label Unnamed Route.
        var doc = new XmlDocument();
        doc.LoadXml("<gpx xmlns='http://www.topografix.com/GPX/1/1'><wpt lat='5' lon='6'><name>W</name><sym>Flag</sym></wpt><wpt lat='7' lon='8'/>" +
            "<trk><name>T</name><trkseg><trkpt lat='1' lon='2'><ele>9</ele></trkpt><trkpt lat='x' lon='2'/></trkseg><trkseg><trkpt lat='3' lon='4'/></trkseg></trk>" +
            "<trk><trkseg><trkpt lat='bad' lon='1'/></trkseg></trk><rte><rtept lat='1' lon='1'/><rtept lon='2'/></rte></gpx>");
        var routes = GPXRouteParser.ParseRoutes(doc);
        Assert.Equal(new[] { "T", "Unnamed Route" }, routes.Select(r => r.Label));
        Assert.Equal(new[] { 1.0, 3 }, routes[0].Coordinates.Select(c => c.Latitude));
        Assert.Equal(new double?[] { 9, 0 }, routes[0].Coordinates.Select(c => c.Altitude));
        Assert.Single(routes[1].Coordinates);
        // A waypoint without a name is called Waypoint. sym Flag becomes an image URL ending in
        // /Flag.png, and a waypoint without sym keeps a null ImageUrl.
        var waypoints = GPXPlacemarkParser.ParseWaypoints(doc);
        Assert.Equal(new[] { "W", "Waypoint" }, waypoints.Select(w => w.Name));
        Assert.EndsWith("/Flag.png", waypoints[0].ImageUrl);
        Assert.Null(waypoints[1].ImageUrl);
    }

    [Fact]
    public void KmlTracksAreAirOnlyWhenAbsoluteAndLineStringAltitudeNeedsThreeParts()
    {
        // The padded, capitalised ' Absolute ' still makes the track Air, while relativeToGround
        // and a LineString give Ground. The gx:coord '4 5' has only two parts and is dropped,
        // leaving one coordinate.
        var doc = new XmlDocument();
        doc.LoadXml(string.Format(Kml, "<Placemark><gx:Track><altitudeMode> Absolute </altitudeMode><gx:coord>1 2 3</gx:coord><gx:coord>4 5</gx:coord></gx:Track></Placemark>" +
            "<Placemark><gx:Track><altitudeMode>relativeToGround</altitudeMode><gx:coord>1 2 3</gx:coord></gx:Track></Placemark>" +
            "<Placemark><LineString><coordinates>1,2,3 4,5\n6,7,8,9</coordinates></LineString></Placemark>"));
        var ns = new XmlNamespaceManager(doc.NameTable);
        ns.AddNamespace("kml", "http://www.opengis.net/kml/2.2");
        ns.AddNamespace("gx", "http://www.google.com/kml/ext/2.2");
        // Every route takes its label from the file name without the extension, here f.
        var routes = RouteParser.ParseRoutes(doc, ns, "f.kml");
        Assert.Equal(new[] { RouteType.Air, RouteType.Ground, RouteType.Ground }, routes.Select(r => r.Type));
        Assert.All(routes, r => Assert.Equal("f", r.Label));
        Assert.Equal(3, Assert.Single(routes[0].Coordinates).Altitude);
        // LineString coordinates are split on spaces and newlines and read longitude first.
        // Altitude is taken only from exactly three parts, so '4,5' and '6,7,8,9' both get 0.
        Assert.Equal(new[] { 2.0, 5, 7 }, routes[2].Coordinates.Select(c => c.Latitude));
        Assert.Equal(new double?[] { 3, 0, 0 }, routes[2].Coordinates.Select(c => c.Altitude));
    }

    [Fact]
    public void PlacemarkNamesAreCutAtSlashesAndStylesComeOnlyThroughAStyleMap()
    {
        var dir = TestProgram.NewFolder();
        // The StyleMap's highlight pair points at a missing #x, so only its normal pair resolves,
        // to #s. The second placemark names #s directly and gets no style. Its name ' // note' is
        // empty once cut, so it falls back to the file name f, as does the unnamed third
        // placemark. The LineString placemark does not enter the placemark table.
        string path = Write(dir, "f.kml", string.Format(Kml,
            "<Style id='s'><IconStyle><scale>0.5</scale><Icon><href>i.png</href></Icon></IconStyle><LabelStyle><scale>2</scale></LabelStyle></Style>" +
            "<StyleMap id='m'><Pair><key>highlight</key><styleUrl>#x</styleUrl></Pair><Pair><key>normal</key><styleUrl>#s</styleUrl></Pair></StyleMap>" +
            "<Placemark><name>Camp // note</name><styleUrl>#m</styleUrl><Point><coordinates>1,2</coordinates></Point></Placemark>" +
            "<Placemark><name> // note</name><styleUrl>#s</styleUrl><Point><coordinates>1,2</coordinates></Point></Placemark>" +
            "<Placemark><Point><coordinates>1,2</coordinates></Point></Placemark><Placemark><name>Line</name><LineString/></Placemark>"));
        var placemarks = ParseKml(() => new KMLParser(path)).PlacemarksTable;
        Assert.Equal(new[] { "Camp", "f", "f" }, placemarks.Select(p => p.Name));
        // Icon scale 0.5 and label scale 2 from #s reach Camp as ImageSize and NameSize; without a
        // style both stay 1.
        Assert.Equal(("i.png", 0.5f, 2f), (placemarks[0].ImageUrl, placemarks[0].ImageSize, placemarks[0].NameSize));
        Assert.Equal((null, 1f, 1f), (placemarks[1].ImageUrl, placemarks[1].ImageSize, placemarks[1].NameSize));
    }

    [Fact]
    public void KmzReadsDocKmlFirstElseAnyKml()
    {
        var dir = TestProgram.NewFolder();
        // Builds a KMZ under a unique name, where each entry holds one placemark named after that
        // entry.
        string Kmz(params string[] entries)
        {
            string path = Path.Combine(dir, Guid.NewGuid() + ".kmz");
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var e in entries)
                using (var w = new StreamWriter(zip.CreateEntry(e).Open()))
                    w.Write(string.Format(Kml, $"<Placemark><name>{e}</name><Point><coordinates>1,2</coordinates></Point></Placemark>"));
            return path;
        }
        // The entries run a, b, c, d, doc, e, f, g, h, yet the first placemark comes from doc.kml.
        // With no doc.kml present, a KML in a subfolder is still read.
        Assert.Equal("doc.kml", ParseKml(() => new KMZParser(Kmz("abcdoefgh".Select(c => c == 'o' ? "doc.kml" : c + ".kml").ToArray()))).PlacemarksTable[0].Name);
        Assert.Equal("sub/b.kml", ParseKml(() => new KMZParser(Kmz("sub/b.kml"))).PlacemarksTable[0].Name);
    }
}

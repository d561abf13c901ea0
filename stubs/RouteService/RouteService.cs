// Plain stand-in for the geocoding and directions web service: places from places.json, routes as straight lines.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace RouteServiceStub;

public sealed class RouteService : IDisposable
{
    const double EarthRadius = 6371008.8, Step = 500;
    readonly HttpListener _listener = new();
    JArray _places;

    public string BaseAddress { get; private set; }

    public void Start(int port = 0)
    {
        _places = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "RouteService", "places.json")));
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseAddress = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseAddress + "/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            JToken body;
            try { body = Answer(ctx.Request); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { body = Error("InvalidUrl", e.Message); }
            byte[] bytes = Encoding.UTF8.GetBytes(body?.ToString() ?? "");
            ctx.Response.StatusCode = body == null ? 404 : body is JObject o && (string)o["code"] != "Ok" ? 400 : 200;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes);
            ctx.Response.Close();
        }
    }

    JToken Answer(HttpListenerRequest request)
    {
        string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
        if (path == "/search")
        {
            string q = request.QueryString["q"]?.Trim();
            // Only places whose name equals the trimmed query, ignoring case, are returned, with
            // lat and lon sent as strings; the public search service matches free text more
            // loosely than whole-name equality.
            return new JArray(_places.Where(p => string.Equals((string)p["name"], q, StringComparison.OrdinalIgnoreCase))
                .Select(p => new JObject { ["lat"] = Num((double)p["lat"]), ["lon"] = Num((double)p["lon"]), ["display_name"] = p["display_name"] }));
        }
        string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 4 || parts[0] != "route" || parts[1] != "v1") return null;
        // The profile segment and all query options are ignored, so every answer carries GeoJSON
        // coordinates, whereas the public directions service sends an encoded polyline unless
        // GeoJSON is asked for.
        double[][] points = parts[3].Split(';').Select(w => w.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        if (points.Length < 2) return Error("InvalidQuery", "At least two waypoints are needed");
        var line = new JArray { new JArray(points[0][0], points[0][1]) };
        double distance = 0;
        for (int i = 1; i < points.Length; i++)
        {
            double angle = Angle(points[i - 1], points[i]);
            int steps = Math.Max(1, (int)Math.Ceiling(angle * EarthRadius / Step));
            for (int s = 1; s < steps; s++) line.Add(Slerp(points[i - 1], points[i], angle, (double)s / steps));
            line.Add(new JArray(points[i][0], points[i][1]));
            distance += angle * EarthRadius;
        }
        var route = new JObject { ["geometry"] = new JObject { ["type"] = "LineString", ["coordinates"] = line }, ["distance"] = Math.Round(distance, 1) };
        return new JObject { ["code"] = "Ok", ["routes"] = new JArray(route) };
    }

    static JObject Error(string code, string message) => new JObject { ["code"] = code, ["message"] = message };

    static string Num(double v) => v.ToString(CultureInfo.InvariantCulture);

    static double[] Unit(double[] lonLat)
    {
        double lon = lonLat[0] * Math.PI / 180, lat = lonLat[1] * Math.PI / 180;
        return new[] { Math.Cos(lat) * Math.Cos(lon), Math.Cos(lat) * Math.Sin(lon), Math.Sin(lat) };
    }

    /// <summary>Central angle between two lon/lat points (haversine).</summary>
    static double Angle(double[] a, double[] b)
    {
        double dLat = (b[1] - a[1]) * Math.PI / 180, dLon = (b[0] - a[0]) * Math.PI / 180;
        double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(a[1] * Math.PI / 180) * Math.Cos(b[1] * Math.PI / 180) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 2 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }

    /// <summary>The point at fraction f along the great circle from a to b, as [lon, lat].</summary>
    static JArray Slerp(double[] a, double[] b, double angle, double f)
    {
        double[] u = Unit(a), v = Unit(b);
        double ka = Math.Sin((1 - f) * angle) / Math.Sin(angle), kb = Math.Sin(f * angle) / Math.Sin(angle);
        double x = ka * u[0] + kb * v[0], y = ka * u[1] + kb * v[1], z = ka * u[2] + kb * v[2];
        return new JArray(Math.Round(Math.Atan2(y, x) * 180 / Math.PI, 6), Math.Round(Math.Atan2(z, Math.Sqrt(x * x + y * y)) * 180 / Math.PI, 6));
    }

    public void Dispose() => _listener.Close();
}

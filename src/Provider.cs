using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// Client of the geocoding (Nominatim-style) and directions (OSRM-style) web service at BaseAddress.
/// </summary>
public class Provider
{
    private static readonly HttpClient _client = new();

    public static string BaseAddress;

    /// <summary>
    /// The first place found for the name; throws when there is none.
    /// </summary>
    public async Task<LatLng> SearchingCoordinatesByString(string place)
    {
        JArray results = JArray.Parse(await _client.GetStringAsync($"{BaseAddress}/search?q={Uri.EscapeDataString(place)}&format=json"));
        if (results.Count == 0) throw new ArgumentException($"No place found for '{place}'");
        return new LatLng((double)results[0]["lat"], (double)results[0]["lon"]);
    }

    /// <summary>
    /// The points of the first route through the waypoints.
    /// </summary>
    public async Task<List<LatLng>> GetDirectionByWaypoints(List<LatLng> points, ModeType mode)
    {
        string profile = mode == ModeType.Walking ? "foot" : mode == ModeType.Cycling ? "bike" : "car";
        string coordinates = string.Join(";", points.Select(p => FormattableString.Invariant($"{p.Longitude},{p.Latitude}")));
        JObject response = JObject.Parse(await _client.GetStringAsync($"{BaseAddress}/route/v1/{profile}/{coordinates}?overview=full&geometries=geojson"));
        return response["routes"][0]["geometry"]["coordinates"].Select(c => new LatLng((double)c[1], (double)c[0])).ToList();
    }
}

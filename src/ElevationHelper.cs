/*
 * Gives points a height from the map view's elevation provider. It registers a sample-only monitor
 * for each point and waits for that monitor's first position callback. The single-point method
 * races the callback against a timeout and falls back to the input point. The list method runs the
 * single-point method in parallel over fixed-size batches, and the results keep the order of the
 * input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Elevation;
using Esri.GameEngine.Geometry;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using SQLite;
using UnityEngine;
using UnityEngine.Serialization;

public class ElevationHelper : MonoBehaviour
{
    [SerializeField] private ArcGISMapComponent _map;
    
    
    /// <summary>
    /// The result's Z is the sampled height plus elevationOffset, rebuilt in WGS84 from the input X
    /// and Y. If no callback arrives within timeoutMs, the monitor is unregistered and the original
    /// point is returned unchanged.
    /// </summary>
    public async Task<ArcGISPoint> GetPointWithElevationSafeAsync(ArcGISPoint point, float elevationOffset, int timeoutMs = 100)
    {
        var tcs = new TaskCompletionSource<ArcGISPoint>();
        
        ArcGISElevationMonitor monitor = new ArcGISElevationMonitor(point,
            ArcGISElevationMode.SampleOnly, 0);
        _map.View.ElevationProvider.RegisterMonitor(monitor);
        
        monitor.PositionChanged = (changedMonitor) =>
        {
            double zPoint = changedMonitor.Z + elevationOffset;
            
            ArcGISPoint updatedPoint = new ArcGISPoint(
                point.X, 
                point.Y, 
                zPoint,
                ArcGISSpatialReference.WGS84());

            _map.View.ElevationProvider.UnregisterMonitor(monitor);
            // TrySetResult is used so that a callback arriving after the timeout path has returned
            // does not throw.
            tcs.TrySetResult(updatedPoint);
        };
        
        if (await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs)) == tcs.Task)
            return await tcs.Task;

        _map.View.ElevationProvider.UnregisterMonitor(monitor);
        return point;
    }
    
    public async Task<List<ArcGISPoint>> GetPointsWithElevationAsync(
        List<ArcGISPoint> points, 
        float elevationOffset = 0, 
        int timeoutMs = 300,
        int batchSize = 200)
    {
        var result = new List<ArcGISPoint>(points.Count);
        
        // For example, 450 points with batchSize 200 give batches of 200, 200 and 50. Each batch
        // is awaited before the next one starts.
        for (int i = 0; i < points.Count; i += batchSize)
        {
            var batch = points.Skip(i)
                .Take(batchSize)
                .ToList();

            var batchTasks = batch.Select(p =>
                GetPointWithElevationSafeAsync(p, elevationOffset, timeoutMs));

            ArcGISPoint[] batchResult = await Task.WhenAll(batchTasks);
            
            result.AddRange(batchResult);

            // The log splits the batch results by whether Z is exactly zero.
            Debug.Log($"Processed batch {i / batchSize + 1}, Got {batchResult.Count(p => p.Z != 0)}, Fallback {batchResult.Count(p => p.Z == 0)}");
        }

        if (result.Count > 0)
        {
            // For example, 5 results give middle index 2, and 4 results also give index 2.
            var middle = result.Count / 2;
            var centerPoint = result[middle];

            Debug.Log($"Central point → Lat: {centerPoint.Y}, Lon: {centerPoint.X}, Elevation: {centerPoint.Z}");
        }
        
        return result;
    }
}

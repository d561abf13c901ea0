/*
 * Builds one line object per track context for a batch. The map is first centred on all the
 * batch's points, then the builder waits until tiles stop loading, so breadcrumbs are computed
 * against the loaded map.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TrackObjectBuilder : ObjectBuilder
{
    [SerializeField] private MapUpdater _mapUpdater;
    [SerializeField] private BreadcrumbCreator _breadcrumbsCreator;
    [SerializeField] private LineCreator _lineCreator;
    private List<GameObject> _createdObjects = new List<GameObject>();
    public override async Task<List<GameObject>> HandleEntitiesBatchCreated(List<IEntityContext> contexts)
    {
        // Cleared on every call and returned as a copy, so the caller's list is not changed by the
        // next call.
        _createdObjects.Clear();
        List<TrackContext> trackContexts = contexts.OfType<TrackContext>().ToList();
        List<LatLng> trackPoints = trackContexts
            .Where(tc => tc.Points != null && tc.Points.Count > 0)
            .SelectMany(tc => tc.Points)
            .Select(p => new LatLng(p.Latitude, p.Longitude))
            .ToList();

        await _mapUpdater.SetMapToCenterByGeoPositions(trackPoints, 10f);
        await Task.Delay(500);
        // Waits a fixed 500 ms, then polls every 50 ms until tile loading stops.
        while (MonitorState.IsTilesLoading)
            await Task.Delay(50);

        foreach (var track in trackContexts)
        {
            var points = track.Points;
            // Tracks with no points produce no object, so the result can be shorter than the
            // input.
            if (points == null || points.Count == 0)
                continue;
        
            List<LatLng> trackGeoPoints = points.Select(p => new LatLng(p.Latitude, p.Longitude)).ToList();
            List<Vector3> breadcrumbs = _breadcrumbsCreator.CreateBreadcrumbsByGeo(trackGeoPoints, 0f);

            LineRenderer newLine = _lineCreator.CreateLine(true, true, breadcrumbs);
            _createdObjects.Add(newLine.gameObject);
        }
        
        return new List<GameObject>(_createdObjects);
    }
}

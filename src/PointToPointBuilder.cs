/*
 * Builds a point-to-point flight from placed markers. UpdateData first turns each marker into a
 * pair of Bezier anchors, using the time and height read from the marker's label, and samples
 * curved paths between them into _vector3Positions and Double3Positions. It then draws the routes
 * under the markers. Route drawing joins every loaded route into one point list, snaps each marker
 * to its closest route point, and splits the list at those points into a head line, one animated
 * piece per gap between markers, and a tail line. Init must supply markers and routes first, and
 * ClearData empties them again.
 */
using Esri.HPFramework;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using Unity.Mathematics;

public class PointToPointBuilder : MonoBehaviour
{
    internal List<GameObject> Markers = new List<GameObject>();
    /// <summary>
    /// Holds two entries per marker, in marker order: one carries the delay and one carries the
    /// flight time, both at the same raised position.
    /// </summary>
    internal List<BezierData> AnchorDatas = new List<BezierData>();
    /// <summary>
    /// Sampled curve from CreateBezierWays, converted to double3 through the map updater at the end
    /// of each UpdateAnchorMarkers.
    /// </summary>
    internal List<double3> Double3Positions = new List<double3>();
    /// <summary>
    /// Every curve point from the last CreateBezierWays run; that method assigns a new list on each
    /// run instead of clearing this one.
    /// </summary>
    internal List<Vector3> _vector3Positions = new List<Vector3>();
    [SerializeField] private PoitToPointProcessing _poitToPointProcessing;

    [SerializeField] private DataBridge _dataBridge;
    [SerializeField] private MapUpdater _mapUpdater;
    [SerializeField] private PointMover _pointMover;
    [SerializeField] private LineCreator _lineCreator;
    [SerializeField] private BreadcrumbCreator _breadcrumbCreator;

    private BezierCurveGenerator _bezierCurveGenerator;
    /// <summary>
    /// Routes from Init, concatenated in this order by UpdateRoutes.
    /// </summary>
    private List<RouteData> _routeDatas = new List<RouteData>();
    /// <summary>
    /// Only the pieces between markers are kept here; head and tail lines are drawn but not stored.
    /// </summary>
    private List<RouteObjectData> _routeObjectDatas = new List<RouteObjectData>();
    private List<double3> _sectionDouble3List = new List<double3>();

    private void Awake()
    {
        _bezierCurveGenerator = new BezierCurveGenerator();
    }

    /// <summary>
    /// Markers and route data are appended, not replaced, so ClearData must run before a second
    /// Init or old markers and routes stay in the lists.
    /// </summary>
    internal void Init(List<GameObject> markers, List<RouteData> routeDatas, List<double3> sectionDouble3List)
    {
        Markers.AddRange(markers);
        _routeDatas.AddRange(routeDatas);
        _sectionDouble3List = sectionDouble3List;
    }

    public void UpdateData(float flyTime, float height, float delay)
    {
        // Anchors are rebuilt before routes, and both read the current marker positions, so
        // markers moved since the last call are picked up.
        UpdateAnchorMarkers(flyTime, height, delay);
        var markers = Markers.Select(m => m.GetComponent<HPTransform>().UniversePosition).ToList();
        UpdateRoutes(markers);
    }

    private void UpdateAnchorMarkers(float flyTime, float height, float delay)
    {
        AnchorDatas.Clear();
        var markerWorldPositions = ArcGISHelper.ConvertingDouble3ToVector3(Markers.Select(marker => marker.GetComponent<HPTransform>().UniversePosition)
                                                      .ToList());
        // One parsed entry per marker, so entry i belongs to marker i.
        var markerDatas = GetParcedMarkerDatas(Markers);
        for (int i = 0; i < markerDatas.Count; i++)
        {
            var data = markerDatas[i];
            // Label values win only when positive: a label "(8/40000)" with flyTime 6 gives 8,
            // while "(0/0)" or no group falls back to flyTime and height.
            float updatedTime = data.Time > 0 ? data.Time : flyTime;
            float updatedHeight = data.Height > 0 ? data.Height : height;
            var position = ArcGISHelper.ConvertWithHeightAdjustment(markerWorldPositions[i], updatedHeight);
            // Both entries share one position, so in CreateBezierWays the pair for one marker
            // forms a zero-length step and only odd steps travel between markers.
            AnchorDatas.Add(new BezierData(delay, position, 0, Quaternion.identity, default));
            AnchorDatas.Add(new BezierData(updatedTime, position, 0, Quaternion.identity, default));
        }
        CreateBezierWays(AnchorDatas);
        Double3Positions = _mapUpdater.ConvertingVector3ToDouble3(_vector3Positions);
    }

    private void UpdateRoutes(List<double3> markers)
    {
        ClearLineContainer();
        var routePositionList = new List<double3>();

        foreach (var route in _routeDatas)
        {
            // All routes go into one list, so each index found below points into the joined
            // routes, not into a single route.
            List<double3> worldRoute = ArcGISHelper.ConvertGeographicToWorld(route.Coordinates);
            routePositionList.AddRange(worldRoute);
        }

        var markersClosestPointIndexes = new List<int>();

        foreach (var marker in markers)
        {
            // Item2 is the index of the route point closest to this marker.
            var closestPointIndex = (MathHelper.FindClosestPoint(marker, routePositionList)).Item2; // point & index
            markersClosestPointIndexes.Add(closestPointIndex);
        }
        // Sorting orders the cuts by position along the route rather than by marker order, so
        // markers placed out of route order still give forward pieces.
        markersClosestPointIndexes.Sort();

        // Head line from the route start up to and including the first cut; it is skipped when the
        // first marker snaps to point 0. Example: cuts [3,7] on a 10-point route give points 0 to
        // 3.
        if (markersClosestPointIndexes.Count > 0 && markersClosestPointIndexes[0] > 0)
        {
            var indexedPositions = routePositionList.GetRange(0, markersClosestPointIndexes[0] + 1);
            var worldPositions = ArcGISHelper.ConvertingDouble3ToVector3(indexedPositions);
            _lineCreator.CreateLine(true, true, worldPositions);
        }

        var freeRouteObjects = new List<RouteObjectData>();
        var freeRouteDoubleList = new List<double3>();

        for (int i = 0; i < markersClosestPointIndexes.Count - 1; i++)
        {
            int pointIndex = markersClosestPointIndexes[i];
            int nextPointIndex = markersClosestPointIndexes[i + 1];

            // Two markers snapping to the same point give no piece. With cuts [3,7] the piece is
            // points 3 to 7, five points, with the shared end points included.
            if (pointIndex < nextPointIndex)
            {
                var indexedPositions = routePositionList.GetRange(pointIndex, nextPointIndex - pointIndex + 1);
                freeRouteDoubleList.AddRange(indexedPositions);
                var localPositions = ArcGISHelper.ConvertingDouble3ToVector3(indexedPositions);
                var routePointObjectData = new RouteObjectData
                {
                    Positions = localPositions,
                    BaseLineRenderer = _lineCreator.CreateLine(false, true, localPositions),
                    AnimationLineRenderer = _lineCreator.CreateLine(true, true)
                };
                freeRouteObjects.Add(routePointObjectData);
            }
        }

        // Tail line from the last cut to the route end: with cuts [3,7] on 10 points, GetRange(7,
        // 3) gives points 7 to 9. It is skipped when the last cut is the final point.
        if (markersClosestPointIndexes.Count > 0 && markersClosestPointIndexes[markersClosestPointIndexes.Count - 1] < routePositionList.Count - 1)
        {
            var indexedPositions = routePositionList.GetRange(markersClosestPointIndexes[markersClosestPointIndexes.Count - 1], routePositionList.Count - markersClosestPointIndexes[markersClosestPointIndexes.Count - 1]);
            var worldPositions = ArcGISHelper.ConvertingDouble3ToVector3(indexedPositions);
            _lineCreator.CreateLine(false, true, worldPositions);
        }

        _routeObjectDatas.Clear();
        _routeObjectDatas.AddRange(freeRouteObjects);
        // Pieces are passed with the processing defaults for fly time and delay, not with the
        // per-marker label values.
        _pointMover.InitNewRoutePositionsAndDatas(_routeObjectDatas, _poitToPointProcessing.DefaultFlyTime, _poitToPointProcessing.DefaulDelay);
    }

    private void ClearLineContainer()
    {
        // Destroys every child under the line creator, head and tail lines included; Unity
        // destroys them at the end of the frame, not at once.
        foreach (Transform routeObject in _lineCreator.transform)
            Destroy(routeObject.gameObject);

        _routeObjectDatas.Clear();
    }

    public void CreateBezierWays(List<BezierData> anchorDatas)
    {
        _vector3Positions = new List<Vector3>();

        // Walks consecutive anchor pairs. For markers A and B the anchors are A,A,B,B, so step 0
        // is A to A, step 1 is A to B and step 2 is B to B.
        for (var anchorDataIndex = 0; anchorDataIndex < anchorDatas.Count - 1; anchorDataIndex++)
        {
            Vector3 anchor1 = new Vector3(anchorDatas[anchorDataIndex].Position.x, anchorDatas[anchorDataIndex].Position.y, anchorDatas[anchorDataIndex].Position.z);
            Vector3 anchor2 = new Vector3(anchorDatas[anchorDataIndex + 1].Position.x, anchorDatas[anchorDataIndex + 1].Position.y, anchorDatas[anchorDataIndex + 1].Position.z);
            float distance = Vector3.Distance(anchor1, anchor2);

            // Steps of 5,000,000 units or more use the long curve builders.
            if (distance < 5000000)
            {
                // Odd steps join two markers and get a curve whose height argument is half the
                // distance; even steps stay at one marker.
                if (anchorDataIndex % 2 != 0)
                {
                    _vector3Positions.AddRange(OrbitalCurveBuilder.CreateShortBezierWayWithHeight(anchor1, anchor2, distance / 2).ToList());
                }

                else
                {
                    _vector3Positions.AddRange(OrbitalCurveBuilder.CreateShortBezierWay(anchor1, anchor2).ToList());
                }
            }
            else
            {
                if (anchorDataIndex % 2 != 0)
                {
                    // For long steps the full distance is passed as the height argument.
                    _vector3Positions.AddRange((OrbitalCurveBuilder.CreateLongBezierWayWithHeight(anchor1, anchor2, distance)).ToList());
                }
                else
                {
                    _vector3Positions.AddRange((OrbitalCurveBuilder.CreateLongBezierWay(anchor1, anchor2)).ToList());
                }
            }
        }
    }

    /// <summary>
    /// Reads the first "(time/height)" group of each marker label, for example "Paris (8/40000)" gives
    /// time 8 and height 40000; a marker without one gets (0/0).
    /// </summary>
    public List<MarkerData> GetParcedMarkerDatas(List<GameObject> markers)
    {
        List<MarkerData> markerDatas = new List<MarkerData>();

        foreach (var marker in markers)
        {
            // Count before this marker, so the check after the loop can tell whether any group was
            // parsed.
            int entryCount = markerDatas.Count;
            // Captures the text inside each pair of parentheses, without the parentheses
            // themselves.
            var matches = Regex.Matches(marker.GetComponent<PlaceMarkerInfo>().RootLable, @"\(([^)]+)\)");
            if (matches.Count > 0)
            {
                foreach (Match matche in matches)
                {
                    string data = matche.Groups[1].Value;
                    var parts = data.Split('/');

                    // A group whose first part is not a number is skipped; later groups after the
                    // first readable one are ignored.
                    if (parts.Length >= 1 &&
                        float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float time))
                    {
                        // A missing or unreadable second part gives height 0, so "(8)" or "(8/x)"
                        // yields time 8, and the caller later falls back to its default height.
                        float height = (parts.Length >= 2 &&
                                        float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                            out float heightParsed))
                            ? heightParsed
                            : 0f;

                        markerDatas.Add(new MarkerData(time, height));
                        break;
                    }
                }
                if (markerDatas.Count == entryCount)
                {
                    markerDatas.Add(new MarkerData(0f, 0f));
                }
            }
            else
            {
                markerDatas.Add(new MarkerData(0f, 0f));
            }
        }
        return markerDatas;
    }

    public void ClearData()
    {
        // Anchor data, sampled positions and drawn lines are left as they are.
        Markers.Clear();
        _routeDatas.Clear();
    }
}

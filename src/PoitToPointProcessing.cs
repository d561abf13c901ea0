using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Computes the camera path of a point-to-point clip from its markers and routes.
/// </summary>
public class PoitToPointProcessing : MonoBehaviour
{
    [SerializeField] private ProcessingSettingsContainer _settings;
    [SerializeField] private PointToPointBuilder _pointToPointBuilder;
    [SerializeField] private TimelineDataFiller _timelineDataFiller;

    public float DefaulDelay => _settings.PointToPointSettings.DefaulDelay;
    public float DefaultFlyTime => _settings.PointToPointSettings.DefaultFlyTime;
    public float DefaultHeight => _settings.PointToPointSettings.DefaultHeight;

    /// <summary>
    /// Builds the flight over the markers in their order and the route pieces for the moving point.
    /// </summary>
    public List<AcgGisCameraData> Process(List<GameObject> markers, List<RouteData> routes)
    {
        _pointToPointBuilder.ClearData();
        _pointToPointBuilder.Init(markers, routes, new List<double3>());
        _pointToPointBuilder.UpdateData(DefaultFlyTime, DefaultHeight, DefaulDelay);
        return _timelineDataFiller.GetPtpData(_pointToPointBuilder.Double3Positions, _pointToPointBuilder.AnchorDatas, false);
    }
}

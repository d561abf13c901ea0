using System.Collections.Generic;
using Esri.HPFramework;
using UnityEngine;

/// <summary>
/// Computes the camera path that follows a track at CameraSettings.HeightOffset above it.
/// </summary>
public class TrackFollowingProcessing : MonoBehaviour
{
    /// <summary>
    /// Clip time of the last computed or played path, in seconds.
    /// </summary>
    public static float LOGClipTime { get; set; }

    /// <summary>
    /// Divides the place-marker show distance during playback.
    /// </summary>
    public float FadeValue = 1f;

    [SerializeField] private ProcessingSettingsContainer _settings;
    [SerializeField] private BreadcrumbCreator _breadcrumbCreator;
    [SerializeField] private TimelineDataFiller _timelineDataFiller;
    [SerializeField] private HPTransform _mapCameraHpTransform;

    /// <summary>
    /// Zigzag points of the track joined by 51-point curves, each timed by the running total of its
    /// zigzag point, starting from the camera's current pose.
    /// </summary>
    public List<AcgGisCameraData> Process(List<LatLng> trackPoints)
    {
        TrackFollowingSettings settings = _settings.TrackSettings;
        LOGClipTime = settings.ClipTime;
        List<Vector3> positions = _breadcrumbCreator.CreateBreadcrumbsByGeo(trackPoints, CameraSettings.HeightOffset);
        List<ZigZagData> zigZag = new ZigZagWayGenerator().GetZigZagData(positions, settings.ClipTime);
        var anchors = new List<Vector3>();
        var datas = new List<BezierData>();
        for (int i = 0; i < zigZag.Count - 1; i++)
        {
            anchors.AddRange(OrbitalCurveBuilder.CreateShortBezierWay(zigZag[i].Position, zigZag[i + 1].Position));
            datas.Add(new BezierData(zigZag[i].Time, zigZag[i].Position, zigZag[i].Alpha1, zigZag[i].Rotation, zigZag[i].Alpha0));
        }
        return _timelineDataFiller.GetTrackFollowingData(ArcGISHelper.ConvertingVector3ToDouble3(anchors), datas, true,
            _mapCameraHpTransform.UniversePosition, _mapCameraHpTransform.UniverseRotation,
            ArcGISHelper.ConvertingVector3ToDouble3(positions[positions.Count - 1]), settings.SectionWaitTime, settings.SideFlyOffset);
    }
}

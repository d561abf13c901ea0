/*
 * Moves the map camera's high-precision transform through the path given to SetCurrentPath, in a
 * coroutine that Play starts only when none is running. Each frame the clip time in seconds, times
 * 1000, picks the pose, clamped to the last entry, so a path of N entries lasts (N-1)/1000 s of
 * clip time. Point-to-point clips also drive the point mover and the place-marker fading for the
 * run, then show all markers again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Esri.HPFramework;
using UnityEngine;

/// <summary>
/// Plays a computed camera path on the map camera, one pose per millisecond of clip time; while
/// recording, time stands still as long as tiles load.
/// </summary>
public class VideoPlayer : MonoBehaviour
{
    [SerializeField] private HPTransform _mapCameraHpTransform;
    [SerializeField] private PointMover _pointMover;
    [SerializeField] private PlaceMarkersVisualController _placeMarkersVisualController;
    [SerializeField] private PointToPointBuilder _pointToPointBuilder;
    [SerializeField] private float _markersShowDistance = 2000f;

    private List<AcgGisCameraData> _path;
    private ClipType _type;

    /// <summary>
    /// False when playback starts, true when it ends.
    /// </summary>
    public event Action<bool> OnPlaybackEnabled;

    public bool IsPlaying { get; private set; }
    public bool HasPath => _path != null && _path.Count > 0;

    public void SetCurrentPath(List<AcgGisCameraData> path, ClipType type)
    {
        _path = path;
        _type = type;
    }

    public void Play()
    {
        if (!IsPlaying)
            StartCoroutine(Playing());
    }

    private IEnumerator Playing()
    {
        IsPlaying = true;
        OnPlaybackEnabled?.Invoke(false);
        bool pointToPoint = _type == ClipType.PointToPoint;
        if (pointToPoint)
        {
            _placeMarkersVisualController.SetCurrentMarkersAndDistance(_pointToPointBuilder.Markers, _markersShowDistance);
            _placeMarkersVisualController.HideMarkers();
            _placeMarkersVisualController.StartVisualCoroutine();
        }

        // Captured once, so a SetCurrentPath during playback applies only from the next Play.
        List<AcgGisCameraData> path = _path;
        float time = 0f;
        while (true)
        {
            // Example: time 0.0125 s gives index 12; with 5000 entries, time 6 s gives 6000,
            // clamped to 4999, the last.
            int index = Mathf.Min((int)(time * 1000f), path.Count - 1);
            _mapCameraHpTransform.UniversePosition = path[index].Position;
            _mapCameraHpTransform.UniverseRotation = path[index].Rotation;
            if (pointToPoint)
                _pointMover.SetTime(time);
            if (index == path.Count - 1)
                break;
            yield return null;
            // Time freezes only when tiles load while recording; without recording, playback keeps
            // its pace.
            if (!(MonitorState.IsTilesLoading && RecorderController.IsRecording))
                time += Time.deltaTime;
        }

        if (pointToPoint)
        {
            _placeMarkersVisualController.StopVisualCoroutine();
            _placeMarkersVisualController.ShowAllMarkers();
        }
        IsPlaying = false;
        OnPlaybackEnabled?.Invoke(true);
    }
}

/*
 * Fades place markers in as a moving point gets near them, and can also hide or show all of them
 * at once. SetCurrentMarkersAndDistance supplies the markers and a base distance.
 * StartVisualCoroutine then checks every marker each frame against the point's current position.
 * It shows the markers that lie within the base distance divided by the track processing's fade
 * value. Only markers whose PlaceMarkersVisibility reports CanFade are touched.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class PlaceMarkersVisualController:MonoBehaviour
{
    [SerializeField] private PointMover _pointMover;
    [SerializeField] private TrackFollowingProcessing _trackFollowingProcessing;
    [SerializeField] private TrackBuilder _trackBuilder;
    private List<GameObject> _currentMarkers = new List<GameObject>();
    private float _distance;
    private Coroutine _coroutine;

    public void SetCurrentMarkersAndDistance(List<GameObject> currentMarkers, float distance)
    {
        // Stores the caller's list itself, not a copy.
        _currentMarkers = currentMarkers;
        // A zero or negative distance keeps the previous value.
        if (distance > 0)
        {
            _distance = distance;
        }
    }
   

    public void StartVisualCoroutine()
    {
        if (_coroutine != null)
        {
            StopVisualCoroutine();
        }

        _coroutine = StartCoroutine(StartVisualize());
    }

    public void StopVisualCoroutine()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
    }
    private IEnumerator StartVisualize()
    {
        // Ends as soon as the list holds no markers, including when it starts out empty.
        while (_currentMarkers.Count > 0)
        {
            foreach (var marker in _currentMarkers)
            {
                double3 markerPosition = marker.GetComponent<Esri.HPFramework.HPTransform>().UniversePosition;
                double3 pointPosition = _pointMover.CurrentPosition;

                var dist = math.distance(markerPosition, pointPosition);
                // Example: with a distance of 100 and a fade value of 4, markers closer than 25
                // units are shown.
                var d = _distance/ _trackFollowingProcessing.FadeValue;
                
                if (dist < d)
                {
                    var placeMarker = marker.GetComponent<PlaceMarkersVisibility>();
                    if (placeMarker.CanFade)
                    {
                        placeMarker.ShowPlaceMarker();
                    }
                }
            }
            
            yield return null;
        }
    }
    public void HideMarkers()
    {
        StartCoroutine(Hide());
    }
    
    private IEnumerator Hide()
    {
        // Waits 0.3 seconds first, so it reads whichever list is current after that delay.
        yield return new WaitForSeconds(.3f);
        if (_currentMarkers == null)
        {
            yield break;
        }
        
        
        foreach (var marker in _currentMarkers)
        {
            if (marker == null) continue;
                    
            var placeMarker = marker.GetComponent<PlaceMarkersVisibility>();
            if (placeMarker != null && placeMarker.CanFade)
            {
                placeMarker.HidePlaceMarker();
            }
        }
    }
    
    public void ShowAllMarkers()
    {
        if (_currentMarkers == null)
        {
            return;
        }
        
        foreach (var marker in _currentMarkers)
        {
            if (marker == null) continue;
                    
            var placeMarker = marker.GetComponent<PlaceMarkersVisibility>();
            if (placeMarker != null && placeMarker.CanFade)
            {
                placeMarker.ShowPlaceMarker();
            }
        }
    }
}

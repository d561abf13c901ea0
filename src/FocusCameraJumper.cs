/*
 * Flies the map camera toward a scene entity when the UI selects or double-clicks it. A selection
 * waits DoubleClickThreshold seconds in a pending coroutine so that a double-click arriving in
 * that window can cancel it. A single selection flies only when the target is off-screen and keeps
 * the camera's current height above the target, while a double-click always flies in close. Both
 * paths look up the SceneObject through SceneEntitiesController, then OnSetFocus stops any running
 * flight and starts FlightCoroutine, which builds an arced path and hands it to MapMover. Init
 * must be called to subscribe to both controllers, and any left mouse press stops the current
 * flight.
 */
using System.Collections;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;

public class FocusCameraJumper : MonoBehaviour
{
    [SerializeField] private MapMover mapMover;
    
    [SerializeField] private HPTransform mapCameraHpTransform;
    [SerializeField] private ArcGISLocationComponent mapLocation;
    [SerializeField] private SceneEntitiesController sceneEntitiesController;

    /// <summary>
    /// Height added above the target's altitude on a double-click flight to a non-track object;
    /// tracks use their own coordinate altitude instead.
    /// </summary>
    [SerializeField] private float closeApproachDistance = 5000f;

    private EventController eventController;
    private ClipController clipController;

    /// <summary>
    /// The one running flight; StopFlight cancels and clears it.
    /// </summary>
    private Coroutine currentFlightCoroutine;
    /// <summary>
    /// Waiting single-click handler, or null when nothing is waiting.
    /// </summary>
    private Coroutine pendingSingleClickCoroutine;
    
    /// <summary>
    /// Seconds a selection waits before acting, so that a double-click inside this window can
    /// cancel it.
    /// </summary>
    private const float DoubleClickThreshold = 0.25f;

    /// <summary>
    /// Keeps both controllers so that OnDestroy can unsubscribe the same four handlers.
    /// </summary>
    public void Init(EventController eventController, ClipController clipController)
    {
        this.eventController = eventController;
        this.clipController = clipController;

        eventController.OnEntityUISelected += OnEntitySelectedFromUI;
        clipController.OnEntityUISelected += OnEntitySelectedFromUI;
        
        eventController.OnEntityUIClicked += OnEntityDoubleClickedFromUI;
        clipController.OnEntityUIClicked += OnEntityDoubleClickedFromUI;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            StopFlight();
        }
    }

    private void OnEntitySelectedFromUI(IEntityContext context)
    {
        // Restarting the delay means only the last selection within the window acts.
        if (pendingSingleClickCoroutine != null)
        {
            StopCoroutine(pendingSingleClickCoroutine);
        }
        pendingSingleClickCoroutine = StartCoroutine(DelayedSingleClick(context));
    }

    private IEnumerator DelayedSingleClick(IEntityContext context)
    {
        yield return new WaitForSeconds(DoubleClickThreshold);
        
        // A null context is a deselection and only stops the current flight.
        if (context == null)
        {
            StopFlight();
            yield break;
        }
        
        SceneObject sceneObject = FindSceneObject(context);
        if (sceneObject != null)
        {
            OnSetFocus(sceneObject, checkVisibility: true, forceClose: false);
        }
        
        pendingSingleClickCoroutine = null;
    }

    private void OnEntityDoubleClickedFromUI(IEntityContext context)
    {
        // Cancels the waiting single-click so the double-click is handled alone.
        if (pendingSingleClickCoroutine != null)
        {
            StopCoroutine(pendingSingleClickCoroutine);
            pendingSingleClickCoroutine = null;
        }

        if (context == null)
        {
            StopFlight();
            return;
        }
        
        SceneObject sceneObject = FindSceneObject(context);
        if (sceneObject != null)
        {
            OnSetFocus(sceneObject, checkVisibility: false, forceClose: true);
        }
    }

    /// <summary>
    /// The lookup is keyed first by event table id, then by the table id paired with the context's
    /// runtime type. It returns null if either level misses or the found GameObject has no
    /// SceneObject.
    /// </summary>
    private SceneObject FindSceneObject(IEntityContext context)
    {
        int eventTableId = context.Table.EventTableId;
        var key = (context.Table.Id, context.GetType());

        if (sceneEntitiesController.SceneEntities.TryGetValue(eventTableId, out var entityDict) &&
            entityDict.TryGetValue(key, out var entity))
        {
            return entity.GameObject.GetComponent<SceneObject>();
        }
        return null;
    }

    private void OnSetFocus(SceneObject sceneObject, bool checkVisibility, bool forceClose)
    {
        if (sceneObject == null)
        {
            StopFlight();
            return;
        }
        
        // On a single selection, the flight is skipped if the target is already on screen. Tracks
        // are tested by their GameObject, and other objects by their position point.
        if (checkVisibility)
        {
            bool isTrack = sceneObject is SceneTrack;

            if (isTrack)
            {
                if (IsObjectVisible(sceneObject.gameObject))
                {
                    StopFlight();
                    return;
                }
            }
            else
            {
                if (IsObjectVisible(sceneObject.transform.position))
                {
                    StopFlight();    
                    return;
                }
            }
        }
        
        // Stopping first keeps at most one flight coroutine running.
        StopFlight();
        currentFlightCoroutine = StartCoroutine(FlightCoroutine(sceneObject, forceClose));
    }

    private IEnumerator FlightCoroutine(SceneObject target, bool forceClose)
    {
        double3 mapCameraPositionUniverse = mapCameraHpTransform.UniversePosition;
        Vector3 startUnityPos = ArcGISHelper.ConvertingDouble3ToVector3(mapCameraPositionUniverse);
        
        var targetGeo = target.GetComponent<ArcGISLocationComponent>().Position;
        // The look-at point is the target's latitude and longitude at altitude 0.
        double3 targetWorldPos = ArcGISHelper.ConvertGeographicToWorld(new ArcGISPoint(target.Coordinate.Latitude, target.Coordinate.Longitude, 0d));

        Vector3 finalEndUnityPos;

        if (forceClose)
        {
            double targetAlt = targetGeo.Z;
            double? targetCoordAlt = target.Coordinate.Altitude;
            
            // For example, a non-track object at Z 200 with the default 5000 gets a camera
            // altitude of 5200, and a track with a null Altitude gets 0.
            double finalAltitude = (target is SceneTrack) ? (targetCoordAlt ?? 0) : (targetAlt + closeApproachDistance);
            
            double3 endPosAbsolute = ArcGISHelper.ComputeCameraPositionAtFixedAltitudeLookingAtTarget(targetWorldPos, mapCameraHpTransform, finalAltitude);
            finalEndUnityPos = ArcGISHelper.ConvertingDouble3ToVector3(endPosAbsolute);
        }
        else
        {
            double currentCameraAlt = mapCameraHpTransform.GetComponent<ArcGISLocationComponent>().Position.Z;
            double targetAlt = targetGeo.Z;
            // Keeps the camera's height relative to the target: a camera at 3000 over a target at
            // 200 ends at 3200.
            double finalAltitude = targetAlt + currentCameraAlt;

            double3 endPosAbsolute = ArcGISHelper.ComputeCameraPositionAtFixedAltitudeLookingAtTarget(targetWorldPos, mapCameraHpTransform, finalAltitude);
            finalEndUnityPos = ArcGISHelper.ConvertingDouble3ToVector3(endPosAbsolute);
        }

        // The arc height is half the straight distance, so endpoints 10000 apart give an arc 5000
        // high.
        float dist = Vector3.Distance(startUnityPos, finalEndUnityPos);
        var safeWayPoints = OrbitalCurveBuilder.CreateShortBezierWayWithHeight(startUnityPos, finalEndUnityPos, dist / 2);
        var safeWayPointsDouble = ArcGISHelper.ConvertingVector3ToDouble3(safeWayPoints);

        // Waits until MapMover finishes the path, then clears the handle.
        yield return mapMover.FlyThroughPoints(safeWayPointsDouble, mapCameraPositionUniverse, 1f, 0);

        currentFlightCoroutine = null;
    }

    private bool IsObjectVisible(GameObject go)
    {
        return ScreenHelper.IsObjectVisibleOnScreen(go, Camera.main);
    }

    private bool IsObjectVisible(Vector3 pos)
    {
        return ScreenHelper.IsObjectVisibleOnScreen(pos, Camera.main);
    }

    /// <summary>
    /// Leaves any pending single-click untouched.
    /// </summary>
    private void StopFlight()
    {
        if (currentFlightCoroutine != null)
        {
            StopCoroutine(currentFlightCoroutine);
            currentFlightCoroutine = null;
        }
    }

    private void OnDestroy()
    {
        StopFlight();
        // The null checks cover the case where Init never ran.
        if (eventController != null)
        {
            eventController.OnEntityUISelected -= OnEntitySelectedFromUI;
            eventController.OnEntityUIClicked -= OnEntityDoubleClickedFromUI;
        }
        if (clipController != null)
        {
            clipController.OnEntityUISelected -= OnEntitySelectedFromUI;
            clipController.OnEntityUIClicked -= OnEntityDoubleClickedFromUI;
        }
    }
}

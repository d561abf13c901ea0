/*
 * Points the camera controller's zoom at whichever scene object is selected, using its
 * high-precision universe position. It clears that target when the selection is empty or is a
 * track. The handler is subscribed in Awake and removed in OnDestroy.
 */
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

public class MapZoomController:MonoBehaviour
{
    [SerializeField] private ArcGISCameraControllerComponent controllerComponent;
    [SerializeField] private SceneEntitiesController sceneEntitiesController;
    
    private double3 _cameraWorldPosition;
    private double3 _targetWorldPosition;
    private SceneObject _sceneObject;
    private void Awake()
    {
        sceneEntitiesController.OnSceneObjectSelected += OnSetFocus;
        _cameraWorldPosition = controllerComponent.GetComponent<HPTransform>().UniversePosition;
    }

    private void OnDestroy()
    {
        sceneEntitiesController.OnSceneObjectSelected -= OnSetFocus;
    }

    private void Update()
    {
        if (_sceneObject == null) return;
    }
    private void OnSetFocus(SceneObject sceneObject)
    {
        if (sceneObject == null || sceneObject is SceneTrack)
        {
            controllerComponent.SetZoomTargetPoint(null);
            return;
        }

        // Needs an HPTransform on the selected object.
        var pos = sceneObject.GetComponent<HPTransform>().UniversePosition;
        _targetWorldPosition = pos;
        controllerComponent.SetZoomTargetPoint(pos);
    }
}

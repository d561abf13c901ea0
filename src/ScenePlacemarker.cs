/*
 * Placemark entity that passes selection and flashlight alpha to its PlaceMarkerInfo, and raises
 * OnClicked only after Init has given it a context.
 */
using System;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScenePlacemarker : SceneObject, ISelectableObject, IPointerClickHandler
{
    private PlaceMarkerInfo _placeMarkerInfo;

    private IEntityContext _entityContext;

    public override event Action<IEntityContext> OnClicked;
    
    public override LatLng Coordinate { get; set; }

    private void Awake()
    {
        _placeMarkerInfo = GetComponent<PlaceMarkerInfo>();
    }
    public override void Init(IEntityContext context)
    {
        _entityContext = context;
        
        // Needs the location component's position to be set already. It passes the point's X, Y
        // and Z in that order, and the builder stores longitude in X.
        ArcGISPoint point = gameObject.GetComponent<ArcGISLocationComponent>().Position;
        Coordinate = new LatLng(point.X, point.Y, point.Z);
    }
    public void Select() => _placeMarkerInfo.Select();

    public void Deselect() => _placeMarkerInfo.Deselect();

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_entityContext != null)
        {
            OnClicked?.Invoke(_entityContext);
        }
    }

    public override void ActivateFlashlightMode(float alpha)
    {
        _placeMarkerInfo.ApplyFlashlightAlpha(alpha);
    }
}

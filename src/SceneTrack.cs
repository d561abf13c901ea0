/*
 * Track entity that passes selection to its TrackInfo, raises OnClicked only after Init, and shows
 * partial flashlight alpha as stripes.
 */
using System;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using UnityEngine;
using UnityEngine.EventSystems;

public class SceneTrack : SceneObject, ISelectableObject, IPointerClickHandler
{
    private TrackInfo _trackInfo;
    
    private IEntityContext _entityContext;
    
    public override event Action<IEntityContext> OnClicked;
    
    public override LatLng Coordinate { get; set; }

    private void Awake()
    {
        _trackInfo = GetComponent<TrackInfo>();
    }
    public override void Init(IEntityContext context)
    {
        _entityContext = context;
        
        LatLng geoCoord = context.GetCoordinate();
        // Passes the context's Longitude first and Latitude second to the LatLng constructor.
        Coordinate = new LatLng(geoCoord.Longitude, geoCoord.Latitude, geoCoord.Altitude);
    }
    public void Select() => _trackInfo.Select();
    public void Deselect() => _trackInfo.Deselect();

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_entityContext != null)
        {
            OnClicked?.Invoke(_entityContext);
        }
    }

    public override void ActivateFlashlightMode(float alpha)
    {
        // Only a partial alpha stripes the track: 0.5 is striped, while 0 and 1 are solid.
        bool isStriped = alpha > 0.0f && alpha < 1.0f;
        _trackInfo.SetStriped(isStriped);
    }
}

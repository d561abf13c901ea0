/*
 * Instantiates a prefab under the map transform at a Unity position, then adds a location
 * component that places it on the ground with an offset of 10.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;
using UnityEngine;

public class MapObjectsCreator
{
    public static GameObject GetCreatedObject(GameObject prefab, Vector3 position, Transform mapTransform)
    {
        GameObject obj = Object.Instantiate(prefab, mapTransform);
        obj.transform.position = position;
        
        ArcGISLocationComponent placeMarkerLocationComponent = obj.AddComponent<ArcGISLocationComponent>();
        placeMarkerLocationComponent.SurfacePlacementMode = ArcGISSurfacePlacementMode.OnTheGround;
        placeMarkerLocationComponent.SurfacePlacementOffset = 10;

        return obj;
    }
}

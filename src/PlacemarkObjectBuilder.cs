/*
 * Builds placemark markers from a batch of contexts, returning null unless every context is a
 * PlacemarkContext. For each context whose table is a PlacemarkTable, CreateSceneObjectByGeo
 * instantiates and sizes the marker. The loop then sets its icon from image bytes and styles the
 * label from marker characters in the name. Contexts with other tables are skipped, so the result
 * can be shorter than the input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlacemarkObjectBuilder : ObjectBuilder
{
    [SerializeField] private GameObject _markerPrefab;
    [SerializeField] private ArcGISMapComponent arcGISMapComponent;
    [SerializeField] private Camera _uiCamera;
    
    public override async Task<List<GameObject>> HandleEntitiesBatchCreated(List<IEntityContext> contexts)
    {
        // An empty list passes this check and yields an empty result.
        if (contexts.Any(c => c is not PlacemarkContext))
        {
            return null;
        }
        
        var placemarks = contexts.Cast<PlacemarkContext>().ToList();
        List<GameObject> gameObjects = new List<GameObject>();
        
        foreach (PlacemarkContext context in placemarks)
        {
            if (context.Table is PlacemarkTable placemark)
            {
                var pos = new LatLng(placemark.Latitude, placemark.Longitude);
                
                var obj = CreateSceneObjectByGeo(pos, placemark.ImageSize, placemark.NameSize);
                var marker = obj.GetComponent<PlaceMarkerInfo>();

                obj.GetComponent<Canvas>().worldCamera = _uiCamera;
                marker.Coordinate = pos;

                if (placemark.ImageData != null)
                {
                    // The 2x2 size is a placeholder; LoadImage replaces it with the decoded image
                    // size, and the pivot is centred.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(placemark.ImageData);

                    Sprite sprite = Sprite.Create(
                        texture,
                        new Rect(0f, 0f, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f)
                    );

                    marker.Icon.sprite = sprite;
                }

                // A sprite already on the prefab also counts, so the icon is hidden only when
                // there is none.
                if (marker.Icon.sprite == null)
                {
                    marker.MaskWrapper.gameObject.SetActive(false);
                }

                if (placemark.Name == string.Empty || placemark.Name == null)
                {
                    marker.LableTransform.gameObject.SetActive(false);
                }

                // RootLable keeps the unstripped name so that the '@' check below still sees it.
                string preparedLable = placemark.Name ?? string.Empty;
                marker.RootLable = preparedLable;
                
                // Strips '#', '|', '@' and any parenthesised parts, so "Base (old)@" becomes "Base
                // ".
                preparedLable = preparedLable.Replace("#", "").Replace("|", "").Replace("@", "");
                preparedLable = Regex.Replace(preparedLable, @"\([^)]*\)", "");
                
                // Without '&' the label sits below the icon, 1.4 label heights down, with no
                // background and outlined text.
                if (!preparedLable.Contains("&"))
                {
                    var markerRect = marker.Lable.GetComponent<RectTransform>();
                    marker.LableBackground.gameObject.SetActive(false);

                    var labelOffsetY = -markerRect.rect.height * 1.4f; 
                    markerRect.anchoredPosition = new Vector2(0, labelOffsetY);
                    
                    marker.Lable.fontMaterial.SetFloat("_OutlineWidth", 0.35f);
                    marker.Lable.fontMaterial.SetFloat("_FaceDilate", 0.28f);
                }
                else
                {
                    // With '&' the icon is hidden and the text stays on one line. The text is cut
                    // to 20 characters, and the width grows 37.5 per character, so 5 characters
                    // give 187.5 + 4 × 37.5 = 337.5.
                    preparedLable = preparedLable.Replace("&", "");
                    marker.MaskWrapper.gameObject.SetActive(false);
                    marker.Lable.enableWordWrapping = false;
                    
                    if (preparedLable.Length > 20)
                    {
                        preparedLable = preparedLable.Substring(0, 20);
                    }
                    
                    var newLableSize = marker.LableTransform;
                    float labelWidth = 187.5f + (preparedLable.Length - 1) * 37.5f;
                    newLableSize.sizeDelta = new Vector2(labelWidth, newLableSize.sizeDelta.y);

                    marker.Lable.fontMaterial.SetFloat("_OutlineWidth", 0);
                    marker.Lable.fontMaterial.SetFloat("_FaceDilate", -0.14f);
                }
                
                // An '@' in the original name turns off fading, if the marker has a visibility
                // component.
                if (marker.RootLable.Contains("@"))
                {
                    var visibilityComponent = obj.GetComponent<PlaceMarkersVisibility>();

                    if (visibilityComponent != null)
                    {
                        visibilityComponent.CanFade = false;
                    }
                }

                marker.Lable.text = preparedLable;

                gameObjects.Add(obj);
            }
        }

        return gameObjects;
    }
    
    private GameObject CreateSceneObjectByGeo(LatLng latLng, float spriteScale, float textScale)
    {
        GameObject obj = GameObject.Instantiate(_markerPrefab, transform);
        var marker = obj.GetComponent<PlaceMarkerInfo>();

        var geoLocation = obj.GetComponent<ArcGISLocationComponent>();
        
        // X holds longitude and Y holds latitude in WGS84 (4326). The OnTheGround mode set below
        // places the marker on the terrain with an offset of 30.
        geoLocation.Position = new ArcGISPoint(latLng.Longitude, latLng.Latitude, 80, new ArcGISSpatialReference(4326));
        
        RectTransform textTransform = marker.LableTransform;
        Transform spriteTransform = marker.Icon.transform;

        textTransform.localScale = new Vector3(textScale, textScale , textScale);
        // The icon is drawn at 60% of the table's image size.
        var preparedSpriteScale = spriteScale * 0.6f;
        spriteTransform.localScale = new Vector3(preparedSpriteScale, preparedSpriteScale , preparedSpriteScale);
        
        var objCollider = obj.GetComponent<BoxCollider>();
        var hotspotCollider = obj.GetComponentInChildren<BoxCollider>();

        RectTransform spriteRectTransform = marker.Icon.GetComponent<RectTransform>();
        RectTransform textRectTransform = marker.LableTransform;

        // The main collider takes the wider of the scaled icon and the scaled label, and the
        // helper collider is 100 wider still.
        float actualSpriteWidth = spriteRectTransform.rect.width * spriteRectTransform.localScale.x;
        float actualTextWidth = textRectTransform.rect.width * textRectTransform.localScale.x;

        float maxWidth = Mathf.Max(actualSpriteWidth, actualTextWidth);
        objCollider.size = new Vector3(maxWidth , objCollider.size.y, objCollider.size.z);
        marker.ColliderHelper.size = new Vector3(objCollider.size.x + 100 , hotspotCollider.size.y, hotspotCollider.size.z);

        geoLocation.SurfacePlacementMode = ArcGISSurfacePlacementMode.OnTheGround;
        geoLocation.SurfacePlacementOffset = 30;

        // Icons smaller than scale 1 pull the label up: spacing is -800 × (1 − scale), so a scale
        // of 0.5 gives -400.
        if (spriteScale < 1)
        {
            marker.VerticalGroup.spacing = - Mathf.Lerp(0, 800, 1.0f - spriteScale);
        }
        
        return obj;
    }
}

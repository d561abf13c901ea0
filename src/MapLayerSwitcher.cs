/*
 * Toggles the map between two looks each time the button is clicked. The first look is the Imagery
 * basemap as a plain basemap, with terrain elevation on and the regular top materials. The second
 * is the OSM basemap as a vector tile layer, with elevation off and chroma-key materials on the
 * north and south top renderers. A counter that alternates between 0 and 1 picks the look, and
 * SetBaseMapByIndex applies every setting for it.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;
using UnityEngine.UI;
using Material = UnityEngine.Material;

public class MapLayerSwitcher:MonoBehaviour
{
   [SerializeField] private Button _switchButton;
   [SerializeField] private ArcGISMapComponent _mapComponent;
   [SerializeField] private Material _chromakeyNorthMaterial;
   [SerializeField] private Material _chromakeySouthMaterial;
   [SerializeField] private Material _northTopMaterial;
   [SerializeField] private Material _southTopMaterial;
   [SerializeField] private Renderer _northTopRenderer;
   [SerializeField] private Renderer _southTopRenderer;
    
   /// <summary>
   /// Starts at 0 and Awake applies nothing, so the first click switches to look 1.
   /// </summary>
   private int _index = 0;
   internal const string Imagery = "https://basemaps-org.example/home/item.html?id=970ca7dab146435d9a7e0e7a4847d8ed";
   internal const string OSM = "https://basemaps-org.example/home/item.html?id=b0b65495426840f1beb09310d2a8354f";
   
   void Awake()
   {
      _switchButton.onClick.AddListener(Switch);
   }

   private void Switch()
   {
      _index++;
      if (_index > 1)
      {
         _index = 0;
      }

      SetBaseMapByIndex(_index);
   }

   private void SetBaseMapByIndex(int index)
   {
      switch (index)
      {
         case 0:
            
            _mapComponent.Basemap = Imagery;
            _mapComponent.BasemapType = BasemapTypes.Basemap;
            // Assumes at least one elevation source exists; only the first one is switched.
            _mapComponent.MapElevation.ElevationSources[0].IsEnabled = true;
            _northTopRenderer.material = _northTopMaterial;
            _southTopRenderer.material = _southTopMaterial;
            break;
         
         case 1:
            _mapComponent.Basemap = OSM;
            _mapComponent.BasemapType = BasemapTypes.VectorTileLayer;
            _mapComponent.MapElevation.ElevationSources[0].IsEnabled = false;
            _northTopRenderer.material = _chromakeyNorthMaterial;
            _southTopRenderer.material = _chromakeySouthMaterial;
            break;
      }
   }
}

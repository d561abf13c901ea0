// Stand-in for the ArcGIS Maps SDK map component: draws nothing, reports draw status and flat-terrain elevation.
using System.Collections.Generic;
using Esri.GameEngine.MapView;
using Esri.GameEngine.View;
using Esri.HPFramework;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    public enum BasemapTypes { Basemap, VectorTileLayer, ImageLayer }

    public class ArcGISElevationSourceInstanceData
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ArcGISMapElevationInstanceData
    {
        public List<ArcGISElevationSourceInstanceData> ElevationSources { get; } = new() { new() };
    }

    public class ArcGISMapComponent : MonoBehaviour
    {
        private string _basemap;
        private bool _changed;
        private bool _drawing;
        private object _cameraPose;

        /// <summary>The map of the scene, set when it wakes.</summary>
        public static ArcGISMapComponent Instance { get; private set; }
        public ArcGISView View { get; } = new ArcGISView();
        public BasemapTypes BasemapType { get; set; }
        public ArcGISMapElevationInstanceData MapElevation { get; } = new ArcGISMapElevationInstanceData();

        public string Basemap
        {
            get => _basemap;
            set
            {
                _basemap = value;
                _changed = true;
            }
        }

        private void Awake() => Instance = this;

        private void Update()
        {
            ArcGISCameraComponent camera = FindObjectOfType<ArcGISCameraComponent>();
            if (camera != null)
            {
                HPTransform hp = camera.GetComponent<HPTransform>();
                object pose = (hp.UniversePosition, hp.UniverseRotation);
                _changed |= !pose.Equals(_cameraPose);
                _cameraPose = pose;
            }
            // Status is faked here: a basemap or camera pose change reports InProgress and the
            // next unchanged frame reports Completed, while the ArcGIS Maps SDK bases its status
            // on real tile loading.
            if (_changed)
            {
                _changed = false;
                if (!_drawing) View.DrawStatusChanged?.Invoke(ArcGISDrawStatus.InProgress);
                _drawing = true;
            }
            else if (_drawing)
            {
                _drawing = false;
                View.DrawStatusChanged?.Invoke(ArcGISDrawStatus.Completed);
            }
            if (MapElevation.ElevationSources.Exists(s => s.IsEnabled))
                View.ElevationProvider.Answer();
        }
    }
}

// Stand-in for the ArcGIS Maps SDK location and camera components.
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    public enum ArcGISSurfacePlacementMode { AbsoluteHeight, OnTheGround, RelativeToGround }

    public class ArcGISCameraComponent : MonoBehaviour
    {
        public int qualityScalingFactor = 2;
    }

    /// <summary>Geographic position of the HPTransform on the same object; on the ground the height is terrain (0) + offset.</summary>
    public class ArcGISLocationComponent : MonoBehaviour
    {
        private ArcGISSurfacePlacementMode _mode;
        private double _offset;

        private HPTransform Hp
        {
            get
            {
                HPTransform hp = GetComponent<HPTransform>();
                return hp != null ? hp : gameObject.AddComponent<HPTransform>();
            }
        }

        public ArcGISPoint Position
        {
            get => ArcGISMapComponent.Instance.View.WorldToGeographic(Hp.UniversePosition);
            // On the ground the height here is the offset alone, since this stub takes terrain as
            // 0; the ArcGIS Maps SDK places such objects on the loaded terrain elevation.
            set => Hp.UniversePosition = ArcGISMapComponent.Instance.View.GeographicToWorld(_mode == ArcGISSurfacePlacementMode.OnTheGround
                ? new ArcGISPoint(value.X, value.Y, _offset, value.SpatialReference) : value);
        }

        public ArcGISSurfacePlacementMode SurfacePlacementMode
        {
            get => _mode;
            set
            {
                _mode = value;
                Position = Position;
            }
        }

        public double SurfacePlacementOffset
        {
            get => _offset;
            set
            {
                _offset = value;
                Position = Position;
            }
        }
    }
}

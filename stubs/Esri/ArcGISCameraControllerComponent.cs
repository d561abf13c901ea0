// Stand-in for the ArcGIS Maps SDK sample camera controller: only keeps the zoom target.
using Unity.Mathematics;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Samples.Components
{
    public class ArcGISCameraControllerComponent : MonoBehaviour
    {
        public double3? ZoomTarget { get; private set; }

        public void SetZoomTargetPoint(double3? target) => ZoomTarget = target;
    }
}

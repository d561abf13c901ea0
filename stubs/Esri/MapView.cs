// Stand-in for the ArcGIS Maps SDK draw status types and namespaces the files import.
namespace Esri.GameEngine.MapView
{
    public enum ArcGISDrawStatus { InProgress, Completed }

    public delegate void ArcGISDrawStatusChangedEvent(ArcGISDrawStatus drawStatus);
}

namespace Esri.GameEngine.View.State
{
    internal class Placeholder { }
}

namespace Esri.ArcGISMapsSDK.Utils.GeoCoord
{
    internal class Placeholder { }
}

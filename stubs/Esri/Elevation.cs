// Stand-in for the ArcGIS Maps SDK elevation monitors; the terrain is flat at height 0.
using System.Collections.Generic;
using Esri.GameEngine.Geometry;

namespace Esri.GameEngine.Elevation
{
    public enum ArcGISElevationMode { SampleOnly }

    public delegate void ArcGISElevationMonitorPositionChangedEvent(ArcGISPoint position);

    public class ArcGISElevationMonitor
    {
        internal readonly ArcGISPoint Position;
        internal readonly double Offset;

        public ArcGISElevationMonitor(ArcGISPoint position, ArcGISElevationMode mode, double offset)
        {
            Position = position;
            Offset = offset;
        }

        public ArcGISElevationMonitorPositionChangedEvent PositionChanged { get; set; }
    }

    public class ArcGISElevationProvider
    {
        private readonly List<ArcGISElevationMonitor> _pending = new();

        public void RegisterMonitor(ArcGISElevationMonitor monitor) => _pending.Add(monitor);

        public void UnregisterMonitor(ArcGISElevationMonitor monitor) => _pending.Remove(monitor);

        /// <summary>Reports the terrain height plus offset to every monitor registered since the last call.</summary>
        internal void Answer()
        {
            foreach (ArcGISElevationMonitor monitor in _pending.ToArray())
            {
                _pending.Remove(monitor);
                ArcGISPoint p = monitor.Position;
                monitor.PositionChanged?.Invoke(new ArcGISPoint(p.X, p.Y, monitor.Offset, p.SpatialReference));
            }
        }
    }
}

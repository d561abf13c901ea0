/*
 * Collects parsed file data from the GPX and KML parsers' static events and from the route search
 * engine, queues it, and passes each item in turn to the event controller as placemark and track
 * contexts. Init must run before any file is parsed, because it sets the controller and subscribes
 * the handlers; OnDestroy removes the same subscriptions. One flag allows only one drain loop at a
 * time, so data that arrives during an import is picked up by the loop already running. The UI
 * stays locked for the whole drain, and the controller is notified once the loop ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class DataBridge : MonoBehaviour
{
    [SerializeField] private RouteSearchEngine _routeSearchEngine;
    
    
    private EventController _eventController;
    /// <summary>
    /// True while ProcessQueue drains the queue. A second caller that finds it set returns at once
    /// and leaves its item to the running loop.
    /// </summary>
    private bool _isProcessing;

    private Queue<FileData> _fileQueue = new();

    public void Init(EventController eventController)
    {
        _eventController = eventController;
        
        GPXParser.OnFileParced += OnDataProcessing;
        KMLParser.OnFileParced += OnDataProcessing;

        _routeSearchEngine.FileDataRecived += OnDataProcessing;
    }

    private void OnDestroy()
    {
        GPXParser.OnFileParced -= OnDataProcessing;
        KMLParser.OnFileParced -= OnDataProcessing;

        _routeSearchEngine.FileDataRecived -= OnDataProcessing;
    }
    
    /// <summary>
    /// This is async void because it is an event handler. The item is queued before the drain is
    /// attempted, so data that arrives during an active drain is not lost.
    /// </summary>
    private async void OnDataProcessing(FileData fileData)
    {
        _fileQueue.Enqueue(fileData);
        await ProcessQueue();
    }

    private async Task ProcessQueue()
    {
        if (_isProcessing)
        {
            return;
        }
        
        _isProcessing = true;
        UIBlocker.Instance.Lock();

        try
        {
            while (_fileQueue.Count > 0)
            {
                FileData fileData = _fileQueue.Dequeue();
                await SendToEvent(fileData);
                // Yields between files so the frame loop can run before the next import.
                await Task.Yield();
            }
        }
        finally
        {
            // This runs in finally, so even if an import throws, the controller is notified, the
            // flag is cleared and the UI is unlocked.
            _eventController.NotifyEntitiesCreated(this);
            _isProcessing = false;
            UIBlocker.Instance.Unlock();
        }
    }

    private async Task SendToEvent(FileData fileData)
    {
        // Placemarks are imported before routes, and each group is imported as one batch.
        List<IEntityContext> placemarkContexts =
            fileData.PlacemarksTable.Select(data => new PlacemarkContext(data)).Cast<IEntityContext>().ToList();
        await _eventController.ImportEntityAsync(placemarkContexts);

        List<IEntityContext> routeContexts = new List<IEntityContext>();
        foreach (RouteData route in fileData.RoutesData)
        {
            TrackTable trackTable = new TrackTable
            {
                Name = route.Label,
                Type = route.Type,
                Distance = route.Distance
            };
            
            List<PointTable> pointTables = new List<PointTable>();
            // Order records the point's index within its route. For example, the third coordinate
            // gets Order 2, so the sequence can be rebuilt.
            for (var i = 0; i < route.Coordinates.Count; i++)
            {
                LatLng coordinate = route.Coordinates[i];
                
                PointTable pointTable = new PointTable
                {
                    Latitude = coordinate.Latitude,
                    Longitude = coordinate.Longitude,
                    Order = i
                };
                
                pointTables.Add(pointTable);
            }
            
            TrackContext trackContext = new TrackContext(trackTable, pointTables);
            routeContexts.Add(trackContext);
        }
        
        await _eventController.ImportEntityAsync(routeContexts);
    }
}

/*
 * Drives a debug readout that is refreshed every frame. It shows the height from RayController,
 * the map location's altitude, the camera's quality scaling factor, a LOD level looked up from
 * that altitude, and a loading state fed by the map view's draw-status events. IsTilesLoading,
 * CurrentLOD and MapHeight are also published as static members, so other code can read them
 * without a reference. Both event handlers are kept in fields so that OnDestroy can detach the
 * same delegates Start attached.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.MapView;
using Esri.GameEngine.View.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MonitorState:MonoBehaviour
{
    [SerializeField] private ArcGISMapComponent _mapComponent;
    [SerializeField] private TextMeshProUGUI _speed;
    [SerializeField] private TextMeshProUGUI _mapHeight;
    [SerializeField] private TextMeshProUGUI _mapAltitude;
    [SerializeField] private TextMeshProUGUI _scaleFactor;
    [SerializeField] private TextMeshProUGUI _lod;
    [SerializeField] private TextMeshProUGUI _loadingState;
    [SerializeField] private CameraMover _cameraMover;
    [SerializeField] private MapUpdater _mapUpdater;
    [SerializeField] private  ArcGISCameraComponent _cameraComponent;
    [SerializeField] private Button _abordLoadingButton;
    private const float _checkInterval = 1f;
    private bool _isAborded = false;
    /// <summary>
    /// Set true on InProgress and false on Completed; other statuses leave it unchanged. The abort
    /// button can clear it until the next InProgress arrives.
    /// </summary>
    internal static bool IsTilesLoading { get; private set; } = false;
    private int lastLOD;  // stores previous LOD level
    internal static int CurrentLOD;
    internal static float MapHeight { get; private set; }
    private float _startLoadTime;
    internal static float ScreenTime { get; set; }
    private System.Action _fileLoadedHandler;
    private ArcGISDrawStatusChangedEvent _drawStatusHandler;

    void Start()
    {
        // The first Update overwrites this with the real factor.
        _scaleFactor.text = "Scale factor:2";
        _abordLoadingButton.onClick.AddListener(AbordLoading);

        FileManager.FileIsLoaded += _fileLoadedHandler = () => { _isAborded = false; };

        _mapComponent.View.DrawStatusChanged += _drawStatusHandler = status =>
        {
            if (status == ArcGISDrawStatus.InProgress)
            {
                IsTilesLoading = true;
            }

            if (status == ArcGISDrawStatus.Completed)
            {
                IsTilesLoading = false;
            }
        };
    }

    private void OnDestroy()
    {
        FileManager.FileIsLoaded -= _fileLoadedHandler;
        _mapComponent.View.DrawStatusChanged -= _drawStatusHandler;
    }

    void LoadingDone()
    {
        _loadingState.text = "Loading DONE";
        _loadingState.color = Color.green;
    }

    void LoadingInProgress()
    {
        _loadingState.text = "Loading";
        _loadingState.color = Color.red;
    }
   
    
    void Update()
    {
        SetMapHeight();
        SetLOD();
        SetMapAltitude();
        SetScaleFactor();
        
        if (IsTilesLoading)
        {
            LoadingInProgress();
        }
        else
        {
            LoadingDone();
        }
    }

    private void SetScaleFactor()
    {
        _scaleFactor.text = $"Scale factor:{_cameraComponent.qualityScalingFactor.ToString()}";
    }

    void SetMapHeight()
    {
        _mapHeight.text = $"Height:{RayController.Height.ToString("F4")}";
        MapHeight = RayController.Height;
    }

    void SetMapAltitude()
    {
        _mapAltitude.text = $"Altitude:{_mapUpdater.mapLocationComponent.Position.Z.ToString("F4")}";
    }

    private void SetLOD()
    {
        double cameraAltitude = _mapUpdater.mapLocationComponent.Position.Z;

        // Find the appropriate LOD level
        int currentLOD = LOD_levels.LodLevels.Count-1; // Default to the lowest detail (max multiplier)

        // Walks the levels in the collection's order, taking each key whose value is above the
        // altitude and stopping at the first that is not. Example with levels 0:1000 then 1:500 at
        // altitude 700: 700 < 1000 gives 0, then 700 < 500 fails, so the result is 0. If the
        // altitude is not below the first value, the default Count-1 stays.
        foreach (var level in LOD_levels.LodLevels)
        {
            if (!(cameraAltitude < level.Value))
            {
                break;
            }

            currentLOD = level.Key;
        }

        // Only update if LOD changes
        if (currentLOD != lastLOD)
        {
            lastLOD = currentLOD;
            _lod.text = $"LOD: {currentLOD}";
            CurrentLOD = currentLOD;
        }
    }
    

    /// <summary>
    /// Marks loading as finished in the label and the shared flag; a later InProgress status sets
    /// the flag again.
    /// </summary>
    void AbordLoading()
    {
        IsTilesLoading = false;
        _loadingState.text = "Loading DONE";
        _loadingState.color = Color.green;
        _isAborded = true;
    }
}

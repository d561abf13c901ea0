/*
 * Turns two typed place names into a ground route: each name is geocoded through a Provider,
 * directions between the two points are fetched for the mode in
 * ProfileButtonsController.CurrentModeType, and the waypoints are measured and wrapped in a
 * FileData passed to FileDataRecived subscribers. The save button stores the last built FileData
 * in RoutesInfo.FileData under the route name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
public class RouteSearchEngine : MonoBehaviour
{
    [SerializeField] private DataBridge _routeBuilder;
    [SerializeField] private ProfileButtonsController _profileButtonsController;
    [SerializeField] private TMP_InputField _firstField;
    [SerializeField] private TMP_InputField _secondField;
    [SerializeField] private Button _searchButton;
    [SerializeField] private Button _saveDataButton;

    private string _routeName;
    private string _firstPlaceName;
    private string _secondPlaceName;
    private FileData _currentFileData;

    public Action<FileData> FileDataRecived;

    private void Awake()
    {
        _searchButton.onClick.AddListener(BuildWay);
        _saveDataButton.onClick.AddListener(SaveData);
    }

    /// <summary>
    /// Being async void, this has no caller to receive errors, so the try block logs any exception
    /// from the search instead.
    /// </summary>
    private async void BuildWay()
    {
        try
        {
            List<LatLng> waypointsCoords = await StartSearching();

            if (waypointsCoords == null)
            {
                Debug.LogError("Waypoints are null. Cannot build the route.");
                return;
            }

            // For inputs "A" and "B" the route is named "A - B", from the names StartSearching
            // stored.
            _routeName = $"{_firstPlaceName} - {_secondPlaceName}";
            // Two figures are kept: the length along all waypoints and the straight distance from
            // first to last.
            float totalWayLenght = WayDiagnostics.GetTotalWayLenght(waypointsCoords);
            float distance = WayDiagnostics.GetDistanceFromStartToEnd(waypointsCoords);

            List<RouteData> routes = new() { new RouteData(_routeName, RouteType.Ground, waypointsCoords, totalWayLenght, distance) };
            _currentFileData = new FileData(_routeName, null, routes, new());
            FileDataRecived?.Invoke(_currentFileData);
            Debug.Log($"Route '{_routeName}' built and sent for processing.");
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error in BuildWay: {ex.Message}");
        }
    }

    private async Task<List<LatLng>> StartSearching()
    {
        // An empty field ends the search with null, which BuildWay reports as an error.
        if (_firstField.text == string.Empty || _secondField.text == string.Empty) return null;
        Provider provider = new();

        _firstPlaceName = _firstField.text;
        _secondPlaceName = _secondField.text;

        // The names are geocoded one after the other before directions are requested for both
        // points.
        LatLng firstPlaceCoord = await provider.SearchingCoordinatesByString(_firstPlaceName);
        LatLng secondPlaceCoord = await provider.SearchingCoordinatesByString(_secondPlaceName);

        List<LatLng> waypointsCoords = await provider.GetDirectionByWaypoints(new List<LatLng> { firstPlaceCoord, secondPlaceCoord }
            , ProfileButtonsController.CurrentModeType);
        Debug.Log(waypointsCoords.Count);

        return waypointsCoords;
    }
    /// <summary>
    /// Saves only the first route under a name; a later route with the same name is ignored. Before
    /// any search the name is null and nothing is saved.
    /// </summary>
    private void SaveData()
    {
        if (_routeName == null || RoutesInfo.FileData.ContainsKey(_routeName)) return;
        RoutesInfo.FileData[_routeName] = _currentFileData;

        Debug.Log($"The route {_routeName} saved");
    }
}

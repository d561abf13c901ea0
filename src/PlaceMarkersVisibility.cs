using UnityEngine;

/// <summary>
/// Shows or hides a marker's visual part; the object itself stays active.
/// </summary>
public class PlaceMarkersVisibility : MonoBehaviour
{
    [SerializeField] private GameObject visual;

    /// <summary>
    /// False for markers that must stay shown while the moving point passes.
    /// </summary>
    public bool CanFade { get; set; } = true;

    public void ShowPlaceMarker()
    {
        visual.SetActive(true);
    }

    public void HidePlaceMarker()
    {
        visual.SetActive(false);
    }
}

using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Parts of a place-marker prefab, its selection mark and its flashlight fade.
/// </summary>
public class PlaceMarkerInfo : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI Lable;
    public Image LableBackground;
    public RectTransform LableTransform;
    public RectTransform MaskWrapper;
    public BoxCollider ColliderHelper;
    public VerticalLayoutGroup VerticalGroup;
    [SerializeField] private GameObject selectionMark;

    /// <summary>
    /// The raw placemark name, with the marker flag characters and "(time/height)" groups.
    /// </summary>
    public string RootLable { get; set; }
    public LatLng Coordinate { get; set; }

    public void Select()
    {
        selectionMark.SetActive(true);
    }

    public void Deselect()
    {
        selectionMark.SetActive(false);
    }

    public void ApplyFlashlightAlpha(float alpha)
    {
        Color iconColor = Icon.color;
        iconColor.a = alpha;
        Icon.color = iconColor;
        Color lableColor = Lable.color;
        lableColor.a = alpha;
        Lable.color = lableColor;
    }
}

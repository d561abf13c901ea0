using UnityEngine;

/// <summary>
/// Look of a track line: wider while selected, striped while faded by the flashlight.
/// </summary>
public class TrackInfo : MonoBehaviour
{
    [SerializeField] private float selectedWidth = 2f;

    private LineRenderer _line;

    private void Awake()
    {
        _line = GetComponent<LineRenderer>();
    }

    public void Select()
    {
        _line.widthMultiplier = selectedWidth;
    }

    public void Deselect()
    {
        _line.widthMultiplier = 1f;
    }

    public void SetStriped(bool isStriped)
    {
        _line.material.SetFloat("_Striped", isStriped ? 1f : 0f);
    }
}

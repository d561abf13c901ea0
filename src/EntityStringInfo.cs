/*
 * Binds one list row to callbacks given in Init. A left single click calls the select callback and
 * a left double click the pick callback, while other buttons are ignored. The eye button flips
 * IsVisible and reports the new state. The segment button steps SegmentType to its next enum value
 * and reports it. Init also sets the name, the segment text and the icon, and clears the
 * highlight.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Row of the clip's entity or key list: a click selects, a double click picks, the buttons switch
/// visibility and the key's segment type.
/// </summary>
public class EntityStringInfo : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private Button visibilityButton;
    [SerializeField] private Image visibilityIcon;
    [SerializeField] private Sprite visibleSprite;
    [SerializeField] private Sprite hiddenSprite;
    [SerializeField] private Button segmentButton;
    [SerializeField] private TextMeshProUGUI segmentText;
    [SerializeField] private GameObject highlight;

    private Action _onSelected;
    private Action _onDoubleClicked;
    private Action<bool> _onVisibilityChanged;
    private Action<SegmentType> _onSegmentTypeChanged;
    private SegmentType _segmentType;

    /// <summary>
    /// Kept here so ToggleVisibility can flip it; SetVisible keeps the icon sprite in step with it.
    /// </summary>
    public bool IsVisible { get; private set; }

    private void Awake()
    {
        visibilityButton.onClick.AddListener(ToggleVisibility);
        segmentButton.onClick.AddListener(NextSegmentType);
    }

    public void Init(IEntityTable table, Action onSelected, Action onDoubleClicked, Action onDeleted,
        Action<bool> onVisibilityChanged, Action<SegmentType> onSegmentTypeChanged, bool isVisible,
        SegmentType segmentType = default)
    {
        nameText.text = table.Name;
        _onSelected = onSelected;
        _onDoubleClicked = onDoubleClicked;
        _onVisibilityChanged = onVisibilityChanged;
        _onSegmentTypeChanged = onSegmentTypeChanged;
        _segmentType = segmentType;
        segmentText.text = segmentType.ToString();
        // Goes through SetVisible so the icon sprite matches the initial state.
        SetVisible(isVisible);
        SetHighlight(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        // Unity delivers the first click of a double click separately with clickCount 1, so a
        // double click calls select before it calls pick.
        if (eventData.clickCount == 2)
        {
            _onDoubleClicked?.Invoke();
        }
        else
        {
            _onSelected?.Invoke();
        }
    }

    public void SetVisible(bool isVisible)
    {
        IsVisible = isVisible;
        visibilityIcon.sprite = isVisible ? visibleSprite : hiddenSprite;
    }

    public void SetHighlight(bool isHighlighted)
    {
        highlight.SetActive(isHighlighted);
    }

    public void EnableSegmentButton(bool enable)
    {
        segmentButton.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Replaces only the segment callback; the other callbacks from Init stay as they were.
    /// </summary>
    public void SetSegmentTypeChangedCallback(Action<SegmentType> callback)
    {
        _onSegmentTypeChanged = callback;
    }

    private void ToggleVisibility()
    {
        // Flips first, so the callback receives the new state.
        SetVisible(!IsVisible);
        _onVisibilityChanged?.Invoke(IsVisible);
    }

    private void NextSegmentType()
    {
        var values = (SegmentType[])Enum.GetValues(typeof(SegmentType));
        // Moves to the next value in declaration order and wraps at the end: with Short and Long,
        // Short becomes Long and Long becomes Short.
        _segmentType = values[(Array.IndexOf(values, _segmentType) + 1) % values.Length];
        segmentText.text = _segmentType.ToString();
        _onSegmentTypeChanged?.Invoke(_segmentType);
    }
}

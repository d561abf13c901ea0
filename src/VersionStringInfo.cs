/*
 * Shows one clip version as a list row: Init stores the version table, its parameter text and the
 * click and delete callbacks, then names the row from the table's Order. Call UpdateOrder again
 * whenever that Order changes, since nothing else refreshes the name.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Row of the clip's version list: "Version N" (N = Order + 1) and the version's values.
/// </summary>
public class VersionStringInfo : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI paramsText;
    [SerializeField] private Button deleteButton;
    [SerializeField] private GameObject highlight;

    private IVersionTable _table;
    private Action _onClicked;
    private Action _onDeleted;

    private void Awake()
    {
        // Bound once; the lambda reads _onDeleted when clicked, so a later Init swaps the
        // callback.
        deleteButton.onClick.AddListener(() => _onDeleted?.Invoke());
    }

    public void Init(IVersionTable table, object parameters, Action onClicked, Action onDeleted)
    {
        _table = table;
        _onClicked = onClicked;
        _onDeleted = onDeleted;
        paramsText.text = parameters?.ToString();
        UpdateOrder();
    }

    public void UpdateOrder()
    {
        nameText.text = $"Version {_table.Order + 1}";
    }

    public void SetHighlight(bool isHighlighted)
    {
        highlight.SetActive(isHighlighted);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only left clicks select.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            _onClicked?.Invoke();
        }
    }
}

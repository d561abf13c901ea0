/*
 * Shows its entry's label; on click it opens the entry's sub-menu through the controller, or runs
 * the entry's callback and hides the menus. Init must run before the first click, since OnClick
 * reads both fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the context menu: opens the entry's sub-menu or runs its callback.
/// </summary>
public class ContextMenuItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private Button button;

    private ContextMenuEntry _entry;
    private ContextMenuController _controller;

    private void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    public void Init(ContextMenuEntry entry, ContextMenuController controller)
    {
        _entry = entry;
        _controller = controller;
        label.text = entry.Label;
    }

    private void OnClick()
    {
        // A non-null sub-item list wins: the callback is then skipped and the menus stay open.
        if (_entry.SubItems != null)
        {
            _controller.ShowSubMenu(_entry.SubItems);
            return;
        }
        _entry.Callback?.Invoke();
        _controller.HideRecursive();
    }
}

/*
 * Shows a context menu of buttons at a screen position and, on request, a second list of
 * sub-entries in a separate container. Each entry becomes a ContextMenuItem prefab instance that
 * gets the entry and this controller, and every instance is tracked so the next Show, ShowSubMenu
 * or Hide can destroy it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContextMenuController : MonoBehaviour
{
    public RectTransform Container;
    public RectTransform SubMenuContainer;
    public ContextMenuItem ItemPrefab;

    private List<ContextMenuEntry> _mainEntries;
    private List<ContextMenuEntry> _currentSubMenuEntries;

    private List<GameObject> spawnedItems = new();
    private List<GameObject> spawnedSubItems = new();

    /// <summary>
    /// Clears the old items and any sub-menu before spawning, so each call shows only the given
    /// entries.
    /// </summary>
    public void Show(List<ContextMenuEntry> entries, Vector2 position)
    {
        _mainEntries = entries;
        _currentSubMenuEntries = null;

        Clear();
        ClearSubMenu();

        gameObject.SetActive(true);
        transform.position = position;

        foreach (var entry in entries)
        {
            ContextMenuItem item = Instantiate(ItemPrefab, Container);
            item.Init(entry, this);
            spawnedItems.Add(item.gameObject);
        }
    }

    public void ShowSubMenu(List<ContextMenuEntry> subEntries)
    {
        // A null or empty list just closes any open sub-menu.
        if (subEntries == null || subEntries.Count == 0)
        {
            ClearSubMenu();
            return;
        }

        _currentSubMenuEntries = subEntries;
        ClearSubMenu();

        foreach (var entry in subEntries)
        {
            ContextMenuItem item = Instantiate(ItemPrefab, SubMenuContainer);
            item.Init(entry, this);
            spawnedSubItems.Add(item.gameObject);
        }
    }

    public void Hide()
    {
        Clear();
        ClearSubMenu();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the entire menu hierarchy (both the main menu and any sub-menu).
    /// </summary>
    public void HideRecursive()
    {
        Hide();
    }

    private void Clear()
    {
        foreach (var obj in spawnedItems)
        {
            // An item destroyed elsewhere compares equal to null in Unity and is skipped.
            if (obj != null)
            {
                Destroy(obj);
            }
        }
        spawnedItems.Clear();
    }

    private void ClearSubMenu()
    {
        foreach (var obj in spawnedSubItems)
        {
            if (obj != null)
            {
                Destroy(obj);
            }
        }
        spawnedSubItems.Clear();
    }

    public void HideSubMenu()
    {
        _currentSubMenuEntries = null;
        ClearSubMenu();
    }
}

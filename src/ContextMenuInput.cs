/*
 * Opens and closes the context menu from mouse input each frame. A right click raycasts the UI
 * under the pointer and opens the menu of the first hit object that has an IContextMenuProvider on
 * itself or an ancestor; if none is found the menu is hidden. A left click while the menu is open
 * hides it unless the click landed on the menu or one of its children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ContextMenuInput : MonoBehaviour
{
    [SerializeField] private ContextMenuController contextMenu;

    private void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            // Perform a raycast in the UI to find the topmost object under the mouse.
            PointerEventData pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            // EventSystem.RaycastAll returns hits sorted front to back, so the topmost object with
            // a provider wins and the search stops there.
            foreach (var result in results)
            {
                GameObject hitObject = result.gameObject;
                // Search the hit object and its ancestors for an IContextMenuProvider.
                var provider = FindProviderInSelfOrParents(hitObject);
                if (provider != null)
                {
                    var items = provider.GetMenuItems();
                    contextMenu.Show(items, Input.mousePosition);
                    return;
                }
            }

            contextMenu.HideRecursive();
        }
        else if (Input.GetMouseButtonDown(0))
        {
            if (contextMenu.gameObject.activeSelf)
            {
                PointerEventData pointerData = new PointerEventData(EventSystem.current)
                {
                    position = Input.mousePosition
                };
                var results = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointerData, results);

                bool clickedInside = false;
                foreach (var result in results)
                {
                    GameObject hitObject = result.gameObject;
                    // Hits on any descendant count as inside, so clicking a menu item does not
                    // close the menu before it is handled.
                    if (hitObject == contextMenu.gameObject || hitObject.transform.IsChildOf(contextMenu.transform))
                    {
                        clickedInside = true;
                        break;
                    }
                }
                if (!clickedInside)
                {
                    contextMenu.HideRecursive();
                }
            }
        }
    }

    /// <summary>
    /// Searches the object and its ancestors for an IContextMenuProvider component.
    /// </summary>
    /// <returns>The first found provider, or null if none is found.</returns>
    private IContextMenuProvider FindProviderInSelfOrParents(GameObject obj)
    {
        var provider = obj.GetComponent<IContextMenuProvider>();
        if (provider != null) return provider;
        Transform parent = obj.transform.parent;
        while (parent != null)
        {
            provider = parent.GetComponent<IContextMenuProvider>();
            if (provider != null)
            {
                return provider;
            }

            parent = parent.parent;
        }
        return null;
    }
}

/*
 * Stores an entity context and raises OnClicked with it on each pointer click, even before Init,
 * when the context is still null. Init also switches the optional highlight object off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SceneObjectInfo : MonoBehaviour , IPointerClickHandler
{
    public IEntityContext EntityContext { get; private set; }
    [SerializeField] private GameObject highlightObject;
    
    public event Action<IEntityContext> OnClicked;

    public void Init(IEntityContext context)
    {
        EntityContext = context;
        SetHighlight(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClicked?.Invoke(EntityContext);
    }

    public void SetHighlight(bool isActive)
    {
        if (highlightObject != null)
        {
            highlightObject.SetActive(isActive);
        }
    }
}

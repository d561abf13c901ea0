using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a row within or between drop containers. A drop over another row takes that row's index,
/// over a container's empty area its end; anywhere else the row goes back and nothing is raised.
/// </summary>
public class UIDragReorderItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Transform _oldParent;
    private int _oldIndex;
    private Vector3 _startPosition;
    private Vector3 _offset;

    /// <summary>
    /// (dragItem, oldParent, newParent, oldIndex, newIndex), raised after the row is moved.
    /// </summary>
    public event Action<UIDragReorderItem, Transform, Transform, int, int> OnItemDropped;

    public void ClearAndAddDropHandler(Action<UIDragReorderItem, Transform, Transform, int, int> handler)
    {
        OnItemDropped = handler;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _oldParent = transform.parent;
        _oldIndex = transform.GetSiblingIndex();
        _startPosition = transform.position;
        _offset = _startPosition - (Vector3)eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = (Vector3)eventData.position + _offset;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        transform.position = _startPosition;
        GameObject target = eventData.pointerCurrentRaycast.gameObject;
        if (target == null)
        {
            return;
        }
        UIDragReorderItem row = target.transform.GetComponentInParent<UIDragReorderItem>();
        Transform newParent;
        int newIndex;
        if (row != null && row != this && row.transform.parent.GetComponent<DropContainer>() != null)
        {
            newParent = row.transform.parent;
            newIndex = row.transform.GetSiblingIndex();
        }
        else if (row == null && target.transform.GetComponentInParent<DropContainer>() != null)
        {
            newParent = target.transform.GetComponentInParent<DropContainer>().transform;
            newIndex = newParent == _oldParent ? newParent.childCount - 1 : newParent.childCount;
        }
        else
        {
            return;
        }
        transform.SetParent(newParent);
        transform.SetSiblingIndex(newIndex);
        OnItemDropped?.Invoke(this, _oldParent, newParent, _oldIndex, newIndex);
    }
}

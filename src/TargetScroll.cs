using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls a vertical ScrollRect just enough to bring an item into its viewport.
/// </summary>
public class TargetScroll
{
    public void ScrollToMakeVisible(MonoBehaviour host, RectTransform content, RectTransform item, RectTransform viewport, ScrollRect scrollRect)
    {
        float scrollable = content.rect.height - viewport.rect.height;
        if (scrollable <= 0f)
        {
            return;
        }
        // Distances below the content's top edge.
        float itemTop = content.rect.yMax - (content.InverseTransformPoint(item.position).y + item.rect.yMax);
        float itemBottom = itemTop + item.rect.height;
        float offset = (1f - scrollRect.verticalNormalizedPosition) * scrollable;
        if (itemTop < offset)
        {
            offset = itemTop;
        }
        else if (itemBottom > offset + viewport.rect.height)
        {
            offset = itemBottom - viewport.rect.height;
        }
        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(1f - offset / scrollable);
    }
}

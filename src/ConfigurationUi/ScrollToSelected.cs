/*
 * When its element is selected, scrolls the parent ScrollRect vertically just far enough to bring
 * the element's top or bottom edge inside the viewport.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TeleportEverything.ConfigurationUi;
internal sealed class ScrollToSelected : MonoBehaviour, ISelectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        ScrollRect scroll = GetComponentInParent<ScrollRect>();
        if (scroll == null || scroll.content == null || scroll.viewport == null)
            return;
        Vector3[] bounds = new Vector3[4];
        ((RectTransform)transform).GetWorldCorners(bounds);
        // Corners 0 and 1 are the bottom-left and top-left corners, and they are converted into
        // viewport space so they can be compared with the viewport rect.
        float bottomY = scroll.viewport.InverseTransformPoint(bounds[0]).y;
        float topY = scroll.viewport.InverseTransformPoint(bounds[1]).y;
        // A top above the viewport gives a negative shift: a top at 30 with yMax 20 gives -10.
        // Otherwise a bottom below yMin gives a positive shift.
        float correction =
            topY > scroll.viewport.rect.yMax ? scroll.viewport.rect.yMax - topY
            : bottomY < scroll.viewport.rect.yMin ? scroll.viewport.rect.yMin - bottomY
            : 0f;
        Vector2 position = scroll.content.anchoredPosition;
        position.y += correction;
        // Clamping keeps the position between 0 and the content height minus the viewport height,
        // so content shorter than the viewport stays at 0.
        float maxScroll = Mathf.Max(0f, scroll.content.rect.height - scroll.viewport.rect.height);
        position.y = Mathf.Clamp(position.y, 0f, maxScroll);
        scroll.content.anchoredPosition = position;
    }
}

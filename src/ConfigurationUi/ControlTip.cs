/*
 * Shows and hides a tooltip object (Target) while its host control is hovered or selected, and
 * places it inside the Bounds rectangle. Pointer and selection events set three flags, and
 * UpdateTip decides from them whether the tip is visible. When visible, UpdateTip brings the tip
 * to the front and places it either beside the pointer or above Owner. Every placement ends in
 * PositionClamped, which keeps the tip inside the on-screen part of Bounds, and disabling the
 * component clears all flags and hides the tip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace TeleportEverything.ConfigurationUi;
internal sealed class ControlTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISubmitHandler, ISelectHandler, IDeselectHandler
{
    public GameObject Target;
    public RectTransform Bounds;
    public RectTransform Owner;
    public bool FollowPointer;
    public bool DismissOnActivate;

    private bool _hovered;
    private bool _selected;
    /// <summary>
    /// Set by a click or submit when DismissOnActivate is on, and it hides the tip even while
    /// hovered or selected. A new enter, select or deselect clears it.
    /// </summary>
    private bool _dismissed;

    public void OnPointerEnter(PointerEventData data)
    {
        _hovered = true;
        _dismissed = false;
        UpdateTip();
    }

    public void OnPointerExit(PointerEventData data)
    {
        _hovered = false;
        if (DismissOnActivate && !_selected) _dismissed = true;
        UpdateTip();
    }

    public void OnPointerClick(PointerEventData data)
    {
        if (DismissOnActivate) Dismiss();
    }

    public void OnSubmit(BaseEventData data)
    {
        if (DismissOnActivate) Dismiss();
    }

    public void OnSelect(BaseEventData data)
    {
        _selected = true;
        _dismissed = false;
        UpdateTip();
    }

    public void OnDeselect(BaseEventData data)
    {
        _selected = false;
        _dismissed = false;
        UpdateTip();
    }

    private void Update()
    {
        if (FollowPointer && _hovered && Target != null && Target.activeSelf)
            PositionAt(Input.mousePosition, true);
    }

    private void OnDisable()
    {
        _hovered = _selected = _dismissed = false;
        if (Target != null) Target.SetActive(false);
    }

    private void Dismiss()
    {
        _dismissed = true;
        UpdateTip();
    }

    private void UpdateTip()
    {
        if (Target == null) return;
        // The tip is visible while hovered or selected, unless it was dismissed.
        var active = !_dismissed && (_hovered || _selected);
        if (Target.activeSelf != active) Target.SetActive(active);
        if (!active) return;
        var tip = Target.transform;
        // Being the last sibling draws the tip above its siblings, and the index check avoids
        // reordering on every update.
        if (tip.parent != null && tip.GetSiblingIndex() != tip.parent.childCount - 1) tip.SetAsLastSibling();
        // When the control is both hovered and FollowPointer is on, the pointer position wins over
        // placing the tip above Owner.
        if (FollowPointer && _hovered) PositionAt(Input.mousePosition, true);
        else if (_selected && Owner != null) PositionAtOwner();
    }

    private void PositionAtOwner()
    {
        if (Target == null || Bounds == null || Owner == null) return;
        // Owner's four world corners are mapped into Bounds local space, and their min and max
        // give Owner's box there.
        var corners = new Vector3[4];
        Owner.GetWorldCorners(corners);
        var min = new Vector2(float.MaxValue, float.MaxValue);
        var max = new Vector2(float.MinValue, float.MinValue);
        foreach (var corner in corners)
        {
            Vector2 point;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                Bounds, RectTransformUtility.WorldToScreenPoint(null, corner), null, out point);
            min = Vector2.Min(min, point);
            max = Vector2.Max(max, point);
        }
        var size = ((RectTransform)Target.transform).rect.size;
        // The tip is centred horizontally over Owner and its bottom sits 8 units above Owner's
        // top. For example, Owner spanning y 0..40 with a tip 30 high gives top 78 and a tip
        // bottom at 48.
        var left = (min.x + max.x - size.x) * 0.5f;
        var top = max.y + size.y + 8f;
        PositionClamped(left, top);
    }

    private void PositionAt(Vector2 screenPosition, bool pointer)
    {
        if (Target == null || Bounds == null) return;
        Vector2 point;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(Bounds, screenPosition, null, out point))
            return;
        var size = ((RectTransform)Target.transform).rect.size;
        var left = point.x + 18f;
        var top = point.y - 18f;
        var visible = VisibleBounds();
        // The tip sits 18 units right of and below the pointer. It flips to the left side if it
        // would pass the right edge, and flips above the pointer if it would pass the bottom edge.
        if (pointer && left + size.x > visible.xMax) left = point.x - size.x - 18f;
        if (pointer && top - size.y < visible.yMin) top = point.y + size.y + 18f;
        PositionClamped(left, top);
    }

    private Rect VisibleBounds()
    {
        if (Bounds == null) return default;
        var r = Bounds.rect;
        Vector2 min, max;
        // Mapping the screen's corners into Bounds space makes the result the overlap of Bounds
        // and the screen, inset by 10 units on each side.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Bounds, Vector2.zero, null, out min);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            Bounds, new Vector2(Screen.width, Screen.height), null, out max);
        var left = Mathf.Max(r.xMin, min.x);
        var right = Mathf.Min(r.xMax, max.x);
        var bottom = Mathf.Max(r.yMin, min.y);
        var top = Mathf.Min(r.yMax, max.y);
        return Rect.MinMaxRect(left + 10f, bottom + 10f, right - 10f, top - 10f);
    }

    private void PositionClamped(float left, float top)
    {
        if (Target == null || Bounds == null) return;
        var tip = (RectTransform)Target.transform;
        var visible = VisibleBounds();
        var size = tip.rect.size;
        // Centre anchors with a top-left pivot make (left, top) the tip's top-left corner.
        tip.anchorMax = tip.anchorMin = new Vector2(0.5f, 0.5f);
        tip.pivot = new Vector2(0f, 1f);
        var minLeft = visible.xMin;
        var maxLeft = visible.xMax - size.x;
        var minTop = visible.yMin + size.y;
        var maxTop = visible.yMax;
        // A tip wider than the visible area is centred in it instead of clamped. Height is handled
        // the same way on the next line.
        left = maxLeft < minLeft ? (visible.xMin + visible.xMax - size.x) * 0.5f : Mathf.Clamp(left, minLeft, maxLeft);
        top = maxTop < minTop ? (visible.yMin + visible.yMax + size.y) * 0.5f : Mathf.Clamp(top, minTop, maxTop);
        tip.anchoredPosition = new Vector2(left, top);
    }
}

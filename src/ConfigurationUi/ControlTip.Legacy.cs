/*
 * Shows and places a tooltip object for a UI control, driven by pointer and selection events from
 * the Unity event system. Hover or selection makes the tip visible unless a click or submit has
 * dismissed it, and pointer entry, selection and deselection clear that dismissal. Placement
 * follows the pointer when FollowPointer is set and the control is hovered, otherwise sits above
 * Owner while selected. Every position passes through PositionClamped so the tip stays inside the
 * on-screen part of Bounds. Disabling the component resets all flags and hides the tip.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed class ControlTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Target is the tip object shown and hidden here; Bounds is the rectangle whose local
        /// space all positions are computed in; Owner is the rectangle the tip centres over while
        /// selected.
        /// </summary>
        public GameObject Target;
        public RectTransform Bounds;
        public RectTransform Owner;
        public bool FollowPointer;
        public bool DismissOnActivate;

        private bool _hovered;
        private bool _selected;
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
            if (DismissOnActivate && !_selected)
            {
                _dismissed = true;
            }
            UpdateTip();
        }

        public void OnPointerClick(PointerEventData data)
        {
            if (DismissOnActivate)
            {
                Dismiss();
            }
        }

        public void OnSubmit(BaseEventData data)
        {
            if (DismissOnActivate)
            {
                Dismiss();
            }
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
            {
                // Re-placing every frame keeps a pointer-following tip under a moving mouse, and
                // the activeSelf check skips this while the tip is hidden.
                PositionAt(Input.mousePosition, true);
            }
        }

        private void OnDisable()
        {
            _hovered = _selected = _dismissed = false;
            if (Target != null)
            {
                // Hiding the target here keeps a tip from staying on screen after its control is
                // disabled mid-hover.
                Target.SetActive(false);
            }
        }

        private void Dismiss()
        {
            _dismissed = true;
            UpdateTip();
        }

        private void UpdateTip()
        {
            if (Target == null)
            {
                return;
            }

            // Dismissal wins over both hover and selection, so an activated control stays without
            // a tip until the pointer re-enters or selection changes.
            bool visible = !_dismissed && (_hovered || _selected);
            if (Target.activeSelf != visible)
            {
                Target.SetActive(visible);
            }
            if (!visible)
            {
                return;
            }

            if (Target.transform.parent == transform.parent)
            {
                // Moving the tip to the last sibling makes it draw above the other children of the
                // shared parent, since later UI siblings render on top.
                Target.transform.SetAsLastSibling();
            }

            // Pointer placement takes precedence; a hovered tip without FollowPointer that is not
            // selected keeps its last position.
            if (FollowPointer && _hovered)
            {
                PositionAt(Input.mousePosition, true);
                return;
            }

            if (_selected && Owner != null)
            {
                PositionAtOwner();
            }
        }

        private void PositionAtOwner()
        {
            if (Target == null || Bounds == null || Owner == null)
            {
                return;
            }

            Vector3[] corners = new Vector3[4];
            Owner.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                // Each world corner of Owner is taken to screen space and then into Bounds' local
                // space with a null camera, as Unity uses for screen-space overlay canvases, and
                // the running min and max give Owner's box there.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(Bounds, RectTransformUtility.WorldToScreenPoint(null, corner), null, out Vector2 local);
                min = Vector2.Min(min, local);
                max = Vector2.Max(max, local);
            }

            Vector2 size = ((RectTransform)Target.transform).rect.size;
            // The tip is centred on Owner and, with its top-left pivot, its bottom edge lands 8
            // units above Owner's top; an owner spanning x -50 to 50 with a 200-wide tip gives
            // left -100.
            float left = (min.x + max.x - size.x) * 0.5f;
            float top = max.y + size.y + 8f;
            PositionClamped(left, top);
        }

        private void PositionAt(Vector2 screenPosition, bool pointer)
        {
            if (Target == null || Bounds == null)
            {
                return;
            }

            // If the point cannot be mapped into Bounds, the tip keeps its current place.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(Bounds, screenPosition, null, out Vector2 local))
            {
                return;
            }

            Vector2 size = ((RectTransform)Target.transform).rect.size;
            // The tip starts 18 units right of and below the pointer; with the pointer at x 300, a
            // 200-wide tip and a visible right edge of 400, left 318 would overflow, so it flips
            // to 300 - 200 - 18 = 82.
            float left = local.x + 18f;
            float top = local.y - 18f;
            if (pointer && left + size.x > VisibleBounds().xMax)
            {
                left = local.x - size.x - 18f;
            }
            if (pointer && top - size.y < VisibleBounds().yMin)
            {
                top = local.y + size.y + 18f;
            }
            PositionClamped(left, top);
        }

        private Rect VisibleBounds()
        {
            if (Bounds == null)
            {
                return default(Rect);
            }

            Rect rect = Bounds.rect;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Bounds, Vector2.zero, null, out Vector2 screenMin);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Bounds, new Vector2(Screen.width, Screen.height), null, out Vector2 screenMax);
            // Intersects Bounds' own rect with the screen rectangle mapped into the same space,
            // then insets 10 units on each side as a margin.
            float xMin = Mathf.Max(rect.xMin, screenMin.x);
            float xMax = Mathf.Min(rect.xMax, screenMax.x);
            float yMin = Mathf.Max(rect.yMin, screenMin.y);
            float yMax = Mathf.Min(rect.yMax, screenMax.y);
            return Rect.MinMaxRect(xMin + 10f, yMin + 10f, xMax - 10f, yMax - 10f);
        }

        private void PositionClamped(float left, float top)
        {
            if (Target == null || Bounds == null)
            {
                return;
            }

            RectTransform tip = (RectTransform)Target.transform;
            Rect visible = VisibleBounds();
            Vector2 size = tip.rect.size;

            Vector2 center = new Vector2(0.5f, 0.5f);
            tip.anchorMax = center;
            tip.anchorMin = center;
            // Centre anchors and a top-left pivot make (left, top) the tip's top-left corner,
            // measured from the centre of its parent.
            tip.pivot = new Vector2(0f, 1f);

            float minLeft = visible.xMin;
            float maxLeft = visible.xMax - size.x;
            float minTop = visible.yMin + size.y;
            float maxTop = visible.yMax;
            // When the tip is wider than the visible area the clamp range is empty, so it is
            // centred instead: visible x 10 to 390 and width 400 give maxLeft -10 and left 0.
            left = maxLeft < minLeft ? (visible.xMin + visible.xMax - size.x) * 0.5f : Mathf.Clamp(left, minLeft, maxLeft);
            // Vertically the top must stay between yMin plus the tip height and yMax; a tip taller
            // than that span is centred the same way.
            top = maxTop < minTop ? (visible.yMin + visible.yMax + size.y) * 0.5f : Mathf.Clamp(top, minTop, maxTop);
            tip.anchoredPosition = new Vector2(left, top);
        }
    }
}

// Stand-in for the Unity UI module's selectable controls and scroll view (UnityEngine.UI); not the real engine.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }

        public Sprite pressedSprite { get; set; }

        public Sprite selectedSprite { get; set; }

        public Sprite disabledSprite { get; set; }
    }

    public struct Navigation
    {
        public enum Mode
        {
            None,
            Horizontal,
            Vertical,
            Automatic,
            Explicit
        }

        public Mode mode { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private bool _interactable = true;

        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        public Transition transition { get; set; } = Transition.ColorTint;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public SpriteState spriteState { get; set; }

        public Graphic targetGraphic { get; set; }

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };

        /// <summary>Turning a selected control off also clears the selection.</summary>
        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value)
                {
                    return;
                }
                _interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>Own flag and every enabled CanvasGroup on this object and above.</summary>
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            // The walk always reaches the root, unlike Unity, which stops at a CanvasGroup set to
            // ignore parent groups, so groups above that one can block interaction here but not in
            // Unity.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private protected bool Usable => isActiveAndEnabled && IsInteractable();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && Usable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        private bool _isOn;

        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public Graphic graphic { get; set; }

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (_isOn == value)
            {
                return;
            }
            // No ToggleGroup is consulted and graphic is never shown or hidden here, whereas
            // Unity's Toggle fades its graphic to follow isOn.
            _isOn = value;
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && Usable)
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        private float _minValue;
        private float _maxValue = 1f;
        private float _value;

        public class SliderEvent : UnityEvent<float>
        {
        }

        public RectTransform fillRect { get; set; }

        public RectTransform handleRect { get; set; }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>A new bound re-clamps the value, and a change that causes is reported.</summary>
        public float minValue
        {
            get => _minValue;
            set { _minValue = value; Set(_value, true); }
        }

        public float maxValue
        {
            get => _maxValue;
            set { _maxValue = value; Set(_value, true); }
        }

        public float value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float next = Mathf.Clamp(input, _minValue, _maxValue);
            if (next == _value)
            {
                return;
            }
            // fillRect and handleRect are never moved here, whereas Unity's Slider repositions
            // them to match each new value.
            _value = next;
            if (notify)
            {
                onValueChanged.Invoke(next);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        public Direction direction { get; set; } = Direction.LeftToRight;

        public RectTransform handleRect { get; set; }
    }

    /// <summary>
    /// Only holds settings: nothing here moves content on drag or scroll-wheel input, as Unity's
    /// ScrollRect does.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        public float scrollSensitivity { get; set; } = 1f;

        public Scrollbar verticalScrollbar { get; set; }
    }
}

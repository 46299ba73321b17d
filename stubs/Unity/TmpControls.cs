// Stand-in for TextMeshPro's input field and dropdown (TMPro); not the real package.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
    {
        private string _text = "";
        private bool _focused;
        private TMP_Text _textComponent;
        private Graphic _placeholder;
        private TMP_FontAsset _fontAsset;

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public RectTransform textViewport { get; set; }

        public LineType lineType { get; set; } = LineType.SingleLine;

        /// <summary>0 means no limit.</summary>
        public int characterLimit { get; set; }

        public bool customCaretColor { get; set; }

        public Color caretColor { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        public int caretWidth { get; set; } = 1;

        public float caretBlinkRate { get; set; } = 0.85f;

        public Color selectionColor { get; set; } = new Color(0.66f, 0.8f, 1f, 0.75f);

        /// <summary>True while the field is being edited: from select or activation until deselect or deactivation.</summary>
        public bool isFocused => _focused;

        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        public TMP_Text textComponent
        {
            get => _textComponent;
            set { _textComponent = value; ForceLabelUpdate(); }
        }

        public Graphic placeholder
        {
            get => _placeholder;
            set { _placeholder = value; ForceLabelUpdate(); }
        }

        /// <summary>The font is passed on to the text and placeholder labels.</summary>
        public TMP_FontAsset fontAsset
        {
            get => _fontAsset;
            set
            {
                _fontAsset = value;
                if (_textComponent != null)
                {
                    _textComponent.font = value;
                }
                if (_placeholder is TMP_Text hint)
                {
                    hint.font = value;
                }
            }
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string input, bool notify)
        {
            string next = input ?? "";
            if (characterLimit > 0 && next.Length > characterLimit)
            {
                next = next.Substring(0, characterLimit);
            }
            if (next == _text)
            {
                return;
            }
            _text = next;
            ForceLabelUpdate();
            if (notify)
            {
                onValueChanged.Invoke(_text);
            }
        }

        /// <summary>Shows the text in the label, and the placeholder only while the text is empty.</summary>
        public void ForceLabelUpdate()
        {
            if (_textComponent != null)
            {
                _textComponent.text = _text;
            }
            if (_placeholder != null)
            {
                _placeholder.enabled = _text.Length == 0;
            }
        }

        public void ActivateInputField()
        {
            if (_focused || !Usable)
            {
                return;
            }
            // Focus is taken at once here, while TextMeshPro's field only marks itself for
            // activation and takes focus in its next LateUpdate; that field also does nothing
            // without a text component that has a font.
            _focused = true;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        /// <summary>Ends editing and reports the text to onEndEdit.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (_focused)
            {
                _focused = false;
                onEndEdit.Invoke(_text);
            }
            if (clearSelection && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        private void OnDisable()
        {
            DeactivateInputField();
        }
    }

    /// <summary>
    /// A pointer click does nothing on this dropdown, while TextMeshPro's dropdown opens its option
    /// list from the template on a click.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        private List<OptionData> _options = new List<OptionData>();
        private int _value;

        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        public RectTransform template { get; set; }

        public TMP_Text captionText { get; set; }

        public TMP_Text itemText { get; set; }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options
        {
            get => _options;
            set { _options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            int next = Mathf.Clamp(input, 0, Mathf.Max(0, _options.Count - 1));
            if (next == _value)
            {
                return;
            }
            _value = next;
            RefreshShownValue();
            if (notify)
            {
                onValueChanged.Invoke(_value);
            }
        }

        /// <summary>Writes the chosen option's text into the caption.</summary>
        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = _value < _options.Count ? _options[_value].text : "";
            }
        }
    }
}

// Stand-in for the Unity engine's event system: selection and handler interfaces (UnityEngine.EventSystems); not the real engine.
using System;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private GameObject _selected;
        private bool _selecting;

        /// <summary>The first enabled event system; cleared when it is disabled or by StubRuntime.Reset.</summary>
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject => _selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Sends OnDeselect to the old selection's handlers, then OnSelect to the new one's.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested selection throws in this stub, unlike Unity, which logs an error and
            // returns without changing the selection.
            if (_selecting)
            {
                throw new InvalidOperationException("Attempting to select " + selected + " while already selecting an object.");
            }
            _selecting = true;
            try
            {
                if (selected == _selected)
                {
                    return;
                }
                ExecuteEvents.Execute<IDeselectHandler>(_selected, pointer, (h, d) => h.OnDeselect(d));
                _selected = selected;
                ExecuteEvents.Execute<ISelectHandler>(_selected, pointer, (h, d) => h.OnSelect(d));
            }
            finally
            {
                _selecting = false;
            }
        }

        private void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        private void OnDisable()
        {
            // Unlike Unity, which makes another enabled event system current, this leaves current
            // null until some event system is enabled again.
            if (current == this)
            {
                current = null;
            }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>Calls the function on each active, enabled handler component of the target; false when none took it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            bool handled = false;
            foreach (T handler in target.GetComponents<T>())
            {
                if (handler is Behaviour { isActiveAndEnabled: false })
                {
                    continue;
                }
                handled = true;
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    StubRuntime.Log(e);
                }
            }
            return handled;
        }
    }
}

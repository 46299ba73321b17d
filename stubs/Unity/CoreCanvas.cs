// Stand-in for the Unity engine's Canvas, CanvasGroup and screen-to-rect mapping (UnityEngine); not the real engine.
using System;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    /// <summary>AddComponent adds the listed components first when the object lacks them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent)
        {
            m_Type1 = requiredComponent2;
        }

        public Type m_Type0;
        public Type m_Type1;
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode _renderMode;

        /// <summary>A root overlay canvas covers the screen: its size is the screen's and its pivot the screen centre.</summary>
        public RenderMode renderMode
        {
            get => _renderMode;
            set
            {
                _renderMode = value;
                if (value == RenderMode.ScreenSpaceOverlay && transform.parent == null && transform is RectTransform rect)
                {
                    rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
                    rect.sizeDelta = new Vector2(Screen.width, Screen.height);
                    rect.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                }
            }
        }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        /// <summary>Nothing to rebuild: the stand-in has no layout or rendering.</summary>
        public static void ForceUpdateCanvases()
        {
        }

        private void Awake() => renderMode = _renderMode;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        /// <summary>With no camera, screen points and world points coincide (Screen Space Overlay).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new(worldPoint.x, worldPoint.y);
    }
}

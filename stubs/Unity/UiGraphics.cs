// Stand-in for the Unity UI module's graphics, masks, scaler and raycaster (UnityEngine.UI); not the real engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultGraphicMaterial;
        private Material _material;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (_defaultGraphicMaterial == null)
                {
                    _defaultGraphicMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                }
                return _defaultGraphicMaterial;
            }
        }

        public virtual Color color { get; set; } = Color.white;

        public virtual bool raycastTarget { get; set; } = true;

        /// <summary>An unset material reads as the default UI material.</summary>
        public virtual Material material
        {
            get => _material != null ? _material : defaultGraphicMaterial;
            set => _material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The renderer's tint fade; the stand-in draws nothing, so there is nothing to fade.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Sprite _overrideSprite;

        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }

        /// <summary>Reads as the sprite shown: the override when set, else the sprite.</summary>
        public Sprite overrideSprite
        {
            get => _overrideSprite != null ? _overrideSprite : sprite;
            set => _overrideSprite = value;
        }

        public Type type { get; set; } = Type.Simple;

        public bool preserveAspect { get; set; }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow
    {
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// The stand-in has no layout groups or fitters, so every rect already holds its final
        /// size; there is nothing to recompute.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}

// Stand-in for TextMeshPro's text components and font assets (TMPro); not the real package.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        TopRight,
        Left,
        Center,
        Right,
        MidlineLeft
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public Material material;

        public Texture2D[] atlasTextures { get; set; }

        public Texture2D atlasTexture => atlasTextures != null && atlasTextures.Length > 0 ? atlasTextures[0] : null;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>Average glyph advance and line height as fractions of the font size.</summary>
        private const float Advance = 0.5f;
        private const float LineHeight = 1.2f;
        private TMP_FontAsset _font;
        private Material _sharedMaterial;

        public string text { get; set; } = "";

        /// <summary>A new font brings its own material, as assigning a font asset does.</summary>
        public TMP_FontAsset font
        {
            get => _font;
            set
            {
                _font = value;
                _sharedMaterial = value != null ? value.material : null;
            }
        }

        public Material fontSharedMaterial
        {
            get => _sharedMaterial;
            set => _sharedMaterial = value;
        }

        public float fontSize { get; set; } = 36f;

        public bool enableAutoSizing { get; set; }

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;

        public bool richText { get; set; } = true;

        /// <summary>Extra space between lines, in hundredths of the font size.</summary>
        public float lineSpacing { get; set; }

        /// <summary>Extra space after each line break, in hundredths of the font size.</summary>
        public float paragraphSpacing { get; set; }

        public float preferredHeight => GetPreferredValues(text, rectTransform != null ? rectTransform.rect.width : float.PositiveInfinity, float.PositiveInfinity).y;

        /// <summary>
        /// No mesh exists in the stand-in; the measurements below are taken from the current text
        /// whenever they are read, so nothing is left to regenerate.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>
        /// Lays the text out with a fixed advance per character: explicit line breaks always
        /// split, and wrapping modes also break at spaces to fit the width. Returns the widest
        /// line and the total height.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float advance = fontSize * Advance;
            var lines = new List<float>();
            bool wrap = textWrappingMode != TextWrappingModes.NoWrap;
            int paragraphs = 0;
            foreach (string paragraph in (text ?? "").Split('\n'))
            {
                paragraphs++;
                float line = 0f;
                foreach (string word in paragraph.Split(' '))
                {
                    float wordWidth = word.Length * advance;
                    float joined = line == 0f ? wordWidth : line + advance + wordWidth;
                    if (wrap && line > 0f && joined > width)
                    {
                        lines.Add(line);
                        line = wordWidth;
                    }
                    else
                    {
                        line = joined;
                    }
                }
                lines.Add(line);
            }
            float widest = 0f;
            foreach (float line in lines)
            {
                widest = Math.Max(widest, line);
            }
            float lineHeight = fontSize * (LineHeight + lineSpacing / 100f);
            float total = lines.Count * lineHeight + (paragraphs - 1) * fontSize * paragraphSpacing / 100f;
            return new Vector2(widest, total);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

using UnityEngine;

namespace TeleportEverything.ConfigurationUi
{
    /// <summary>
    /// Small shapes drawn in code, shared by every panel for the session.
    /// </summary>
    internal static class UiArt
    {
        private static Sprite _triangle;

        /// <summary>
        /// A white triangle pointing down, used for dropdown arrows; made again if destroyed.
        /// </summary>
        public static Sprite TriangleSprite
        {
            get
            {
                if (_triangle != null) return _triangle;
                const int size = 16;
                var pixels = new Color[size * size];
                // Rows are bottom-up: the tip is at y = 0 and the base spans the top row.
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                        pixels[y * size + x] = new Color(1f, 1f, 1f, Mathf.Abs(x + 0.5f - size / 2f) <= (y + 0.5f) / 2f ? 1f : 0f);
                var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "TeleportEverything Triangle", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
                texture.SetPixels(pixels);
                texture.Apply(false, true);
                _triangle = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
                return _triangle;
            }
        }
    }
}

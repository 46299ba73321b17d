// Stand-in for the Unity engine's textures, sprites, materials and audio sources (UnityEngine); not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public static implicit operator Color32(Color c) => new(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        private static byte ToByte(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);
    }

    /// <summary>Textures keep their pixels in memory, bottom row first.</summary>
    public class Texture : Object
    {
        internal Color[] Pixels;

        public int width { get; protected set; }

        public int height { get; protected set; }

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        private protected void Allocate(int w, int h)
        {
            width = w;
            height = h;
            Pixels = new Color[w * h];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height);
        }

        public void SetPixels(Color[] colors) => Array.Copy(colors, Pixels, Pixels.Length);

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < Pixels.Length; i++)
            {
                Pixels[i] = colors[i];
            }
        }

        public Color[] GetPixels() => (Color[])Pixels.Clone();

        /// <summary>Copies a block of the active render texture into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // If no render texture is active this stub throws, unlike Unity, which reads from the
            // screen instead.
            RenderTexture from = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels needs an active render texture.");
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    Pixels[(destY + y) * width + destX + x] = from.GetPixel((int)source.x + x, (int)source.y + y);
                }
            }
        }

        /// <summary>
        /// Apply does nothing here, unlike Unity, which uploads the pixels to the GPU. Pixels
        /// written by SetPixels or ReadPixels are already in memory, so the blit and sprite code
        /// sees them without a call.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            Allocate(width, height);
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Unlike Unity, which reuses textures from a pool, this returns a fresh texture on every
        /// call and ignores the format and read-write arguments.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);

        internal Color GetPixel(int x, int y) => Pixels[y * width + x];
    }

    public static class Graphics
    {
        /// <summary>Samples the source (nearest pixel) over the UV window offset..offset+scale into every destination pixel.</summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    float u = offset.x + (x + 0.5f) / dest.width * scale.x;
                    float v = offset.y + (y + 0.5f) / dest.height * scale.y;
                    int sx = Math.Clamp((int)(u * source.width), 0, source.width - 1);
                    int sy = Math.Clamp((int)(v * source.height), 0, source.height - 1);
                    dest.Pixels[y * dest.width + x] = source.Pixels[sy * source.width + sx];
                }
            }
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);

        /// <summary>
        /// Pivot, pixelsPerUnit, extrude and meshType are dropped in this stub, unlike Unity, where
        /// the sprite keeps them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new() { texture = texture, rect = rect, border = border };
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Loaded = new();

        private Shader()
        {
        }

        /// <summary>Every shader name is available in the stand-in; one object per name.</summary>
        public static Shader Find(string name)
        {
            if (!Loaded.TryGetValue(name, out Shader shader) || shader == null)
            {
                Loaded[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
    }
}

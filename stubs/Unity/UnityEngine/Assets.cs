// Stand-in for the Unity engine (not Unity's code): textures, sprites, cameras and renderers.
// Pixels are neither decoded nor drawn; a PNG gives only its size.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Reads the size from a PNG header; anything else is refused.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // Unity also decodes JPG data, but in this stub a JPG returns false and leaves the
            // texture's size unchanged.
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature)) return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            tex.Resize(w, h);
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, bounds = new Bounds { size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0) } };
        }
    }

    public enum RenderTextureFormat { ARGB32 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Nothing is rendered, so there is nothing to allocate or free.</summary>
        public bool Create() => true;

        public void Release() { }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        /// <summary>
        /// The aspect stays 16:9 unless it is set, whereas Unity works it out from the screen or
        /// the target texture.
        /// </summary>
        public float aspect = 16f / 9f;
        public int cullingMask = -1;
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        public Material material = new Material { name = "Default" };
    }

    public class MeshRenderer : Renderer { }
}

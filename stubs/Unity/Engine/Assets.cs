// Stand-in for UnityEngine's assets and rendering: Texture/Texture2D (pixels kept in memory, LoadImage reads a
// PNG's size), RenderTexture, Sprite, Material, Camera, Graphics.Blit and RectTransformUtility.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24,
        RGBA32
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public class Texture : Object
    {
        // Pixels row by row from the bottom, as Unity stores them; null until something writes them.
        internal Color32[] pixels;

        private Texture() : this(100, 100)
        {
        }

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; protected set; }

        public int height { get; protected set; }

        internal Color32[] Pixels()
        {
            if (pixels == null || pixels.Length != width * height)
            {
                pixels = new Color32[width * height];
            }
            return pixels;
        }
    }

    public class Texture2D : Texture
    {
        private Texture2D() : base(100, 100)
        {
        }

        public Texture2D(int width, int height) : base(width, height)
        {
        }

        // Reads the size from the PNG header; the picture itself is not decoded.
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature) || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
            {
                return false;
            }
            width = ReadBigEndian(data, 16);
            height = ReadBigEndian(data, 20);
            pixels = null;
            return true;
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height)
        {
        }

        public bool Create()
        {
            Pixels();
            return true;
        }

        public bool IsCreated()
        {
            return pixels != null;
        }

        public void Release()
        {
            pixels = null;
        }
    }

    public class Sprite : Object
    {
        private Sprite() : this(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f))
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot)
        {
            this.texture = texture;
            this.rect = rect;
        }

        public Texture2D texture { get; }

        public Rect rect { get; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite(texture, rect, pivot);
        }
    }

    public class Material : Object
    {
    }

    public class Camera : Behaviour
    {
        // The first active camera in the scene, or null (a screen-space overlay UI needs none).
        public static Camera main
        {
            get { return Object.FindObjectOfType<Camera>(); }
        }
    }

    public static class Graphics
    {
        // Copies the source's pixels into the destination, resampled to its size (nearest pixel).
        public static void Blit(Texture source, RenderTexture dest)
        {
            Color32[] to = dest.Pixels();
            if (source.pixels == null || source.width == 0 || source.height == 0)
            {
                Array.Clear(to);
                return;
            }
            for (int y = 0; y < dest.height; y++)
            {
                int sy = y * source.height / dest.height;
                for (int x = 0; x < dest.width; x++)
                {
                    to[y * dest.width + x] = source.pixels[sy * source.width + x * source.width / dest.width];
                }
            }
        }
    }

    public static class RectTransformUtility
    {
        // The rect sits at the transform's position (sum of local positions up the hierarchy), in screen pixels.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 position = rect.position;
            return rect.rect.Contains(new Vector2(screenPoint.x - position.x, screenPoint.y - position.y));
        }
    }
}

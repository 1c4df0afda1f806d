// Stand-in for the Unity engine: textures as real pixel stores, and the rendering types, which
// only hold what is set on them since nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>
    /// RGBA pixels, row by row from the bottom row (y = 0) up. A texture stays loaded until it is
    /// destroyed, as the engine's native textures do.
    /// </summary>
    public class Texture2D : Texture
    {
        internal static readonly List<Texture2D> live = new List<Texture2D>();
        internal Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
            live.Add(this);
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[Index(x, y)] = color;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels needs " + pixels.Length + " colours");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        public void Apply()
        {
        }

        /// <summary>Copies a block of the active render texture to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, from.pixels[((int)source.y + y) * from.width + (int)source.x + x]);
                }
            }
        }

        /// <summary>A PNG whose top row is the texture's highest row.</summary>
        public byte[] EncodeToPNG()
        {
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (MemoryStream stream = new MemoryStream())
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = GetPixel(x, y);
                        bitmap.SetPixel(x, height - 1 - y, System.Drawing.Color.FromArgb(Byte(c.a), Byte(c.r), Byte(c.g), Byte(c.b)));
                    }
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>Replaces the size and pixels with those of an image file's bytes.</summary>
        public bool LoadImage(byte[] data)
        {
            using (Bitmap bitmap = new Bitmap(new MemoryStream(data)))
            {
                Resize(bitmap.Width, bitmap.Height);
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        System.Drawing.Color c = bitmap.GetPixel(x, height - 1 - y);
                        SetPixel(x, y, new Color(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f));
                    }
                }
            }
            return true;
        }

        private void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color[newWidth * newHeight];
        }

        // Coordinates outside the texture are clamped to its edge.
        private int Index(int x, int y)
        {
            return Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);
        }

        private static int Byte(float value)
        {
            return (int)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255);
        }
    }

    /// <summary>Pixels that a draw goes to, held here as a texture's are.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        internal Color[] pixels;

        public static RenderTexture GetTemporary(int width, int height)
        {
            return new RenderTexture { width = width, height = height, pixels = new Color[width * height] };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        // Only a texture of the render texture's own size is drawn, pixel for pixel.
        public static void Blit(Texture source, RenderTexture dest)
        {
            Array.Copy(((Texture2D)source).pixels, dest.pixels, dest.pixels.Length);
        }
    }

    public class Font : Object
    {
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            return new T { name = path };
        }

        // Only textures are listed.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Texture2D.live.OfType<T>().ToArray();
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[0];
        public float startWidth;
        public float endWidth;
        public Material material;
        public Color startColor;
        public Color endColor;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public enum TextAnchor { MiddleLeft, MiddleCenter }
}

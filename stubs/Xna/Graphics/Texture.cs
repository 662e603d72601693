// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SD = System.Drawing;
using System.Drawing.Imaging;

namespace Microsoft.Xna.Framework.Graphics
{
    // Keeps its texels as bytes: 4 per texel for SurfaceFormat.Color, 16 for Vector4.
    public class Texture2D : IDisposable
    {
        internal readonly byte[] Data;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            Data = new byte[width * height * (format == SurfaceFormat.Vector4 ? 16 : 4)];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public void SetData<T>(T[] data) where T : struct { Raw.Copy(data, 0, data.Length, Data, 0, 0, true); }
        public void GetData<T>(T[] data) where T : struct { Raw.Copy(data, 0, data.Length, Data, 0, 0, false); }

        // Writes SurfaceFormat.Color data as a .bmp through a managed stream (so MONO_IOMAP maps a '\' in the name).
        public void Save(string filename, ImageFileFormat format)
        {
            using (SD.Bitmap bitmap = ToBitmap(Color.White))
            using (FileStream stream = new FileStream(filename, FileMode.Create))
                bitmap.Save(stream, ImageFormat.Bmp);
        }

        public void Dispose() { }

        // The SurfaceFormat.Color texels as a bitmap, each component multiplied by the tint's.
        internal SD.Bitmap ToBitmap(Color tint)
        {
            Color[] texels = new Color[Width * Height];
            GetData(texels);
            int[] argb = new int[texels.Length];
            for (int i = 0; i < texels.Length; i++)
            {
                Color c = texels[i];
                argb[i] = c.A * tint.A / 255 << 24 | c.R * tint.R / 255 << 16 | c.G * tint.G / 255 << 8 | c.B * tint.B / 255;
            }
            SD.Bitmap bitmap = new SD.Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new SD.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(argb, 0, bits.Scan0, argb.Length);
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        internal static Color[] FromBitmap(SD.Bitmap bitmap)
        {
            BitmapData bits = bitmap.LockBits(new SD.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] argb = new int[bitmap.Width * bitmap.Height];
            Marshal.Copy(bits.Scan0, argb, 0, argb.Length);
            bitmap.UnlockBits(bits);
            Color[] texels = new Color[argb.Length];
            for (int i = 0; i < argb.Length; i++)
                texels[i] = new Color((byte)(argb[i] >> 16), (byte)(argb[i] >> 8), (byte)argb[i], (byte)(argb[i] >> 24));
            return texels;
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels, TextureUsage.None, format) { }
    }

    public class RenderTarget2D
    {
        readonly Texture2D texture;
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
        }
        public Texture2D GetTexture() { return texture; }
    }
}

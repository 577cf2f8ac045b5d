// Stand-in for UnityEngine's Texture2D: real pixels kept in memory (row 0 is the bottom, as Unity), PNG/JPG through StbImageSharp / StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        private int m_Width;
        private int m_Height;
        private TextureFormat m_Format;
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipmap argument is ignored and only one level of pixels is kept, while Unity also
        /// allocates a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            if (width < 0 || height < 0)
                throw new ArgumentException("Texture2D size must not be negative");
            m_Format = format;
            Allocate(width, height);
        }

        public override int width { get { return m_Width; } }
        public override int height { get { return m_Height; } }

        private void Allocate(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color32[w * h];
        }

        // Formats without alpha store it as opaque, as Unity does.
        private Color32 Store(Color32 c)
        {
            // Only RGB24 is adjusted in this stub, so an Alpha8 texture keeps its colour channels
            // and ARGB4444 keeps 8 bits per channel, while Unity stores only alpha for Alpha8 and
            // 4 bits per channel for ARGB4444.
            if (m_Format == TextureFormat.RGB24)
                c.a = 255;
            return c;
        }

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
                return v < 0 ? 0 : (v >= size ? size - 1 : v);
            int r = v % size;
            return r < 0 ? r + size : r;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
                return new Color(0, 0, 0, 0);
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
                return;
            m_Pixels[y * m_Width + x] = Store(color);
        }

        public Color[] GetPixels()
        {
            return GetPixels(0, 0, m_Width, m_Height);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, m_Width, m_Height, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null)
                throw new ArgumentNullException("colors");
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = Store(colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null)
                throw new ArgumentNullException("colors");
            if (colors.Length < m_Pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = Store(colors[i]);
        }

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + ", " + y + ", " + w + ", " + h + ") for a " + m_Width + "x" + m_Height + " texture");
        }

        // The pixels are already where they are read from; nothing to upload.
        public void Apply()
        {
        }

        /// <summary>
        /// updateMipmaps is ignored because no mip levels exist here, while Unity regenerates them
        /// from level 0 when it is true.
        /// </summary>
        public void Apply(bool updateMipmaps)
        {
        }

        // As Unity: the new size is blank; the caller sets the pixels again.
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
                return false;
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null)
                return false;
            m_Format = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha
                ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Allocate(image.Width, image.Height);
            // The file's first row is the top; Unity's row 0 is the bottom.
            for (int y = 0; y < m_Height; y++)
            {
                int src = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++, src += 4)
                    m_Pixels[y * m_Width + x] = Store(new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]));
            }
            return true;
        }

        private byte[] TopDownBytes(int components)
        {
            byte[] bytes = new byte[m_Width * m_Height * components];
            int dst = 0;
            for (int y = m_Height - 1; y >= 0; y--)
            {
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    bytes[dst++] = c.r;
                    bytes[dst++] = c.g;
                    bytes[dst++] = c.b;
                    if (components == 4)
                        bytes[dst++] = c.a;
                }
            }
            return bytes;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = m_Format != TextureFormat.RGB24;
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownBytes(alpha ? 4 : 3), m_Width, m_Height,
                    alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }

        public byte[] EncodeToJPG(int quality)
        {
            if (quality < 1) quality = 1;
            if (quality > 100) quality = 100;
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownBytes(3), m_Width, m_Height,
                    StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
                return stream.ToArray();
            }
        }

        // Copies from the active RenderTexture (nothing is drawn into it, so what it holds); without one, from the
        // screen, which the stand-in does not draw either: the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null)
                return;
            Color32[] from = rt.Pixels;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                int ry = sy + j, ty = destY + j;
                if (ry < 0 || ry >= rt.height || ty < 0 || ty >= m_Height)
                    continue;
                for (int i = 0; i < w; i++)
                {
                    int rx = sx + i, tx = destX + i;
                    if (rx < 0 || rx >= rt.width || tx < 0 || tx >= m_Width)
                        continue;
                    m_Pixels[ty * m_Width + tx] = Store(from[ry * rt.width + rx]);
                }
            }
        }
    }
}

// Stand-in for RawImage of the maker's Rendario.Imaging library, which can't be had here:
// only the members this project calls. Pixels are held as floats, one (grayscale) or
// three (colour: red, green, blue) channels a pixel, row by row.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Rendario.Imaging
{
    public class RawImage : IDisposable
    {
        public enum Encoding
        {
            Grayscale,
            Color
        }

        public enum Access
        {
            ReadWrite
        }

        public RawImage(Size size, Encoding encoding, int bits, Access access)
        {
            this.Descriptor = new ImageDescriptor(size.Width, size.Height, encoding, bits);
            this.Pixels = new float[size.Width * size.Height * this.Channels];
        }

        public RawImage(Bitmap bitmap)
        {
            bool grayscale = bitmap.PixelFormat == PixelFormat.Format8bppIndexed || bitmap.PixelFormat == PixelFormat.Format16bppGrayScale;
            this.Descriptor = new ImageDescriptor(bitmap.Width, bitmap.Height, grayscale ? Encoding.Grayscale : Encoding.Color, 8);
            this.Pixels = new float[bitmap.Width * bitmap.Height * this.Channels];

            byte[] argb = new byte[bitmap.Width * bitmap.Height * 4];
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < bitmap.Height; y++) {
                Marshal.Copy(data.Scan0 + y * data.Stride, argb, y * bitmap.Width * 4, bitmap.Width * 4);
            }
            bitmap.UnlockBits(data);

            for (int i = 0; i < bitmap.Width * bitmap.Height; i++) {
                for (int c = 0; c < this.Channels; c++) {
                    this.Pixels[i * this.Channels + c] = argb[i * 4 + 2 - c];
                }
            }
        }

        public ImageDescriptor Descriptor { get; private set; }

        internal float[] Pixels { get; private set; }

        internal int Channels
        {
            get { return this.Descriptor.Encoding == Encoding.Color ? 3 : 1; }
        }

        public RawImage Clone(Access access)
        {
            var clone = new RawImage(new Size(this.Descriptor.Width, this.Descriptor.Height), this.Descriptor.Encoding, this.Descriptor.Bits, access);
            Array.Copy(this.Pixels, clone.Pixels, this.Pixels.Length);
            return clone;
        }

        /// <summary>
        /// A bitmap of a 24 or 32 bits a pixel RGB format; values are clamped to 0..255
        /// </summary>
        public Bitmap ToBitmap(PixelFormat pixelFormat)
        {
            int width = this.Descriptor.Width;
            int height = this.Descriptor.Height;
            int bytesPerPixel = Image.GetPixelFormatSize(pixelFormat) / 8;
            var bitmap = new Bitmap(width, height, pixelFormat);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, pixelFormat);
            byte[] row = new byte[width * bytesPerPixel];
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    int pixel = (y * width + x) * this.Channels;
                    for (int c = 0; c < 3; c++) {
                        float value = this.Pixels[pixel + (this.Channels == 3 ? c : 0)];
                        row[x * bytesPerPixel + 2 - c] = (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
                    }
                    if (bytesPerPixel == 4) {
                        row[x * bytesPerPixel + 3] = 255;
                    }
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        public ReadAccessor<T> GetReadAccess<T>()
        {
            return new ReadAccessor<T>(this);
        }

        public void Dispose()
        {
        }

        public class ReadAccessor<T>
        {
            private readonly RawImage image;

            internal ReadAccessor(RawImage image)
            {
                this.image = image;
            }

            /// <summary>
            /// The value at row y, column x (of a colour image, its red channel)
            /// </summary>
            public T this[int y, int x]
            {
                get { return (T)Convert.ChangeType(this.image.Pixels[(y * this.image.Descriptor.Width + x) * this.image.Channels], typeof(T)); }
            }
        }
    }

    public class ImageDescriptor
    {
        public ImageDescriptor(int width, int height, RawImage.Encoding encoding, int bits)
        {
            this.Width = width;
            this.Height = height;
            this.Encoding = encoding;
            this.Bits = bits;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public RawImage.Encoding Encoding { get; private set; }

        /// <summary>
        /// Bits a channel: 8 or 16 for whole numbers, 32 for floats
        /// </summary>
        public int Bits { get; private set; }
    }
}

// Stand-in for RIPL, the image processing library of the maker's Rendario.Imaging, which
// can't be had here: only the operations this project calls, done pixel by pixel.
using System;
using System.Drawing;

namespace Rendario.Imaging
{
    public class RIPL
    {
        public RIPL()
        {
            this.Conversions = new ConversionOperations();
            this.Basic = new BasicOperations();
            this.Statistics = new StatisticsOperations();
        }

        public ConversionOperations Conversions { get; private set; }

        public BasicOperations Basic { get; private set; }

        public StatisticsOperations Statistics { get; private set; }

        public class ConversionOperations
        {
            /// <summary>
            /// Pastes source into target with its top left corner at location; what falls outside target is left out
            /// </summary>
            public void Paste(RawImage target, RawImage source, Point location)
            {
                int channels = target.Channels;
                for (int y = Math.Max(0, -location.Y); y < source.Descriptor.Height && y + location.Y < target.Descriptor.Height; y++) {
                    for (int x = Math.Max(0, -location.X); x < source.Descriptor.Width && x + location.X < target.Descriptor.Width; x++) {
                        int targetPixel = ((y + location.Y) * target.Descriptor.Width + x + location.X) * channels;
                        Array.Copy(source.Pixels, (y * source.Descriptor.Width + x) * channels, target.Pixels, targetPixel, channels);
                    }
                }
            }

            public RawImage Copy(RawImage image, Rectangle rectangle)
            {
                var copy = new RawImage(rectangle.Size, image.Descriptor.Encoding, image.Descriptor.Bits, RawImage.Access.ReadWrite);
                this.Paste(copy, image, new Point(-rectangle.X, -rectangle.Y));
                return copy;
            }

            /// <summary>
            /// A copy of the image in the given encoding and bits a channel; colour becomes gray by luminance
            /// </summary>
            public RawImage Cast(RawImage image, int bits, RawImage.Encoding encoding)
            {
                int width = image.Descriptor.Width;
                int height = image.Descriptor.Height;
                var result = new RawImage(new Size(width, height), encoding, bits, RawImage.Access.ReadWrite);
                for (int i = 0; i < width * height; i++) {
                    if (image.Channels == result.Channels) {
                        Array.Copy(image.Pixels, i * image.Channels, result.Pixels, i * result.Channels, result.Channels);
                    } else if (result.Channels == 1) {
                        float gray = 0.299f * image.Pixels[i * 3] + 0.587f * image.Pixels[i * 3 + 1] + 0.114f * image.Pixels[i * 3 + 2];
                        result.Pixels[i] = bits < 32 ? (float)Math.Round(gray) : gray;
                    } else {
                        for (int c = 0; c < 3; c++) {
                            result.Pixels[i * 3 + c] = image.Pixels[i];
                        }
                    }
                }

                return result;
            }

            public RawImage Recode(RawImage image, ImageDescriptor descriptor)
            {
                return this.Cast(image, descriptor.Bits, descriptor.Encoding);
            }
        }

        public class BasicOperations
        {
            public RawImage Subtract(RawImage image1, RawImage image2)
            {
                RawImage result = image1.Clone(RawImage.Access.ReadWrite);
                for (int i = 0; i < result.Pixels.Length; i++) {
                    result.Pixels[i] -= image2.Pixels[i];
                }

                return result;
            }

            public RawImage Abs(RawImage image)
            {
                RawImage result = image.Clone(RawImage.Access.ReadWrite);
                for (int i = 0; i < result.Pixels.Length; i++) {
                    result.Pixels[i] = Math.Abs(result.Pixels[i]);
                }

                return result;
            }

            /// <summary>
            /// True when both images have the same size, format and pixels
            /// </summary>
            public bool Equals(RawImage image1, RawImage image2)
            {
                ImageDescriptor d1 = image1.Descriptor;
                ImageDescriptor d2 = image2.Descriptor;
                if (d1.Width != d2.Width || d1.Height != d2.Height || d1.Encoding != d2.Encoding || d1.Bits != d2.Bits) {
                    return false;
                }

                for (int i = 0; i < image1.Pixels.Length; i++) {
                    if (image1.Pixels[i] != image2.Pixels[i]) {
                        return false;
                    }
                }

                return true;
            }
        }

        public class StatisticsOperations
        {
            /// <summary>
            /// Mean of all pixel values, over all channels
            /// </summary>
            public double Mean(RawImage image)
            {
                double sum = 0;
                foreach (float value in image.Pixels) {
                    sum += value;
                }

                return sum / image.Pixels.Length;
            }
        }
    }
}

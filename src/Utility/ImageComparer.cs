/*
 * Compares two non-null RawImages by size, format, area and pixel values. The difference measures
 * first require equal size and format. They then cast both images to 32-bit grayscale, subtract,
 * take absolute values and average with RIPL. The total difference is that mean multiplied by the
 * pixel count. The casts are built lazily and cached for the comparer's lifetime, and static
 * helpers offer the size, format and pixel checks without an instance.
 */
using System;
using Rendario.Imaging;

namespace Rendario.Stitching.Utility
{
    public class ImageComparer
    {
        public RawImage Image1 { get; private set;  }
        public RawImage Image2 { get; private set; }
        private RIPL Ripl { get; set; }

        /// <summary>
        /// Caches for the grayscale casts, filled on first access. Image1 and Image2 are set only
        /// in the constructor, so a cache never goes stale.
        /// </summary>
        private RawImage floatImage1;
        private RawImage floatImage2;
        private RawImage FloatImage1 {
            get
            {
                if (this.floatImage1 == null) {
                    this.floatImage1 = ToFloat(this.Image1);
                }
                return this.floatImage1;
            }
        }

        private RawImage FloatImage2 {
            get
            {
                if (this.floatImage2 == null) {
                    this.floatImage2 = ToFloat(this.Image2);
                }
                return this.floatImage2;
            }
        }

        public ImageComparer(RawImage image1, RawImage image2)
        {
            // Nulls are rejected up front so that every later member can read both descriptors
            // directly.
            ThrowIfAnImageIsNull(image1, image2);

            this.Image1 = image1;
            this.Image2 = image2;
            this.Ripl = new RIPL();
        }

        public double GetTotalAbsDifference()
        {
            ThrowIfNotEqualSize(this.Image1, this.Image2);
            ThrowIfNotSameFormat(this.Image1, this.Image2);

            // The total is derived from the mean instead of summing pixels again. For example, a
            // mean of 0.5 over a 4x3 image gives 6.
            double meanAbsDifference = GetMeanAbsDifference();
            int totalNumberOfPixels = this.Image1.Descriptor.Width * this.Image1.Descriptor.Height;

            return meanAbsDifference * totalNumberOfPixels;
        }

        /// <summary>
        /// Sums |a-b| over every pixel of the cached casts, indexing accessors as [row, column]. It
        /// does no size or format check of its own.
        /// </summary>
        private double GetTotalAbsDifferenceByLooping()
        {
            double totalAbsDiff = 0;
            RawImage.ReadAccessor<float> img1 = FloatImage1.GetReadAccess<float>();
            RawImage.ReadAccessor<float> img2 = FloatImage2.GetReadAccess<float>();
            for (int y = 0; y < FloatImage1.Descriptor.Height; y++) {
                for (int x = 0; x < FloatImage1.Descriptor.Width; x++) {
                    float absDiffHere = img1[y, x] - img2[y, x];
                    if (absDiffHere < 0) {
                        absDiffHere = -absDiffHere;
                    }

                    totalAbsDiff += absDiffHere;
                }
            }

            return totalAbsDiff;
        } 

        public double GetMeanAbsDifference()
        {
            // The checks run on the original images before FloatImage1/2 are touched. Mismatched
            // inputs therefore throw ArgumentException without building the casts.
            ThrowIfNotEqualSize(this.Image1, this.Image2);
            ThrowIfNotSameFormat(this.Image1, this.Image2);

            // Subtraction happens on the float casts, so negative differences survive until Abs
            // folds them.
            RawImage diff = Ripl.Basic.Subtract(FloatImage1, FloatImage2);
            RawImage absDiff = Ripl.Basic.Abs(diff);
            return Ripl.Statistics.Mean(absDiff);
        }

        public bool AreSameFormat {
            get
            {
                return ImageComparer.GetIfSameFormat(Image1, Image2);
            }
        }

        public bool AreEqualSize {
            get
            {
                return ImageComparer.GetIfSameSize(Image1, Image2);
            }
        }

        /// <summary>
        /// Returns -1, 0 or 1 when Image1 is narrower, equally wide or wider. CompareHeights and
        /// CompareAreaSize follow the same convention.
        /// </summary>
        public int CompareWidths()
        {
            return CompareInts(Image1.Descriptor.Width, Image2.Descriptor.Width);
        }

        public int CompareHeights()
        {
            return CompareInts(Image1.Descriptor.Height, Image2.Descriptor.Height);
        }

        public int CompareAreaSize()
        {
            // Compares pixel counts only, so a 10x40 image and a 20x20 image count as equal.
            int area1 = Image1.Descriptor.Width * Image1.Descriptor.Height;
            int area2 = Image2.Descriptor.Width * Image2.Descriptor.Height;
            return CompareInts(area1, area2);
        }

        public bool AreIdentical {
            get
            {
                // Compares the original images through RIPL, not the grayscale casts.
                return Ripl.Basic.Equals(Image1, Image2);
            }
        }

        public static bool EqualFormat(RawImage image1, RawImage image2)
        {
            return ImageComparer.GetIfSameFormat(image1, image2);
        }

        public static bool EqualSize(RawImage image1, RawImage image2)
        {
            return ImageComparer.GetIfSameSize(image1, image2);
        }

        public static bool EqualPixelwise(RawImage image1, RawImage image2)
        {
            // Builds a new RIPL on every call because no instance exists here.
            return new RIPL().Basic.Equals(image1, image2);
        }

        private RawImage ToFloat(RawImage inImage)
        {
            return Ripl.Conversions.Cast(inImage, 32, RawImage.Encoding.Grayscale);
        }

        private static bool GetIfSameSize(RawImage image1, RawImage image2)
        {
            return image1.Descriptor.Width == image2.Descriptor.Width
                && image1.Descriptor.Height == image2.Descriptor.Height;
        }

        /// <summary>
        /// Format means encoding and bit depth together. The same encoding at 8 and 16 bits counts
        /// as different.
        /// </summary>
        private static bool GetIfSameFormat(RawImage image1, RawImage image2)
        {
            return image1.Descriptor.Encoding == image2.Descriptor.Encoding
                && image1.Descriptor.Bits == image2.Descriptor.Bits;
        }

        private static int CompareInts(int a, int b)
        {
            if (a == b) {
                return 0;
            }

            return a < b ? -1 : 1;
        }

        /// <summary>
        /// Reports the first null argument by its parameter name.
        /// </summary>
        private static void ThrowIfAnImageIsNull(RawImage image1, RawImage image2)
        {
            if (image1 == null) {
                throw new ArgumentNullException("image1");
            }

            if (image2 == null) {
                throw new ArgumentNullException("image2");
            }
        }

        private static void ThrowIfNotEqualSize(RawImage image1, RawImage image2)
        {
            if (!ImageComparer.GetIfSameSize(image1, image2)) {
                throw new ArgumentException("Supplied images have different dimensions");
            }
        }

        private static void ThrowIfNotSameFormat(RawImage image1, RawImage image2)
        {
            if (!ImageComparer.GetIfSameFormat(image1, image2)) {
                throw new ArgumentException("Supplied images have different image formats");
            }
        }
    }
}

/*
 * Tests the stitching image utilities on small images built in memory: comparison, borders and
 * labels, databar removal, embedded resources and file dialog filters. Filled paints a default 32
 * bits ARGB bitmap and converts it, so its images are 8 bits colour, and Pixel reads values back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Rendario.Imaging;
using Rendario.Stitching.Utility;
using Xunit;

namespace Rendario.Stitching.Utility.Tests
{
    public class ImageTests
    {
        private static RawImage Filled(int width, int height, Color color)
        {
            using (var bitmap = new Bitmap(width, height)) {
                using (var graphics = Graphics.FromImage(bitmap)) {
                    graphics.Clear(color);
                }
                return new RawImage(bitmap);
            }
        }

        /// <summary>
        /// Takes x before y, but indexes the accessor as [row, column]; on a colour image the value
        /// read is the red channel.
        /// </summary>
        private static float Pixel(RawImage image, int x, int y)
        {
            return image.GetReadAccess<float>()[y, x];
        }

        [Fact]
        public void ComparesImages()
        {
            RawImage black = Filled(4, 3, Color.Black);
            RawImage dotted;
            // A new bitmap is transparent black and the conversion drops alpha, so this equals
            // black except for the gray pixel at (1, 1).
            using (var bitmap = new Bitmap(4, 3)) {
                bitmap.SetPixel(1, 1, Color.FromArgb(30, 30, 30));
                dotted = new RawImage(bitmap);
            }

            var comparer = new ImageComparer(black, dotted);
            Assert.True(comparer.AreSameFormat && comparer.AreEqualSize);
            Assert.False(comparer.AreIdentical);
            // One pixel of twelve differs by 30, so the expected mean is 30 / 12 = 2.5 and the
            // total is 30; the last argument sets how many decimal places are compared.
            Assert.Equal(30.0 / 12, comparer.GetMeanAbsDifference(), 4);
            Assert.Equal(30.0, comparer.GetTotalAbsDifference(), 3);
            Assert.True(ImageComparer.EqualPixelwise(black, black.Clone(RawImage.Access.ReadWrite)));

            // Black is 4 x 3 and the other image is 5 x 2: narrower (-1), taller (1) and larger in
            // area, 12 against 10 (1); a mean difference over unequal sizes must throw.
            var wider = new ImageComparer(black, Filled(5, 2, Color.Black));
            Assert.Equal(-1, wider.CompareWidths());
            Assert.Equal(1, wider.CompareHeights());
            Assert.Equal(1, wider.CompareAreaSize());
            Assert.False(ImageComparer.EqualSize(black, wider.Image2));
            Assert.Throws<ArgumentException>(() => wider.GetMeanAbsDifference());
            Assert.False(ImageComparer.EqualFormat(black, new RawImage(new Size(4, 3), RawImage.Encoding.Grayscale, 8, RawImage.Access.ReadWrite)));
        }

        [Fact]
        public void DrawsBorderAndLabels()
        {
            // A border of 2 on a 10 x 8 image covers columns 0-1 and 8-9 and rows 0-1 and 6-7, so
            // columns 1 and 8 are expected black and columns 2 and 7 still white.
            RawImage bordered = ImageAnnotations.DrawBorder(Filled(10, 8, Color.White), 2);
            Assert.Equal(new float[] { 0, 255, 255, 0 }, new[] { 1, 2, 7, 8 }.Select(x => Pixel(bordered, x, 4)));
            Assert.Equal(new float[] { 0, 255, 255, 0 }, new[] { 1, 2, 5, 6 }.Select(y => Pixel(bordered, 4, y)));

            // A new grayscale image is all zero, so any value above 128 must come from the label.
            var gray = new RawImage(new Size(200, 80), RawImage.Encoding.Grayscale, 8, RawImage.Access.ReadWrite);
            using (var font = new Font(FontFamily.GenericSansSerif, 12)) {
                RawImage centred = ImageAnnotations.DrawLabel(gray, "X", font);
                RawImage placed = ImageAnnotations.DrawLabel(gray, "X", font, new Point(160, 10));

                Assert.Equal(RawImage.Encoding.Grayscale, centred.Descriptor.Encoding);
                Func<RawImage, int, int, bool> whiteIn = (image, fromX, toX) =>
                    Enumerable.Range(fromX, toX - fromX).Any(x => Enumerable.Range(0, 80).Any(y => Pixel(image, x, y) > 128));
                // Without a location the label is expected near the centre, x = 100 of 200; placed
                // at (160, 10) it must lie from column 160 on.
                Assert.True(whiteIn(centred, 80, 120) && !whiteIn(centred, 0, 70));
                Assert.True(whiteIn(placed, 160, 200) && !whiteIn(placed, 0, 150));
            }
        }

        [Fact]
        public void RemovesDatabarByImageWidth()
        {
            var remover = new ImageDatabarRemover();
            // At width 512 the test expects 29 rows cut, 400 down to 371, with the width kept; at
            // width 100 the height stays 50.
            RawImage cropped = remover.RemoveDatabar(Filled(512, 400, Color.Gray));
            Assert.Equal(512, cropped.Descriptor.Width);
            Assert.Equal(371, cropped.Descriptor.Height);
            Assert.Equal(50, remover.RemoveDatabar(Filled(100, 50, Color.Gray)).Descriptor.Height);
        }

        [Fact]
        public void ExtractsEmbeddedImages()
        {
            var extractor = new EmbeddedImageExtractor(typeof(ImageTests).Assembly);
            RawImage embedded = extractor.GetImage("tile.png");
            Assert.Equal(6, embedded.Descriptor.Width);

            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = extractor.ExtractToFile(folder, "tile.png");
            Assert.True(ImageComparer.EqualPixelwise(embedded, ImageFileHelper.LoadRawImage(file)));

            string tempFile = extractor.ExtractToTempFile("tile.png");
            string tempFolder = extractor.ExtractToTempFolder(Guid.NewGuid().ToString("N"), "tile.png");
            Assert.EndsWith(".png", tempFile);
            Assert.True(File.Exists(Path.Combine(tempFolder, "tile.png")));

            // Both temp extractions must be gone and the cache empty; the non-recursive delete
            // below throws if the temp folder still holds anything.
            Assert.True(extractor.RemoveTempImageFiles());
            Assert.Empty(extractor.TempImageFileCache);
            Assert.False(File.Exists(tempFile) || File.Exists(Path.Combine(tempFolder, "tile.png")));
            Directory.Delete(folder, true);
            Directory.Delete(tempFolder);
        }

        [Fact]
        public void FileFiltersPairDescriptionsWithPatterns()
        {
            string[] parts = ImageFileFilters.DefaultFileOpenFilter.Split('|');
            // Descriptions and patterns alternate, so 10 parts are 5 pairs and part 7 is the
            // fourth pattern; the save filter has 4 pairs.
            Assert.Equal(10, parts.Length);
            Assert.Equal("*.tif;*.tiff", parts[7]);
            Assert.Equal(8, ImageFileFilters.DefaultFileSaveFilter.Split('|').Length);
        }
    }
}

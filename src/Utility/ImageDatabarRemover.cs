/*
 * Crops a data bar off the bottom of an image, using a fixed bar height looked up by exact image
 * width.
 */
using System.Drawing;
using Rendario.Imaging;

namespace Rendario.Stitching.Utility
{
    public class ImageDatabarRemover
    {
        private RIPL Ripl { get; set; }

        public ImageDatabarRemover()
        {
            this.Ripl = new RIPL();
        }

        public RawImage RemoveDatabar(RawImage image)
        {
            int imgW = image.Descriptor.Width;
            int imgH = image.Descriptor.Height;
            // For a 1024x768 image the bar height is 59, so rows 0 to 708 are kept. A width
            // missing from the table gives 0 and copies the full image.
            int dataBarH = GetDataBarHeight(imgW);
            Rectangle cropRect = new Rectangle(0, 0, imgW, imgH - dataBarH);
            return Ripl.Conversions.Copy(image, cropRect);
        }

        /// <summary>
        /// Only these four exact widths have a bar. Any other width, such as 1000, returns 0.
        /// </summary>
        public static int GetDataBarHeight(int width)
        {
            int height = 0;
            switch (width)
            {
                case 512:
                    height = 29;
                    break;
                case 1024:
                    height = 59;
                    break;
                case 2048:
                    height = 119;
                    break;
                case 4096:
                    height = 239;
                    break;
                default:
                    height = 0;
                    break;
            }

            return height;
        }
    }
}

/*
 * Annotates RawImages and returns new images. DrawBorder pastes blank strips over the four edges
 * of a clone. DrawLabel draws white text on a black box through System.Drawing and converts the
 * result back to the input's encoding. Both share one RIPL instance that is created on first use.
 */
using System.Drawing;
using Rendario.Imaging;

namespace Rendario.Stitching.Utility
{
    public static class ImageAnnotations
    {
        private static RIPL ripl;
        /// <summary>
        /// Created on the first call that needs it and reused by every later call.
        /// </summary>
        private static RIPL Ripl
        {
            get
            {
                if (ripl == null) {
                    ripl = new RIPL();
                }

                return ripl;
            }
        }

        /// <summary>
        /// Two freshly constructed strips are used: one borderWidth wide and full height, the other
        /// full width and borderWidth tall. They are pasted at the left, top, right and bottom
        /// edges. For a 100x80 image with width 5, the right strip starts at x=95 and the bottom
        /// strip at y=75.
        /// </summary>
        public static RawImage DrawBorder(RawImage image, int borderWidth)
        {
            Size vBorder = new Size(borderWidth, image.Descriptor.Height);
            Size hBorder = new Size(image.Descriptor.Width, borderWidth);

            RawImage vBorderImage = new RawImage(vBorder, image.Descriptor.Encoding, image.Descriptor.Bits, RawImage.Access.ReadWrite);
            RawImage hBorderImage = new RawImage(hBorder, image.Descriptor.Encoding, image.Descriptor.Bits, RawImage.Access.ReadWrite);
            int rightVerticalBorderStart = image.Descriptor.Width - borderWidth;
            int bottomHorizontalBorderStart = image.Descriptor.Height - borderWidth;

            RawImage borderedImage = image.Clone(RawImage.Access.ReadWrite);
            Ripl.Conversions.Paste(borderedImage, vBorderImage, new Point(0, 0));
            Ripl.Conversions.Paste(borderedImage, hBorderImage, new Point(0, 0));
            Ripl.Conversions.Paste(borderedImage, vBorderImage, new Point(rightVerticalBorderStart, 0));
            Ripl.Conversions.Paste(borderedImage, hBorderImage, new Point(0, bottomHorizontalBorderStart));

            // The strips are only paste sources and are released here. The returned clone belongs
            // to the caller.
            vBorderImage.Dispose();
            hBorderImage.Dispose();

            return borderedImage;
        }

        public static RawImage DrawLabel(RawImage image, string text, Font font)
        {
            return DrawLabel(image, text, font, null);
        }

        public static RawImage DrawLabel(RawImage image, string text, Font font, Point? textTopLeft)
        {
            RawImage outputImage = null;
            // Color images are drawn on 32bpp ARGB and every other encoding on 24bpp RGB. Both are
            // non-indexed formats that Graphics.FromImage accepts.
            System.Drawing.Imaging.PixelFormat targetPxFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            if (image.Descriptor.Encoding == RawImage.Encoding.Color) {
                targetPxFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            }

            using (var bitmap = image.ToBitmap(targetPxFormat)) {
                using (var gr = Graphics.FromImage(bitmap)) {
                    SizeF measureSize = gr.MeasureString(text, font);
                    RectangleF rectToDrawText = new RectangleF(new PointF(0, 0), measureSize);
                    // By default the measured text is centred. For a 200x100 bitmap and 60x20 text
                    // it starts at (70,40). A supplied textTopLeft replaces this position.
                    PointF pointToDrawText = new PointF(bitmap.Width / 2f - rectToDrawText.Width / 2f, bitmap.Height / 2f - rectToDrawText.Height / 2f);
                    if (textTopLeft.HasValue) {
                        pointToDrawText = textTopLeft.Value;
                    }
                    rectToDrawText.Location = pointToDrawText;
                    RectangleF backgroundRect = rectToDrawText;
                    // Inflate adds 10 on every side, so the black box is 20 wider and 20 taller
                    // than the text. In the centred example it covers 80x40 from (60,30).
                    backgroundRect.Inflate(10, 10);

                    gr.FillRectangle(Brushes.Black, backgroundRect.X, backgroundRect.Y, backgroundRect.Width, backgroundRect.Height);
                    gr.DrawString(text, font, Brushes.White, rectToDrawText);
                }

                RawImage resultImage = new RawImage(bitmap);
                // Drawing went through a 24bpp or 32bpp bitmap, so the bitmap-built image may
                // carry a different encoding than the input. The intermediate image is disposed
                // only when a recoded copy replaces it.
                if (image.Descriptor.Encoding != resultImage.Descriptor.Encoding) {
                    // recode to the original image's encoding
                    outputImage = Ripl.Conversions.Recode(resultImage, image.Descriptor);
                    resultImage.Dispose();
                } else {
                    outputImage = resultImage;
                }
            }

            return outputImage;
        }
    }
}

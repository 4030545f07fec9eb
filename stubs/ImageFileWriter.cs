// Stand-in for ImageFileWriter of the maker's Rendario.Imaging.IO library, which can't be had here:
// saves an image through System.Drawing as 24 bits RGB, in the format its file extension names.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Rendario.Imaging.IO
{
    public static class ImageFileWriter
    {
        public static void Save(string path, RawImage image)
        {
            ImageFormat format;
            switch (Path.GetExtension(path).ToLowerInvariant()) {
                case ".bmp":
                    format = ImageFormat.Bmp;
                    break;
                case ".jpg":
                case ".jpeg":
                    format = ImageFormat.Jpeg;
                    break;
                case ".tif":
                case ".tiff":
                    format = ImageFormat.Tiff;
                    break;
                case ".png":
                    format = ImageFormat.Png;
                    break;
                default:
                    throw new ArgumentException("Unsupported image file extension: " + path);
            }

            using (Bitmap bitmap = image.ToBitmap(PixelFormat.Format24bppRgb)) {
                bitmap.Save(path, format);
            }
        }
    }
}

// Stand-in for ImageFileHelper of the maker's Rendario.Imaging library, which can't be had here:
// loads an image file through System.Drawing.
using System.Drawing;

namespace Rendario.Imaging
{
    public static class ImageFileHelper
    {
        public static RawImage LoadRawImage(string path)
        {
            using (var bitmap = new Bitmap(path)) {
                return new RawImage(bitmap);
            }
        }
    }
}

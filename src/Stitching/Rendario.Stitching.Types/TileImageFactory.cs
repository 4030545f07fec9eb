using System.Drawing;
using System.IO;

namespace Rendario.Stitching.Types
{
    /// <summary>
    /// Reads the size of a tile's image file from disk
    /// </summary>
    public class TileImageFactory : ITileImageFactory
    {
        public Size GetImageSize(Tile tile)
        {
            using (var stream = File.OpenRead(tile.ImageFileFullPath)) {
                using (var image = Image.FromStream(stream, false, false)) {
                    return image.Size;
                }
            }
        }
    }
}

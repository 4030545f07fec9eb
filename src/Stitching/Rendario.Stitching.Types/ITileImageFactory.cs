/*
 * Lets callers get a tile's image size without depending on where it comes from.
 */
using System.Drawing;

namespace Rendario.Stitching.Types
{
    public interface ITileImageFactory
    {
        Size GetImageSize(Tile tile);
    }
}

/*
 * Holds a tile's image size and file name, and keeps its owning TileSet to compute its key and
 * full path.
 */
using System.Drawing;
using System.IO;

namespace Rendario.Stitching.Types
{
    public class Tile
    {
        public Tile(int row, int column, Size imageSize, string imageFileName, TileSet tileSet)
        {
            this.ImageSize = imageSize;
            this.ImageFileName = imageFileName;
            this.TileSet = tileSet;
            // The key is the row-major index, so with 4 columns, row 2 column 1 gives 9. The row
            // itself is not kept.
            this.TileKey = row * tileSet.Columns + column;
        }

        private string ImageFileName { get; set; }

        private TileSet TileSet { get; set; }

        public Size ImageSize { get; set; }

        /// <summary>
        /// Position of the tile in the grid, row by row; the key of the tile in TileSet.Tiles
        /// </summary>
        public int TileKey { get; private set; }

        public string ImageFileFullPath
        {
            get
            {
                // Without a folder, the file name is returned as is. Path.Combine also returns the
                // name alone if it is already rooted.
                if (this.TileSet.TileImageFolder == null) {
                    return this.ImageFileName;
                }

                return Path.Combine(this.TileSet.TileImageFolder, this.ImageFileName);
            }
        }
    }
}

using System.Drawing;

namespace Rendario.Stitching.Types
{
    /// <summary>
    /// A grid of tiles, keyed row by row, and the folder their image files are in
    /// </summary>
    public class TileSet
    {
        public TileSet(int rows, int columns)
        {
            this.Columns = columns;
            this.Tiles = new TileCollection();
        }

        internal int Columns { get; private set; }

        public TileCollection Tiles { get; private set; }

        public int Count
        {
            get { return this.Tiles.Count; }
        }

        public Size TileSize { get; set; }

        public bool HasUniformTileSizes { get; set; }

        public string TileImageFolder { get; set; }
    }
}

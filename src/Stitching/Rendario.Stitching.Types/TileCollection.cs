/*
 * Keeps tiles in a SortedDictionary keyed by TileKey, so enumeration follows ascending keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rendario.Stitching.Types
{
    /// <summary>
    /// The tiles of a TileSet by their TileKey, enumerated row by row
    /// </summary>
    public class TileCollection : IEnumerable<Tile>
    {
        private readonly SortedDictionary<int, Tile> tiles = new SortedDictionary<int, Tile>();

        public int Count
        {
            get { return this.tiles.Count; }
        }

        public Tile FirstTile
        {
            // This is the tile with the lowest key. First throws InvalidOperationException when
            // the collection is empty.
            get { return this.tiles.Values.First(); }
        }

        public void Add(Tile tile)
        {
            // A second tile with the same key throws ArgumentException, so each grid position
            // holds at most one tile.
            this.tiles.Add(tile.TileKey, tile);
        }

        public void RemoveAt(int tileKey)
        {
            // Removing a key that is not present does nothing.
            this.tiles.Remove(tileKey);
        }

        public IEnumerator<Tile> GetEnumerator()
        {
            return this.tiles.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}

/*
 * Builds a TileSet for a rows-by-columns grid from a TileNameGenerator, checks that tile files
 * exist, and fills in tile image sizes. Progress is reported through ProgressChanged at 0, 10, 50
 * and 100, with per-tile steps up to 90 when every size is read. TileSetLoadingOptions decides
 * three things: whether only the first file is checked, whether missing tiles are dropped, and
 * whether every tile's size is read or the first one is copied. Sizes come from TileImageFactory
 * when one is set, otherwise from loading the image from disk. LoadTileSet wraps TryLoadTileSet
 * and turns a false result into an IOException that carries the message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using Maps.Common.Utils;
using Rendario.Imaging;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.Utility
{
    public class TileSetLoader
    {
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// FullSet (and its alias Regular) is 0, so it is the absence of the other bits. SparseSet
        /// 1, NonUniform 2 and FullSetCheckFirstTileOnly 4 can be combined.
        /// </summary>
        [Flags]
        public enum TileSetType
        {
            Regular = FullSet,
            FullSet = 0,
            SparseSet = 1,
            NonUniform = 2,
            
            FullSetNonUniform = FullSet | NonUniform,
            SparseSetNonUniform = SparseSet | NonUniform,

            FullSetCheckFirstTileOnly = 4
        }

        /// <summary>
        /// Null by default, in which case sizes are read by loading each image file.
        /// </summary>
        public ITileImageFactory TileImageFactory { get; set; }

        public TileSetType TileSetLoadingOptions { get; set; }

        /// <summary>
        /// Initiates the tileset loader
        /// </summary>
        public TileSetLoader()
            : this(TileSetType.FullSet)
        { }

        public TileSetLoader(TileSetType tileSetLoadingOptions)
        {
            this.TileImageFactory = null;
            this.TileSetLoadingOptions = tileSetLoadingOptions;
        }        

        public Rendario.Stitching.Types.TileSet LoadTileSet(int rows, int columns, string tileImageFolder, string baseFileName, string fileExt)
        {
            Rendario.Stitching.Types.TileSet resultTileSet;
            string errorMessage;

            if (!this.TryLoadTileSet(rows, columns, tileImageFolder, baseFileName, fileExt, out resultTileSet, out errorMessage)) {
                throw new IOException("Could not load tile set. " + errorMessage);
            }

            return resultTileSet;
        }

        public Rendario.Stitching.Types.TileSet LoadTileSet(int rows, int columns, TileNameGenerator nameGenerator)
        {
            Rendario.Stitching.Types.TileSet resultTileSet;
            string errorMessage;

            if (!this.TryLoadTileSet(rows, columns, nameGenerator, out resultTileSet, out errorMessage)) {
                throw new IOException("Could not load tile set. " + errorMessage);
            }

            return resultTileSet;
        }

        public bool TryLoadTileSet(int rows, int columns, string tileImageFolder, string baseFileName, string fileExt, out Rendario.Stitching.Types.TileSet loadedTileSet, out string errorMessage)
        {
            // Uses the default generator with only folder, extension and base name replaced. Base
            // "img" with extension "png" names row 0 column 0 "img1_1.png".
            var fileNameGen = new TileNameGenerator();
            fileNameGen.TileImageFolder = tileImageFolder;
            fileNameGen.FileExtension = fileExt;
            fileNameGen.BaseFileName = baseFileName;

            return this.TryLoadTileSet(rows, columns, fileNameGen, out loadedTileSet, out errorMessage);
        }

        public bool TryLoadTileSet(int rows, int columns, TileNameGenerator nameGenerator, out Rendario.Stitching.Types.TileSet loadedTileSet, out string errorMessage)
        {
            // Bad dimensions throw; false is returned only for missing files or unreadable sizes.
            if (rows < 1) {
                throw new ArgumentOutOfRangeException("rows", "should be >= 1");
            }

            if (columns < 1) {
                throw new ArgumentOutOfRangeException("columns", "should be >= 1");
            }

            loadedTileSet = null;

            OnProgressChanged(0, "Generating tile set...");
            // Tiles start with Size.Empty; CheckAndInitTileSizes assigns the real sizes.
            Rendario.Stitching.Types.TileSet tileSet = GenerateTileSet(rows, columns, Size.Empty, nameGenerator);

            OnProgressChanged(10, "Validating file existence...");
            // Files are checked, and in sparse mode missing tiles removed, before any size is
            // read. The size stage therefore walks only the remaining tiles.
            if (!this.CheckAndInitImageFiles(tileSet, out errorMessage)) {
                return false;
            }

            OnProgressChanged(50, "Inspecting image size(s)...");
            if (!this.CheckAndInitTileSizes(tileSet, out errorMessage)) {
                return false;
            }

            loadedTileSet = tileSet;
            // On success the message is empty rather than null. On any false return loadedTileSet
            // stays null.
            errorMessage = string.Empty;
            OnProgressChanged(100, "Loading done.");
            return true;
        }

        private bool CheckAndInitTileSizes(Rendario.Stitching.Types.TileSet tileSet, out string errorMessage)
        {
            errorMessage = null;
            
            // NonUniform reads every tile's size. A failure on any tile returns false, and tiles
            // before it keep their new sizes.
            if ((this.TileSetLoadingOptions & TileSetType.NonUniform) == TileSetType.NonUniform) {
                if (!this.TryInitImageSizes(tileSet, 50, 90)) {
                    errorMessage = "Could not initialize image sizes from tile images.";
                    return false;
                }
                tileSet.HasUniformTileSizes = false;
            } else {
                // calculate tile size of first tile which is assumed to be common size of all tiles
                this.InitTileSize(tileSet);

                // assign common tile size to all tiles
                foreach (var tile in tileSet.Tiles) {
                    tile.ImageSize = tileSet.TileSize;
                }
                tileSet.HasUniformTileSizes = true;
            }

            return true;
        }

        private bool CheckAndInitImageFiles(Rendario.Stitching.Types.TileSet tileSet, out string errorMessage)
        {
            errorMessage = null;
            // In first-tile-only mode TileSetValidator is skipped entirely, so the SparseSet bit
            // has no effect.
            if (this.CheckFirstFileOnly()) {
                if (!File.Exists(tileSet.Tiles.FirstTile.ImageFileFullPath)) {
                    errorMessage = "Cannot find first tile image file.";
                    return false;
                }
            } else {
                var validator = new TileSetValidator(tileSet);
                Tile[] brokenTiles;

                if (!validator.ValidateImageFilesExist(out brokenTiles)) {
                    // Sparse mode removes each missing tile by its TileKey and fails only when
                    // none remain. Otherwise a single missing file fails the load.
                    if (this.CanBeSparse()) {
                        foreach (var brokenTile in brokenTiles) {
                            tileSet.Tiles.RemoveAt(brokenTile.TileKey);
                        }
                        if (tileSet.Count == 0) {
                            errorMessage = "Cannot find any tile image files.";
                            return false;
                        }
                    } else {
                        errorMessage = "Cannot find (some of the) tile image files.";
                        return false;
                    }
                }
            }

            return true;
        }

        private bool CanBeSparse()
        {
            return (this.TileSetLoadingOptions & TileSetType.SparseSet) == TileSetType.SparseSet;
        }

        private bool CheckFirstFileOnly()
        {
            return (this.TileSetLoadingOptions & TileSetType.FullSetCheckFirstTileOnly) == TileSetType.FullSetCheckFirstTileOnly;
        }

        /// <summary>
        /// Takes the first tile's size as the common tile size. An empty set throws
        /// ArgumentException instead of returning a size.
        /// </summary>
        public void InitTileSize(Rendario.Stitching.Types.TileSet tileSet)
        {
            if (tileSet.Count == 0) {
                throw new ArgumentException("The tileset is empty");
            }
            tileSet.TileSize = GetImageSize(tileSet.Tiles.FirstTile);
        }

        private void OnProgressChanged(int percentage, string message)
        {
            // With no subscribers, progress reports are simply dropped.
            if (this.ProgressChanged != null)
                this.ProgressChanged(this, new ProgressChangedEventArgs(percentage, message));
        }

        private Size GetImageSize(Tile tile)
        {
            // A configured factory takes precedence over reading from disk.
            if (this.TileImageFactory == null) {
                return GetImageSizeFromDisk(tile);
            } else {
                return TileImageFactory.GetImageSize(tile);
            }
        }

        private Size GetImageSizeFromDisk(Tile tile)
        {
            // Loads the whole image only to read its dimensions, then disposes it.
            RawImage tileImage = ImageFileHelper.LoadRawImage(tile.ImageFileFullPath);
            var imageSize = new Size(tileImage.Descriptor.Width, tileImage.Descriptor.Height);
            tileImage.Dispose();
            return imageSize;
        }

        private bool TryInitImageSizes(Rendario.Stitching.Types.TileSet tileSet, int progressStart, int progressEnd)
        {
            int progressRange = progressEnd - progressStart;
            // Spreads the range evenly and truncates each step. For 50..90 over 3 tiles the step
            // is 13.33, giving reports of 63, 76 and 90, each with a null message.
            double progressPerTile = 1.0 * progressRange / tileSet.Count;
            try {
                int tilesDone = 0;
                foreach (var tile in tileSet.Tiles) {
                    tile.ImageSize = GetImageSize(tile);
                    tilesDone++;

                    this.OnProgressChanged(progressStart + (int)(tilesDone * progressPerTile), null);
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }        

        /// <summary>
        /// Tiles are added row by row, and the generator receives the full grid size so that
        /// index-based names get correct indices. Each tile stores the file name, while the folder
        /// goes on the set.
        /// </summary>
        private Rendario.Stitching.Types.TileSet GenerateTileSet(int rows, int columns, Size tileImageSize, TileNameGenerator nameGenerator)
        {
            Rendario.Stitching.Types.TileSet tileSet = new Rendario.Stitching.Types.TileSet(rows, columns);
            tileSet.TileSize = tileImageSize;
            tileSet.TileImageFolder = nameGenerator.TileImageFolder;
            for (int row = 0; row < rows; row++) {
                for (int col = 0; col < columns; col++) {
                    string tileFileName = nameGenerator.GetTileFileName(row, col, rows, columns);
                    tileSet.Tiles.Add(new Tile(row, col, tileImageSize, tileFileName, tileSet));
                }
            }

            return tileSet;
        }
    }
}

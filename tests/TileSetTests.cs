/*
 * Tests naming, loading and validating tile sets against real TIFF files. xUnit makes a new
 * instance for each test, so the constructor gives each test a fresh temp folder holding a 2 x 3
 * grid of 40 x 30 tiles named Tile_row_column.tif, counted from 1, and Dispose deletes it. Tests
 * overwrite or delete single files to set up their case, then load through Load, which always asks
 * for 2 rows, 3 columns, prefix Tile_ and extension .tif.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Rendario.Stitching.Types;
using Rendario.Stitching.Utility;
using Xunit;

namespace Rendario.Stitching.Utility.Tests
{
    public class TileSetTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public TileSetTests()
        {
            Directory.CreateDirectory(this.folder);
            for (int row = 1; row <= 2; row++) {
                for (int column = 1; column <= 3; column++) {
                    this.SaveTile(row, column, 40, 30);
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Saving over an existing tile is how tests give it another size.
        /// </summary>
        private string SaveTile(int row, int column, int width, int height)
        {
            string path = Path.Combine(this.folder, "Tile_" + row + "_" + column + ".tif");
            using (var bitmap = new Bitmap(width, height)) {
                bitmap.Save(path, ImageFormat.Tiff);
            }
            return path;
        }

        private TileSet Load(TileSetLoader.TileSetType options)
        {
            return new TileSetLoader(options).LoadTileSet(2, 3, this.folder, "Tile_", ".tif");
        }

        [Fact]
        public void NamesTilesByNumberingAndPreset()
        {
            var generator = new TileNameGenerator();
            generator.TileImageFolder = "tiles";
            // Row and column go in counted from 0 and come out in the name counted from 1, so (1,
            // 2) gives Tile_2_3.tif.
            Assert.Equal(Path.Combine("tiles", "Tile_2_3.tif"), generator.GetTileFullPath(1, 2, 2, 3));

            var perseus = TileNameGenerator.GetCommonNameGenerator(TileNameGenerator.CommonNamePattern.Perseus);
            Assert.Equal("Tile_002-003.tif", perseus.GetTileFileName(1, 2, 2, 3));
            var metrios = TileNameGenerator.GetCommonNameGenerator(TileNameGenerator.CommonNamePattern.Metrios);
            // The Metrios preset is expected to put the column before the row: column 3, row 2
            // gives 32.
            Assert.Equal("Tile_32", metrios.GetTileName(1, 2, 2, 3));

            var byRow = new TileNameGenerator(TileNameGenerator.TileNumberingType.FileIndexRowByRow, 0, null, null);
            var byColumn = new TileNameGenerator(TileNameGenerator.TileNumberingType.FileIndexColumnByColumn, 1, null, null);
            // Row by row from 0, row 0 column 2 of 3 columns is 0 * 3 + 2 = 2; column by column
            // from 1 it is 2 * 2 rows + 0 + 1 = 5.
            Assert.Equal("Tile_2", byRow.GetTileName(0, 2, 2, 3));
            Assert.Equal("Tile_5", byColumn.GetTileName(0, 2, 2, 3));
        }

        [Fact]
        public void ReadsRowAndColumnBackFromFileName()
        {
            var generators = new[]
            {
                TileNameGenerator.GetCommonNameGenerator(TileNameGenerator.CommonNamePattern.Perseus2),
                TileNameGenerator.GetCommonNameGenerator(TileNameGenerator.CommonNamePattern.ASnV),
                TileNameGenerator.GetCommonNameGenerator(TileNameGenerator.CommonNamePattern.TstStitching),
                new TileNameGenerator(TileNameGenerator.TileNumberingType.FileIndexColumnByColumn, 1, 2, 3)
            };
            int row, column;
            foreach (TileNameGenerator generator in generators) {
                // Each generator must read its own name back to row 1, column 2, counted from 0,
                // even with a folder in front.
                Assert.True(generator.GetRowColumn(Path.Combine("tiles", generator.GetTileFileName(1, 2, 2, 3)), out row, out column));
                Assert.Equal(new[] { 1, 2 }, new[] { row, column });
            }

            var perseus = TileNameGenerator.GetCommonNameGenerator(TileNameGenerator.CommonNamePattern.Perseus);
            // A wrong prefix fails and sets both outputs to -1; the next lines expect failure for
            // a wrong extension, numbers not padded to three digits, and a zero, which names
            // counted from 1 never hold.
            Assert.False(perseus.GetRowColumn("Img_002-003.tif", out row, out column));
            Assert.Equal(new[] { -1, -1 }, new[] { row, column });
            Assert.False(perseus.GetRowColumn("Tile_002-003.png", out row, out column));
            Assert.False(perseus.GetRowColumn("Tile_2-3.tif", out row, out column));
            Assert.False(perseus.GetRowColumn("Tile_000-003.tif", out row, out column));
            // Index 0 lies below the start index 1; in the next line the index is in range, but no
            // grid size is given.
            Assert.False(new TileNameGenerator(TileNameGenerator.TileNumberingType.FileIndexRowByRow, 1, 2, 3).GetRowColumn("Tile_0.tif", out row, out column));
            Assert.False(new TileNameGenerator(TileNameGenerator.TileNumberingType.FileIndexRowByRow, 1, null, null).GetRowColumn("Tile_6.tif", out row, out column));
        }

        [Fact]
        public void LoadsFullSetReportingProgress()
        {
            var loader = new TileSetLoader();
            var progress = new List<int>();
            loader.ProgressChanged += (sender, e) => progress.Add(e.ProgressPercentage);

            TileSet tileSet = loader.LoadTileSet(2, 3, this.folder, "Tile_", ".tif");

            // One load is expected to report exactly these percentages, in this order.
            Assert.Equal(new[] { 0, 10, 50, 100 }, progress);
            Assert.Equal(6, tileSet.Count);
            Assert.True(tileSet.HasUniformTileSizes);
            Assert.Equal(new Size(40, 30), tileSet.TileSize);
            Assert.All(tileSet.Tiles, tile => Assert.Equal(new Size(40, 30), tile.ImageSize));
            // The last tile is Tile_2_3, so tiles are held row by row.
            Assert.Equal(Path.Combine(this.folder, "Tile_2_3.tif"), tileSet.Tiles.Last().ImageFileFullPath);
        }

        [Fact]
        public void LoadsNonUniformSizesAndChecksFirstTileOnly()
        {
            this.SaveTile(1, 2, 50, 20);
            TileSet nonUniform = this.Load(TileSetLoader.TileSetType.FullSetNonUniform);
            Assert.False(nonUniform.HasUniformTileSizes);
            // The second tile, row 1 column 2, is the one saved at 50 x 20; loaded as non-uniform,
            // the mixed set still validates.
            Assert.Equal(new[] { 40, 50, 40, 40, 40, 40 }, nonUniform.Tiles.Select(tile => tile.ImageSize.Width));
            Assert.Equal(TileSetValidator.ValidationResult.Ok, new TileSetValidator(nonUniform).Validate());

            File.Delete(Path.Combine(this.folder, "Tile_2_2.tif"));
            // With tile 2_2 gone this load still gives 6 tiles, as only the first tile's file is
            // checked.
            Assert.Equal(6, this.Load(TileSetLoader.TileSetType.FullSetCheckFirstTileOnly).Count);
        }

        [Fact]
        public void MissingTileFailsTheLoadUnlessTheSetIsSparse()
        {
            File.Delete(Path.Combine(this.folder, "Tile_1_2.tif"));
            File.Delete(Path.Combine(this.folder, "Tile_2_2.tif"));

            TileSet tileSet;
            string errorMessage;
            // The default full-set load fails on the two missing files, leaving the set null with
            // this message; Load with FullSet throws instead.
            Assert.False(new TileSetLoader().TryLoadTileSet(2, 3, this.folder, "Tile_", ".tif", out tileSet, out errorMessage));
            Assert.Null(tileSet);
            Assert.Equal("Cannot find (some of the) tile image files.", errorMessage);
            Assert.Throws<IOException>(() => this.Load(TileSetLoader.TileSetType.FullSet));

            TileSet sparse = this.Load(TileSetLoader.TileSetType.SparseSet);
            // A sparse set keeps just the 4 tiles that exist, in row order; Substring(5) drops the
            // Tile_ prefix.
            Assert.Equal(new[] { "1_1", "1_3", "2_1", "2_3" }, sparse.Tiles.Select(tile => Path.GetFileNameWithoutExtension(tile.ImageFileFullPath).Substring(5)));

            // Even a sparse load fails when no file matches the prefix.
            Assert.False(new TileSetLoader(TileSetLoader.TileSetType.SparseSet).TryLoadTileSet(2, 3, this.folder, "Img_", ".tif", out tileSet, out errorMessage));
            Assert.Equal("Cannot find any tile image files.", errorMessage);
        }

        [Fact]
        public void ValidatesLoadedSet()
        {
            TileSet tileSet = this.Load(TileSetLoader.TileSetType.FullSet);
            Assert.Equal(TileSetValidator.ValidationResult.Ok, new TileSetValidator(tileSet).Validate());
        }

        [Fact]
        public void ValidationFindsMissingFilesAndWrongSizes()
        {
            TileSet tileSet = this.Load(TileSetLoader.TileSetType.FullSet);
            var validator = new TileSetValidator(tileSet);

            // The file changes after the validator was made, and Validate is expected to see the
            // new size, not the one loaded.
            this.SaveTile(2, 1, 10, 10);
            Tile[] invalidTiles;
            Assert.Equal(TileSetValidator.ValidationResult.ImageSizeConsistencyIssue, validator.Validate());
            Assert.False(validator.ValidateImageSizes(out invalidTiles));
            Assert.Equal(Path.Combine(this.folder, "Tile_2_1.tif"), invalidTiles.Single().ImageFileFullPath);

            File.Delete(Path.Combine(this.folder, "Tile_1_3.tif"));
            // Tile 2_1 is still 10 x 10, so when a file is also missing, the missing file is the
            // result reported.
            Assert.Equal(TileSetValidator.ValidationResult.MissingImageFiles, validator.Validate());
        }
    }
}

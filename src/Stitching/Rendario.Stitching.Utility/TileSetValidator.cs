using System;
using System.Collections.Generic;
using System.Drawing;

using System.IO;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.Utility
{
    /// <summary>
    /// Class for validating the Tiles in a TileSet
    /// </summary>
    public class TileSetValidator
    {
        /**************************************************************************
         * Properties
         * ***********************************************************************/
        /// <summary>
        /// The TileSet this object was instantiated on
        /// </summary>
        public TileSet TileSet
        {
            // This is only assigned in the constructor, so it is never null once the object
            // exists.
            get;
            private set;
        }


        /**************************************************************************
         * Public API methods
         **************************************************************************/
        /// <summary>
        /// Constructor.  
        /// </summary>
        /// <param name="tileSet">Can't be null</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public TileSetValidator(TileSet tileSet)
        {
            if (tileSet == null)
            {
                throw new ArgumentNullException("tileSet");
            }
            // no point in building this object if there aren't any tiles to validate
            if (tileSet.Count == 0)
            {
                throw new ArgumentException("Empty tileset");
            }

            TileSet = tileSet;
        }


        /// <summary>
        /// Performs the standard checks and ensures the images in the tileset 
        /// are what we expect before attempting to stitch them.  Params are validated
        /// by the individually-called methods.
        /// 
        /// Checks:
        /// 1 - If the tileset claims to have uniform tile sizes, at least the 
        ///     first size specification can't be the empty size
        /// 2 - All tiles' image files must exist
        /// 3 - Tiles whose dimensions are dictated by TileSet.TileSize must
        ///     have the same size as that
        /// 4 - Image files can't have misappropriated sizes (e.g, a 100x100
        ///     file with size 1000x1000)
        /// </summary>
        public ValidationResult Validate()
        {
            return Validate(new TileImageFactory());
        }

        /// <summary>
        /// Performs the standard checks and ensures the images in the tileset 
        /// are what we expect before attempting to stitch them.  Params are validated
        /// by the individually-called methods.
        /// 
        /// Checks:
        /// 1 - If the tileset claims to have uniform tile sizes, at least the 
        ///     first size specification can't be the empty size
        /// 2 - All tiles' image files must exist
        /// 3 - Tiles whose dimensions are dictated by TileSet.TileSize must
        ///     have the same size as that
        /// 4 - Image files can't have misappropriated sizes (e.g, a 100x100
        ///     file with size 1000x1000)
        /// </summary>
        /// <param name="tileImageFactory"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public ValidationResult Validate(ITileImageFactory tileImageFactory)
        {
            if (tileImageFactory == null)
            {
                throw new ArgumentNullException("tileImageFactory");
            }


            // TileSet doesn't have its default tile size set 
            string[] invalidProperties;
            // This check runs first so that an empty TileSize is reported as PropertiesNotSet.
            // Otherwise the uniformity check would flag every tile against an empty size.
            if (!ValidateProperties(out invalidProperties))
            {
                return ValidationResult.PropertiesNotSet;
            }

            // Tiles exist whose image files don't exist
            Tile[] invalidTiles;
            // File existence is checked before the factory is asked for any image size, so a
            // missing file is reported as MissingImageFiles.
            if (!ValidateImageFilesExist(out invalidTiles))
            {
                return ValidationResult.MissingImageFiles;
            }

            // Tiles' sizes not uniform 
            if (TileSet.HasUniformTileSizes && !ValidateUniformity(out invalidTiles))
            {
                return ValidationResult.ImageSizeUniformityIssue;
            }

            // image size inconsistency - If TileSet.HasUniformTileSizes is true, 
            // it's supposed to guarantee that the images are all the same size, 
            // but anyone can lie, so we verify
            if (!ValidateImageSizes(tileImageFactory, out invalidTiles))
            {
                return ValidationResult.ImageSizeConsistencyIssue;
            }

            // all good
            return ValidationResult.Ok;
        }


        /// <summary>
        /// Attempts to validate the TileSet's properties.  If there's tile-specific
        /// size designation in the tileset, the default TileSet.TileSize property is
        /// ignored.  If there is no tile-specific size designation, TileSet.TileSize
        /// must be a non-empty size.
        /// </summary>
        public bool ValidateProperties(out string[] failingProperties)
        {
            // Only a uniform set with an empty TileSize fails. A non-uniform set always passes.
            List<String> failingProps = new List<string>();

            if (TileSet.HasUniformTileSizes && TileSet.TileSize.IsEmpty)
            {
                failingProps.Add("TileSet.TileSize has not been set");
            }

            // On success this is an empty array, never null.
            failingProperties = failingProps.ToArray();
            return failingProps.Count == 0;
        }

        /// <summary>
        /// Validates that if the TileSet says its tiles have uniform sizes,  
        /// the tiles' sizes contained in the TileSet are consistent with that.
        /// 
        /// Returns false if TileSet.HasUniformTileSizes is false.
        /// </summary>
        public bool ValidateUniformity(out Tile[] invalidTiles)
        {
            List<Tile> failingTiles = new List<Tile>();
            // This stays false when the set is not uniform, and invalidTiles then comes back
            // empty.
            bool result = false;

            if (TileSet.HasUniformTileSizes)
            {
                Size tileSetSize = TileSet.TileSize;

                foreach (Tile tile in TileSet.Tiles)
                {
                    // Size equality compares both Width and Height, so a 512x511 tile fails
                    // against a 512x512 TileSize.
                    if (tile.ImageSize != tileSetSize)
                    {
                        failingTiles.Add(tile);
                    }
                }

                result = failingTiles.Count == 0;
            }

            invalidTiles = failingTiles.ToArray();
            return result;
        }


        /// <summary>
        /// Validates that all image files in the tileset exist
        /// </summary>
        public bool ValidateImageFilesExist(out Tile[] invalidTiles)
        {
            List<Tile> failingTiles = new List<Tile>();

            // Every tile is checked rather than stopping at the first miss, so the caller gets the
            // full list.
            foreach (Tile tile in TileSet.Tiles)
            {
                if (!File.Exists(tile.ImageFileFullPath))
                {
                    failingTiles.Add(tile);
                }
            }

            invalidTiles = failingTiles.ToArray();
            return failingTiles.Count == 0;
        }


        /// <summary>
        /// Validates that the sizes of the actual image files match the sizes 
        /// specified in the tiles in the given TileSet
        /// 
        /// There are three scenarios this must protect us from:
        /// (1) The tileset says "i'm 10x10k, all my tiles are 10x10k" but some
        ///     of its image files are a completely different size
        /// (2) Tile-specific size lies - some tiles in the tileset say they're
        ///     30x30, but are actually 10x10
        /// (3) No tile-specific sizes are provided, and TileSet.TileSize lies --
        ///     i.e., it says all tiles are 40x40, but they're really 10x10.     
        /// 
        /// Note that we allow for Tiles having different sizes from each other, as
        /// long as the size specified in the tileset for each Tile is accurate.  
        /// This is fine - our stitching algorithm is agnostic about tile sizes.
        ///         
        /// </summary>
        public bool ValidateImageSizes(out Tile[] invalidTiles)
        {
            // Each call builds its own TileImageFactory.
            return ValidateImageSizes(new TileImageFactory(), out invalidTiles);
        }

        /// <summary>
        /// Validates that the sizes of the actual image files match the sizes 
        /// specified in the tiles in the given TileSet
        /// 
        /// There are three scenarios this must protect us from:
        /// (1) The tileset says "i'm 10x10k, all my tiles are 10x10k" but some
        ///     of its image files are a completely different size
        /// (2) Tile-specific size lies - some tiles in the tileset say they're
        ///     30x30, but are actually 10x10
        /// (3) No tile-specific sizes are provided, and TileSet.TileSize lies --
        ///     i.e., it says all tiles are 40x40, but they're really 10x10.     
        /// 
        /// Note that we allow for Tiles having different sizes from each other, as
        /// long as the size specified in the tileset for each Tile is accurate.  
        /// This is fine - our stitching algorithm is agnostic about tile sizes.
        ///         
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public bool ValidateImageSizes(ITileImageFactory imageFactory, out Tile[] invalidTiles)
        {
            if (imageFactory == null)
            {
                throw new ArgumentNullException("imageFactory");
            }

            List<Tile> failingTiles = new List<Tile>();

            foreach (Tile tile in TileSet.Tiles)
            {
                // Every tile's own ImageSize is compared with what the factory reports, and all
                // mismatches are collected rather than stopping at the first.
                if (tile.ImageSize != imageFactory.GetImageSize(tile))
                {
                    failingTiles.Add(tile);
                }
            }

            invalidTiles = failingTiles.ToArray();
            return failingTiles.Count == 0;
        }

        /**************************************************************************
         * Nested Types
         **************************************************************************/
        /// <summary>
        /// Models the possible outcomes of a TileSet validation
        /// </summary>
        public enum ValidationResult
        {
            /// <summary>
            /// Ok is 0, so a default-initialized ValidationResult reads as Ok.
            /// </summary>
            Ok = 0,
            MissingImageFiles,
            ImageSizeUniformityIssue,
            ImageSizeConsistencyIssue,
            PropertiesNotSet
        }
    }
}

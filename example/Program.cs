/*
 * Reads a tile folder, grid rows and columns, and an optional base name and extension from the
 * command line. It loads the tile set while printing progress, then prints each tile's full path
 * and image size and the validator's result.
 */
using System;
using Rendario.Stitching.Types;
using Rendario.Stitching.Utility;

namespace Example
{
    /// <summary>
    /// Loads and validates a tile set: Example.exe FOLDER ROWS COLUMNS [BASENAME] [EXTENSION]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit codes are 2 for too few arguments, 1 when loading fails and 0 on success.
            if (args.Length < 3) {
                Console.WriteLine("usage: Example.exe FOLDER ROWS COLUMNS [BASENAME] [EXTENSION]");
                return 2;
            }

            string baseName = args.Length > 3 ? args[3] : TileNameGenerator.DefaultBaseName;
            string extension = args.Length > 4 ? args[4] : TileNameGenerator.DefaultFileExtension;

            var loader = new TileSetLoader();
            // The handler is attached before loading so that progress reported during
            // TryLoadTileSet is printed.
            loader.ProgressChanged += (sender, e) => Console.WriteLine("{0,3}% {1}", e.ProgressPercentage, e.UserState);

            TileSet tileSet;
            string errorMessage;
            // A non-numeric row or column count makes int.Parse throw instead of returning an exit
            // code.
            if (!loader.TryLoadTileSet(int.Parse(args[1]), int.Parse(args[2]), args[0], baseName, extension, out tileSet, out errorMessage)) {
                Console.WriteLine(errorMessage);
                return 1;
            }

            foreach (Tile tile in tileSet.Tiles) {
                Console.WriteLine("{0} {1}x{2}", tile.ImageFileFullPath, tile.ImageSize.Width, tile.ImageSize.Height);
            }

            Console.WriteLine("Validation: " + new TileSetValidator(tileSet).Validate());
            return 0;
        }
    }
}

/*
 * Builds tile image names from zero-based grid positions and parses them back. The numbering type
 * picks a composite format pattern. Its arguments are the base name {0}, row {1}, column {2}, file
 * index {3} and separator {4}. SetNumberOfDigits rewrites the padding, and CreateTileName shifts
 * the numbers by NumberingStartsAt before formatting. Names grow in stages: GetTileName, then
 * GetTileFileName adds the extension, then GetTileFullPath adds the folder. GetRowColumn reverses
 * this by filling the same pattern with regex groups, and then regenerates the name to confirm the
 * match.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace Rendario.Stitching.Utility
{
    public class TileNameGenerator
    {
        public enum CommonNamePattern
        {
            Perseus = 0,
            ASnV, 
            CNU,
            TstStitching,
            Custom,
            Perseus2,
            Metrios
        }

        public enum TileNumberingType
        {
            RowColumn = 0,
            ColumnRow,
            FileIndexRowByRow,
            FileIndexColumnByColumn,
            RowColumnPlaneChannelTimeframe
        }

        public CommonNamePattern PresetName { get; set; }
        public string BaseFileName { get; set; }
        public string FileExtension { get; set; }
        public string TileImageFolder { get; set; }
        public TileNumberingType TileNumbering { get; set; }
        public int NumberingStartsAt { get; set; }
        public string NumberSeparator { get; set; }
        public bool UseFixedNumberOfDigits { get; set; }
        public int NumberOfDigits { get; set; }
        /// <summary>
        /// Set only by the constructor and read only by GetRowColumn, which needs them to split a
        /// file index back into row and column.
        /// </summary>
        private int? TotalRows { get; set; }
        private int? TotalColumns { get; set; }

        /// <summary>
        /// Literal zero segments follow the column. With base "Tile_", separator "-" and a start of
        /// 1, row 0 column 1 gives "Tile_001-002-000_0-000".
        /// </summary>
        private const string NamePatternRowColumnPlaneChannelTimeframe = "{0}{1:000}{4}{2:000}{4}000_0{4}000";
        private const string NamePatternRowColumn = "{0}{1:000}{4}{2:000}";
        private const string NamePatternColumnRow = "{0}{2:000}{4}{1:000}";
        /// <summary>
        /// Index names carry no row or column; only the padded index follows the base name.
        /// </summary>
        private const string NamePatternFileIndex = "{0}{3:000}"; 

        public const int DefaultNumberingStartsAt = 1;
        public const TileNumberingType DefaultTileNumbering = TileNumberingType.RowColumn;
        public const string DefaultNumberSeparator = "_";
        public const int DefaultNumberOfDigits = 3;
        public const bool DefaultUseFixedNumberOfDigits = false;
        public const string DefaultBaseName = "Tile_";
        public const string DefaultFileExtension = ".tif";

        /// <summary>
        /// With the defaults, row 0 column 0 is named "Tile_1_1.tif", because digits are not fixed
        /// and numbering starts at 1.
        /// </summary>
        public TileNameGenerator() : this(DefaultTileNumbering, DefaultNumberingStartsAt, null, null)
        { }

        /// <summary>
        /// The totals are kept only for parsing index-based names. Name generation takes totals per
        /// call instead.
        /// </summary>
        public TileNameGenerator(TileNumberingType tileNumbering, int startNumberingAt, int? totalRows, int? totalColumns)
        {
            this.TileNumbering = tileNumbering;
            this.NumberingStartsAt = startNumberingAt;
            this.NumberSeparator = DefaultNumberSeparator;
            this.UseFixedNumberOfDigits = DefaultUseFixedNumberOfDigits;
            this.NumberOfDigits = DefaultNumberOfDigits;
            this.BaseFileName = DefaultBaseName;
            this.TileImageFolder = null;
            this.FileExtension = DefaultFileExtension;
            this.TotalRows = totalRows;
            this.TotalColumns = totalColumns;
        }

        /// <summary>
        /// Every preset keeps the default base name "Tile_". Custom has no case and keeps all
        /// defaults apart from PresetName.
        /// </summary>
        public static TileNameGenerator GetCommonNameGenerator(CommonNamePattern commonNamePattern)
        {
            var nameGen = new TileNameGenerator();
            nameGen.PresetName = commonNamePattern;

            switch (commonNamePattern)
            {
                case TileNameGenerator.CommonNamePattern.Perseus:
                    nameGen.FileExtension = TileNameGenerator.DefaultFileExtension;
                    nameGen.NumberingStartsAt = 1;
                    nameGen.UseFixedNumberOfDigits = true;
                    nameGen.NumberOfDigits = 3;
                    nameGen.NumberSeparator = "-";
                    nameGen.TileNumbering = TileNameGenerator.TileNumberingType.RowColumn;
                    break;
                case TileNameGenerator.CommonNamePattern.Perseus2:
                    nameGen.FileExtension = TileNameGenerator.DefaultFileExtension;
                    nameGen.NumberingStartsAt = 1;
                    nameGen.UseFixedNumberOfDigits = true;
                    nameGen.NumberOfDigits = 3;
                    nameGen.NumberSeparator = "-";
                    nameGen.TileNumbering = TileNameGenerator.TileNumberingType.RowColumnPlaneChannelTimeframe;
                    break;
                case TileNameGenerator.CommonNamePattern.CNU:
                    nameGen.FileExtension = TileNameGenerator.DefaultFileExtension;
                    nameGen.NumberingStartsAt = 1;
                    nameGen.UseFixedNumberOfDigits = true;
                    nameGen.NumberOfDigits = 3;
                    nameGen.NumberSeparator = "_";
                    nameGen.TileNumbering = TileNameGenerator.TileNumberingType.RowColumn;
                    break;
                case TileNameGenerator.CommonNamePattern.ASnV:
                    nameGen.FileExtension = TileNameGenerator.DefaultFileExtension;
                    nameGen.NumberingStartsAt = 0;
                    nameGen.UseFixedNumberOfDigits = true;
                    nameGen.NumberOfDigits = 3;
                    nameGen.NumberSeparator = "-";
                    nameGen.TileNumbering = TileNameGenerator.TileNumberingType.ColumnRow;
                    break;
                // NumberOfDigits is 0 here but is never used, because fixed digits are off.
                case TileNameGenerator.CommonNamePattern.TstStitching:
                    nameGen.FileExtension = TileNameGenerator.DefaultFileExtension;
                    nameGen.NumberingStartsAt = 1;
                    nameGen.UseFixedNumberOfDigits = false;
                    nameGen.NumberOfDigits = 0;
                    nameGen.NumberSeparator = "_";
                    nameGen.TileNumbering = TileNameGenerator.TileNumberingType.RowColumn;
                    break;
                // Metrios puts column before row with one-digit minimum padding and no separator.
                // Row 2 column 0 becomes "Tile_13.tif", and numbers above 9 simply grow longer.
                case TileNameGenerator.CommonNamePattern.Metrios:
                    nameGen.FileExtension = TileNameGenerator.DefaultFileExtension;
                    nameGen.NumberingStartsAt = 1;
                    nameGen.UseFixedNumberOfDigits = true;
                    nameGen.NumberOfDigits = 1;
                    nameGen.NumberSeparator = "";
                    nameGen.TileNumbering = TileNameGenerator.TileNumberingType.ColumnRow;
                    break;
            }

            return nameGen;
        }

        public string GetTileName(int row, int column, int totalRows, int totalColumns)
        {
            // For row/column types the index is -1. No pattern for those types contains {3}, so
            // the index never shows.
            int fileIndex = GetFileIndex(row, column, totalRows, totalColumns);
            return CreateTileName(row, column, fileIndex);
        }

        public string GetTileFileName(int row, int column, int totalRows, int totalColumns)
        {
            string tileName = GetTileName(row, column, totalRows, totalColumns);
            return CreateTileFileName(tileName);
        }

        public string GetTileFullPath(int row, int column, int totalRows, int totalColumns)
        {
            string tileFileName = GetTileFileName(row, column, totalRows, totalColumns);
            return CreateTileFullPath(tileFileName);
        }

        private string CreateTileFullPath(string tileFileName)
        {
            string tileFileFullPath = tileFileName;
            if (this.TileImageFolder != null)
            {
                tileFileFullPath = Path.Combine(this.TileImageFolder, tileFileFullPath);
            }

            return tileFileFullPath;
        }

        private string CreateTileFileName(string tileName)
        {
            string extension = this.FileExtension;
            // A leading dot is stripped so that ".tif" and "tif" both give "name.tif".
            if (extension.StartsWith(".")) {
                extension = extension.Substring(1);
            }

        	return tileName + "." + extension;
        }

        private string CreateTileName(int row, int column, int fileIndex)
        {
            // The file index is shifted too. For row-by-row indexing with 3 columns, row 1 column
            // 2 has index 5 and is written as 6 ("Tile_6.tif", or "Tile_006.tif" with fixed three
            // digits).
            if (this.NumberingStartsAt != 0) {
                column = column + this.NumberingStartsAt;
                row = row + this.NumberingStartsAt;
                fileIndex = fileIndex + this.NumberingStartsAt;
            }

            return string.Format(NamePatternFormatString, BaseFileName, row, column, fileIndex, NumberSeparator);
        }

        private int GetFileIndex(int row, int column, int totalRows, int totalColumns)
        {
            int fileIndex = -1;
            switch (this.TileNumbering) {
                case TileNumberingType.FileIndexRowByRow:
                    // Row-major order: index = row * totalColumns + column. Column-major uses
                    // index = column * totalRows + row.
                    fileIndex = row * totalColumns + column;
                    break;
                case TileNumberingType.FileIndexColumnByColumn:
                    fileIndex = column * totalRows + row;
                    break;
                default:
                    fileIndex = -1;
                    break;
            }

            return fileIndex;
        }

        /// <summary>
        /// Rebuilt on every read, so changes to TileNumbering or the digit settings take effect
        /// immediately. An unlisted numbering value throws NotSupportedException, for generation
        /// and parsing alike.
        /// </summary>
        private string NamePatternFormatString
        {
            get
            {
                string formatString;
                switch (this.TileNumbering) {
                    case TileNumberingType.ColumnRow:
                        formatString = NamePatternColumnRow;
                        break;
                    case TileNumberingType.RowColumn:
                        formatString = NamePatternRowColumn;
                        break;
                    case TileNumberingType.FileIndexColumnByColumn:
                    case TileNumberingType.FileIndexRowByRow:
                        formatString = NamePatternFileIndex;
                        break;
	                case TileNumberingType.RowColumnPlaneChannelTimeframe:
		                formatString = NamePatternRowColumnPlaneChannelTimeframe;
		                break;
                    default:
                        throw new System.NotSupportedException("Unsupported tile numbering format");
                }

                
                return SetNumberOfDigits(formatString);
            }
        }

        /// <summary>
        /// Without fixed digits all ":000" padding is removed. With fixed digits, the token of
        /// DefaultNumberOfDigits zeros becomes NumberOfDigits zeros; for 5, "{1:000}" turns into
        /// "{1:00000}". This depends on the pattern constants using exactly three zeros.
        /// </summary>
        private string SetNumberOfDigits(string formatString)
        {
            if (!this.UseFixedNumberOfDigits) {
                return formatString.Replace(":000", "");
            }

            string tokenToReplace = ":" + new string('0', DefaultNumberOfDigits);
            string tokenReplacement = ":" + new string('0', NumberOfDigits);

            return formatString.Replace(tokenToReplace, tokenReplacement);
        }

        public bool GetRowColumn(string fileName, out int row, out int column)
        {
            row = -1;
            column = -1;
            string tileFileName = Path.GetFileName(fileName);
            // The named groups accept any run of digits, and the base name and separator are
            // escaped so they match literally. The regeneration check below then rejects padding
            // this generator would not produce.
            string namePattern = string.Format(this.NamePatternFormatString, Regex.Escape(this.BaseFileName), @"(?<row>\d+)", @"(?<column>\d+)", @"(?<index>\d+)", Regex.Escape(this.NumberSeparator));
            // Only the file-name part is matched, anchored at both ends. The expected extension
            // comes from CreateTileFileName on an empty name, for example ".tif".
            Match match = Regex.Match(tileFileName, "^" + namePattern + Regex.Escape(this.CreateTileFileName(string.Empty)) + "$");
            if (!match.Success) {
                return false;
            }

            int parsedRow, parsedColumn;
            switch (this.TileNumbering) {
                case TileNumberingType.FileIndexRowByRow:
                case TileNumberingType.FileIndexColumnByColumn:
                    // Index names cannot be mapped to a grid position without the totals passed to
                    // the constructor.
                    if (!this.TotalRows.HasValue || !this.TotalColumns.HasValue) {
                        return false;
                    }
                    int fileIndex = int.Parse(match.Groups["index"].Value) - this.NumberingStartsAt;
                    bool rowByRow = this.TileNumbering == TileNumberingType.FileIndexRowByRow;
                    // Reverses GetFileIndex. With a start of 1 and 3 columns row by row,
                    // "Tile_6.tif" gives index 5, then row 5/3 = 1 and column 5%3 = 2.
                    parsedRow = rowByRow ? fileIndex / this.TotalColumns.Value : fileIndex % this.TotalRows.Value;
                    parsedColumn = rowByRow ? fileIndex % this.TotalColumns.Value : fileIndex / this.TotalRows.Value;
                    break;
                default:
                    // Numbers are shifted back to zero-based positions, so a number below
                    // NumberingStartsAt turns negative and is rejected below.
                    parsedRow = int.Parse(match.Groups["row"].Value) - this.NumberingStartsAt;
                    parsedColumn = int.Parse(match.Groups["column"].Value) - this.NumberingStartsAt;
                    break;
            }

            // the name must be the one this generator makes for that tile (same digits, no number below the start)
            if (parsedRow < 0 || parsedColumn < 0 || this.GetTileFileName(parsedRow, parsedColumn, this.TotalRows.GetValueOrDefault(), this.TotalColumns.GetValueOrDefault()) != tileFileName) {
                // For example, "Tile_01_1.tif" matches the regex under non-fixed digits but
                // regenerates as "Tile_1_1.tif", so it is refused.
                return false;
            }

            // The out values are set only here. Every false return leaves both at -1.
            row = parsedRow;
            column = parsedColumn;
            return true;
        }
    }
}

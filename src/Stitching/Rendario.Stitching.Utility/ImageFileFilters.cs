/*
 * Holds file-dialog filter strings, each a description and a pattern separated by a pipe, with
 * semicolons joining several patterns in one entry.
 */
namespace Rendario.Stitching.Utility
{
    /// <summary>
    /// Constants representing file filter strings that can be 
    /// used by OpenFileOpen/Save dialogs
    /// </summary>
    public static class ImageFileFilters
    {
        /// <summary>
        /// Matches every file, so both composed filters below end with it as a fallback.
        /// </summary>
        public const string FileFilterAllFiles = "All files (*.*)|*.*";
        public const string FileFilterBmpFiles = "BMP - Windows Bitmap (*.bmp)|*.bmp";
        /// <summary>
        /// Both the jpg and jpeg extensions share this one entry.
        /// </summary>
        public const string FileFilterJpgFiles = "JPG - JPEG Format (*.jpg, *.jpeg)|*.jpg;*.jpeg";
        public const string FileFilterTifFiles = "TIF - Tag Image File Format (*.tif, *.tiff)|*.tif;*.tiff";
        public const string FileFilterImageFiles = "Supported Image Formats (*.bmp;*.jpg; *.jpeg;*.tif;*.tiff);|*.bmp;*.jpg;*.jpeg;*.tif;*.tiff";

        /// <summary>
        /// Concatenating constants keeps this a compile-time constant, and each extra pipe keeps
        /// descriptions and patterns alternating, giving four entries with BMP first.
        /// </summary>
        public const string DefaultFileSaveFilter = FileFilterBmpFiles
                                                    + "|"
                                                    + FileFilterJpgFiles
                                                    + "|"
                                                    + FileFilterTifFiles
                                                    + "|"
                                                    + FileFilterAllFiles;

        /// <summary>
        /// Joined the same way as the save filter, but led by the combined entry, so one choice
        /// shows every supported format before the single-format entries.
        /// </summary>
        public const string DefaultFileOpenFilter = FileFilterImageFiles
                                                    + "|"
                                                    + FileFilterBmpFiles
                                                    + "|"
                                                    + FileFilterJpgFiles
                                                    + "|"
                                                    + FileFilterTifFiles
                                                    + "|"
                                                    + FileFilterAllFiles;
    }
}

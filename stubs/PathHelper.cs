// Stand-in for PathHelper of the maker's Maps.Common.Utils library, which can't be had here.
using System;
using System.IO;

namespace Maps.Common.Utils
{
    public static class PathHelper
    {
        /// <summary>
        /// A new unique path in the temp folder ending in the given extension (with its dot, as Path.GetExtension gives it)
        /// </summary>
        public static string GetTempFileName(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }
    }
}

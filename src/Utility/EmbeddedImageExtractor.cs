/*
 * Loads images embedded as manifest resources in an assembly and writes them out as image files.
 * The files can go to a given folder, to new temporary files, or to a subfolder of the system temp
 * path. GetImage is the single reader: it joins the resource namespace and image name with a dot,
 * decodes the stream through a System.Drawing bitmap and wraps the result in a RawImage. Every
 * extract method calls it and then saves with ImageFileWriter. Only the temp-file and temp-folder
 * methods record their output paths in TempImageFileCache, which RemoveTempImageFiles later
 * deletes.
 */
using System.Collections.Generic;
using System.IO;
using Rendario.Imaging;
using Rendario.Imaging.IO;
using Maps.Common.Utils;

namespace Rendario.Stitching.Utility
{
    public class EmbeddedImageExtractor
    {
        private System.Reflection.Assembly ResourceAssembly { get; set; }
        private string ResourceNamespace { get; set; }

        /// <summary>
        /// Holds only files written by ExtractToTempFile and ExtractToTempFolder. Entries leave the
        /// list only when RemoveTempImageFiles deletes them.
        /// </summary>
        public List<string> TempImageFileCache { get; private set; }

        /// <summary>
        /// The default namespace is the assembly's simple name plus ".Resources". For example,
        /// assembly "Foo" and image "logo.png" look up "Foo.Resources.logo.png".
        /// </summary>
        public EmbeddedImageExtractor(System.Reflection.Assembly resourceAssembly)
            : this(resourceAssembly, resourceAssembly.GetName().Name + ".Resources")
        { }

        public EmbeddedImageExtractor(System.Reflection.Assembly resourceAssembly, string resourceNamespace)
        {
            this.ResourceAssembly = resourceAssembly;
            this.ResourceNamespace = resourceNamespace;

            this.TempImageFileCache = new List<string>();
        }

        public RawImage GetImage(string embeddedImageName)
        {
            string resourceFQName = ResourceNamespace + "." + embeddedImageName;
            // GetManifestResourceStream returns null when no resource has this exact name, and the
            // Bitmap constructor then throws.
            Stream imageStream = ResourceAssembly.GetManifestResourceStream(resourceFQName);
            RawImage outputImage = new RawImage(new System.Drawing.Bitmap(imageStream));
            imageStream.Close();
            return outputImage;
        }

        public string ExtractToFile(string outputFolder, string embeddedImageName)
        {
            RawImage image = GetImage(embeddedImageName);
            // The output file takes the embedded name unchanged, so a file of that name already in
            // the folder is deleted and replaced.
            string tempFile = Path.Combine(outputFolder, embeddedImageName);

            if (File.Exists(tempFile)) {
                File.Delete(tempFile);
            }

            ImageFileWriter.Save(tempFile, image);
            return tempFile;
        }

        /// <summary>
        /// Names are extracted in order. An exception on any name stops the loop, and files already
        /// written stay on disk.
        /// </summary>
        public string[] ExtractToFile(string outputFolder, params string[] embeddedImageNames)
        {
            List<string> extractedFiles = new List<string>();
            foreach (string imgName in embeddedImageNames) {
                extractedFiles.Add(ExtractToFile(outputFolder, imgName));
            }
            return extractedFiles.ToArray();
        }

        public string ExtractToTempFile(string embeddedImageName)
        {
            RawImage image = GetImage(embeddedImageName);
            // The temp name keeps the embedded name's extension, for example ".png" from
            // "logo.png".
            string tempFile = PathHelper.GetTempFileName(Path.GetExtension(embeddedImageName));

            ImageFileWriter.Save(tempFile, image);

            this.TempImageFileCache.Add(tempFile);
            return tempFile;
        }

        public string[] ExtractToTempFile(params string[] embeddedImageNames)
        {
            List<string> extractedFiles = new List<string>();
            foreach (string imgName in embeddedImageNames) {
                extractedFiles.Add(ExtractToTempFile(imgName));
            }
            return extractedFiles.ToArray();
        }

        public string ExtractToTempFolder(string tempSubFolder, params string[] embeddedImageNames)
        {
            // Each image lands in this folder under its embedded name and is cached for cleanup.
            // The folder itself is not recorded, and it is what the method returns rather than the
            // file paths.
            string tempFolder = Path.Combine(Path.GetTempPath(), tempSubFolder);
            if (!Directory.Exists(tempFolder)) {
                Directory.CreateDirectory(tempFolder);
            }

            foreach (string embeddedImg in embeddedImageNames) {
                string tempFile = ExtractToFile(tempFolder, embeddedImg);
                this.TempImageFileCache.Add(tempFile);
            }

            return tempFolder;
        }

        public bool RemoveTempImageFiles()
        {
            bool removalFailure = false;
            // Walks backwards so that RemoveAt(i) does not shift entries that are still to be
            // visited. A path that cannot be deleted stays cached and makes the result false. This
            // includes a file that no longer exists, because RemoveTempFile reports it as a
            // failure.
            for (int i = this.TempImageFileCache.Count - 1; i >= 0; i--) {
                if (RemoveTempFile(this.TempImageFileCache[i])) {
                    this.TempImageFileCache.RemoveAt(i);
                } else {
                    removalFailure = true;
                }
            }
            return !removalFailure;
        }

        /// <summary>
        /// Returns false both for a path that does not exist and for a delete that throws. Any
        /// exception from File.Delete is swallowed.
        /// </summary>
        public static bool RemoveTempFile(string tempImageName)
        {
            if (!File.Exists(tempImageName)) {
                return false;
            }

            try {
                File.Delete(tempImageName);
                return true;
            } catch (System.Exception) {
                return false;
            }
        }

        /// <summary>
        /// Tries every path even after a failure. It returns true only if all were deleted, and an
        /// empty array yields true.
        /// </summary>
        public static bool RemoveTempFile(string[] tempImageNames)
        {
            bool removalFailure = false;
            foreach (string tempFile in tempImageNames) {
                if(!RemoveTempFile(tempFile)) {
                    removalFailure = true;
                }
            }
            return !removalFailure;
        }
    }
}

/*
 * Describes one recently used file: its full path, file name without extension, extension without
 * the dot, and a category that defaults to the extension.
 */
using System.IO;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class MostRecentFile
    {
        public MostRecentFile(string fullFilePath): this (fullFilePath, null)
        {
        }

        public MostRecentFile(string fullFilePath, string category)
        {
            try
            {
                // Substring(1) drops the dot: "C:\a\run.nivsseq" gives "nivsseq". A path with no
                // extension yields an empty string, so Substring(1) throws and the catch stores an
                // empty extension.
                FileExtension = Path.GetExtension(fullFilePath).Substring(1);
            }
            catch
            {
                FileExtension = string.Empty;
            }

            FileName = Path.GetFileNameWithoutExtension(fullFilePath);
            FilePath = fullFilePath;
            // With no category given, the example above gets category "nivsseq", and a file
            // without an extension gets an empty category.
            Category = (string.IsNullOrEmpty(category) ? FileExtension : category);
        }

        public string FileName
        { get; set; }

        public string FileExtension
        { get; set; }

        public string FilePath
        { get; set; }

        public string Category
        { get; set; }
    }
}

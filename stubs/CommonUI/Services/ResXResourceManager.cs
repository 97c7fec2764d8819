// Stand-in for the host platform's string-table manager: reads .resx string tables from disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.VeriStand.CommonUI;

namespace NationalInstruments.VeriStand.ResXResourceManager
{
    /// <summary>A string table named by its base name (e.g. "Static_Common" or "Static_Common.de") in the ResX directory, or by a full path.</summary>
    public class ResXFileInfo
    {
        public ResXFileInfo(string baseName, bool flag)
        {
            BaseName = baseName;
        }

        internal string BaseName { get; }

        internal string FilePath
        {
            get { return BaseName.EndsWith(".resx") ? BaseName : UIUtilities.ResolveResXPath(BaseName, true); }
        }
    }

    public class ResXResourceManager : IDisposable
    {
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public ResXResourceManager(bool flag)
        {
        }

        /// <summary>The value of the key (a later table wins), or the key itself when absent.</summary>
        public string this[string key]
        {
            get
            {
                int index = entries.FindLastIndex(entry => entry.Key == key);
                return index < 0 ? key : entries[index].Value;
            }
        }

        /// <summary>The keys in file order, each once.</summary>
        public List<string> Keys(bool flag)
        {
            return entries.Select(entry => entry.Key).Distinct().ToList();
        }

        public void AddResXFile(ResXFileInfo file, bool flag)
        {
            AddResXFile(file.FilePath);
        }

        public void AddResXFile(string path)
        {
            XDocument document = XDocument.Load(path.Replace('\\', Path.DirectorySeparatorChar));
            foreach (XElement data in document.Root.Elements("data"))
            {
                entries.Add(new KeyValuePair<string, string>((string)data.Attribute("name"), (string)data.Element("value") ?? string.Empty));
            }
        }

        public void Dispose()
        {
            entries.Clear();
        }
    }

    public static class ResXResourceManagerUtility
    {
        /// <summary>The neutral culture plus every culture that a "Name.culture.resx" file in the directory names.</summary>
        public static List<CultureInfo> AvailableCulturesOnDisk(string directory)
        {
            var cultures = new List<CultureInfo> { CultureInfo.InvariantCulture };
            foreach (string file in Directory.GetFiles(directory, "*.resx"))
            {
                string name = Path.GetExtension(Path.GetFileNameWithoutExtension(file)).TrimStart('.');
                CultureInfo culture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name.Length > 0 && c.Name == name);
                if (culture != null && !cultures.Contains(culture))
                {
                    cultures.Add(culture);
                }
            }
            return cultures;
        }

        /// <summary>The neutral tables matching the pattern, each followed by its table in the culture when on disk.</summary>
        public static List<ResXFileInfo> GetResXFiles(string directory, string pattern, CultureInfo culture)
        {
            var files = new List<ResXFileInfo>();
            foreach (string file in Directory.GetFiles(directory, pattern).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                string suffix = Path.GetExtension(name).TrimStart('.');
                if (suffix.Length == 0 || (culture.Name.Length > 0 && suffix == culture.Name))
                {
                    files.Add(new ResXFileInfo(name, true));
                }
            }
            return files;
        }
    }
}

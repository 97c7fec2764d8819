// Stand-in for the host platform's channel data file access: one data plugin that reads channels from CSV files.
namespace NationalInstruments.CBSCommon.UsiDotNetApi
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class UsiFile
    {
        public static UsiDataPlugin[] GetDataPlugins()
        {
            return new[] { new UsiDataPlugin(new[] { "csv" }) };
        }

        /// <summary>
        /// The channels of a CSV file: the header row names them, each further non-empty line holds one value of
        /// each; the group is the file's name without extension.
        /// </summary>
        internal static ChannelObject[] ReadChannels(string path)
        {
            string[][] rows = File.ReadAllLines(path.Replace('\\', Path.DirectorySeparatorChar))
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(','))
                .ToArray();
            string group = Path.GetFileNameWithoutExtension(path);
            return rows[0].Select((name, column) => new ChannelObject
            {
                ChannelName = name.Trim(),
                ChannelGroupName = group,
                DataCount = rows.Skip(1).Count(row => row.Length > column && row[column].Trim().Length > 0),
                UnitString = string.Empty
            }).ToArray();
        }
    }

    public class UsiDataPlugin
    {
        internal UsiDataPlugin(IEnumerable<string> extensions)
        {
            Extensions = extensions;
        }

        public IEnumerable<string> Extensions { get; private set; }
    }

    public class ChannelObject
    {
        public string ChannelName { get; internal set; }

        public string ChannelGroupName { get; internal set; }

        public int DataCount { get; internal set; }

        public string UnitString { get; internal set; }
    }
}

// Stand-in for the host platform's options singleton, kept as Key=Value lines in the user's settings folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace NationalInstruments.VeriStand.CommonUI
{
    public class SPEOptions : INotifyPropertyChanged
    {
        private const int MaxRecentFiles = 10;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static SPEOptions Instance { get; } = new SPEOptions();

        public event PropertyChangedEventHandler PropertyChanged;

        private static string SettingsFile
        {
            get { return Path.Combine(UIUtilities.SettingsDirectory, "Options.ini"); }
        }

        public string GatewayIP { get { return Get("localhost"); } set { Set(value); } }
        public string MostRecentProjectOrSdfFile { get { return Get(string.Empty); } set { Set(value); } }
        public string MostRecentFolder { get { return Get(string.Empty); } set { Set(value); } }
        public string MostRecentSequenceTemplateFolder { get { return Get(string.Empty); } set { Set(value); } }
        public string MostRecentStimulusProfileTemplateFolder { get { return Get(string.Empty); } set { Set(value); } }
        public string MostRecentFiles { get { return Get(string.Empty); } set { Set(value); } }
        public string UUTName { get { return Get("UUT 1"); } set { Set(value); } }
        public Rect WindowBoundariesRect
        {
            get { return Rect.Parse(Get("Empty")); }
            set { Set(value.ToString(CultureInfo.InvariantCulture)); }
        }
        public bool ShowUUTDialog { get { return GetBool(false); } set { Set(value.ToString()); } }
        public bool BusyCursor { get { return GetBool(false); } set { Set(value.ToString()); } }
        public bool ShowAtmlResults { get { return GetBool(false); } set { Set(value.ToString()); } }
        public bool ShowCodeLineNumbers { get { return GetBool(true); } set { Set(value.ToString()); } }
        public bool ShowVariableLineNumbers { get { return GetBool(false); } set { Set(value.ToString()); } }
        public bool ShowReferenceLineNumbers { get { return GetBool(false); } set { Set(value.ToString()); } }
        public bool ShowWarningsAndMessages { get { return GetBool(true); } set { Set(value.ToString()); } }
        public bool ShowInternalProperties { get { return GetBool(false); } set { Set(value.ToString()); } }
        public bool ShowVSenseOnFocus { get { return GetBool(true); } set { Set(value.ToString()); } }
        public bool AutoPopulatingFolderAsynchronously { get { return GetBool(true); } set { Set(value.ToString()); } }
        public int AutoPopulatingFolderDeepness { get { return int.Parse(Get("-1")); } set { Set(value.ToString()); } }
        public int MagicNumberSubItemsInlineContextMenu { get { return int.Parse(Get("5")); } set { Set(value.ToString()); } }

        public void LoadAttributesFromINI()
        {
            if (!File.Exists(SettingsFile))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(SettingsFile))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    Set(line.Substring(split + 1), line.Substring(0, split));
                }
            }
        }

        public void SaveAttributesToINI()
        {
            // BusyCursor is a state of the moment, not an option, so it stays out of the file.
            File.WriteAllLines(SettingsFile, values.Where(pair => pair.Key != nameof(BusyCursor)).Select(pair => pair.Key + "=" + pair.Value));
        }

        /// <summary>Puts the file first in the comma-separated recent-file list.</summary>
        public void AddItemToMostRecentFileList(string file)
        {
            List<string> files = RecentFileList();
            files.Remove(file);
            files.Insert(0, file);
            MostRecentFiles = string.Join(",", files.Take(MaxRecentFiles));
        }

        public void RemoveItemFromMostRecentFileList(string file)
        {
            List<string> files = RecentFileList();
            files.Remove(file);
            MostRecentFiles = string.Join(",", files);
        }

        private List<string> RecentFileList()
        {
            return MostRecentFiles.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private bool GetBool(bool defaultValue, [CallerMemberName] string name = null)
        {
            return bool.Parse(Get(defaultValue.ToString(), name));
        }

        private string Get(string defaultValue, [CallerMemberName] string name = null)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : defaultValue;
        }

        private void Set(string value, [CallerMemberName] string name = null)
        {
            string old;
            if (values.TryGetValue(name, out old) && old == value)
            {
                return;
            }
            values[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

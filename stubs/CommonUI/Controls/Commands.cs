// Stand-in for the host platform's shared commands and file selection event data.
using System;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.CommonUI
{
    public static class GenericRoutedCommands
    {
        private static readonly RoutedUICommand saveAll = new RoutedUICommand("Save All", "SaveAll", typeof(GenericRoutedCommands));
        private static readonly RoutedUICommand expandAll = new RoutedUICommand("Expand All", "ExpandAll", typeof(GenericRoutedCommands));
        private static readonly RoutedUICommand collapseAll = new RoutedUICommand("Collapse All", "CollapseAll", typeof(GenericRoutedCommands));

        public static RoutedUICommand SaveAll { get { return saveAll; } }
        public static RoutedUICommand ExpandAll { get { return expandAll; } }
        public static RoutedUICommand CollapseAll { get { return collapseAll; } }
    }

    public class FileSelectionChangedEventArgs : EventArgs
    {
        public FileSelectionChangedEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}

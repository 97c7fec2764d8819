// Stand-in for the host platform's file selection event data.
using System;

namespace NationalInstruments.VeriStand.CommonUI
{
    public class FileSelectionChangedEventArgs : EventArgs
    {
        public FileSelectionChangedEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using NationalInstruments.CBSCommon.UsiDotNetApi;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using Utility = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Utilities;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.UsiDotNetApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Container for local variables. It can also import channels from USI data files as local
    /// declarations.
    /// </summary>
    internal class LocalVariablesViewModel : VariablesBaseViewModel
    {
        //------------------------------------------------------------------------
        /// <summary>
        /// LocalVariablesViewModel constructor.
        /// </summary>
        /// <param name="owningDocument">the document that this ViewModel's node belongs to</param>
        /// <param name="node">the Node being wrapped by the ViewModel</param>
        protected LocalVariablesViewModel(DocumentViewModel owningDocument, LocalVariables node)
            : base(owningDocument, node)
        {
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Creates the LocalVariablesViewModel for the node.
        /// </summary>
        /// <param name="node">the node</param>
        public static LocalVariablesViewModel CreateViewModel(DocumentViewModel owningDocument, LocalVariables node)
        {
            return new LocalVariablesViewModel(owningDocument, node);
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Builds the ContextMenu.
        /// </summary>
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            // Rebuilt on every call.
            RightClickContextMenu = CreateDefaultContextMenuWithDefaultCommandBindings();
            AddTopPartDefaultContextMenu(RightClickContextMenu, true);
            AddBaseNodePaletteContextMenu(RightClickContextMenu, true, ResXResourceManager[ResXKeys.ContextMenu_Insert], true, StimulusRoutedCommands.ItemPaletteInsertItemInvoked, null);
            if (this != null)
            {
                // Add Import from USI File
                MenuItem importFromFileItem = new MenuItem();
                importFromFileItem.Header = BaseNodeViewModel.GetString(ResXKeys.ContextMenu_ImportFromFile);
                importFromFileItem.Command = StimulusRoutedCommands.ImportLocalVariableDataFromFile;
                importFromFileItem.CommandBindings.Add(new System.Windows.Input.CommandBinding(StimulusRoutedCommands.ImportLocalVariableDataFromFile, ImportFromFileExecuted));
                importFromFileItem.Icon = UIUtilities.GetImageFromUri(UIUtilities.Uri_ContextMenu_ImportFromFile);
                RightClickContextMenu.Items.Add(importFromFileItem);
            }
            AddBottomPartDefaultContextMenu(RightClickContextMenu, true);
            return RightClickContextMenu;
        }

        /// <summary>
        /// Retrieves a valid unused name from the current sequence.
        /// </summary>
        /// <param name="name">The name that is to be adjusted so that it is valid and unused</param>
        /// <returns>A name that is valid and unused</returns>
        public string MakeUniqueImportedChannelName(string name)
        {
            // If we make a channel that is named with the same name as an existing channel, we receive an error.
            // We could enumerate the properties, and then check that all the channels have unique names, but that could be really slow
            // if the user has imported a lot of channels and has settled on a large naming approach


            name = Utility.ConvertToValidIdentifier(name);

            string preFix;

            // Only trailing digits count. For example, "Temp12" splits into prefix "Temp" and
            // number 12.
            Match match = Regex.Match(name, @"([0-9]+)$");
            long candidateNumber;
            if (match.Success)
            {
                // Found a suffix number, get a value and use +1 for checking
                preFix = name.Substring(0, match.Index);
                // If the digits overflow Int64, TryParse sets 0, so the first candidate tried is
                // the prefix followed by "1".
                Int64.TryParse(match.Value, out candidateNumber);
            }
            else
            {
                // No suffix used, need to keep track of the number and keep the base
                preFix = name;
                // A name with no digits starts at 1, so the first new candidate is the prefix
                // followed by "2". For example, "Temp" becomes "Temp2".
                candidateNumber = 1;
            }

            // Checks the name as given first; the number is only appended after a clash. For
            // example, "Temp12" becomes "Temp13", then "Temp14", and so on.
            AbstractDeclaration clashingDeclaration;
            // Assumes the root of the owned node is a RealTimeSequence; the cast throws otherwise.
            RealTimeSequence realTimeSequence = (RealTimeSequence)this.OwnedBaseNode.Root;
            do
            {
                // This will set clashingDeclaration to null if the name is available
                realTimeSequence.Variables.FindVariable(name, out clashingDeclaration);
                if(clashingDeclaration != null)
                {
                    candidateNumber = candidateNumber + 1;  // Increment before adding the number

                    // Append the next potential unused value
                    name = preFix + candidateNumber.ToString();
                }                
            } while (clashingDeclaration != null);
            return name;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Executed when ImportFromFile drop down is clicked to import data from a file
        /// </summary>
        private void ImportFromFileExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Lets the user pick a file and then channels from it, and adds one LocalDeclaration
            // for each selected channel.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            string File_FilterEnds = string.Empty;
            // For USI files, get the supported file extensions via the data plugins, and form a filter string for the file
            UsiDataPlugin[] dataPlugins = UsiFile.GetDataPlugins();
            foreach (UsiDataPlugin plugin in dataPlugins)
            {
                foreach (string extension in plugin.Extensions)
                {
                    // Builds a pattern such as "*.tdms;*.csv;" with a trailing semicolon. With no
                    // plugins the pattern is empty.
                    File_FilterEnds = File_FilterEnds + "*." + extension + ";";
                }
            }
            openFileDialog.DefaultExt = File_FilterEnds;
            openFileDialog.Filter =
                string.Format(CultureInfo.InvariantCulture, @"{0} ({1})|{1}", @"USI Data Plugin Supported Files", File_FilterEnds);
            // Show a dialog for select a valid file
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                // Create a new Object browser
                Mouse.OverrideCursor = Cursors.Wait;
                // The wait cursor stays on while setting UsiFileName loads the file.
                using (UsiImportFileDialogWindow dlg = new UsiImportFileDialogWindow())
                    // Show the dialog & setup the result
                {
                    dlg.Owner = Application.Current.MainWindow;

                    // construct the usi file table
                    dlg.UsiFileName = openFileDialog.FileName;


                    // Cleared before the dialog opens. If an exception is thrown before this line,
                    // the cursor is not reset.
                    Mouse.OverrideCursor = null;

                    // An invalid file skips the dialog, so DialogResult stays unset and nothing is
                    // imported.
                    if (!dlg.IsInvalidFile)
                    {
                        dlg.ShowDialog();
                    }
                    // If the user made a selection and clicked Ok
                    result = dlg.DialogResult;
                    if (result == true)
                    {
                        ChannelDataReplayObject selectedFileObject = dlg.Result;

                        foreach (ChannelObject channelObject in selectedFileObject.Channels)
                        {
                            // Uniqueness is checked against variables already inserted, so
                            // channels imported together with the same name get distinct names.
                            string nameToMake = MakeUniqueImportedChannelName(channelObject.ChannelName);

                            // Make an ImportedDoubleValueArray
                            ImportedDoubleValueArray newImportedDoubleValueArray;

                            // A subset selection uses the chosen length; otherwise the channel's
                            // full data count is used. The offset is applied in both cases.
                            if (selectedFileObject.IsSubsetLengthSelected)
                            {
                                newImportedDoubleValueArray = new ImportedDoubleValueArray(
                                    selectedFileObject.FilePath,
                                    channelObject.ChannelGroupName,
                                    channelObject.ChannelName,
                                    selectedFileObject.Length,
                                    selectedFileObject.Offset);
                            }
                            else
                            {
                                newImportedDoubleValueArray = new ImportedDoubleValueArray(
                                    selectedFileObject.FilePath,
                                    channelObject.ChannelGroupName,
                                    channelObject.ChannelName,
                                    channelObject.DataCount,
                                    selectedFileObject.Offset);
                            }

                            // Offset is overwritten here with the linear scale value, replacing
                            // the offset passed to the constructor.
                            newImportedDoubleValueArray.Offset = selectedFileObject.LinearScale;
                            newImportedDoubleValueArray.Scale = selectedFileObject.MultiplicativeScale;
                            newImportedDoubleValueArray.Units = channelObject.UnitString;

                            // Make a new LocalDeclaration node with the ImportedDoubleValueArray
                            LocalDeclaration newLocalDeclaration = new LocalDeclaration(nameToMake, newImportedDoubleValueArray);

                            // Add the node to the document
                            this.InsertNode((BaseNode)newLocalDeclaration.Clone(), DropEffects.Copy);
                        }
                    }
                }
            }
        }        
    }
}

/*
 * Saves and restores the quick access toolbar of the stimulus editor's ribbon as an XML list of
 * QatData records in a file under the layouts directory. The static constructor sets the file path
 * and builds a default five-button layout. LoadQatItems reads the file and falls back to the
 * defaults when the file is absent, unreadable or empty. It then turns each record into a
 * RibbonButton whose command GetCommand resolves by reflection from the stored type and property
 * names. SaveQatItems does the reverse, so the element type it records must match the names
 * LoadQatItems switches on.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using NationalInstruments.VeriStand.CommonUI;
using StimulusEditor = NationalInstruments.VeriStand.StimulusEditor;
using NationalInstruments.VeriStand.Internal;

// Static class to handle get/load access to the QAT

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public static class QuickAccessToolbar
    {
        private static string qatFileName;
        /// <summary>
        /// Shared default layout; LoadQatItems may hand this same list to its loop, which only
        /// reads it.
        /// </summary>
        private static List<QatData> defaultQatItems;

        static QuickAccessToolbar()
        {
            // The file holds XML written by SaveQatItems, whatever its extension.
            qatFileName = UIUtilities.StimulusProfileEditorUI_LayoutsDirectory + "NIVeriStand_SPE_QuickAccessToolbar.bin";
            defaultQatItems = new List<QatData>();
            PopulateDefaultQatItems();
        }

        // Our 'default' quickaccesstoolbar layout.. Also kind of acts as a place to populate any new/added commands/icons.
        private static void PopulateDefaultQatItems()
        {
            // This guard stops repeated calls from appending the five defaults a second time.
            if (defaultQatItems.Count == 0)
            {
                QatData qatData = new QatData();
                qatData.Command = "NewSequence";
                // Each type string must match a case in GetCommand, or the button gets a null
                // command.
                qatData.Type = "NationalInstruments.VeriStand.StimulusEditor.StimulusRoutedCommands";
                qatData.SmallImageSourcePath = UIUtilities.Uri_Ribbon_NewSequence.ToString();
                // This must equal a case label in LoadQatItems; records with other values are
                // skipped there.
                qatData.ElementType = "RibbonButton";
                defaultQatItems.Add(qatData);
                qatData = new QatData();
                qatData.Command = "Open";
                qatData.Type = "System.Windows.Input.ApplicationCommands";
                qatData.SmallImageSourcePath = UIUtilities.Uri_Ribbon_Open.ToString();
                qatData.ElementType = "RibbonButton";
                defaultQatItems.Add(qatData);
                qatData = new QatData();
                qatData.Command = "Save";
                qatData.Type = "System.Windows.Input.ApplicationCommands";
                qatData.SmallImageSourcePath = UIUtilities.Uri_Ribbon_Save.ToString();
                qatData.ElementType = "RibbonButton";
                defaultQatItems.Add(qatData);
                qatData = new QatData();
                qatData.Command = "SaveAll";
                qatData.Type = "NationalInstruments.VeriStand.StimulusEditor.StimulusRoutedCommands";
                qatData.SmallImageSourcePath = UIUtilities.Uri_Ribbon_SaveAll.ToString();
                qatData.ElementType = "RibbonButton";
                defaultQatItems.Add(qatData);
                qatData = new QatData();
                qatData.Command = "Help";
                qatData.Type = "System.Windows.Input.ApplicationCommands";
                qatData.SmallImageSourcePath = UIUtilities.Uri_Ribbon_Help.ToString();
                qatData.ElementType = "RibbonButton";
                defaultQatItems.Add(qatData);
            }
        }


        // Load the specified QAT layout.
        // If not layout file is present, load our default layout
        // On exception while building the items, print the exception information
        public static void LoadQatItems(RibbonQuickAccessToolBar qat, System.Windows.Controls.Ribbon.Ribbon ribbon)
        {
            // Stays null when no file exists, so both "no file" and "bad file" reach the default
            // check below.
            List<QatData> QatDataList = null;
            // A truncated or malformed file leaves the list null, so the default layout is
            // loaded instead.
            if (File.Exists(qatFileName))
            {
                try
                {
                    XmlReaderSettings qatXmlReaderSettings = new XmlReaderSettings();
                    using (XmlReader qatXmlReader = XmlReader.Create(qatFileName, qatXmlReaderSettings))
                    {    
                        // Deserialize from the serialized xml file
                        XmlSerializer serializer = new XmlSerializer(typeof(List<QatData>));
                        QatDataList = (List<QatData>)serializer.Deserialize(qatXmlReader);
                    }
                }
                catch (InvalidOperationException)
                {
                    // XmlSerializer reports malformed content as InvalidOperationException; other
                    // exceptions, such as failures opening the file, are not caught here and reach
                    // the caller.
                    QatDataList = null;
                }
            }

            // No QAT layout file or empty layout.. Load default layout
            if(QatDataList == null || QatDataList.Count == 0)
            {
                // A saved but empty list also falls back, so an empty toolbar is not kept from one
                // load to the next.
                QatDataList = defaultQatItems;
            }

            try
            {
                foreach (QatData qatItem in QatDataList)
                {
                    // Only "RibbonButton" records produce a control; records with any other
                    // element type are ignored without a message.
                    switch (qatItem.ElementType)
                    {
                        case "RibbonButton":
                            RibbonButton addRibbonButton = new RibbonButton();
                            addRibbonButton.SmallImageSource = new BitmapImage(new Uri(qatItem.SmallImageSourcePath));
                            // GetCommand returns null for an unknown type or property name, which
                            // leaves the button without a command.
                            addRibbonButton.Command = GetCommand(qatItem.Type, qatItem.Command);
                            // The resource key is the command name plus "ToolTip", so "Save"
                            // becomes "SaveToolTip"; a missing key leaves the tooltip null.
                            string tooltipCommandString = qatItem.Command + "ToolTip";
                            addRibbonButton.ToolTip = Properties.Resources.ResourceManager.GetString(tooltipCommandString);
                            qat.Items.Add(addRibbonButton);
                            break;
                    }
                }
                
            }
            catch(Exception e)
            {
                // An exception from any item, such as an image path that is not a valid URI, ends
                // the loop; buttons already added stay on the toolbar.
                Debugging.Print2Screen(e.ToString());
            }
        }

        // For the current QAT ('qat' parameter), save the contents to file
        public static void SaveQatItems(RibbonQuickAccessToolBar qat, System.Windows.Controls.Ribbon.Ribbon ribbon)
        {
            // Starts empty, so a toolbar with no qualifying buttons still overwrites the file,
            // this time with an empty list.
            List<QatData> QatDataList = new List<QatData>();
            if (qat.HasItems)
            {
                foreach (FrameworkElement QatItem in qat.Items)
                {
                    if (QatItem is RibbonButton)
                    {
                        RibbonButton rb = QatItem as RibbonButton;
                        // Only buttons whose QuickAccessToolBarId is a named RoutedCommand are
                        // saved, because that name is what GetCommand later looks up as a
                        // property.
                        if (rb.QuickAccessToolBarId is RoutedCommand && !String.IsNullOrEmpty((rb.QuickAccessToolBarId as RoutedCommand).Name))
                        {
                            string smallimage = rb.SmallImageSource.ToString().Split(new string[] { "///" }, StringSplitOptions.None)[1];
                            // GetType().Name yields "RibbonButton", which matches the case label
                            // in LoadQatItems.
                            QatData qatData = new QatData(rb.QuickAccessToolBarId as RoutedCommand, smallimage, QatItem.GetType().Name);
                            QatDataList.Add(qatData);

                        }
                        else
                        {
                            Debugging.Print2Screen("Save RibbonButton unsupported item: " + QatItem.ToString());
                        }
                    }
                }
            }
            // Serialize current QAT to file.
            XmlSerializer qatSerializer = new XmlSerializer(typeof(List<QatData>));
            XmlWriterSettings qatXmlWriterSettings = new XmlWriterSettings();
            qatXmlWriterSettings.Indent = true;
            // XmlWriter.Create replaces any existing file at this path.
            using (XmlWriter qatXmlWriter = XmlWriter.Create(qatFileName, qatXmlWriterSettings))
            {
                qatSerializer.Serialize(qatXmlWriter, QatDataList);
            }
        }

        // For types NationalInstruments.VeriStand.StimulusEditor.StimulusRoutedCommands and
        // NationalInstruments.VeriStand.CommonUI.GenericRoutedCommands we have to use reflection to get the 
        // corresponding command.
        private static ICommand GetCommand(string type, string command)
        {
            // Stays null when the type string matches no case or the named property is not found.
            ICommand retCommand = null;
            switch(type)
            {
                case "NationalInstruments.VeriStand.StimulusEditor.StimulusRoutedCommands":
                    // GetProperty finds a public property by its exact name; GetValue with a null
                    // target reads it as a static property.
                    PropertyInfo prop = typeof(StimulusRoutedCommands).GetProperty(command);
                    if(prop != null)
                    {
                        retCommand = (RoutedUICommand)prop.GetValue(null, null);
                    }
                    break;
                case "NationalInstruments.VeriStand.CommonUI.GenericRoutedCommands":
                    prop = typeof(GenericRoutedCommands).GetProperty(command);
                    if (prop != null)
                    {
                        retCommand = (RoutedUICommand)prop.GetValue(null, null);
                    }
                    break;
                case "System.Windows.Input.ApplicationCommands":
                    prop = typeof(ApplicationCommands).GetProperty(command);
                    if (prop != null)
                    {
                        retCommand = (RoutedUICommand)prop.GetValue(null, null);
                    }
                    break;
            }
            return retCommand;
        }
    }
}

/*
 * Stores a command reference and its display details as plain string properties with a
 * parameterless constructor, so an entry can be kept without holding the RoutedCommand itself.
 */
using System;
using System.Windows.Controls.Ribbon;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows;
using System.Windows.Markup;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class QatData
    {
        public string Command { get; set; }

        public string Type { get; set; }

        public string SmallImageSourcePath { get; set; }

        public string ElementType { get; set; }

        /// <summary>
        /// Keeps only the command's Name and its owner type's full name from Type.ToString. command
        /// must not be null.
        /// </summary>
        public QatData(RoutedCommand command, string smallImageSourcePath, string elementType)
        {
            Command = command.Name;
            Type = command.OwnerType.ToString();
            SmallImageSourcePath = smallImageSourcePath;
            ElementType = elementType;
        }

        public QatData() {}
    }
}

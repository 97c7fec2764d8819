/*
 * Holds the display metadata of one editor property: name, group, tooltip, priority, description
 * and an identifier. Name, Group and Priority raise PropertyChanged when set. ToolTip, Description
 * and Uid are plain properties that raise nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Dynamic;
using System.Xml.Serialization;
using System.Resources;
using NationalInstruments.VeriStand.ResXResourceManager;
using NationalInstruments.VeriStand.CommonUI;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    [Serializable]
    public class PropertyDescription : IContextHelpData, INotifyPropertyChanged
    {
        private int priority;
        private string name;
        private string group;

        /// <summary>
        /// Leaves every value at its default: null strings and a priority of 0.
        /// </summary>
        public PropertyDescription()
        {
        }

        /// <summary>
        /// Assigns through the property setters, so PropertyChanged is raised for Name, Group and
        /// Priority, although no handler can be attached yet.
        /// </summary>
        public PropertyDescription(string name, string group, string toolTip, int priority, string description, string uid)
        {
            Name = name;
            Group = group;
            ToolTip = toolTip;
            Priority = priority;
            Description = description;
            Uid = uid;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Group
        {
            get
            {
                return this.group;
            }
            set
            {
                this.group = value;
                NotifyPropertyChanged("Group");
            }
        }

        public string ToolTip { get; set; }

        public int Priority
        {
            get
            {
                return this.priority;
            }
            set
            {
                this.priority = value;
                NotifyPropertyChanged("Priority");
            }
        }

        public string Description { get; set; }

        public string Uid { get; set; }

        /// <summary>
        /// Public, so other code can raise a change for any property name. Does nothing when no
        /// handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}

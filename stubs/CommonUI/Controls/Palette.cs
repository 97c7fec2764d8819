// Stand-in for the host platform's palette model (folders and items that hold node prototypes, saved as .nivspal XML).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.CommonUI
{
    public abstract class AbstractPaletteBase : INotifyPropertyChanged, IContextHelpData
    {
        private string displayName;
        private Uri glyph;
        private object item;

        public event PropertyChangedEventHandler PropertyChanged;

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; Notify("DisplayName"); }
        }

        public string Description { get; set; }

        public virtual string Uid
        {
            get { return null; }
        }

        public Uri Glyph
        {
            get { return glyph; }
            set { glyph = value; Notify("Glyph"); }
        }

        public object Item
        {
            get { return item; }
            set { item = value; Notify("Item"); }
        }

        public PaletteFolder Parent { get; internal set; }

        public void Remove()
        {
            if (Parent != null)
            {
                Parent.children.Remove(this);
                Parent = null;
            }
        }

        protected void Notify(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class PaletteItem : AbstractPaletteBase
    {
        private bool isValid = true;

        public PaletteItem(string name, string description, object item, Uri glyph)
        {
            DisplayName = name;
            Description = description;
            Item = item;
            Glyph = glyph;
        }

        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; Notify("IsValid"); }
        }
    }

    public class PaletteFolder : AbstractPaletteBase
    {
        internal readonly ObservableCollection<AbstractPaletteBase> children = new ObservableCollection<AbstractPaletteBase>();
        private bool runBusyAnimation;

        public ObservableCollection<AbstractPaletteBase> Children
        {
            get { return children; }
        }

        public bool RunBusyAnimation
        {
            get { return runBusyAnimation; }
            set { runBusyAnimation = value; Notify("RunBusyAnimation"); }
        }

        public PaletteFolder AddFolder(string displayName, string description)
        {
            return AddFolder(displayName, description, null);
        }

        public PaletteFolder AddFolder(string displayName, string description, object item)
        {
            PaletteFolder folder = new PaletteFolder { DisplayName = displayName, Description = description, Item = item };
            Append(folder);
            return folder;
        }

        public AbstractPaletteBase AddItem(string name, string description, object item, Uri glyph)
        {
            return AddItem(new PaletteItem(name, description, item, glyph));
        }

        public AbstractPaletteBase AddItem(AbstractPaletteBase item)
        {
            Append(item);
            return item;
        }

        public void Append(AbstractPaletteBase item)
        {
            item.Remove();
            item.Parent = this;
            children.Add(item);
        }

        public void Clear()
        {
            foreach (AbstractPaletteBase child in children.ToArray())
            {
                child.Remove();
            }
        }

        // A path of display names, one folder level each (empty parts skipped); throws when a part is missing.
        public AbstractPaletteBase GetChildItem(params string[] path)
        {
            AbstractPaletteBase current = this;
            foreach (string part in path.Where(part => !string.IsNullOrEmpty(part)))
            {
                current = ((PaletteFolder)current).children.First(child => child.DisplayName == part);
            }
            return current;
        }
    }

    // The file is <Palette> holding <Folder Name Description> and <Item Name Description> elements; an item holds one
    // <Node Type> element: the prototype's type name, its settable simple properties as attributes, and its properties
    // whose values are of an allowed type as child elements named after the property (each with its own Type).
    public class PaletteRoot : PaletteFolder
    {
        public Type[] AllowedPaletteTypes { get; set; }

        public IList<AbstractPaletteBase> Load(string path)
        {
            XElement palette = XDocument.Load(path.Replace('\\', Path.DirectorySeparatorChar)).Root;
            List<AbstractPaletteBase> loaded = palette.Elements().Select(ReadEntry).ToList();
            Clear();
            foreach (AbstractPaletteBase entry in loaded)
            {
                Append(entry);
            }
            return loaded;
        }

        public void Save(string path)
        {
            new XElement("Palette", Children.Select(WriteEntry)).Save(path.Replace('\\', Path.DirectorySeparatorChar));
        }

        private AbstractPaletteBase ReadEntry(XElement element)
        {
            string name = (string)element.Attribute("Name");
            string description = (string)element.Attribute("Description");
            if (element.Name == "Folder")
            {
                PaletteFolder folder = new PaletteFolder { DisplayName = name, Description = description };
                foreach (XElement child in element.Elements())
                {
                    folder.Append(ReadEntry(child));
                }
                return folder;
            }
            return new PaletteItem(name, description, ReadObject(element.Element("Node")), null);
        }

        private object ReadObject(XElement element)
        {
            string typeName = (string)element.Attribute("Type");
            Type type = AllowedPaletteTypes.First(allowed => allowed.Name == typeName);
            object value = Activator.CreateInstance(type);
            foreach (XAttribute attribute in element.Attributes().Where(a => a.Name != "Type"))
            {
                PropertyInfo property = type.GetProperty(attribute.Name.LocalName);
                property.SetValue(value, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(attribute.Value));
            }
            foreach (XElement child in element.Elements())
            {
                type.GetProperty(child.Name.LocalName).SetValue(value, ReadObject(child));
            }
            return value;
        }

        private XElement WriteEntry(AbstractPaletteBase entry)
        {
            PaletteFolder folder = entry as PaletteFolder;
            XElement element = new XElement(folder != null ? "Folder" : "Item",
                new XAttribute("Name", entry.DisplayName ?? string.Empty),
                new XAttribute("Description", entry.Description ?? string.Empty));
            element.Add(folder != null ? (object)folder.Children.Select(WriteEntry) : WriteObject("Node", entry.Item));
            return element;
        }

        private XElement WriteObject(string elementName, object value)
        {
            XElement element = new XElement(elementName, new XAttribute("Type", value.GetType().Name));
            foreach (PropertyInfo property in value.GetType().GetProperties().Where(p => p.GetSetMethod() != null && p.GetGetMethod() != null && p.GetIndexParameters().Length == 0))
            {
                object propertyValue = property.GetValue(value);
                Type propertyType = property.PropertyType;
                if (propertyValue != null && AllowedPaletteTypes.Contains(propertyValue.GetType()))
                {
                    element.Add(WriteObject(property.Name, propertyValue));
                }
                else if (propertyValue != null && (propertyType.IsPrimitive || propertyType.IsEnum || propertyType == typeof(string)))
                {
                    element.Add(new XAttribute(property.Name, TypeDescriptor.GetConverter(propertyType).ConvertToInvariantString(propertyValue)));
                }
            }
            return element;
        }
    }

    public class AbstractPaletteBaseMenuItem : MenuItem
    {
        public AbstractPaletteBaseMenuItem(AbstractPaletteBase paletteItem)
        {
            PaletteItem = paletteItem;
            Header = paletteItem.DisplayName;
        }

        public AbstractPaletteBase PaletteItem { get; private set; }

        public object ContainedPaletteItemBaseNodeType
        {
            get { return PaletteItem.Item; }
        }
    }
}

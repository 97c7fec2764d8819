// Stand-in for the host platform's document file format: one plain XML reader/writer for node trees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NationalInstruments.VeriStand.Data;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    // Element = node type name, attributes = the node's settable simple properties, nested elements = children.
    internal static class NodeXml
    {
        private static readonly Dictionary<string, Type> NodeTypes = typeof(BaseNode).Assembly.GetTypes()
            .Where(t => typeof(BaseNode).IsAssignableFrom(t) && !t.IsAbstract)
            .ToDictionary(t => t.Name);

        // A node made by its parameterless constructor, without the fixed children that constructor adds.
        internal static BaseNode Create(Type type)
        {
            BaseNode node = (BaseNode)Activator.CreateInstance(type, true);
            node.ClearChildren();
            return node;
        }

        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p =>
                p.GetSetMethod() != null && p.GetGetMethod() != null && p.GetIndexParameters().Length == 0 &&
                (p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive || p.PropertyType.IsEnum ||
                 typeof(DataResource).IsAssignableFrom(p.PropertyType)));
        }

        internal static void CopyProperties(BaseNode from, BaseNode to)
        {
            foreach (PropertyInfo p in Properties(from.GetType()))
            {
                object value = p.GetValue(from);
                p.SetValue(to, value is DataResource resource ? resource.Clone() : value);
            }
        }

        internal static XElement Write(BaseNode node)
        {
            XElement element = new XElement(node.GetType().Name);
            foreach (PropertyInfo p in Properties(node.GetType()))
            {
                object value = p.GetValue(node);
                if (value != null)
                {
                    element.SetAttributeValue(p.Name, value is DataResource resource ? resource.Format() : Convert.ToString(value, CultureInfo.InvariantCulture));
                }
            }
            element.Add(node.Children.Select(Write));
            return element;
        }

        internal static BaseNode Read(XElement element) => Fill(Create(NodeTypes[element.Name.LocalName]), element);

        // Replaces a node's properties and children with those the element holds.
        internal static BaseNode Fill(BaseNode node, XElement element)
        {
            if (element.Name.LocalName != node.GetType().Name)
            {
                throw new InvalidDataException("The file does not hold a " + node.GetType().Name + ".");
            }
            node.ClearChildren();
            foreach (PropertyInfo p in Properties(node.GetType()))
            {
                string text = (string)element.Attribute(p.Name);
                if (text != null)
                {
                    p.SetValue(node, typeof(DataResource).IsAssignableFrom(p.PropertyType) ? DataResource.Parse(text)
                        : p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, text)
                        : Convert.ChangeType(text, p.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in element.Elements())
            {
                node.AppendChild(Read(child));
            }
            return node;
        }

        internal static string LocalPath(string path) => path.Replace('\\', Path.DirectorySeparatorChar);

        internal static void Save(BaseNode node, string path) => Write(node).Save(LocalPath(path));

        internal static BaseNode Load(BaseNode node, string path) => Fill(node, XElement.Load(LocalPath(path)));
    }
}

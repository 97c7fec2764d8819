// Stand-in for the host platform's attributes that tell the property grid how to show a node's properties.
using System;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    // Shows the property in the grid under a described identifier; DottedProperty names a member of the value to show instead.
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PropertyUIDisplayAttribute : Attribute
    {
        public PropertyUIDisplayAttribute(string identifier, string dottedProperty = null)
        {
            Identifier = identifier;
            DottedProperty = dottedProperty;
        }

        public string Identifier { get; }

        public string DottedProperty { get; }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class PathStringAttribute : Attribute
    {
        public PathStringAttribute(string dotFileExtension, string fileTypeName, bool isSaveDialogRequested = false)
        {
            DotFileExtension = dotFileExtension;
            FileTypeName = fileTypeName;
            IsSaveDialogRequested = isSaveDialogRequested;
        }

        public string DotFileExtension { get; }

        public string FileTypeName { get; }

        public bool IsSaveDialogRequested { get; }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DirectoryPathAttribute : Attribute
    {
        public DirectoryPathAttribute(string description)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class MultilineStringAttribute : Attribute
    {
    }

    // A change of this property changes which other properties the grid shows.
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class OPVValueChange : Attribute
    {
    }

    // Marks a property the grid shows only when internal properties are asked for.
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class IsInternal : Attribute
    {
        public IsInternal(bool value = true)
        {
            Value = value;
        }

        public bool Value { get; }
    }
}

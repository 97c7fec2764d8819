// Stand-in for the host platform's system storage: the node tree of a system definition or project file.
//
// File form (plain XML; system definition .nivssdf and project files alike): each element is a node. Its element
// name is the node's type, its Name attribute the node's name (the element name when absent), its other attributes
// the node's properties (a property's name without its spaces: "Scale Path" is ScalePath), its nested elements the
// node's children. A node path is the names below the root joined with '/'. Types that mean something:
//   Channel: Units, RowDim, ColDim (default 1), BitFields (bit 0 set = referenceable; default 1), ScalePath;
//   Alias: Reference (node path of its channel); Scale: ScaleUnit; _WKS.Hidden="True" hides a node;
//   Targets > Target > SimulationModels > Models > Model > Parameters > Parameter (Expression).
//   A project file's nodes carry Guid (their type id); the system definition file node has Path (relative to the
//   project's folder or absolute), the workspace node HiddenChannels (node paths separated by ';').
// Example:
//   <SystemDefinition>
//     <Targets>
//       <Target Name="Controller">
//         <Channel Name="Speed" Units="rpm" Description="Engine speed"/>
//         <Channel Name="Spectrum" RowDim="1" ColDim="64" ScalePath="Scales/Power"/>
//         <Alias Name="EngineSpeed" Reference="Targets/Controller/Speed"/>
//         <SimulationModels><Models><Model Name="Engine"><Parameters>
//           <Parameter Name="Gain" Expression="Gain"/>
//         </Parameters></Model></Models></SimulationModels>
//       </Target>
//     </Targets>
//     <Scales><Scale Name="Power" ScaleUnit="dB"/></Scales>
//   </SystemDefinition>
namespace NationalInstruments.VeriStand.SystemStorage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using NationalInstruments.VeriStand.SystemDefinitionAPI;

    public enum TraversalMode
    {
        DirectDescendants
    }

    /// <summary>Node types, named as the file's elements.</summary>
    public enum NodeType
    {
        Channel
    }

    public enum DependentFilePropertyType
    {
        Absolute,
        Relative
    }

    public class BaseNodeType
    {
        private const string HiddenFlag = "_WKS.Hidden";
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        internal readonly List<BaseNodeType> Children = new List<BaseNodeType>();

        public string Name { get; private set; }

        public string Description => Get("Description", string.Empty);

        public string NodePath => Parent == null ? string.Empty : Parent.Parent == null ? Name : Parent.NodePath + "/" + Name;

        internal string Type { get; private set; }

        internal BaseNodeType Parent { get; private set; }

        internal bool IsHidden => string.Equals(Get(HiddenFlag, string.Empty), bool.TrueString, StringComparison.OrdinalIgnoreCase);

        internal static BaseNodeType Load(string path)
        {
            return Read(XElement.Load(path.Replace('\\', Path.DirectorySeparatorChar)), null);
        }

        private static BaseNodeType Read(XElement element, BaseNodeType parent)
        {
            string type = element.Name.LocalName;
            BaseNodeType node = type == "Channel" ? new ChannelType() : type == "Alias" ? new AliasType() : new BaseNodeType();
            node.Type = type;
            node.Parent = parent;
            foreach (XAttribute attribute in element.Attributes())
            {
                node.properties[attribute.Name.LocalName] = attribute.Value;
            }
            node.Name = node.Get("Name", type);
            node.Children.AddRange(element.Elements().Select(child => Read(child, node)));
            return node;
        }

        internal string Get(string property, string absent)
        {
            string value;
            return properties.TryGetValue(property.Replace(" ", string.Empty), out value) ? value : absent;
        }

        /// <summary>The node at a node path from the root of this node's tree, or null.</summary>
        internal BaseNodeType Find(string nodePath)
        {
            BaseNodeType node = this;
            while (node.Parent != null)
            {
                node = node.Parent;
            }
            foreach (string name in StringArrayToNodePathUtils.NodePathToStringArray(nodePath))
            {
                node = node?.Children.FirstOrDefault(child => child.Name == name);
            }
            return node;
        }

        private IEnumerable<BaseNodeType> SelfAndDescendants()
        {
            return new[] { this }.Concat(Children.SelectMany(child => child.SelfAndDescendants()));
        }

        public BaseNodeType[] GetNodeChildren(bool includeHidden, TraversalMode mode)
        {
            return Children.Where(child => includeHidden || !child.IsHidden).ToArray();
        }

        public BaseNodeType[] FindNodeMatchGUID(string guid, bool firstOnly)
        {
            IEnumerable<BaseNodeType> found = SelfAndDescendants().Where(node => string.Equals(node.Get("Guid", null), guid, StringComparison.OrdinalIgnoreCase));
            return (firstOnly ? found.Take(1) : found).ToArray();
        }

        public bool GetDependentNodeValue(string property, out BaseNodeType node)
        {
            string path = Get(property, null);
            node = path == null ? null : Find(path);
            return node != null;
        }

        public void GetDependentFileValue(string property, out string path, out DependentFilePropertyType type, out string fileName, out bool launch, out string launcher, out string arguments, out string output)
        {
            path = Get(property, string.Empty).Replace('\\', Path.DirectorySeparatorChar);
            type = Path.IsPathRooted(path) ? DependentFilePropertyType.Absolute : DependentFilePropertyType.Relative;
            fileName = Path.GetFileName(path);
            launch = false;
            launcher = arguments = output = string.Empty;
        }

        public bool GetStringProperty(string property, out string value)
        {
            value = Get(property, null);
            return value != null;
        }

        public bool GetStringArrayProperty(string property, out string[] value)
        {
            string text = Get(property, null);
            value = text?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return text != null;
        }

        public void SetBooleanProperty(string property, bool value)
        {
            properties[property.Replace(" ", string.Empty)] = value.ToString();
        }
    }

    public class ChannelType : BaseNodeType
    {
        public uint BitFields => uint.Parse(Get("BitFields", "1"), CultureInfo.InvariantCulture);

        public int RowDim => int.Parse(Get("RowDim", "1"), CultureInfo.InvariantCulture);

        public int ColDim => int.Parse(Get("ColDim", "1"), CultureInfo.InvariantCulture);

        public string Units => Get("Units", string.Empty);
    }

    public class AliasType : BaseNodeType
    {
        public BaseNodeType ResolveAliasReference => Find(Get("Reference", string.Empty));
    }

    /// <summary>A loaded project or system definition file.</summary>
    public class DocumentType : IDisposable
    {
        public BaseNodeType Item { get; private set; }

        public void LoadSystemStorageFile(string path, string schemaUri, out string message)
        {
            Item = BaseNodeType.Load(path);
            message = string.Empty;
        }

        public void Dispose()
        {
            Item = null;
        }
    }

    public static class Utilities
    {
        public static string PathTypePairToAbsolutePath(string path, DependentFilePropertyType type, string baseDirectory)
        {
            return type == DependentFilePropertyType.Relative ? Path.GetFullPath(Path.Combine(baseDirectory, path)) : path;
        }
    }

    public interface ITraverseNodeFilter
    {
        bool CheckWithFilter(BaseNodeType node);
    }

    public class TravNdVisibleNodes : ITraverseNodeFilter
    {
        public bool CheckWithFilter(BaseNodeType node) => !node.IsHidden;
    }

    public class TravNdMatchNodeTypeFilter : ITraverseNodeFilter
    {
        private readonly NodeType type;

        public TravNdMatchNodeTypeFilter(NodeType type)
        {
            this.type = type;
        }

        public bool CheckWithFilter(BaseNodeType node) => node.Type == type.ToString();
    }

    public class TravNdMatchChannelFilter : ITraverseNodeFilter
    {
        public enum ChannelFilterType
        {
            NOT_REFERENCED
        }

        public TravNdMatchChannelFilter(ChannelFilterType type)
        {
        }

        /// <summary>Accepts the channels that are not referenceable (bit 0 of BitFields clear).</summary>
        public bool CheckWithFilter(BaseNodeType node) => node is ChannelType channel && (channel.BitFields & 1u) == 0;
    }

    public class TravNdCompoundFilter : ITraverseNodeFilter
    {
        private readonly ITraverseNodeFilter[] filters;
        private readonly CompoundEvaluation evaluation;

        public enum CompoundEvaluation
        {
            AND,
            OR
        }

        public TravNdCompoundFilter(ITraverseNodeFilter[] filters, CompoundEvaluation evaluation)
        {
            this.filters = filters;
            this.evaluation = evaluation;
        }

        public bool CheckWithFilter(BaseNodeType node)
        {
            return evaluation == CompoundEvaluation.AND ? filters.All(filter => filter.CheckWithFilter(node)) : filters.Any(filter => filter.CheckWithFilter(node));
        }
    }
}

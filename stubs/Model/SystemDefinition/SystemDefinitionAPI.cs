// Stand-in for the host platform's system definition API: typed views over the nodes of a system definition file.
namespace NationalInstruments.VeriStand.SystemDefinitionAPI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NationalInstruments.VeriStand.SystemStorage;

    /// <summary>A system definition file read into its node tree (the form is described in SystemStorage.cs).</summary>
    public class SystemDefinition
    {
        public SystemDefinition(string path)
        {
            Root = new Root(BaseNodeType.Load(path));
        }

        public Root Root { get; private set; }
    }

    public class BaseNode
    {
        internal BaseNode(BaseNodeType node)
        {
            BaseNodeType = node;
        }

        public BaseNodeType BaseNodeType { get; private set; }

        /// <summary>The first child of a type, or an empty node when there is none.</summary>
        internal BaseNodeType Section(string type)
        {
            return BaseNodeType.Children.FirstOrDefault(child => child.Type == type) ?? new BaseNodeType();
        }

        internal IEnumerable<BaseNodeType> OfType(string type)
        {
            return BaseNodeType.Children.Where(child => child.Type == type);
        }
    }

    public class Root : BaseNode
    {
        internal Root(BaseNodeType node) : base(node)
        {
        }

        public Targets GetTargets() => new Targets(Section("Targets"));

        public bool FindNodeByPath(string path, out BaseNode node)
        {
            BaseNodeType found = BaseNodeType.Find(path);
            node = found == null ? null : found is ChannelType ? new ChannelNode(found) : found.Type == "Parameter" ? new ModelParameter(found) : new BaseNode(found);
            return found != null;
        }
    }

    public class Targets : BaseNode
    {
        internal Targets(BaseNodeType node) : base(node)
        {
        }

        public Target[] GetTargetList() => OfType("Target").Select(node => new Target(node)).ToArray();
    }

    public class Target : BaseNode
    {
        internal Target(BaseNodeType node) : base(node)
        {
        }

        public string Name => BaseNodeType.Name;

        public SimulationModels GetSimulationModels() => new SimulationModels(Section("SimulationModels"));
    }

    public class SimulationModels : BaseNode
    {
        internal SimulationModels(BaseNodeType node) : base(node)
        {
        }

        public Models GetModels() => new Models(Section("Models"));
    }

    public class Models : BaseNode
    {
        internal Models(BaseNodeType node) : base(node)
        {
        }

        public Model[] GetModels() => OfType("Model").Select(node => new Model(node)).ToArray();
    }

    public class Model : BaseNode
    {
        internal Model(BaseNodeType node) : base(node)
        {
        }

        public Parameters GetParametersSection() => new Parameters(Section("Parameters"));
    }

    public class Parameters : BaseNode
    {
        internal Parameters(BaseNodeType node) : base(node)
        {
        }

        public ModelParameter[] GetParameters() => OfType("Parameter").Select(node => new ModelParameter(node)).ToArray();
    }

    public class ModelParameter : BaseNode
    {
        internal ModelParameter(BaseNodeType node) : base(node)
        {
        }

        public string Expression => BaseNodeType.Get("Expression", string.Empty);
    }

    public interface IChannel
    {
        int RowDimensions { get; }

        int ColumnDimensions { get; }
    }

    internal class ChannelNode : BaseNode, IChannel
    {
        internal ChannelNode(BaseNodeType node) : base(node)
        {
        }

        public int RowDimensions => ((ChannelType)BaseNodeType).RowDim;

        public int ColumnDimensions => ((ChannelType)BaseNodeType).ColDim;
    }

    public static class StringArrayToNodePathUtils
    {
        public static string[] NodePathToStringArray(string nodePath)
        {
            return nodePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

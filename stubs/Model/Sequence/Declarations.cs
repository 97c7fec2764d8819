// Stand-in for the host platform's sequence variables: return value, parameters, locals and channel references.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.VeriStand.Data;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    public enum EvaluationMethod
    {
        Owned,
        ByReference
    }

    public enum ChannelSizeType
    {
        Scalar,
        Array,
        Waveform
    }

    public abstract class AbstractDeclaration : BaseNode
    {
        private string identifier = string.Empty;
        private string units = string.Empty;
        private DataValue defaultValue = new DoubleValue();

        [PropertyUIDisplay("Identifier")]
        public string Identifier
        {
            get => identifier;
            set => Set(ref identifier, value);
        }

        [PropertyUIDisplay("Default Value", "Value")]
        public DataValue DefaultValue
        {
            get => defaultValue;
            set => Set(ref defaultValue, value);
        }

        public DataType DataType => DefaultValue.Type;

        [PropertyUIDisplay("Units")]
        public string Units
        {
            get => units;
            set => Set(ref units, value);
        }

        // Carries the identifier, value, units and description over to a declaration of another kind.
        protected static T Convert<T>(AbstractDeclaration from) where T : AbstractDeclaration, new()
        {
            return new T { Identifier = from.Identifier, DefaultValue = (DataValue)from.DefaultValue.Clone(), Units = from.Units, Description = from.Description };
        }
    }

    public class ReturnDeclaration : AbstractDeclaration
    {
        public ReturnDeclaration()
        {
            DefaultValue = new VoidValue();
        }

        public ReturnDeclaration(string identifier, DataValue defaultValue)
        {
            Identifier = identifier;
            DefaultValue = defaultValue;
        }
    }

    public class LocalDeclaration : AbstractDeclaration
    {
        public LocalDeclaration()
        {
        }

        public LocalDeclaration(string identifier, DataValue defaultValue)
        {
            Identifier = identifier;
            DefaultValue = defaultValue;
        }

        public static explicit operator LocalDeclaration(ParameterDeclaration from) => Convert<LocalDeclaration>(from);

        public static explicit operator LocalDeclaration(ChannelReferenceDeclaration from) => Convert<LocalDeclaration>(from);
    }

    public class ParameterDeclaration : AbstractDeclaration
    {
        private EvaluationMethod evaluationMethod;
        private SystemDefinitionChannelResource defaultAssignment;

        public ParameterDeclaration()
        {
            DefaultAssignment = new SystemDefinitionChannelResource();
        }

        [PropertyUIDisplay("Evaluation Method")]
        public EvaluationMethod EvaluationMethod
        {
            get => evaluationMethod;
            set => Set(ref evaluationMethod, value);
        }

        // The channel a caller's parameter defaults to; an empty channel means the default value.
        // Changes of the channel path are reported as a change of DefaultAssignment.
        [PropertyUIDisplay("Default Assignment")]
        public SystemDefinitionChannelResource DefaultAssignment
        {
            get => defaultAssignment;
            set
            {
                if (defaultAssignment != null)
                {
                    defaultAssignment.PropertyChanged -= DefaultAssignmentChanged;
                }
                Set(ref defaultAssignment, value);
                defaultAssignment.PropertyChanged += DefaultAssignmentChanged;
            }
        }

        private void DefaultAssignmentChanged(object sender, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(DefaultAssignment));

        public static explicit operator ParameterDeclaration(LocalDeclaration from) => Convert<ParameterDeclaration>(from);

        public static explicit operator ParameterDeclaration(ChannelReferenceDeclaration from) => Convert<ParameterDeclaration>(from);
    }

    public class ChannelReferenceDeclaration : AbstractDeclaration
    {
        private SystemDefinitionChannelResource channel;
        private ChannelSizeType channelType;

        public ChannelReferenceDeclaration() : this(string.Empty, new SystemDefinitionChannelResource(), ChannelSizeType.Scalar)
        {
        }

        public ChannelReferenceDeclaration(string identifier, SystemDefinitionChannelResource channel, ChannelSizeType channelType)
        {
            Identifier = identifier;
            Channel = channel;
            ChannelType = channelType;
        }

        // Changes of the channel path are reported as a change of Channel.
        [PropertyUIDisplay("Channel")]
        public SystemDefinitionChannelResource Channel
        {
            get => channel;
            set
            {
                if (channel != null)
                {
                    channel.PropertyChanged -= ChannelChanged;
                }
                channel = value;
                channel.PropertyChanged += ChannelChanged;
                OnPropertyChanged(nameof(Channel));
            }
        }

        [PropertyUIDisplay("Channel Type")]
        public ChannelSizeType ChannelType
        {
            get => channelType;
            set
            {
                if (channelType != value)
                {
                    Set(ref channelType, value);
                    DefaultValue = value == ChannelSizeType.Scalar ? new DoubleValue() : new DoubleValueArray();
                }
            }
        }

        private void ChannelChanged(object sender, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(Channel));

        public static explicit operator ChannelReferenceDeclaration(LocalDeclaration from) => Convert<ChannelReferenceDeclaration>(from);

        public static explicit operator ChannelReferenceDeclaration(ParameterDeclaration from) => Convert<ChannelReferenceDeclaration>(from);
    }

    // Children: ReturnType, Parameters, LocalVariables, ChannelReferences.
    public class Variables : BaseNode
    {
        public Variables()
        {
            AppendChild(new ReturnDeclaration());
            AppendChild(new Parameters());
            AppendChild(new LocalVariables());
            AppendChild(new ChannelReferences());
        }

        public ReturnDeclaration ReturnType => ChildAt<ReturnDeclaration>(0);

        public Parameters Parameters => ChildAt<Parameters>(1);

        public LocalVariables LocalVariables => ChildAt<LocalVariables>(2);

        public ChannelReferences ChannelReferences => ChildAt<ChannelReferences>(3);

        // The declaration with this identifier, or null when the name is free.
        public void FindVariable(string identifier, out AbstractDeclaration found)
        {
            found = Descendants().OfType<AbstractDeclaration>().FirstOrDefault(d => d.Identifier == identifier);
        }
    }

    public class Parameters : BaseNode
    {
        public IEnumerable<ParameterDeclaration> Variables => Children.Cast<ParameterDeclaration>();

        public void AddParameter(ParameterDeclaration parameter) => AppendChild(parameter);

        protected override bool AcceptsChild(Type childType) => typeof(ParameterDeclaration).IsAssignableFrom(childType);
    }

    public class LocalVariables : BaseNode
    {
        public void AddLocalVariable(LocalDeclaration local) => AppendChild(local);

        protected override bool AcceptsChild(Type childType) => typeof(LocalDeclaration).IsAssignableFrom(childType);
    }

    public class ChannelReferences : BaseNode
    {
        public void AddChannelReference(ChannelReferenceDeclaration channel) => AppendChild(channel);

        protected override bool AcceptsChild(Type childType) => typeof(ChannelReferenceDeclaration).IsAssignableFrom(childType);
    }
}

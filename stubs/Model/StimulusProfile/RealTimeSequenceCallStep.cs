// Stand-in for the host platform's stimulus profile step that calls a real-time sequence.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusProfileDefinitionApi
{
    public class RealTimeSequenceCallStep : ActionStep
    {
        private string sequencePath, target;
        private EvaluationType outputEvaluationType;

        public RealTimeSequenceCallStep()
        {
        }

        public RealTimeSequenceCallStep(string sequencePath)
        {
            this.sequencePath = sequencePath;
        }

        [PropertyUIDisplay("RealTimeSequenceCallStep.SequencePath"), PathString(".nivsseq", "Real-Time Sequence")]
        public string SequencePath
        {
            get { return this.sequencePath; }
            set { this.Set(ref this.sequencePath, value); }
        }

        [PropertyUIDisplay("RealTimeSequenceCallStep.Target")]
        public string Target
        {
            get { return this.target; }
            set { this.Set(ref this.target, value); }
        }

        [PropertyUIDisplay("RealTimeSequenceCallStep.OutputEvaluationType")]
        public EvaluationType OutputEvaluationType
        {
            get { return this.outputEvaluationType; }
            set { this.Set(ref this.outputEvaluationType, value); }
        }

        public IEnumerable<RealTimeSequenceCallParameterAssignment> ParameterAssignments
        {
            get { return this.Children.OfType<RealTimeSequenceCallParameterAssignment>(); }
        }

        /// <summary>Sets the assignment of a parameter, replacing the one of the same name.</summary>
        public void AddReplaceParameterAssignment(RealTimeSequenceCallParameterAssignment assignment)
        {
            RealTimeSequenceCallParameterAssignment old = this.ParameterAssignments.FirstOrDefault(a => a.ParameterName == assignment.ParameterName);
            if (old != null)
            {
                this.ReplaceChild(old, assignment);
            }
            else
            {
                this.AppendChild(assignment);
            }
        }

        /// <summary>Matches the assignments to the sequence's parameters: keeps the values of the
        /// parameters that remain, adds the new ones with their defaults, drops the others.</summary>
        public void RefreshSequenceCall(RealTimeSequence sequence)
        {
            List<RealTimeSequenceCallParameterAssignment> old = this.ParameterAssignments.ToList();
            foreach (RealTimeSequenceCallParameterAssignment assignment in old)
            {
                assignment.Remove();
            }

            foreach (ParameterDeclaration parameter in sequence.Variables.Parameters.Variables)
            {
                RealTimeSequenceCallParameterAssignment kept = old.FirstOrDefault(a => a.ParameterName == parameter.Identifier);
                DataResource value = string.IsNullOrEmpty(parameter.DefaultAssignment.Channel) ? (DataResource)parameter.DefaultValue : parameter.DefaultAssignment;
                this.AppendChild(kept ?? new RealTimeSequenceCallParameterAssignment(parameter.Identifier, value));
            }
        }
    }

    public class RealTimeSequenceCallParameterAssignment : BaseNode
    {
        private DataResource value;

        public RealTimeSequenceCallParameterAssignment()
        {
        }

        public RealTimeSequenceCallParameterAssignment(string parameterName, DataResource value)
        {
            this.ParameterName = parameterName;
            this.Value = value?.Clone();
        }

        public string ParameterName { get; set; }

        // Changes inside the held value are reported as a change of Value.
        public DataResource Value
        {
            get { return this.value; }
            set
            {
                this.value?.PropertyChanged -= this.ValueChanged;
                this.Set(ref this.value, value);
                this.value?.PropertyChanged += this.ValueChanged;
            }
        }

        private void ValueChanged(object sender, PropertyChangedEventArgs e) => this.OnPropertyChanged(nameof(this.Value));
    }
}

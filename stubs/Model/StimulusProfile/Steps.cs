// Stand-in for the host platform's stimulus profile step types.
using System;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusProfileDefinitionApi
{
    public enum StepExecutionState
    {
        NotStarted,
        Inactive = NotStarted,
        Running,
        Paused,
        Stopping,
        Stopped,
        Ready = Stopped,
        Completed,
    }

    public enum StepResult
    {
        NotExecuted,
        Passed,
        Failed,
        Fail = Failed,
        Errored,
        Aborted,
        Abort = Aborted,
    }

    public enum EvaluationType
    {
        None,
        BooleanEvaluation,
    }

    public class Evaluation
    {
    }

    public abstract class ActionStep : BaseNode
    {
        private StepExecutionState state;

        [PropertyUIDisplay("ActionStep.StepName")]
        public virtual string StepName { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public StepExecutionState State
        {
            get { return this.state; }
            internal set { this.Set(ref this.state, value); }
        }
    }

    public class StepGroup : ActionStep
    {
        protected override bool AcceptsChild(Type childType)
        {
            return typeof(ActionStep).IsAssignableFrom(childType);
        }
    }

    public class RealTimeSequenceGroupStep : StepGroup
    {
    }

    public class MessageBoxStep : ActionStep
    {
        [PropertyUIDisplay("MessageBoxStep.Message")]
        public string Message { get; set; }
    }

    public class StartLoggingStep : ActionStep
    {
        [PropertyUIDisplay("StartLoggingStep.ConfigurationName")]
        public string ConfigurationName { get; set; }
    }

    public class StopLoggingStep : ActionStep
    {
        [PropertyUIDisplay("StopLoggingStep.ConfigurationName")]
        public string ConfigurationName { get; set; }
    }

    public class LogChannelGroup : BaseNode
    {
        [PropertyUIDisplay("LogChannelGroup.Name")]
        public string Name { get; set; }
    }

    public class MacroPlayerStep : ActionStep
    {
        [PropertyUIDisplay("MacroPlayerStep.FilePath"), PathString("", "")]
        public string FilePath { get; set; }
    }

    public class OpenProjectStep : ActionStep
    {
        [PropertyUIDisplay("OpenProjectStep.ProjectPath"), PathString("", "")]
        public string ProjectPath { get; set; }
    }

    public class CloseProjectStep : ActionStep
    {
    }

    public class OpenWorkspaceStep : ActionStep
    {
    }

    public class CloseWorkspaceStep : ActionStep
    {
    }

    public class LaunchNIVeriStand : ActionStep
    {
    }

    public class SendProjectCommandStep : ActionStep
    {
        [PropertyUIDisplay("SendProjectCommandStep.Command")]
        public string Command { get; set; }
    }

    public class OpenWorkspaceToolStep : ActionStep
    {
        [PropertyUIDisplay("OpenWorkspaceToolStep.WorkspaceToolPath"), PathString("", "")]
        public string WorkspaceToolPath { get; set; }
    }

    public class SendWorkspaceToolMessageStep : ActionStep
    {
        [PropertyUIDisplay("SendWorkspaceToolMessageStep.WorkspaceToolPath"), PathString("", "")]
        public string WorkspaceToolPath { get; set; }

        [PropertyUIDisplay("SendWorkspaceToolMessageStep.Command")]
        public string Command { get; set; }
    }

    public class CommandShell : ActionStep
    {
        [PropertyUIDisplay("CommandShell.FileName"), PathString("", "")]
        public string FileName { get; set; }

        [PropertyUIDisplay("CommandShell.Arguments")]
        public string Arguments { get; set; }
    }
}

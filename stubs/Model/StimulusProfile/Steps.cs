// Stand-in for the host platform's stimulus profile step types.
using System;
using System.Xml.Serialization;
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
        private string stepName;

        [PropertyUIDisplay("ActionStep.StepName")]
        public virtual string StepName
        {
            get { return this.stepName; }
            set { this.Set(ref this.stepName, value); }
        }

        [XmlIgnore]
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
        private string message;

        [PropertyUIDisplay("MessageBoxStep.Message")]
        public string Message
        {
            get { return this.message; }
            set { this.Set(ref this.message, value); }
        }
    }

    public class StartLoggingStep : ActionStep
    {
        private string configurationName;

        [PropertyUIDisplay("StartLoggingStep.ConfigurationName")]
        public string ConfigurationName
        {
            get { return this.configurationName; }
            set { this.Set(ref this.configurationName, value); }
        }
    }

    public class StopLoggingStep : ActionStep
    {
        private string configurationName;

        [PropertyUIDisplay("StopLoggingStep.ConfigurationName")]
        public string ConfigurationName
        {
            get { return this.configurationName; }
            set { this.Set(ref this.configurationName, value); }
        }
    }

    public class LogChannelGroup : BaseNode
    {
        private string name;

        [PropertyUIDisplay("LogChannelGroup.Name")]
        public string Name
        {
            get { return this.name; }
            set { this.Set(ref this.name, value); }
        }
    }

    public class MacroPlayerStep : ActionStep
    {
        private string filePath;

        [PropertyUIDisplay("MacroPlayerStep.FilePath"), PathString("", "")]
        public string FilePath
        {
            get { return this.filePath; }
            set { this.Set(ref this.filePath, value); }
        }
    }

    public class OpenProjectStep : ActionStep
    {
        private string projectPath;

        [PropertyUIDisplay("OpenProjectStep.ProjectPath"), PathString("", "")]
        public string ProjectPath
        {
            get { return this.projectPath; }
            set { this.Set(ref this.projectPath, value); }
        }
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
        private string command;

        [PropertyUIDisplay("SendProjectCommandStep.Command")]
        public string Command
        {
            get { return this.command; }
            set { this.Set(ref this.command, value); }
        }
    }

    public class OpenWorkspaceToolStep : ActionStep
    {
        private string workspaceToolPath;

        [PropertyUIDisplay("OpenWorkspaceToolStep.WorkspaceToolPath"), PathString("", "")]
        public string WorkspaceToolPath
        {
            get { return this.workspaceToolPath; }
            set { this.Set(ref this.workspaceToolPath, value); }
        }
    }

    public class SendWorkspaceToolMessageStep : ActionStep
    {
        private string workspaceToolPath, command;

        [PropertyUIDisplay("SendWorkspaceToolMessageStep.WorkspaceToolPath"), PathString("", "")]
        public string WorkspaceToolPath
        {
            get { return this.workspaceToolPath; }
            set { this.Set(ref this.workspaceToolPath, value); }
        }

        [PropertyUIDisplay("SendWorkspaceToolMessageStep.Command")]
        public string Command
        {
            get { return this.command; }
            set { this.Set(ref this.command, value); }
        }
    }

    public class CommandShell : ActionStep
    {
        private string fileName, arguments;

        [PropertyUIDisplay("CommandShell.FileName"), PathString("", "")]
        public string FileName
        {
            get { return this.fileName; }
            set { this.Set(ref this.fileName, value); }
        }

        [PropertyUIDisplay("CommandShell.Arguments")]
        public string Arguments
        {
            get { return this.arguments; }
            set { this.Set(ref this.arguments, value); }
        }
    }
}

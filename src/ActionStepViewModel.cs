/*
 * Wraps a single stimulus-profile action step for the editor's tree view. CreateViewModel is the
 * entry point: it picks a specialised model for sequence call steps and FTP uploads and builds
 * this general model for every other step. The constructor keeps the step and, for steps that are
 * also real-time sequences, points child handling at the sequence's code. DisplayName builds a
 * label from the step's concrete type, using localized format strings filled with that step's own
 * fields. ExecutionStatus passes the step's run state through to the view.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Represents a model for stimulus profile steps.
    /// </summary>
    internal class ActionStepViewModel : BaseNodeViewModel
    {
        /// <summary>
        /// The ActionStep owned by this model.
        /// </summary>
        private ActionStep ownedStep;

        /// <summary>
        /// Initializes a new instance of the ActionStepViewModel class.
        /// </summary>
        /// <param name="owningDocument">The owning document.</param>
        /// <param name="node">The node.</param>
        protected ActionStepViewModel(DocumentViewModel owningDocument, ActionStep node)
            : base(owningDocument, node)
        {
            // Keeps the step with its ActionStep type, so ExecutionStatus and the fallback name
            // can read State and StepName without casting OwnedNode.
            this.ownedStep = node;

            // A step that is also a RealTimeSequence exposes its children through its Code, so
            // ChildOwningNode is pointed there instead of at the step itself.
            if (this.OwnedNode is RealTimeSequence)
            {
                this.ChildOwningNode = ((RealTimeSequence)this.OwnedNode).Code;
            }
        }

        /// <summary>
        /// Gets the test execution status for this model.
        /// </summary>
        [PropertyUsage("OwnedNode.State")]
        public StepExecutionState ExecutionStatus
        {
            // The PropertyUsage attribute ties this property to OwnedNode.State, the value the
            // getter reads.
            get
            {
                return this.ownedStep.State;
            }
        }

        /// <summary>
        /// Gets the display name for this node.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // The type tests below run in order and only the first match is used, so a type
                // that passes more than one test gets the earlier branch's label.
                StringBuilder nb = new StringBuilder(50);

                if (this.OwnedNode is RealTimeSequenceGroupStep)
                {
                    RealTimeSequenceGroupStep actionStep = this.OwnedNode as RealTimeSequenceGroupStep;
                    nb.Append(actionStep.StepName);
                }
                else if (this.OwnedNode is RealTimeSequenceCallStep)
                {
                    // CreateViewModel hands call steps to SequenceCallStepViewModel, so a call
                    // step reaching this branch is treated as an error rather than given a label.
                    throw new System.InvalidOperationException("ActionStepViewModel should not directly represent a RealTimeSequenceCallStep");
                }
                else if (this.OwnedNode is StepGroup)
                {
                    StepGroup actionStep = this.OwnedNode as StepGroup;
                    // A group sitting directly under the profile shows only its name; a nested
                    // group wraps its name in the localized step-group format.
                    if (actionStep.Parent is StimulusProfile)
                    {
                        nb.Append(actionStep.StepName);
                    }
                    else
                    {
                        nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_StepGroup], actionStep.StepName);
                    }
                }
                else if (this.OwnedNode is MessageBoxStep)
                {
                    MessageBoxStep actionStep = this.OwnedNode as MessageBoxStep;
                    // The localized format string receives the message as its single argument.
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_MessageBoxStep], actionStep.Message);
                }
                else if (this.OwnedNode is StartLoggingStep)
                {
                    StartLoggingStep actionStep = this.OwnedNode as StartLoggingStep;
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_StartLoggingStep], actionStep.ConfigurationName);
                }
                else if (this.OwnedNode is StopLoggingStep)
                {
                    StopLoggingStep actionStep = this.OwnedNode as StopLoggingStep;
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_StopLoggingStep], actionStep.ConfigurationName);
                }
                else if (this.OwnedNode is MacroPlayerStep)
                {
                    MacroPlayerStep actionStep = this.OwnedNode as MacroPlayerStep;
                    // Only the file name is shown, so a FilePath of dir\run.txt displays as
                    // run.txt.
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_MacroPlayerStep], Path.GetFileName(actionStep.FilePath));
                }
                else if (this.OwnedNode is OpenProjectStep)
                {
                    OpenProjectStep actionStep = this.OwnedNode as OpenProjectStep;
                    // A null or empty ProjectPath shows the localized default text; otherwise only
                    // the project file name is used.
                    string stepTargetDisplay = string.IsNullOrEmpty(actionStep.ProjectPath) ? this.ResXResourceManager[ResXKeys.DisplayName_OpenProjectStepDefaultIfEmpty] : Path.GetFileName(actionStep.ProjectPath);
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_OpenProjectStep], stepTargetDisplay);
                }
                else if (this.OwnedNode is CloseProjectStep)
                {
                    // Close-project, open-workspace and close-workspace steps have nothing to show
                    // beyond their fixed localized label.
                    nb.Append(this.ResXResourceManager[ResXKeys.DisplayName_CloseProjectStep]);
                }
                else if (this.OwnedNode is OpenWorkspaceStep)
                {
                    nb.Append(this.ResXResourceManager[ResXKeys.DisplayName_OpenWorkspaceStep]);
                }
                else if (this.OwnedNode is CloseWorkspaceStep)
                {
                    nb.Append(this.ResXResourceManager[ResXKeys.DisplayName_CloseWorkspaceStep]);
                }
                else if (this.OwnedNode is SendProjectCommandStep)
                {
                    SendProjectCommandStep actionStep = this.OwnedNode as SendProjectCommandStep;
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_SendProjectCommandStep], actionStep.Command);
                }
                else if (this.OwnedNode is OpenWorkspaceToolStep)
                {
                    OpenWorkspaceToolStep actionStep = this.OwnedNode as OpenWorkspaceToolStep;
                    // Same rule as the open-project step: an empty tool path falls back to default
                    // text, otherwise the file name is used.
                    string stepTargetDisplay = string.IsNullOrEmpty(actionStep.WorkspaceToolPath) ? this.ResXResourceManager[ResXKeys.DisplayName_OpenWorkspaceToolStepDefaultIfEmpty] : Path.GetFileName(actionStep.WorkspaceToolPath);
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_OpenWorkspaceToolStep], stepTargetDisplay);
                }
                else if (this.OwnedNode is SendWorkspaceToolMessageStep)
                {
                    SendWorkspaceToolMessageStep actionStep = this.OwnedNode as SendWorkspaceToolMessageStep;
                    string stepTargetDisplay = string.IsNullOrEmpty(actionStep.WorkspaceToolPath) ? this.ResXResourceManager[ResXKeys.DisplayName_SendWorkspaceToolMessageStepDefaultIfEmpty] : Path.GetFileName(actionStep.WorkspaceToolPath);
                    // The format string takes two arguments: the tool file name (or default text)
                    // first, then the command.
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_SendWorkspaceToolMessageStep], stepTargetDisplay, actionStep.Command);
                }
                else if (this.OwnedNode is LaunchNIVeriStand)
                {
                    // AppendFormat is given no arguments here, so the resource text is still
                    // parsed as a format string and any braces in it are treated as placeholders.
                    nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_LaunchNIVeriStand]);
                }
                else if (this.OwnedNode is CommandShell)
                {
                    CommandShell actionStep = this.OwnedNode as CommandShell;
                    // With no FileName the default label is used and Arguments are not shown;
                    // otherwise the file name and the arguments fill the format.
                    if (string.IsNullOrEmpty(actionStep.FileName))
                    {
                        nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_CommandShellDefaultIfEmpty]);
                    }
                    else
                    {
                        nb.AppendFormat(CultureInfo.CurrentCulture, this.ResXResourceManager[ResXKeys.DisplayName_CommandShell], actionStep.FileName, actionStep.Arguments);
                    }
                }
                else
                {
                    // Any other step type shows its StepName, or its runtime type name when the
                    // name is null or empty, so an unlisted step never shows a blank label.
                    if (!string.IsNullOrEmpty(this.ownedStep.StepName))
                    {
                        nb.Append(this.ownedStep.StepName);
                    }
                    else
                    {
                        nb.Append(this.OwnedNode.GetType().Name);
                    }
                }

                return nb.ToString();
            }
        }

        /// <summary>
        /// Dynamically generates the appropriate View Model from a RT Sequence Definition API Node.
        /// </summary>
        /// <param name="owningDocument">The model the node belongs to.</param>
        /// <param name="node">The node to create a model for.</param>
        /// <returns>The view model representing the node.</returns>
        public static ActionStepViewModel CreateViewModel(DocumentViewModel owningDocument, ActionStep node)
        {
            // The constructor is protected, so outside code builds step models through this
            // factory; call steps are tested first, then FTP uploads, and every remaining step
            // gets the general model.
            if (node is RealTimeSequenceCallStep)
            {
                // The cast is safe because the type test above has just passed; the specialised
                // factory decides which model to return.
                return SequenceCallStepViewModel.CreateViewModel(owningDocument, (RealTimeSequenceCallStep)node);
            }
            else if (node is FTPUpload)
            {
                return FTPUploadStepViewModel.CreateViewModel(owningDocument, (FTPUpload)node);
            }
            else
            {
                return new ActionStepViewModel(owningDocument, node);
            }
        }
    }
}

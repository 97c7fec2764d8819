// Stand-in for the host platform's stimulus profile document and its runs on the gateway.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusProfileDefinitionApi
{
    /// <summary>
    /// A stimulus profile: a tree of steps, read and written in the node file format. A run walks
    /// the steps here; nothing contacts the gateway.
    /// </summary>
    public class StimulusProfile : RootNode
    {
        /// <summary>How long each step of a run takes, so that a run can be paused or stopped.</summary>
        private const int StepMilliseconds = 200;

        private readonly object gate = new object();
        private StepExecutionState state;
        private bool stopRequested;
        private bool abortRequested;
        private SynchronizationContext context;

        public StimulusProfile()
        {
        }

        public StimulusProfile(string filePath)
        {
            NodeXml.Load(this, filePath);
            this.FilePath = filePath;
        }

        public event EventHandler<ExecuteProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<ExecuteCompletedEventArgs> ExecuteCompleted;

        [XmlIgnore]
        public StepExecutionState State
        {
            get { return this.state; }
        }

        protected override bool AcceptsChild(Type childType)
        {
            return typeof(ActionStep).IsAssignableFrom(childType);
        }

        public void SaveStimulusProfile(string path)
        {
            NodeXml.Save(this, path);
            this.FilePath = path;
        }

        /// <summary>The errors of the steps: the sequence file a call step names must exist and be readable.
        /// The events name no source file: the caller names them after its document.</summary>
        public CompilationEvent[] CheckForErrors()
        {
            Compiler compiler = new Compiler(null);
            foreach (RealTimeSequenceCallStep call in Steps(this).OfType<RealTimeSequenceCallStep>())
            {
                compiler.Open(call.SequencePath ?? string.Empty, null, call);
            }

            return compiler.Events.ToArray();
        }

        /// <summary>Starts a run of the steps in order on a background thread and returns at once.
        /// The events and state changes reach the handlers on the caller's context.</summary>
        public void ExecuteAsync(string gatewayIP, string uutName)
        {
            this.context = SynchronizationContext.Current;
            this.stopRequested = this.abortRequested = false;
            this.SetState(StepExecutionState.Running);
            List<ActionStep> steps = Steps(this).ToList();
            new Thread(() => this.Run(steps)) { IsBackground = true }.Start();
        }

        public void Pause()
        {
            lock (this.gate)
            {
                this.SetState(StepExecutionState.Paused);
            }
        }

        public void Continue()
        {
            lock (this.gate)
            {
                this.SetState(StepExecutionState.Running);
                Monitor.PulseAll(this.gate);
            }
        }

        public void Stop()
        {
            lock (this.gate)
            {
                this.stopRequested = true;
                this.SetState(StepExecutionState.Stopping);
                Monitor.PulseAll(this.gate);
            }
        }

        public void Abort()
        {
            lock (this.gate)
            {
                this.abortRequested = true;
                Monitor.PulseAll(this.gate);
            }
        }

        /// <summary>The steps of a node's subtree, each before its own children.</summary>
        private static IEnumerable<ActionStep> Steps(BaseNode node)
        {
            return node.Children.SelectMany(child => (child is ActionStep ? new[] { (ActionStep)child } : new ActionStep[0]).Concat(Steps(child)));
        }

        /// <summary>What a run of the step gives: a call step errs when its sequence file cannot be
        /// read and fails when the sequence does not compile; the other steps pass.</summary>
        private StepResult Result(ActionStep step, out string qualifier)
        {
            Compiler compiler = new Compiler(null);
            RealTimeSequenceCallStep call = step as RealTimeSequenceCallStep;
            RealTimeSequence sequence = call == null ? null : compiler.Open(call.SequencePath ?? string.Empty, this.FilePath, call);
            if (sequence != null)
            {
                compiler.Compile(sequence, call.SequencePath);
            }

            CompilationEvent error = compiler.Events.FirstOrDefault(e => e.EventType == CompilationEventType.Error);
            qualifier = error?.Message;
            return error == null ? StepResult.Passed : sequence == null ? StepResult.Errored : StepResult.Failed;
        }

        private void Run(List<ActionStep> steps)
        {
            for (int i = 0; i < steps.Count; i++)
            {
                ActionStep step = steps[i];
                lock (this.gate)
                {
                    while (this.state == StepExecutionState.Paused && !this.stopRequested && !this.abortRequested)
                    {
                        Monitor.Wait(this.gate);
                    }

                    if (this.stopRequested || this.abortRequested)
                    {
                        break;
                    }

                    this.Post(() => step.State = StepExecutionState.Running);
                    Monitor.Wait(this.gate, StepMilliseconds);
                }

                string error;
                StepResult result = this.Result(step, out error);
                result = this.abortRequested ? StepResult.Aborted : result;
                int percentage = (i + 1) * 100 / steps.Count;
                // Sent, not posted: a handler that pauses the run does so before the next step starts.
                this.Post(() =>
                {
                    step.State = StepExecutionState.NotStarted;
                    this.ProgressChanged?.Invoke(this, new ExecuteProgressChangedEventArgs(step, result, error, percentage));
                }, true);
            }

            bool aborted = this.abortRequested;
            lock (this.gate)
            {
                this.SetState(StepExecutionState.NotStarted);
            }

            this.Post(() => this.ExecuteCompleted?.Invoke(this, new ExecuteCompletedEventArgs(null, aborted)));
        }

        private void SetState(StepExecutionState value)
        {
            this.state = value;
            this.Post(() => this.OnPropertyChanged("State"));
        }

        private void Post(Action action, bool wait = false)
        {
            if (this.context == null)
            {
                action();
            }
            else if (wait)
            {
                this.context.Send(_ => action(), null);
            }
            else
            {
                this.context.Post(_ => action(), null);
            }
        }
    }

    public class ExecuteProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public ExecuteProgressChangedEventArgs(ActionStep lastStep, StepResult lastStepResult, string lastStepResultQualifier, int progressPercentage)
            : base(progressPercentage, null)
        {
            this.LastStep = lastStep;
            this.LastStepResult = lastStepResult;
            this.LastStepResultQualifier = lastStepResultQualifier;
        }

        public ActionStep LastStep { get; private set; }

        public StepResult LastStepResult { get; private set; }

        public string LastStepResultQualifier { get; private set; }
    }

    public class ExecuteCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>The run writes no result file here, so ResultFile stays empty.</summary>
        public ExecuteCompletedEventArgs(string resultFile, bool cancelled)
            : base(null, cancelled, null)
        {
            this.ResultFile = resultFile;
        }

        public string ResultFile { get; private set; }
    }
}

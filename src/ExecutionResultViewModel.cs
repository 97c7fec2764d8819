/*
 * Presents one executed step for binding: the step, an optional qualifier text, the last
 * StepResult and a completion percentage. Each setter raises PropertyChanged only when the value
 * actually differs. Setting LastResultStep also raises ResultString, because that text is derived
 * from it. InformationActionStep is an ActionStep whose name is just a supplied string.
 */
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using System;
using System.ComponentModel;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class ExecutionResultViewModel : INotifyPropertyChanged
    {
        public ExecutionResultViewModel(
            ActionStep step,
            string resultQualifier,
            StepResult lastStepResult,
            int percentComplete)
        {
            // These go through the setters, but no handler can be attached yet, so the events
            // reach nobody.
            Step = step;
            ResultQualifier = resultQualifier;
            LastResultStep = lastStepResult;
            PercentComplete = percentComplete;
        }

        public ActionStep Step
        {
            get { return step; }

            set
            {
                if (step != value)
                {
                    step = value;
                    NotifyPropertyChanged(nameof(Step));
                }
            }
        }
        private ActionStep step;

        /// <summary>
        /// No range is enforced; any int is stored.
        /// </summary>
        public int PercentComplete
        {
            get
            {   return percentComplete;     }
            set
            {
                if(percentComplete != value)
                {
                    percentComplete = value;
                    NotifyPropertyChanged(nameof(PercentComplete));
                }
            }
        }
        private int percentComplete;

        public string ResultQualifier
        {
            get
            { return resultQualifier; }
            set
            {
                if (resultQualifier != value)
                {
                    resultQualifier = value;
                    NotifyPropertyChanged(nameof(ResultQualifier));
                }
            }
        }
        private string resultQualifier;

        /// <summary>
        /// Computed on each read; no notification is raised under this name when ResultQualifier
        /// changes.
        /// </summary>
        public bool HasResultQualifier
        {
            get { return !String.IsNullOrEmpty(ResultQualifier); }
        }

        public StepResult LastResultStep
        {
            get
            {   return lastStepResult;      }
            set
            {
                if(lastStepResult != value)
                {
                    lastStepResult = value;
                    NotifyPropertyChanged(nameof(LastResultStep));
                    // ResultString has no backing field, so it must be announced whenever its
                    // source changes.
                    NotifyPropertyChanged(nameof(ResultString));
                }
            }
        }
        private StepResult lastStepResult;

        public string ResultString
        {
            get
            {
                // Only Abort and Fail get their own text; every other StepResult value reads
                // "Passed".
                switch(lastStepResult)
                {
                    case StepResult.Abort:
                        return "Aborted";
                    case StepResult.Fail:
                        return "Failed";
                    default:
                        return "Passed";

                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    internal class InformationActionStep : ActionStep
    {
        /// <summary>
        /// StepName returns this text unchanged, null included.
        /// </summary>
        public InformationActionStep(string info)
        {
            this.info = info;
        }
        private string info;

        public override string StepName
        {
            get
            {
                return info;
            }
        }
    }
}

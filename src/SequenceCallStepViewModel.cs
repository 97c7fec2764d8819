/*
 * Wraps a real-time sequence call step for the stimulus profile editor. It supplies its display
 * text, its property grid entries and automatic parameter refresh. The display name joins the
 * called sequence's file name with a target part, or an automatic-target text when no target is
 * set. CreatePropertyList adds target choices, one editable entry per parameter assignment and a
 * refresh entry. It watches the wrapped step so that a new SequencePath triggers the refresh
 * command. Dispose removes that handler.
 */
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using SequenceDefinitionApi = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.StimulusEditor.Utilities;
using NationalInstruments.VeriStand.Tools;
using SystemDefinitionApi = NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.Internal;

namespace NationalInstruments.VeriStand.StimulusEditor
{
	internal class SequenceCallStepViewModel : ActionStepViewModel
    {
        /// <summary>
        /// This is the base sort priority for the parameter entries, which makes them appear
        /// together and in assignment order.
        /// </summary>
        private const int KSequenceParameterBasePriority = 8000;
        internal RealTimeSequenceCallStep ownedSequenceCall;

        /// <summary>
        /// ChildOwningNode is set to null, and the constructor is protected, so instances come from
        /// CreateViewModel.
        /// </summary>
        protected SequenceCallStepViewModel(DocumentViewModel owningDocument, RealTimeSequenceCallStep node)
			: base(owningDocument, node)
		{
            ownedSequenceCall = node;
            ChildOwningNode = null;
            ownedSequenceCall.PropertyChanged += SequenceCallStepViewModel_PropertyChanged;
		}

		public override string DisplayName
		{
			get 
			{
				StringBuilder sb = new StringBuilder(20);
				sb.AppendFormat(ResXResourceManager[ResXKeys.DisplayName_RealTimeSequenceCallStep], Path.GetFileName(ownedSequenceCall.SequencePath));
				if (String.IsNullOrEmpty(ownedSequenceCall.Target))
				{
					sb.Append(ResXResourceManager[ResXKeys.DisplayName_RealTimeSequenceCallStepTargetAuto]);
				}
				else
				{
					sb.AppendFormat(ResXResourceManager[ResXKeys.DisplayName_RealTimeSequenceCallStepTarget], ownedSequenceCall.Target);
				}
					
				return sb.ToString();
			}
		}

        public static SequenceCallStepViewModel CreateViewModel(DocumentViewModel owningDocument, RealTimeSequenceCallStep node)
		{
            return new SequenceCallStepViewModel(owningDocument, node);
		}

        /// <summary>
        /// Each parameter entry is bound through reflection to the Value property of its own
        /// assignment object, so edits go straight into the step. Priorities run upward from 8000,
        /// and the refresh entry comes last. For example, two parameters get 8000 and 8001, and
        /// Refresh gets 8002.
        /// </summary>
        internal override ObjectPropertyList CreatePropertyList()
        {
            ObjectPropertyList objectPropertyList = base.CreatePropertyList();

            //Get the value options to be displayed for the target
            ObjectPropertyItem targetItem = objectPropertyList.FirstOrDefault(propItem => propItem.PropertyName == "Target");
            if (targetItem != null)
            {
                targetItem.SetValueOptions(Caches.Instance.TargetNamesAsObjects);
            }

            //Get the parameters from the document 
            PropertyInfo paramValProp = typeof(NationalInstruments.VeriStand.StimulusProfileDefinitionApi.RealTimeSequenceCallParameterAssignment).GetProperty("Value");

            int parameterPriorityAdjust = 0; //To maintain order for assignments
            
			try
			{
				StimulusDocumentViewModel seqDoc = Caches.Instance.Stimulus.GetDocument(ownedSequenceCall.SequencePath);
                RealTimeSequence sequence = (RealTimeSequence)seqDoc.OwnedBaseNode;
                Caches.Instance.Stimulus.ReleaseDocument(seqDoc);
            }
			catch
			{
				;
			}

            foreach (NationalInstruments.VeriStand.StimulusProfileDefinitionApi.RealTimeSequenceCallParameterAssignment parameter in ownedSequenceCall.ParameterAssignments)
            {
                PropertyDescription paramValDesc = new PropertyDescription(parameter.ParameterName,
                    StimulusProfileUIData.GetString(ResXKeys.SequenceParameterCategory),
                    String.Format(StimulusProfileUIData.GetString(ResXKeys.SequenceParameterDescription), parameter.ParameterName, Path.GetFileName(ownedSequenceCall.SequencePath)),
                    KSequenceParameterBasePriority + parameterPriorityAdjust, this.Description, this.Uid);
                parameterPriorityAdjust++;

                ObjectPropertyItem paramVal = new ObjectPropertyItem(paramValProp, parameter, paramValDesc);

                objectPropertyList.Add(paramVal);
            }

            PropertyDescription updateParameters = new PropertyDescription(StimulusProfileUIData.GetString(ResXKeys.UpdateParameters),
                StimulusProfileUIData.GetString(ResXKeys.SequenceParameterCategory),
                StimulusProfileUIData.GetString(ResXKeys.SequenceRefreshDescription),
                KSequenceParameterBasePriority + parameterPriorityAdjust, this.Description, ResXKeys.UpdateParameters);
            // GetType returns the runtime type, and GetProperty also finds public inherited
            // properties, so the Refresh command property is found here.
            PropertyInfo refreshProperty = GetType().GetProperty("Refresh");
            objectPropertyList.Add(new ObjectPropertyItem(refreshProperty, this, updateParameters));
            return objectPropertyList;
        }

        /// <summary>
        /// Only SequencePath changes matter. The parameter list is refreshed through the routed
        /// command, and only when Refresh can execute.
        /// </summary>
        private void SequenceCallStepViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SequencePath":
                    if (Refresh.CanExecute(null))
                    {
                        StimulusRoutedCommands.RefreshSequenceCallParameters.Execute(this, null);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Removing the handler stops the step from calling back into a disposed view model.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ownedSequenceCall.PropertyChanged -= SequenceCallStepViewModel_PropertyChanged;
        }

	}

    
}

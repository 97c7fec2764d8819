using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Provides access to important stimulus run time edition compiler parts
    /// </summary>
    internal class Caches
    {
        #region Constants

        /// <summary>
        /// System Definition File config node type id
        /// </summary>
        private const string KSdfFileGuid = "3a41ca74-36ec-4aff-9219-9d05c8f91208";

        /// <summary>
        /// Workspace config node type id
        /// </summary>
        private const string KWorkspaceGuid = "bc98486f-7b49-4949-9504-949cbe254c85";

        /// <summary>
        /// Simulation model parameter config node type id
        /// </summary>
        private const string KParameterGuid = "03D3B9A5-1485-13A6-56C6D6209A7E7998";

        /// <summary>
        /// Property on the SDF config node that holds the path to the sdf file
        /// </summary>
        private const string KSdfFileNamePropertyName = "Path";

        /// <summary>
        /// Property on the Workspace config node that holds the names of the hidden channels
        /// </summary>
        private const string KHiddenChannelsPropertyName = "Hidden Channels";

        /// <summary>
        /// Property on a parameter node that signifies it as hidden
        /// </summary>
        private const string KHiddenFlagPropertyName = "_WKS.Hidden";

        /// <summary>
        /// Name of the expression property name of a parameter node
        /// </summary>
        private const string KParamerterExpressionPropertyName = "Expression";
        #endregion

        #region Fields
        /// <summary>
        /// The collection of full target names in the SDF file, as objects. 
        /// This is done so that the stimulus separation models may enter non-targeted channels into the field as items.
        /// </summary>
        private ObservableCollection<object> fullTargetNames;
        #endregion

        #region Construction/Finalization

        /// <summary>
        /// Initializes all fields on the cache class
        /// </summary>
        static Caches()
        {
            // The singleton is created on first use of the type, which also loads the system
            // definition named in the options.
            Instance = new Caches();
        }

        /// <summary>
        /// Constructs the cache.
        /// </summary>
        private Caches()
        {
            // Each cache opens missing documents from disk through the matching document
            // constructor.
            this.Stimulus = new DocumentCache<StimulusDocumentViewModel>(OpenStimulus);
            this.StimulusProfile = new DocumentCache<StimulusProfileDocumentViewModel>(OpenStimulusProfile);

            fullTargetNames = new ObservableCollection<object>();
            // Consumers get a read-only view over the same collection, so refills in UpdateSDF
            // show up without the instance being replaced.
            TargetNamesAsObjects = new ReadOnlyObservableCollection<object>(fullTargetNames);

            // The subscription is never removed, so the singleton follows option changes for the
            // life of the process. The first load happens right away.
            SPEOptions.Instance.PropertyChanged += SDFPath_PropertyChanged;
            this.UpdateSDF();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the static reference to the instance of the Cache Singleton
        /// </summary>
        public static Caches Instance { get; private set; }

        /// <summary>
        /// Gets the document cache for stimilus documents
        /// </summary>
        public DocumentCache<StimulusDocumentViewModel> Stimulus { get; private set; }

        /// <summary>
        /// Gets the document cache for stimulus profiles
        /// </summary>
        public DocumentCache<StimulusProfileDocumentViewModel> StimulusProfile { get; private set; }

        /// <summary>
        /// System definition file corresponding to the last set path in the options.
        /// </summary>
        public SystemDefinition SDF { get; private set; }

        /// <summary>
        /// The collection of full target names in the SDF file, as objects. 
        /// This is done so that the stimulus separation models may enter non-targeted channels into the field as items.
        /// </summary>
        public ReadOnlyObservableCollection<object> TargetNamesAsObjects { get; private set; }

        #endregion

        #region Methods
        public DocumentViewModel GetDocumentViewModel(string identifier)
        {
            DocumentViewModel returnDocument = null;

            // Rooted paths are routed by extension and may be opened from disk; any other
            // extension yields null. Relative identifiers only match documents already in a cache,
            // by file path or display name, and stimuli are checked before profiles.
            if (Path.IsPathRooted(identifier))
            {
                switch (Path.GetExtension(identifier))
                {
                    case ".nivsstimprof":
                        returnDocument = this.StimulusProfile.GetDocument(identifier);
                        break;

                    case ".nivsseq":
                        returnDocument = this.Stimulus.GetDocument(identifier);
                        break;
                }
            }
            else
            {
                if (this.Stimulus.IsDocumentLoaded(identifier))
                {
                    returnDocument = this.Stimulus.GetDocument(identifier);
                }
                else if (this.StimulusProfile.IsDocumentLoaded(identifier))
                {
                    returnDocument = this.StimulusProfile.GetDocument(identifier);
                }
            }
            
            return returnDocument;
        }
        /// <summary>
        /// Creates new instance of the stimulus document passed in as an argument.
        /// </summary>
        /// <param name="path">Stimulus path</param>
        /// <returns>Stimulus document view model</returns>
        private StimulusDocumentViewModel OpenStimulus(string path)
        {
            return new StimulusDocumentViewModel(path);
        }

        /// <summary>
        /// Creates new instance of the stimulus document passed in as an argument.
        /// </summary>
        /// <param name="path">Stimulus profile path</param>
        /// <returns>Stimulus profile document view model</returns>
        private StimulusProfileDocumentViewModel OpenStimulusProfile(string path)
        {
            return new StimulusProfileDocumentViewModel(path);
        }
        /// <summary>
        /// Executes when an item is changed in SPE options. This is used to update the cached SDF with the current input.
        /// </summary>
        /// <param name="sender">objected that called the event, usually SPEOptions.Instance</param>
        /// <param name="e">arguments about the event</param>
        private void SDFPath_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the path option triggers a reload; other option changes are ignored.
            if (e.PropertyName == "MostRecentProjectOrSdfFile")
            { 
                UpdateSDF();
            }
        }

        /// <summary>
        /// Updates the cached SDF with the current input in the SPE options. This will load the project and parse the sdf out of it if what is selected is a project file.
        /// This also updates hidden channels.
        /// </summary>
        private void UpdateSDF()
        {
            // An empty path means no SDF. The target list is still cleared below.
            if (string.IsNullOrEmpty(SPEOptions.Instance.MostRecentProjectOrSdfFile))
                SDF = null;
            else
            {
                try
                {
                    // sdf file is set
                    if (string.Equals(Path.GetExtension(SPEOptions.Instance.MostRecentProjectOrSdfFile), ".nivssdf", StringComparison.OrdinalIgnoreCase))
                    {
                        SDF = new SystemDefinition(SPEOptions.Instance.MostRecentProjectOrSdfFile);
                    }
                    // project file is set
                    else
                    {
                        using (DocumentType projectDocumentType = new DocumentType())
                        {
                            string message;
                            // The load message is not inspected, so failures reach the catch below
                            // only as exceptions.
                            projectDocumentType.LoadSystemStorageFile(SPEOptions.Instance.MostRecentProjectOrSdfFile, "pack://application:,,,/NationalInstruments.VeriStand.SystemStorage;component/System Definition.xsd", out message);
                            SDF = new SystemDefinition(GetSDFNameFromProject(projectDocumentType));
                            // Hidden channels are stored in the project, so they are applied only
                            // on this branch. A directly chosen SDF is used unmarked.
                            ApplyHiddenChannelsFlag(projectDocumentType, SDF);
                        }
                    }
                }
                catch
                {
                    // Any load failure drops the SDF and clears the option, so the failing path
                    // does not stay selected.
                    SDF = null;
                    SPEOptions.Instance.MostRecentProjectOrSdfFile = string.Empty;
                }
            }

            // The list is refilled after every update, including failures, so it always matches
            // the current SDF or is empty.
            fullTargetNames.Clear();

            // If an SDF is not loaded, the channel property editor can't populate with channels
            if (this.SDF != null && this.SDF.Root != null)
            {
                foreach (object name in from target in this.SDF.Root.GetTargets().GetTargetList() select target.Name)
                   fullTargetNames.Add(name);
            }
        }

        /// <summary>
        /// Returns the path to the sdf file referenced in the given project
        /// </summary>
        /// <param name="projectDocumentType"> DocumentType of the project </param>
        /// <returns> absolute sdf path </returns>
        private string GetSDFNameFromProject(DocumentType projectDocumentType)
        {
            DependentFilePropertyType dependentFileType;
            string filePath, fileName, pharLauncher, launchParams, stdOut;
            bool launch;

            // Takes the first node carrying the SDF file type id. Of the outputs, only the path
            // and its path type are used.
            projectDocumentType.Item.FindNodeMatchGUID(KSdfFileGuid, false)[0].GetDependentFileValue(KSdfFileNamePropertyName, out filePath, out dependentFileType, out fileName, out launch, out pharLauncher, out launchParams, out stdOut);

            // A stored path may be relative; it is resolved against the project file's folder.
            return SystemStorage.Utilities.PathTypePairToAbsolutePath(filePath, dependentFileType, Path.GetDirectoryName(SPEOptions.Instance.MostRecentProjectOrSdfFile));
        }
        /// <summary>
        /// Applies the hidden channel flag to the provided SDF document. 
        /// </summary>
        /// <param name="projectDoc">Project with the hidden channel settings</param>
        /// <param name="sdf">SDF that needs to be marked up</param>
        private void ApplyHiddenChannelsFlag(DocumentType projectDoc, SystemDefinition sdf)
        {
            // Uses the first workspace node. If that node has no hidden-channels property, nothing
            // is marked.
            BaseNodeType[] workspaceNode = projectDoc.Item.FindNodeMatchGUID(KWorkspaceGuid, false);
            string[] hiddenNodePaths;
            List<string> hiddenParameterNames = new List<string>();

            if (workspaceNode[0].GetStringArrayProperty(KHiddenChannelsPropertyName, out hiddenNodePaths))
            {
                foreach (string nodePath in hiddenNodePaths)
                {
                    BaseNode targetNode;
                    // Paths that are not found in the SDF are skipped.
                    if (sdf.Root.FindNodeByPath(nodePath, out targetNode))
                    {
                        ModelParameter targetParameter = targetNode as ModelParameter;
                        // A parameter whose expression splits into a single path element is hidden
                        // by expression, so every model parameter in every target that shares it
                        // is marked below. Any other found node is flagged directly.
                        if (targetParameter != null && StringArrayToNodePathUtils.NodePathToStringArray(targetParameter.Expression).Length == 1)
                        {
                            hiddenParameterNames.Add(targetParameter.Expression);
                        }
                        else
                        {
                            targetNode.BaseNodeType.SetBooleanProperty(KHiddenFlagPropertyName, true);
                        }
                    }
                }

                // The model scan runs only when such parameters were collected.
                if (hiddenParameterNames.Count > 0)
                {
                    foreach (SystemDefinitionAPI.Target target in sdf.Root.GetTargets().GetTargetList())
                    {
                        foreach (Model model in target.GetSimulationModels().GetModels().GetModels())
                        {
                            foreach (ModelParameter param in model.GetParametersSection().GetParameters())
                            {
                                if (hiddenParameterNames.Contains(param.Expression))
                                {
                                    param.BaseNodeType.SetBooleanProperty(KHiddenFlagPropertyName, true);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using Utility = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Utilities;
using Microsoft.Win32;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// View Model for a .nivsseq document.
    /// </summary>
    internal class StimulusDocumentViewModel : DocumentViewModel
    {
        private int builtInExpressionCount;
        private RealTimeSequence ownedSequence;

        private IList<BaseNodeViewModel> documentAsList;
        private IList<BaseNodeViewModel> codeAsList;
        private IList<BaseNodeViewModel> variablesAsList;
        private IList<BaseNodeViewModel> referencesAsList;
        /// <summary>
        /// Mirrors the declarations and references that feed editor suggestions. Position i here
        /// pairs with position i + builtInExpressionCount in speSenseSequenceItems. Every index
        /// lookup below depends on that pairing, so each node added here needs exactly one item
        /// appended for it.
        /// </summary>
        private ObservableCollection<BaseNode> speSenseNodes;
        private List<VSenseData> speSenseSequenceItems; // expressions

        public StimulusDocumentViewModel()
            : this(new RealTimeSequence("Pass", new BooleanValue(false)))
        {
            // Every View Model has an associated BaseNode.  A new sequence has not been saved yet, so
            // mark it as having unsaved changes and generate its unsaved name.
            SetUnsavedChanges();
            GenerateUnsavedName();
        }

        public StimulusDocumentViewModel(string fileNamePath)
            : this(new RealTimeSequence(fileNamePath, false))
        {
            DocumentFilePath = fileNamePath;
        }

        public StimulusDocumentViewModel(RealTimeSequence node) : base(node)
        {
            // Validate input parameter
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Copying leaves the shared static list untouched when this document appends, replaces
            // or removes items.
            speSenseSequenceItems = new List<VSenseData>(VSenseStaticExpressions.Instance.StaticVSenseItems);
            // Built-in items occupy the front of the list. With 40 built-ins, the node at position
            // 2 in speSenseNodes maps to item 42.
            builtInExpressionCount = speSenseSequenceItems.Count;
            speSenseNodes = new ObservableCollection<BaseNode>();
            // Subscribed before InitialPopulationOfVSenseNodes so that the nodes added there also
            // produce their suggestion items.
            speSenseNodes.CollectionChanged += VSenseNodes_CollectionChanged;

            // Must be set before the registration and population steps below, which read the
            // sequence through this field.
            ownedSequence = node;

            // Setup the event handler for sequence changes
            RegisterVSenseSourceItemsChangedEvents();

            // Update the list of VSense sequence items
            InitialPopulationOfVSenseNodes();

            SingleSelectedNode = this;

            // Initialize the lists of view models
            InitializeLists();

            // Runs after InitializeLists because it walks codeAsList, which is null until then.
            UpdateInstructionLineNumberOfAllBaseNodeViewModels();
            IsExpanded = true;
        }

        /// <summary>
        /// Gets Document Name
        /// </summary>
        /// <value>value</value>
        /// <returns>.nivsseq Document name.</returns>
        public static string StimulusDocumentTypeName
        {
            get
            {
                return GetString(ResXKeys.SPERealTimeSequenceDocumentName);
            }
        }

        /// <summary>
        /// Gets the VSense Sequence items.
        /// </summary>
        public List<VSenseData> VSenseSequenceItems
        {
            get
            {
                // The live list is returned, so callers see later additions and in-place edits.
                return speSenseSequenceItems;
            }
        }

        /// <summary>
        /// Gets Collection of documents.
        /// </summary>
        /// <value>value</value>
        /// <returns>Collection of documents.</returns>
        public IList<BaseNodeViewModel> DocumentAsList
        {
            get
            {
                return this.documentAsList;
            }
        }

        /// <summary>
        /// Gets the code statements list.
        /// </summary>
        /// <value>value</value>
        /// <returns>BaseNode statements</returns>
        public IList<BaseNodeViewModel> CodeAsList
        {
            get
            {
                return this.codeAsList;
            }
        }

        /// <summary>
        /// Gets the variables list.
        /// </summary>
        /// <value>value</value>
        /// <returns>BaseNode variables</returns>
        public IList<BaseNodeViewModel> VariablesAsList
        {
            get
            {
                return this.variablesAsList;
            }
        }

        /// <summary>
        /// Gets the Generic view model of return type.
        /// </summary>
        /// <value>value</value>
        /// <returns>BaseNode generic view model</returns>
        public IList<GenericViewModel> ReturnTypeAsList
        {
            get
            {
                // A fresh empty list on every read; anything added to it is not kept.
                return new List<GenericViewModel>();
            }
        }

        /// <summary>
        /// Gets the Reference view model objects.
        /// </summary>
        /// <value>value</value>
        /// <returns>BaseNode references</returns>
        public IList<BaseNodeViewModel> ReferencesAsList
        {
            get
            {
                return this.referencesAsList;
            }
        }

        public override string DocumentTypeName
        {
            get
            {
                return GetString(ResXKeys.SPERealTimeSequenceDocumentName);
            }
        }

        protected override string DocumentFileExtension
        {
            get
            {
                return "nivsseq";
            }
        }

        /// <summary>
        /// Factory method for creating a view model.
        /// </summary>
        /// <param name="node">BaseNode to use for creating the view model</param>
        /// <returns>a view model</returns>
        public static StimulusDocumentViewModel CreateViewModel(RealTimeSequence node)
        {
            StimulusDocumentViewModel viewModel = new StimulusDocumentViewModel(node);
            return viewModel;
        }

        public void AddReferenceCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // References cannot be added while the sequence is running or paused.
            e.CanExecute = HasValidLicense && !(RunStatus || PauseStatus);
        }

        public void RenameIdentifierCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasValidLicense;
        }

        public void RenameIdentifierCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Not implemented yet");
        }

        public void AddReferenceCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = this.ResXResourceManager[ResXKeys.AddReferencePathBrowserDialogTitle];
            // Placeholders 0 and 1 are the extensions and 2 is the localized type name, giving
            // "Name (*.nivsseq; *.csv)|*.nivsseq;*.csv".
            fileDialog.Filter = String.Format(
                CurrentCultureInfo.GetActiveUICulture(),
                "{2} (*{0}; *{1})|*{0};*{1}",
                ".nivsseq",
                ".csv",
                this.ResXResourceManager[ResXKeys.AddReferencePathBrowserDialogFileTypeName]);
            fileDialog.CheckFileExists = true;
            fileDialog.CheckPathExists = true;
            // Each selected file becomes its own reference with its own alias.
            fileDialog.Multiselect = true;
            fileDialog.InitialDirectory = SPEOptions.Instance.MostRecentFolder;
            
            if (fileDialog.ShowDialog() == true)
            {
                foreach (string fileName in fileDialog.FileNames)
                {
                    // Set default alias name as file name without path and extension.
                    string sequenceAlias = FindUnusedSequenceAlias(Utility.ConvertToValidIdentifier(Path.GetFileNameWithoutExtension(fileName)));

                    // An empty alias throws out of the command. References already added for
                    // earlier files in the same selection stay in place.
                    if (!String.IsNullOrEmpty(sequenceAlias))
                    {
                        (this.OwnedBaseNode as RealTimeSequence).References.AddReference(new Reference(sequenceAlias, fileName));
                    }
                    else
                    {
                        throw new Exception(GetString(ResXKeys.InvalidFileName));
                    }
                }
            }
        }

        public void ItemPaletteReplaceCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // As the return value's replace does, each selected declaration takes the chosen
            // type's default value (its own copy) and keeps its name.
            AbstractDeclaration replacement = e.Parameter as AbstractDeclaration;
            foreach (BaseNodeViewModel node in this.SelectedNodes)
            {
                if (replacement != null && node.OwnedBaseNode is AbstractDeclaration)
                {
                    (node.OwnedBaseNode as AbstractDeclaration).DefaultValue = ((AbstractDeclaration)replacement.Clone()).DefaultValue;
                    node.RaiseDerivedPropertyChanges("OwnedNode");
                    node.ForceRefreshObjectPropertyList();
                }
            }
        }

        public void ItemPaletteReplaceCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no Document, CanExecute is not assigned and keeps its default of false.
            if (this.Document != null)
            {
                e.CanExecute = this.Document.HasValidLicense;
            }
        }

        /// <summary>
        /// Saves the document to the specified file.
        /// </summary>
        /// <param name="fileNamePath">File Name Path</param>
        public override void SaveDocument(string fileNamePath)
        {
            // The flag is cleared and the file is listed as recent only after SaveSequence
            // returns. If it throws, the document still counts as unsaved.
            ownedSequence.SaveSequence(fileNamePath);
            UnsavedChanges = false;
            SPEOptions.Instance.AddItemToMostRecentFileList(fileNamePath);
        }

        /// <summary>
        /// Unsubscribes from the singleton cache first. Otherwise that event would keep this
        /// instance reachable and keep calling Stimulus_DocumentsChanged after the lists below are
        /// nulled.
        /// </summary>
        public override void Dispose()
        {
            // Make sure to unsubscribe stimulus documents changed event
            Caches.Instance.Stimulus.DocumentsChanged -= Stimulus_DocumentsChanged;

            // Referenced sequences that stay cached drop the signature handlers as well. A
            // reference can hook its sequence twice (once when it opens it into the cache, once
            // for its suggestion), so the removal runs twice; removing a missing handler does
            // nothing.
            foreach (DocumentViewModel cachedDocument in Caches.Instance.Stimulus.Documents)
            {
                Stimulus_DocumentsChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, cachedDocument), null);
                Stimulus_DocumentsChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, cachedDocument), null);
            }

            if (documentAsList != null)
            {
                documentAsList.Clear();
            }

            if (codeAsList != null)
            {
                codeAsList.Clear();
            }

            if (referencesAsList != null)
            {
                referencesAsList.Clear();
            }

            if (variablesAsList != null)
            {
                variablesAsList.Clear();
            }

            if (speSenseSequenceItems != null)
            {
                VSenseSequenceItems.Clear();
            }

            if (speSenseNodes != null)
            {
                speSenseNodes.Clear();
            }

            codeAsList = null;
            referencesAsList = null;
            variablesAsList = null;
            speSenseNodes = null;
            speSenseSequenceItems = null;

            // Base disposal runs last, after this class has released its own lists.
            base.Dispose();
        }

        internal override void UpdateInstructionLineNumberOfAllBaseNodeViewModels()
        {
            // Only codeAsList is tested. referencesAsList and variablesAsList are created and
            // nulled together with it, so they are non-null whenever it is.
            if (codeAsList != null)
            {
                // Offset documwnt tab header
                int lineOffset = 1;

                // Using line 1 of tab for document line
                InstructionLineNumber = 1;

                // For Code, references and variables we use a previously determined compile time offset
                // An offset was used instead of delayed evaluation due to a problem with different line counts in the code editor tab
                foreach (BaseNodeViewModel node in codeAsList)
                {
                    lineOffset += node.UpdateCodeLineNumbersChildren(InstructionLineNumber + lineOffset);
                }

                // References and variables are numbered on their own tabs, so each restarts at 1
                // without adding InstructionLineNumber.
                lineOffset = 1;

                foreach (BaseNodeViewModel node in referencesAsList)
                {
                    lineOffset += node.UpdateCodeLineNumbersChildren(lineOffset);
                }

                lineOffset = 1;

                foreach (BaseNodeViewModel node in variablesAsList)
                {
                    lineOffset += node.UpdateCodeLineNumbersChildren(lineOffset);
                }
            }
        }

        /// <summary>
        /// Initializes the lists of BaseNodeViewModels
        /// </summary>
        private void InitializeLists()
        {
            // Instantiate lists
            this.documentAsList = new List<BaseNodeViewModel>();
            // The variables list has a fixed order: return section, parameters, locals, channel
            // references.
            this.variablesAsList = new List<BaseNodeViewModel>();
            this.referencesAsList = new List<BaseNodeViewModel>();
            this.codeAsList = new List<BaseNodeViewModel>();

            // Add This Document
            this.documentAsList.Add(this);

            // Wrapper around BaseNode to make default viewmodel look nicer
            this.variablesAsList.Add(new GenericViewModel(
                    FindBaseNodeViewModelFromOwnedNodeDeep((OwnedBaseNode as RealTimeSequence).Variables.ReturnType),
                    this.ResXResourceManager[ResXKeys.ReturnVariableSection],
                    "Return Variable Section",
                    null));

            this.variablesAsList.Add(FindBaseNodeViewModelFromOwnedNodeDeep((OwnedBaseNode as RealTimeSequence).Variables.Parameters));
            this.variablesAsList.Add(FindBaseNodeViewModelFromOwnedNodeDeep((OwnedBaseNode as RealTimeSequence).Variables.LocalVariables));
            this.variablesAsList.Add(FindBaseNodeViewModelFromOwnedNodeDeep((OwnedBaseNode as RealTimeSequence).Variables.ChannelReferences));

            // Reference must be explicitly referenced instead of called through abstract class for reference nickname to work
            this.referencesAsList.Add(FindChildBaseNodeViewModelFromOwnedChild((OwnedBaseNode as RealTimeSequence).References));

            // Put statements in statements list
            foreach (BaseNode statement in (OwnedBaseNode as RealTimeSequence).Code.Children)
            {
                // Statements without a view model are left out, so codeAsList can be shorter than
                // the Code children.
                BaseNodeViewModel statementViewModel = FindBaseNodeViewModelFromOwnedNodeDeep(statement);
                
                if (statementViewModel != null)
                {
                    this.codeAsList.Add(statementViewModel);
                }
            }
        }

        /// <summary>
        /// Helps generates a non-colliding Sequence Reference nickname
        /// Name is not guaranteed to be unique if suggestedAlias has a number concatenated to it.  This function seeks to minimize the number of steps to determine an unused nickname
        /// </summary>
        /// <param name="suggestedAlias">suggested name</param>
        /// <returns>unique alias</returns>
        private string FindUnusedSequenceAlias(string suggestedAlias)
        {
            // get collection of References
            ReadOnlyObservableCollection<BaseNode> collection = (OwnedBaseNode as RealTimeSequence).References.Children;

            // count is both the retry counter and the suffix, and suffixes accumulate. If "Seq" is
            // taken, the next try is "Seq_1"; if that is also taken, the next is "Seq_1_2", not
            // "Seq_2". Each try is longer than every earlier one, so the loop ends once no
            // existing alias matches. With no references, the suggestion comes back unchanged.
            int count = 0;
            bool isUnused = true;
            do
            {
                // Start checking for next suggested name
                isUnused = true;

                // if on second time throughput of loop
                if (count > 0)
                {
                    // create new suggested alias, alias_number
                    // guaranteed to be unique after a few iterations - even if the number is not the first concatenated number after the name
                    suggestedAlias += "_" + count.ToString();
                }

                // loop through list of references
                foreach (BaseNode reference in collection)
                {
                    // if match found, exit loop quicker, and increment count
                    // we do not guarantee to find a unique nickname after the FIRST concatenated number, but
                    // we will now use minmal number of steps determine a unused nickname (instead of 0 then 1 then 2 then 3 steps).
                    if ((reference as Reference).Alias == suggestedAlias)
                    {
                        count++;
                        isUnused = false;
                        break;
                    }
                }
            } while(!isUnused);

            // return collision free name
            return suggestedAlias;
        }

        /// <summary>
        /// The three variable collections and References share one handler that keeps speSenseNodes
        /// in step with them. The return type is a single node rather than a collection, so only
        /// its property changes are watched.
        /// </summary>
        private void RegisterVSenseSourceItemsChangedEvents()
        {
            (this.ownedSequence.Variables.LocalVariables.Children as INotifyCollectionChanged).CollectionChanged += StimulusDocumentViewModel_VariablesReferenceChanged;
            (this.ownedSequence.Variables.Parameters.Children as INotifyCollectionChanged).CollectionChanged += StimulusDocumentViewModel_VariablesReferenceChanged;
            (this.ownedSequence.Variables.ChannelReferences.Children as INotifyCollectionChanged).CollectionChanged += StimulusDocumentViewModel_VariablesReferenceChanged;
            this.ownedSequence.Variables.ReturnType.PropertyChanged += Symbols_PropertyChanged;
            (this.ownedSequence.References.Children as INotifyCollectionChanged).CollectionChanged += StimulusDocumentViewModel_VariablesReferenceChanged;
            // Removed again in Dispose.
            Caches.Instance.Stimulus.DocumentsChanged += Stimulus_DocumentsChanged;
        }

        private void InitialPopulationOfVSenseNodes()
        {
            // Each child gets its PropertyChanged hook here. The return type, added last, gets
            // none here because RegisterVSenseSourceItemsChangedEvents already hooked it. At
            // construction its suggestion is therefore the final item.
            foreach (BaseNode node in this.ownedSequence.Variables.LocalVariables.Children)
            {
                this.speSenseNodes.Add(node);
                node.PropertyChanged += Symbols_PropertyChanged;
            }

            foreach (BaseNode node in this.ownedSequence.Variables.Parameters.Children)
            {
                this.speSenseNodes.Add(node);
                node.PropertyChanged += Symbols_PropertyChanged;
            }

            foreach (BaseNode node in this.ownedSequence.Variables.ChannelReferences.Children)
            {
                this.speSenseNodes.Add(node);
                node.PropertyChanged += Symbols_PropertyChanged;
            }

            foreach (BaseNode node in this.ownedSequence.References.Children)
            {
                // check for self reference
                if (!speSenseNodes.Contains(node) && !node.Root.Equals(this.ownedSequence.Root))
                {
                    this.speSenseNodes.Add(node);
                    node.PropertyChanged += Symbols_PropertyChanged;
                }
            }

            // Seed the collection with the return type that exists by default.
            this.speSenseNodes.Add(ownedSequence.Variables.ReturnType);
        }

        private List<ParameterData> GetParameterVariablesFromSequence(RealTimeSequence sequence)
        {
            List<ParameterData> parameterDatas = new List<ParameterData>();
            // The cast in the foreach throws InvalidCastException if a child is not a
            // ParameterDeclaration. Each default value is wrapped in a one-element array.
            foreach (ParameterDeclaration parameterDeclaration in sequence.Variables.Parameters.Children)
            {
                DataValue[] defaultValues = new DataValue[] { parameterDeclaration.DefaultValue };
                parameterDatas.Add(new ParameterData(
                    parameterDeclaration.Identifier, parameterDeclaration.Description, defaultValues));
            }

            return parameterDatas;
        }

        private DataValue[] GetReturnValuesFromSequence(RealTimeSequence sequence)
        {
            return new DataValue[] { sequence.Variables.ReturnType.DefaultValue };
        }

        /// <summary>
        /// Returns positions in speSenseNodes, not in VSenseSequenceItems; callers add
        /// builtInExpressionCount. Several aliases of the same path yield several positions, and
        /// none yields an empty array.
        /// </summary>
        private int[] FindVSenseSequenceReferencesByPath(RealTimeSequence sequence)
        {
            List<int> usedIndexes = new List<int>();
            int index = 0;
            foreach (var symbol in this.speSenseNodes)
            {
                if (symbol is Reference && (symbol as Reference).Path == sequence.FilePath)
                {
                    usedIndexes.Add(index);
                }

                index++;
            }

            return usedIndexes.ToArray();
        }

        /// <summary>
        /// Updates the VSense data of every reference to the sequence that contains the node.
        /// </summary>
        /// <param name="node">the base node to start with.</param>
        /// <returns>Always false.</returns>
        private bool UpdateReferenceVSenseData(BaseNode node)
        {
            // A null node, or one whose root is not a RealTimeSequence, changes nothing.
            if (node != null)
            {
                RealTimeSequence sequenceToUpdate = node.Root as RealTimeSequence;
                if (sequenceToUpdate != null)
                {
                    int[] referenceIndexes = FindVSenseSequenceReferencesByPath(sequenceToUpdate);
                    
                    foreach (int index in referenceIndexes)
                    {
                        Reference reference = this.speSenseNodes[index] as Reference;
                        int referenceIndex = index + builtInExpressionCount;

                        // The whole entry is replaced, so the parameter list and return values are
                        // rebuilt from the current state of the referenced sequence.
                        this.VSenseSequenceItems[referenceIndex] = new VSenseData(
                            Op.CallReferencedSequence,
                            reference.Alias,
                            sequenceToUpdate.Description,
                            GetParameterVariablesFromSequence(sequenceToUpdate),
                            GetReturnValuesFromSequence(sequenceToUpdate));

                        NotifyPropertyChanged("VSenseSequenceItems");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Follows documents being opened or closed in the cache. When such a document is the
        /// target of one of this sequence's references, its parameter collection and each parameter
        /// are hooked on Add and unhooked on Remove, which also unhooks the return value and the
        /// sequence. Signature changes then refresh the matching call suggestions. With no
        /// references, e.Element is never read.
        /// </summary>
        private void Stimulus_DocumentsChanged(object sender, CollectionChangeEventArgs e, ObservableCollection<DocumentViewModel> openDocuments)
        {
            RealTimeSequence sequence = null;

            switch (e.Action)
            {
                case CollectionChangeAction.Add:
                    foreach (Reference reference in ownedSequence.References.Children)
                    {
                        sequence = (e.Element as StimulusDocumentViewModel).ownedSequence;
                        if (sequence.FilePath == reference.Path)
                        {
                            (sequence.Variables.Parameters.Children as INotifyCollectionChanged).CollectionChanged += ParameterVariables_CollectionChanged;
                            foreach (BaseNode parameter in sequence.Variables.Parameters.Children)
                            {
                                (parameter as ParameterDeclaration).PropertyChanged += SubSequenceSignatureChanged_PropertyChanged;
                            }
                        }
                    }
                    break;
                case CollectionChangeAction.Remove:
                    foreach (Reference reference in ownedSequence.References.Children)
                    {
                        sequence = (e.Element as StimulusDocumentViewModel).ownedSequence;
                        if (sequence.FilePath == reference.Path)
                        {
                            (sequence.Variables.Parameters.Children as INotifyCollectionChanged).CollectionChanged -= ParameterVariables_CollectionChanged;
                            foreach (BaseNode parameter in sequence.Variables.Parameters.Children)
                            {
                                (parameter as ParameterDeclaration).PropertyChanged -= SubSequenceSignatureChanged_PropertyChanged;
                            }

                            // The suggestion of a reference also hooked the return value and the
                            // sequence itself.
                            sequence.Variables.ReturnType.PropertyChanged -= SubSequenceSignatureChanged_PropertyChanged;
                            sequence.PropertyChanged -= SubSequenceSignatureChanged_PropertyChanged;
                        }
                    }
                    break;
            }
        }

        private void StimulusDocumentViewModel_VariablesReferenceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // The hook is attached before the node is added. Adding it appends its
                        // suggestion at the end through VSenseNodes_CollectionChanged, so item
                        // order follows arrival rather than the order in the sequence.
                        foreach (BaseNode node in e.NewItems)
                        {
                            // A reference to this document's own file gets no suggestion, as at
                            // load, so it joins neither list and the pairing holds.
                            if (node is Reference && (node as Reference).Path == DocumentFilePath)
                            {
                                continue;
                            }

                            // Hook up to notifications for the node itself
                            node.PropertyChanged += Symbols_PropertyChanged;
                            speSenseNodes.Add(node);
                        }

                        break;
                    }

                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (BaseNode node in e.OldItems)
                        {
                            node.PropertyChanged -= Symbols_PropertyChanged;
                            // Removing raises a Remove event whose OldStartingIndex is this node's
                            // position in speSenseNodes. VSenseNodes_CollectionChanged uses it to
                            // drop the paired item.
                            speSenseNodes.Remove(node);
                        }

                        break;
                    }

                case NotifyCollectionChangedAction.Reset:
                    {
                        // A reset of any one source collection unhooks and clears the nodes from
                        // all sources, then adds again the nodes the sources hold now, with the
                        // return type's own hook.
                        foreach (BaseNode node in speSenseNodes)
                        {
                            node.PropertyChanged -= Symbols_PropertyChanged;
                        }

                        speSenseNodes.Clear();
                        InitialPopulationOfVSenseNodes();
                        this.ownedSequence.Variables.ReturnType.PropertyChanged += Symbols_PropertyChanged;

                        break;
                    }
            }
        }

        private void VSenseNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        try
                        {
                            // Each declaration kind maps to its own Op. An exception anywhere in
                            // this loop is caught below and ends processing of the remaining new
                            // items without any report.
                            foreach (BaseNode node in e.NewItems)
                            {
                                if (node is ParameterDeclaration)
                                {
                                    ParameterDeclaration declaration = (node as ParameterDeclaration);
                                    this.VSenseSequenceItems.Add(new VSenseData(Op.Parameter, declaration.Identifier, node.Description));
                                }
                                else if (node is LocalDeclaration)
                                {
                                    LocalDeclaration declaration = (node as LocalDeclaration);
                                    this.VSenseSequenceItems.Add(new VSenseData(Op.Local, declaration.Identifier, node.Description));
                                }
                                else if (node is ChannelReferenceDeclaration)
                                {
                                    ChannelReferenceDeclaration declaration = (node as ChannelReferenceDeclaration);
                                    this.VSenseSequenceItems.Add(new VSenseData(Op.Channel, declaration.Identifier, node.Description));
                                }
                                else if (node is ReturnDeclaration)
                                {
                                    ReturnDeclaration declaration = (node as ReturnDeclaration);
                                    this.speSenseSequenceItems.Add(new VSenseData(Op.Return, declaration.Identifier, node.Description));
                                }
                                else if (node is Reference)
                                {
                                    Reference reference = (node as Reference);
                                    if (reference.Path != DocumentFilePath)
                                    {
                                        RealTimeSequence sequenceToModify = (RealTimeSequence)Caches.Instance.Stimulus.GetDocument(reference.Path).OwnedBaseNode;
                                        if (sequenceToModify != null)
                                        {
                                            (sequenceToModify.Variables.Parameters.Children as INotifyCollectionChanged).CollectionChanged += ParameterVariables_CollectionChanged;
                                            foreach (BaseNode parameter in sequenceToModify.Variables.Parameters.Children)
                                            {
                                                (parameter as ParameterDeclaration).PropertyChanged += SubSequenceSignatureChanged_PropertyChanged;
                                            }

                                            sequenceToModify.Variables.ReturnType.PropertyChanged += SubSequenceSignatureChanged_PropertyChanged;
                                            sequenceToModify.PropertyChanged += SubSequenceSignatureChanged_PropertyChanged;

                                            this.VSenseSequenceItems.Add(new VSenseData(
                                                Op.CallReferencedSequence,
                                                reference.Alias,
                                                sequenceToModify.Description,
                                                GetParameterVariablesFromSequence(sequenceToModify),
                                                GetReturnValuesFromSequence(sequenceToModify)));

                                            NotifyPropertyChanged("VSenseSequenceItems");
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }

                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (BaseNode node in e.OldItems)
                        {
                            try
                            {
                                // Each Remove from speSenseNodes carries one item, and the paired
                                // item sits builtInExpressionCount past its old position. An index
                                // past the end is ignored.
                                this.VSenseSequenceItems.RemoveAt(e.OldStartingIndex + builtInExpressionCount);
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                            }
                        }

                        NotifyPropertyChanged("VSenseSequenceItems");

                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // Clearing the nodes drops their items, which follow the built-ins.
                        while (this.VSenseSequenceItems.Count > builtInExpressionCount)
                        {
                            this.VSenseSequenceItems.RemoveAt(builtInExpressionCount);
                        }

                        NotifyPropertyChanged("VSenseSequenceItems");
                        break;
                    }
            }
        }

        /// <summary>
        /// Raised by a referenced sequence's parameter collection. Any one added or removed
        /// declaration is enough, because only its Root is used to find the sequence whose entry is
        /// rebuilt.
        /// </summary>
        private void ParameterVariables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ParameterDeclaration declaration = null;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (var item in e.NewItems)
                        {
                            (item as ParameterDeclaration).PropertyChanged += SubSequenceSignatureChanged_PropertyChanged;
                        }

                        declaration = e.NewItems[0] as ParameterDeclaration;
                        break;
                    }

                case NotifyCollectionChangedAction.Remove:
                // For a Reset, OldItems is null, so declaration stays null and no entry is
                // rebuilt.
                case NotifyCollectionChangedAction.Reset:
                    {
                        if (e.OldItems != null)
                        {
                            foreach (var item in e.OldItems)
                            {
                                (item as ParameterDeclaration).PropertyChanged -= SubSequenceSignatureChanged_PropertyChanged;
                            }

                            declaration = e.OldItems[0] as ParameterDeclaration;
                        }

                        break;
                    }
            }

            UpdateReferenceVSenseData(declaration);
        }

        private void SubSequenceSignatureChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names are compared lower-cased, so "Identifier" and "identifier" both match. The
            // sender may be a parameter, the return type or the sequence itself; each resolves to
            // the same Root.
            switch (e.PropertyName.ToLower())
            {
                case "identifier":
                case "description":
                case "alias":
                    {
                        UpdateReferenceVSenseData(sender as BaseNode);
                        break;
                    }
            }
        }

        private void Symbols_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BaseNode node = sender as BaseNode;
            if (node != null)
            {
                // Position in speSenseNodes plus the built-ins gives the paired item.
                int index = speSenseNodes.IndexOf(node) + builtInExpressionCount;

                switch (e.PropertyName.ToLower())
                {
                    case "identifier":
                        {
                            AbstractDeclaration declaration = node as AbstractDeclaration;
                            if (declaration != null)
                            {
                                // The item is edited in place. The list itself raises no change
                                // event, so this property notification is what refreshes the
                                // editor.
                                VSenseSequenceItems[index].Name = declaration.Identifier;
                                NotifyPropertyChanged("VSenseSequenceItems");
                            }
                            else
                            {
                                NationalInstruments.VeriStand.Internal.Debugging.Print2Screen("BaseNode could not transformed to an Abstract Declaration (Identifier)");
                            }

                            break;
                        }

                    case "description":
                        {
                            VSenseSequenceItems[index].Description = node.Description;
                            NotifyPropertyChanged("VSenseSequenceItems");
                            break;
                        }

                    case "alias":
                        {
                            if (node is Reference)
                            {
                                VSenseSequenceItems[index].Name = (node as Reference).Alias;
                                NotifyPropertyChanged("VSenseSequenceItems");
                            }
                            else
                            {
                                NationalInstruments.VeriStand.Internal.Debugging.Print2Screen("BaseNode could not transformed to a Reference (Alias)");
                            }

                            break;
                        }
                }
            }
        }
    }
}

/*
 * Wraps one node of a real-time sequence or stimulus profile tree as a WPF view model. It supplies
 * the tree's label, glyph, tooltip, line number and expansion and selection state, and builds its
 * child view models and property list only when they are first read. The constructor chooses which
 * node supplies the children and subscribes to change events so edits mark the owning document
 * unsaved; Dispose detaches those same handlers. CreateViewModel is the factory that picks the
 * view model subtype for a node, and Children uses it to wrap each child. Drag-and-drop and
 * palette insertion share one path: DetermineValidDropEffects decides where a node may go, then
 * InsertNode converts it (PromoteNode), renames it to avoid clashes (MakeUniqueName), inserts it
 * and selects the resulting view model. Insert menus are built from a static built-in palette and
 * pruned by the same drop rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using Expression = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Expression;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Data;
using System.Globalization;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Reflection;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using NationalInstruments.VeriStand.Internal;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using NationalInstruments.VeriStand.ResXResourceManager;
using System.IO;
namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class BaseNodeViewModel : ViewModelBase<BaseNode>, IContextHelpData
    {
        /// <summary>
        /// Shared by every instance and created once in the static constructor; GetString, the
        /// ResXResourceManager property and the label getters all read their text through it.
        /// </summary>
        private static ResXResourceManager.ResXResourceManager resXResourceManager;
        //Common used properties
        private static BuiltInPaletteModel builtInPalette;

        /// <summary>
        /// A value of 0 means "not yet numbered": the InstructionLineNumber getter treats 0 as a
        /// request to renumber the whole document.
        /// </summary>
        private int instructionLineNumber;
        /// <summary>
        /// The node whose Children are shown as this view model's children. It is OwnedNode itself,
        /// the Body of a case, task or code section, or null for local and return declarations.
        /// </summary>
        private BaseNode childOwningNode;

        private DocumentViewModel document;
        /// <summary>
        /// Built on the first read of Children. It is reset to null whenever ChildOwningNode
        /// changes, so the next read rebuilds it from the new source.
        /// </summary>
        private WrappedReadOnlyCollection<BaseNodeViewModel, BaseNode> children;
        /// <summary>
        /// Header for the sequence-palette insert menu, read from resources in the constructor;
        /// PopulateBaseNodePrimitiveItemMenu uses it instead of its header argument.
        /// </summary>
        private string defaultItemPaletteMenuParentHeader;
        private bool isExpanded;
        /// <summary>
        /// Backing field for IsSelectedCustomBaseNodeViewModel. SilentlyUnselectItem and
        /// DeselectItemWithoutTriggeringTheReevaluationOfSelectedNodes write it directly so that
        /// the document's selection list is not updated.
        /// </summary>
        private bool isSelectedBaseNodeViewModel;

        /// <summary>
        /// Mutable list behind readonlyObjectPropertyList. It is cleared by refreshes and disposed
        /// in Dispose.
        /// </summary>
        private ObjectPropertyList objectPropertyList;
        /// <summary>
        /// Cached read-only view of objectPropertyList. Setting it to null makes the next
        /// ObjectProperties read build a new list.
        /// </summary>
        private ReadOnlyObservableCollection<ObjectPropertyItem> readonlyObjectPropertyList;
        /// <summary>
        /// Created lazily by the Refresh getter, and only when the owned node is a
        /// RealTimeSequenceCallStep.
        /// </summary>
        private DelegateCommand refreshCommand;


        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so every
        /// instance finds the resources and palette already loaded.
        /// </summary>
        static BaseNodeViewModel()
        {
            // Construct and load the Resource Manager
            if (resXResourceManager == null)
            {
                // Merges the base node, path browser and context menu resource sets, so every key
                // used in this class resolves through a single lookup.
                resXResourceManager = UIUtilities.CreateResXResourceManager(new List<ResXFileInfo>()
                    {
                        new ResXFileInfo("Static_BaseNode", true),
                        new ResXFileInfo("Static_PathBrowser", true),
                        new ResXFileInfo("Static_ContextMenu", true)
                    }, false);
            }

            if (builtInPalette == null)
            {
                builtInPalette = new BuiltInPaletteModel();
                // Fills the palette folders before any menu is built.
                // PopulateBaseNodePrimitiveItemMenu reads SequenceRootFolder and
                // PopulateBaseNodeStepsItemMenu reads StimulusProfileRootFolder from this one
                // shared instance.
                builtInPalette.ReloadPalettes();
            }
        }

        /// <summary>
        /// Requires a node. owningDocument may be null only when the object being built is itself a
        /// DocumentViewModel; any other type throws ArgumentNullException. Subclasses run this
        /// before their own constructor body, so every field set here is in place when they
        /// continue.
        /// </summary>
        protected BaseNodeViewModel(DocumentViewModel owningDocument, BaseNode node)
            : base(node)
        {
            // The filter decides which palette node types appear in the insert menus. It is bound
            // to PredicateCanPaletteNodeBeAChild, so a type is listed only if it can be appended
            // to this node.
            ItemContextMenuElementsViewFilter = new Predicate<object>(PredicateCanPaletteNodeBeAChild);
            defaultItemPaletteMenuParentHeader = GetString(ResXKeys.ContextMenu_Insert);
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (owningDocument == null)
            {
                // A document view model is the root of its own tree and therefore acts as its own
                // owning document.
                if (this is DocumentViewModel)
                {
                    owningDocument = (DocumentViewModel)this;
                }
                else
                {
                    throw new ArgumentNullException("owningDocument");
                }
            }

            this.document = owningDocument;

            // Both subscriptions lead to ContainedItemChanged, which marks the document as having
            // unsaved changes. Dispose removes exactly these two.
            OwnedNode.PropertyChanged += new PropertyChangedEventHandler(ContainedItemChanged);
            ((INotifyCollectionChanged)OwnedNode.Children).CollectionChanged += new NotifyCollectionChangedEventHandler(ContainedItemChanged);

            // CaseStatement and Task are tested before CodeSection, so their
            // children come from Body. Declarations have no child list. Every other node lists its
            // own children.
            if (OwnedNode is CaseStatement)
            {
                // The case's visible children come from its Body. CaseValue changes are forwarded
                // because DisplayName prints CaseValue.
                ChildOwningNode = (OwnedNode as CaseStatement).Body;
                (OwnedNode as CaseStatement).CaseValue.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedForwarding);
            }
            else if (OwnedNode is Task)
            {
                ChildOwningNode = (OwnedNode as Task).Body;
            }
            else if (OwnedNode is CodeSection)
            {
                ChildOwningNode = (OwnedNode as CodeSection).Body;
            }
            else if (OwnedNode is LocalDeclaration)
            {
                // Declarations show no children. Their DefaultValue changes are forwarded because
                // DisplayName shows "identifier = value".
                ChildOwningNode = null;
                (OwnedNode as LocalDeclaration).DefaultValue.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedForwarding);
            }
            else if (OwnedNode is ReturnDeclaration)
            {
                ChildOwningNode = null;
                // A return declaration also forwards its own property changes.
                // PropertyChangedForwarding then raises OwnedNode.Value in addition to the paths a
                // local declaration raises.
                ReturnDeclaration returnDeclaration = OwnedNode as ReturnDeclaration;
                returnDeclaration.DefaultValue.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedForwarding);
                returnDeclaration.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedForwarding);
            }
            else
            {
                // Here the source is OwnedNode itself, so the ChildOwningNode setter attaches no
                // second CollectionChanged handler; the constructor already subscribed to
                // OwnedNode.Children above.
                ChildOwningNode = OwnedNode;
            }
            // New view models start expanded. The setter notifies only when the value actually
            // changes.
            IsExpanded = true;
            // This runs last, so the document learns of the view model only after its child source
            // and its event handlers are in place.
            Document.NewBaseNodeViewModelAddedEvent(this);
        }

        /// <summary>
        /// Replaced each time DefaultContextMenu builds a menu. Dispose clears the command bindings
        /// of its menu items and of the menu itself.
        /// </summary>
        public ContextMenu RightClickContextMenu { get; set; }

        public ResXResourceManager.ResXResourceManager ResXResourceManager
        {
            get
            {
                return resXResourceManager;
            }
        }

        /// <summary>
        /// PreviewBaseNodePaletteHasValidChildItem treats a null filter as "show everything";
        /// ApplyVisualFilterRecursivelyToBaseNodePaletteItems invokes the filter without a null
        /// check.
        /// </summary>
        public Predicate<object> ItemContextMenuElementsViewFilter { get; set; }

        /// <summary>
        /// The count at which the insert menu becomes a submenu. AddBaseNodePaletteContextMenu puts
        /// the leaf items directly in the context menu when there are this many or fewer, and nests
        /// them under one submenu when there are more.
        /// </summary>
        public virtual int NumberInlinedContexMenuItems
        {
            get
            {
                return SPEOptions.Instance.MagicNumberSubItemsInlineContextMenu;
            }
        }

        /// <summary>
        /// Returns the PrettyObjectType on it. Simplified to agnostic versions that work across Steps and Primitives.
        /// </summary>
        public string PrettyObjectTypeLabel
        {
            // Picks a label by document kind: primitive for a stimulus document, step for a
            // profile document, and empty for any other kind or once Dispose has set document to
            // null.
            get
            {
                if (document != null)
                {
                    if (document is StimulusDocumentViewModel)
                    {
                        return resXResourceManager[ResXKeys.PrimitiveTypeLabel];
                    }
                    else if (document is StimulusProfileDocumentViewModel)
                    {
                        return resXResourceManager[ResXKeys.StepTypeLabel];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    // Should fall back to this if statement if Document destructor has finished executing while another part of the UI tries to call this property
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets a Pretty name of the Object.
        /// </summary>
        /// <value>Name of the Pretty object.</value>
        public virtual string PrettyObjectType
        {
            get
            {
                // Uses the runtime type name, so a Task node yields "Task". The resource
                // placeholder is used only when there is no node.
                if (OwnedBaseNode != null)
                {
                    return OwnedBaseNode.GetType().Name;
                }
                else
                {
                    return resXResourceManager[ResXKeys.Unspecified_Brackets];
                }
            }
        }

        public BaseNode OwnedBaseNode
        {
            get
            {
                return OwnedNode;
            }
        }

        /// <summary>
        /// Built on first read from GetChildCollection. Each child node is wrapped by
        /// CreateViewModel, so it gets the view model subtype that matches its node type.
        /// </summary>
        public ReadOnlyObservableCollection<BaseNodeViewModel> Children
        {
            get
            {
                if (children == null)
                {
                    ReadOnlyObservableCollection<BaseNode> childList = GetChildCollection();
                    children = WrappedReadOnlyCollection<BaseNodeViewModel, BaseNode>.CreateInstance(childList, (node) => CreateViewModel(document, node));
                }

                return children;
            }
        }

        public string Description
        {
            get
            {
                return SPEResXUtilities.GetDescription(OwnedNode);
            }
        }

        /// <summary>
        /// The old source is detached and the cached children are dropped (raising Children) before
        /// the new source is attached. The CollectionChanged handler is skipped when the source is
        /// OwnedNode, because the constructor already listens there. On the first assignment the
        /// field is still null, so the detach step does nothing.
        /// </summary>
        protected BaseNode ChildOwningNode
        {
            get
            {
                return childOwningNode;
            }
            set
            {
                if (childOwningNode != OwnedNode && childOwningNode != null)
                {
                    ((INotifyCollectionChanged)childOwningNode.Children).CollectionChanged -= ContainedItemChanged;
                    // Nulling the cache makes Children rebuild from the new source on its next
                    // read.
                    children = null;
                    NotifyPropertyChanged("Children");
                }
                childOwningNode = value;
                if (childOwningNode != OwnedNode && childOwningNode != null)
                {
                    ((INotifyCollectionChanged)childOwningNode.Children).CollectionChanged += ContainedItemChanged;
                }
            }
        }

        public virtual string Uid => OwnedBaseNode.Uid;

        [PropertyUsage("OwnedNode")]
        public override string DisplayName
        {
            get
            {
                // The 50 is only the starting buffer size; longer labels still build correctly.
                StringBuilder builder = new StringBuilder(50);
                if (OwnedNode is Statement)
                {
                    // Make certain Statements are handled by StatementViewModel subtype.
                    throw new InvalidOperationException("Statement should not be a BaseNodeViewModel");
                }
                else if (OwnedNode is AbstractDeclaration)
                {
                    if (OwnedNode is ParameterDeclaration)
                    {
                        ParameterDeclaration parameterDeclaration = OwnedNode as ParameterDeclaration;
                        // Owned parameters are wrapped in a resource format around the identifier;
                        // other evaluation methods show the identifier alone.
                        if (parameterDeclaration.EvaluationMethod == EvaluationMethod.Owned)
                        {
                            builder.AppendFormat(CultureInfo.CurrentCulture, (this.ResXResourceManager)[ResXKeys.DisplayName_ParameterDeclaration], parameterDeclaration.Identifier);
                        }
                        else
                        {
                            builder.Append(parameterDeclaration.Identifier);
                        }
                    }
                    else if (OwnedNode is ChannelReferenceDeclaration)
                    {
                        ChannelReferenceDeclaration channelDeclaration = OwnedNode as ChannelReferenceDeclaration;
                        builder.AppendFormat(CultureInfo.CurrentCulture, (this.ResXResourceManager)[ResXKeys.DisplayName_ChannelReferenceDeclaration], channelDeclaration.Identifier);
                    }
                    else if (OwnedNode is LocalDeclaration || OwnedNode is ReturnDeclaration)
                    {
                        AbstractDeclaration declaration = OwnedNode as AbstractDeclaration;
                        // Imported arrays show just the identifier, with no value text.
                        if (declaration.DefaultValue is ImportedDoubleValueArray)
                        {
                            builder.Append(declaration.Identifier);
                        }
                        else
                        {
                            string valueString;
                            if (declaration.DefaultValue.Type == DataType.Array)
                            {
                                DataValueArray defaultVal = declaration.DefaultValue as DataValueArray;
                                // Arrays longer than 10 elements are summarised by their length. A
                                // 25-element array fills the resource format with 25, while 10 or
                                // fewer elements are printed in full through ToString.
                                if (defaultVal.Length > 10)
                                {
                                    valueString = string.Format(ResXResourceManager[ResXKeys.DisplayName_ArrayAbstractDeclaration], defaultVal.Length);
                                }
                                else
                                {
                                    valueString = defaultVal.ToString();
                                }
                            }
                            else
                            {
                                valueString = declaration.DefaultValue.ToString();
                            }

                            // For example, identifier "gain" whose value text is "2.5" yields
                            // "gain = 2.5" in the current culture.
                            builder.AppendFormat(CultureInfo.CurrentCulture, "{0} = {1}", declaration.Identifier, valueString);
                        }
                    }
                    else
                    {
                        // Any other declaration type falls back to its type name.
                        builder.Append(OwnedNode.GetType().Name);
                    }
                }
                else
                {
                    // ActionStep, like Statement above, has its own view model type chosen by
                    // CreateViewModel; reaching this branch means a plain view model was built for
                    // it, so it throws.
                    if (OwnedNode is ActionStep)
                    {
                        throw new InvalidOperationException("ActionStep should not be a BaseNodeViewModel");
                    }
                    else if (OwnedNode is LogChannelGroup)
                    {
                        LogChannelGroup node = OwnedNode as LogChannelGroup;
                        builder.AppendFormat(CultureInfo.CurrentCulture, (this.ResXResourceManager)[ResXKeys.DisplayName_LogChannelGroup], node.Name);
                    }
                    else if (OwnedNode is Task)
                    {
                        builder.AppendFormat(CultureInfo.CurrentCulture, (this.ResXResourceManager)[ResXKeys.DisplayName_Task], ((Task)OwnedNode).TaskName);
                    }
                    else if (OwnedNode is CaseStatement)
                    {
                        // The CaseValue change forwarded in the constructor keeps this label
                        // current.
                        builder.AppendFormat(CultureInfo.CurrentCulture, (this.ResXResourceManager)[ResXKeys.DisplayName_CaseStatement], ((CaseStatement)OwnedNode).CaseValue);
                    }
                    else if (OwnedNode is LocalVariables)
                    {
                        builder.Append((this.ResXResourceManager)[ResXKeys.DisplayName_LocalVariables]);
                    }
                    else if (OwnedNode is ChannelReferences)
                    {
                        builder.Append((this.ResXResourceManager)[ResXKeys.DisplayName_ChannelReferences]);
                    }
                    else if (OwnedNode is Reference)
                    {
                        Reference node = OwnedNode as Reference;
                        // Shows only the file name of the path plus the alias in quotes. Path
                        // "C:\seqs\Ramp.seq" with alias "R" gives Ramp.seq: "R".
                        builder.AppendFormat(CultureInfo.CurrentCulture, "{0}: \"{1}\"", Path.GetFileName(node.Path), node.Alias);
                    }
                    else if (OwnedNode is RealTimeSequenceCallParameterAssignment)
                    {
                        RealTimeSequenceCallParameterAssignment node = OwnedNode as RealTimeSequenceCallParameterAssignment;
                        builder.AppendFormat(CultureInfo.CurrentCulture, (this.ResXResourceManager)[ResXKeys.DisplayName_RealTimeSequenceCallParameterAssignment], node.ParameterName, node.Value);
                    }
                    else if (OwnedNode is RealTimeSequenceCallStep)
                    {
                        RealTimeSequenceCallStep node = OwnedNode as RealTimeSequenceCallStep;
                        // A call step is labelled with the file name of the sequence it calls,
                        // with no folders.
                        builder.AppendFormat(CultureInfo.CurrentCulture, (this.ResXResourceManager)[ResXKeys.DisplayName_RealTimeSequenceCallStep], Path.GetFileName(node.SequencePath));
                    }
                    else if (OwnedNode is CleanUp)
                    {
                        builder.AppendFormat(CultureInfo.CurrentCulture, (this.ResXResourceManager)[ResXKeys.DisplayName_CleanUp]);
                    }
                    else
                    {
                        // Any node type not listed above is labelled with its type name.
                        builder.Append(OwnedNode.GetType().Name);
                    }
                }

                return builder.ToString();
            }
        }

        [PropertyUsage("OwnedNode.Description")]
        [PropertyUsage("DisplayName")]
        public virtual string TooltipString
        {
            get
            {
                // An empty or null description yields null, which leaves a WPF tooltip with
                // nothing to show.
                if (!string.IsNullOrEmpty(OwnedBaseNode.Description))
                {
                    return OwnedBaseNode.Description;
                }
                else
                {
                    return null;
                }
            }
        }

        [PropertyUsage("OwnedNode.DefaultValue")]
        public virtual Uri Glyph
        {
            get
            {
                // Declarations pick their glyph by the type name of their default value, so the
                // icon reflects the data kind; every other node uses its own type name.
                if (OwnedNode is NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.AbstractDeclaration)
                {
                    return UIUtilities.Uri_Glyph_DocumentTreeItem((OwnedNode as NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.AbstractDeclaration).DefaultValue.GetType().Name);
                }
                else
                {
                    return UIUtilities.Uri_Glyph_DocumentTreeItem(OwnedNode.GetType().Name);
                }
            }
        }

        public bool ShowGlyph
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Notifies only on an actual change, so repeated expand or collapse passes raise no extra
        /// events.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.NotifyPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Unlike IsExpanded, the setter notifies even when the value does not change. It then asks
        /// the document to update its selected-node list through NotifyIsSelectedCustomChanged.
        /// </summary>
        public bool IsSelectedCustomBaseNodeViewModel
        {
            get
            {
                return this.isSelectedBaseNodeViewModel;
            }
            set
            {
                this.isSelectedBaseNodeViewModel = value;
                this.NotifyPropertyChanged("IsSelectedCustomBaseNodeViewModel");
                this.NotifyIsSelectedCustomChanged();
            }
        }

        public int InstructionLineNumber
        {
            get
            {
                // On 0 the getter asks the document to renumber every view model and then returns
                // whatever the field holds. If it is still 0 afterwards, the next read asks again.
                if (instructionLineNumber == 0)
                {
                    document.UpdateInstructionLineNumberOfAllBaseNodeViewModels();
                }

                return instructionLineNumber;
            }
            set
            {
                if (instructionLineNumber != value)
                {
                    instructionLineNumber = value;
                    NotifyPropertyChanged("InstructionLineNumber");
                }
            }
        }

        /// <summary>
        /// Built lazily. ForceRefreshObjectPropertyList and the Refresh command clear the list and
        /// null this wrapper, then raise ObjectProperties so bindings read a newly built list.
        /// </summary>
        public ReadOnlyObservableCollection<ObjectPropertyItem> ObjectProperties
        {
            get
            {
                if (readonlyObjectPropertyList == null)
                {
                    objectPropertyList = CreatePropertyList();
                    readonlyObjectPropertyList = new ReadOnlyObservableCollection<ObjectPropertyItem>(objectPropertyList);
                }
                return readonlyObjectPropertyList;
            }
        }
        public ICommand Refresh
        {
            get
            {
                // Only call-step nodes get a command; every other node type returns null. Once
                // created, the command is reused.
                if (refreshCommand == null && OwnedNode is RealTimeSequenceCallStep)
                {
                    RealTimeSequenceCallStep seqCallStep = (RealTimeSequenceCallStep)OwnedNode;
                    refreshCommand = new DelegateCommand((cmdParam) =>
                    {
                        // Loads the called sequence from its path into a temporary document. The
                        // step refreshes its call data from it, and the using block then disposes
                        // it.
                        using (var seqDoc = new StimulusDocumentViewModel(new RealTimeSequence(seqCallStep.SequencePath, false)))
                        {
                            objectPropertyList.Clear();
                            seqCallStep.RefreshSequenceCall((RealTimeSequence)seqDoc.OwnedNode);
                        }
                        // Dropping the wrapper makes the next ObjectProperties read rebuild the
                        // properties from the refreshed step.
                        readonlyObjectPropertyList = null;
                        NotifyPropertyChanged("ObjectProperties");
                    },
                    (cmdParam) =>
                    {
                        // The refresh is always allowed.
                        return true;
                    });
                }
                return refreshCommand;
            }
        }

        /// <summary>
        /// Null after Dispose; NotifyIsSelectedCustomChanged checks for this.
        /// </summary>
        internal DocumentViewModel Document
        {
            get
            {
                return document;
            }
        }

        /// <summary>
        /// The type tests run top to bottom and the first match wins. Specific types are therefore
        /// tested before the broader types they derive from, which the inline comments below point
        /// out.
        /// </summary>
        public static BaseNodeViewModel CreateViewModel(DocumentViewModel owningDocument, BaseNode node)
        {
            BaseNodeViewModel returnNode;

            if (node is RootNode)
            {
                // A root node gets its own document view model; the owningDocument argument is not
                // passed on for it.
                returnNode = DocumentViewModel.CreateViewModel((RootNode)node);
            }
            else if (node is ActionStep)
            {
                returnNode = ActionStepViewModel.CreateViewModel(owningDocument, (ActionStep)node);
            }
            else if (node is Statement)
            {
                returnNode = StatementViewModel.CreateViewModel(owningDocument, (Statement)node);
            }
            else if (node is References)
            {
                returnNode = ReferencesViewModel.CreateViewModel(owningDocument, (References)node);
            }
            else if (node is Reference)
            {
                returnNode = ReferenceViewModel.CreateViewModel(owningDocument, (Reference)node);
            }
            else if (node is ReturnDeclaration)
            {
                returnNode = ReturnDeclarationViewModel.CreateViewModel(owningDocument, (ReturnDeclaration)node);
            }
            else if (node is Parameters || node is LocalVariables || node is ChannelReferences)
            {
                // Must be checked before parent node class
                returnNode = VariablesBaseViewModel.CreateViewModel(owningDocument, node);
            }
            else if (node is NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.ParameterDeclaration || node is LocalDeclaration)
            {
                // Must be checked before parent node class
                returnNode = AbstractDeclarationViewModel.CreateViewModel(owningDocument, (AbstractDeclaration)node);
            }
            else if (node is ChannelReferenceDeclaration)
            {
                // Must be checked before parent node class
                returnNode = ChannelReferenceDeclarationViewModel.CreateViewModel(owningDocument, (ChannelReferenceDeclaration)node);
            }
            else
            {
                // Any node not matched above gets the plain view model, whose constructor is
                // accessible here.
                returnNode = new BaseNodeViewModel(owningDocument, node);
            }

            return returnNode;
        }

        public List<BaseNodeViewModel> GetSelectedBaseNodeViewModelsRecursively()
        {
            // Collects in pre-order: this node first, then each child's subtree in child order.
            // Reading Children builds the child view models of the whole subtree if they do not
            // exist yet.
            List<BaseNodeViewModel> node = new List<BaseNodeViewModel>();

            if (this.IsSelectedCustomBaseNodeViewModel)
            {
                node.Add(this);
            }

            foreach (BaseNodeViewModel item in this.Children)
            {
                // Every child is descended into, and a selected child returns itself from its own
                // call, so each selected node below this one is listed once.
                node.AddRange(item.GetSelectedBaseNodeViewModelsRecursively());
            }
            return node;
        }

        /// <summary>
        /// The base version ignores multiSelectionActive and always returns the default menu.
        /// </summary>
        public virtual ContextMenu ContextMenu(bool multiSelectionActive)
        {
            return GenerateDefaultContextMenu();
        }

        public virtual MenuItem BaseNodeContextMenuItem(string header, ICommand command, CommandBinding commandBinding)
        {
            // Chooses the palette by document kind. A null result, for any other document kind,
            // makes AddBaseNodePaletteContextMenu add no insert entries.
            if (document is StimulusDocumentViewModel)
            {
                return PopulateBaseNodePrimitiveItemMenu(header, command, commandBinding);
            }
            else if (document is StimulusProfileDocumentViewModel)
            {
                return PopulateBaseNodeStepsItemMenu(header, command, commandBinding);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clears the selection and notifies bindings, but skips the document's UpdateSelectedNodes
        /// call that the property setter makes.
        /// </summary>
        internal void SilentlyUnselectItem()
        {
            this.isSelectedBaseNodeViewModel = false;
            this.NotifyPropertyChanged("IsSelectedCustomBaseNodeViewModel");
        }

        internal void UnselectAllBaseNodeViewModels()
        {
            // Loops over a copy, because each setter call reaches the document's
            // UpdateSelectedNodes, which can change SelectedNodes while the loop is running.
            foreach (BaseNodeViewModel s in new List<BaseNodeViewModel>(this.Document.SelectedNodes))
            {
                s.IsSelectedCustomBaseNodeViewModel = false;
            }
            NotifyPropertyChanged("SingleSelectedNode");
        }

        internal virtual ObjectPropertyList CreatePropertyList()
        {
            // Lists readable and writable properties and those marked with the property attribute.
            // Internal properties are added only when the options ask for them.
            var filter = PropertyListFilterOptions.ReadOnly | PropertyListFilterOptions.Writable | PropertyListFilterOptions.HasPropertyAttribute;
            if (SPEOptions.Instance.ShowInternalProperties)
            {
                filter |= PropertyListFilterOptions.Internal;
            }

            return new ObjectPropertyList(OwnedNode, filter);
        }

        internal void ForceRefreshObjectPropertyList()
        {
            // When the list was never built there is nothing to clear, because the next read
            // builds a fresh one anyway.
            if (objectPropertyList != null)
            {
                objectPropertyList.Clear();
                readonlyObjectPropertyList = null;
                NotifyPropertyChanged("ObjectProperties");
            }
        }

        internal MenuItem MenuItem_ExpandAll()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Command = GenericRoutedCommands.ExpandAll;
            // Expand and Collapse carry their own CommandBinding, so this view model handles them.
            // Cut, Copy, Paste and Delete below carry no binding here and reach whichever binding
            // the routed command finds.
            menuItem.CommandBindings.Add(new CommandBinding(GenericRoutedCommands.ExpandAll, ExpandAllExecuted, ExpandAllCanExecute));
            menuItem.Header = GetString(ResXKeys.ContextMenu_ExpandAll);
            menuItem.Icon = UIUtilities.GetImageFromUri(UIUtilities.Uri_Glyph_ContextMenu_ExpandAll);
            return menuItem;
        }

        internal MenuItem MenuItem_CollapseAll()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Command = GenericRoutedCommands.CollapseAll;
            menuItem.CommandBindings.Add(new CommandBinding(GenericRoutedCommands.CollapseAll, CollapseAllExecuted, CollapseAllCanExecute));
            menuItem.Header = GetString(ResXKeys.ContextMenu_CollapseAll);
            menuItem.Icon = UIUtilities.GetImageFromUri(UIUtilities.Uri_Glyph_ContextMenu_CollapseAll);
            return menuItem;
        }

        internal MenuItem MenuItem_Copy()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Command = ApplicationCommands.Copy;
            menuItem.Header = GetString(ResXKeys.ContextMenu_Copy);
            menuItem.Icon = UIUtilities.GetImageFromUri(UIUtilities.Uri_Glyph_ContextMenu_Copy);
            return menuItem;
        }

        internal MenuItem MenuItem_Cut()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Command = ApplicationCommands.Cut;
            menuItem.Header = GetString(ResXKeys.ContextMenu_Cut);
            menuItem.Icon = UIUtilities.GetImageFromUri(UIUtilities.Uri_Glyph_ContextMenu_Cut);
            return menuItem;
        }

        internal MenuItem MenuItem_Paste()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Command = ApplicationCommands.Paste;
            menuItem.Header = GetString(ResXKeys.ContextMenu_Paste);
            menuItem.Icon = UIUtilities.GetImageFromUri(UIUtilities.Uri_Glyph_ContextMenu_Paste);
            return menuItem;
        }

        internal MenuItem MenuItem_Delete()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Command = ApplicationCommands.Delete;
            menuItem.Header = GetString(ResXKeys.ContextMenu_Delete);
            menuItem.Icon = UIUtilities.GetImageFromUri(UIUtilities.Uri_Glyph_ContextMenu_Delete);
            return menuItem;
        }

        /// <summary>
        /// Enabled when OwnedNode has at least one child in its own Children collection.
        /// </summary>
        internal virtual void ExpandAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (OwnedNode != null)
            {
                e.CanExecute = OwnedNode.Children.Count > 0;
                e.Handled = true;
                return;
            }

            e.Handled = false;
        }

        internal virtual void ExpandAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The children plus this node are passed in. Each child subtree is therefore visited
            // twice, but setting IsExpanded to a value it already has raises nothing.
            List<BaseNodeViewModel> items = new List<BaseNodeViewModel>(Children);
            items.Add(this);
            CollapseExpandRecursively(items, true);
        }

        internal virtual void CollapseAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Collapse is offered whenever this node is expanded.
            e.CanExecute = IsExpanded;
            e.Handled = true;
        }

        internal virtual void CollapseAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Collapses every selected node and this node, each together with its whole subtree.
            List<BaseNodeViewModel> items = new List<BaseNodeViewModel>(Document.SelectedNodes);
            items.Add(this);
            CollapseExpandRecursively(items, false);
        }

        internal void DeselectItemWithoutTriggeringTheReevaluationOfSelectedNodes()
        {
            this.isSelectedBaseNodeViewModel = false;
            this.NotifyPropertyChanged("IsSelectedCustomBaseNodeViewModel");
        }

        internal virtual bool CanItemBeCopied()
        {
            // Only removable nodes can be copied.
            return IsRemovable();
        }

        internal virtual List<BaseNodeViewModel> SearchChildrenRecursivelyIfTheyAreWithinInstructionLineNumberRange(int lowerLimit, int upperLimit)
        {
            List<BaseNodeViewModel> foundNodes = new List<BaseNodeViewModel>();

            // Keeps nodes whose number lies in the inclusive range. With lower 5 and upper 8,
            // nodes numbered 5, 6, 7 and 8 are all kept.
            if (InstructionLineNumber >= lowerLimit && InstructionLineNumber <= upperLimit)
            {
                foundNodes.Add(this);
            }

            // Children are numbered after their parent, so once this node is at or past upperLimit
            // its subtree can hold no match. A node at 8 with upper 8 is added, but its children
            // at 9 and above are not visited.
            if (InstructionLineNumber < upperLimit)
            {
                foreach (BaseNodeViewModel child in Children)
                {
                    foundNodes.AddRange(child.SearchChildrenRecursivelyIfTheyAreWithinInstructionLineNumberRange(lowerLimit, upperLimit));
                }
            }

            return foundNodes;
        }

        /// <summary>
        /// Assigns pre-order numbers and returns how many lines this subtree uses. For a node at
        /// offset 10 with two leaf children: the node gets 10, the first child gets 11 and returns
        /// 1 (lineCount 2), the second child gets 12 and returns 1 (lineCount 3), so the call
        /// returns 3. With line numbers turned off it assigns nothing and returns 0.
        /// </summary>
        internal virtual int UpdateCodeLineNumbersChildren(int offset)
        {
            if (SPEOptions.Instance.ShowCodeLineNumbers)
            {
                InstructionLineNumber = offset;
                int lineCount = 1;
                foreach (BaseNodeViewModel child in Children)
                {
                    // Reads the field rather than the property so that a 0 value does not trigger
                    // another document-wide renumbering while one is in progress.
                    lineCount += child.UpdateCodeLineNumbersChildren(instructionLineNumber + lineCount);
                }

                return lineCount;
            }

            return 0;
        }

        internal void Remove()
        {
            OwnedBaseNode.Remove();
            // Removing a node shifts the numbers of the lines after it, so the whole document is
            // renumbered.
            Document.UpdateInstructionLineNumberOfAllBaseNodeViewModels();
        }

        internal virtual void ContainedItemChanged(object sender, EventArgs e)
        {
            PropertyChangedEventArgs propertyArgs = e as PropertyChangedEventArgs;
            if (propertyArgs != null)
            {
                // Property changes whose property on the owned node carries XmlIgnore are not
                // saved, so they do not mark the document dirty. Collection changes are not
                // PropertyChangedEventArgs and always mark it.
                PropertyInfo property = OwnedBaseNode.GetType().GetProperty(propertyArgs.PropertyName);
                if (property != null && property.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length != 0)
                {
                    return;
                }
            }

            document.SetUnsavedChanges();
        }

        /// <summary>
        /// Returns flags saying where dropNode may go: Append adds it as the last child of
        /// ChildOwningNode, Prepend inserts it before this node at its index, and Replace inserts
        /// it after this node at index + 1, matching InsertNode. The out value proposes Move or
        /// Copy. Declarations and references are judged by recursing with a new node of the type
        /// PromoteNode will turn them into.
        /// </summary>
        public DropEffects DetermineValidDropEffects(BaseNode dropNode, out DragDropEffects preferredDragEffect)
        {
            Type dropType = dropNode.GetType();
            DropEffects validEffects = DropEffects.None;

            BaseNode possibleTarget = this.OwnedNode;
            BaseNode rootCheckNode = possibleTarget;
            preferredDragEffect = DragDropEffects.Move;
            // Check that this isn't an parent of the dropNode.
            if (rootCheckNode != null)
            {
                // Walks up from the target. Stopping at dropNode means the target is dropNode or
                // lies inside it, and a node cannot be dropped into itself or its own subtree.
                while (rootCheckNode.Parent != null && rootCheckNode != dropNode)
                {
                    rootCheckNode = rootCheckNode.Parent;
                }

                if (rootCheckNode == dropNode)
                {
                    return DropEffects.None;
                }

                // Hierarchy checks for data declarations... this is big.
                if (typeof(AbstractDeclaration).IsAssignableFrom(dropType))
                {
                    // Only Add, Copy actions
                    // Check if owning node is a VARIABLES node
                    if (possibleTarget is Parameters || possibleTarget is ParameterDeclaration)
                    {
                        // A local or channel reference dropped on the parameters is judged as the
                        // ParameterDeclaration it will become. The result is Move within the same
                        // tree and Copy across documents. A ParameterDeclaration dropped here
                        // skips this block and is judged by its own type further down.
                        if (typeof(NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.LocalDeclaration).IsAssignableFrom(dropType)
                            || typeof(ChannelReferenceDeclaration).IsAssignableFrom(dropType))
                        {
                            // we can't copy imported arrays. If we're dragging in a valid LocalDeclaration, we're probably dragging in an imported array.
                            LocalDeclaration localDeclaration = dropNode as LocalDeclaration;
                            if (localDeclaration != null && localDeclaration.DefaultValue is ImportedDoubleValueArray)
                            {
                                validEffects = DropEffects.None;
                                preferredDragEffect = DragDropEffects.None;
                            }
                            else
                            {
                                validEffects = DetermineValidDropEffects(new ParameterDeclaration(), out preferredDragEffect);
                                if (possibleTarget.Root == dropNode.Root)
                                {
                                    preferredDragEffect = DragDropEffects.Move;
                                }
                                else
                                {
                                    preferredDragEffect = DragDropEffects.Copy;
                                }
                            }
                        }
                    }
                    // Check if owning node is a DATA node
                    else if (possibleTarget is LocalVariables || possibleTarget is LocalDeclaration)
                    {
                        // Parameters and channel references dropped on local variables are judged
                        // as the LocalDeclaration that PromoteNode will create.
                        if (typeof(ParameterDeclaration).IsAssignableFrom(dropType)
                            || typeof(ChannelReferenceDeclaration).IsAssignableFrom(dropType))
                        {
                            validEffects = DetermineValidDropEffects(new LocalDeclaration(), out preferredDragEffect);
                            if (possibleTarget.Root == dropNode.Root)
                            {
                                preferredDragEffect = DragDropEffects.Move;
                            }
                            else
                            {
                                preferredDragEffect = DragDropEffects.Copy;
                            }
                        }
                    }
                    // Check if owning node is a CHANNELS node
                    else if (possibleTarget is ChannelReferences || possibleTarget is ChannelReferenceDeclaration)
                    {
                        if (typeof(ParameterDeclaration).IsAssignableFrom(dropType)
                            || typeof(NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.LocalDeclaration).IsAssignableFrom(dropType))
                        {
                            // we can't copy imported arrays. If we're dragging in a valid LocalDeclaration, we're probably dragging in an imported array.
                            LocalDeclaration localDeclaration = dropNode as LocalDeclaration;
                            if (localDeclaration != null && localDeclaration.DefaultValue is ImportedDoubleValueArray)
                            {
                                validEffects = DropEffects.None;
                                preferredDragEffect = DragDropEffects.None;
                            }
                            else
                            {
                                // Parameters and locals dropped on channel references are judged
                                // as a ChannelReferenceDeclaration.
                                validEffects = DetermineValidDropEffects(new ChannelReferenceDeclaration(), out preferredDragEffect);
                                if (possibleTarget.Root == dropNode.Root)
                                {
                                    preferredDragEffect = DragDropEffects.Move;
                                }
                                else
                                {
                                    preferredDragEffect = DragDropEffects.Copy;
                                }
                            }
                        }
                    }
                    // Check if owning node is a return declaration node
                    else if (possibleTarget is ReturnDeclaration)
                    {
                        // Only declarations with no parent, that is not yet part of a tree, and
                        // that are not arrays are accepted. Append here means InsertNode copies
                        // the default value into the existing return declaration.
                        if (dropNode.Parent == null)
                        {
                            AbstractDeclaration abstractDeclaration = dropNode as AbstractDeclaration;
                            // Return declaration cannot be an array
                            if (abstractDeclaration != null && abstractDeclaration.DataType != DataType.Array)
                            {
                                validEffects = DropEffects.Append;
                                preferredDragEffect = DragDropEffects.Copy;
                            }
                        }
                    }
                    else
                    {
                        AbstractDeclaration declaration = dropNode as AbstractDeclaration;
                        // Allow variables to be dropped only if their datatype is not empty. (variant is allowed)
                        if (declaration != null && declaration.DataType != NationalInstruments.VeriStand.Data.DataType.Empty)
                        {
                            // Anywhere else a declaration becomes an assignment expression, so it
                            // is judged as an Expression and always copied.
                            validEffects = DetermineValidDropEffects(new Expression(), out preferredDragEffect);
                            preferredDragEffect = DragDropEffects.Copy;
                        }
                    }
                }
                else if (typeof(Reference).IsAssignableFrom(dropType))
                {
                    if (possibleTarget is NationalInstruments.VeriStand.StimulusProfileDefinitionApi.RealTimeSequenceGroupStep || possibleTarget is ActionStep)
                    {
                        // Convert it ActionStep to RealTimeSequenceCallStep
                        validEffects = DetermineValidDropEffects(new RealTimeSequenceCallStep(), out preferredDragEffect);
                        preferredDragEffect = DragDropEffects.Copy;
                    }
                    else if (!(possibleTarget is References || possibleTarget is Reference))
                    {
                        // Outside the reference list, a dropped reference becomes a call
                        // expression; dropping it on References or a Reference leaves validEffects
                        // None here, so the general checks below decide.
                        validEffects = DetermineValidDropEffects(new Expression(), out preferredDragEffect);
                        preferredDragEffect = DragDropEffects.Copy;
                    }
                }

                // General checks for every drop not settled above, including the recursive calls
                // made with newly created nodes.
                if (validEffects == DropEffects.None)
                {
                    // Within one tree the move is the default. Copy is chosen on the three
                    // variable group nodes and when dropNode is already a direct child of a Switch
                    // or Multitask target. Across trees it is always Copy.
                    if (possibleTarget.Root == dropNode.Root)
                    {
                        if ((possibleTarget is Parameters) || (possibleTarget is LocalVariables) || (possibleTarget is ChannelReferences))
                        {
                            preferredDragEffect = DragDropEffects.Copy;
                        }
                        else
                        {
                            if ((dropNode.Parent == OwnedBaseNode))
                            {
                                if (OwnedBaseNode is NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Switch || OwnedBaseNode is NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Multitask)
                                {
                                    preferredDragEffect = DragDropEffects.Copy;
                                }
                                else
                                {
                                    preferredDragEffect = DragDropEffects.Move;
                                }
                            }
                            else
                            {
                                preferredDragEffect = DragDropEffects.Move;
                            }
                        }
                    }
                    else
                    {
                        preferredDragEffect = DragDropEffects.Copy;
                    }

                    // Append needs a child source that accepts the type at its end, so
                    // declarations, whose ChildOwningNode is null, never get Append here.
                    if (ChildOwningNode != null && ChildOwningNode.IsChildTypeInsertableAt(ChildOwningNode.Children.Count, dropType))
                    {
                        validEffects |= DropEffects.Append;
                    }

                    // A node with no parent, such as the root, can only receive Append.
                    if (possibleTarget.Parent != null)
                    {
                        if (possibleTarget.Parent.IsChildTypeInsertableAt(possibleTarget.Index, dropType))
                        {
                            validEffects |= DropEffects.Prepend;
                        }

                        if (possibleTarget.Parent.IsChildTypeInsertableAt(possibleTarget.Index + 1, dropType))
                        {
                            validEffects |= DropEffects.Replace;
                        }
                    }
                }
            }
            return validEffects;
        }

        public void MoveNode(BaseNodeViewModel sourceNode, DropEffects location)
        {
            // Both view models must belong to the same document. The source is removed before
            // insertion, which also matters because InsertNode's MakeUniqueName throws when the
            // node still belongs to the target's tree.
            if (sourceNode.document != document)
            {
                throw new ArgumentException("SourceNode is not part of same document as target node.");
            }
            sourceNode.Remove();
            this.InsertNode(sourceNode.OwnedBaseNode, location);
        }

        public BaseNodeViewModel InsertNode(BaseNode newNode, DropEffects location)
        {
            BaseNode target = this.OwnedNode;
            // Conversion comes first, so the renaming and insertion below act on the node that
            // actually enters the tree.
            newNode = PromoteNode(newNode, target);

            // The document root must not already hold newNode. A declaration turned into an
            // expression by PromoteNode is no longer a declaration, so it is not renamed.
            MakeUniqueName(newNode, target.Root);

            // Dropping one return declaration on another inserts nothing: the target takes the new
            // default value and is itself treated as the inserted node, so the lookup below
            // selects the target.
            if (OwnedNode is ReturnDeclaration && newNode is ReturnDeclaration)
            {
                ReturnDeclaration node_ = newNode as ReturnDeclaration;
                ReturnDeclaration target_ = OwnedNode as ReturnDeclaration;
                newNode.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedForwarding);
                target_.DefaultValue = node_.DefaultValue;
                newNode = target_;
                
            }
            else
            {
                // Only Append, Prepend and Replace insert, each at the position
                // DetermineValidDropEffects checked. Append goes through ChildOwningNode, so a
                // CaseStatement gains the child in its Body.
                switch (location)
                {
                    case DropEffects.Append:
                        ChildOwningNode.AppendChild(newNode);
                        break;
                    case DropEffects.Prepend:
                        target.Parent.InsertChild(target.Index, newNode);
                        break;
                    case DropEffects.Replace:
                        target.Parent.InsertChild(target.Index + 1, newNode);
                        break;
                }
            }
           

            // The search expands every view model on the path to the new node so it becomes
            // visible, then makes it the single selection.
            BaseNodeViewModel newViewModel = document.FindBaseNodeViewModelFromOwnedNodeDeep(newNode);
            if (newViewModel != null)
            {
                // D# 33181 - The Expression properties list is populated even with the other names of other
                // properties. This problem might be related with the node reuse by the old node. 
                ForceRefreshObjectPropertyList();
                newViewModel.Document.SingleSelectedNode = newViewModel;
            }

            return newViewModel;
        }

        public bool IsRemovable()
        {
            return OwnedNode != null && OwnedNode.IsRemovable;
        }

        public override void Dispose()
        {
            // Clearing command bindings releases the menu's references to this view model's
            // handlers.
            if (RightClickContextMenu != null)
            {
                foreach (object entry in RightClickContextMenu.Items)
                {
                    MenuItem item = entry as MenuItem;
                    if (item != null)
                    {
                        item.CommandBindings.Clear();
                    }
                }
                RightClickContextMenu.CommandBindings.Clear();
            }

            // The handlers removed here mirror those attached in the constructor.
            OwnedNode.PropertyChanged -= ContainedItemChanged;
            ((INotifyCollectionChanged)OwnedNode.Children).CollectionChanged -= ContainedItemChanged;
            // Uses the same condition as the ChildOwningNode setter, so the extra handler is
            // removed only when one was attached.
            if (ChildOwningNode != OwnedNode && ChildOwningNode != null)
            {
                ((INotifyCollectionChanged)ChildOwningNode.Children).CollectionChanged -= ContainedItemChanged;
            }

            // Mirrors the forwarding subscriptions made by the constructor for each node type.
            if (OwnedNode is LocalDeclaration)
            {
                var localVarDeclaration = OwnedNode as LocalDeclaration;
                localVarDeclaration.DefaultValue.PropertyChanged -= PropertyChangedForwarding;
            }
            else if (OwnedNode is ReturnDeclaration)
            {
                (OwnedNode as AbstractDeclaration).DefaultValue.PropertyChanged -= PropertyChangedForwarding;
                OwnedNode.PropertyChanged -= PropertyChangedForwarding;
            }
            else if (OwnedNode is CaseStatement)
            {
                (OwnedNode as CaseStatement).CaseValue.PropertyChanged -= PropertyChangedForwarding;
            }

            if (objectPropertyList != null)
            {
                objectPropertyList.Dispose();
            }

            if (children != null)
            {
                children.Dispose();
            }
            children = null;
            // After this, Document is null: PrettyObjectTypeLabel returns an empty string and
            // NotifyIsSelectedCustomChanged does nothing.
            document = null;

            base.Dispose();
        }

        /// <summary>
        /// Each index picks a child of the previous node, starting at OwnedBaseNode. Path {2, 0}
        /// means the first child of the third child. An index out of range throws from the
        /// collection indexer. Every view model found along the way is expanded.
        /// </summary>
        public BaseNodeViewModel FindBaseNodeViewModelFromOwnedNodeDeep(IEnumerable<int> ownedNodeIndexPath)
        {
            List<BaseNode> nodes = new List<BaseNode>();

            BaseNode check = this.OwnedBaseNode;
            foreach (int index in ownedNodeIndexPath)
            {
                check = check.Children[index];
                nodes.Add(check);
            }

            return FindBaseNodeViewModelFromOwnedNodeDeep(nodes, (node) => { node.IsExpanded = true; });
        }

        public BaseNodeViewModel FindBaseNodeViewModelFromOwnedNodeDeep(BaseNode ownedNode)
        {
            // Expands each view model on the path to the node so it can be shown.
            return FindBaseNodeViewModelFromOwnedNodeDeep(ownedNode, (node) => { node.IsExpanded = true; });
        }

        public BaseNodeViewModel FindChildBaseNodeViewModelFromOwnedChild(BaseNode childNode)
        {
            // Searches direct children only and returns the first match or null. Reading Children
            // builds the child view models if needed.
            return this.Children.FirstOrDefault((node) => { return node.OwnedBaseNode == childNode; });
        }

        #region Protected Functions
        protected static string GetString(string key)
        {
            // All keys resolve through the shared static resource manager.
            return resXResourceManager[key];
        }

        protected ContextMenu GenerateDefaultContextMenu()
        {
            return DefaultContextMenu(null);
        }

        /// <summary>
        /// Gives subclasses an empty menu that already routes the palette insert command to this
        /// view model.
        /// </summary>
        protected ContextMenu CreateDefaultContextMenuWithDefaultCommandBindings()
        {
            ContextMenu menu = new ContextMenu();
            menu.CommandBindings.AddRange(this.CreateDefaultCommandBindings());
            return menu;
        }

        protected ContextMenu DefaultContextMenu(ContextMenu customMenu)
        {
            // Builds a new menu on every call, in this order: Expand/Collapse and a separator, the
            // insert palette and a separator, the custom items, then Cut, Copy, Paste, a separator
            // and Delete.
            RightClickContextMenu = new ContextMenu();
            RightClickContextMenu.CommandBindings.AddRange(this.CreateDefaultCommandBindings());

            // If a Separator or MenuItem has been added to the final list then the
            // default first separator will be shown.  However, if no child elements
            // were added then the default first separator will be hidden. 
            bool hasCreatedSomethingOtherThanASeparatorOrNull = false;
            AddTopPartDefaultContextMenu(RightClickContextMenu, true);
            AddBaseNodePaletteContextMenu(RightClickContextMenu, true, StimulusRoutedCommands.ItemPaletteInsertItemInvoked);

            if (customMenu != null && customMenu.HasItems)
            {
                // The 'while' loop moves items from customMenu into the default menu.
                // Moving is preferred over cloning to avoid Binding errors.
                //
                // From the help:
                // "An Element can only have one logical parent at a time. In addition, if an Element
                // is part of the logical tree of one object, it cannot also be added to the logical
                // tree of a another object. If you attempt to add an Element to another parent
                // without removing it first, an ArgumentException is thrown. The WPF logical tree
                // contains UIElement and ContentElement types. A disconnected UIElement is Visual child,
                // but not part of the logical tree."
                while (customMenu.HasItems)
                {
                    // Always takes the first item, so the loop ends once customMenu is empty.
                    object movedItem = customMenu.Items[0];
                    customMenu.Items.RemoveAt(0);

                    if (movedItem is Separator)
                    {
                        Separator sep = movedItem as Separator;
                        // If the item still reports a menu as its Parent, it is removed there as
                        // well, so it has no logical parent when it is added below.
                        if (sep.Parent is MenuItem)
                        {
                            (sep.Parent as MenuItem).Items.Remove(movedItem);
                        }
                        else if (sep.Parent is ContextMenu)
                        {
                            (sep.Parent as ContextMenu).Items.Remove(movedItem);
                        }
                        // skip the null check, don't want a separator inserted by default to be hidden
                    }
                    else if (movedItem is MenuItem)
                    {
                        MenuItem item = movedItem as MenuItem;
                        if (item.Parent is MenuItem)
                        {
                            (item.Parent as MenuItem).Items.Remove(movedItem);
                        }
                        else if (item.Parent is ContextMenu)
                        {
                            (item.Parent as ContextMenu).Items.Remove(item);
                        }
                    }

                    RightClickContextMenu.Items.Add(movedItem);
                    // The flag is overwritten on every pass, so only the last moved item counts. A
                    // custom menu ending in a separator leaves it false, and so does a missing
                    // custom menu; in both cases no separator is added before Cut.
                    hasCreatedSomethingOtherThanASeparatorOrNull = !(movedItem is Separator);
                }
            }

            AddBottomPartDefaultContextMenu(RightClickContextMenu, hasCreatedSomethingOtherThanASeparatorOrNull);

            return RightClickContextMenu;
        }

        protected void AddTopPartDefaultContextMenu(ContextMenu menu, bool addSeparatorAfterTheLastItem)
        {
            bool atLeastOneItemWasSuccessfullyAdded = false;
            // Add Expand | Collapse
            if (Children.Count > 0)
            {
                // Expand All appears whenever there are children; Collapse All additionally
                // requires this node to be expanded.
                menu.Items.Add(MenuItem_ExpandAll());
                atLeastOneItemWasSuccessfullyAdded = true;
            }

            if (Children.Count > 0 && IsExpanded)
            {
                menu.Items.Add(MenuItem_CollapseAll());
                atLeastOneItemWasSuccessfullyAdded = true;
            }

            // The separator is added only when requested and when at least one item was added, so
            // an empty top section leaves no stray separator.
            if (addSeparatorAfterTheLastItem && atLeastOneItemWasSuccessfullyAdded)
            {
                menu.Items.Add(new Separator());
            }
        }

        protected void AddBaseNodePaletteContextMenu(ContextMenu menu, bool addSeparatorAfterTheLastItem, ICommand command)
        {
            // Uses the Insert header and the simplified hierarchy. It passes no binding because
            // the menu-level binding from CreateDefaultCommandBindings handles the insert command.
            AddBaseNodePaletteContextMenu(menu, addSeparatorAfterTheLastItem, resXResourceManager[ResXKeys.ContextMenu_Insert], true, command, null);
        }

        protected void AddBaseNodePaletteContextMenu(ContextMenu menu, bool addSeparatorAfterTheLastItem, string nameTopLevelMenuItem, bool simplifyMenu, ICommand command, CommandBinding commandBinding)
        {
            MenuItem menuItem = BaseNodeContextMenuItem(nameTopLevelMenuItem, command, commandBinding);
            if (menuItem != null)
            {
                // Flattens the palette tree to its leaf items to count them.
                List<AbstractPaletteBaseMenuItem> uniqueItems = this.GetAllDropablePrimitiveStepsItemsItems(menuItem);

                // With a threshold of 5 and 7 leaves the whole tree goes in as one submenu. With 3
                // leaves they are moved into the menu directly.
                if (uniqueItems.Count > NumberInlinedContexMenuItems)
                {
                    if (simplifyMenu)
                    {
                        menu.Items.Add(SimplifyMenuItemHierarchy(menuItem));
                    }
                    else
                    {
                        menu.Items.Add(menuItem);
                    }
                }
                else
                {
                    // Each leaf is detached from its folder item first, because a WPF element can
                    // have only one logical parent.
                    foreach (MenuItem eachItem in uniqueItems)
                    {
                        (eachItem.Parent as MenuItem).Items.Remove(eachItem);
                        // The leaf label is prefixed with the top-level name, so header "Insert"
                        // and leaf "Wait" give "Insert Wait".
                        eachItem.Header = string.Format(CultureInfo.InvariantCulture, "{0} {1}", nameTopLevelMenuItem, eachItem.Header);
                        menu.Items.Add(eachItem);
                    }
                }

                // A separator is added only after a non-empty menu that does not already end in
                // one, so separators never double up.
                if (menu.Items.Count != 0 && addSeparatorAfterTheLastItem && menuItem != null && !(menu.Items[menu.Items.Count - 1] is Separator))
                {
                    menu.Items.Add(new Separator());
                }
            }
        }

        protected void AddBottomPartDefaultContextMenu(ContextMenu menu, bool addSeparatorBeforeTheFirstItem)
        {
            // Separates the bottom section from what came before unless the menu is empty or
            // already ends in a separator; Cut, Copy, Paste and Delete are always added.
            if (addSeparatorBeforeTheFirstItem && menu.Items.Count > 0 && !(menu.Items[menu.Items.Count - 1] is Separator))
            {
                menu.Items.Add(new Separator());
            }

            menu.Items.Add(this.MenuItem_Cut());
            menu.Items.Add(this.MenuItem_Copy());
            menu.Items.Add(this.MenuItem_Paste());
            menu.Items.Add(new Separator());
            menu.Items.Add(this.MenuItem_Delete());
        }

        /// <summary>
        /// Simplifies the menu hierarchy.
        /// Turns:
        /// 
        /// {Insert Request/list of inner insertable items}
        /// --&gt; "Item Palette Items"
        /// 
        /// {Insert Request/list of inner insertable items}
        /// --&gt; "Built Ins"
        /// ----&gt; "Run Mode"
        /// 
        /// Into:
        /// 
        /// {Insert Request/list of inner insertable items}
        /// --&gt; "Item Palette Items"
        /// 
        /// {Insert Request/list of inner insertable items}
        /// --&gt; "Run Mode"
        /// </summary>
        /// <param name="item">MenuItem representing a InsertRequest.  This MethodItem should contain both the "item palette items" and a "buit ins" inserts that the user can perform.</param>
        /// <returns>The simplified menu hierarchy.</returns>
        protected MenuItem SimplifyMenuItemHierarchy(MenuItem item)
        {
            // Acts only when the item has exactly one child and that child has items of its own.
            // Anything else is returned unchanged, and only one folder level is flattened.
            if ((item == null) || !item.HasItems || (item.Items.Count != 1))
            {
                return item;
            }

            MenuItem folderItem = item.Items[0] as MenuItem;
            if ((folderItem == null) || !folderItem.HasItems)
            {
                return item;
            }

            (folderItem.Parent as MenuItem).Items.Remove(folderItem);

            do
            {
                // Children are taken from the front until the folder is empty. Children that are
                // neither a MenuItem nor a Separator are removed and not carried over.
                Control child = folderItem.Items[0] as Control;
                folderItem.Items.RemoveAt(0);

                if (child is MenuItem)
                {
                    MenuItem innerItem = (MenuItem)child;
                    folderItem.Items.Remove(innerItem);
                    item.Items.Add(innerItem);
                }
                else if (child is Separator)
                {
                    Separator innerItem = (Separator)child;
                    folderItem.Items.Remove(innerItem);
                    item.Items.Add(innerItem);
                }
            }
            while (folderItem.HasItems);
            return item;
        }

        protected virtual ReadOnlyObservableCollection<BaseNode> GetChildCollection()
        {
            // Declarations, which have a null ChildOwningNode, get an empty collection, so their
            // Children is empty rather than null.
            if (ChildOwningNode != null)
            {
                return ChildOwningNode.Children;
            }

            return new ReadOnlyObservableCollection<BaseNode>(new ObservableCollection<BaseNode>());
        }

        protected List<AbstractPaletteBaseMenuItem> GetAllDropablePrimitiveStepsItemsItems(MenuItem item)
        {
            List<AbstractPaletteBaseMenuItem> primitiveLibraryItemMenuItems = new List<AbstractPaletteBaseMenuItem>();

            // Entries whose PaletteItem is a PaletteItem are leaves; any other entry is descended
            // into. Every entry must be an AbstractPaletteBaseMenuItem, since the foreach casts
            // each one.
            foreach (AbstractPaletteBaseMenuItem menuItem in item.Items)
            {
                if (menuItem.PaletteItem is PaletteItem)
                {
                    primitiveLibraryItemMenuItems.Add(menuItem);
                }
                else
                {
                    primitiveLibraryItemMenuItems.AddRange(GetAllDropablePrimitiveStepsItemsItems(menuItem));
                }
            }

            return primitiveLibraryItemMenuItems;
        }

        #endregion

        #region private functions

        /// <summary>
        /// newNode must not yet be in documentRoot's tree. Only declarations and tasks are renamed,
        /// and for them documentRoot is cast to RealTimeSequence. The name is split into a text
        /// part and a trailing number, and the number is raised until no clash remains.
        /// </summary>
        private static void MakeUniqueName(BaseNode newNode, RootNode documentRoot)
        {
            if (newNode.Root == documentRoot)
            {
                throw new ArgumentException("newNode can not be part of same tree as documentRoot.  MakeUniqueName should be called prior to adding newNode.");
            }

            if (newNode is AbstractDeclaration)
            {
                AbstractDeclaration newDecl = (AbstractDeclaration)newNode;
                AbstractDeclaration foundDecl = null;
                RealTimeSequence realTimeSequenceRoot = (RealTimeSequence)documentRoot;

                // Matches the run of digits at the end of the name, so "Gain12" splits into "Gain"
                // and 12.
                Match match = Regex.Match(newDecl.Identifier, "([0-9]+)$");
                string preText;
                long incrementNumber;
                if (match.Success)
                {
                    preText = newDecl.Identifier.Substring(0, match.Index);
                    // A digit run too long to fit in a long fails to parse and leaves 0, so the
                    // first candidate gets suffix 1.
                    long.TryParse(match.Value, out incrementNumber);
                }
                else
                {
                    preText = newDecl.Identifier;
                    // A name without digits starts at 1, so the first renamed candidate is the
                    // name plus 2. If "x" is taken it becomes "x2", and if "x2" is taken too it
                    // becomes "x3".
                    incrementNumber = 1;
                }

                do
                {
                    // The check runs before any increment, so a name that is already free is kept
                    // unchanged.
                    realTimeSequenceRoot.Variables.FindVariable(newDecl.Identifier, out foundDecl);
                    if (foundDecl != null)
                    {
                        // var names cannot be duplicated
                        ++incrementNumber;
                        newDecl.Identifier = preText + incrementNumber.ToString();
                    }
                }
                while (foundDecl != null);
            }
            else if (newNode is NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Task)
            {
                Task task = (Task)newNode;

                bool foundDup;
                RealTimeSequence seqRoot = (RealTimeSequence)documentRoot;

                Match match = Regex.Match(task.TaskName, "([0-9]+)$");
                string preText;
                long incrementNumber;
                if (match.Success)
                {
                    preText = task.TaskName.Substring(0, match.Index);
                    long.TryParse(match.Value, out incrementNumber);
                }
                else
                {
                    preText = task.TaskName;
                    incrementNumber = 1;
                }

                do
                {
                    // Task names are checked against every Task in the whole sequence using the
                    // same suffix scheme, for example "Loop" becomes "Loop2".
                    foundDup = seqRoot.FindRecursive<Task>((node) => { return node.TaskName == task.TaskName; }) != null;
                    if (foundDup)
                    {
                        incrementNumber++;
                        task.TaskName = preText + incrementNumber.ToString();
                    }
                }
                while (foundDup);
            }
        }

        private void NotifyIsSelectedCustomChanged()
        {
            if (this.Document != null)
            {
                // The document keeps its selected-node list in step with this flag; after Dispose
                // the document is null and nothing happens.
                this.Document.UpdateSelectedNodes(this);
            }
        }

        private bool PredicateCanPaletteNodeBeAChild(object item)
        {
            // Non-node items always pass. Declarations are never offered by the insert menu. Any
            // other node passes only when Append is among its valid drop effects.
            BaseNode node = item as BaseNode;
            if (node != null)
            {
                if (item is AbstractDeclaration)
                {
                    return false;
                }
                else
                {
                    // The initial value is overwritten by the out argument and is never read.
                    DragDropEffects preferredEffect = DragDropEffects.All;
                    return ((this.DetermineValidDropEffects(node, out preferredEffect) & DropEffects.Append) == DropEffects.Append);
                }
            }

            return true;
        }

        private void ApplyVisualFilterRecursivelyToBaseNodePaletteItems(MenuItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.HasItems)
            {
                // Branches with no acceptable leaf are removed and surviving branches are filtered
                // further. Decrementing i after RemoveAt re-checks the item that moved into slot
                // i, so none is skipped.
                for (int i = 0; i < item.Items.Count; i++)
                {
                    if (!this.PreviewBaseNodePaletteHasValidChildItem(((MenuItem)item.Items.GetItemAt(i))))
                    {
                        item.Items.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        ApplyVisualFilterRecursivelyToBaseNodePaletteItems(((MenuItem)item.Items.GetItemAt(i)));
                    }
                }
            }
            else
            {
                if (item is AbstractPaletteBaseMenuItem)
                {
                    AbstractPaletteBaseMenuItem checkItem = item as AbstractPaletteBaseMenuItem;
                    // A leaf is kept only if it has a node type, is not a folder and passes the
                    // filter. An empty folder fails the folder test and is removed from its
                    // parent.
                    if (checkItem.ContainedPaletteItemBaseNodeType != null
                        && checkItem.PaletteItem.GetType() != typeof(PaletteFolder)
                        && ItemContextMenuElementsViewFilter.Invoke(checkItem.ContainedPaletteItemBaseNodeType))
                    {
                        // Don't remove.
                    }
                    else
                    {
                        (item.Parent as MenuItem).Items.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the palette tree into menu items. Leaves get the command, the binding, and their
        /// own node as CommandParameter, which ItemPaletteInsertItemExecuted later clones. Folders
        /// recurse into their children.
        /// </summary>
        private void AddBaseNodeSubItemMenusToPalette(MenuItem parentMenuItem, IEnumerable<AbstractPaletteBase> paletteFolderBasedMenuItem, ICommand command, CommandBinding commandBinding)
        {
            if (paletteFolderBasedMenuItem != null && parentMenuItem != null
                && paletteFolderBasedMenuItem.Any())
            {
                foreach (AbstractPaletteBase item in paletteFolderBasedMenuItem)
                {
                    AbstractPaletteBaseMenuItem currentItem = new AbstractPaletteBaseMenuItem(item);
                    if (item is PaletteItem)
                    {
                        if (command != null)
                        {
                            currentItem.Command = command;
                        }

                        if (commandBinding != null)
                        {
                            currentItem.CommandBindings.Add(commandBinding);
                        }

                        currentItem.CommandParameter = currentItem.ContainedPaletteItemBaseNodeType;
                    }

                    parentMenuItem.Items.Add(currentItem); // always add here to make certain it is available even the ApplyVisualFilter runs

                    if (item is PaletteFolder)
                    {
                        AddBaseNodeSubItemMenusToPalette(currentItem, (item as PaletteFolder).Children, command, commandBinding);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if any leaf under parentItem passes the filter, or if the filter is null. A
        /// leaf that is not an AbstractPaletteBaseMenuItem counts as valid, and a leaf folder or a
        /// leaf without a node type counts as invalid.
        /// </summary>
        private bool PreviewBaseNodePaletteHasValidChildItem(MenuItem parentItem)
        {
            if (ItemContextMenuElementsViewFilter == null)
            {
                return true;
            }

            if (parentItem != null && parentItem.Items != null)
            {
                if (parentItem.Items.Count == 0)
                {
                    AbstractPaletteBaseMenuItem baseMenuItem = parentItem as AbstractPaletteBaseMenuItem;
                    if (baseMenuItem == null)
                    {
                        return true;
                    }

                    if (baseMenuItem.ContainedPaletteItemBaseNodeType != null
                        && baseMenuItem.PaletteItem.GetType() != typeof(PaletteFolder)
                        && ItemContextMenuElementsViewFilter.Invoke(baseMenuItem.ContainedPaletteItemBaseNodeType))
                    {
                        return true;
                    }
                }
                else
                {
                    bool result = false;

                    // Returns as soon as one entry passes, so reaching the end means none did.
                    foreach (AbstractPaletteBaseMenuItem menuItem in parentItem.Items)
                    {
                        if (menuItem != null)
                        {
                            if (menuItem.ContainedPaletteItemBaseNodeType != null
                                && menuItem.PaletteItem.GetType() != typeof(PaletteFolder))
                            {
                                result = ItemContextMenuElementsViewFilter.Invoke(menuItem.ContainedPaletteItemBaseNodeType);
                            }
                            else
                            {
                                result = this.PreviewBaseNodePaletteHasValidChildItem(menuItem);
                            }
                        }

                        if (result)
                        {
                            return true;
                        }
                    }

                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// This will create the root node for the menu containing the available citems that can be added for a primitive type.
        /// </summary>
        /// <param name="header">Not used!</param>
        /// <returns>Returns the menu root node.</returns>
        private MenuItem PopulateBaseNodePrimitiveItemMenu(string header, ICommand command, CommandBinding commandBinding)
        {
            // Sequence palette. It returns null when filtering leaves nothing, and then no insert
            // entry is added at all.
            MenuItem menuItem = new MenuItem(); ;
            menuItem.Header = defaultItemPaletteMenuParentHeader;

            AddBaseNodeSubItemMenusToPalette(menuItem, builtInPalette.SequenceRootFolder.Children, command, commandBinding);
            ApplyVisualFilterRecursivelyToBaseNodePaletteItems(menuItem);

            if (menuItem.Items.Count == 0)
            {
                return null;
            }

            return menuItem;
        }

        /// <summary>
        /// This will create the root node for the menu containing the available items that can be added for a step type.
        /// </summary>
        /// <param name="header">This node's display name.</param>
        /// <returns>Returns the menu root node.</returns>
        private MenuItem PopulateBaseNodeStepsItemMenu(string header, ICommand command, CommandBinding commandBinding)
        {
            // Profile palette. Unlike the sequence palette it returns the item even when filtering
            // empties it; with 0 leaves the caller then inlines nothing.
            MenuItem menuItem = new MenuItem(); ;
            menuItem.Header = header;

            AddBaseNodeSubItemMenusToPalette(menuItem, builtInPalette.StimulusProfileRootFolder.Children, command, commandBinding);
            ApplyVisualFilterRecursivelyToBaseNodePaletteItems(menuItem);

            return menuItem;
        }

        private void PropertyChangedForwarding(object sender, PropertyChangedEventArgs e)
        {
            // The sender is not examined; the raised paths depend only on the owned node's type,
            // so labels and glyphs that read these paths update. Other node types raise nothing.
            if (OwnedNode is LocalDeclaration)
            {
                RaiseDerivedPropertyChanges("OwnedNode");
                RaiseDerivedPropertyChanges("OwnedNode.DefaultValue");
            }
            else if (OwnedNode is ReturnDeclaration)
            {
                RaiseDerivedPropertyChanges("OwnedNode");
                RaiseDerivedPropertyChanges("OwnedNode.DefaultValue");
                RaiseDerivedPropertyChanges("OwnedNode.Value");
            }
            else if (OwnedNode is CaseStatement)
            {
                RaiseDerivedPropertyChanges("OwnedNode");
                RaiseDerivedPropertyChanges("OwnedNode.Parent.CaseValue");
            }
        }

        /// <summary>
        /// If this view model owns the node, it is the result. Otherwise the method walks up from
        /// the node, collecting it and its ancestors, until it reaches this node or a parentless
        /// node, then descends along the reversed list. For this→A→B and node B the list [B, A]
        /// becomes [A, B]. It returns null if this node was never reached.
        /// </summary>
        private BaseNodeViewModel FindBaseNodeViewModelFromOwnedNodeDeep(BaseNode ownedNode, Action<BaseNodeViewModel> action)
        {
            if (this.OwnedNode == ownedNode)
            {
                if (action != null)
                {
                    action(this);
                }

                return this;
            }

            List<BaseNode> nodes = new List<BaseNode>();
            BaseNode check = ownedNode;
            do
            {
                nodes.Add(check);
                check = check.Parent;
            }
            while (check.Parent != null && check != this.OwnedNode); // Add BaseNode.Parent == null && node != this.OwnedNode check incase the node is not contained by same tree.

            if (check != this.OwnedNode)
            {
                return null;
            }
            nodes.Reverse();

            return FindBaseNodeViewModelFromOwnedNodeDeep(nodes, action);
        }

        /// <summary>
        /// For each node on the path it looks only among the current view model's direct children.
        /// On a miss it stays at that level and carries on, so the result is the deepest view model
        /// found, which may be an ancestor of the target.
        /// </summary>
        private BaseNodeViewModel FindBaseNodeViewModelFromOwnedNodeDeep(IEnumerable<BaseNode> ownedNodes, Action<BaseNodeViewModel> action)
        {
            BaseNodeViewModel result = this;
            BaseNodeViewModel found = null;

            foreach (BaseNode node in ownedNodes)
            {
                found = result.FindChildBaseNodeViewModelFromOwnedChild(node);
                if (found != null)
                {
                    result = found;
                    if (action != null)
                    {
                        action(result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns a dropped node into the form the target accepts, in step with
        /// DetermineValidDropEffects. Declarations are converted between parameter, local and
        /// channel kinds, become a new return declaration, or become an assignment expression;
        /// references become a call step or a call expression. All other nodes are returned
        /// unchanged.
        /// </summary>
        private BaseNode PromoteNode(BaseNode newNode, BaseNode baseNodeTarget)
        {
            AbstractDeclaration abstractDeclaration = newNode as AbstractDeclaration;
            if (abstractDeclaration != null)
            {
                if ((baseNodeTarget is Parameters) || (baseNodeTarget is ParameterDeclaration))
                {
                    if (newNode is LocalDeclaration)
                    {
                        // The cast through the exact source type selects the conversion defined
                        // between those two declaration types.
                        newNode = (ParameterDeclaration)(LocalDeclaration)newNode;
                    }
                    else if (newNode is ChannelReferenceDeclaration)
                    {
                        newNode = (ParameterDeclaration)(ChannelReferenceDeclaration)newNode;
                    }
                }
                else if (baseNodeTarget is LocalVariables || baseNodeTarget is LocalDeclaration)
                {
                    if (newNode is ParameterDeclaration)
                    {
                        newNode = (LocalDeclaration)(ParameterDeclaration)newNode;
                    }
                    else if (newNode is ChannelReferenceDeclaration)
                    {
                        newNode = (LocalDeclaration)(ChannelReferenceDeclaration)newNode;
                    }
                }
                else if (baseNodeTarget is ChannelReferences || baseNodeTarget is ChannelReferenceDeclaration)
                {
                    if (newNode is ParameterDeclaration)
                    {
                        newNode = (ChannelReferenceDeclaration)(ParameterDeclaration)newNode;
                    }
                    else if (newNode is LocalDeclaration)
                    {
                        newNode = (ChannelReferenceDeclaration)(LocalDeclaration)newNode;
                    }
                }
                else if (baseNodeTarget is ReturnDeclaration)
                {
                    // Keeps only the identifier and default value; InsertNode then copies that
                    // default into the existing return declaration.
                    newNode = new ReturnDeclaration(abstractDeclaration.Identifier, abstractDeclaration.DefaultValue);
                }
                else
                {
                    // The variable is added to the sequence only if its root is a RealTimeSequence
                    // and no variable already has that identifier. The expression is built in
                    // either case.
                    RealTimeSequence realTimeSequenceRoot = baseNodeTarget.Root as RealTimeSequence;
                    if (realTimeSequenceRoot != null)
                    {
                        AbstractDeclaration foundDecl;
                        realTimeSequenceRoot.Variables.FindVariable(abstractDeclaration.Identifier, out foundDecl);
                        if (foundDecl == null)
                        {
                            if (abstractDeclaration is ParameterDeclaration)
                            {
                                realTimeSequenceRoot.Variables.Parameters.AddParameter((ParameterDeclaration)abstractDeclaration);
                            }
                            else if (abstractDeclaration is LocalDeclaration)
                            {
                                realTimeSequenceRoot.Variables.LocalVariables.AddLocalVariable((LocalDeclaration)abstractDeclaration);
                            }
                            else if (abstractDeclaration is ChannelReferenceDeclaration)
                            {
                                realTimeSequenceRoot.Variables.ChannelReferences.AddChannelReference((ChannelReferenceDeclaration)abstractDeclaration);
                            }
                        }
                    }

                    string expressionValue = string.Empty;
                    if (abstractDeclaration.DataType == DataType.Array)
                    {
                        // An array assigns its first element the default for the element type,
                        // giving "arr[0] = " followed by that value's text. A scalar gives, for
                        // example, "x = 5".
                        DataValue value = DataValue.GetDataValueOfType((abstractDeclaration.DefaultValue as DataValueArray).ChildType);
                        expressionValue = abstractDeclaration.Identifier + string.Format("[0] = {0}", value.ToString());
                    }
                    else
                    {
                        expressionValue = abstractDeclaration.Identifier + " = " + abstractDeclaration.DefaultValue.ToString();
                    }
                    newNode = new Expression(expressionValue);
                }
            }
            else if (newNode is Reference)
            {
                Reference refNode = (Reference)newNode;
                RealTimeSequence loadedRefSeq;
                try
                {
                    // The referenced sequence is taken from the cache, cloned so it stays usable
                    // after the release, and released again. Any failure leaves it null, and the
                    // result is then built without parameters.
                    StimulusDocumentViewModel seqDoc = Caches.Instance.Stimulus.GetDocument(refNode.Path);
                    loadedRefSeq = new RealTimeSequence((RealTimeSequence)seqDoc.OwnedNode); // Clone it
                    Caches.Instance.Stimulus.ReleaseDocument(seqDoc);
                }
                catch
                {
                    loadedRefSeq = null;
                }

                if (baseNodeTarget is NationalInstruments.VeriStand.StimulusProfileDefinitionApi.RealTimeSequenceGroupStep || baseNodeTarget is ActionStep)
                {
                    // convert dropping Ref node to Div Step
                    RealTimeSequenceCallStep step = new RealTimeSequenceCallStep(refNode.Path);
                    if (loadedRefSeq != null)
                    {
                        // Each parameter of the called sequence becomes an assignment, using its
                        // default channel when one is set and its default value otherwise.
                        foreach (ParameterDeclaration reqParam in loadedRefSeq.Variables.Parameters.Variables)
                        {
                            if (!string.IsNullOrEmpty(reqParam.DefaultAssignment.Channel))
                            {
                                // The default value holds an Channel name.
                                step.AddReplaceParameterAssignment(new RealTimeSequenceCallParameterAssignment(reqParam.Identifier, reqParam.DefaultAssignment));
                            }
                            else
                            {
                                step.AddReplaceParameterAssignment(new RealTimeSequenceCallParameterAssignment(reqParam.Identifier, reqParam.DefaultValue));
                            }
                        }
                    }

                    newNode = step;
                }
                else if (!(OwnedNode is References || OwnedNode is Reference))
                {
                    bool firstRun = true;
                    StringBuilder builder = new StringBuilder();

                    References refs = ((RealTimeSequence)baseNodeTarget.Root).References;
                    string idString = string.Empty;

                    // need to add reference
                    Reference existingReference = refs.Find<Reference>((x) => { return x.Path.Equals(refNode.Path); });
                    if (existingReference == null)
                    {
                        refs.AddReference(new Reference(refNode));
                        idString = refNode.Alias;
                    }
                    else
                    {
                        idString = existingReference.Alias;
                    }

                    // Alias "Ramp" with parameters a and b yields "Ramp(a, b)"; if the sequence
                    // could not be loaded the result is "Ramp()".
                    builder.Append(idString);
                    builder.Append("(");

                    if (loadedRefSeq != null)
                    {
                        foreach (ParameterDeclaration refParam in loadedRefSeq.Variables.Parameters.Variables)
                        {
                            if (firstRun)
                            {
                                firstRun = false;
                            }
                            else
                            {
                                builder.Append(", ");
                            }

                            builder.Append(refParam.Identifier);
                        }
                    }

                    builder.Append(")");
                    newNode = new Expression(builder.ToString());
                }
            }

            return newNode;
        }

        private void CollapseExpandRecursively(IEnumerable<BaseNodeViewModel> items, bool isExpanded)
        {
            // Depth-first. Reading Children builds the view models of the whole subtree if they do
            // not exist yet.
            if (items != null)
            {
                foreach (BaseNodeViewModel item in items)
                {
                    item.IsExpanded = isExpanded;
                    // Recursive call
                    CollapseExpandRecursively(item.Children, isExpanded);
                }
            }
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Insert a request into the sequence (called by delgate command)
        /// </summary>
        /// <param name="sender">sender of the command, the context menu which the command was issued from</param>
        /// <param name="e">parameters associated with the command</param>
        private void ItemPaletteInsertItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is BaseNode)
            {
                // Inserts a clone, so the palette's own node is never placed in the document and
                // can be used again. The clone always goes in as the last child.
                InsertNode((BaseNode)(e.Parameter as BaseNode).Clone(), DropEffects.Append);
            }
        }

        /// <summary>
        /// Determines whether an item can be inserted
        /// </summary>
        /// <param name="sender">sender of the command, the context menu which the command was issued from</param>
        /// <param name="e">parameters associated with the command</param>
        private void ItemPaletteInsertItemCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Insertion is offered only while the document reports a valid license.
            e.CanExecute = Document.HasValidLicense;
        }
        #endregion

        #region replacementContextMenuCommandBindings
        private CommandBindingCollection CreateDefaultCommandBindings()
        {
            // Returns a new collection on each call, because every context menu needs its own
            // bindings. They route the palette insert command from any item in the menu to this
            // view model's handlers.
            CommandBindingCollection defaultbindings = new CommandBindingCollection()
                {
                    new CommandBinding(StimulusRoutedCommands.ItemPaletteInsertItemInvoked,
                            this.ItemPaletteInsertItemExecuted,
                            this.ItemPaletteInsertItemCanExecute),
                };
            return defaultbindings;
        }
        #endregion
    }
}

/*
 * Hosts a document's tree views in WPF and turns mouse clicks, keyboard commands, context menus
 * and drag and drop into changes on the bound DocumentViewModel and its BaseNodeViewModel nodes.
 * Setting Document rebinds the DataContext and moves the node-created subscription and the Add
 * Reference command binding to the new document, while setting DocumentClosed to true disposes the
 * control. Selection lives in each node's IsSelectedCustomBaseNodeViewModel flag plus the
 * document's MostRecentSelectedNode, which serves as the anchor for Shift ranges. The tree last
 * focused or right-clicked is kept as CurrentTree, and only that tree's mouse-down event is
 * subscribed. Cut, copy and paste go through SPEClipboard, and PasteCommandCanExecute leaves a
 * parent-level flag in a field that PasteCommandExecuted later reads. Drag and drop runs through a
 * TreeViewDragDropHandler whose callbacks are wired in the constructor, and a tree takes part only
 * after a subclass passes it to RegisterTreeView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// A base user control that contains methods used by bindings, contextmenus, and dragdrop events.
    /// </summary>
    public class BaseNodeDocumentControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// BaseCode Document
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(DocumentViewModel), typeof(BaseNodeDocumentControl),
                new UIPropertyMetadata(null, OnDocumentPropertyChanged));

        /// <summary>
        /// Stores if the Document is Closed.
        /// </summary>
        public static readonly DependencyProperty DocumentClosedProperty =
            DependencyProperty.Register("DocumentClosed", typeof(bool), typeof(BaseNodeDocumentControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDocumentClosedPropertyChanged));

        /// <summary>
        /// The tree whose item mouse-downs are currently routed to CurrentTree_MouseDownEvent. It
        /// is set only through the CurrentTree property, so that a PropertyChanged notification is
        /// raised.
        /// </summary>
        private TreeViewEnhanced tree;
        /// <summary>
        /// Owns the drag and drop wiring for every registered tree. It is set to null on dispose,
        /// so RegisterTreeView and UnregisterTreeView must not be called after disposal.
        /// </summary>
        private BaseDragDropHandler dragHandler;
        /// <summary>
        /// Guards Dispose so that handlers are removed only once, whether Dispose is called
        /// directly or through DocumentClosed.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Written as a side effect by PasteCommandCanExecute and read by PasteCommandExecuted.
        /// When true, the paste goes to the parent of the selected node instead of into the node
        /// itself.
        /// </summary>
        private bool _pasteAtParentLevel;

        /// <summary>
        /// Sets up basic document functionality, including drag and drop and available
        /// commands to execute on this control.
        /// </summary>
        public BaseNodeDocumentControl()
        {
            // The handler is built without a target object. Trees are attached later, one at a
            // time, through RegisterTreeView.
            dragHandler = new TreeViewDragDropHandler(null);

            // The drag side uses three callbacks: AddDragData fills the payload, TestDraggable
            // decides whether an item may start a drag, and HandleMoved removes the source node
            // after a move.
            dragHandler.SpecifyDrag(
                new DragDataHandler(AddDragData),
                new TestDependencyObjectHandler(TestDraggable),
                new DependencyObjectHandler(HandleMoved));
            // The drop side uses two callbacks: IsDropAllowed chooses the effect shown while
            // hovering, and HandleDrop inserts a clone of the node when the drop is not an
            // internal move.
            dragHandler.SpecifyDrop(
                new DoDropHandler(HandleDrop),
                new IsDropAllowedHandler(IsDropAllowed));
            // Drops that begin and end inside the handled trees go to InternalMove, which moves
            // the existing view model rather than inserting a copy.
            dragHandler.InternalMoveHandler = new InternalMoveHandler(InternalMove);

            // OnContextMenuOpening marks the event handled and opens a menu built for the clicked
            // node. Without it, the control's default context menu would appear instead.
            this.AddHandler(ContextMenuOpeningEvent, new ContextMenuEventHandler(OnContextMenuOpening));

            // Delete, Cut, Copy and Paste are bound on the control itself, so keyboard shortcuts
            // from any focused child tree bubble up to these handlers.
            this.CommandBindings.Add
            (
                new CommandBinding
                (
                    ApplicationCommands.Delete,
                    new ExecutedRoutedEventHandler(DeleteItemCommandExecuted),
                    new CanExecuteRoutedEventHandler(DeleteItemCommandCanExecute)
                )
            );

            //Set up cut copy and paste operations
            this.CommandBindings.Add
            (
                new CommandBinding
                (
                    ApplicationCommands.Cut,
                    new ExecutedRoutedEventHandler(CutCommandExecuted),
                    new CanExecuteRoutedEventHandler(CutCommandCanExecute)
                )
            );

            // Copy needs only copyable nodes, while Cut also requires that the nodes can be
            // removed; the two CanExecute handlers differ only in that test.
            this.CommandBindings.Add
            (
                new CommandBinding
                (
                    ApplicationCommands.Copy,
                    new ExecutedRoutedEventHandler(CopyCommandExecuted),
                    new CanExecuteRoutedEventHandler(CopyCommandCanExecute)
                )
            );

            // Paste depends on both the current selection and the clipboard contents, and its
            // CanExecute also records where the paste will land.
            this.CommandBindings.Add
            (
                new CommandBinding
                (
                    ApplicationCommands.Paste,
                    new ExecutedRoutedEventHandler(PasteCommandExecuted),
                    new CanExecuteRoutedEventHandler(PasteCommandCanExecute)
                )
            );

            // When the control becomes visible again, the current tree is refocused so that routed
            // commands can reach the control once more.
            this.IsVisibleChanged += VisibilityChanged;
            // Right clicks are caught in the preview phase, before the tree acts on them, so that
            // the clicked tree can become CurrentTree first.
            this.AddHandler(PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(OnPreviewMouseRightButtonDown));
            
            // The handler is attached to the shared options singleton, which outlives this
            // control. Dispose(true) detaches it so the singleton does not keep the control alive.
            SPEOptions.Instance.PropertyChanged += SPEOptions_PropertyChanged;
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~BaseNodeDocumentControl()
        {
            // From the finalizer, managed handlers are not touched; the call only marks the
            // instance as disposed.
            Dispose(false);
        }

        /// <summary>
        /// Event that is fired when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets if multiple items are selected within the document.
        /// </summary>
        public bool MultipleItemsSelected
        {
            // When no document is bound, this reports false, so context menus are built in
            // single-item form.
            get
            {
                if (Document == null)
                {
                    return false;
                }
                return Document.MultipleItemsSelected;
            }
        }

        /// <summary>
        /// Gets or sets whether the Document has been closed.
        /// </summary>
        public bool DocumentClosed
        {
            // This value binds two-way by default. When it is set to true,
            // OnDocumentClosedPropertyChanged disposes the control.
            get { return (bool)GetValue(DocumentClosedProperty); }
            set { SetValue(DocumentClosedProperty, value); }
        }

        /// <summary>
        /// The Document the user is currently have opened.
        /// </summary>
        public DocumentViewModel Document
        {
            // Assigning a document triggers OnDocumentPropertyChanged, which rewires the
            // DataContext, the event subscriptions and the Add Reference binding.
            get { return (DocumentViewModel)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// This property holds the tree whose selection is in use. It is swapped by
        /// TreeViewFocusChanged and by OnPreviewMouseRightButtonDown.
        /// </summary>
        private TreeViewEnhanced CurrentTree
        {
            get { return tree; }
            set
            {
                tree = value;
                // Raises PropertyChanged, so bindings to CurrentTree follow each switch between
                // trees.
                NotifyPropertyChanged("CurrentTree");
            }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing. The first call also removes this object from the
            // finalizer queue, so Dispose(false) will not run later.
            if (!disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Handles TreeView drag over event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TreeView_DragOver(object sender, DragEventArgs e)
        {
            // Auto-scrolls while a drag hovers near the edge. Here it picks which ScrollViewer to
            // scroll and which element the mouse position is measured against.
            TreeView tree = sender as TreeView;
            Control control = tree;
            ScrollViewer viewer = VisualTreeHelperUtil.FindVisualChild<ScrollViewer>(tree);

            //If there is no vertical scroll, look for the parent
            //This is so that the dragging is not limited to the visible region of the Vertical scroll.
            if (viewer == null || viewer.ScrollableHeight == 0)
            {
                // If no parent ScrollViewer exists, the tree's own viewer is kept. The mouse
                // position is then measured against that viewer rather than against the tree.
                viewer = VisualTreeHelperUtil.FindVisualParent<ScrollViewer>(tree) ?? viewer;
                control = viewer;
            }

            // The position is measured relative to the chosen control, so scrolling follows the
            // region that actually scrolls.
            UIUtilities.AutoScrollScrollViewer(viewer, control, e.GetPosition(control).Y, e.GetPosition(control).X);
        }

        /// <summary>
        /// Registers tree with drag and drop manager.
        /// </summary>
        /// <param name="tree">Tree to register.</param>
        protected void RegisterTreeView(ItemsControl tree)
        {
            // Until a tree is registered here, none of the drag callbacks wired in the constructor
            // fire for it.
            dragHandler.HandleObject(tree);
        }

        /// <summary>
        /// Unregisters tree with drag and drop manager.
        /// </summary>
        /// <param name="tree">Tree to unregister.</param>
        protected void UnregisterTreeView(TreeView tree)
        {
            // Detaches a tree from the handler. After this call, the tree can neither start a drag
            // nor receive a drop.
            dragHandler.UnhandleObject(tree);
        }

        /// <summary>
        /// Listens for the new tree view to gain focus and saves it to the editor so
        /// it can have the data context changed when the current document changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TreeViewFocusChanged(object sender, RoutedEventArgs e)
        {
            // Moving focus to a different tree clears the document's selection and moves the
            // mouse-down subscription, so that only one tree at a time feeds
            // CurrentTree_MouseDownEvent.
            TreeViewEnhanced tree = sender as TreeViewEnhanced;
            // The non-short-circuit & evaluates both comparisons, but neither dereferences
            // CurrentTree, so a null CurrentTree simply skips this block.
            if (CurrentTree != null & CurrentTree != tree)
            {
                Document?.DeselectAllNodes();
                CurrentTree.TreeViewItemMouseDown -= CurrentTree_MouseDownEvent;
            }

            // Refocusing the same tree does nothing here, so the handler is never subscribed twice
            // to one tree.
            if (CurrentTree != tree)
            {
                CurrentTree = tree;
                CurrentTree.TreeViewItemMouseDown += CurrentTree_MouseDownEvent;
            }
        }

        /// <summary>
        /// disposing.
        /// </summary>
        /// <param name="disposing">disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call does any work. A call from the finalizer skips the managed
            // cleanup and only sets the flag.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Clearing every binding also removes the Add Reference binding that
                    // OnDocumentPropertyChanged added for a stimulus document.
                    this.CommandBindings.Clear();
                    // RemoveHandler matches by delegate target and method, so a new delegate built
                    // from the same method removes the one added in the constructor.
                    this.RemoveHandler(ContextMenuOpeningEvent, new ContextMenuEventHandler(OnContextMenuOpening));
                    this.RemoveHandler(PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(OnPreviewMouseRightButtonDown));
                    this.IsVisibleChanged -= VisibilityChanged;

                    // The singleton may already be gone during shutdown, so it is checked before
                    // unsubscribing.
                    if (SPEOptions.Instance != null)
                    {
                        SPEOptions.Instance.PropertyChanged -= SPEOptions_PropertyChanged;
                    }

                    if (CurrentTree != null)
                    {
                        CurrentTree.TreeViewItemMouseDown -= CurrentTree_MouseDownEvent;
                    }

                    if (Document != null)
                    {
                        Document.BaseNodeViewModelHasBeenCreatedEvent -= Document_BaseNodeViewModelHasBeenCreatedEvent;
                    }

                    // Both references are dropped, so any later call that relies on them will find
                    // null.
                    tree = null;
                    dragHandler = null;
                }

                disposed = true;
            }
        }

        private static void OnDocumentClosedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseNodeDocumentControl control = (BaseNodeDocumentControl)d;

            // This callback is registered only for DocumentClosed, so this name check always
            // matches.
            if (e.Property.Name.Equals("DocumentClosed"))
            {
                // Only a change to true disposes the control; setting the value back to false does
                // not revive it.
                if (e.NewValue.Equals(true))
                {
                    control.Dispose();
                }
            }
        }

        private static void OnDocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseNodeDocumentControl control = (BaseNodeDocumentControl)d;

            // On the first assignment there is no old document, so nothing is removed and the new
            // document is simply wired up.
            if (e.OldValue != null)
            {
                // The Document property has already changed, so the old document is taken from
                // the change and unsubscribed; the new one is subscribed once below.
                ((DocumentViewModel)e.OldValue).BaseNodeViewModelHasBeenCreatedEvent -= control.Document_BaseNodeViewModelHasBeenCreatedEvent;

                // The old document's Add Reference binding goes with it, so the command reaches
                // the document shown.
                foreach (CommandBinding binding in control.CommandBindings.Cast<CommandBinding>().Where(b => b.Command == StimulusRoutedCommands.AddReference).ToList())
                {
                    // The matching bindings are collected into a list first, because removing them
                    // while enumerating CommandBindings itself would invalidate the enumeration.
                    control.CommandBindings.Remove(binding);
                }
            }

            // Bindings in the control's XAML resolve against the document from here on; a null
            // document clears the DataContext.
            control.DataContext = control.Document;

            if (control.Document != null)
            {
                // Only a StimulusDocumentViewModel gets an Add Reference binding, and its handlers
                // run on that view model rather than on this control.
                if (control.Document is StimulusDocumentViewModel)
                {
                    StimulusDocumentViewModel stimulusDocumentViewModel = control.Document as StimulusDocumentViewModel;
                    
                    // A binding is added every time a stimulus document is assigned; the one of
                    // the document before it was removed above.
                    control.CommandBindings.Add
                    (
                        new CommandBinding
                        (
                            StimulusRoutedCommands.AddReference,
                            new ExecutedRoutedEventHandler(stimulusDocumentViewModel.AddReferenceCommandExecuted),
                            new CanExecuteRoutedEventHandler(stimulusDocumentViewModel.AddReferenceCommandCanExecute)
                        )
                    );
                }

                // New nodes created in this document become the sole selection through
                // Document_BaseNodeViewModelHasBeenCreatedEvent.
                control.Document.BaseNodeViewModelHasBeenCreatedEvent += control.Document_BaseNodeViewModelHasBeenCreatedEvent;

                // A document that arrives with exactly one selected node has that node's flag set
                // again and is given it as the Shift anchor. With zero or several selected nodes,
                // the selection is left unchanged.
                if (control.Document.SelectedNodes.Count == 1)
                {
                    // Setting the flag again makes the tree show the selection that the document
                    // already holds.
                    control.Document.SelectedNodes[0].IsSelectedCustomBaseNodeViewModel = true;
                    control.Document.MostRecentSelectedNode = control.Document.SelectedNodes[0];
                }
            }
        }

        /// <summary>
        /// Makes the tree that holds the clicked item the current tree
        /// and passes the mouse down on to that tree.
        /// </summary>
        /// <param name="sender">Invalued</param>
        /// <param name="e">Event args containing information on a mouse event.</param>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The original source is usually an inner element of a row, so the visual tree is
            // walked upward to reach the enclosing item.
            TreeViewItemEnhanced clickedTreeViewItemEnhanced = VisualTreeHelperUtil.FindVisualParent<TreeViewItemEnhanced>(e.OriginalSource as DependencyObject);

            if (clickedTreeViewItemEnhanced != null)
            {
                // This repeats the tree switch of TreeViewFocusChanged, because a right click does
                // not necessarily move focus to the clicked tree.
                TreeViewEnhanced tree = clickedTreeViewItemEnhanced.OwningTreeViewEnhanced;
                if (CurrentTree != null & CurrentTree != tree)
                {
                    Document.DeselectAllNodes();
                    CurrentTree.TreeViewItemMouseDown -= CurrentTree_MouseDownEvent;
                }

                if (CurrentTree != tree)
                {
                    CurrentTree = tree;
                    CurrentTree.TreeViewItemMouseDown += CurrentTree_MouseDownEvent;
                }
                // The mouse-down is forwarded to the owning tree, which then raises
                // TreeViewItemMouseDown and reaches CurrentTree_MouseDownEvent with a right-button
                // action.
                clickedTreeViewItemEnhanced.OwningTreeViewEnhanced.MouseDownTreeViewItemEnhanced(clickedTreeViewItemEnhanced, e);
                // Leaving the event unhandled lets it keep routing, so the context menu can still
                // open afterwards.
                e.Handled = false;
            }
        }

        /// <summary>
        /// Handles the selection of items within the document.  
        /// First checks multiple keys that are used to enable different
        /// functionality when multiple objects are being selected at the same time
        /// </summary>
        /// <param name="sender">Invalued</param>
        /// <param name="e">Event args containing information on a mouse event.</param>
        private void CurrentTree_MouseDownEvent(object sender, TreeViewEnhancedChangedEventArgs e)
        {
            // Only button presses change the selection; every other tree action is ignored here.
            if (e.Action == TreeViewEnhancedAction.RightButtonPressed || e.Action == TreeViewEnhancedAction.LeftButtonPressed)
            {
                // The modifier key chooses the mode. Shift selects a range, Ctrl toggles a single
                // node, and no modifier gives a single selection.
                switch (e.SystemKey)
                {
                    //if the Shift key is pressed.
                    case Key.RightShift:
                    case Key.LeftShift:
                        // Only the first item of the event is used; any further items in the list
                        // are not read.
                        TreeViewItemEnhanced firstShiftItemSelected = e.Items[0];
                        BaseNodeViewModel clickedBaseNodeViewModelShift = null;
                        if (firstShiftItemSelected != null && firstShiftItemSelected.DataContext is BaseNodeViewModel)
                        {
                            clickedBaseNodeViewModelShift = (BaseNodeViewModel)firstShiftItemSelected.DataContext;
                            // The clicked node is flagged right away, so even the early exit below
                            // leaves it selected.
                            clickedBaseNodeViewModelShift.IsSelectedCustomBaseNodeViewModel = true;

                            // With no anchor yet, the clicked node becomes the anchor, and the
                            // check below then ends the Shift handling with just that node
                            // selected.
                            if (Document.MostRecentSelectedNode == null)
                            {
                                Document.MostRecentSelectedNode = clickedBaseNodeViewModelShift;
                            }
                            //Exclude no operation
                            if (Document.MostRecentSelectedNode == clickedBaseNodeViewModelShift)
                            {
                                break;
                            }

                            // Passing false to DeselectAllNodes is how this call differs from the
                            // others in this class; afterwards both range ends are flagged again.
                            Document.DeselectAllNodes(false);
                            clickedBaseNodeViewModelShift.IsSelectedCustomBaseNodeViewModel = true;
                            Document.MostRecentSelectedNode.IsSelectedCustomBaseNodeViewModel = true;

                            int rangeMax = Math.Max(Document.MostRecentSelectedNode.InstructionLineNumber, clickedBaseNodeViewModelShift.InstructionLineNumber);
                            int rangeMin = Math.Min(Document.MostRecentSelectedNode.InstructionLineNumber, clickedBaseNodeViewModelShift.InstructionLineNumber);


                            // The anchor is not moved by a Shift click, so repeated Shift clicks
                            // all extend from the same node.
                            if (Document is StimulusDocumentViewModel)
                            {
                                StimulusDocumentViewModel docStimulus = (StimulusDocumentViewModel)Document;

                                // A stimulus document shows code, variables and references in
                                // separate trees. The tree's Name picks which top-level list is
                                // searched, so a range never spans two trees, and a tree with any
                                // other name selects nothing more.
                                switch (CurrentTree.Name)
                                {
                                    case "UI_CodeTree":
                                        foreach (BaseNodeViewModel topLevelNode in docStimulus.CodeAsList)
                                        {
                                            foreach (BaseNodeViewModel node in topLevelNode.SearchChildrenRecursivelyIfTheyAreWithinInstructionLineNumberRange(rangeMin, rangeMax))
                                            {
                                                node.IsSelectedCustomBaseNodeViewModel = true;
                                            }
                                        }
                                        break;
                                    case "UI_VariablesTree":
                                        foreach (BaseNodeViewModel topLevelNode in docStimulus.VariablesAsList)
                                        {
                                            foreach (BaseNodeViewModel node in topLevelNode.SearchChildrenRecursivelyIfTheyAreWithinInstructionLineNumberRange(rangeMin, rangeMax))
                                            {
                                                node.IsSelectedCustomBaseNodeViewModel = true;
                                            }
                                        }
                                        break;
                                    case "UI_ReferencesTree":
                                        foreach (BaseNodeViewModel topLevelNode in docStimulus.ReferencesAsList)
                                        {
                                            foreach (BaseNodeViewModel node in topLevelNode.SearchChildrenRecursivelyIfTheyAreWithinInstructionLineNumberRange(rangeMin, rangeMax))
                                            {
                                                node.IsSelectedCustomBaseNodeViewModel = true;
                                            }
                                        }
                                        break;
                                }
                            }
                            else if (Document is StimulusProfileDocumentViewModel)
                            {
                                // For a profile document, the list is read from the current tree's
                                // DataContext, cast to StimulusProfileDocumentViewModel, rather
                                // than from Document.
                                foreach (BaseNodeViewModel topLevelNode in ((StimulusProfileDocumentViewModel)CurrentTree.DataContext).DocumentAsList)
                                {
                                    foreach (BaseNodeViewModel node in topLevelNode.SearchChildrenRecursivelyIfTheyAreWithinInstructionLineNumberRange(rangeMin, rangeMax))
                                    {
                                        node.IsSelectedCustomBaseNodeViewModel = true;
                                    }
                                }
                            }
                            //Done with ShiftKey Shortcut
                            break;
                        }
                        break;
                    //If the ctrl key is pressed
                    case Key.RightCtrl:
                    case Key.LeftCtrl:
                        // Ctrl adds a node to the selection without moving the anchor, so a later
                        // Shift range still starts from the previous plain click.
                        TreeViewItemEnhanced firstSelectedItem = e.Items[0];
                        if (firstSelectedItem != null && firstSelectedItem.DataContext is BaseNodeViewModel)
                        {
                            BaseNodeViewModel firstBaseViewModelSelected = (BaseNodeViewModel)firstSelectedItem.DataContext;
                            // Clicking an unselected node with either button adds it to the
                            // selection.
                            if (!firstBaseViewModelSelected.IsSelectedCustomBaseNodeViewModel)
                            {
                                firstBaseViewModelSelected.IsSelectedCustomBaseNodeViewModel = true;
                                break;
                            }
                            else if (e.Action == TreeViewEnhancedAction.LeftButtonPressed)
                            {
                                // A Ctrl left click on a selected node deselects it, unless it is
                                // the only selected node; a Ctrl right click on it changes
                                // nothing.
                                if (Document.SelectedNodes.Count != 1)
                                {
                                    firstBaseViewModelSelected.IsSelectedCustomBaseNodeViewModel = false;
                                }
                            }
                        }
                        break;
                    //If no modifier key is pressed
                    default:
                        // Without a modifier, a double click opens a sequence call's target, and
                        // the click then sets the selection.
                        TreeViewItemEnhanced clickedItem = e.Items[0];
                        if (clickedItem != null && clickedItem.DataContext is BaseNodeViewModel)
                        {
                            BaseNodeViewModel clickedBaseNodeViewModel = (BaseNodeViewModel)clickedItem.DataContext;

                            //Open the called sequence on a double click
                            if (e.MouseInfo.LeftButton == MouseButtonState.Pressed && e.MouseInfo.ClickCount == 2)
                            {
                                SequenceCallStepViewModel sequenceCallStep = clickedBaseNodeViewModel as SequenceCallStepViewModel;
                                if (sequenceCallStep != null)
                                {
                                    // The path comes from the step's sequence call. The document
                                    // opens only when the main window is the editor window and the
                                    // file exists on disk.
                                    string sequencePath = sequenceCallStep.ownedSequenceCall.SequencePath;
                                    StimulusProfileEditorUI editorWindow = Application.Current.MainWindow as StimulusProfileEditorUI;
                                    if (editorWindow != null && File.Exists(sequencePath))
                                    {
                                        editorWindow.documentWindowData.OpenDocumentHelper(false, sequencePath);
                                    }
                                }
                            }

                            // A left click makes the node the only selected one and the new
                            // anchor.
                            if (e.Action == TreeViewEnhancedAction.LeftButtonPressed)
                            {
                                Document.DeselectAllNodes();
                                clickedBaseNodeViewModel.IsSelectedCustomBaseNodeViewModel = true;
                                Document.MostRecentSelectedNode = clickedBaseNodeViewModel;
                            }
                            else if (!Document.SelectedNodes.Contains(clickedBaseNodeViewModel))
                            {
                                Document.DeselectAllNodes();
                                clickedBaseNodeViewModel.IsSelectedCustomBaseNodeViewModel = true;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A node created in the document becomes the only selected node and the Shift anchor. The
        /// document checks allow this handler to run even when no document is bound, in which case
        /// only the node's flag is set.
        /// </summary>
        private void Document_BaseNodeViewModelHasBeenCreatedEvent(object sender, BaseNodeViewModelChangedEventArgs e)
        {
            if (Document != null)
            {
                Document.DeselectAllNodes();
            }
            
            e.Item.IsSelectedCustomBaseNodeViewModel = true;
            
            if (Document != null)
            {
                Document.MostRecentSelectedNode = e.Item;
            }
        }

        /// <summary>
        /// Focuses the tree given as an input so that it can have commands (copy paste delete)
        /// pasted to it.
        /// </summary>
        /// <param name="sender">Invalued</param>
        /// <param name="e">Event args containing information on the property changed event.</param>
        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus goes back to the current tree only when the control turns visible. Becoming
            // hidden, or having no current tree, does nothing.
            if (CurrentTree != null && ((bool)e.NewValue))
            {
                CurrentTree.Focus();
            }
        }

        #region Context Menu
        /// <summary>
        /// Opens a context menu for given items.
        /// </summary>
        /// <param name="sender">Invalued</param>
        /// <param name="e">Event args containing information on the property changed event.</param>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The sender is this control, because the handler is added with AddHandler in the
            // constructor.
            BaseNodeDocumentControl baseNodeDocumentControl = sender as BaseNodeDocumentControl;
            if (baseNodeDocumentControl != null && baseNodeDocumentControl.CurrentTree != null && baseNodeDocumentControl.Document != null)
            {
                // Builds a fresh menu from the clicked node on each opening. A click outside any
                // item, or on an item whose DataContext is not a node, opens no menu.
                TreeViewItemEnhanced clickedItem = VisualTreeHelperUtil.FindVisualParent<TreeViewItemEnhanced>(e.OriginalSource as DependencyObject);
                if (clickedItem != null)
                {
                    BaseNodeViewModel clickedNode = clickedItem.DataContext as BaseNodeViewModel;
                    if (clickedNode != null)
                    {
                        // The node builds its own menu and is told whether more than one item is
                        // selected. It may return null, in which case no menu opens.
                        this.ContextMenu = clickedNode.ContextMenu(MultipleItemsSelected);
                        if (this.ContextMenu != null)
                        {
                            //Commandbindings must be added to the context menu as well as to the tree views otherwise they will not flow into the control
                            this.ContextMenu.CommandBindings.Add
                            (
                                new CommandBinding
                                (
                                    ApplicationCommands.Delete,
                                    new ExecutedRoutedEventHandler(DeleteItemCommandExecuted),
                                    new CanExecuteRoutedEventHandler(DeleteItemCommandCanExecute)
                                )
                            );

                            //Set up cut copy and paste operations. 
                            this.ContextMenu.CommandBindings.Add
                            (
                                new CommandBinding
                                (
                                    ApplicationCommands.Cut,
                                    new ExecutedRoutedEventHandler(CutCommandExecuted),
                                    new CanExecuteRoutedEventHandler(CutCommandCanExecute)
                                )
                            );

                            this.ContextMenu.CommandBindings.Add
                            (
                                new CommandBinding
                                (
                                    ApplicationCommands.Copy,
                                    new ExecutedRoutedEventHandler(CopyCommandExecuted),
                                    new CanExecuteRoutedEventHandler(CopyCommandCanExecute)
                                )
                            );

                            this.ContextMenu.CommandBindings.Add
                            (
                                new CommandBinding
                                (
                                    ApplicationCommands.Paste,
                                    new ExecutedRoutedEventHandler(PasteCommandExecuted),
                                    new CanExecuteRoutedEventHandler(PasteCommandCanExecute)
                                )
                            );

                            // The menu is opened by hand because the event is marked handled
                            // below, which stops the default opening.
                            this.ContextMenu.IsOpen = true;
                        }
                    }
                }
            }
            // The event is marked handled on every path, so without a menu from a node, no context
            // menu is shown at all.
            e.Handled = true;
        }
        #endregion

        #region Commands

        #region Delete

        /// <summary>
        /// Completes the delete item execution.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void DeleteItemCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {

                // Iterates over a copy of SelectedNodes, so the loop does not run over the live
                // collection while selection flags and nodes change. Each node is unflagged before
                // it is removed.
                foreach (BaseNodeViewModel deleteInstruction in new List<BaseNodeViewModel>(Document.SelectedNodes))
                {
                    deleteInstruction.IsSelectedCustomBaseNodeViewModel = false;
                    deleteInstruction.Remove();
                }

                // Marking the event handled prevents a second binding, such as the one on the
                // context menu, from deleting the same nodes again.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Determines if the item can be deleted.
        /// </summary>
        private void DeleteItemCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Starting from true means that a bound document with no selection still reports
                // Delete as available; running it then removes nothing.
                bool canExecute = true;

                if (Document != null)
                {
                    foreach (BaseNodeViewModel node in Document.SelectedNodes)
                    {
                        // A single node that cannot be removed disables Delete for the whole
                        // selection.
                        if (!node.IsRemovable())
                        {
                            canExecute = false;
                            break;
                        }
                    }
                }
                else
                {
                    canExecute = false;
                }

                e.CanExecute = canExecute;
                e.Handled = true;
            }
        }
        #endregion

        #region Cut
        /// <summary>
        /// Completes the cut item execution.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void CutCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Cut passes a copy of the selection to the clipboard with the Cut action and
                // leaves the nodes where they are; what happens to them afterwards is up to
                // SPEClipboard.
                SPEClipboard.SetDataObjects(new List<BaseNodeViewModel>(Document.SelectedNodes), SPEClipboardAction.Cut);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Determines if the cut item can be Executed.
        /// </summary>
        private void CutCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Cut is disabled for an empty selection. Otherwise every selected node must be
                // both copyable and removable.
                if (Document == null || Document.SelectedNodes == null || Document.SelectedNodes.Count == 0)
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                    
                    foreach (BaseNodeViewModel node in Document.SelectedNodes)
                    {
                        if (!node.CanItemBeCopied() || !node.IsRemovable())
                        {
                            e.CanExecute = false;
                            break;
                        }
                    }
                }
                
                e.Handled = true;
            }
        }
        #endregion

        #region Copy
        
        /// <summary>
        /// Completes the copy item execution.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void CopyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Copy puts a copy of the selection list on the clipboard. The command bindings on
                // the control and on the context menu both reach this handler.
                SPEClipboard.SetDataObjects(new List<BaseNodeViewModel>(Document.SelectedNodes), SPEClipboardAction.Copy);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Determines if the copy item can be executed.
        /// </summary>
        private void CopyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Copy is disabled for an empty selection, and for any selection that contains a
                // node that cannot be copied.
                if (Document == null || Document.SelectedNodes == null || Document.SelectedNodes.Count == 0)
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                   
                    foreach (BaseNodeViewModel node in Document.SelectedNodes)
                    {
                        if (!node.CanItemBeCopied() )
                        {
                            e.CanExecute = false;
                            break;
                        }
                    }
                }

                e.Handled = true;
            }
        }
        #endregion

        #region Paste
        /// <summary>
        /// Completes the paste item execution.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void PasteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                List<BaseNodeViewModel> pastedBaseNodeViewModels;
                BaseNodeViewModel baseNode;

                // With several selected nodes the first one is the target, and with exactly one
                // the document's SingleSelectedNode is used. This relies on CanExecute having
                // rejected an empty selection.
                if (Document.SelectedNodes.Count != 1)
                {
                    baseNode = Document.SelectedNodes[0];
                }
                else
                {
                    baseNode = Document.SingleSelectedNode;
                }
              
                // The flag comes from the last PasteCommandCanExecute run. When it is true, the
                // parent of the target's owned node is looked up across the document and the items
                // are pasted into it.
                if (!_pasteAtParentLevel)
                {
                    pastedBaseNodeViewModels = SPEClipboard.PasteDataObjects(baseNode);
                }
                else 
                {
                    pastedBaseNodeViewModels = SPEClipboard.PasteDataObjects(Document.FindBaseNodeViewModelFromOwnedNodeDeep(baseNode.OwnedBaseNode.Parent));
                }

                // The pasted nodes replace the selection, and the last one pasted becomes the
                // Shift anchor.
                Document.DeselectAllNodes();
                foreach(BaseNodeViewModel newNode in pastedBaseNodeViewModels)
                {
                    newNode.IsSelectedCustomBaseNodeViewModel = true;
                    Document.MostRecentSelectedNode = newNode;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Determines if it is possible to paste the item somewhere
        /// </summary>
        private void PasteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Paste needs a bound document, at least one selected node and something on the
                // clipboard.
                if (Document == null || Document.SelectedNodes == null || Document.SelectedNodes.Count == 0 || !SPEClipboard.HasItemsToPaste)
                {
                    e.CanExecute = false;
                }
                else
                {
                    BaseNodeViewModel baseNode;

                    // The target is chosen exactly as in PasteCommandExecuted, so the placement
                    // checked here is the one that will be used there.
                    if (Document.SelectedNodes.Count != 1)
                    {
                        baseNode = Document.SelectedNodes[0];
                    }
                    else
                    {
                        baseNode = Document.SingleSelectedNode;
                    }

                    e.CanExecute = true;
                    bool first = true;
                    bool pasteAtParentLevel = false;

                    // Every clipboard node must fit the target, and all of them must land at the
                    // same level. For example, if one node allows Move and the next allows only
                    // MoveLocationWithin, the levels differ and Paste is disabled.
                    foreach (BaseNode node in SPEClipboard.BaseNodes)
                    {
                        // Each check writes its result into the field, so the field holds the last
                        // node's level when the loop finishes or stops early.
                        bool canObjectBeAChild = CanObjectBeAChild(baseNode, node, out _pasteAtParentLevel);

                        if (first)
                        {
                            pasteAtParentLevel = _pasteAtParentLevel;
                            first = false;
                        }

                        if (!canObjectBeAChild || _pasteAtParentLevel != pasteAtParentLevel)
                        {
                            e.CanExecute = false;
                            break;
                        }
                    }
                }

                e.Handled = true;
            }
        }
        #endregion
        #endregion

        #region Notify Property Changed
        /// <summary>
        /// Raises PropertyChanged for the given property name; when no handler is attached, nothing
        /// happens.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region DragDrop
        #region isDropAllowed

        /// <summary>
        /// Called while a drag hovers over a target. Only BaseNode payloads are accepted, and
        /// nothing can be dropped while the document is running.
        /// </summary>
        private DropEffects IsDropAllowed(DependencyObject dropTarget, IDataObject data, out DragDropEffects preferedDragEffect)
        {
            preferedDragEffect = DragDropEffects.None;

            if (!data.GetDataPresent(typeof(BaseNode)))
            {
                return DropEffects.None;
            }
            // Do not allow dragging  into after running
            if (Document.RunStatus)
            {
                return DropEffects.None;
            }

            BaseNode baseNodeToAdd;
            BaseNodeViewModel baseNodeVMTobeAddedTo;
            DropEffects dropEffect = DropEffects.None;
            baseNodeToAdd = (BaseNode)data.GetData(typeof(BaseNode));
            // The drop target's DataContext supplies the node that would receive the drop. Any
            // other kind of DataContext leaves the effect at None.
            baseNodeVMTobeAddedTo = (dropTarget as FrameworkElement).DataContext as BaseNodeViewModel;

            // There are cases where the drop target might be an element that
            // hasn't been linked up to support external drag/drop.  For
            // example, we don't yet provide support for dragging to column
            // headers in the data grid.  If we attempt to allow dropping there,
            // we end up with a cursor that indicates the drop will succeed, but
            // it can't possibly because there is no handler.  What we want is
            // for the cursor to indicate the drop cannot succeed, so the user is
            // informed of where drops _are_ allowed.

            if (baseNodeVMTobeAddedTo != null && baseNodeToAdd != null)
            {
                // A GenericViewModel target never accepts a drop. Other targets decide for
                // themselves, and they also set the preferred drag effect.
                if (baseNodeVMTobeAddedTo is GenericViewModel)
                {
                    dropEffect = DropEffects.None;
                }
                else
                {
                    dropEffect = baseNodeVMTobeAddedTo.DetermineValidDropEffects(baseNodeToAdd, out preferedDragEffect);
                }
            }
            return dropEffect;
        }

        /// <summary>
        /// Asks the parent which drop effects the proposed node would have, and maps them to a
        /// paste placement. Move is tested first, so a result that holds both Move and
        /// MoveLocationWithin pastes as a child.
        /// </summary>
        private bool CanObjectBeAChild(BaseNodeViewModel parent, BaseNode proposedChild, out bool pasteAtParentLevel)
        {
            // The initial value is overwritten by the out argument of the call that follows.
            DragDropEffects dragDropEffects = System.Windows.DragDropEffects.All;
            DropEffects dropEffects = parent.DetermineValidDropEffects(proposedChild, out dragDropEffects);

            //If the effect is move, can be a child
            if ((dropEffects & DropEffects.Move) == DropEffects.Move)
            {
                pasteAtParentLevel = false;
                return true;
            }

            //If the effect is paste into (as opposed to move into) it can be pasted in the parent
            if ((dropEffects & DropEffects.MoveLocationWithin) == DropEffects.MoveLocationWithin)
            {
                pasteAtParentLevel = true;
                return true;
            }

            pasteAtParentLevel = false;
            return false;
        }
        #endregion

        #region handleDrop
        /// <summary>
        /// Handles a drop that did not come from inside the registered trees. The node is cloned
        /// first, so the inserted node is separate from the dragged object.
        /// </summary>
        private void HandleDrop(FrameworkElement dropObject, IDataObject data, DropEffects dropEffect)
        {
            BaseNode baseNodeToAdd = (BaseNode)data.GetData(typeof(BaseNode));
            baseNodeToAdd = (BaseNode)baseNodeToAdd.Clone();

            BaseNodeViewModel dropTargetBaseNode = dropObject.DataContext as BaseNodeViewModel;

            if (dropTargetBaseNode != null && baseNodeToAdd != null)
            {
                dropTargetBaseNode.InsertNode(baseNodeToAdd, dropEffect);
            }
        }
        #endregion

        #region internalMove
        /// <summary>
        /// Handles a drop within the registered trees. The existing source view model is moved to
        /// the target rather than inserting a copy.
        /// </summary>
        private void InternalMove(FrameworkElement dragSourceObject, FrameworkElement dropObject, IDataObject data, DropEffects dropEffect)
        {
            BaseNode baseNodeToMove = (BaseNode)data.GetData(typeof(BaseNode));

            BaseNodeViewModel dropTargetBaseNode = dropObject.DataContext as BaseNodeViewModel;
            BaseNodeViewModel dragSourceBaseNode = dragSourceObject.DataContext as BaseNodeViewModel;

            if (dropTargetBaseNode != null && dragSourceBaseNode != null && baseNodeToMove != null)
            {
                if (dragSourceBaseNode.IsSelectedCustomBaseNodeViewModel)
                {
                    // When the dragged node is the selected one, the first container of the
                    // current tree gets its IsSelected set before the move.
                    DependencyObject item = CurrentTree.ItemContainerGenerator.ContainerFromIndex(0);
                    ((TreeViewItem)item).IsSelected = true;
                }
                
                dropTargetBaseNode.MoveNode(dragSourceBaseNode, dropEffect);
            }
        }
        #endregion

        #region dragHandler
        /// <summary>
        /// Used by the drag handler before a drag starts. The document's run state is checked
        /// first, then the item's DataContext; anything that is not a node cannot be dragged.
        /// </summary>
        private bool TestDraggable(DependencyObject item)
        {
            // Do not permit drag drops after the Program inorder to run to prevent write-collisions
            if (Document.RunStatus)
            {
                return false;
            }

            FrameworkElement listboxItem = item as FrameworkElement;
            if (listboxItem != null)
            {
                BaseNodeViewModel baseNodeViewModel = listboxItem.DataContext as BaseNodeViewModel;
                if (baseNodeViewModel != null)
                {
                    // Return declarations can be dragged only when their data type is not Void.
                    // Other nodes follow IsRemovable.
                    if ((baseNodeViewModel.OwnedBaseNode as ReturnDeclaration) == null)
                    {
                        return baseNodeViewModel.IsRemovable();
                    }
                    else
                    {
                        return ((baseNodeViewModel.OwnedBaseNode as ReturnDeclaration).DataType != Data.DataType.Void);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the owned BaseNode under the BaseNode type key, which IsDropAllowed, HandleDrop
        /// and InternalMove read back. A move is allowed only when that node is removable.
        /// </summary>
        private void AddDragData(DependencyObject item, DataObject dragDataObject, out bool allowMove)
        {
            FrameworkElement listboxItem = item as FrameworkElement;
            allowMove = false;
            if (listboxItem != null)
            {
                BaseNodeViewModel baseNodeViewModel = listboxItem.DataContext as BaseNodeViewModel;
                if (baseNodeViewModel != null)
                {
                    // The payload is the model node itself, not its view model, so a drop target
                    // only ever receives a BaseNode.
                    dragDataObject.SetData(typeof(BaseNode), baseNodeViewModel.OwnedBaseNode);
                    allowMove = baseNodeViewModel.OwnedBaseNode.IsRemovable;
                }
            }
        }

        /// <summary>
        /// The drag handler calls this after a move, and it removes the source node from its model;
        /// an item without a node DataContext is ignored.
        /// </summary>
        private void HandleMoved(DependencyObject item)
        {
            FrameworkElement listboxItem = item as FrameworkElement;
            if (listboxItem != null)
            {
                BaseNodeViewModel baseNodeViewModel = listboxItem.DataContext as BaseNodeViewModel;
                if (baseNodeViewModel != null)
                {
                    baseNodeViewModel.OwnedBaseNode.Remove();
                }
            }
        }
        #endregion

        #region Changes to SPE Options
        private void SPEOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any of the three line-number options reaches the same branch. Renumbering runs only
            // when ShowCodeLineNumbers is on and a document is bound.
            switch (e.PropertyName)
            {
                case "ShowCodeLineNumbers":
                case "ShowVariableLineNumbers":
                case "ShowReferenceLineNumbers":
                    if (SPEOptions.Instance.ShowCodeLineNumbers && Document != null)
                    {
                        // Instruction line numbers also define the ranges used by Shift selection,
                        // so this call updates those ranges as well.
                        Document.UpdateInstructionLineNumberOfAllBaseNodeViewModels();
                    }
                    break;
            }
        }
        #endregion
        #endregion

        #region getters for all selected nodes
        /// <summary>
        /// Gathers selected nodes under a node, depth first. A selected child is added once, by the
        /// recursive call, which adds the child itself.
        /// </summary>
        private List<BaseNodeViewModel> GetSelectedNodesFromNode(BaseNodeViewModel node)
        {
            // A node that is not selected adds nothing itself, yet its children are still
            // searched, so selected nodes under an unselected parent are found.
            List<BaseNodeViewModel> selectedNodeList = new List<BaseNodeViewModel>();
            if (node.IsSelectedCustomBaseNodeViewModel)
            {
                selectedNodeList.Add(node);
            }
            foreach (BaseNodeViewModel child in node.Children)
            {
                selectedNodeList.AddRange(GetSelectedNodesFromNode(child));
            }

            return selectedNodeList;
        }
        #endregion
    }
}

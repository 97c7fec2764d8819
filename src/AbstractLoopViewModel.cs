/*
 * Presents the four loop statement kinds (for, for-each, while and do-while) as one tree view
 * model. It produces their display text, a context menu of replace-with commands, and the
 * conversion from one loop kind to another. The constructor subscribes to the loop's governing
 * expression, and both Dispose and ReplaceExecuted detach that subscription, so any path that
 * changes or drops OwnedNode must leave one listener on the current expression. ContextMenu lazily
 * builds shared MenuItem instances whose command bindings route into ReplaceItemCanExecute and
 * ReplaceExecuted; the latter rebuilds the node, swaps it into the parent and refreshes bindings.
 * PropertyChangedForwarding turns expression text edits into property-change notifications for the
 * view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// The ViewModel that wraps a Statement node in the RealTimeSequence model
    /// </summary>
    internal class AbstractLoopViewModel : StatementViewModel
    {
        /// <summary>
        /// Cached menu lists for each loop kind, all created together on the first ContextMenu
        /// call. They share three MenuItem instances (replace with while, do-while and for), and no
        /// list offers a replacement by the node's own kind.
        /// </summary>
        private List<MenuItem> doWhileMenuItems;
        private List<MenuItem> whileMenuItems;
        private List<MenuItem> forMenuItems;
        private List<MenuItem> forEachMenuItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractLoopViewModel"/> class.
        /// </summary>
        /// <param name="owningDocument">The document this model is associated to in stimulus profile.</param>
        /// <param name="node">The base node.</param>
        protected AbstractLoopViewModel(DocumentViewModel owningDocument, AbstractLoop node)
            : base(owningDocument, node)
        {
            // Children shown under the loop come from its Body block rather than from the loop
            // node itself.
            ChildOwningNode = ((AbstractLoop)this.OwnedNode).Body;

            // Each loop kind keeps its governing expression in a different property, so the
            // subscription is chosen by type; Dispose and ReplaceExecuted must detach from the
            // same property chosen here.
            if (this.OwnedNode is ForLoop)
            {
                ForLoop forLoop = this.OwnedNode as ForLoop;

                forLoop.Iterations.PropertyChanged += this.PropertyChangedForwarding;
            }
            else if (this.OwnedNode is ForEachLoop)
            {
                ForEachLoop forEachLoop = this.OwnedNode as ForEachLoop;
                forEachLoop.ArrayExpression.PropertyChanged += this.PropertyChangedForwarding;
            }
            else if (this.OwnedNode is WhileLoop)
            {
                WhileLoop whileLoop = this.OwnedNode as WhileLoop;

                whileLoop.LoopTest.PropertyChanged += this.PropertyChangedForwarding;
            }
            else if (this.OwnedNode is DoWhileLoop)
            {
                DoWhileLoop doWhileLoop = this.OwnedNode as DoWhileLoop;

                doWhileLoop.LoopTest.PropertyChanged += this.PropertyChangedForwarding;
            }
        }

        /// <summary>
        /// Gets the display name for this view model
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Capacity 20 is only an initial buffer size; the StringBuilder grows as needed.
                StringBuilder displayName = new StringBuilder(20);

                // Example: a ForLoop with loop variable i whose Iterations formats as 10 yields
                // "For i in [0, 10)", a half-open range notation; with AutoYield off the final
                // text is "For i in [0, 10)*".
                if (this.OwnedNode is ForLoop)
                {
                    ForLoop forLoop = (ForLoop)this.OwnedNode;

                    displayName.AppendFormat(
                        CultureInfo.CurrentCulture,
                        "For {0} in [0, {1})",
                        forLoop.LoopVariable,
                        forLoop.Iterations);
                }
                else if (this.OwnedNode is ForEachLoop)
                {
                    ForEachLoop forEachLoop = (ForEachLoop)this.OwnedNode;
                    displayName.AppendFormat(
                        CultureInfo.CurrentCulture,
                        "For each {0} in {1}",
                        forEachLoop.LoopVariable,
                        forEachLoop.ArrayExpression);
                }
                else if (this.OwnedNode is WhileLoop)
                {
                    WhileLoop whileLoop = (WhileLoop)this.OwnedNode;
                    // An empty or null test text shows a placeholder prompt instead of a bare
                    // "While ".
                    if (string.IsNullOrEmpty(whileLoop.LoopTest.ExpressionString))
                    {
                        displayName.Append("While <Enter Repeat Condition>");
                    }
                    else
                    {
                        displayName.AppendFormat(
                            CultureInfo.CurrentCulture,
                            "While {0}",
                            whileLoop.LoopTest);
                    }
                }
                else if (this.OwnedNode is DoWhileLoop)
                {
                    DoWhileLoop doWhileLoop = (DoWhileLoop)this.OwnedNode;

                    if (string.IsNullOrEmpty(doWhileLoop.LoopTest.ExpressionString))
                    {
                        displayName.Append("Do While <Enter Repeat Condition>");
                    }
                    else
                    {
                        displayName.AppendFormat(
                            CultureInfo.CurrentCulture,
                            "Do While {0}",
                            doWhileLoop.LoopTest);
                    }
                }
                else
                {
                    // Any other AbstractLoop subtype falls back to its runtime type name.
                    displayName.Append(this.OwnedNode.GetType().Name);
                }

                // A trailing asterisk marks loops whose AutoYield flag is off, appended after
                // whichever text was chosen above.
                if (!(this.OwnedNode as AbstractLoop).AutoYield)
                {
                    displayName.Append('*');
                }

                return displayName.ToString();
            }
        }

        /// <summary>
        /// Creates a ViewModel from a node.  This method is necessary since it is not possible to have static abstract methods.
        /// </summary>
        /// <remarks>
        /// Derived classes should implement this by simply calling the constructor of their own type.  Derived classes
        /// should not do any additional work when creating viewmodels.  All other work should be done in a subsequent method
        /// call.
        /// </remarks>
        /// <param name="owningDocument">The document this model is associated to in stimulus profile.</param>
        /// <param name="node">The <see cref="AbstractLoop"/> to use when creating the viewmodel.</param>
        /// <returns>The ViewModel.</returns>
        public static AbstractLoopViewModel CreateViewModel(DocumentViewModel owningDocument, AbstractLoop node)
        {
            // Loops of every kind share this one view model type; the kind is told apart at run
            // time by testing OwnedNode.
            return new AbstractLoopViewModel(owningDocument, node);
        }

        /// <summary>
        /// Gets the context menu for this node
        /// </summary>
        /// <param name="multiSelectionActive"><c>true</c> if there are other tree view items are currently selected.</param>
        /// <returns>The menu items for this node.</returns>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "This method creates a list of commands on-the-fly.  This cannot be done with small helper methods.")]
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            ContextMenu menu = new ContextMenu();
            List<MenuItem> contextMenuItemsToUse = new List<MenuItem>();
            // All four lists are built in one pass, so a null forMenuItems means none exist yet.
            // After the first call the same MenuItem objects are reused for every later menu.
            if (this.forMenuItems == null)
            {
                MenuItem replaceWithWhile = new MenuItem();
                replaceWithWhile.Header = BaseNodeViewModel.GetString(ResXKeys.ContextMenu_ReplaceWithWhileLoop);
                replaceWithWhile.Command = StimulusRoutedCommands.ReplaceItem;
                replaceWithWhile.CommandBindings.Add(
                    new CommandBinding(StimulusRoutedCommands.ReplaceItem, this.ReplaceExecuted, this.ReplaceItemCanExecute));

                // CommandParameter carries the target loop type, which ReplaceExecuted casts back
                // to Type to pick the node to build.
                replaceWithWhile.CommandParameter = typeof(WhileLoop);

                MenuItem replaceWithDoWhile = new MenuItem();

                replaceWithDoWhile.Header = BaseNodeViewModel.GetString(ResXKeys.ContextMenu_ReplaceWithDoWhileLoop);
                replaceWithDoWhile.Command = StimulusRoutedCommands.ReplaceItem;
                replaceWithDoWhile.CommandBindings.Add(
                    new CommandBinding(StimulusRoutedCommands.ReplaceItem, this.ReplaceExecuted, this.ReplaceItemCanExecute));
                replaceWithDoWhile.CommandParameter = typeof(DoWhileLoop);

                MenuItem replaceWithFor = new MenuItem();

                replaceWithFor.Header = BaseNodeViewModel.GetString(ResXKeys.ContextMenu_ReplaceWithForLoop);
                replaceWithFor.Command = StimulusRoutedCommands.ReplaceItem;
                replaceWithFor.CommandBindings.Add(
                    new CommandBinding(StimulusRoutedCommands.ReplaceItem, this.ReplaceExecuted, this.ReplaceItemCanExecute));
                replaceWithFor.CommandParameter = typeof(ForLoop);

                this.forMenuItems = new List<MenuItem>();
                this.forEachMenuItems = new List<MenuItem>();
                this.doWhileMenuItems = new List<MenuItem>();
                this.whileMenuItems = new List<MenuItem>();

                this.forMenuItems.Add(replaceWithWhile);
                this.forMenuItems.Add(replaceWithDoWhile);
                this.forEachMenuItems.Add(replaceWithFor);
                this.forEachMenuItems.Add(replaceWithWhile);
                this.forEachMenuItems.Add(replaceWithDoWhile);
                this.doWhileMenuItems.Add(replaceWithFor);
                this.doWhileMenuItems.Add(replaceWithWhile);
                this.whileMenuItems.Add(replaceWithFor);
                this.whileMenuItems.Add(replaceWithDoWhile);
            }

            // The list is chosen from the current OwnedNode on every call, so after a replacement
            // the menu offers the other kinds. A node of none of the four kinds keeps the empty
            // list and gets no replace items.
            if (this.OwnedNode is ForLoop)
            {
                contextMenuItemsToUse = this.forMenuItems;
            }
            else if (this.OwnedNode is ForEachLoop)
            {
                contextMenuItemsToUse = this.forEachMenuItems;
            }
            else if (this.OwnedNode is WhileLoop)
            {
                contextMenuItemsToUse = this.whileMenuItems;
            }
            else if (this.OwnedNode is DoWhileLoop)
            {
                contextMenuItemsToUse = this.doWhileMenuItems;
            }

            // A WPF element can have only one logical parent, and the reused items may still sit
            // in a menu returned by an earlier call. Each item is therefore detached from that
            // menu before being added to the new one.
            foreach (MenuItem replaceWithItem in contextMenuItemsToUse)
            {
                if (replaceWithItem.Parent != null)
                {
                    (replaceWithItem.Parent as ContextMenu).Items.Remove(replaceWithItem);
                }

                menu.Items.Add(replaceWithItem);
            }

            // The replace items are placed first, then the menu is passed to DefaultContextMenu.
            return this.DefaultContextMenu(menu);
        }

        public override void Dispose()
        {
            // Detaches the listener from the expression of the current OwnedNode, which after a
            // replacement is the cloned expression that ReplaceExecuted subscribed to.
            if (this.OwnedNode is ForLoop)
            {
                ForLoop forLoop = this.OwnedNode as ForLoop;
                forLoop.Iterations.PropertyChanged -= this.PropertyChangedForwarding;
            }
            else if (this.OwnedNode is ForEachLoop)
            {
                ForEachLoop forEachLoop = this.OwnedNode as ForEachLoop;
                forEachLoop.ArrayExpression.PropertyChanged -= this.PropertyChangedForwarding;
            }
            else if (this.OwnedNode is WhileLoop)
            {
                WhileLoop whileLoop = this.OwnedNode as WhileLoop;
                whileLoop.LoopTest.PropertyChanged -= this.PropertyChangedForwarding;
            }
            else if (this.OwnedNode is DoWhileLoop)
            {
                DoWhileLoop doWhileLoop = this.OwnedNode as DoWhileLoop;
                doWhileLoop.LoopTest.PropertyChanged -= this.PropertyChangedForwarding;
            }

            // Clearing the bindings drops the references from the shared menu items back to this
            // view model's handlers. Each list is null-checked because the lists stay null if
            // ContextMenu was never called.
            if (this.forMenuItems != null)
            {
                foreach (MenuItem menuItem in this.forMenuItems)
                {
                    menuItem.CommandBindings.Clear();
                }
            }

            if (this.forEachMenuItems != null)
            {
                foreach (MenuItem menuItem in this.forEachMenuItems)
                {
                    menuItem.CommandBindings.Clear();
                }
            }

            if (this.whileMenuItems != null)
            {
                foreach (MenuItem menuItem in this.whileMenuItems)
                {
                    menuItem.CommandBindings.Clear();
                }
            }

            if (this.doWhileMenuItems != null)
            {
                foreach (MenuItem menuItem in this.doWhileMenuItems)
                {
                    menuItem.CommandBindings.Clear();
                }
            }

            base.Dispose();
        }

        /// <summary>
        /// Enables the replace commands only while the owning document reports a valid license;
        /// otherwise the items appear disabled.
        /// </summary>
        private void ReplaceItemCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Document.HasValidLicense;
        }

        /// <summary>
        /// Handles the StimulusRoutedCommands.ReplaceItem command.
        /// </summary>
        /// <param name="sender">The command button</param>
        /// <param name="e">The data</param>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Cyclomatic complex is actually quite low, but the parser can't figure it out.")]
        private void ReplaceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Carried values default to a non-yielding loop with variable i and an empty
            // expression, and each branch below overwrites them from the old loop. The variable
            // default is what a while or do-while loop gets when it becomes a for loop.
            BaseNode parent = this.OwnedBaseNode.Parent;
            bool autoYield = false;
            string loopVariable = "i";
            Expression expr = new Expression();

            BaseNode replaceChild = null;
            // The old expression is cloned rather than shared. The listener is removed from the
            // original before the old node is replaced, so edits to the discarded node no longer
            // reach this view model.
            if (this.OwnedBaseNode is ForLoop)
            {
                ForLoop forLoop = this.OwnedBaseNode as ForLoop;
                autoYield = forLoop.AutoYield;
                expr = (Expression)forLoop.Iterations.Clone();
                loopVariable = forLoop.LoopVariable;
                forLoop.Iterations.PropertyChanged -= this.PropertyChangedForwarding;
            }
            else if (this.OwnedBaseNode is ForEachLoop)
            {
                ForEachLoop forEachLoop = this.OwnedBaseNode as ForEachLoop;
                autoYield = forEachLoop.AutoYield;
                expr = (Expression)forEachLoop.ArrayExpression.Clone();
                loopVariable = forEachLoop.LoopVariable;
                forEachLoop.ArrayExpression.PropertyChanged -= this.PropertyChangedForwarding;
            }
            else if (this.OwnedBaseNode is WhileLoop)
            {
                WhileLoop whileLoop = this.OwnedBaseNode as WhileLoop;
                autoYield = whileLoop.AutoYield;
                expr = (Expression)whileLoop.LoopTest.Clone();
                whileLoop.LoopTest.PropertyChanged -= this.PropertyChangedForwarding;
            }
            else if (this.OwnedBaseNode is DoWhileLoop)
            {
                DoWhileLoop doWhileLoop = this.OwnedBaseNode as DoWhileLoop;
                autoYield = doWhileLoop.AutoYield;
                expr = (Expression)doWhileLoop.LoopTest.Clone();
                doWhileLoop.LoopTest.PropertyChanged -= this.PropertyChangedForwarding;
            }

            // Example: converting a WhileLoop whose test is x < 5 builds new ForLoop("i", clone of
            // x < 5, autoYield), so the test text becomes the iteration count expression
            // unchanged. Only the three types set as CommandParameter in ContextMenu are handled
            // here.
            if ((Type)e.Parameter == typeof(ForLoop))
            {
                replaceChild = new ForLoop(loopVariable, expr, autoYield);
            }
            else if ((Type)e.Parameter == typeof(WhileLoop))
            {
                replaceChild = new WhileLoop(expr, autoYield);
            }
            else if ((Type)e.Parameter == typeof(DoWhileLoop))
            {
                replaceChild = new DoWhileLoop(expr, autoYield);
            }

            // Body children are cloned into the new loop's Body in their existing order, while the
            // old loop keeps the originals.
            foreach (BaseNode child in (this.OwnedBaseNode as AbstractLoop).Body.Children)
            {
                (replaceChild as AbstractLoop).Body.AppendChild((BaseNode)child.Clone());
            }

            // Description is the only other node property copied; LoopVariable and AutoYield
            // travel through the constructors above.
            replaceChild.Description = this.OwnedBaseNode.Description;

            parent.ReplaceChild(this.OwnedBaseNode, replaceChild);
            // The expression listener moved above from the old loop's expression to the clone,
            // which the new loop holds as its own expression.
            expr.PropertyChanged += this.PropertyChangedForwarding;
            this.OwnedNode = replaceChild;
            // The children shown now come from the new loop's Body, which holds the copies.
            ChildOwningNode = ((AbstractLoop)this.OwnedNode).Body;
            // Notifies that OwnedNode changed and rebuilds the object property list, since the new
            // loop type exposes a different set of properties, for example LoopTest instead of
            // Iterations.
            this.RaiseDerivedPropertyChanges("OwnedNode");
            this.ForceRefreshObjectPropertyList();
        }

        private void PropertyChangedForwarding(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the expression text matter; other property changes on the expression
            // are ignored. Both the node and the path to its specific expression are raised, so
            // views bound at either level refresh.
            if (e.PropertyName == "ExpressionString")
            {
                this.RaiseDerivedPropertyChanges("OwnedNode");
                if (this.OwnedNode is ForLoop)
                {
                    this.RaiseDerivedPropertyChanges("OwnedNode.Iterations");
                }
                else if (this.OwnedNode is ForEachLoop)
                {
                    this.RaiseDerivedPropertyChanges("OwnedNode.ArrayExpression");
                }
                else if (this.OwnedNode is WhileLoop)
                {
                    this.RaiseDerivedPropertyChanges("OwnedNode.LoopTest");
                }
                else if (this.OwnedNode is DoWhileLoop)
                {
                    this.RaiseDerivedPropertyChanges("OwnedNode.LoopTest");
                }
            }
        }
    }
}

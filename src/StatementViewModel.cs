/*
 * Wraps a statement node of the sequence model for the stimulus editor tree, computing its display
 * text, its visible children and change notifications for its test expression. CreateViewModel is
 * the entry point: loop statements go to AbstractLoopViewModel, and every other statement gets
 * this class. The constructor subscribes to the test expression of an IfElse or Switch and Dispose
 * removes that subscription, so the two must stay in step. IfElse and Switch expose fixed pairs of
 * child nodes through GetChildCollection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// The ViewModel that wraps a Statement node in the RealTimeSequence model
    /// </summary>
    internal class StatementViewModel : BaseNodeViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatementViewModel"/> class.
        /// </summary>
        /// <param name="owningDocument">The document this model is associated to in stimulus profile.</param>
        /// <param name="node">The base node.</param>
        protected StatementViewModel(DocumentViewModel owningDocument, Statement node)
            : base(owningDocument, node)
        {
            // An expression statement has no owned children, so ChildOwningNode is cleared and the
            // subscription step is skipped; Dispose likewise finds nothing to remove for it.
            if (this.OwnedNode is Expression)
            {
                this.ChildOwningNode = null;
                return;
            }

            // Only IfElse and Switch have a test expression to watch; other statements get no
            // listener.
            if (this.OwnedNode is IfElse)
            {
                (this.OwnedNode as IfElse).TestExpression.PropertyChanged += this.PropertyChangedForwarding;
            }
            else if (this.OwnedNode is Switch)
            {
                (this.OwnedNode as Switch).TestExpression.PropertyChanged += this.PropertyChangedForwarding;
            }
        }

        /// <summary>
        /// Gets the display name for this view model
        /// </summary>
        public override string DisplayName
        {
            get
            {
                StringBuilder displayName = new StringBuilder(20);

                // Example: an expression statement with text a = 1 shows "a = 1", and with empty
                // or null text shows "<Enter Expression>".
                if (this.OwnedNode is Expression)
                {
                    if (string.IsNullOrEmpty((this.OwnedNode as Expression).ExpressionString))
                    {
                        displayName.Append("<Enter Expression>");
                    }
                    else
                    {
                        displayName.AppendFormat(
                            CultureInfo.CurrentCulture,
                            "{0}",
                            (this.OwnedNode as Expression).ExpressionString);
                    }
                }
                else if (this.OwnedNode is AbstractLoop)
                {
                    // You should not get here.  See AbstractLoopViewModel
                    throw new InvalidOperationException("DisplayName for AbstractLoops should be handled by subclass");
                }
                else if (this.OwnedNode is IfElse)
                {
                    IfElse ifElse = this.OwnedNode as IfElse;
                    if (string.IsNullOrEmpty(ifElse.TestExpression.ExpressionString))
                    {
                        displayName.Append("If <Enter Test Expression>");
                    }
                    else
                    {
                        displayName.AppendFormat(
                            CultureInfo.CurrentCulture,
                            "If {0}",
                            ifElse.TestExpression);
                    }
                }
                else if (this.OwnedNode is Switch)
                {
                    Switch switchNode = this.OwnedNode as Switch;
                    if (string.IsNullOrEmpty(switchNode.TestExpression.ExpressionString))
                    {
                        displayName.Append("Switch on <Enter Test Expression>");
                    }
                    else
                    {
                        displayName.AppendFormat(
                            CultureInfo.CurrentCulture,
                            "Switch on {0}",
                            switchNode.TestExpression);
                    }
                }
                else if (this.OwnedNode is Block)
                {
                    // A Block directly under an IfElse is one of its branches, labelled by
                    // comparing references. The IfTrue block reads Then and any other block of
                    // that IfElse reads Else; blocks elsewhere show their Name or a placeholder.
                    IfElse parentIfElse = this.OwnedNode.Parent as IfElse;
                    if (parentIfElse != null)
                    {
                        if (parentIfElse.IfTrue == this.OwnedNode)
                        {
                            displayName.Append("Then");
                        }
                        else
                        {
                            displayName.Append("Else");
                        }
                    }
                    else
                    {
                        Block block = this.OwnedNode as Block;
                        if (!string.IsNullOrEmpty(block.Name))
                        {
                            displayName.Append(block.Name);
                        }
                        else
                        {
                            displayName.Append("<Untitled Block>");
                        }
                    }
                }
                else if (this.OwnedNode is StopTask)
                {
                    StopTask stopTask = this.OwnedNode as StopTask;
                    displayName.Append("Stop Task: ");
                    if (string.IsNullOrEmpty(stopTask.TaskName))
                    {
                        displayName.Append("<Enter Task Name>");
                    }
                    else
                    {
                        // A set task name is shown in double quotes, for example Stop Task: "T1".
                        displayName.AppendFormat(CultureInfo.CurrentCulture, "\"{0}\"", stopTask.TaskName);
                    }
                }
                else if (this.OwnedNode is Comment)
                {
                    Comment comment = this.OwnedNode as Comment;
                    if (string.IsNullOrEmpty(comment.Text))
                    {
                        displayName.Append("<Insert Comment>");
                    }
                    else
                    {
                        displayName.Append(comment.Text);
                    }
                }
                else if (this.OwnedNode is GenerateError)
                {
                    GenerateError genError = this.OwnedNode as GenerateError;
                    displayName.Append("Generate Error: ");
                    displayName.Append(genError.Code.ToString());
                    // Example: code 5 with AbortSequence shows "Generate Error: 5 [Abort
                    // Sequence]"; ContinueSequence and any action not listed add no suffix.
                    switch (genError.Action)
                    {
                        case ErrorAction.ContinueSequence:
                            break;
                        case ErrorAction.AbortSequence:
                            displayName.Append(" [Abort Sequence]");
                            break;
                        case ErrorAction.StopSequence:
                            displayName.Append(" [Stop Sequence]");
                            break;
                    }
                }
                else
                {
                    // Statement types without a case fall back to their runtime type name.
                    displayName.Append(this.OwnedNode.GetType().Name);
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
        /// <param name="node">The <see cref="Statement"/> to use when creating the viewmodel.</param>
        /// <returns>The ViewModel.</returns>
        public static StatementViewModel CreateViewModel(DocumentViewModel owningDocument, Statement node)
        {
            // Loop statements are routed to the subclass so their display text and replace
            // commands come from AbstractLoopViewModel; the base DisplayName throws if a loop
            // reaches it.
            if (node is AbstractLoop)
            {
                return AbstractLoopViewModel.CreateViewModel(owningDocument, (AbstractLoop)node);
            }
            else
            {
                return new StatementViewModel(owningDocument, node);
            }
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // Removes the listener added in the constructor, chosen by the same type tests.
            if (this.OwnedNode is IfElse)
            {
                (this.OwnedNode as IfElse).TestExpression.PropertyChanged -= this.PropertyChangedForwarding;
            }
            else if (this.OwnedNode is Switch)
            {
                (this.OwnedNode as Switch).TestExpression.PropertyChanged -= this.PropertyChangedForwarding;
            }

            base.Dispose();
        }

        /// <inheritdoc />
        protected override ReadOnlyObservableCollection<BaseNode> GetChildCollection()
        {
            // IfElse and Switch do not list their children directly; the tree instead shows a
            // fixed pair of nodes, either the IfTrue and IfFalse branches or the Cases and Default
            // parts. The collection is new on each call and holds the references current at that
            // moment.
            IfElse ifNode = this.ChildOwningNode as IfElse;
            if (ifNode != null)
            {
                return new ReadOnlyObservableCollection<BaseNode>(
                    new ObservableCollection<BaseNode> { ifNode.IfTrue, ifNode.IfFalse });
            }

            Switch switchNode = this.ChildOwningNode as Switch;
            if (switchNode != null)
            {
                return new ReadOnlyObservableCollection<BaseNode>(
                    new ObservableCollection<BaseNode> { switchNode.Cases, switchNode.Default });
            }

            return base.GetChildCollection();
        }

        private void PropertyChangedForwarding(object sender, PropertyChangedEventArgs e)
        {
            // Only expression text edits trigger notifications. The node as a whole and, for
            // IfElse and Switch, the TestExpression path are raised so bound views refresh.
            if (e.PropertyName == "ExpressionString")
            {
                this.RaiseDerivedPropertyChanges("OwnedNode");
                if (this.OwnedNode is IfElse || this.OwnedNode is Switch)
                {
                    this.RaiseDerivedPropertyChanges("OwnedNode.TestExpression");
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;

using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// View model for a generic wrapper step.
    /// </summary>
    public class GenericViewModel : BaseNodeViewModel
    {
        #region Fields

        private string uid;
        private Uri glyph;
        private string displayName;

        #endregion


        #region Constructors

        /// <summary>
        /// Always call this constructor first to initialize the document model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="header">The display name.</param>
        /// <param name="uid">The identifier.</param>
        /// <param name="glyph">The custom glyph; a default glyph is used when null.</param>
        public GenericViewModel(BaseNodeViewModel model, string header, string uid, Uri glyph)
            : base(model.Document, new Block())
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (string.IsNullOrEmpty(header))
            {
                throw new ArgumentOutOfRangeException("header");
            }
            // A null glyph falls back to the ReturnVariable image, built as an absolute URI under
            // the glyphs directory.
            if (glyph == null)
            {
                glyph = new Uri(UIUtilities.StimulusProfileEditorUI_GlyphsDirectory + @"\DocumentTree\ReturnVariable.png", UriKind.Absolute);
            }

            // The wrapped node becomes the only child. The base receives a fresh Block, not the
            // wrapped node's model.
            this.Children = new ObservableCollection<BaseNodeViewModel>();
            this.Children.Add(model);
            this.displayName = header;
            this.glyph = glyph;
            this.uid = uid;
        }


        #endregion




        #region BaseNode overrides


        /// <summary>
        /// Overriden from BaseNode.  <see cref="BaseNode.TooltipString"/>
        /// </summary>
        public override string TooltipString
        {
            get
            {
                return null;    // this viewmodel doesn't have a tooltip
            }
        }


        /// <summary>
        /// Overriden from BaseNode.  <see cref="BaseNode.Uid"/>
        /// </summary>
        public override string Uid
        {
            get { return this.uid; }
        }


        /// <summary>
        /// Overriden from BaseNode.  <see cref="BaseNode.PrettyObjectType"/>
        /// </summary>
        public override string PrettyObjectType
        {
            get { return this.GetType().Name; }
        }


        /// <summary>
        /// List of edit view models that are children of this object.
        /// </summary>
        public ObservableCollection<BaseNodeViewModel> Children { get; private set; }


        /// <summary>
        /// Gets DisplayName.
        /// </summary>
        public override string DisplayName
        {
            get { return this.displayName; }
        }


        /// <summary>
        /// Gets Glyph.
        /// </summary>
        public override Uri Glyph
        {
            get { return this.glyph; }
        }

        /// <summary>
        /// Gets a ContextMenu populated with context menu items for this node
        /// </summary>
        /// <param name="multiSelectionActive">True if multiSelect is currently in effect</param>
        /// <returns>A context menu instance</returns>
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            // The menu is rebuilt on every call. Collapse All is offered only while the node is
            // expanded, and neither entry appears when there are no children.
            ContextMenu contextMenu = new ContextMenu();
            if (this.Children.Count > 0)
            {
                contextMenu.Items.Add(this.MenuItem_ExpandAll());
            }
            if (this.Children.Count > 0 && this.IsExpanded)
            {
                contextMenu.Items.Add(this.MenuItem_CollapseAll());
            }
            return contextMenu;
        }

        internal override void ExpandAllCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Expand All is enabled only when there is at least one child.
            e.CanExecute = this.Children.Count > 0;
        }

        internal override void ExpandAllExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            base.ExpandAllExecuted(sender, e);
        }

        #endregion

        #region SPE Find Functions

        internal override List<BaseNodeViewModel> SearchChildrenRecursivelyIfTheyAreWithinInstructionLineNumberRange(
            int lowerLimit,
            int upperLimit)
        {
            List<BaseNodeViewModel> Results = new List<BaseNodeViewModel>();

            // These nodes don't have instructions, but their children do.
            if ((this.InstructionLineNumber >= lowerLimit) && (this.InstructionLineNumber <= upperLimit))
            {
                Results.Add(this);
            }

            // Children are numbered after their parent, so once this node is at or past upperLimit
            // none of them can fall in range. For example, with limits 5..8 and this node at 8, it
            // is added but its children (9 onward) are not searched.
            if (this.InstructionLineNumber < upperLimit)
            {
                foreach (BaseNodeViewModel node in this.Children)
                {
                    Results.AddRange(node.SearchChildrenRecursivelyIfTheyAreWithinInstructionLineNumberRange(lowerLimit, upperLimit));
                }
            }

            return Results;
        }


        internal override int UpdateCodeLineNumbersChildren(int offset)
        {
            // Returns how many lines this subtree occupies: one for this node plus whatever each
            // child reports. For example, offset 10 with two single-line children gives this node
            // 10 and the children 11 and 12, and returns 3.
            if (SPEOptions.Instance.ShowCodeLineNumbers)
            {
				InstructionLineNumber = offset;
                int returnNumLinesShownByChildren = 1;

                if (this.Children != null)
                {
                    foreach (BaseNodeViewModel node in this.Children)
                    {
                        returnNumLinesShownByChildren +=
                            node.UpdateCodeLineNumbersChildren(this.InstructionLineNumber + returnNumLinesShownByChildren);
                    }
                }
                return returnNumLinesShownByChildren;
            }
            else
            {
                // With line numbers hidden the subtree takes no lines and InstructionLineNumber is
                // left as it was.
                return 0;
            }
        }
        #endregion
        #region Other Methods
        internal override ObjectPropertyList CreatePropertyList()
        {
            // This node has no editable properties, so the list is empty.
            return new ObjectPropertyList();
        }
        #endregion
    }
}

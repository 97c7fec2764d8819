using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.Internal;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Wrapper that includes the default VeriStand ClipboardLauncher and a list of BaseNodes.  All
    /// interaction between the BaseNodeViewModel and the SPEClipboard should take place through the
    /// SPEClipboard's API.
    /// </summary>
    static class SPEClipboard
    {
        /// <summary>
        /// Basenode items that will be used by the 'Paste' command.
        /// </summary>
		private static List<BaseNode> baseNodes = new List<BaseNode>();
        /// <summary>
        /// Records whether the last fill was a Cut or a Copy; Paste is rejected before it can be
        /// stored here.
        /// </summary>
        private static SPEClipboardAction action;


        //------------------------------------------------------------------------
        /// <summary>
        /// Indicates whether or not we can peform a 'Paste' command.
        /// </summary>
        public static bool HasItemsToPaste
        {
            get 
            { 
                // True after any Cut or Copy with at least one top-level item, until the next
                // fill.
                return baseNodes.Count > 0; 
            }
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Gets a ReadyOnlyCollection of the bas nodes
        /// </summary>
        public static ReadOnlyCollection<BaseNode> BaseNodes
        {
            get 
            { 
                // Read-only wrapper over the live list, so callers see later Cut or Copy changes
                // but cannot modify it.
                return baseNodes.AsReadOnly(); 
            }
        }

		
        /// <summary>
        /// Pastes copies of the clipboard data objects into the given parent.
        /// </summary>
		public static List<BaseNodeViewModel> PasteDataObjects(BaseNodeViewModel parentViewModel)
		{
			// The clipboard is left unchanged, so the same contents can be pasted any number of
			// times.
			if ( parentViewModel == null )
				throw new ArgumentNullException("parentViewModel");

			List<BaseNodeViewModel> newNodes = new List<BaseNodeViewModel>();
			foreach (BaseNode baseNode in baseNodes)
			{
				// Each paste inserts a fresh clone, so two pastes never share node instances with
				// each other or with the stored list.
				BaseNode clone = baseNode.Clone() as BaseNode;
				newNodes.Add( parentViewModel.InsertNode(clone, DropEffects.Copy) ); 
			}
			return newNodes;
		}


        //------------------------------------------------------------------------
        /// <summary>
        /// Places the items on the SPE clipboard.
        /// 
        /// Assumes:  Each BaseNode in the collection does not have a reference to its parent.
        /// </summary>
        public static void SetDataObjects(List<BaseNodeViewModel> items, SPEClipboardAction nodesAction)
        {
            // The caller's list is filtered and reordered in place.
            if (items == null)
                throw new ArgumentNullException("items");
            // Paste is a read action and cannot be used to fill the clipboard.
            if (nodesAction == SPEClipboardAction.Paste)
                throw new ArgumentOutOfRangeException("nodesAction");

            switch (nodesAction)
            {
                case SPEClipboardAction.Cut:
                    {
                        // Clearing happens only for Cut or Copy, so any other action value leaves
                        // the previous contents in place.
                        baseNodes.Clear();
                        action = nodesAction;

                        // Filtering runs before sorting and before nodes are removed from the
                        // tree; after removal the parent chains may no longer reach the other
                        // selected items.
                        FilterBaseNodeListToTopLevelNodes(items);
                        SortItemsByInstructionLineNumberAscending(items);

                        foreach (BaseNodeViewModel item in items)
                        {
							// Cut stores the original node rather than a clone, and then detaches
							// it from its view model parent.
							baseNodes.Add(item.OwnedBaseNode);
                            item.Remove();
                        }
                        break;
                    }
                case SPEClipboardAction.Copy:
                    {
                        baseNodes.Clear();
                        action = nodesAction;

                        FilterBaseNodeListToTopLevelNodes(items);
                        SortItemsByInstructionLineNumberAscending(items);

                        foreach (BaseNodeViewModel item in items)
                        {
							BaseNode owningNode = item.OwnedBaseNode;
							// Copy stores a clone, so edits to the source after copying do not
							// change what gets pasted.
							BaseNode cloned = owningNode.Clone() as BaseNode;
                            baseNodes.Add(cloned);
                        }

                        break;
                    }
                default:
                    return;
            }
        }

        private static void SortItemsByInstructionLineNumberAscending(List<BaseNodeViewModel> items)
        {
            // OrderBy is a stable sort, so items with equal line numbers keep their selection
            // order. For example, items at lines 7, 2 and 5 become 2, 5, 7.
            List<BaseNodeViewModel> sorted = items.OrderBy(item => item.InstructionLineNumber).ToList();
            items.Clear();
            items.AddRange(sorted);
        }

        /// <summary>
        /// To avoid adding redundant nodes to the clipboard (i.e. a parent and one of it child nodes).
        /// </summary>
        /// <param name="items"></param>
        private static void FilterBaseNodeListToTopLevelNodes(List<BaseNodeViewModel> items)
        {
            if (items == null)
                return;

			// Drops any item that has an ancestor also in the list. For example, selecting a
			// parent P and its grandchild C keeps only P, because P's copy already contains C.
			items.RemoveAll(node =>
				{
					// Walks every ancestor, not only the direct parent, so deeper nesting is also
					// caught. The cost is roughly depth times count for each item.
					for ( BaseNode parent = node.OwnedBaseNode.Parent; parent != null; parent = parent.Parent )
					{
						foreach ( BaseNodeViewModel item in items )
						{
							if ( parent == item.OwnedBaseNode )
								return true;
						}
					}
					return false;
				});
        }
    }
}

/*
 * Enumerates the nodes of a DevExpressTreeControl in depth-first pre-order, forwards or backwards,
 * optionally from a given start node and optionally skipping nodes that fail a predicate. The
 * iterator holds the tree, the predicate and an expand flag, and each GetEnumerator call builds a
 * fresh nested enumerator that reads them. When the flag is on, moving through the tree sets
 * Expanded on the nodes it passes, so a walk changes the tree's expansion state. Backward moves
 * require the flag, and Reset is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.AbstractTreeBuilder;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
	public class TreeControlNodeIterator : IEnumerable<IAbstractTreeNode>
	{
		private DevExpressTreeControl myTreeControl;
		private Predicate<IAbstractTreeNode> myAcceptor;
		/// <summary>
		/// True through the shorter constructors; when false, forward moves enter only nodes that
		/// are already expanded and backward moves throw.
		/// </summary>
		private readonly bool myExpandChildren;

		public DevExpressTreeControl TreeControl
		{
			get { return myTreeControl; }
		}

		public Predicate<IAbstractTreeNode> Acceptor
		{
			get { return myAcceptor; }
		}

		public TreeControlNodeIterator(DevExpressTreeControl treeControl) : this(treeControl, null)
		{
		}

		public TreeControlNodeIterator(DevExpressTreeControl treeControl, Predicate<IAbstractTreeNode> acceptor)
			: this(treeControl, acceptor, true)
		{
		}

		public TreeControlNodeIterator(DevExpressTreeControl treeControl, Predicate<IAbstractTreeNode> acceptor, bool expandChildren)
		{
			myTreeControl = treeControl;
			myAcceptor = acceptor;
			myExpandChildren = expandChildren;
		}

		public IEnumerator<IAbstractTreeNode> GetEnumerator(IAbstractTreeNode node)
		{
			return new TreeControlNodeEnumerator(this, node);
		}

		public IEnumerator<IAbstractTreeNode> GetEnumerator(IAbstractTreeNode node, bool isBackwards, bool returnCurrent)
		{
			return new TreeControlNodeEnumerator(this, node, isBackwards, returnCurrent);
		}

		public IEnumerator<IAbstractTreeNode> GetEnumerator()
		{
			return new TreeControlNodeEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private class TreeControlNodeEnumerator : IEnumerator<IAbstractTreeNode>
		{
			private TreeControlNodeIterator myIterator;
			private IAbstractTreeNode myNode;
			private bool myIsBackwards;
			private readonly bool myReturnCurrent;
			/// <summary>
			/// Lets MoveNext offer the start node once when returnCurrent is set.
			/// </summary>
			private bool myIsFirstTime = true;

			public TreeControlNodeEnumerator(TreeControlNodeIterator iterator)
			{
				myIterator = iterator;
			}

			public TreeControlNodeEnumerator(TreeControlNodeIterator iterator, IAbstractTreeNode node)
			{
				myIterator = iterator;
				myNode = node;
			}

			public TreeControlNodeEnumerator(TreeControlNodeIterator iterator, IAbstractTreeNode node, bool isBackwards, bool returnCurrent)
			{
				myIterator = iterator;
				myNode = node;
				myIsBackwards = isBackwards;
				myReturnCurrent = returnCurrent;
			}


			public bool MoveNext()
			{
				// The start node is offered first; if the acceptor rejects it, the walk simply
				// continues past it.
				if (myReturnCurrent && myIsFirstTime)
				{
					if (myIterator.Acceptor == null || myIterator.Acceptor(myNode))
					{
						myIsFirstTime = false;
						return true;
					}
					myIsFirstTime = false;
				}

				// Steps until a node passes the acceptor or the walk ends; a null acceptor accepts
				// every node.
				do
				{
					if (myIsBackwards ? MovePrevInternal() : MoveNextInternal())
					{
						if (myIterator.Acceptor == null || myIterator.Acceptor(myNode))
							return true;
					}
					else
					{
						return false;
					}
				} while (true);
			}

			bool IEnumerator.MoveNext()
			{
				return MoveNext();
			}

			public void Reset()
			{
				throw new NotSupportedException();
			}

			public IAbstractTreeNode Current
			{
				get { return myNode; }
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			private bool MovePrevInternal()
			{
				if (!myIterator.myExpandChildren)
					throw new NotSupportedException();

				IAbstractTreeNode siblingToNode = null;
				// With no current node, the walk starts at Root and descends below, ending on the
				// last node in pre-order.
				if (myNode == null)
				{
					siblingToNode = myIterator.TreeControl.Root;
				}
				else
				{
					IAbstractTreeNode myParent = myNode.Parent;
					if (myParent == null)
						return false;

					myParent.Expanded = true;
					foreach (IAbstractTreeNode child in myParent.Children)
					{
						if (child == myNode)
							break;
						siblingToNode = child;
					}

					// No earlier sibling means the parent is the predecessor: for root R with
					// children A and B, stepping back from A gives R, and from B gives A's deepest
					// last descendant.
					if (siblingToNode == null)
					{
						myNode = myParent;
						return true;
					}
				}

				// Descends through last children, expanding each node on the way down.
				siblingToNode.Expanded = true;
				while (siblingToNode.Children.Any())
				{
					siblingToNode = siblingToNode.Children.Last();
					siblingToNode.Expanded = true;
				}

				myNode = siblingToNode;
				return true;
			}

			private bool MoveNextInternal()
			{
				// A null current node means the walk has not started; the first step yields Root,
				// or false for an empty tree.
				if (myNode == null)
				{
					myNode = myIterator.TreeControl.Root;
					return myNode != null;
				}

				if (myIterator.myExpandChildren)
					myNode.Expanded = true;

				// The first child is entered only when the node is expanded; otherwise the walk
				// moves on to a sibling.
				if (myNode.Expanded)
				{
					IEnumerable<IAbstractTreeNode> children = myNode.Children;
					IAbstractTreeNode firstChild = children.FirstOrDefault();
					if (firstChild != null)
					{
						myNode = firstChild;
						return true;
					}
				}

				// With no child to enter, it climbs the ancestors, looking for the next sibling of
				// the current node or of each ancestor in turn: in R{A{A1},B}, after A1 the search
				// finds B under R.
				IAbstractTreeNode previousNode = myNode;
				IAbstractTreeNode nodeParent = myNode.Parent;
				while (nodeParent != null)
				{
					using (IEnumerator<IAbstractTreeNode> siblings = nodeParent.Children.GetEnumerator())
					{
						while (siblings.MoveNext())
						{
							if (siblings.Current == previousNode)
							{
								// The last sibling at this level breaks out so the search climbs
								// one level up.
								if (!siblings.MoveNext())
									break;

								myNode = siblings.Current;
								return true;
							}
						}
					}
					previousNode = nodeParent;
					nodeParent = previousNode.Parent;
				}

				// Reaching the top without finding a next sibling ends the walk.
				return false;
			}

			public void Dispose()
			{
				//no-op
			}
		}
	}
}
